using UnityEngine;

public interface IScreenshot
{
	void SaveScreenshot();
	string GetScreenshotByteArrayPath();
	void ClearScreenshotFromMemory();
}
