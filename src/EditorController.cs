/*
 * Drives a material editor in which nine UI sliders set a shader's diffuse colour, specular
 * colour, fresnel strength, specular intensity and shininess. SetValuesToSliders fills the sliders
 * from a material, snapshots their values and makes that material the target. From then on, Update
 * copies slider values back into the material whenever any slider differs from its snapshot. Each
 * colour uses three sliders (hue, lightness and saturation); GetColor turns them into a colour and
 * SetColorSlider approximately reverses it. SaveChanges writes the same values into the current
 * product's JSON and passes it to the hosting web page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EditorController : MonoBehaviour
{
    /// <summary>
    /// Holds the last instance to run Awake; the static Instance property reads it.
    /// </summary>
    private static EditorController instance;

    private UISlider sliderDiffuseColor;
    /// <summary>
    /// Each orig field holds its slider's value from the last SetValuesToSliders call, and
    /// ValuesChanged compares against these.
    /// </summary>
    private float origSliderDiffuseColor;
    private UISlider sliderDiffuseColorLightness;
    private float origSliderDiffuseColorLightness;
    private UISlider sliderDiffuseColorSaturation;
    private float origSliderDiffuseColorSaturation;

    private UISlider sliderFresnelStrength;
    private float origSliderFresnelStrength;

    private UISlider sliderSpecIntensity;
    private float origSliderSpecIntensity;

    private UISlider sliderSpecSharpness;
    private float origSliderSpecSharpness;

    private UISlider sliderSpecColor;
    private float origSliderSpecColor;
    private UISlider sliderSpecColorLightness;
    private float origSliderSpecColorLightness;
    private UISlider sliderSpecColorSaturation;
    private float origSliderSpecColorSaturation;

    private UISprite sliderSpecColorSaturationSprite;

    /// <summary>
    /// Stays null until SetValuesToSliders runs, which keeps Update from writing to any material
    /// before then.
    /// </summary>
    private Material targetMaterial;

    private GameObject saveButton, toggleSlidersButton;

    public static EditorController Instance
    {
        get { return instance; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so these lookups by hierarchy path must happen
    /// before ToggleSliders(false) hides their parents. The toggle button stays hidden until a
    /// material is loaded.
    /// </summary>
    void Start()
    {
        sliderDiffuseColor = GameObject.Find("DiffuseColor/SliderBG").GetComponent<UISlider>();
        sliderDiffuseColorLightness = GameObject.Find("DiffuseLightness/SliderBG").GetComponent<UISlider>();
        sliderDiffuseColorSaturation = GameObject.Find("DiffuseSaturation/SliderBG").GetComponent<UISlider>();

        sliderFresnelStrength = GameObject.Find("FresnelStrength/SliderBG").GetComponent<UISlider>();

        sliderSpecIntensity = GameObject.Find("SpecIntensity/SliderBG").GetComponent<UISlider>();
        sliderSpecSharpness = GameObject.Find("SpecSharpness/SliderBG").GetComponent<UISlider>();

        sliderSpecColor = GameObject.Find("SpecColor/SliderBG").GetComponent<UISlider>();
        sliderSpecColorLightness = GameObject.Find("SpecLightness/SliderBG").GetComponent<UISlider>();
        sliderSpecColorSaturation = GameObject.Find("SpecSaturation/SliderBG").GetComponent<UISlider>();

        sliderSpecColorSaturationSprite = GameObject.Find("SpecSaturation/SliderBG/SliderColor").GetComponent<UISprite>();

        saveButton = GameObject.Find("SaveChanges");
        toggleSlidersButton = GameObject.Find("ToggleSliders");

        toggleSlidersButton.SetActive(false);
        ToggleSliders(false);
    }

    /// <summary>
    /// The save button's active state doubles as the visibility flag for the whole panel.
    /// </summary>
    public void ToggleSliders()
    {
        ToggleSliders(!saveButton.activeSelf);
    }

    /// <summary>
    /// Each slider sits under a parent object, and the parent is what is shown or hidden.
    /// </summary>
    private void ToggleSliders(bool showSliders)
    {
        sliderDiffuseColor.transform.parent.gameObject.SetActive(showSliders);
        sliderDiffuseColorLightness.transform.parent.gameObject.SetActive(showSliders);
        sliderDiffuseColorSaturation.transform.parent.gameObject.SetActive(showSliders);

        sliderFresnelStrength.transform.parent.gameObject.SetActive(showSliders);

        sliderSpecIntensity.transform.parent.gameObject.SetActive(showSliders);
        sliderSpecSharpness.transform.parent.gameObject.SetActive(showSliders);

        sliderSpecColor.transform.parent.gameObject.SetActive(showSliders);
        sliderSpecColorLightness.transform.parent.gameObject.SetActive(showSliders);
        sliderSpecColorSaturation.transform.parent.gameObject.SetActive(showSliders);

        saveButton.SetActive(showSliders);
    }

    /// <summary>
    /// Rewrites every livematerial entry under ar.models[].productMaterials[] with the current
    /// slider values, so all materials of the product get the same values. Colours are stored as
    /// "r,g,b,a" on a 0–255 scale, with alpha always 255 because GetColor sets it to 1. The JSON is
    /// sent even when no key matched, and the panel is then toggled, which hides it if it was open.
    /// </summary>
    public void SaveChanges()
    {
        //Get current ProductJson
        string json = Singleton<AssetController>.Instance.GetCurrentProductJson();

        //Iterate over updated values and replace it on the json
        Dictionary<string, object> jsonRoot = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;

        if (jsonRoot.ContainsKey("ar"))
        {
            Dictionary<string, object> ar = jsonRoot["ar"] as Dictionary<string, object>;
            if (ar.ContainsKey("models"))
            {
                IList models = ar["models"] as IList;

                for (int i = 0; i < models.Count; i++)
                {
                    Dictionary<string, object> modelsContents = models[i] as Dictionary<string, object>;
                    if (modelsContents.ContainsKey("productMaterials"))
                    {
                        IList productMaterials = modelsContents["productMaterials"] as IList;

                        for (int j = 0; j < productMaterials.Count; j++)
                        {
                            Dictionary<string, object> productMaterialsContents = productMaterials[j] as Dictionary<string, object>;

                            if (productMaterialsContents.ContainsKey("livematerial"))
                            {
                                Dictionary<string, object> liveMaterialsContent = productMaterialsContents["livematerial"] as Dictionary<string, object>;

                                if (liveMaterialsContent.ContainsKey("diffuseColor"))
                                {
                                    //Get final color value from colorSlider
                                    Color actualDiffuseColor = GetColor(sliderDiffuseColor.value, sliderDiffuseColorLightness.value, sliderDiffuseColorSaturation.value);
                                    //Set diffuse color
                                    liveMaterialsContent["diffuseColor"] = Mathf.RoundToInt(actualDiffuseColor.r * 255).ToString()
                                        + "," + Mathf.RoundToInt(actualDiffuseColor.g * 255)
                                        + "," + Mathf.RoundToInt(actualDiffuseColor.b * 255)
                                        + "," + Mathf.RoundToInt(actualDiffuseColor.a * 255);
                                }
                                
                                if (liveMaterialsContent.ContainsKey("specularColor"))
                                {
                                    //Get final color value from colorSlider
                                    Color actualSpecularColor = GetColor(sliderSpecColor.value, sliderSpecColorLightness.value, sliderSpecColorSaturation.value);
                                    //Set specular color
                                    liveMaterialsContent["specularColor"] = Mathf.RoundToInt(actualSpecularColor.r * 255).ToString()
                                        + "," + Mathf.RoundToInt(actualSpecularColor.g * 255)
                                        + "," + Mathf.RoundToInt(actualSpecularColor.b * 255)
                                        + "," + Mathf.RoundToInt(actualSpecularColor.a * 255);
                                }

                                if (liveMaterialsContent.ContainsKey("fresnelStrength"))
                                {
                                    liveMaterialsContent["fresnelStrength"] = sliderFresnelStrength.value.ToString();
                                }

                                if (liveMaterialsContent.ContainsKey("specularIntensity"))
                                {
                                    // Stored on the material's 0–10 scale, matching the division
                                    // by 10 in SetValuesToSliders.
                                    liveMaterialsContent["specularIntensity"] = (sliderSpecIntensity.value * 10).ToString();
                                }

                                if (liveMaterialsContent.ContainsKey("specularSharpness"))
                                {
                                    // Written as the slider's 0–1, the range the product loader
                                    // maps to shininess 2–8.
                                    liveMaterialsContent["specularSharpness"] = sliderSpecSharpness.value.ToString();
                                }

                                // The dictionaries and lists are edited in place, so these
                                // assignments write back the same objects. The JSON is serialized
                                // again after each matching material, and the last result is what
                                // gets sent.
                                productMaterialsContents["livematerial"] = liveMaterialsContent;
                                productMaterials[j] = productMaterialsContents;
                                modelsContents["productMaterials"] = productMaterials;
                                models[i] = modelsContents;
                                ar["models"] = models;
                                jsonRoot["ar"] = ar;
                                json = MiniJSON.Json.Serialize(jsonRoot);
                            }
                        }
                    }
                }
            }
        }

        // Application.ExternalCall runs the named JavaScript function in the page hosting the
        // player.
        Application.ExternalCall("ProductJsonChanged", json);

        ToggleSliders();
    }

    /// <summary>
    /// Loads a material's values into the sliders and records each one as its orig snapshot, so
    /// ValuesChanged starts out false. It then tints the saturation sprite and reveals the toggle
    /// button. The material becomes the target only at the end.
    /// </summary>
    public void SetValuesToSliders(Material currentMaterial)
    {
        //Fresnel
        sliderFresnelStrength.value = currentMaterial.GetFloat("_Fresnel");
        origSliderFresnelStrength = sliderFresnelStrength.value;

        //Specular
        sliderSpecIntensity.value = currentMaterial.GetFloat("_SpecInt") / 10;
        origSliderSpecIntensity = sliderSpecIntensity.value;
        float shininess = currentMaterial.GetFloat("_Shininess");
        Debug.Log("Sharpness before: " + shininess);
        // Maps shininess 2–8 back onto the slider's 0–1 as (s − 2) / 6, so 5 gives 0.5.
        shininess -= 2;
        shininess /= 6;
        sliderSpecSharpness.value = shininess;
        Debug.Log("Sharpness after: " + shininess);
        origSliderSpecSharpness = sliderSpecSharpness.value;

        //Diffuse
        var diffuseColor = currentMaterial.GetColor("_Color");
        //Specular
        var specularColor = currentMaterial.GetColor("_SpecColor");

        // The snapshots are taken after SetColorSlider, so they hold the converted slider
        // positions and not raw channel values.
        SetColorSlider(sliderDiffuseColor, sliderDiffuseColorLightness, sliderDiffuseColorSaturation, diffuseColor);
        origSliderDiffuseColor = sliderDiffuseColor.value;
        origSliderDiffuseColorLightness = sliderDiffuseColorLightness.value;
        origSliderDiffuseColorSaturation = sliderDiffuseColorSaturation.value;
        SetColorSlider(sliderSpecColor, sliderSpecColorLightness, sliderSpecColorSaturation, specularColor);
        origSliderSpecColor = sliderSpecColor.value;
        origSliderSpecColorLightness = sliderSpecColorLightness.value;
        origSliderSpecColorSaturation = sliderSpecColorSaturation.value;

        UpdateSaturationSliderColor();

        toggleSlidersButton.SetActive(true);

        targetMaterial = currentMaterial;
    }

    /// <summary>
    /// Inverse of GetColor. Lightness is the largest channel, and the saturation slider is the
    /// smallest channel over the largest (1 for black, a grey). The hue comes from the colour with
    /// its smallest channel set to 0, its largest set to 1 and a middle one scaled between them.
    /// For example, (0.8, 0.4, 0.4) gives lightness 0.8, saturation 0.5, and hue (1, 0, 0), which
    /// maps to 0.
    /// </summary>
    private void SetColorSlider(UISlider colorSlider, UISlider colorLightSlider, UISlider colorSaturationSlider, Color sourceColor)
    {
        // LIGHTNESS
        float lightness = 0;
        if (sourceColor.r > lightness)
            lightness = sourceColor.r;
        if (sourceColor.g > lightness)
            lightness = sourceColor.g;
        if (sourceColor.b > lightness)
            lightness = sourceColor.b;

        colorLightSlider.value = lightness;

        // SATURATION
        float saturation = 1;
        if (sourceColor.r < saturation)
            saturation = sourceColor.r;
        if (sourceColor.g < saturation)
            saturation = sourceColor.g;
        if (sourceColor.b < saturation)
            saturation = sourceColor.b;

        // The lightness check avoids a division by zero for black.
        colorSaturationSlider.value = lightness > 0 ? saturation / lightness : 1;

        // Builds the pure hue by setting the smallest channel to 0 and then the largest to 1. The
        // zeroing runs first, so a grey with lightness above 0 ends with all three channels at 0
        // and hue 0. For black, the zeroed channels also equal the lightness of 0, so all three
        // become 1 and the hue comes out as 0.85.
        Color colorWithLightnessRemoved = sourceColor;
        if (colorWithLightnessRemoved.r == saturation)
            colorWithLightnessRemoved.r = 0;
        if (colorWithLightnessRemoved.g == saturation)
            colorWithLightnessRemoved.g = 0;
        if (colorWithLightnessRemoved.b == saturation)
            colorWithLightnessRemoved.b = 0;

        if (colorWithLightnessRemoved.r == lightness)
            colorWithLightnessRemoved.r = 1;
        if (colorWithLightnessRemoved.g == lightness)
            colorWithLightnessRemoved.g = 1;
        if (colorWithLightnessRemoved.b == lightness)
            colorWithLightnessRemoved.b = 1;

        // A middle channel, strictly between the smallest and largest, is scaled the same way.
        if (colorWithLightnessRemoved.r > 0 && colorWithLightnessRemoved.r < 1)
            colorWithLightnessRemoved.r = (sourceColor.r - saturation) / (lightness - saturation);
        if (colorWithLightnessRemoved.g > 0 && colorWithLightnessRemoved.g < 1)
            colorWithLightnessRemoved.g = (sourceColor.g - saturation) / (lightness - saturation);
        if (colorWithLightnessRemoved.b > 0 && colorWithLightnessRemoved.b < 1)
            colorWithLightnessRemoved.b = (sourceColor.b - saturation) / (lightness - saturation);

        float value = 0;
        float red = colorWithLightnessRemoved.r;
        float green = colorWithLightnessRemoved.g;
        float blue = colorWithLightnessRemoved.b;

        // The stops match GetColor's sixths to two decimals: red 0, magenta 0.17, blue 0.34, cyan
        // 0.5, green 0.68 and yellow 0.85. Red is tested first, so a colour with red and another
        // channel at 1 takes the red branch. For example, (1, 0.5, 0) gives Lerp(1, 0.85, 0.5) =
        // 0.925.
        if (red == 1)
        {
            if (green > 0)
            {
                value = Mathf.Lerp(1, 0.85f, green);
            }
            else if (blue > 0)
            {
                value = Mathf.Lerp(0, 0.17f, blue);
            }
            else
            {
                value = 0;
            }
        }
        else if (green == 1)
        {
            if (red > 0)
            {
                value = Mathf.Lerp(0.68f, 0.85f, red);
            }
            else if (blue > 0)
            {
                value = Mathf.Lerp(0.68f, 0.5f, blue);
            }
            else
            {
                value = 0.68f;
            }
        }
        else if (blue == 1)
        {
            if (red > 0)
            {
                value = Mathf.Lerp(0.34f, 0.17f, red);
            }
            else if (green > 0)
            {
                value = Mathf.Lerp(0.34f, 0.5f, green);
            }
            else
            {
                value = 0.34f;
            }
        }
        colorSlider.value = value;
    }

    /// <summary>
    /// The orig snapshots are not updated here, so once any slider has moved, the material is
    /// rewritten every frame.
    /// </summary>
    void Update()
    {
        if (ValuesChanged()
            && targetMaterial != null)
        {
            SetValuesToMaterial();
            UpdateSaturationSliderColor();
        }
    }

    /// <summary>
    /// Tints the specular saturation slider with the pure hue of the specular colour slider, at
    /// full lightness and no desaturation.
    /// </summary>
    private void UpdateSaturationSliderColor()
    {
        sliderSpecColorSaturationSprite.color = GetColor(sliderSpecColor.value, 1, 0);
    }

    /// <summary>
    /// Reverses the scaling in SetValuesToSliders: shininess is slider × 6 + 2 (range 2–8) and
    /// intensity is slider × 10.
    /// </summary>
    private void SetValuesToMaterial()
    {
        targetMaterial.SetColor("_Color", GetColor(sliderDiffuseColor.value, sliderDiffuseColorLightness.value, sliderDiffuseColorSaturation.value));

        targetMaterial.SetColor("_SpecColor", GetColor(sliderSpecColor.value, sliderSpecColorLightness.value, sliderSpecColorSaturation.value));

        targetMaterial.SetFloat("_Shininess", sliderSpecSharpness.value * 6 + 2);
        targetMaterial.SetFloat("_SpecInt", sliderSpecIntensity.value * 10);

        targetMaterial.SetFloat("_Fresnel", sliderFresnelStrength.value);
    }

    /// <summary>
    /// Scales the hue by lightnessValue toward black, then blends it by saturationValue toward a
    /// grey of that lightness, so saturation 1 gives plain grey and 0 keeps the full hue. For
    /// example, GetColor(0, 0.8, 0.5) goes (1,0,0), then (0.8,0,0), then (0.8,0.4,0.4). Alpha is
    /// always 1.
    /// </summary>
    private Color GetColor(float colorValue, float lightnessValue, float saturationValue)
    {
        Color _color = new Color();

        // Splits colorValue into six equal segments: red at 0, magenta at 1/6, blue at 2/6, cyan
        // at 3/6, green at 4/6, yellow at 5/6 and red again at 1. Within each segment one channel
        // moves linearly. A value outside 0–1 matches no segment and leaves the hue black.
        if (colorValue >= 0 && colorValue < (1f / 6f))
        {
            _color.r = 1;
            _color.g = 0;
            _color.b = Mathf.Clamp01(colorValue * 6);
        }
        else if (colorValue >= (1f / 6f) && colorValue < (2f / 6f))
        {
            _color.r = Mathf.Lerp(1, 0, (colorValue - (1f / 6f)) * 6);
            _color.g = 0;
            _color.b = 1;
        }
        else if (colorValue >= (2f / 6f) && colorValue < (3f / 6f))
        {
            _color.r = 0;
            _color.g = (colorValue - (2f / 6f)) * 6;
            _color.b = 1;
        }
        else if (colorValue >= (3f / 6f) && colorValue < (4f / 6f))
        {
            _color.r = 0;
            _color.g = 1;
            _color.b = Mathf.Lerp(1, 0, (colorValue - (3f / 6f)) * 6);
        }
        else if (colorValue >= (4f / 6f) && colorValue < (5f / 6f))
        {
            _color.r = (colorValue - (4f / 6f)) * 6;
            _color.g = 1;
            _color.b = 0;
        }
        else if (colorValue >= (5f / 6f) && colorValue <= (6f / 6f))
        {
            _color.r = 1;
            _color.g = Mathf.Lerp(1, 0, (colorValue - (5f / 6f)) * 6);
            _color.b = 0;
        }

        //Lightness
        _color = new Color(Mathf.Lerp(0, _color.r, lightnessValue), Mathf.Lerp(0, _color.g, lightnessValue), Mathf.Lerp(0, _color.b, lightnessValue), 1);

        //Saturation
        _color = new Color(Mathf.Lerp(_color.r, lightnessValue, saturationValue), Mathf.Lerp(_color.g, lightnessValue, saturationValue), Mathf.Lerp(_color.b, lightnessValue, saturationValue), 1);

        return _color;
    }

    /// <summary>
    /// Compares exact floats against the snapshots, so any difference at all counts as a change.
    /// </summary>
    private bool ValuesChanged()
    {
        if (origSliderDiffuseColor != sliderDiffuseColor.value
            || origSliderDiffuseColorLightness != sliderDiffuseColorLightness.value
            || origSliderDiffuseColorSaturation != sliderDiffuseColorSaturation.value
            || origSliderFresnelStrength != sliderFresnelStrength.value
            || origSliderSpecColor != sliderSpecColor.value
            || origSliderSpecColorLightness != sliderSpecColorLightness.value
            || origSliderSpecColorSaturation != sliderSpecColorSaturation.value
            || origSliderSpecIntensity != sliderSpecIntensity.value
            || origSliderSpecSharpness != sliderSpecSharpness.value)
        {
            return true;
        }
        return false;
    }
}
