// Job 4: the catalogue web view in SDDiscoverScene; the host plays the page through the UniWebView stand-in.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class CatalogueTests
{
	const string CatalogueButton = "UIRoot/ContentPanel/Start/CatalogueButton";

	[Fact]
	public void CatalogueOpensTheIndexAndVisualizeProductOpensAR()
	{
		using (Device.Serve())
		{
			Device.FromStart("CatalogueButton", "SDDiscoverScene");
			UniWebView page = Device.Page();
			Assert.Equal("http://content.example/layout/index.html", page.url);
			Assert.True(page.IsShown);
			// webviewopened marks the view open; fetch_queue_message makes the controller run the
			// in-app script and then the fetch-queue script, whose answer is the page's queue.
			page.SendPageMessage("webviewopened");
			Assert.Equal(WebViewState.Open, WebViewController.Instance.currentWebViewState);
			page.SendPageMessage("fetch_queue_message");
			Assert.Equal(new[] { "window.WebViewJsBridge._inapp()", "window.WebViewJsBridge._fetchQueue()" }, page.Scripts);
			page.AnswerScript(Device.Visualize("p1001"));
			// A visualizeProduct answer hides the page and loads the AR scene, where the product
			// is set within 60 frames.
			Assert.False(page.IsShown);
			Assert.True(Device.RunUntilScene("SDARScene"));
			Assert.True(EngineHost.RunUntil(() => AssetController.Instance.CurrentProduct != null, 60));
			Assert.Equal("p1001", AssetController.Instance.CurrentProduct["id"]);
			Assert.Contains("Analytics event: VisualizeProductFromCatalog {ProductID=p1001}", EngineHost.Log);
		}
	}

	[Fact]
	public void CatalogueReopensAtTheLastPageLoadedOrAtItsSavedState()
	{
		using (Device.Serve())
		{
			Device.FromStart("CatalogueButton", "SDDiscoverScene", "dataURL=http://content.example/my shop/index.html");
			// The space in the dataURL launch parameter is escaped to %20 in the page URL.
			Assert.Equal("http://content.example/my%20shop/index.html", Device.Page().url);

			Device.Page().BeginPageLoad("http://content.example/my%20shop/lamps.html");
			Device.Page().SendPageMessage("close");
			Assert.Equal(WebViewState.Closed, WebViewController.Instance.currentWebViewState);
			EngineHost.RunFrame();
			// One frame after close, the controller has no UniWebView left; the catalogue then
			// reopens at lamps.html, the last page whose load began.
			Assert.Null(Device.Page());
			AppHost.Click("UIRoot/ContentPanel/Discover/StartButton");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			AppHost.Click(CatalogueButton);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.Equal("http://content.example/my%20shop/lamps.html", Device.Page().url);

			// visualizeProduct's parentMenu is the saved state, opened as the fragment on return.
			Device.PageAnswers("{\"action\":\"visualizeProduct\",\"parentMenu\":\"lamps\"}");
			Assert.True(Device.RunUntilScene("SDARScene"));
			ViewController.Instance.ActivateAction(SDGUIAction.GoToMenuScene);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			// The saved state is added as a fragment to the dataURL's index page, not to
			// lamps.html.
			Assert.Equal("http://content.example/my%20shop/index.html#lamps", Device.Page().url);
		}
	}

	// A page that never says it is open is still closed on leaving, and the catalogue opens again.
	[Fact]
	public void APageThatNeverOpensClosesOnLeavingAndOpensAgain()
	{
		using (Device.Serve())
		{
			Device.FromStart("CatalogueButton", "SDDiscoverScene");
			AppHost.Click("UIRoot/ContentPanel/Discover/StartButton");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			// The page never sent webviewopened, yet leaving still removes its view.
			Assert.Null(Device.Page());
			AppHost.Click(CatalogueButton);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.True(Device.Page().IsShown);
		}
	}

	[Fact]
	public void BridgeAnswersReachTheDeviceAndSaveFileStaysInItsFolder()
	{
		using (Device.Serve())
		{
			string data = Device.FromStart("CatalogueButton", "SDDiscoverScene");
			Device.PageAnswers("[{\"action\":\"openExternalWeb\",\"url\":\"http://shop.example/a\"},"
				+ "{\"action\":\"openNativeWeb\",\"url\":\"http://shop.example/b\"},{\"action\":\"share\",\"message\":\"hi\"},"
				+ "{\"action\":\"saveFile\",\"filename\":\"brand.json\",\"content\":{\"currentBrandID\":\"b7\"}},"
				+ "{\"action\":\"saveFile\",\"filename\":\"../brand.json\",\"content\":{\"currentBrandID\":\"b8\"}}]");
			Assert.Equal("http://shop.example/a", EtceteraAndroid.ShownWebViews.Last());
			Assert.Equal("http://shop.example/b", EngineHost.OpenedURLs.Single());
			Assert.Contains("sharing not supported", EngineHost.Log);
			Assert.Equal("{\"currentBrandID\":\"b7\"}", File.ReadAllText(Path.Combine(data, "layout/data/brand.json")));
			Assert.False(File.Exists(Path.Combine(data, "layout/brand.json")));
			Assert.Contains("Invalid filename in callback dictionary", EngineHost.Log);
			// The currentBrandID in the saved brand file becomes the app's brand.
			Assert.Equal("b7", AppController.Instance.brandID);

			Device.Page().AnswerScript("{\"action\":\"jalrovexScan\"}");
			// jalrovexScan opens AR in scan mode with cloud recognition, and no user-defined
			// target object exists.
			Assert.True(Device.RunUntilScene("SDARScene"));
			Assert.True(AppController.Instance.scanMode && AppController.Instance.useCloudReco);
			Assert.Null(GameObject.Find("UserDefinedTarget"));
		}
	}
}
