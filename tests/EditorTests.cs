// Job 17: the live material editor (EditorController in the AR scene; its buttons are NGUI button messages).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class EditorTests
{
	[Fact]
	public void SlidersLoadTheLiveMaterialRewriteItAndSaveToThePage()
	{
		using (Device.Serve())
		{
			// The live material, chosen on load, is handed to the editor.
			Material material = ProductOnMarker();
			Assert.True(GameObject.Find("ToggleSliders").activeSelf);
			Assert.Null(GameObject.Find("SaveChanges"));
			Assert.Null(GameObject.Find("FresnelStrength"));
			// Sliders are read through SliderOf, which uses Transform.Find and so reaches the
			// hidden panel. GameObject.Find returns only active objects, so the null results above
			// show that the save button and the sliders start hidden while the toggle shows.
			Assert.Equal(0.3f, Slider("FresnelStrength"), 4);
			Assert.Equal(0.08f, Slider("SpecIntensity"), 4);
			Assert.Equal(0.5f, Slider("SpecSharpness"), 4);
			// The loaded diffuse (200,180,160)/255 gives lightness 200/255 from its largest
			// channel and saturation 160/200 = 0.8 from smallest over largest. Green lies halfway
			// between blue and red, which gives a hue of Lerp(1, 0.85, 0.5) = 0.925.
			Assert.Equal(200 / 255f, Slider("DiffuseLightness"), 4);
			Assert.Equal(160 / 200f, Slider("DiffuseSaturation"), 4);
			Assert.Equal(Mathf.Lerp(1, 0.85f, 0.5f), Slider("DiffuseColor"), 4);
			// A white specular reads as hue 0, lightness 1 and saturation 1, because its equal
			// channels make smallest over largest 1.
			Assert.Equal(new[] { 0f, 1f, 1f }, new[] { Slider("SpecColor"), Slider("SpecLightness"), Slider("SpecSaturation") });

			// Unmoved sliders leave the material as loaded (the hue round trip is not exact).
			EngineHost.RunFrames(3);
			// Three frames with no slider moved must give back exactly the loaded diffuse colour.
			Assert.Equal(new Color(200 / 255f, 180 / 255f, 160 / 255f, 1), material.GetColor("_Color"));

			AppHost.Click("UIRoot/Editor/ToggleSliders");
			Assert.True(GameObject.Find("SaveChanges").activeSelf);
			Assert.True(GameObject.Find("SpecSaturation/SliderBG").activeInHierarchy);
			// Saved untouched, the sharpness goes back as the product held it.
			AppHost.Click("UIRoot/Editor/SaveChanges");
			// Each save goes out as a ProductJsonChanged external call, and SavedJson parses the
			// whole product document from it.
			Assert.Equal("0.5", (string)SavedJson()["ar"]["models"][0]["productMaterials"][0]["livematerial"]["specularSharpness"]);
			AppHost.Click("UIRoot/Editor/ToggleSliders");

			// Sharpness 1 gives shininess 8 and 0 gives 2, and the loaded 0.5 matched 5, so the
			// three points fit 2 + 6 × value. Hue 0.5 gives red 0 with green and blue at the
			// lightness l. The unchanged saturation 0.8 then blends red 80% of the way towards the
			// grey l.
			SetSlider("SpecSharpness", 1);
			SetSlider("DiffuseColor", 0.5f);
			EngineHost.RunFrame();
			Assert.Equal(8f, material.GetFloat("_Shininess"), 4);
			// Intensity and Fresnel were not moved and keep their loaded values; the intensity
			// slider at 0.08 stands for a _SpecInt of 0.8.
			Assert.Equal(0.8f, material.GetFloat("_SpecInt"), 4);
			Assert.Equal(0.3f, material.GetFloat("_Fresnel"), 4);
			Color diffuse = material.GetColor("_Color");
			float l = 200 / 255f;
			Assert.Equal(Mathf.Lerp(0, l, 0.8f), diffuse.r, 4);
			Assert.Equal(l, diffuse.g, 4);
			Assert.Equal(l, diffuse.b, 4);
			Assert.Equal(Color.white, material.GetColor("_SpecColor"));
			SetSlider("SpecSharpness", 0);
			EngineHost.RunFrame();
			Assert.Equal(2f, material.GetFloat("_Shininess"), 4);

			AppHost.Click("UIRoot/Editor/SaveChanges");
			JsonObject live = (JsonObject)SavedJson()["ar"]["models"][0]["productMaterials"][0]["livematerial"];
			// diffuseColor is saved as four comma-separated 0–255 channels, rounded from the
			// material's current colour, with alpha written as 255.
			Assert.Equal(string.Join(",", new[] { diffuse.r, diffuse.g, diffuse.b, 1 }.Select(c => Mathf.RoundToInt(c * 255))), (string)live["diffuseColor"]);
			Assert.Equal("255,255,255,255", (string)live["specularColor"]);
			Assert.Equal(0.8f, float.Parse((string)live["specularIntensity"]), 4);
			// Sharpness is saved as the slider value (0), not as the shininess it produced (2).
			// normalMapTile has no slider and keeps its loaded "4".
			Assert.Equal("0", (string)live["specularSharpness"]);
			Assert.Equal("0.3", (string)live["fresnelStrength"]);
			Assert.Equal("4", (string)live["normalMapTile"]);
			// Saving also hides the slider panel and the save button and shows the toggle again.
			Assert.Null(GameObject.Find("SaveChanges"));
			Assert.Null(GameObject.Find("DiffuseColor"));
			Assert.True(GameObject.Find("ToggleSliders").activeSelf);
		}
	}

	/// <summary>
	/// An opaque Oak material is added beside the live one, plus a second model whose live material
	/// has only some keys. After the save the whole saved product must equal the edited copy: Oak
	/// is untouched, and Shade gets only diffuseColor and specularIntensity, the keys it already
	/// held.
	/// </summary>
	[Fact]
	public void SaveChangesWritesTheSlidersIntoEveryLiveMaterialAndOnlyItsKeys()
	{
		string root = Device.CopyContent();
		string file = Path.Combine(root, "layout/product/p1002.json");
		JsonObject product = (JsonObject)JsonNode.Parse(File.ReadAllText(file));
		JsonArray models = product["ar"]["models"].AsArray();
		models[0]["productMaterials"].AsArray().Add(JsonNode.Parse(
			"{\"name\":\"Oak\",\"mode\":\"opaque\",\"diffuseURL\":\"layout/product/p1001/p1001_oak.png\"}"));
		models.Add(JsonNode.Parse("{\"name\":\"Shade\",\"modelURL\":\"layout/product/p1002/p1002_lamp.bin\",\"productMaterials\":[{\"name\":\"Linen\"," +
			"\"mode\":\"livematerial\",\"livematerial\":{\"diffuseMapURL\":\"\",\"specularMapURL\":\"\",\"normalMapURL\":\"\",\"diffuseColor\":\"10,20,30,255\",\"specularIntensity\":\"1\"}}]}"));
		File.WriteAllText(file, product.ToJsonString());
		using (Device.Serve(root))
		{
			ProductOnMarker();
			AppHost.Click("UIRoot/Editor/ToggleSliders");
			// Diffuse hue 0, lightness 1 and saturation 0 give pure red, 255,0,0. Specular hue 0.5
			// at lightness 0.8 gives (0, 0.8, 0.8), and saturation 0.5 blends red halfway to the
			// grey 0.8. That gives 0.4, so the colour is 102,204,204. The intensity slider at 0.5
			// saves as "5".
			var values = new Dictionary<string, float> { ["DiffuseColor"] = 0, ["DiffuseLightness"] = 1, ["DiffuseSaturation"] = 0, ["SpecColor"] = 0.5f,
				["SpecLightness"] = 0.8f, ["SpecSaturation"] = 0.5f, ["FresnelStrength"] = 0.25f, ["SpecIntensity"] = 0.5f, ["SpecSharpness"] = 0.5f };
			foreach (var v in values)
			{
				SetSlider(v.Key, v.Value);
			}
			AppHost.Click("UIRoot/Editor/SaveChanges");

			// product still holds exactly what was written to the file, so setting the expected
			// values on it builds the whole expected document.
			JsonObject live = (JsonObject)product["ar"]["models"][0]["productMaterials"][0]["livematerial"];
			live["diffuseColor"] = "255,0,0,255";
			live["specularColor"] = "102,204,204,255";
			live["fresnelStrength"] = "0.25";
			live["specularIntensity"] = "5";
			live["specularSharpness"] = "0.5";
			JsonObject shade = (JsonObject)product["ar"]["models"][1]["productMaterials"][0]["livematerial"];
			shade["diffuseColor"] = "255,0,0,255";
			shade["specularIntensity"] = "5";
			JsonObject saved = SavedJson();
			// The message argument prints the saved JSON when the deep comparison fails.
			Assert.True(JsonNode.DeepEquals(product, saved), saved.ToJsonString());
		}
	}

	[Fact]
	public void ColoursMapToHueLightnessAndSaturationAndBack()
	{
		using (Device.Serve())
		{
			Material material = ProductOnMarker();
			// The SliderColor sprite of the specular saturation slider shows the pure colour of
			// the specular hue.
			UISprite saturationSprite = SliderOf("SpecSaturation").transform.Find("SliderColor").GetComponent<UISprite>();
			// Lightness is the largest channel, saturation the smallest over the largest, a grey has hue 0.
			material.SetColor("_Color", new Color(0.8f, 0.4f, 0.4f));
			material.SetColor("_SpecColor", new Color(0.5f, 0.5f, 0.5f));
			EditorController.Instance.SetValuesToSliders(material);
			// For (0.8,0.4,0.4), green and blue tie as smallest, which gives hue 0, lightness 0.8
			// and saturation 0.4/0.8 = 0.5. The grey 0.5 specular gives hue 0, lightness 0.5 and
			// saturation 1.
			Assert.Equal(new[] { 0f, 0.8f, 0.5f, 0f, 0.5f, 1f }, Sliders());
			Assert.Equal(new Color(1, 0, 0, 1), saturationSprite.color);

			// Black loads as lightness 0 and saturation 1; a saturation slider moved alone rewrites the material.
			material.SetColor("_SpecColor", Color.black);
			EditorController.Instance.SetValuesToSliders(material);
			Assert.Equal((0f, 1f), (Slider("SpecLightness"), Slider("SpecSaturation")));
			// Only the diffuse saturation moves. Hue 0 and lightness 0.8 with saturation 0 give
			// pure red scaled to 0.8, while the black specular stays black.
			SetSlider("DiffuseSaturation", 0);
			EngineHost.RunFrame();
			Assert.Equal(new Color(0.8f, 0, 0, 1), material.GetColor("_Color"), new ColorEq());
			Assert.Equal(Color.black, material.GetColor("_SpecColor"));

			// Hue stops per largest channel (blue towards green, green towards red), the middle channel scaled
			// between the smallest and the largest.
			material.SetColor("_Color", new Color(0.2f, 0.4f, 1f));
			material.SetColor("_SpecColor", new Color(0.6f, 0.9f, 0.3f));
			EditorController.Instance.SetValuesToSliders(material);
			float[] sliders = Sliders();
			// For diffuse (0.2,0.4,1), blue is largest and green sits (0.4-0.2)/(1-0.2) = 0.25 of
			// the way from red, giving Lerp(0.34, 0.5, 0.25). For specular (0.6,0.9,0.3), green is
			// largest and red sits (0.6-0.3)/(0.9-0.3) = 0.5 of the way, giving Lerp(0.68, 0.85,
			// 0.5) with saturation 0.3/0.9.
			Assert.Equal(new[] { Mathf.Lerp(0.34f, 0.5f, 0.25f), 1f, 0.2f, Mathf.Lerp(0.68f, 0.85f, 0.5f), 0.9f, 0.3f / 0.9f }, sliders, new FloatEq());
			// With the hue above 4/6, the sprite's red is six times the excess over 4/6 while
			// green stays 1.
			Assert.Equal(new Color((sliders[3] - 4 / 6f) * 6, 1, 0, 1), saturationSprite.color, new ColorEq());

			// Back: six equal hue parts, lightness scales, saturation blends towards the lightness grey.
			SetSlider("DiffuseColor", 0.25f);
			SetSlider("DiffuseSaturation", 0);
			SetSlider("SpecColor", 1);
			SetSlider("SpecLightness", 0.5f);
			SetSlider("SpecSaturation", 0.5f);
			EngineHost.RunFrame();
			// Hue 0.25 lies 1.5 of six parts in, midway through a part with blue full, so at
			// lightness 1 and saturation 0 it gives (0.5, 0, 1). Specular hue 1 gives red, which
			// lightness 0.5 turns into (0.5,0,0). Saturation 0.5 then lifts green and blue halfway
			// to the grey 0.5, to 0.25.
			Assert.Equal(new Color(0.5f, 0, 1, 1), material.GetColor("_Color"), new ColorEq());
			Assert.Equal(new Color(0.5f, 0.25f, 0.25f, 1), material.GetColor("_SpecColor"), new ColorEq());
			Assert.Equal(new Color(1, 0, 0, 1), saturationSprite.color, new ColorEq());
		}
	}

	// The app started and the product chosen (a web-to-app link on resume) loaded on the found marker; its first renderer's material.
	static Material ProductOnMarker()
	{
		// The test waits for marker01 to exist before reporting it tracked. It then takes the
		// ProductLoadedInARView analytics line, within 300 frames, as the sign that the product is
		// built.
		Device.Launch();
		Device.ChooseByLink("p1002");
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("marker01") != null, 100));
		EngineHost.RunFrame();
		Device.Marker(TrackableBehaviour.Status.TRACKED);
		Assert.True(EngineHost.RunUntil(() => EngineHost.Log.Any(l => l.StartsWith("Analytics event: ProductLoadedInARView")), 300));
		// The editor works on this material instance, so reads from it see the editor's writes.
		return AppController.Instance.CurrentVisualProduct.instancedRenderers[0].material;
	}

	/// <summary>
	/// The UISlider sits on the SliderBG child of each named control.
	/// </summary>
	static UISlider SliderOf(string name) => GameObject.Find("UIRoot/Editor").transform.Find(name + "/SliderBG").GetComponent<UISlider>();
	static float Slider(string name) => SliderOf(name).value;
	static void SetSlider(string name, float value) => SliderOf(name).value = value;

	/// <summary>
	/// The order is used by the assertions: diffuse hue, lightness and saturation, then the same
	/// three for specular.
	/// </summary>
	static float[] Sliders() => new[] { "DiffuseColor", "DiffuseLightness", "DiffuseSaturation", "SpecColor", "SpecLightness", "SpecSaturation" }.Select(Slider).ToArray();

	class FloatEq : IEqualityComparer<float>
	{
		/// <summary>
		/// The 1e-4 tolerance absorbs float error in the colour round trips.
		/// </summary>
		public bool Equals(float a, float b) => Mathf.Abs(a - b) < 1e-4f;
		/// <summary>
		/// A constant hash puts every value in one bucket, so comparisons fall through to the
		/// tolerant Equals.
		/// </summary>
		public int GetHashCode(float f) => 0;
	}

	class ColorEq : IEqualityComparer<Color>
	{
		/// <summary>
		/// The RGB channels are compared with tolerance, alpha exactly.
		/// </summary>
		public bool Equals(Color a, Color b) => new FloatEq().Equals(a.r, b.r) && new FloatEq().Equals(a.g, b.g) && new FloatEq().Equals(a.b, b.b) && a.a == b.a;
		public int GetHashCode(Color c) => 0;
	}

	static JsonObject SavedJson()
	{
		// Last picks the most recent save, so each read reflects the click just made; Single
		// throws unless the call had exactly one argument.
		object[] args = EngineHost.ExternalCalls.Last(c => c.Key == "ProductJsonChanged").Value;
		return (JsonObject)JsonNode.Parse((string)args.Single());
	}
}
