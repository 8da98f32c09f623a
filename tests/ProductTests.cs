// Jobs 5, 6, 7, 18, 19: the product on a marker, colour swatches and materials, lights, loading indicators, panel layout.
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class ProductTests
{
	// A fresh start; the product chosen by a web-to-app link on resume, which opens the AR scene.
	static void ChooseProduct(string id, float dpi = 132)
	{
		Device.Launch();
		Assert.True(Device.RunUntilScene("SDStartScene"));
		Screen.dpi = dpi;   // after the start screen's layout
		Device.ChooseByLink(id);
		// Once CurrentProductData is set the link has been handled, and three more frames run
		// before the caller reports the marker.
		Assert.True(EngineHost.RunUntil(() => AppController.Instance.CurrentProductData != null, 100));
		EngineHost.RunFrames(3);
	}

	// The marker found; true once the model is on it and its materials are set.
	static bool FindMarker(int frames = 300)
	{
		// The result is false if no product object appears within the given frames. The five
		// frames that follow run either way, so callers can check what a failed load left behind.
		Device.Marker(TrackableBehaviour.Status.TRACKED);
		bool built = EngineHost.RunUntil(() => AppController.Instance.VisualProductObject != null, frames);
		EngineHost.RunFrames(5);
		return built;
	}

	// An object under UIRoot, found also when inactive.
	static GameObject Ui(string path) => GameObject.Find("UIRoot").transform.Find(path).gameObject;

	/// <summary>
	/// GameObject.Find needs Container/MeshN to be active; sharedMaterial reads the renderer's
	/// material without making an instance copy.
	/// </summary>
	static Material Mat(int mesh) => GameObject.Find("Container/Mesh" + mesh).renderer.sharedMaterial;

	/// <summary>
	/// The cast needs a Texture2D; each assertion checks only the first pixel.
	/// </summary>
	static Color32 Pixel(Texture t) => ((Texture2D)t).GetPixels32()[0];

	/// <summary>
	/// The first character of the swatch id picks the row, so "0_1" clicks
	/// SwatchList_0/Swatches/0_1Swatch/Button.
	/// </summary>
	static void Click(string swatch) => AppHost.Click("SwatchList_" + swatch[0] + "/Swatches/" + swatch + "Swatch/Button");

	const string Lights = "UIRoot/ActionsPanel/AR/ActionButtons/Product/ToggleLights";

	[Fact]
	public void FoundMarkerBuildsTheProductOnItAndALostOneClearsIt()
	{
		using (Device.Serve())
		{
			ChooseProduct("p1001");
			GameObject ready = null;
			// The handler is attached before the marker is reported, so the ready event can't be
			// missed.
			AssetController.Instance.OnModelReady += model => ready = model;
			UISprite fill = Ui("ContentPanel/AR/Loading/HorizontalFill").GetComponent<UISprite>();
			float maxFill = 0;
			Device.Marker(TrackableBehaviour.Status.TRACKED);
			// The first condition always holds; it records the highest fill seen on each polled
			// frame.
			Assert.True(EngineHost.RunUntil(() => (maxFill = Mathf.Max(maxFill, fill.fillAmount)) >= 0 && ready != null, 300));
			EngineHost.RunFrames(5);
			// A peak above zero shows the bar moved during loading.
			Assert.InRange(maxFill, 0.001f, 1f);
			Assert.Contains(Ui("ContentPanel/AR/Loading/Tips/TipText").GetComponent<UILabel>().text, ViewController.Instance.tips);
			// The bar's parent, the Loading object, is hidden once the model is ready.
			Assert.False(fill.transform.parent.gameObject.activeSelf);

			Assert.Equal("p1001", ready.name);
			Assert.NotNull(ready.GetComponent<MarkerFollower>());
			// Mesh0 and Mesh1 take their first swatches' textures; Mesh1 also gets the opaque
			// material, the Model layer and a mesh.
			Assert.Equal(new Color32(190, 150, 100, 255), Pixel(Mat(0).GetTexture("_MainTex")));
			Assert.Equal(new Color32(220, 215, 200, 255), Pixel(Mat(1).GetTexture("_MainTex")));
			Assert.StartsWith("JalrovexOpaque", Mat(1).name);
			Assert.Equal(LayerMask.NameToLayer("Model"), GameObject.Find("Container/Mesh1").layer);
			Assert.NotNull(GameObject.Find("Container/Mesh1").GetComponent<MeshFilter>().sharedMesh);
			Renderer shadow = GameObject.Find("Container/Shadow").renderer;
			Assert.StartsWith("JalrovexShadow", shadow.sharedMaterial.name);
			Assert.Equal("AlphaTex", shadow.sharedMaterial.GetTexture("_MainTex").name);
			Assert.Equal(LayerMask.NameToLayer("GroundPlane"), GameObject.Find("GroundPlane").layer);

			Assert.Equal("OAK CHAIR", Ui("StatusPanel/AR/HeaderText").GetComponent<UILabel>().text);
			Assert.Equal("IN 1/2 SCALE", Ui("StatusPanel/AR/ScaleText").GetComponent<UILabel>().text);
			Assert.True(Ui("StatusPanel/AR/BrandLogo").activeSelf);
			Assert.Same(AssetController.Instance.BrandLogo, Ui("StatusPanel/AR/BrandLogo").GetComponent<UITexture>().mainTexture);
			string[] shown = { "TakePhoto", "ToggleLights", "AddToCart", "ToggleProductSheet" };
			foreach (string button in shown)
			{
				Assert.True(Ui("ActionsPanel/AR/ActionButtons/Product/" + button).activeSelf, button);
			}

			// 40 frames after the marker is lost, the product is gone and the header, scale text,
			// logo, swatch panel and all four buttons are cleared or hidden.
			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			EngineHost.RunFrames(40);
			Assert.Null(GameObject.Find("p1001"));
			Assert.Equal("", Ui("StatusPanel/AR/HeaderText").GetComponent<UILabel>().text);
			Assert.Equal("", Ui("StatusPanel/AR/ScaleText").GetComponent<UILabel>().text);
			Assert.False(Ui("StatusPanel/AR/BrandLogo").activeSelf);
			Assert.False(Ui("ActionsPanel/AR/ColorSwatchList/SwatchDragPanel").activeSelf);
			Assert.All(shown, button => Assert.False(Ui("ActionsPanel/AR/ActionButtons/Product/" + button).activeSelf));
		}
	}

	[Fact]
	public void WithNoProductChosenTheMarkerShowsTheFirstProductOfItsPack()
	{
		using (Device.Serve())
		{
			// No link chose a product, so scanning from the start screen builds p1001 when the
			// marker is found.
			Device.FromStart("ScanButton", "SDARScene");
			EngineHost.RunFrames(5);
			Assert.True(FindMarker());
			Assert.Equal("p1001", AppController.Instance.VisualProductObject.name);
		}
	}

	[Fact]
	public void ALoadCutShortAndTheNextProductStartClean()
	{
		using (Device.Serve())
		{
			ChooseProduct("p1001");
			// Four tracked frames start the load, and the lost marker then cuts it short.
			Device.Marker(TrackableBehaviour.Status.TRACKED);
			EngineHost.RunFrames(4);
			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			EngineHost.RunFrames(3);
			Assert.True(FindMarker());
			EngineHost.RunFrames(40);
			// Two rows of two swatches each show that the interrupted load left no extra swatches.
			Assert.Equal(new[] { 2, 2 }, new[] { 0, 1 }.Select(i => GameObject.Find("SwatchList_" + i + "/Swatches").transform.childCount));

			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			// Resuming with a viewer link switches to p1002, which CurrentProduct's id confirms
			// within 100 frames.
			Device.ResumeWithLink("viewer://open?jalrovexid=p1002");
			Assert.True(EngineHost.RunUntil(() => AssetController.Instance.CurrentProduct["id"].Equals("p1002"), 100));
			Assert.True(FindMarker());
			Assert.Null(GameObject.Find("Container/OccluderObject").GetComponent<MeshFilter>().sharedMesh);
		}
	}

	[Fact]
	public void ProductComesFromTheCacheTheSecondTimeAndAMissingFileFailsAfterOneRetry()
	{
		// The first run downloads p1001 into the Cache folder under persistentDataPath, with each
		// file named by CacheController.URLToName from its URL.
		using (Device.Serve())
		{
			ChooseProduct("p1001");
			Assert.True(FindMarker());
			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			EngineHost.RunFrames(3);
		}
		Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Cache", CacheController.URLToName("http://content.example/layout/product/p1001/p1001_seat.bin"))));
		// This runs after the server is stopped; the model still builds and takes its textures
		// from the cache.
		Assert.True(FindMarker());
		Assert.Equal(new Color32(220, 215, 200, 255), Pixel(Mat(1).GetTexture("_MainTex")));

		// Missing on the server: a mesh and the shadow mesh, which the retry downloads again too.
		string root = Device.CopyContent();
		File.Delete(Path.Combine(root, "layout/product/p1001/p1001_seat.bin"));
		File.Delete(Path.Combine(root, "layout/product/p1001/p1001_shadowmesh.bin"));
		using (Device.Serve(root))
		{
			ChooseProduct("p1001");
			// The model does not appear within 120 frames. Two 404 lines are logged, one "Download
			// Failed!" alert is raised and the loading panel is hidden.
			Assert.False(FindMarker(120));
			Assert.Equal(2, EngineHost.Log.Count(l => l.StartsWith("DownloadError: 404")));
			Assert.Equal("Download Failed!", EtceteraAndroid.Alerts.Single()[0]);
			Assert.False(Ui("ContentPanel/AR/Loading").activeSelf);
		}
	}

	[Fact]
	public void SwatchRowsAreLaidOutAndASwatchClickChangesTheMaterial()
	{
		using (Device.Serve())
		{
			ChooseProduct("p1001");
			Assert.True(FindMarker());
			EngineHost.RunFrames(40);
			// Rows sit 300 apart. Each row's two swatches sit at -75 and 75 and its separator at
			// 150. The separator is opaque on the first row and transparent on the last.
			Assert.Equal(new Vector3(0, 100, 0), GameObject.Find("SwatchList_0").transform.localPosition);
			Assert.Equal(new Vector3(300, 100, 0), GameObject.Find("SwatchList_1").transform.localPosition);
			Assert.Equal("SEAT", GameObject.Find("SwatchList_1/ObjectSwatchLabel").GetComponent<UILabel>().text);
			Assert.Equal(-75, GameObject.Find("SwatchList_0/Swatches/0_0Swatch").transform.localPosition.x);
			Assert.Equal(75, GameObject.Find("SwatchList_0/Swatches/0_1Swatch").transform.localPosition.x);
			UITexture separator = GameObject.Find("SwatchList_0/Separator").GetComponent<UITexture>();
			Assert.Equal((1f, 150f), (separator.alpha, separator.transform.localPosition.x));
			Assert.Equal(0, GameObject.Find("SwatchList_1/Separator").GetComponent<UITexture>().alpha);
			// The swatch loader is already removed once loading ends.
			Assert.Null(GameObject.Find("SwatchList_0/Swatches/0_0Swatch/Loader"));
			// A progress report arriving after the loader is gone is dropped.
			ViewController.Instance.actionsCtrl.SetColorSwatchLoadProgress(AppController.Instance.CurrentVisualProduct.swatches[0], 1);
			// After the late report the first swatch still carries its Selected marker.
			Assert.NotNull(GameObject.Find("SwatchList_0/Swatches/0_0Swatch/Selected"));

			// The old texture is kept in order to check it is destroyed; Unity's == reports a
			// destroyed object as null.
			Texture oak = Mat(0).GetTexture("_MainTex");
			Click("0_1");
			EngineHost.RunFrames(3);
			Assert.Equal(new Color32(110, 70, 40, 255), Pixel(Mat(0).GetTexture("_MainTex")));
			Assert.True(oak == null);
			// BuyNowURL follows the swatch chosen in row 0, and choosing 0_0 again restores the
			// product's own URL.
			Assert.Equal("http://shop.example/p1001-walnut", AssetController.Instance.BuyNowURL);
			Click("1_1");
			EngineHost.RunFrames(3);
			// Selection is per row: clicking 1_1 leaves row 0's choice at 0_1.
			Assert.Null(GameObject.Find("SwatchList_0/Swatches/0_0Swatch/Selected"));
			Assert.NotNull(GameObject.Find("SwatchList_0/Swatches/0_1Swatch/Selected"));
			Assert.StartsWith("JalrovexTransparent", Mat(1).name);
			// 1_1 gives Mesh1 a transparent material whose texture has alpha 128.
			Assert.Equal(new Color32(90, 90, 90, 128), Pixel(Mat(1).GetTexture("_MainTex")));
			Click("0_0");
			EngineHost.RunFrames(3);
			Assert.Equal("http://shop.example/p1001", AssetController.Instance.BuyNowURL);
		}
	}

	[Fact]
	public void LiveMaterialTakesItsColoursMapsAndTilingAndOcclusionReplacesTheShadow()
	{
		using (Device.Serve())
		{
			ChooseProduct("p1002");
			Assert.True(FindMarker());
			// p1002 builds an occluder and no shadow, shows no scale text and hides the lights
			// button.
			Assert.NotNull(GameObject.Find("Container/OccluderObject"));
			Assert.Null(GameObject.Find("Container/Shadow"));
			Assert.Equal("", Ui("StatusPanel/AR/ScaleText").GetComponent<UILabel>().text);
			Assert.False(Ui("ActionsPanel/AR/ActionButtons/Product/ToggleLights").activeSelf);
			Click("0_1");
			EngineHost.RunFrames(3);
			// Leaving 0_0 and coming back rebuilds the live material from its definition.
			Assert.Equal(new Color32(40, 90, 160, 255), Pixel(Mat(0).GetTexture("_MainTex")));
			Click("0_0");
			EngineHost.RunFrames(3);
			Material live = Mat(0);
			Assert.StartsWith("JalrovexTransparent", live.name);
			Assert.Equal(new Color(200 / 255f, 180 / 255f, 160 / 255f, 1), live.GetColor("_Color"));
			Assert.Equal(Color.white, live.GetColor("_SpecColor"));
			// The live material's values as loaded: intensity 0.8, shininess 5, Fresnel 0.3 and a
			// white specular.
			Assert.Equal((0.8f, 5f, 0.3f), (live.GetFloat("_SpecInt"), live.GetFloat("_Shininess"), live.GetFloat("_Fresnel")));
			Assert.Equal(new Color32(180, 180, 185, 255), Pixel(live.GetTexture("_MainTex")));
			Assert.Equal(new Color32(128, 128, 128, 255), Pixel(live.GetTexture("_SpecTex")));
			Assert.Equal(new Color32(128, 128, 255, 255), Pixel(live.GetTexture("_BumpMap")));
			// The diffuse and specular maps are tiled 2 and the normal map 4.
			Assert.Equal((2f, 2f, 4f), (live.GetTextureScale("_MainTex").x, live.GetTextureScale("_SpecTex").y, live.GetTextureScale("_BumpMap").x));
		}
	}

	// A live material without specular or normal map and any material without a lit texture keep their plain texture.
	[Fact]
	public void LiveMaterialWithoutMapsIsSetAndKeepsItsTextureWithLightsOn()
	{
		// Model 1's first material becomes a live material whose only key, diffuseMapURL, is its
		// own diffuseURL. The change is written to a copy of the content that only this test
		// serves.
		string root = Device.CopyContent();
		string file = Path.Combine(root, "layout/product/p1001.json");
		JsonNode product = JsonNode.Parse(File.ReadAllText(file));
		JsonNode linen = product["ar"]["models"][1]["productMaterials"][0];
		linen["mode"] = "livematerial";
		linen["livematerial"] = new JsonObject { ["diffuseMapURL"] = linen["diffuseURL"].GetValue<string>() };
		File.WriteAllText(file, product.ToJsonString());
		using (Device.Serve(root))
		{
			ChooseProduct("p1001");
			Assert.True(FindMarker());
			// This live material differs from the full live one yet shows its plain texture.
			Assert.StartsWith("JalrovexMarmo", Mat(1).name);
			Assert.Equal(new Color32(220, 215, 200, 255), Pixel(Mat(1).GetTexture("_MainTex")));
			AppHost.Click(Lights);
			EngineHost.RunFrames(10);
			// Lights on swap Mesh0 to its lit texture, while Mesh1, now live, keeps its plain
			// texture.
			Assert.Equal(new Color32(230, 190, 140, 255), Pixel(Mat(0).GetTexture("_MainTex")));
			Assert.Equal(new Color32(220, 215, 200, 255), Pixel(Mat(1).GetTexture("_MainTex")));
		}
	}

	// A video material: its file kept in the temporary cache folder, its swatch loaded, the video played.
	[Fact]
	public void VideoMaterialIsKeptApartAndPlayed()
	{
		string root = Device.CopyContent();
		string file = Path.Combine(root, "layout/product/p1001.json");
		File.WriteAllBytes(Path.Combine(root, "layout/product/clip.mp4"), new byte[] { 1, 2, 3 });
		JsonNode product = JsonNode.Parse(File.ReadAllText(file));
		// Model 0's first material is replaced by a video material pointing at the clip, with the
		// oak swatch image as its swatch.
		product["ar"]["models"][0]["productMaterials"][0] = JsonNode.Parse(
			"{\"mode\":\"video\",\"video\":{\"videoURL\":\"layout/product/clip.mp4\"},\"swatchURL2x\":\"layout/product/p1001/p1001_oak_sw.png\"}");
		File.WriteAllText(file, product.ToJsonString());
		using (Device.Serve(root))
		{
			ChooseProduct("p1001");
			Assert.True(FindMarker());
			// The clip is stored under temporaryCachePath by its file name, while playMovie gets
			// the server URL.
			Assert.True(File.Exists(Path.Combine(Application.temporaryCachePath, "clip.mp4")));
			Assert.Contains("EtceteraAndroid.playMovie: http://content.example/layout/product/clip.mp4", EngineHost.Log);
		}
	}

	[Fact]
	public void ToggleLightsSwitchesTheLitTexturesAndShadowAndBack()
	{
		using (Device.Serve())
		{
			ChooseProduct("p1001");
			Assert.True(FindMarker());
			// The first pass clicks the lights on and the second clicks them off, so each state
			// follows its own click.
			foreach (bool on in new[] { true, false })
			{
				AppHost.Click(Lights);
				EngineHost.RunFrames(10);
				Assert.Equal(on ? "lightsOn" : "lightsOff", GameObject.Find(Lights).GetComponent<UISprite>().spriteName);
				Assert.Equal(on ? new Color32(230, 190, 140, 255) : new Color32(190, 150, 100, 255), Pixel(Mat(0).GetTexture("_MainTex")));
				Assert.Equal(on ? new Color32(255, 255, 240, 255) : new Color32(220, 215, 200, 255), Pixel(Mat(1).GetTexture("_MainTex")));
				Material shadow = GameObject.Find("Container/Shadow").renderer.sharedMaterial;
				Assert.StartsWith(on ? "JalrovexLights" : "JalrovexShadow", shadow.name);
				// The lit shadow texture's red channel is 230 and the unlit one is 0.
				Assert.Equal(on ? 230 : 0, Pixel(shadow.GetTexture("_MainTex")).r);
			}
		}
	}

	[Fact]
	public void LoadersSweepInTheLoaderColourAndTheLoadingScreensGo()
	{
		using (Device.Serve())
		{
			Device.FromStart("CatalogueButton", "SDDiscoverScene");
			GameObject ring = Ui("DiscoverSceneLoader/Loader");
			// The ring is hidden after 105 frames but shown by 125, so it appears only after a
			// delay.
			EngineHost.RunFrames(105);
			Assert.False(ring.activeSelf);
			EngineHost.RunFrames(20);
			Assert.True(ring.activeSelf);
			Assert.True(Ui("DiscoverSceneLoader/LoadingText").activeSelf);
			Assert.Equal(AppController.Instance.loaderColor, ring.renderer.sharedMaterial.GetColor("_Color"));
			BuildCircleMesh circle = ring.GetComponent<BuildCircleMesh>();
			// Start and end angles are recorded over 40 frames. One sample must show the arc
			// growing from 0 and another the start moving up while the end stays at 360.
			var sweep = Enumerable.Range(0, 40).Select(_ =>
			{
				EngineHost.RunFrame();
				return (circle.startAngle, circle.endAngle);
			}).ToList();
			Assert.Contains(sweep, s => s.startAngle == 0 && s.endAngle > 0 && s.endAngle < 360);
			Assert.Contains(sweep, s => s.startAngle > 0 && s.endAngle == 360);

			AppHost.Click("UIRoot/ContentPanel/Discover/StartButton");
			Assert.True(Device.RunUntilScene("SDStartScene"));
			AppHost.Click("UIRoot/ContentPanel/Start/ScanButton");
			Assert.True(Device.RunUntilScene("SDARScene"));
			GameObject screen = Ui("ContentPanel/AR/LoadingScreen");
			EngineHost.RunFrames(15);
			// Fifteen frames in, the AR loading screen is up at x 0. Thirty frames later it has
			// slid left to between -768 and -700 and been hidden.
			Assert.Equal((true, 0f), (screen.activeSelf, screen.transform.localPosition.x));
			EngineHost.RunFrames(30);
			Assert.False(screen.activeSelf);
			Assert.InRange(screen.transform.localPosition.x, -768f, -700f);
			Assert.False(Ui("ContentPanel/AR/MiniScaleHelp").activeSelf);
		}
	}

	[Fact]
	public void PanelsTakeThePhoneOrTabletLayoutOfTheirSceneAndStackTheButtons()
	{
		using (Device.Serve())
		{
			Device.FromStart("ScanButton", "SDARScene");
			EngineHost.RunFrames(2);
			// The AR scene loads exactly these four content panels.
			Assert.Equal(new[] { "AR", "Loading", "Screenshot", "SharedContent" },
				GameObject.Find("UIRoot/ContentPanel").transform.Cast<Transform>().Select(t => t.name).OrderBy(n => n));
			Assert.NotNull(GameObject.Find("UIRoot/StatusPanel/AR/HeaderText"));
			Assert.False(Ui("ContentPanel/Loading").activeSelf);
			GameObject photo = Ui("ActionsPanel/AR/ActionButtons/Photo");
			// Before any product is shown, the photo button is hidden at y -130.
			Assert.Equal((false, new Vector3(-77, -130, 0)), (photo.activeSelf, photo.transform.localPosition));

			// ChooseProduct relaunches the app with a dpi of 326, which gives the other layout.
			ChooseProduct("p1001", 326);
			Assert.True(FindMarker());
			photo = Ui("ActionsPanel/AR/ActionButtons/Photo");
			// Below the product buttons the photo button sits at -115 - 5 × 106 - 30 = -675.
			// Inside the 500-high product stack, the five buttons sit 100 apart from 0 down to
			// -400.
			Assert.Equal(new Vector3(-77, -115 - 5 * 106 - 30, 0), photo.transform.localPosition);
			Assert.Equal(500, GameObject.Find("ActionsPanel/AR/ActionButtons/Product").GetComponent<UISprite>().height);
			Assert.Equal(new[] { 0f, -100f, -200f, -300f, -400f }, new[] { "TakePhoto", "ToggleLights", "AddToCart", "ToggleBrowse", "ToggleProductSheet" }
				.Select(b => GameObject.Find("ActionsPanel/AR/ActionButtons/Product/" + b).transform.localPosition.y));
		}
	}
}
