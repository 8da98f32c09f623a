// Job 1: start-up and configuration from SDInitial.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

/// <summary>
/// Launches the viewer from its initial scene against a served content root, or none, and checks
/// what the downloaded config does: the values set on the controller singletons, the saved copy,
/// and the scene or native alert each action leads to. Tests needing other values write a config
/// variant into a copied root with Device.Config before launching. The no-server test serves
/// nothing, so the download fails.
/// </summary>
public class StartupTests
{
	[Fact]
	public void ConfigIsDownloadedSavedAppliedAndItsActionRun()
	{
		// Read before launch; compared by deep JSON equality with the copy saved under the data
		// path.
		JsonObject config = Device.ReadConfig();
		using (Device.Serve())
		{
			string data = Device.Launch();
			// Read right after launch, before the start scene is reached: green is 0.6 to three
			// decimals and the colour matches loaderColor.
			Color loader = GameObject.Find("UIRoot/Loader").renderer.sharedMaterial.GetColor("_Color");
			Assert.Equal(0.6f, loader.g, 3);
			Assert.Equal(AppController.Instance.loaderColor, loader);
			Assert.True(Device.RunUntilScene("SDStartScene"));

			string saved = File.ReadAllText(Path.Combine(data, "layout/data/appConfig.json"));
			Assert.True(JsonNode.DeepEquals(config, JsonNode.Parse(saved)));
			Assert.Equal("Viewer", AppController.Instance.ApplicationName);
			Assert.Contains("Analytics started: UA-00000000-1", EngineHost.Log);
			Assert.False(AppController.Instance.HideBrowseButton);
			Assert.True(AppController.Instance.UseSlidingLoadingScreen);
			Assert.Equal("POINT THE CAMERA AT A MARKER", ViewController.Instance.findMarkerText);
			Assert.Equal(config["tips"].AsArray().Select(t => (string)t), ViewController.Instance.tips);
			Assert.Equal("Opening catalogue...", ViewController.Instance.transitionLoadingText);
			Assert.True(AssetController.Instance.HasProductMenu);
			Assert.Equal("http://content.example/upgrade.html", AssetController.Instance.UpdateURL);
			Assert.Equal("layout/", NetworkController.Instance.LayoutURL);
			Assert.Equal(SceneType.Start, AppController.Instance.CurrentSceneType);
		}
	}

	[Fact]
	public void EachActionLoadsItsScene()
	{
		string root = Device.CopyContent();
		// The unknown action "other" ends in the catalogue scene, the same as "menu".
		var scenes = new[] { ("menu", "SDDiscoverScene"), ("ar", "SDARScene"), ("other", "SDDiscoverScene") };
		using (Device.Serve(root))
		{
			foreach (var (action, scene) in scenes)
			{
				// Each pass relaunches with its own variant, and shop/ from the launch params ends
				// up as LayoutURL every time.
				Device.Launch(Device.Config(root, "config-" + action, c => c["action"] = action) + ";dataURL=shop/");
				Assert.True(Device.RunUntilScene(scene), action + " -> " + Application.loadedLevelName);
				Assert.Contains("RunConfigAction : " + action, EngineHost.Log);
				Assert.Equal("shop/", NetworkController.Instance.LayoutURL);
			}
		}
	}

	[Fact]
	public void UpgradeActionShowsTheNativeMessage()
	{
		string root = Device.CopyContent();
		Device.Config(root, "config", c => c["action"] = "upgrade");
		using (Device.Serve(root))
		{
			Device.Launch();
			Assert.True(EngineHost.RunUntil(() => EtceteraAndroid.Alerts.Count > 0, 300));
			// After the alert, 30 more frames show that the app stays in SDInitial.
			EngineHost.RunFrames(30);
			Assert.Equal("New Version Available!", EtceteraAndroid.Alerts.Single()[0]);
			Assert.Equal("SDInitial", Application.loadedLevelName);
		}
	}

	[Fact]
	public void NoServerShowsDownloadFailed()
	{
		Device.Launch();
		Assert.True(EngineHost.RunUntil(() => EtceteraAndroid.Alerts.Count > 0, 300));
		Assert.Equal("Download Failed!", EtceteraAndroid.Alerts.Single()[0]);
		Assert.Equal("SDInitial", Application.loadedLevelName);
		// A failed download saves no config file.
		Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "layout/data/appConfig.json")));
	}
}
