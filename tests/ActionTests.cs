// Jobs 9, 10, 11 and 16: photo and share, info and dimensions, buy now and browse, scene navigation.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class ActionTests
{
	const string Product = "UIRoot/ActionsPanel/AR/ActionButtons/Product/", Photo = "UIRoot/ActionsPanel/AR/ActionButtons/Photo/";
	const string Info = "UIRoot/StatusPanel/AR/InfoButton", Back = "UIRoot/StatusPanel/SharedContent/OpenNaviButton/Button";

	// Start screen -> catalogue -> the page's visualizeProduct -> AR; marker01 found and the product shown.
	static void ProductOnMarker(string id = "p1001", string launchParams = null)
	{
		// Launch clears the alerts but not this list, so it is emptied here; the buy test compares
		// the whole list.
		EtceteraAndroid.ShownWebViews.Clear();
		Device.FromStart("CatalogueButton", "SDDiscoverScene", launchParams);
		Device.PageAnswers(Device.Visualize(id));
		Assert.True(Device.RunUntilScene("SDARScene"));
		EngineHost.RunFrames(10);
		// TRACKED counts as found, so this report would be dropped if the image tracker were
		// stopped; otherwise it reaches every registered handler.
		Device.Marker(TrackableBehaviour.Status.TRACKED);
		Assert.True(EngineHost.RunUntil(() => Shown(Product + "TakePhoto") && Shown(Info), 300));
	}

	/// <summary>
	/// GameObject.Find returns only active objects, so this is false both for a missing object and
	/// for an inactive one.
	/// </summary>
	static bool Shown(string path)
	{
		return GameObject.Find(path) != null;
	}

	static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	[Fact]
	public void PhotoIsTakenShownClosedAndShared()
	{
		using (Device.Serve())
		{
			ProductOnMarker();
			CC_Base effect = GameObject.Find("ARCamera").GetComponent<CC_Base>();
			Assert.False(effect.enabled);
			// The camera effect is switched on at the click itself, before any frame runs.
			AppHost.Click(Product + "TakePhoto");
			Assert.True(effect.enabled);
			Assert.True(EngineHost.RunUntil(() => Shown("UIRoot/ContentPanel/Screenshot"), 30));

			string file = Path.Combine(Application.persistentDataPath, "screenshot.png");
			byte[] png = File.ReadAllBytes(file);
			// A PNG's IHDR chunk holds the width in bytes 16 to 19 and the height in bytes 20 to
			// 23, big-endian; 768 is stored as the bytes 0, 0, 3, 0, and the shifts join them back
			// into 0x300.
			Assert.Equal(768, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19]);
			Assert.Equal(1024, png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
			UITexture shot = GameObject.Find("UIRoot/ContentPanel/Screenshot").GetComponent<UITexture>();
			Assert.Same(ScreenshotHandle.Instance.ScreenshotTexture, shot.mainTexture);
			Assert.Equal((768, 1024), (shot.width, shot.height));
			Assert.False(effect.enabled);
			// While the photo is shown, the camera is stopped and the AR camera object is
			// inactive; closing the photo restores both.
			Assert.False(CameraDevice.Instance.IsStarted);
			Assert.False(Shown("ARCamera"));
			Assert.True(Shown(Photo + "ClosePhoto") && Shown(Photo + "OpenShareComposer"));
			Assert.False(Shown(Product + "TakePhoto"));

			// The share call gets the photo's data URI; NativeBridge.share ignores it and only logs.
			AppHost.Click(Photo + "OpenShareComposer");
			// TakeLast keeps order, so these must be the last three lines logged, in this
			// sequence.
			Assert.Equal(new[] { "ActivateAction: OpenShareComposer", "sharing not supported", "Analytics event: SharingStarted" }, EngineHost.Log.TakeLast(3));

			AppHost.Click(Photo + "ClosePhoto");
			EngineHost.RunFrame();
			Assert.False(Shown("UIRoot/ContentPanel/Screenshot"));
			Assert.True(CameraDevice.Instance.IsStarted);
			Assert.True(Shown("ARCamera"));
			Assert.True(Shown(Product + "TakePhoto"));
			Assert.False(Shown(Photo + "ClosePhoto"));
		}
	}

	[Fact]
	public void InfoAndDimensionsAreShownAndHidden()
	{
		using (Device.Serve())
		{
			ProductOnMarker();
			Assert.Equal("OAK CHAIR", Text("UIRoot/StatusPanel/AR/HeaderText"));
			AppHost.Click(Info);
			Assert.True(Shown(Product + "TakePhoto/Info"));
			// The dimension button's own info is inactive, and GameObject.Find cannot tell that
			// apart from missing, so it is reached through transform.Find and checked by
			// activeSelf.
			Assert.False(GameObject.Find("UIRoot/ActionsPanel").transform.Find("AR/ActionButtons/Product/ResetProductTransform/Info").gameObject.activeSelf);
			Assert.Equal("Buy the product", Text(Product + "AddToCart/Info/Label"));
			// While the info is shown, the header text is emptied and the brand logo hidden; the
			// second Info click brings the header back.
			Assert.Equal("", Text("UIRoot/StatusPanel/AR/HeaderText"));
			Assert.False(Shown("UIRoot/StatusPanel/AR/BrandLogo"));
			Assert.True(Shown("UIRoot/ContentPanel/AR/InfoBG"));
			AppHost.Click(Info);
			Assert.False(Shown(Product + "TakePhoto/Info"));
			Assert.Equal("OAK CHAIR", Text("UIRoot/StatusPanel/AR/HeaderText"));
			Assert.False(Shown("UIRoot/ContentPanel/AR/InfoBG"));

			// Each line runs along its own axis from the same corner; its label sits at the midpoint plus its offset.
			AppHost.Click(Product + "ToggleProductSheet");
			Vector3 corner = new Vector3(25, 0, 27.5f);
			foreach (var (line, label, end, offset) in new[] { ("width", "50 cm", new Vector3(-25, 0, 27.5f), new Vector3(0, 0, -10)),
				("height", "90 cm", new Vector3(25, 90, 27.5f), new Vector3(-10, 0, 0)), ("depth", "55 cm", new Vector3(25, 0, -27.5f), new Vector3(-10, 0, 0)) })
			{
				LineRenderer l = GameObject.Find(line).GetComponent<LineRenderer>();
				Assert.Equal((2, corner, end), (l.positionCount, l.GetPosition(0), l.GetPosition(1)));
				Transform text = GameObject.Find(line + "/" + line + "Text").transform;
				Assert.Equal(label, text.GetComponent<TextMesh>().text);
				// For width, the midpoint of (25, 0, 27.5) and (-25, 0, 27.5) is (0, 0, 27.5), and
				// the offset (0, 0, -10) puts the label at (0, 0, 17.5).
				Assert.Equal((corner + end) / 2 + offset, text.localPosition);
			}
			AppHost.Click(Product + "ToggleProductSheet");
			Assert.False(Shown("width") || Shown("height") || Shown("depth"));
		}
	}

	[Fact]
	public void AnotherActionClosesTheInfoAndALostMarkerTheDimensions()
	{
		using (Device.Serve())
		{
			ProductOnMarker();
			AppHost.Click(Info);
			// Any other action, here ToggleLights, closes the info panel and restores the header.
			AppHost.Click(Product + "ToggleLights");
			Assert.False(ViewController.Instance.infoVisible);
			Assert.False(Shown("UIRoot/ContentPanel/AR/InfoBG"));
			Assert.Equal("OAK CHAIR", Text("UIRoot/StatusPanel/AR/HeaderText"));

			AppHost.Click(Product + "ToggleProductSheet");
			Assert.True(Shown("width"));
			// NOT_FOUND is not a found status, so it reaches the handlers even while the tracker
			// is stopped; the dimension lines are gone a frame later.
			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			EngineHost.RunFrame();
			Assert.False(Shown("width") || Shown("height") || Shown("depth"));
			Assert.False(AppController.Instance.isProductDetailInfoVisible);
		}
	}

	[Fact]
	public void BuyNowOpensTheProductOrMaterialLinkAndBrowseTheBrowsePage()
	{
		using (Device.Serve())
		{
			ProductOnMarker();
			Assert.Equal("add_to_cart", GameObject.Find(Product + "AddToCart").GetComponent<UISprite>().spriteName);
			AppHost.Click(Product + "AddToCart");
			// Choosing the second swatch of the first list switches the material, and after a few
			// frames Buy now opens that material's link instead of the product's.
			AppHost.Click("UIRoot/ActionsPanel/AR/ColorSwatchList/SwatchDragPanel/SwatchList_0/Swatches/0_1Swatch/Button");
			EngineHost.RunFrames(5);
			AppHost.Click(Product + "AddToCart");
			Assert.Equal(new[] { "http://shop.example/p1001", "http://shop.example/p1001-walnut" }, EtceteraAndroid.ShownWebViews);
			Assert.Contains("Analytics event: AddToCart {AddToCartURL=http://shop.example/p1001-walnut}", EngineHost.Log);

			AppHost.Click(Product + "ToggleBrowse");
			UniWebView web = Device.Page();
			Assert.Equal("http://content.example//Browse/", web.url);
			Assert.True(web.IsShown);
		}
	}

	[Fact]
	public void ProductURLChangesTheBuyButtonAndHiddenBrowseStaysHidden()
	{
		string root = Device.CopyContent();
		// Config writes config-x.json.gz into the copied content with hideBrowseButton set, and
		// returns the configURL launch parameter that selects it.
		string launch = Device.Config(root, "config-x", c => c["features"]["hideBrowseButton"] = true);
		using (Device.Serve(root))
		{
			ProductOnMarker("p1002", launch);
			// The product link of p1002 turns Buy now into a website button: its sprite, its info
			// label and the page it opens all change.
			Assert.True(ViewController.Instance.buyNowIsProductURL);
			Assert.Equal("open_website", GameObject.Find(Product + "AddToCart").GetComponent<UISprite>().spriteName);
			AppHost.Click(Info);
			Assert.Equal("Go to the product website", Text(Product + "AddToCart/Info/Label"));
			AppHost.Click(Product + "AddToCart");
			Assert.Equal("http://shop.example/products/p1002", EtceteraAndroid.ShownWebViews.Single());
			Assert.False(Shown(Product + "ToggleBrowse"));
		}
	}

	[Fact]
	public void ButtonsLoadTheirScenesAndLeavingARSlidesTheLoadingScreen()
	{
		using (Device.Serve())
		{
			Device.FromStart("ScanButton", "SDARScene");
			Assert.Equal(SceneType.AR, AppController.Instance.CurrentSceneType);
			// ScanButton leads straight to the AR scene; the loading screen goes inactive once
			// loading ends, within 60 frames.
			Assert.True(EngineHost.RunUntil(() => !Shown("UIRoot/ContentPanel/AR/LoadingScreen"), 60));
			// The inactive screen is reached through transform.Find, and its rest position is kept
			// for comparison.
			float x = GameObject.Find("UIRoot/ContentPanel").transform.Find("AR/LoadingScreen").localPosition.x;

			AppHost.Click(Back);
			EngineHost.RunFrames(10);
			Assert.Equal("SDARScene", Application.loadedLevelName);
			// Ten frames after Back, the app is still in the AR scene, with the loading screen
			// showing and further right than at rest, so it slides in before the Discover scene
			// loads.
			Assert.True(GameObject.Find("UIRoot/ContentPanel/AR/LoadingScreen").transform.localPosition.x > x);
			Assert.True(Device.RunUntilScene("SDDiscoverScene"));
			Assert.Equal(SceneType.Discover, AppController.Instance.CurrentSceneType);
			// Going from AR to Discover keeps the Start panel hidden; the Discover StartButton
			// then loads the start scene.
			Assert.False(Shown("UIRoot/ContentPanel/Start"));

			AppHost.Click("UIRoot/ContentPanel/Discover/StartButton");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			Assert.Equal(SceneType.Start, AppController.Instance.CurrentSceneType);
			Assert.True(Shown("UIRoot/ContentPanel/Start/CatalogueButton"));
			Assert.False(Shown("UIRoot/ContentPanel/Discover"));
		}
	}

	[Fact]
	public void WithoutMenuTheBackButtonGoesToStartAtOnceWithoutSliding()
	{
		string root = Device.CopyContent();
		// With no product menu and no sliding screen, Back reaches the start scene within three
		// frames and no loading screen is shown.
		string launch = Device.Config(root, "config-x", c => { c["features"]["hasProductMenu"] = false; c["features"]["useSlidingLoadingScreen"] = false; });
		using (Device.Serve(root))
		{
			Device.FromStart("ScanButton", "SDARScene", launch);
			Assert.False(Shown("UIRoot/ContentPanel/AR/LoadingScreen"));
			AppHost.Click(Back);
			Assert.True(Device.RunUntilScene("SDStartScene", 3));
			Assert.Equal(SceneType.Start, AppController.Instance.CurrentSceneType);
		}
	}
}
