// Jobs 12-14: Scan and scan mode, the dynamic marker, the trial ID; each action started by a click on its button.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the viewer into its AR scene with a simulated device and engine to check four things: the
/// status button's scan action, scan mode with cloud recognition, a marker built from the camera
/// frame, and the trial-ID popup. Each test copies the content to a new root and serves it. It then
/// launches with a config variant from Config and reaches AR through ToAR. Marker events come from
/// Device.Marker. Time advances only through EngineHost frame runs, so each assert checks state at
/// a known frame count. Tracker reads the image tracker from the TrackerManager singleton on every
/// access.
/// </summary>
public class ScanTests
{
	/// <summary>
	/// Status is the status-panel button whose sprite and click the tests check; AR is a prefix
	/// joined to child paths under the AR content panel.
	/// </summary>
	const string Status = "UIRoot/StatusPanel/SharedContent/OpenNaviButton/Button", AR = "UIRoot/ContentPanel/AR/";
	/// <summary>
	/// Track target name given to Device.Marker to raise the trial-ID popup; the trial test also
	/// expects it as the current track target's name while the popup is up.
	/// </summary>
	const string Trial = "10a740caf089469f9edba61e51e216ee";

	static ImageTracker Tracker { get { return TrackerManager.Instance.GetTracker<ImageTracker>(); } }

	// A config variant (action "menu": the catalogue first) served from root; gives the launch params.
	static string Config(string root, string name, Action<JsonNode> features = null)
	{
		// The features callback gets only the "features" sub-object, so NoMenu and the offline
		// lambda edit that node; the appended dataURL sets the layout URL, as StartupTests checks
		// with shop/.
		return Device.Config(root, name, c => { c["action"] = "menu"; features?.Invoke(c["features"]); }) + ";dataURL=layout/";
	}

	// Started with that config, p1001 chosen in the catalogue, AR open.
	static void ToAR(string launch)
	{
		Device.Launch(launch);
		Assert.True(Device.RunUntilScene("SDDiscoverScene"));
		// The frames run after each scene load let that scene start up before the page answer or
		// the next assert.
		EngineHost.RunFrames(3);
		Device.PageAnswers(Device.Visualize("p1001"));
		Assert.True(Device.RunUntilScene("SDARScene"));
		EngineHost.RunFrames(5);
	}

	static bool ProductShown()
	{
		// Waits up to 300 frames and returns false on timeout, so the caller's Assert.True fails
		// rather than hangs.
		return EngineHost.RunUntil(() => AppController.Instance.VisualProductObject != null, 300);
	}

	static Action<JsonNode> NoMenu = f => { f["hasProductMenu"] = false; f["hasStartScreen"] = false; };

	[Fact]
	public void ScanLosesTheProductAndRestartsTrackingASecondLaterAtScaleOne()
	{
		string root = Device.CopyContent();
		using (Device.Serve(root))
		{
			ToAR(Config(root, "nomenu", NoMenu));
			Device.Marker(TrackableBehaviour.Status.TRACKED);
			Assert.True(ProductShown());
			Assert.Equal("X", GameObject.Find(Status).GetComponent<UISprite>().spriteName);
			// Scale is set to 3 so that the reset to 1 after the click can be seen.
			AssetController.Instance.CurrentAssetScale = 3;
			AppHost.Click(Status);
			EngineHost.RunFrames(2);
			Assert.True(AppController.Instance.VisualProductObject == null);
			Assert.Null(AppController.Instance.CurrentTrackTarget);
			Assert.False(Tracker.IsActive);
			Assert.Equal(1, AssetController.Instance.CurrentAssetScale);
			Assert.False(Tracker.TargetFinder.IsRequesting());
			// A marker during the first 20 frames after the click is ignored: no target is taken
			// and tracking stays off; tracking is back by 2 + 20 + 10 = 32 frames after the click.
			Device.Marker(TrackableBehaviour.Status.TRACKED);
			EngineHost.RunFrames(20);
			Assert.Null(AppController.Instance.CurrentTrackTarget);
			Assert.False(Tracker.IsActive);
			EngineHost.RunFrames(10);
			Assert.True(Tracker.IsActive);
			Assert.False(AppController.Instance.forceLoseTarget);
			Device.Marker(TrackableBehaviour.Status.TRACKED);
			Assert.True(ProductShown());
			Assert.Equal("marker01", AppController.Instance.CurrentTrackTarget.name);
		}
	}

