// Job 3: web-to-app links, PlayerPrefs "url" set by the Android plug-in before the start and on resume.
using System.IO;
using UnityEngine;
using Xunit;

public class WebToAppTests
{
	static void LaunchWith(string url)
	{
		Relaunch.Start(Directory.CreateTempSubdirectory("viewer-data-").FullName, () => PlayerPrefs.SetString("url", url));
	}

	[Fact]
	public void ProductLinkDownloadsTheProductAndOpensAR()
	{
		using (Device.Serve())
		{
			LaunchWith("viewer://open?jalrovexid=p1002&backurl=http://content.example/layout/lamps.html&ref=mail&via=web");
			Assert.True(Device.RunUntilScene("SDARScene"));
			Assert.True(EngineHost.RunUntil(() => AssetController.Instance.CurrentProduct != null, 60));
			Assert.Equal("p1002", AssetController.Instance.CurrentProduct["id"]);
			Assert.Contains("Analytics event: AppOpenFromWeb2App {URL=jalrovexid=p1002&backurl=http://content.example/layout/lamps.html"
				+ "&ref=mail&via=web, Referrer=mail, Via=web}", EngineHost.Log);
			Assert.False(PlayerPrefs.HasKey("url"));
			Assert.True(AppController.Instance.LaunchedByWeb2App);

			ViewController.Instance.ActivateAction(SDGUIAction.GoToMenuScene);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.Equal("http://content.example/layout/lamps.html", Device.Page().url);
		}
	}

	[Fact]
	public void StateLinkOpensTheCatalogueResumeLinksAreReadAndAuthorizeLinksDropped()
	{
		using (Device.Serve())
		{
			LaunchWith("viewer://open?key=lamps");
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.Equal("http://content.example/layout/index.html#lamps", Device.Page().url);
			Assert.DoesNotContain(EngineHost.Log, l => l.Contains("AppOpenFromWeb2App"));
			Assert.False(PlayerPrefs.HasKey("url"));

			// A "key" link on resume while the catalogue is open opens it anew at that state.
			Device.Page().SendPageMessage("webviewopened");
			PlayerPrefs.SetString("url", "viewer://open?key=chairs");
			EngineHost.PauseApplication(false);
			Assert.True(EngineHost.RunUntil(() => Device.Page()?.url == "http://content.example/layout/index.html#chairs", 60));

			// Read on resume only; "productid" is acted on instead of "jalrovexid" (no download) and AR opens.
			PlayerPrefs.SetString("url", "viewer://open?productid=p1001&jalrovexid=p1002&via=qr");
			EngineHost.PauseApplication(true);
			EngineHost.RunFrames(30);
			Assert.True(PlayerPrefs.HasKey("url"));
			EngineHost.PauseApplication(false);
			Assert.True(Device.RunUntilScene("SDARScene"));
			Assert.Contains("Analytics event: AppOpenFromWeb2App {URL=productid=p1001&jalrovexid=p1002&via=qr, Product ID=p1001, Via=qr}", EngineHost.Log);
			Assert.False(PlayerPrefs.HasKey("url"));

			// A link holding "authorize" is deleted and dropped.
			PlayerPrefs.SetString("url", "viewer://authorize?jalrovexid=p1002");
			EngineHost.PauseApplication(false);
			EngineHost.RunFrames(30);
			Assert.False(PlayerPrefs.HasKey("url"));
			Assert.Single(EngineHost.Log, l => l.Contains("AppOpenFromWeb2App"));
			Assert.Null(AssetController.Instance.CurrentProduct);
		}
	}
}
