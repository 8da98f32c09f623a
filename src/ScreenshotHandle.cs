using System.Collections;
using System.IO;
using UnityEngine;
using System;

[DisallowMultipleComponent()]
public class ScreenshotHandle : Singleton<ScreenshotHandle>, IScreenshot
{
    private const string screenshotFileName = "screenshot.png";

    private UnityEngine.Texture2D screenshotTexture;

    private bool screenshotSaved;

    private UnityEngine.Camera uiCamera;

    public event Action<string, Texture2D> OnScreenshotDone = delegate {  };

    // Catch level loaded event
    private void OnLevelWasLoaded()
    {
        // Runs on every level load, so the scene must contain an object named UICamera with a
        // Camera.
        uiCamera = GameObject.Find("UICamera").GetComponent<UnityEngine.Camera>();
        OnScreenshotDone += ScreenshotDone;
    }

    // Clear texture
    public void ClearScreenshotFromMemory()
    {
        UnityEngine.Object.Destroy(this.screenshotTexture);
    }

    /* Take screenshot with the UI camera disabled
     */
    public void SaveScreenshot()
    {
        StartCoroutine(SaveScreenshotRoutine());
    }

    /*
      return path of the screenshot file
    */
    public string GetScreenshotByteArrayPath()
    {
        // Must match the path SaveScreenshotRoutine writes to, or callers would read a stale or
        // missing file.
        return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, "screenshot.png");
    }

    /// <summary>
    /// Hiding the UI camera and waiting for end of frame lets ReadPixels capture the finished frame
    /// without interface.
    /// </summary>
    IEnumerator SaveScreenshotRoutine()
    {
        // Reset flag
        screenshotSaved = false;

        // Clean old texture
        UnityEngine.Object.Destroy(this.screenshotTexture);

        // Disable camera
        this.uiCamera.enabled = false;

        // Wait end of frame
        yield return new WaitForEndOfFrame();

        string path = System.IO.Path.Combine(Application.persistentDataPath, "screenshot.png");

        // create new texture
        Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);

        // get data from screen
        texture.ReadPixels(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), 0, 0);

        // upload to GPU
        texture.Apply();

        // convert texture to png in memory
        byte[] bytes = texture.EncodeToPNG();

        // write png to persistsent data folder

        File.WriteAllBytes(path, bytes);

        // Subscribers run before the UI camera is re-enabled; ScreenshotDone takes ownership of
        // the new texture here.
        OnScreenshotDone(path, texture);

        Singleton<ViewController>.Instance.EnablePostProcessEffects(false);

        this.uiCamera.enabled = true;
    }

    /// <summary>
    /// The stored texture is destroyed by the next capture or by ClearScreenshotFromMemory.
    /// </summary>
    private void ScreenshotDone(string path, Texture2D texture)
    {
        this.screenshotTexture = texture;
        this.screenshotSaved = true;
    }

    public Texture2D ScreenshotTexture
    {
        get { return this.screenshotTexture; }
    }

    public string ScreenshotFileName
    {
        get { return screenshotFileName; }
    }

    /// <summary>
    /// False from the start of a capture until ScreenshotDone runs.
    /// </summary>
    public bool ScreenshotSaved
    {
        get { return this.screenshotSaved; }
    }

    private class WrapTexture
    {
        public UnityEngine.Texture2D Texture { get; set; }
    }
}