	// Scan mode (the catalogue's jalrovexScan): the cloud object comes (not before), the user-defined target objects
	// and the camera button go; the local markers are used only offline, and a product lost re-enables cloud recognition.
	[Fact]
	public void ScanModeUsesCloudRecognitionAndReenablesItWhenTheProductIsLost()
	{
		string root = Device.CopyContent();
		// The server is held as a disposable, not in a using block, so it can be stopped midway
		// once the catalogue is open again.
		IDisposable server = Device.Serve(root);
		// In offline mode AR opens with the user-defined target controller and without the cloud
		// recognition object.
		ToAR(Config(root, "offline", f => f["useOfflineMode"] = true));
		Assert.NotNull(GameObject.Find("UserDefinedTargetController"));
		Assert.Null(GameObject.Find("CloudRecognition(Clone)"));
		Assert.Equal("nav_arrow", GameObject.Find(Status).GetComponent<UISprite>().spriteName);
		AppHost.Click(Status);
		Assert.True(Device.RunUntilScene("SDDiscoverScene"));
		EngineHost.RunFrames(3);
		// Stopping the server before the page answer means the scan-mode AR scene opens with
		// nothing served.
		server.Dispose();
		Device.PageAnswers("{\"action\":\"jalrovexScan\"}");
		Assert.True(Device.RunUntilScene("SDARScene"));
		EngineHost.RunFrames(3);
		Assert.True(AppController.Instance.scanMode && AppController.Instance.useCloudReco);
		Assert.NotNull(GameObject.Find("CloudRecognition(Clone)").GetComponent<ARController>());
		Assert.Null(GameObject.Find("UserDefinedTarget"));
		Assert.Null(GameObject.Find("UserDefinedTargetController"));
		Assert.Null(GameObject.Find(AR + "CameraButton"));
		Assert.Equal("POINT THE CAMERA AT A MARKER", GameObject.Find(AR + "Focus/FindMarkerText").GetComponent<UILabel>().text);
		Device.Marker(TrackableBehaviour.Status.TRACKED);
		EngineHost.RunFrames(2);
		Assert.Equal("marker01", AppController.Instance.CurrentTrackTarget.name);
		Assert.False(Tracker.TargetFinder.IsRequesting());
		// No frames run between the event and the asserts, so clearing the target and restarting
		// the cloud finder both happen inside the NOT_FOUND event itself.
		Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
		Assert.Null(AppController.Instance.CurrentTrackTarget);
		Assert.True(Tracker.TargetFinder.IsRequesting());
	}

	[Fact]
	public void CreateDynamicMarkerBuildsATargetFromTheFrameAndTheProductAppearsOnIt()
	{
		string root = Device.CopyContent();
		using (Device.Serve(root))
		{
			ToAR(Config(root, "nomenu", NoMenu));
			GameObject button = GameObject.Find(AR + "CameraButton/Button");
			// Each frame quality reported to the builder tints the camera button on the next
			// frame: low is reddish, medium yellowish, high greenish, and NONE goes back to white.
			var tints = new[] { (ImageTargetBuilder.FrameQuality.FRAME_QUALITY_LOW, new Color(1, 100 / 255f, 100 / 255f)),
				(ImageTargetBuilder.FrameQuality.FRAME_QUALITY_MEDIUM, new Color(1, 1, 100 / 255f)),
				(ImageTargetBuilder.FrameQuality.FRAME_QUALITY_HIGH, new Color(100 / 255f, 1, 100 / 255f)),
				(ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE, Color.white) };
			foreach (var (quality, tint) in tints)
			{
				Tracker.ImageTargetBuilder.ReportFrameQuality(quality);
				EngineHost.RunFrame();
				Assert.Equal(tint, button.GetComponent<UISprite>().color);
			}
			AppHost.Click(AR + "CameraButton/Button");
			// The click sets scale 2 at once; the built target, UserDefinedTarget-0, is looked up
			// two frames later.
			Assert.Equal(2, AssetController.Instance.CurrentAssetScale);
			EngineHost.RunFrames(2);
			GameObject target = GameObject.Find("UserDefinedTarget-0");
			Assert.True(Tracker.IsActive && !AppController.Instance.forceLoseTarget);
			// The target is moved to a known position so the product's position can be compared
			// with it.
			target.transform.position = new Vector3(10, 0, 0);
			Device.Marker(TrackableBehaviour.Status.TRACKED, "UserDefinedTarget-0");
			Assert.True(ProductShown());
			EngineHost.RunFrames(2);
			Transform product = AppController.Instance.VisualProductObject.transform;
			Assert.Equal(target, AppController.Instance.CurrentTrackTarget);
			Assert.Equal(target.transform.position, product.position);
			// Expected scale is twice the base scale, compared to four decimal places.
			Assert.Equal(2 * AssetController.Instance.CurrentBaseScale, product.localScale.x, 4);
			Assert.Equal("", GameObject.Find("UIRoot/StatusPanel/AR/ScaleText").GetComponent<UILabel>().text);
			AppHost.Click(Status);
			Assert.Equal(1, AssetController.Instance.CurrentAssetScale);
		}
	}

	// The trial check stays in force: even a product ID that exists loads nothing behind the popup.
	[Fact]
	public void TrialMarkerWaitsForAnIDThatIsNeverAccepted()
	{
		string root = Device.CopyContent();
		// ab12.json is a copy of p1002's file, so the ID typed below names a product that exists,
		// yet it is still refused.
		File.Copy(Path.Combine(root, "layout/product/p1002.json"), Path.Combine(root, "layout/product/ab12.json"));
		using (Device.Serve(root))
		{
			ToAR(Config(root, "menu"));
			// Joins the four Char labels into one string, "_" marking an empty slot.
			Func<string> slots = () => string.Concat(Enumerable.Range(1, 4).Select(i => GameObject.Find(AR + "TrialID/Char" + i).GetComponent<UILabel>().text));
			Device.Marker(TrackableBehaviour.Status.TRACKED, Trial);
			EngineHost.RunFrames(2);
			Assert.NotNull(GameObject.Find(AR + "TrialID"));
			Assert.True(TouchScreenKeyboard.visible);
			Assert.Equal("____", slots());
			TouchScreenKeyboard.lastOpened.text = "ab";
			EngineHost.RunFrame();
			Assert.Equal("ab__", slots());
			// Input longer than four characters is cut to four, in both the keyboard text and the
			// slots.
			TouchScreenKeyboard.lastOpened.text = "ab12x";
			EngineHost.RunFrame();
			Assert.Equal("ab12", TouchScreenKeyboard.lastOpened.text);
			Assert.Equal("ab12", slots());
			AppHost.Click(AR + "TrialID/Apply");
			// After Apply, the product JSON is downloaded, but the error label is set, the
			// keyboard text is cleared, and no product loads while the trial target stays current.
			EngineHost.RunFrames(30);
			Assert.Contains("Downloaded product JSON p1002", EngineHost.Log);
			Assert.Equal("Invalid ID!", GameObject.Find(AR + "TrialID/Error").GetComponent<UILabel>().text);
			Assert.Equal("", TouchScreenKeyboard.lastOpened.text);
			Assert.Equal("ab12", slots());
			Assert.True(AppController.Instance.VisualProductObject == null);
			Assert.Equal(Trial, AppController.Instance.CurrentTrackTarget.name);
			// Cancel closes the popup and keyboard, drops the target and turns tracking off;
			// tracking returns within 30 frames, still with no product.
			AppHost.Click(AR + "TrialID/Cancel");
			EngineHost.RunFrames(2);
			Assert.DoesNotContain(EngineHost.Log, l => l.StartsWith("Error:"));
			Assert.Null(GameObject.Find(AR + "TrialID"));
			Assert.False(TouchScreenKeyboard.visible);
			Assert.Null(AppController.Instance.CurrentTrackTarget);
			Assert.False(Tracker.IsActive);
			EngineHost.RunFrames(30);
			Assert.True(Tracker.IsActive);
			Assert.True(AppController.Instance.VisualProductObject == null);
		}
	}
}
