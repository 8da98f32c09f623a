/*
 * Loads product descriptions as JSON, fetches the meshes, contact shadow, textures and colour
 * swatches they name, either from the disk cache or by download, and builds the 3D model on a
 * tracked image marker. TrackTarget starts LoadVisualProductByID. That coroutine fetches the
 * product JSON if none is loaded, fills a VisualProduct through InitialiseVisualProduct, runs
 * LoadVisualData (shadow, meshes, textures, swatches, in that order) and then calls CreateModel.
 * UntrackTarget stops loading and frees the model through ClearVisualProductFromMemory. The
 * loaders share state through fields: downloadError carries a failure back to LoadVisualData,
 * loadedBytes receives cached file bytes keyed by URL, and the VisualProduct's load flags tell
 * waiting coroutines when a stage has finished.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

using MiniJSON;

/// <summary>
/// Only one per GameObject; other classes reach it through
/// Singleton&lt;AssetController&gt;.Instance, and its feature flags and marker table are filled by
/// SetFromConfig.
/// </summary>
[DisallowMultipleComponent]
public class AssetController : Singleton<AssetController>, ICreateModel, ISetFromConfig
{
#region EXPOSED_VARIABLES

	
	/// <summary>
	/// Font for the width, height and depth labels built in PlaceItem; it must be assigned in the
	/// Inspector, because PlaceItem also reads appFont.material.
	/// </summary>
	[SerializeField]
    private Font appFont;
	/// <summary>
	/// Filled from the config key "upgradeURL" in SetFromConfig and only read through UpdateURL.
	/// </summary>
	private string updateURL;
	
#endregion


#region CLASS_VARIABLES

	private Dictionary<string, object> currentProduct;				//This dictionary contains the current loaded product's data. Will be null if no product has been loaded. 
	private GameObject currentTrackTarget;							//Reference to the currently active marker gameobject.
	private bool loadingProductData = false;						//Will be true, as long as main product data has not been loaded fully.
	private float currentAssetScale = 1f;							//Current local, custom scale of the 3D model, can be set from within the product json file.
	/// <summary>
	/// Base scale that GetScale replaces with the product's ar.scale value; an unparseable or
	/// missing value keeps the previous one, so a value can carry over from one product to the
	/// next.
	/// </summary>
	private float currentBaseScale = 1f;						
	
	/// <summary>
	/// Root GameObject of the built model. Write it through VisualProductObject so AppController
	/// sees the same object; ScaleModelToMiniBasedOnCamera and ClearVisualProductFromMemory use
	/// this field directly.
	/// </summary>
	private GameObject visualProduct;								//References the 3D model. 
	/// <summary>
	/// Keys are the file URLs. Every reader polls ContainsKey(url) each frame after asking
	/// CacheController to load that URL, then removes the entry once used, so a later load of the
	/// same URL waits for fresh bytes.
	/// </summary>
	private Dictionary<string, byte[]> loadedBytes = new Dictionary<string, byte[]>();		//Serializer stores loaded bytes of cache files in here and AssetController makes them Mesh, Texture etc.
	
	/// <summary>
	/// Used only for textures whose material mode is "OPAQUE"; every other mode, including swatches
	/// and shadows, gets TRANSPARENT_FORMAT.
	/// </summary>
	private TextureFormat OPAQUE_FORMAT = TextureFormat.PVRTC_RGB4;      //Opaque, no transparency 
	private TextureFormat TRANSPARENT_FORMAT = TextureFormat.ARGB32;
	
	/// <summary>
	/// Maps a pixel's distance from the shadow texture centre, as a fraction from 0 at the centre
	/// to 1 at a corner, to how much of shadowFadeAmount is removed from its alpha.
	/// </summary>
	public AnimationCurve shadowFadeCurve;
	/// <summary>
	/// Largest alpha reduction the fade curve can apply; with the curve at 1 a pixel with alpha 0.7
	/// ends at 0.3, and one at 0.3 ends at 0 because of the clamp.
	/// </summary>
	private float shadowFadeAmount = 0.4f;
	
	/// <summary>
	/// Replaced by LoadBrandTexture only when the product's brand URL differs from
	/// previousBrandURL; the old texture is destroyed first.
	/// </summary>
	private Texture2D brandLogo;
	/// <summary>
	/// Polled every frame by LoadVisualProductByID when called with trialDelay; loading continues
	/// only once this is true. SetTrialID resets it to false.
	/// </summary>
	public bool correctTrialID = false;
	/// <summary>
	/// Ends a waiting trial load in LoadVisualProductByID and clears loadingProductData.
	/// </summary>
	public bool trialCanceled = false;
	/// <summary>
	/// Filled with two fixed marker IDs in Awake; only read here through TrialMarkerIDs.
	/// </summary>
	private List<string> trialMarkerIDs = new List<string>();
	/// <summary>
	/// Last brand URL a load was started for, used so an unchanged brand image is not downloaded
	/// again.
	/// </summary>
	private string previousBrandURL = string.Empty;
	
	private bool isProductMini = false;
	
	private VisualProduct currentVisualProduct;								//current product is initialised with VisualProductShadow and VisualProduct data
	
	//from config file
	private bool useProductMiniMode = false;
	/// <summary>
	/// Gates the buy-now lookup in GetBuyNowAndBrand; when false, showBuyNow is forced off.
	/// </summary>
	private bool useBuyNowButton = false;
	/// <summary>
	/// Together with hasStartScreen, decides in UntrackTarget whether the close button stays
	/// visible after the marker is lost.
	/// </summary>
	private bool hasProductMenu = false;
	private bool hasStartScreen = false;
	private bool showBuyNow = false;
	/// <summary>
	/// Switches SetVisualProductAmountsAndURLs to reading each material's "textures" list with one
	/// entry per resolution instead of its single diffuseURL.
	/// </summary>
	private bool useIncrementalTextures = false;
	/// <summary>
	/// Empty string means no failure. Each loader writes the error text here and stops;
	/// LoadVisualData, the texture and swatch waits and LoadVisualProductByID all compare against
	/// string.Empty.
	/// </summary>
	private string downloadError = string.Empty;
	private string buyNowURL = string.Empty; //Used when a link needs to be shown with the current product that has been tracked.
	/// <summary>
	/// Chooses the lit shadow texture and the lit diffuse and specular URLs;
	/// SetVisualProductShadowAndLights turns it off for products without a lights variant.
	/// </summary>
	private bool lightsOn = false;
	
	/// <summary>
	/// Set in CreateModel from the marker the model was built on; UntrackTarget compares it with
	/// the lost marker before destroying MarkerFollower objects.
	/// </summary>
	private ImageTargetBehaviour imageTarget;
	/// <summary>
	/// Seconds from the start of LoadVisualData to the point where LoadVisualProductByID builds the
	/// model, rounded and sent to analytics in CreateModel.
	/// </summary>
	private float loadingTime;
	private float loadingStartedTime;
	/// <summary>
	/// Found in Awake on the same GameObject; TrackTarget, UntrackTarget and CreateModel call it
	/// without a null check, so the component must be present.
	/// </summary>
	private IAnalytics analytics;
	/// <summary>
	/// Marker name to the product IDs of its config pack. LoadVisualProductByID loads the first ID
	/// when no product JSON is loaded yet.
	/// </summary>
	private Dictionary<string, List<string>> markerProducts = new Dictionary<string, List<string>>();
	
#endregion



#region DELEGATES_AND_EVENTS

	//The ViewController listens to these events and will update button states etc when this event is fired.
	//Using OnModelReady as a backevent for when the product is setup completely.
	public event Action<GameObject> OnModelReady = delegate(GameObject obj){};
	/// <summary>
	/// Both events start with an empty handler, so they can be raised without a null check even
	/// with no listener.
	/// </summary>
	public event Action OnModelLost = delegate{};
	
	
#endregion



#region PROPERTIES

	/// <summary>
	/// Read-only view of the "upgradeURL" config value.
	/// </summary>
	public string UpdateURL { get { return updateURL; } }
	
	/// Returns dictionary structure with information about the Current product.
	public Dictionary<string, object> CurrentProduct{ get { return currentProduct; } }
	
	/// Returns the product name as string.
	public string GetCurrentProductName()
	{
		// Returns the "name" from the product's "info" block, or an empty string while no product
		// JSON has been loaded.
		if(currentProduct != null)
		{ 
			Dictionary<string, object> infoContainer = currentProduct["info"] as Dictionary<string, object>; //5.3.2012  
            return infoContainer["name"].ToString();
		}
		return string.Empty;
	}
	
	///Saves a reference to the currently tracked marker game object
	private GameObject CurrentTrackTarget { 
		get {   return currentTrackTarget;  }
		set {	
				currentTrackTarget = value; 
				// Mirrored into AppController, so assign through this property rather than the
				// field to keep both in step, as TrackTarget and UntrackTarget do.
				Singleton<AppController>.Instance.CurrentTrackTarget = value;
			} 
	}
	
	/// Returns true when still loading product data after switching models.
	public bool LoadingProductData { get { return loadingProductData; } }
	/// <summary>
	/// Same mirroring into AppController as CurrentTrackTarget; CreateModel assigns the built
	/// container here.
	/// </summary>
	private GameObject VisualProductObject {
		get {
			return visualProduct;
		}
		set {
			visualProduct = value;
			Singleton<AppController>.Instance.VisualProductObject = value;
		}
	}
	
	/// Custom scale, to be loaded from product.json.
	public float CurrentAssetScale {
		get { return currentAssetScale; }
		set { currentAssetScale = value; }
	}
	
	/// Custom scale, to be loaded from product.json.
	public float CurrentBaseScale {
		get { return currentBaseScale; }
		set { currentBaseScale = value; }
	}
	
	/// Dictionary container that contains fully loaded files to be used by the serializer class.
	public Dictionary<string, byte[]> LoadedBytes {
		// Exposed so the cache loader can add bytes under their URL; the wait loops in this class
		// take them out again.
		get { return loadedBytes; }
	}
	public Texture2D BrandLogo {
		get { return brandLogo; }
	}
	
	public List<string> TrialMarkerIDs {
		get { return trialMarkerIDs; }
	}
	
	public bool IsProductMini {
		get { return isProductMini; }
	}
	
	/// <summary>
	/// Mirrored into AppController; LoadVisualProductByID assigns a new VisualProduct here whenever
	/// the previous one never finished its initial load.
	/// </summary>
	private VisualProduct CurrentVisualProduct {
		get { return currentVisualProduct; }
		set { 
				currentVisualProduct = value;
				Singleton<AppController>.Instance.CurrentVisualProduct = value;
			}
	}
	
	/// Returns true when a hasProductMenu value was set to true from json.
	public bool HasProductMenu {
		get { return hasProductMenu; }
	}
	
	/// Returns true when a hasStartScreen value was set to true from json.
	public bool HasStartScreen {
		get { return hasStartScreen; }
	}
	
	/// Returns true when the ProductLink was set to show in product json config. Will need to be further validated. 
	public bool ShowBuyNow {
		get { return showBuyNow; }
	}
	public string BuyNowURL {
		get { return buyNowURL; }
	}
	
	public bool LightsOn {
		get { return lightsOn; }
		set { lightsOn = value; }
	}
	
#endregion




	
#region MONOBEHAVIOUR_METHODS

	/// <summary>
	/// Sets up the trial marker list and the analytics component before any tracking call can reach
	/// TrackTarget.
	/// </summary>
	void Awake()
	{
		trialMarkerIDs.Add("8a24fe11943f4d27a8a9a6d056e4170c");
		trialMarkerIDs.Add("10a740caf089469f9edba61e51e216ee");
		// GetComponent on this GameObject only; a missing IAnalytics leaves analytics null.
		analytics = (IAnalytics)this.GetComponent (typeof(IAnalytics));
	}
	

#endregion



#region PRIVATE_METHODS

	
	/// <summary>
	/// Loads the material from Resources folder.
	/// </summary>
	/// <returns>
	/// The material from resources loaded from disk.
	/// </returns>
	/// <param name='materialName'>
	/// Material name, please reference from Resources/Materials folder.
	/// </param>
	private Material GetMaterialFromResources(string materialName)
	{
		// Material names are looked up under Resources/Materials with the fixed prefix "Jalrovex",
		// so "Shadow" loads "Materials/JalrovexShadow".
		return Resources.Load("Materials/Jalrovex"+materialName) as Material;
			
	}
	
	///Toggles visibility of VisualProduct mesh
	public void ToggleProductMeshVisiblity(bool isVisible)
	{
		// OnModelLost is raised on every hide, even when no product is loaded.
		if(!isVisible)
		{
			OnModelLost();
		}
		// Renderers are left alone while a product is loading, because instancedRenderers may not
		// exist yet or may belong to the previous model.
		if(currentVisualProduct != null && !loadingProductData && currentVisualProduct.instancedRenderers != null)
		{
			foreach(MeshRenderer r in currentVisualProduct.instancedRenderers)
			{
				// Null slots appear when CreateModel has not yet run for this product.
				if(r == null) continue;
				r.renderer.enabled = isVisible;
			}
			if(currentVisualProduct.shadowMeshInstance != null)
			{
				currentVisualProduct.shadowMeshInstance.renderer.enabled = isVisible;
			}
		}
	}
	

    /// <summary>
    /// Frees the current model's meshes, renderers, shadow, occluder, swatches and texture lists,
    /// and resets the load flags. LoadVisualProductByID then sees isInitiallyLoaded false and loads
    /// everything again on the next track.
    /// </summary>
    public void ClearVisualProductFromMemory()
    {
		// Nothing is destroyed unless the initial load finished; the garbage collection and asset
		// unload at the end run in every case.
		if(currentVisualProduct != null && currentVisualProduct.isInitiallyLoaded)
		{
	        currentVisualProduct.isInitiallyLoaded = false;                     //10th of january - clear object from memory option   
	        currentVisualProduct.isFullyLoaded = false;
	
            currentVisualProduct.texturesInitLoaded = false;                    //27th of january - Memory clear/load fix
            currentVisualProduct.meshesInitLoaded = false;
            currentVisualProduct.swatchesInitLoaded = false;

	        // meshAmount was set from the model count in SetVisualProductAmountsAndURLs, so this
	        // walks the same indices as mesh and instancedRenderers.
	        for(int i = 0; i < currentVisualProduct.meshAmount; i++)
	        {
	            DestroyImmediate(currentVisualProduct.mesh[i]);
	            DestroyImmediate(currentVisualProduct.instancedRenderers[i]);
	        }
	        currentVisualProduct.mesh = null;
	        currentVisualProduct.instancedRenderers = null;

	        if(currentVisualProduct.hasOcclusion)
	        {
	            DestroyImmediate(currentVisualProduct.occluderObject);
	            currentVisualProduct.occluderObject = null;
	        }

	        DestroyImmediate(currentVisualProduct.shadowPlane);
	        DestroyImmediate(currentVisualProduct.shadowPlaneTexture);

	        // The UI swatch objects are removed before the swatch list is cleared.
	        Singleton<ViewController>.Instance.DestroyOldSwatches();
	        currentVisualProduct.swatches.Clear();
	        // TrimExcess after Clear releases the backing arrays as well as the entries.
	        currentVisualProduct.swatches.TrimExcess();

	        currentVisualProduct.diffuseTextures.Clear();
	        currentVisualProduct.diffuseTextures.TrimExcess();
	
	        currentVisualProduct.diffuseLightsTextures.Clear();
	        currentVisualProduct.diffuseLightsTextures.TrimExcess();

	        currentVisualProduct.specularTextures.Clear();
	        currentVisualProduct.specularTextures.TrimExcess();
	
	        currentVisualProduct.specularLightsTextures.Clear();
	        currentVisualProduct.specularLightsTextures.TrimExcess();
        
	        currentVisualProduct.normalTextures.Clear();
	        currentVisualProduct.normalTextures.TrimExcess();

	        currentVisualProduct.shadowPlane = null;                            //23th of January Memory and Object clear fix
	        currentVisualProduct.shadowPlaneTexture = null;

	        // Destroys the model container created in CreateModel; the visualProduct field keeps a
	        // reference to the destroyed object.
	        DestroyImmediate(visualProduct);

	        Destroy(GameObject.Find("GroundPlane"));

	        Debug.Log("Cleared item from memory.");
		}

        // Runs after the destroys so the freed meshes and textures can be collected and unloaded
        // from memory.
        System.GC.Collect();
        Resources.UnloadUnusedAssets(); 
    }
	
	/// <summary>
	/// Gets the product data.
	/// </summary>
	public void GetProductData(string newID)
	{
		// Fire-and-forget; callers that need the data must wait on DownloadProductData themselves,
		// as LoadVisualProductByID does.
		StartCoroutine(DownloadProductData(newID));
	}
	
	/// <summary>
	/// Downloads one product JSON and makes it the current product here and in AppController.
	/// </summary>
	private IEnumerator DownloadProductData(string productID)
	{
		// URL is ServerURL + LayoutURL + "product/" + ID + ".json"; for example, ID "42" gives
		// ".../product/42.json" after the two prefixes.
		WWW productData = new WWW(Singleton<AppController>.Instance.ServerURL + 
			Singleton<NetworkController>.Instance.LayoutURL + "product/" + productID + ".json");
		
		yield return productData;
		
		Debug.Log("Download complete for " + productData.url + " " + Encoding.UTF8.GetString(productData.bytes));
		
		// An empty response leaves the previous currentProduct in place.
		if(productData.bytes.Length > 0)
		{
			currentProduct = Json.Deserialize(Encoding.UTF8.GetString(productData.bytes)) as Dictionary<string, object>;
			Debug.Log ("Downloaded product JSON " + currentProduct["id"]);
			Singleton<AppController>.Instance.CurrentProductData = currentProduct;
		}
	}
	
	/// <summary>
	/// Starts loading the trial product and marks the ID as not yet confirmed; a trial load in
	/// LoadVisualProductByID waits until correctTrialID turns true again.
	/// </summary>
	public void SetTrialID(string newID)
	{
		GetProductData(newID);
		correctTrialID = false;
	}
	
	/// <summary>
	/// Reads feature flags and the marker packs from the app config. Each pack names one "marker"
	/// or a "markers" list, and one "product" or a "products" list.
	/// </summary>
	public void SetFromConfig(IDictionary<string, object> config)
	{
		// Boolean.Parse accepts only "true" or "false" (any case, surrounding blanks ignored); a
		// missing key falls back to "false", but any other text throws.
		string tStr = Helper.GetFromContainer(config, "features.useProductMiniMode", "false");
		useProductMiniMode = Boolean.Parse(tStr);
		
		tStr = Helper.GetFromContainer(config, "features.useBuyNowButton", "false");
		useBuyNowButton = Boolean.Parse(tStr);
		
		tStr = Helper.GetFromContainer(config, "features.hasProductMenu", "false");
		hasProductMenu = Boolean.Parse(tStr);
		tStr = Helper.GetFromContainer(config, "features.hasStartScreen", "false");
		hasStartScreen = Boolean.Parse(tStr);
		tStr = Helper.GetFromContainer(config, "features.useIncrementalTextures", "false");
		useIncrementalTextures = Boolean.Parse(tStr);
		
		updateURL = Helper.GetFromContainer(config, "upgradeURL");

		//Setting data for local markers
		if(config.ContainsKey("markers"))
		{
			// Each entry of the markers list is read as a dictionary; the two lists below are
			// reused for every pack and cleared at the end of each one.
			IList markerPacks = config["markers"] as IList;
			List<string> currentMarkers = new List<string>();
			List<string> currentProducts = new List<string>();
			foreach(Dictionary<String, object> packDictionary in markerPacks)
			{
				if(packDictionary.ContainsKey("marker"))
				{
					// A single-marker pack is also written to the documents folder as
					// "<marker>.json" under layout/data/markers/; packs with a "markers" list are
					// not saved.
					Helper.SaveToDocuments(Json.Serialize(packDictionary), packDictionary["marker"].ToString()+".json", "layout/data/markers/");
					currentMarkers.Add(packDictionary["marker"].ToString());
				}
				else if(packDictionary.ContainsKey("markers"))
				{
					IList markers = packDictionary["markers"] as IList;
					for(int j = 0; j < markers.Count; j++)
					{
						currentMarkers.Add(markers[j].ToString());
					}
				}
				if(packDictionary.ContainsKey("product"))
				{
					Dictionary<string, object> product = packDictionary["product"] as Dictionary<string, object>;
					if(product.ContainsKey("id"))
					{
						// Product entries without an "id" are skipped.
						currentProducts.Add(product["id"].ToString());
					}
				}
				else if(packDictionary.ContainsKey("products"))
				{
					IList products = packDictionary["products"] as IList;
					for(int j = 0; j < products.Count; j++)
					{
						Dictionary<string, object> product = products[j] as Dictionary<string, object>;
						if(product.ContainsKey("id"))
						{
							currentProducts.Add(product["id"].ToString());
						}
					}
				}
				
				// Each marker of the pack gets its own copy of the pack's product IDs. If two
				// packs name the same marker, the first pack's list is kept and later ones are
				// ignored for that marker.
				foreach(string marker in currentMarkers)
				{
					if(!markerProducts.ContainsKey(marker))
					{
						markerProducts.Add(marker, new List<string>(currentProducts));
					}			
				}
				
				// Cleared only after the copies above, so the next pack starts empty without
				// changing the lists already stored.
				currentProducts.Clear();
				currentMarkers.Clear();
			}
		}
	}
	
	/// <summary>
	/// Initialises the products with basic attributes
	/// </summary>
	private void InitialiseVisualProduct()
	{
		// Order matters: the shadow step sets hasLights, which the next step uses to decide
		// whether lit texture arrays are allocated.
		SetVisualProductShadowAndLights();
		SetVisualProductAmountsAndURLs();
		GetDimensions();
		GetProductSpecificSettings();
	}
	
	private void GetProductSpecificSettings()
	{
		// Only the exact text "true", in any case, turns vertical movement on; a missing key gives
		// an empty string and leaves it off.
		string useYAxisMovement = Helper.GetFromContainer(currentProduct, "ar.useVerticalMovement", string.Empty);
		currentVisualProduct.useVerticalMovement = (useYAxisMovement.ToLower() == "true" );
		GetBuyNowAndBrand();
		GetScale();
	}
	
	/// <summary>
	/// Picks the product's buy-now link and starts a brand logo download when the logo is in use.
	/// </summary>
	private void GetBuyNowAndBrand()
	{
		if(useBuyNowButton)
		{
			string baseURL = Helper.GetFromContainer(currentProduct, "info.buyNowURL",string.Empty);	//5.3.2012. Added new tru buyNowURL variable.
			Singleton<ViewController>.Instance.buyNowIsProductURL = false;
			// Falls back to the product page URL and tells ViewController the link is a product
			// page rather than a buy-now URL.
			if(baseURL == string.Empty)
			{
				baseURL = Helper.GetFromContainer(currentProduct, "info.productURL", baseURL);
				Singleton<ViewController>.Instance.buyNowIsProductURL = true;
			}
			showBuyNow = (baseURL.Length > 3);
			
			if(showBuyNow)
			{
				currentVisualProduct.baseBuyNowURL = baseURL;
				buyNowURL = baseURL;
			} 
			else
			{
				buyNowURL = string.Empty;
			}
		}
		else
		{
			showBuyNow = false;
		}
		
		if(Singleton<ViewController>.Instance.UseBrandLogo) 
		{
			// previousBrandURL is the fallback, so a product with no brand image keeps the current
			// logo and starts no download.
			string brandURL = previousBrandURL;
			brandURL = Helper.GetFromContainer(currentProduct, "info.images.brand", brandURL);
			if(brandURL != previousBrandURL)
			{
				StartCoroutine(LoadBrandTexture(brandURL));
				previousBrandURL = brandURL;
			}
		}
	}
	
	/// <summary>
	/// Downloads a brand image into a new texture; the 2x2 size is only a starting point, because
	/// LoadImageIntoTexture resizes it to the image.
	/// </summary>
	private IEnumerator LoadBrandTexture(string url)
	{
		if(brandLogo != null)
		{
			DestroyImmediate(brandLogo);
		}
		
		WWW brandWWW = new WWW(url);
		yield return brandWWW;
		
		// An empty response leaves brandLogo as it is after the destroy above, so no logo is
		// available until a later load succeeds.
		if(brandWWW.bytes.Length > 0)
		{
			brandLogo = new Texture2D(2,2);
			brandWWW.LoadImageIntoTexture(brandLogo);
		}
	}

	/// <summary>
	/// Reads the product's base scale and whether a scale display is wanted.
	/// </summary>
	private void GetScale()
	{
		// A missing or unparseable ar.scale keeps the current base scale.
		string customScale = Helper.GetFromContainer(currentProduct, "ar.scale", currentBaseScale.ToString());
		float finalScale = currentBaseScale;

		string showScale = Helper.GetFromContainer(currentProduct, "ar.showScale", "false");
		// Only the exact lowercase text "true" enables it, unlike the case-insensitive check for
		// vertical movement.
		currentVisualProduct.showScale = (showScale == "true");

		// A single blank is treated like an empty value and keeps the current base scale.
		if(customScale == string.Empty || customScale == " ")
		{
			finalScale = currentBaseScale;
		}
		else
		{
			// float.TryParse follows the current culture, so a value like "1.5" parses as 1.5
			// where the decimal separator is a dot; in that case currentBaseScale becomes 1.5.
			if(!float.TryParse(customScale, out finalScale))
			{
				finalScale = currentBaseScale;
			}
		}
		
		currentBaseScale = finalScale;
	}
	
	private void GetDimensions()												  //5.3.2012. New height, width and depth variables
	{
		// Dimensions stay as text; PlaceItem shows each one as a label and skips any that is
		// empty.
		currentVisualProduct.height = Helper.GetFromContainer(currentProduct, "info.height", string.Empty);
		currentVisualProduct.width = Helper.GetFromContainer(currentProduct, "info.width", string.Empty);
		currentVisualProduct.depth = Helper.GetFromContainer(currentProduct, "info.depth", string.Empty);
	}
	
	/// <summary>
	/// Reads the "ar" block and sets the shadow URLs and the lights and occlusion modes.
	/// </summary>
	private void SetVisualProductShadowAndLights()
	{
		if (currentProduct == null) 
        {
            return;
        }
        
		Dictionary<string, object> ar = currentProduct["ar"] as Dictionary<string, object>;

		// A shadow needs both the model URL and the texture URL; with only one, hasShadow keeps
		// its earlier value, which is false on a new VisualProduct.
		if(ar.ContainsKey("contactShadowModelURL") && ar.ContainsKey("contactShadowTextureURL"))
		{
			currentVisualProduct.hasShadow = true;
			currentVisualProduct.shadowPlaneURL = Singleton<AppController>.Instance.ServerURL + ar["contactShadowModelURL"].ToString();
			currentVisualProduct.shadowPlaneTextureURL = Singleton<AppController>.Instance.ServerURL + ar["contactShadowTextureURL"].ToString();
		}
			
		if(ar.ContainsKey("mode"))
		{
			// Lights need mode "two_state" (any case) plus a second shadow texture URL;
			// "two_state" without that URL turns lights off.
			if(ar["mode"].ToString().ToLower() == "two_state" && ar.ContainsKey("contactShadowTextureURL2"))
			{
				currentVisualProduct.hasLights = true;
				currentVisualProduct.shadowPlaneTextureLightsURL = Singleton<AppController>.Instance.ServerURL + 
						ar["contactShadowTextureURL2"].ToString();
			}
			else
			{
				currentVisualProduct.hasLights = false;
			}
			
			// Occlusion mode reuses the shadow plane mesh as an invisible occluder in CreateModel
			// instead of a visible shadow.
			currentVisualProduct.hasOcclusion = ar["mode"].ToString().ToLower() == "occlusion";
		}
		
		// Lights chosen for a previous product are switched off when the new one has no lit
		// variant, so LoadVisualProductShadow does not ask for a lit texture URL that is not set.
		if(lightsOn && !currentVisualProduct.hasLights)
		{
			lightsOn = false;
		}
	}
	
	/// <summary>
	/// Sizes the per-model arrays and records, for each model and material, its texture URLs, live
	/// material settings, video URL, material type, buy-now URL and swatch.
	/// </summary>
	private void SetVisualProductAmountsAndURLs()
	{
		if (currentProduct == null) 
        {
            return;
        }
        
		Dictionary<string, object> ar = currentProduct["ar"] as Dictionary<string, object>;
		IList models = ar["models"] as IList;
	
		// Every per-model array is sized from this count, so mesh[i], meshURL[i] and
		// textureAmount[i] all refer to the same model entry in "ar.models".
		currentVisualProduct.meshAmount = models.Count;
        currentVisualProduct.id = currentProduct["id"].ToString();                                                  //10th of January - clearing item from memory
		currentVisualProduct.mesh = new Mesh[models.Count];
		currentVisualProduct.meshURL = new string[models.Count];
		currentVisualProduct.textureAmount = new int[models.Count];
		currentVisualProduct.instancedRenderers = new MeshRenderer[models.Count];
        currentVisualProduct.showSwatches = false;
        // Index of the model that owns the previous swatch; showSwatches turns on once one model
        // has two or more swatches.
        int lastParentIndex = -1;

		for(int i = 0; i < models.Count; i++)
		{
			Dictionary<string, object> model = models[i] as Dictionary<string, object>;
			IList productMaterials = null;
            
			if(model.ContainsKey("modelURL"))
			{
                currentVisualProduct.meshURL[i] = Singleton<AppController>.Instance.ServerURL + model["modelURL"].ToString();
            }
			
			if(model.ContainsKey("productMaterials"))//to prevent null reference exc
			{
				productMaterials = model["productMaterials"] as IList;
			}
			else
			{
				Debug.LogWarning("Could not find product materials in the product json.!");
				// Stops all processing at the first model without productMaterials: that model and
				// later ones get no texture data, and swatchAmount is not updated.
				return;
			}

			currentVisualProduct.textureAmount[i] = productMaterials.Count;
		
			currentVisualProduct.texture[i] = new Texture2D [productMaterials.Count];
			currentVisualProduct.textureSpecular[i] = new Texture2D [productMaterials.Count];
			
			currentVisualProduct.materialBuyNowURL[i] = new string[productMaterials.Count];
			
			if(currentVisualProduct.hasLights)
			{
				currentVisualProduct.textureLights[i] = new Texture2D [productMaterials.Count];
				currentVisualProduct.textureSpecularLights[i] = new Texture2D [productMaterials.Count];
			}
			
			currentVisualProduct.textureRealtimeInfo[i] = new LiveTextureInfo[productMaterials.Count];
			
			currentVisualProduct.videoTextures[i] = new VideoTextureInfo[productMaterials.Count];
		
			currentVisualProduct.textureType[i] = new string[productMaterials.Count];
			
			// j is the material index within model i. Every TextureInfo and ColorSwatch stores
			// this (i, j) pair, and the texture loaders and SetMaterial find their entries by it.
			for(int j = 0; j < productMaterials.Count; j++)
			{
				Dictionary<string, object> material = productMaterials[j] as Dictionary<string, object>;
				
				// A material without a "mode" key gets no texture entries and no type.
				if(material.ContainsKey("mode"))
				{
					// Live materials take their maps and shading values from a nested
					// "livematerial" block; their type becomes "LIVEMATERIAL".
					if(material["mode"].ToString() == "livematerial")
					{
						Debug.Log("Setting up the live material...");
						
						LiveTextureInfo liveInfo = new LiveTextureInfo();
						
						currentVisualProduct.textureType[i][j] = "LIVEMATERIAL";
						
						Dictionary<string, object> liveInfoContainer = material["livematerial"] as Dictionary<string, object>;
						if(liveInfoContainer.ContainsKey("specularMapURL"))
						{
							TextureInfo tInfo = new TextureInfo();
							
							tInfo.URL = string.Empty;
							// An empty or single-blank URL is kept as an empty entry; the loaders
							// skip short URLs, and SetMaterial skips empty or blank ones.
							if(liveInfoContainer["specularMapURL"].ToString() != string.Empty && liveInfoContainer["specularMapURL"].ToString() != " " )
							{
								tInfo.URL = Singleton<AppController>.Instance.ServerURL + liveInfoContainer["specularMapURL"].ToString();
							}
							tInfo.meshIndex = i;
							tInfo.textureIndex = j;
                        
							currentVisualProduct.specularTextures.Add(tInfo);
							Debug.Log("Added a specular texture: " + tInfo.URL);
						}
						
						if(liveInfoContainer.ContainsKey("diffuseMapURL"))
						{
							TextureInfo tInfo = new TextureInfo();
							tInfo.URL = string.Empty;
							
							if(liveInfoContainer["diffuseMapURL"].ToString() != string.Empty && liveInfoContainer["diffuseMapURL"].ToString() != " " )
							{
								tInfo.URL = Singleton<AppController>.Instance.ServerURL + liveInfoContainer["diffuseMapURL"].ToString();
							}
							tInfo.meshIndex = i;
							tInfo.textureIndex = j;
                        
							currentVisualProduct.diffuseTextures.Add(tInfo);
							Debug.Log("Added a diffuse texture: " + tInfo.URL);
						}
						
						if(liveInfoContainer.ContainsKey("specularIntensity") && 
								liveInfoContainer["specularIntensity"].ToString() != string.Empty)
						{
							liveInfo.specIntensity = float.Parse(liveInfoContainer["specularIntensity"].ToString());
							Debug.Log("Added a specularIntensity: " + liveInfo.specIntensity);
						}
						
						if(liveInfoContainer.ContainsKey("specularSharpness") && 
								liveInfoContainer["specularSharpness"].ToString() != string.Empty)
						{
							// The JSON value is a 0 to 1 fraction mapped onto a shininess from 2
							// to 8; Lerp clamps the fraction, so 0.5 gives 5 and 1.7 gives 8.
							liveInfo.specSharpness = Mathf.Lerp(2f, 
									8f, float.Parse(liveInfoContainer["specularSharpness"].ToString()));
							Debug.Log("Added a specularSharpness: " + liveInfo.specSharpness);
						}
						
						if(liveInfoContainer.ContainsKey("fresnelStrength") && 
								liveInfoContainer["fresnelStrength"].ToString() != string.Empty)
						{
							liveInfo.fresnelStrength = float.Parse(liveInfoContainer["fresnelStrength"].ToString());
							Debug.Log("Added a fresnelStrength: " + liveInfo.fresnelStrength);
						}
						
						if(liveInfoContainer.ContainsKey("diffuseMapTile") && 
								liveInfoContainer["diffuseMapTile"].ToString() != string.Empty)
						{
							// One tiling number is used for both axes, so "2" tiles the diffuse
							// map twice along X and Y.
							liveInfo.diffuseTileX = float.Parse(liveInfoContainer["diffuseMapTile"].ToString());
							liveInfo.diffuseTileY = liveInfo.diffuseTileX;
							Debug.Log("Added a tiling: " + liveInfo.diffuseTileX);
						}
		
						if(liveInfoContainer.ContainsKey("specularMapTile") && 
								liveInfoContainer["specularMapTile"].ToString() != string.Empty)
						{
							liveInfo.specularTileX = float.Parse(liveInfoContainer["specularMapTile"].ToString());
							liveInfo.specularTileY = liveInfo.specularTileX;
							Debug.Log("Added a specularMapTile: " + liveInfo.specularTileX);
						}
						
						if(liveInfoContainer.ContainsKey("normalMapTile") && 
								liveInfoContainer["normalMapTile"].ToString() != string.Empty)
						{
							liveInfo.normalTileX = float.Parse(liveInfoContainer["normalMapTile"].ToString());
							liveInfo.normalTileY = liveInfo.normalTileX;
							Debug.Log("Added a normalMapTile: " + liveInfo.normalTileX);
						}
		
						if(liveInfoContainer.ContainsKey("diffuseColor") && 
								liveInfoContainer["diffuseColor"].ToString() != string.Empty)
						{
							string diffuseStr = liveInfoContainer["diffuseColor"].ToString();
							// Colours are four comma-separated 0 to 255 integers; "255,128,0,255"
							// becomes (1, 0.502, 0, 1). Fewer than four parts or a non-integer
							// part throws.
							string[] rgba = diffuseStr.Split(',');
							Color diffuseColor = new Color(int.Parse(rgba[0])/255f, int.Parse(rgba[1])/255f,int.Parse(rgba[2])/255f, int.Parse(rgba[3])/255f);
							liveInfo.diffuseColor = diffuseColor;
							Debug.Log("Added a diffuseColor: " + diffuseStr);						
						}
						
						if(liveInfoContainer.ContainsKey("specularColor") && 
								liveInfoContainer["specularColor"].ToString() != string.Empty)
						{
							string specStr = liveInfoContainer["specularColor"].ToString();
							string[] rgba = specStr.Split(',');
							Color specularColor = new Color(int.Parse(rgba[0])/255f, int.Parse(rgba[1])/255f,int.Parse(rgba[2])/255f, int.Parse(rgba[3])/255f);
							liveInfo.specColor = specularColor;
							Debug.Log("Added a specColor: " + specStr);						
						}
						
						if(liveInfoContainer.ContainsKey("normalMapURL"))
						{
							TextureInfo tInfo = new TextureInfo();
							if(liveInfoContainer["normalMapURL"].ToString() != string.Empty && liveInfoContainer["normalMapURL"].ToString() != " " )
							{
								tInfo.URL = Singleton<AppController>.Instance.ServerURL + liveInfoContainer["normalMapURL"].ToString();
							}
							else
							{
								tInfo.URL = string.Empty;
							}
							tInfo.meshIndex = i;
							tInfo.textureIndex = j;
                        
							currentVisualProduct.normalTextures.Add(tInfo);
							Debug.Log("Added a normal map: " + tInfo.URL);
						}
						
						currentVisualProduct.textureRealtimeInfo[i][j] = liveInfo;
					}
					else if(material.ContainsKey("video"))
					{
						Dictionary<string, object> videoStr = material["video"] as Dictionary<string, object>;
						if(videoStr.ContainsKey("videoURL"))
						{
							TextureInfo tInfo = new TextureInfo();
                        
							tInfo.URL = Singleton<AppController>.Instance.ServerURL + videoStr["videoURL"].ToString();
							tInfo.meshIndex = i;
                       		tInfo.textureIndex = j;
                        
							//reuse in VideoTextureInfo & VideoTextureHelper
							currentVisualProduct.diffuseTextures.Add(tInfo);

							currentVisualProduct.textureType[i][j] = "VIDEO";
						}
					}	
					else
					{
						// With incremental textures, each entry of "textures" adds diffuse URLs
						// tagged with its resolution; GetTextureURLByResolution later picks the
						// smallest resolution present.
						if(useIncrementalTextures)
						{
							if(material.ContainsKey("textures"))
							{
								IList textures = material["textures"] as IList;
							
								for(int t = 0; t < textures.Count; t ++ )
								{
									Dictionary<string, object> texObj = textures[t] as Dictionary<string, object>;
								
									if(texObj.ContainsKey("resolution"))
									{
										// int.Parse throws on a non-numeric resolution; entries
										// without "resolution" are skipped entirely.
										int resolutionVal = int.Parse(texObj["resolution"].ToString());
									
										if(texObj.ContainsKey("diffuseURL"))
										{
											TextureInfo tInfo = new TextureInfo();
											tInfo.resolution = resolutionVal;
			                        		tInfo.meshIndex = i;
			                        		tInfo.textureIndex = j;
											
											tInfo.URL = Singleton<AppController>.Instance.ServerURL + texObj["diffuseURL"].ToString();
											currentVisualProduct.diffuseTextures.Add(tInfo);
										}
										
										if(texObj.ContainsKey("diffuseURL2"))
										{
											TextureInfo tInfo = new TextureInfo();
											tInfo.resolution = resolutionVal;
			                        		tInfo.meshIndex = i;
			                        		tInfo.textureIndex = j;
											
											tInfo.URL = Singleton<AppController>.Instance.ServerURL + texObj["diffuseURL2"].ToString();
											currentVisualProduct.diffuseLightsTextures.Add(tInfo);
										}
									}
								}
							}
						}
						else if(material.ContainsKey("diffuseURL"))
						{
							Debug.Log("Setting up the diffuse url.");
							
							TextureInfo tInfo = new TextureInfo();
                        
							tInfo.URL = Singleton<AppController>.Instance.ServerURL + material["diffuseURL"].ToString();
							tInfo.meshIndex = i;
                        	tInfo.textureIndex = j;
                        
							currentVisualProduct.diffuseTextures.Add(tInfo);
							Debug.Log("Added a diffuse texture: " + tInfo.URL);

							// A second, lit diffuse texture is recorded only when its URL is
							// longer than three characters.
							if(material.ContainsKey("diffuseURL2") && material["diffuseURL2"].ToString().Length > 3)
							{
								TextureInfo tInfo2 = new TextureInfo();
								tInfo2.meshIndex = i;
                        		tInfo2.textureIndex = j;
								
			                    tInfo2.URL = Singleton<AppController>.Instance.ServerURL + material["diffuseURL2"].ToString();
								currentVisualProduct.diffuseLightsTextures.Add(tInfo2);
							}

						}
						
						
						if(material.ContainsKey("mode"))
						{
							// The upper-cased mode becomes the material type that SetMeshShader,
							// SetMaterial and CreateProductTextureFromBytes switch on, such as
							// "OPAQUE" or "TRANSPARENT".
							currentVisualProduct.textureType[i][j] = material["mode"].ToString().ToUpper();
						}
					}
				}
				
				// A per-material buy-now URL replaces the product's link in SetMaterial when this
				// material is applied.
				if(material.ContainsKey("info"))	//5.3.2012
				{
					Dictionary<string, object> infoContainer = material["info"] as Dictionary<string, object>;
					if(infoContainer.ContainsKey("buyNowURL"))
					{
						//URL is added.
						currentVisualProduct.materialBuyNowURL[i][j] = infoContainer["buyNowURL"].ToString();
					}
				}
				
				// Only materials with a "swatchURL2x" entry become selectable swatches; the
				// model's and material's names, when given, are used for the category and label.
				if(material.ContainsKey("swatchURL2x"))
				{
					ColorSwatch newSwatch = new ColorSwatch();
					newSwatch.meshIndex = i;
                    newSwatch.textureIndex = j;
                    
                    newSwatch.swatchURL = Singleton<AppController>.Instance.ServerURL + material["swatchURL2x"].ToString();
	
					newSwatch.categoryName = string.Empty;
                    if(model.ContainsKey("name"))
                    {
                        newSwatch.categoryName = model["name"].ToString();
                    }
                    
                    newSwatch.textureName = string.Empty;
                    
                    if(material.ContainsKey("name"))
                    {
                        newSwatch.textureName = material["name"].ToString();
                    }

					currentVisualProduct.swatches.Add(newSwatch);

                    // Because swatches are added in model order, this is true when the previous
                    // swatch came from the same model. So a product whose models each have one
                    // swatch never shows swatches.
                    if(i == lastParentIndex)
                    {
                        currentVisualProduct.showSwatches = true;
                    }
                    lastParentIndex = i;
				}
			}
			
			// Updated after each model, so it equals the list count only when the loop reaches the
			// last model.
			currentVisualProduct.swatchAmount = currentVisualProduct.swatches.Count;
		}
	}
	
	///Toggles the lights of the visualProduct.
	public void ToggleLights()
	{
		StartCoroutine(ToggleLightsRoutine());
	}
	
	/// <summary>
	/// Does nothing unless the product is fully loaded and has a lit variant. It re-applies every
	/// mesh material and then reloads the shadow texture for the current lightsOn value.
	/// </summary>
	private IEnumerator ToggleLightsRoutine()
	{
		if(currentVisualProduct.isFullyLoaded && currentVisualProduct.hasLights)
		{
			yield return StartCoroutine(RefreshMaterial());
			// forceDownload false: the shadow plane mesh is already loaded, so only the texture
			// for the new lights state is read from cache or downloaded.
			yield return StartCoroutine(LoadVisualProductShadow(false));

		    if (currentVisualProduct.shadowMeshInstance != null)
		    {
				if (currentVisualProduct.shadowMeshInstance.material != null)
		        {
		            if (currentVisualProduct.shadowMeshInstance.material.GetTexture("_MainTex") != null)
		            {
		                // The old shadow texture and material are destroyed before replacing them,
		                // so lights toggling does not build up copies in memory.
		                DestroyImmediate(currentVisualProduct.shadowMeshInstance.material.GetTexture("_MainTex"));
		            }
		            DestroyImmediate(currentVisualProduct.shadowMeshInstance.material);
		        }
				// The Resources material is instantiated so the texture set on the next line
				// changes only this copy.
				currentVisualProduct.shadowMeshInstance.material = lightsOn ? Instantiate(GetMaterialFromResources("Lights")) as Material:
						Instantiate(GetMaterialFromResources("Shadow")) as Material;
		        currentVisualProduct.shadowMeshInstance.material.SetTexture("_MainTex", currentVisualProduct.shadowPlaneTexture);
		    }
		}
	}
	
	
	///Coroutine for loading bytes from disk cache. (10feb)
	private IEnumerator LoadVisualData(bool forceDownload = false)
	{
		// Start time for loadingTime, measured again in LoadVisualProductByID when the model is
		// about to be built.
		loadingStartedTime = Time.timeSinceLevelLoad;
		loadingTime = 0;
		// Cleared here so a failure from an earlier load is not mistaken for one in this pass; the
		// retry clears it again.
		downloadError = string.Empty;
		
		Debug.Log(currentVisualProduct.id);
		
		Debug.Log("Downloading shadows");
		yield return StartCoroutine(LoadVisualProductShadow(forceDownload));

		if(downloadError == string.Empty)
		{
			if(Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
	        {
	            // Losing the marker while in the AR scene ends the load silently; the caller sees
	            // no error and checks currentTrackTarget itself.
	            if(currentTrackTarget == null)
	            {
					yield break;
	            }

	            Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(true, 1);
	        }

			Debug.Log("Downloading meshes");
			yield return StartCoroutine(LoadVisualProductModels(forceDownload));

	        if(currentTrackTarget == null)
	        {
				yield break;
	        }
			Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(true, 2);

			Debug.Log("Downloading textures");
			// Not awaited: texture loading keeps running in the background after the first
			// material of each mesh is ready, which is when texturesInitLoaded becomes true.
			StartCoroutine(LoadVisualProductTextures(forceDownload));
			
			// Also ends when a download fails, so an error does not leave this loop waiting
			// forever.
			while(!currentVisualProduct.texturesInitLoaded && downloadError == string.Empty)
			{
				yield return null;
			}

			if(Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
	        {
	            if(currentTrackTarget == null)
	            {
					yield break;
	            }

				Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(true, 3);
	        }
	
			Debug.Log("Downloading Swatches");
			// Also not awaited; LoadVisualProductColorSwatches sets swatchesInitLoaded once the
			// first swatch of the first mesh is ready.
			StartCoroutine(LoadVisualProductColorSwatches());

			// Ends on a download error too, like the texture wait above: the swatch loader quits on it.
			while(!currentVisualProduct.swatchesInitLoaded && downloadError == string.Empty)
			{
				yield return null;
			}
			// Set even when the swatch wait ended by an error; the error branch below handles that
			// case.
			currentVisualProduct.isInitiallyLoaded = true;
		}

		if(Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
		{
			Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(true, 4);
		}

		if(downloadError != string.Empty)
		{
			bool onlineAvailable = Singleton<AppController>.Instance.IsOnlineAvailable();
			
			Debug.Log("DownloadError: " + downloadError);
			// The first failure with a network available repeats the whole load, bypassing the
			// cache so that broken cached files are replaced.
			if(!forceDownload && onlineAvailable)
			{
				// Started by name, like the first call in LoadVisualProductByID, so
				// StopCoroutine("LoadVisualData") in UntrackTarget can also stop the retry.
				yield return StartCoroutine("LoadVisualData", true);	//Second time trying download, URL could have changed
			}
			else
			{
	            loadingProductData = false;

				//If it is not a network issue, offline mode is off or file is not found.
				if(!onlineAvailable && Singleton<AppController>.Instance.UseOfflineMode)
				{
					yield break;
				}
				
				Helper.DisplayNativeMessage("Download Failed!", "Error: " + downloadError + "("+downloadError.Length+")");
				if(Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
				{
					Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
				}
			}
		}
		else
		{
			// On success the product name is recorded as cached.
			string productName = Helper.GetFromContainer(currentProduct, "info.name", string.Empty);
			Singleton<CacheController>.Instance.SaveProductCachedByName(productName);
		}
	}
	
	/// <summary>
	/// Coroutine for loading the shadow plane and shadow and light textures from backend server or from local file cache. 
	/// </summary>
	private IEnumerator LoadVisualProductShadow(bool forceDownload = false)
	{
		if(currentVisualProduct.hasShadow)
		{
	        // The plane mesh does not depend on the lights state, so a lights toggle reuses it and
	        // only the texture step below runs.
	        if(currentVisualProduct.shadowPlane == null)
			{
				// With forceDownload the file is downloaded again, as for the shadow texture below.
				if(Singleton<CacheController>.Instance.ProductIsCached(currentVisualProduct.shadowPlaneURL) && !forceDownload) 	//check if already Cached. cache folder
			    {
					Singleton<CacheController>.Instance.LoadBytesFromDisk(currentVisualProduct.shadowPlaneURL);
					while(!loadedBytes.ContainsKey(currentVisualProduct.shadowPlaneURL))
					{
						yield return null;
					}

	                // Bytes are still consumed when the marker was lost, but no mesh is built for
	                // a model that will not be shown.
	                if(currentTrackTarget != null)
	                {
						currentVisualProduct.shadowPlane = CreateMeshFromBytes(loadedBytes[currentVisualProduct.shadowPlaneURL]);
	                }
					// Removed after use so the bytes do not stay in memory and a later wait for
					// this URL sees new bytes.
					loadedBytes.Remove(currentVisualProduct.shadowPlaneURL);
			    } 
				else
				{
					// In offline mode with no connection, an uncached file is reported as an error
					// instead of being requested.
					if(Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable())
					{
						downloadError = "No Internet connection!";
						yield break;
					}
					
					WWW shadowPlaneWWW = new WWW(currentVisualProduct.shadowPlaneURL);
					Debug.Log(currentVisualProduct.shadowPlaneURL);
					while(!shadowPlaneWWW.isDone)
					{
						// Polls the request each frame; any error text stops the shadow stage and
						// is left for LoadVisualData to handle.
						if(shadowPlaneWWW.error != null)
		                {
							downloadError = shadowPlaneWWW.error; 
		                    yield break; 
		                }
						yield return null;
					}
					
					if(shadowPlaneWWW.bytes.Length > 0)
					{
		                if(currentTrackTarget != null)
		                {
			                currentVisualProduct.shadowPlane = MeshSerializer.ReadMeshFromWWW(shadowPlaneWWW);
		                }
						// The downloaded file is cached even when no mesh was built, so the next
						// track can read it from disk.
						Singleton<CacheController>.Instance.SaveBytesToDisk(shadowPlaneWWW.bytes, currentVisualProduct.shadowPlaneURL, false, false);
					}
				}
			}
			
			string shadowTextureURL = string.Empty;
			// Picks the lit or plain shadow texture; lightsOn has already been reset for products
			// without lights.
			shadowTextureURL = lightsOn ? currentVisualProduct.shadowPlaneTextureLightsURL : currentVisualProduct.shadowPlaneTextureURL;
			
			//30th of January Memory and Object clear fix
			if(Singleton<CacheController>.Instance.ProductIsCached(shadowTextureURL) && !forceDownload)
			{
				Singleton<CacheController>.Instance.LoadBytesFromDisk(shadowTextureURL);

				while(!loadedBytes.ContainsKey(shadowTextureURL))
				{
					yield return null;
				}

                if(currentTrackTarget != null)
                {
					currentVisualProduct.shadowPlaneTexture = CreateShadowTextureFromBytes(loadedBytes[shadowTextureURL], Singleton<AssetController>.Instance.LightsOn);
                }
				loadedBytes.Remove(shadowTextureURL);
			}
			else
			{
				if(Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable())
				{
					downloadError = "No Internet connection!";
					yield break;
				}
				
				Debug.Log(shadowTextureURL);
				WWW shadowTextureWWW = new WWW(shadowTextureURL);
				while(!shadowTextureWWW.isDone)
				{
					if(shadowTextureWWW.error != null)
	                {
						downloadError = shadowTextureWWW.error; 
	                    yield break; 
	                }
					
					yield return null;
				}

				//If the item was found, it is cached.
				if(shadowTextureWWW.bytes.Length > 0)
				{
	                if(currentTrackTarget != null)
	                {
						currentVisualProduct.shadowPlaneTexture = CreateShadowTextureFromBytes(shadowTextureWWW.bytes, lightsOn);
	                }
					Singleton<CacheController>.Instance.SaveBytesToDisk(shadowTextureWWW.bytes, shadowTextureURL, false, false);
				}
			}
		}
	}
	
	/// <summary>
	/// Creates a Mesh Object from received bytes from disk (MeshSerializer.cs)
	/// </summary>
	private Mesh CreateMeshFromBytes(byte[] meshBytes)
	{
		return MeshSerializer.ReadMesh(meshBytes); 
	}
	
	/// <summary>
	/// Creates a shadow texture with alpha transparency from bytes read from disk.
	/// </summary>
	private Texture2D CreateShadowTextureFromBytes(byte[] textureData, bool isLight = false)
	{
		// The 1024x1024 size is replaced by the image size when LoadImage reads the bytes.
		Texture2D texture = new Texture2D(1024, 1024, TRANSPARENT_FORMAT, false);
		texture.LoadImage(textureData);
		texture.name = "ShadowTex";
		
		Color[] newPixels = texture.GetPixels ();
		// The texture is treated as square: 1024x1024 pixels give baseSize 1024, so the centre
		// used for the fade is (512, 512).
		int baseSize = Mathf.RoundToInt(Mathf.Sqrt(newPixels.Length));
		int currentY = 0;
		int indexLineUp = -1;
		
		for(int i = 0; i < newPixels.Length; i ++)
		{
			indexLineUp ++;
			// The red channel decides the alpha. A lit texture gets alpha 1 - r and keeps its
			// colour, so red 0.8 gives alpha 0.2. A shadow gets alpha r and turns black, so red
			// 0.8 gives black at 0.8.
			if(isLight)
			{
				newPixels[i].a = (newPixels[i].r * -1) + 1;
			}
			else
			{
				newPixels[i].a =  newPixels[i].r;
				newPixels[i].r = 0;
				newPixels[i].g = 0;
				newPixels[i].b = 0;
			}
			
			// indexLineUp and currentY follow the pixel's column and row so the fade depends on
			// distance from the centre.
			float distance = Mathf.Sqrt(Vector2.SqrMagnitude(new Vector2(indexLineUp, currentY) - new Vector2(baseSize/2f, baseSize/2f)));
			// Distance from centre to corner: for baseSize 1024, sqrt(512² + 512²) ≈ 724, so a
			// corner pixel evaluates the curve near 1 and the centre at 0.
			float maxDistance = Mathf.Sqrt(Vector2.SqrMagnitude(new Vector2(baseSize, baseSize) - new Vector2(baseSize / 2f, baseSize / 2f)));

			// The curve's value scales shadowFadeAmount into the amount removed, and alpha is
			// clamped at 0. With the curve at 0.5, an alpha of 0.8 becomes 0.8 - 0.2 = 0.6.
			newPixels[i].a = Mathf.Max(( newPixels[i].a - Mathf.Lerp(0, shadowFadeAmount, shadowFadeCurve.Evaluate(distance / maxDistance))), 0);
			
			if(i == baseSize*(currentY+1))
			{
				currentY ++;
				indexLineUp = -1;
			}   	
		}
		
        // The edited pixels go into a fresh texture in TRANSPARENT_FORMAT, and the decoded one is
        // destroyed at once so two full-size copies do not stay alive.
        Texture2D finalTexture = new Texture2D(texture.width, texture.height, TRANSPARENT_FORMAT, false);
        finalTexture.name = "AlphaTex";

        DestroyImmediate(texture);
		texture = null;
		finalTexture.SetPixels (newPixels);
		finalTexture.Apply ();

        newPixels = null;
        return finalTexture;
	}
	
	/// <summary>
	/// Coroutine for downloading and initialising all 3D models.
	/// </summary>
	private IEnumerator LoadVisualProductModels(bool forceDownload = false)
	{
		int meshAmount = currentVisualProduct.mesh.Length;
		
		for(int i = 0; i < meshAmount; i ++)
		{
			//Find in persistentCachePath. Folder not included
			if(Singleton<CacheController>.Instance.ProductIsCached(currentVisualProduct.meshURL[i]) && !forceDownload)
			{
				Singleton<CacheController>.Instance.LoadBytesFromDisk(currentVisualProduct.meshURL[i]);

				while(!loadedBytes.ContainsKey(currentVisualProduct.meshURL[i]))
				{
					yield return null;
				}
				
				try
				{
	                if(currentTrackTarget != null)
	                {
						currentVisualProduct.mesh[i] = CreateMeshFromBytes(loadedBytes[currentVisualProduct.meshURL[i]]);
	                }
				}
                catch(EndOfStreamException e)
                {
					downloadError = e.ToString();
                    yield break;
                }
				
				loadedBytes.Remove(currentVisualProduct.meshURL[i]);
			}
			else
			{
				if(Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable())
				{
					downloadError = "No Internet connection!";
					yield break;
				}
				
				// URLs of one character or less are skipped, so a model without a usable URL keeps
				// a null mesh.
				if(currentVisualProduct.meshURL[i].Length>1)
				{
					WWW meshWWW = new WWW(currentVisualProduct.meshURL[i]);
					yield return meshWWW;

					if(meshWWW.error != null)
	                {
						downloadError = meshWWW.error; 
	                    yield break; 
	                }

					if(meshWWW.bytes.Length > 0)
					{
		                if(currentTrackTarget != null)
		                {
							currentVisualProduct.mesh[i] = MeshSerializer.ReadMeshFromWWW(meshWWW);
		                }
						// Saved to the cache even when the marker was lost and no mesh was built.
						Singleton<CacheController>.Instance.SaveBytesToDisk(meshWWW.bytes, currentVisualProduct.meshURL[i], false, false);
					}
					else
					{
						Debug.LogError("Mesh received was zero bytes!");
					}
				}
			}
			
		}
		
		currentVisualProduct.meshesInitLoaded = true;
	}
	
	/// <summary>
	/// Coroutine for downloading and initialising all textures for the visual product.
	/// </summary>
	private IEnumerator LoadVisualProductTextures(bool forceDownload = false)
	{
		bool allTexturesLoaded = false;
		int textureIndex = 0;
		
		string textureType = string.Empty;
		// Example: meshes with 3 and 1 materials. Pass 0 loads (0,0) and (1,0), pass 1 loads
		// (0,1), pass 2 loads (0,2), pass 3 finds none and ends the loop.
		while(!allTexturesLoaded)
        {			
			//For some reason there was issues with the loop after leaving and coming back... manual break added! >_<
			if(Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable())
			{
				downloadError = "No Internet connection!";
				yield break;
			}
			
			// The product can be cleared while this runs in the background; a null product ends
			// the loop.
			if(currentVisualProduct == null)
			{
				yield break;
			}
			
            int texturesLoadedThisLoop = 0;

            if(currentVisualProduct.mesh != null)
            {
                int meshAmount = currentVisualProduct.mesh.Length;
                for(int i = 0; i < meshAmount; i ++)
                {
                    if(textureIndex < currentVisualProduct.textureAmount[i])
                    {
                        texturesLoadedThisLoop += 1;

						textureType = currentVisualProduct.textureType[i][textureIndex];

						// Plain textures are saved with both flags false; the second action saves
						// videos with both flags true, so they take the video path described at
						// CreateColorSwatch.
						System.Action<WWW, string> saveAction = (www, url)=>{
							Singleton<CacheController>.Instance.SaveBytesToDisk(www.bytes, url, false, false);
						};
						System.Action<WWW, string> action = (www, url)=>{
							// textureType is read when DownloadTextures calls the action, within
							// the same yield, so it still holds this material's type.
							bool isVideo = textureType == "VIDEO";
							Singleton<CacheController>.Instance.SaveBytesToDisk(www.bytes, url, isVideo, isVideo);
						};

						// Live materials also fetch specular maps, the lit variant only when the
						// product has lights, and normal maps.
						if(textureType == "LIVEMATERIAL")//7th of jan  reduce texture loading in case of live material
						{
							string specularURL = GetTextureURLByResolution(currentVisualProduct.specularTextures, i, textureIndex, 1);
							if(specularURL.Length > 2)
							{
								yield return StartCoroutine(DownloadTextures(specularURL, forceDownload, saveAction));
							}

							if(currentVisualProduct.hasLights)
							{
								specularURL = GetTextureURLByResolution(currentVisualProduct.specularLightsTextures, i, textureIndex, 1);
								if( specularURL.Length > 2)
								{
									yield return StartCoroutine(DownloadTextures(specularURL, forceDownload, saveAction));
								}
							}

							string normalURL = GetTextureURLByResolution(currentVisualProduct.normalTextures, i, textureIndex, 1);
							if(normalURL.Length > 2)
							{
								yield return StartCoroutine(DownloadTextures(normalURL, forceDownload, saveAction));
							}
						}
						
						// Diffuse textures are downloaded before their lit variant, and the lit
						// variant is only looked for when a diffuse URL exists.
						string textureURL = GetTextureURLByResolution(currentVisualProduct.diffuseTextures, i, textureIndex, 1);
						if (!string.IsNullOrEmpty(textureURL))
						{
							yield return StartCoroutine(DownloadTextures(textureURL, forceDownload, action));
							
							textureURL = GetTextureURLByResolution(currentVisualProduct.diffuseLightsTextures, i, textureIndex, 1);
							if(textureURL != string.Empty && textureURL != " ")
							{
								yield return StartCoroutine(DownloadTextures(textureURL, forceDownload, saveAction));
							}
						}
                    }
                }
            }

            // Set after the first pass, so the wait in LoadVisualData lets the model appear as
            // soon as every mesh's first material is cached.
            currentVisualProduct.texturesInitLoaded = true;

            textureIndex += 1;
            if(texturesLoadedThisLoop == 0)
            {
	            allTexturesLoaded = true;
            }
        }
		
		currentVisualProduct.texturesFullyLoaded = true;
	}

	/// <summary>
	/// Downloads one file unless it is cached, and hands the bytes to action for saving;
	/// forceDownload fetches it even when cached.
	/// </summary>
	private IEnumerator DownloadTextures(string url, bool forceDownload, Action<WWW, string> action)
	{
		if(!Singleton<CacheController>.Instance.ProductIsCached(url) || forceDownload)
		{
			Debug.Log("texture URL: " + url);
			WWW www = new WWW(url);
			yield return www;
			
			// The error is recorded and nothing is saved. The pass loop does not check
			// downloadError itself, so remaining textures are still requested.
			if(www.error != null)
			{
				downloadError = www.error; 
				yield break; 
			}
			
			if(www.bytes.Length > 0)
			{
				action(www, url);
			}
		}
	}
	
	/// <summary>
	/// Gets the best texture URL choice based on given resolution parameter.
	/// </summary>
	string GetTextureURLByResolution(List<TextureInfo> textureList, int meshIndex, int textureIndex, int resolution)
	{
		string result = string.Empty;
		TextureInfo container = textureList.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex && x.resolution == resolution);
		if(container != null)
		{
			result = container.URL;
		}
		else if(resolution < 4096)
		{
			return GetTextureURLByResolution(textureList, meshIndex, textureIndex, resolution*2);
		}
		
		return result;
	}
	
	/// <summary>
	/// Downloads the swatches and saves the file locally.
	/// </summary>
	public IEnumerator LoadVisualProductColorSwatches()
	{
        if(currentVisualProduct.showSwatches)
        {
    		int swatchTexturesLoaded = 0;
    		foreach(ColorSwatch swatch in currentVisualProduct.swatches)
    		{
    			StartCoroutine(CreateColorSwatch(swatch));
    		}
        
    		while(swatchTexturesLoaded < currentVisualProduct.swatchAmount)
    		{
    			swatchTexturesLoaded = 0;
            
    			foreach(ColorSwatch swatch in currentVisualProduct.swatches)
    			{
    				if(swatch.isLoaded)
    				{
    					swatchTexturesLoaded ++;
                    
    					// The swatch for mesh 0, material 0 decides initial readiness, so
    					// LoadVisualData can continue without waiting for every swatch.
    					if(swatch.meshIndex == 0 && swatch.textureIndex == 0)
    					{
    						currentVisualProduct.swatchesInitLoaded = true;
    					}
    				}
    			}
                
    			// A swatch download that fails writes downloadError; polling stops, and
    			// isFullyLoaded and swatchesInitLoaded are left unset.
    			if(downloadError != string.Empty)
    			{
    				yield break;
    			}
                yield return null;
    		}
        }

        currentVisualProduct.isFullyLoaded = true;
        currentVisualProduct.swatchesInitLoaded = true;
	}
	
	
	/// <summary>
	/// Returns a new texture with the target's colours and the source's alpha, sampled so the
	/// source fits the target's size; both textures are treated as square.
	/// </summary>
	private Texture2D CopyAlphaChannelFrom(Texture2D sourceTexture, Texture2D targetTexture)
	{
		//Get the source pixels:
		Color32[] sourcePixels = sourceTexture.GetPixels32();
		
		//Get the target pixels:
		Color32[] targetPixels = targetTexture.GetPixels32();
		
		//Scale the two column & row indices:
		Color32[,] srcPixels = CreateSquaredPixelsArray(sourcePixels);
		Color32[,] tgtPixels = CreateSquaredPixelsArray(targetPixels);

		// Ratio of pixel counts; its square root is the source step per target pixel. A 256x256
		// source over a 64x64 target gives scale 16 and step 4, so 64 × 64 samples fill the 4096
		// target pixels.
		float scale = ((float)srcPixels.Length / (float)tgtPixels.Length);
		
		int num = 0;
		
		for (float cy = 0; cy < sourceTexture.height; cy += Mathf.Sqrt(scale)) {
			for (float cx = 0; cx < sourceTexture.width; cx += Mathf.Sqrt(scale)) {
				// Both indices are clamped, because rounding a fractional step can produce one
				// sample too many or a coordinate past the last row or column.
				targetPixels[Mathf.Min(num, targetPixels.Length - 1)].a = 
					srcPixels[Mathf.Min(Mathf.RoundToInt(cx), sourceTexture.width - 1), Mathf.Min(Mathf.RoundToInt(cy), sourceTexture.height - 1)].a; 
					
				
				num++;
			}
		}
		
		Texture2D finalTexture = new Texture2D(targetTexture.width, targetTexture.height, TRANSPARENT_FORMAT, false);
		

		finalTexture.SetPixels32(targetPixels);
		finalTexture.Apply();
		
		return finalTexture;
	}
	
	/// <summary>
	/// Copies a flat pixel array into a [column, row] grid whose side is the square root of the
	/// length; 4096 pixels become 64x64, with pixel 65 at [1, 1].
	/// </summary>
	private Color32[,] CreateSquaredPixelsArray(Color32[] pixels)
	{
		Color32[,] result = new Color32[Mathf.RoundToInt(Mathf.Sqrt(pixels.Length)), Mathf.RoundToInt(Mathf.Sqrt(pixels.Length))];
		int num = 0;
		for(int cy = 0; cy < Mathf.Sqrt(pixels.Length); cy++)
		{
			for(int cx = 0; cx < Mathf.Sqrt(pixels.Length); cx++)
			{
				result[cx,cy] = pixels[num];
				num++;
			}
		}
		
		return result;
	}
		
	/// <summary>
	/// Loads one swatch image, adds it to the UI if a marker is tracked, waits until the matching
	/// diffuse texture is cached, then marks the swatch loaded.
	/// </summary>
	private IEnumerator CreateColorSwatch(ColorSwatch thisSwatch)
	{
		if(Singleton<CacheController>.Instance.ProductIsCached(thisSwatch.swatchURL))
		{
        	// Load bytes
			Singleton<CacheController>.Instance.LoadBytesFromDisk(thisSwatch.swatchURL);

			while(!loadedBytes.ContainsKey(thisSwatch.swatchURL))
			{
				yield return null;
			}
			
			// Cached swatches were saved after alpha masking, so their bytes are used as they are.
			thisSwatch.swatchTexture = CreateProductTextureFromBytes(loadedBytes[thisSwatch.swatchURL], "TRANSPARENT");
			loadedBytes.Remove(thisSwatch.swatchURL);
		}
		else
		{
			if(Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable())
			{
				downloadError = "No Internet connection!";
				yield break;
			}

			WWW swatchTextureData = new WWW(thisSwatch.swatchURL);
			while(!swatchTextureData.isDone)
			{
				if(swatchTextureData.error != null)
                {
					downloadError = swatchTextureData.error; 
                    swatchTextureData.Dispose();
                    yield break; 
                }
				
				yield return null;
			}

			//If the item was found, it is cached.
			if(swatchTextureData.bytes.Length > 0)
			{
				// The 4x4 size is replaced by the downloaded image's size.
				Texture2D swatchTexture = new Texture2D(4, 4, TRANSPARENT_FORMAT, false);
				swatchTexture.name = "SwatchTexture"+thisSwatch.meshIndex.ToString()+thisSwatch.textureIndex.ToString();
				swatchTextureData.LoadImageIntoTexture(swatchTexture);
				
				// The swatch takes its shape from the selector texture's alpha. The masked result
				// is what gets cached, so later loads from disk need no masking.
				swatchTexture = CopyAlphaChannelFrom(Singleton<ViewController>.Instance.GetColorSwatchSelectorTexture(), swatchTexture);
				thisSwatch.swatchTexture = swatchTexture;
				Singleton<CacheController>.Instance.SaveBytesToDisk(swatchTexture.EncodeToPNG(), thisSwatch.swatchURL, false, false);
			}	

			swatchTextureData.Dispose();
		}
		
		if(currentTrackTarget != null)
		{
			Singleton<ViewController>.Instance.CreateColorSwatch(thisSwatch);
		}
		// The swatch's diffuse texture is found by the same mesh and material index pair.
		string cachedTextureURL = currentVisualProduct.diffuseTextures.Find(x=>x.meshIndex == thisSwatch.meshIndex && x.textureIndex == thisSwatch.textureIndex).URL;

		// Videos are saved outside the cache folder (see CacheController), so they are not waited for.
		if(cachedTextureURL != string.Empty && currentVisualProduct.textureType[thisSwatch.meshIndex][thisSwatch.textureIndex] != "VIDEO")
		{
			// Waiting for the diffuse file to reach the cache means selecting this swatch in
			// SetMaterial can load its texture from disk.
			while(!Singleton<CacheController>.Instance.ProductIsCached(cachedTextureURL))
			{
				yield return null;
			}
		}
		
		if(Singleton<ViewController>.Instance.actionsCtrl != null)
		{
			// The loader icon is hidden only after the texture is ready; isLoaded is what
			// SetMaterial and the swatch counter wait for.
			Singleton<ViewController>.Instance.actionsCtrl.HideColorSwatchLoader(thisSwatch);
		}
		thisSwatch.isLoaded = true;
	}
	
	///Create a texture2d object from the given byte array.
	private Texture2D CreateProductTextureFromBytes (byte[] textureBytes, string textureMode)
	{
		// This starting value is always replaced by one of the two branches below.
		TextureFormat tf = TextureFormat.PVRTC_RGB4;	//32
		if(textureMode == "OPAQUE")
		{
		    tf = OPAQUE_FORMAT;
		} 
		else
		{
		    tf = TRANSPARENT_FORMAT;
		}
		
		// 1024x1024 is only the starting size; LoadImage sizes the texture to the image in the
		// bytes.
		Texture2D newTexture = new Texture2D(1024, 1024, tf, false);	// 1024 * 1024 
        newTexture.name = "ProductTexture";
		newTexture.LoadImage(textureBytes);
		// Transparent textures are applied with default mip map update; other modes call
		// Apply(false, false), so no mip maps are rebuilt and the pixels stay readable.
		if(textureMode == "TRANSPARENT")
		{
			newTexture.Apply();
		}
		else
		{
			newTexture.Apply(false, false);
		}
		
		return newTexture;
	}
	
	/// <summary>
	/// Main load sequence for a newly tracked marker. It ends either in CreateModel or with
	/// loadingProductData cleared and the AR loader hidden.
	/// </summary>
	private IEnumerator LoadVisualProductByID(GameObject baseGameObj, bool trialDelay = false)
	{
		loadingProductData = true;

        // A target reported within the first 0.1 s of the level with none stored is ignored, and
        // the loading flag is cleared again.
        if(Time.timeSinceLevelLoad < 0.1f && currentTrackTarget == null)
        {
            loadingProductData = false;
            yield break;
        }
        
        if(trialDelay)
        {
	        // A trial load is held here until the trial ID is confirmed through correctTrialID, or
	        // dropped when trialCanceled is set.
	        while(!correctTrialID)
	        {
				yield return null;
		        if(trialCanceled)
		        {
			        loadingProductData = false;
	                yield break;   
		        }
	        }
        }
        
		// A product whose load did not finish starts again from an empty one.
		if(currentVisualProduct == null || !currentVisualProduct.isInitiallyLoaded)
		{
			CurrentVisualProduct = new VisualProduct();
		}
		// With no product chosen, the marker's first product from the config's marker packs.
		string markerName = baseGameObj.GetComponent<TrackableBehaviour>().TrackableName;
		// Uses the marker's first product only when no product JSON is loaded; markers missing
		// from the config table rely on a product loaded elsewhere.
		if(currentProduct == null && markerProducts.ContainsKey(markerName))
		{
			yield return StartCoroutine(DownloadProductData(markerProducts[markerName][0]));
		}
		// An already loaded product skips straight to building the model, so tracking the same
		// marker again after a loss does not download anything.
		if(!currentVisualProduct.isInitiallyLoaded)
		{
			InitialiseVisualProduct();
			
			downloadError = string.Empty;
			// Started by name so UntrackTarget's StopCoroutine("LoadVisualData") can stop it.
			yield return StartCoroutine("LoadVisualData", false);
			
			// && binds tighter than ||: the load stops on any download error, or in the AR scene
			// when the marker was lost meanwhile.
			if(downloadError != string.Empty || Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName && currentTrackTarget == null)
			{
				loadingProductData = false;
	            Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
				yield break;
			}
            Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(true, 0);
		}
		// For a product already loaded, loadingStartedTime is from its first load, so the reported
		// time includes everything since then.
		loadingTime = (Time.timeSinceLevelLoad - loadingStartedTime);
		//Save and print out current overall product data if the product has been fully loaded.
		string productName = Helper.GetFromContainer(currentProduct, "info.name", string.Empty);
		Singleton<CacheController>.Instance.SaveProductCachedByName(productName);
		
        // The model and product buttons are only created while a marker is still tracked;
        // otherwise only loadingProductData is cleared.
        if(currentTrackTarget != null)
        {
            Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
        
			// Swatches are not shown in product mini mode.
			if(currentVisualProduct.showSwatches && !useProductMiniMode)
			{
				Singleton<ViewController>.Instance.SetColorSwatchVisibility(true);
			}
			
			Singleton<ViewController>.Instance.ShowProductRelatedButtons();
			if(Singleton<ViewController>.Instance.UseBrandLogo) {
				Singleton<ViewController>.Instance.statusCtrl.ShowBrandLogo();
			}
			if(Singleton<ViewController>.Instance.statusCtrl != null)
			{
				Singleton<ViewController>.Instance.statusCtrl.ShowCloseButton();
				Singleton<ViewController>.Instance.StatusLabelShowProductName();
			}
			CreateModel(baseGameObj);
        }

        loadingProductData = false;
	}

	
	// Returns world vector according to given viewport vector.
	public Vector3[] GetCurrentProductCornerVectors()
	{
		Vector3[] results = new Vector3[8];

		if(currentVisualProduct.isInitiallyLoaded && currentVisualProduct.mesh[0] != null)
		{
			Bounds bounds = currentVisualProduct.mesh[0].bounds;
			// Starting from mesh 0 and growing to fit every other mesh gives one box for the whole
			// product.
			for(int i = 1; i < currentVisualProduct.mesh.Length; i++)
			{
				bounds.Encapsulate(currentVisualProduct.mesh[i].bounds);
			}
			Vector3 center = bounds.center;
			Vector3 extends = bounds.extents;

			results[0] = new Vector3(center.x+extends.x, center.y-extends.y, center.z-extends.z);
			results[1] = new Vector3(center.x-extends.x, center.y-extends.y, center.z-extends.z);
			results[2] = new Vector3(center.x-extends.x, center.y-extends.y, center.z+extends.z);
			results[3] = new Vector3(center.x+extends.x, center.y-extends.y, center.z+extends.z);

			results[4] = new Vector3(center.x+extends.x, center.y+extends.y, center.z-extends.z);
			results[5] = new Vector3(center.x-extends.x, center.y+extends.y, center.z-extends.z);
			results[6] = new Vector3(center.x-extends.x, center.y+extends.y, center.z+extends.z);
			results[7] = new Vector3(center.x+extends.x, center.y+extends.y, center.z+extends.z);
		}
		
		return results;
	}
	
	/// <summary>
	/// Toggles the dimensions overlay that shows the product's width, height and depth as a line rendering.
	/// </summary>
	public void ToggleDimensionsOverlay()
	{
		//5.3.2012. Completely new rendering thing for width, height and depth display cause there are new specific variables in product matadata
		//That reqiure exact specific dimension data.
		if(Singleton<AppController>.Instance.isProductDetailInfoVisible)
		{
			// A visible overlay is hidden by destroying the objects named "width", "height" and
			// "depth" that PlaceItem created.
			Singleton<AppController>.Instance.isProductDetailInfoVisible = !Singleton<AppController>.Instance.isProductDetailInfoVisible;
			DestroyImmediate(GameObject.Find("width"));
			DestroyImmediate(GameObject.Find("height"));
			DestroyImmediate(GameObject.Find("depth"));
		}
		else if(currentVisualProduct.isInitiallyLoaded && currentVisualProduct.mesh[0] != null)
		{
			Bounds bounds = currentVisualProduct.mesh[0].bounds;
			for(int i = 1; i < currentVisualProduct.mesh.Length; i++)
			{
				bounds.Encapsulate(currentVisualProduct.mesh[i].bounds);
			}
			
			Singleton<AppController>.Instance.isProductDetailInfoVisible = !Singleton<AppController>.Instance.isProductDetailInfoVisible;
			// Each label gets its own text offset and rotation so it lies beside the line it
			// names.
			PlaceItem(currentVisualProduct.width, bounds, Vector3.right, "width", "widthText", new Vector3(0,0,-10), new Vector3(90,180,0));
			PlaceItem(currentVisualProduct.height, bounds, Vector3.up, "height", "heightText", new Vector3(-10,0,0), new Vector3(0,180,90));
			PlaceItem(currentVisualProduct.depth, bounds, Vector3.forward, "depth", "depthText", new Vector3(-10,0,0), new Vector3(90, 90, 0));
		}
    }
		
	
	/// <summary>
	/// Draws one dimension line along axis across the product's bounds and a text label at its
	/// middle; nothing is drawn when the dimension text is empty.
	/// </summary>
	private void PlaceItem(string visualProduct, Bounds bounds, Vector3 axis, string visualName, string textName, Vector3 position, Vector3 rotation)
	{
		if(!string.IsNullOrEmpty(visualProduct))
		{
			Vector3 center = bounds.center;
			Vector3 extends = bounds.extents;
			// Start corner: +x, -y, +z from the centre, a bottom corner of the box.
			Vector3 pointA = new Vector3(center.x+extends.x, center.y-extends.y, center.z+extends.z);
			// Moves pointA to the opposite face along axis only. For Vector3.right, center.x -
			// (center.x + ext.x) = -ext.x, doubled gives -2·ext.x, so the line spans the full
			// width.
			Vector3 pointB = pointA + Vector3.Scale(axis, center - pointA) * 2;
			
			GameObject rendererObject = new GameObject(visualName);
			LineRenderer rend = rendererObject.AddComponent<LineRenderer>();
	        // Parented to the container that holds the meshes, so the line uses the same
	        // coordinates as the mesh bounds.
	        rendererObject.transform.parent = currentVisualProduct.instancedRenderers[0].transform.parent;
	        rendererObject.transform.localPosition = Vector3.zero;
			rend.sharedMaterial = GetMaterialFromResources("Lights");
			// The colour is set on the line's own copy, so the shared Resources material stays as it is.
			rend.material.color = Color.white;
			rend.useWorldSpace = false;
			rend.SetVertexCount(2);
			rend.SetPosition(0, pointA);
			rend.SetPosition(1, pointB);
						
			GameObject textObject = new GameObject(textName);
			textObject.transform.parent = rendererObject.transform;
			// Midpoint of the line, before the per-axis offset is added.
			textObject.transform.localPosition = (pointB - (pointB - pointA)/2); 
			textObject.transform.localPosition += position;
			textObject.transform.localRotation = Quaternion.Euler(rotation);
			TextMesh textMesh = textObject.AddComponent<TextMesh>();
			textMesh.alignment = TextAlignment.Center;
			textMesh.anchor = TextAnchor.MiddleCenter;
			textMesh.characterSize = 7;
			textMesh.fontSize = 200;
			textMesh.text = visualProduct;
			
			textMesh.font = appFont;
			textObject.renderer.sharedMaterial = appFont.material;
			// The 200-point font at character size 7 is shrunk by 0.1 to fit the model scale.
			textObject.transform.localScale = Vector3.one * 0.1f;
		}
	}
	
	/// <summary>
	/// Returns product data as a minified json string.
	/// </summary>
	public string GetCurrentProductJson()
	{
		// Serializes the stored dictionary again, so the output is compact rather than the
		// downloaded text.
		return Json.Serialize(currentProduct);
	}
	
	/// Used when lights needs to be switched and to set all meshes to correct material.
	private IEnumerator RefreshMaterial()
	{
        int currentMeshIndex = 0;                                               //5.1.2012. Variables that hold index numbers to be refreshed are now filled in the foreach loop below
        int currentTextureIndex = 0;
        
        bool[] materialsRefreshed = new bool[currentVisualProduct.meshAmount];
        foreach(ColorSwatch swatch in currentVisualProduct.swatches)       //5.1.2012. Loop to check if one of the meshes should be refreshed with the swatch color
        {
            if(swatch.isSelected)
            {
                currentMeshIndex = swatch.meshIndex;
                currentTextureIndex = swatch.textureIndex;

                materialsRefreshed[swatch.meshIndex] = true;
                yield return StartCoroutine(SetMaterial(currentMeshIndex, currentTextureIndex));
            }
        }
        
        // Meshes without a selected swatch would otherwise keep materials that no longer match the
        // lights state.
        for(int i = 0; i < materialsRefreshed.Length; i++)                 //5.1.2012. Check for meshes that have no products/colors in the meta. They will need to be refreshed too!
        {
            if(!materialsRefreshed[i])
            {
                yield return StartCoroutine(SetMaterial(i,0));
                Debug.Log("Refreshed non-swatch mesh: " + i);
                materialsRefreshed[i] = true;
            }
        }
	}
	
    /// <summary>
    /// Sets the material of the given mesh. Please note that this method requires MeshRenderer to be correct.
    /// </summary>
	public IEnumerator SetMaterial (int meshIndex, int textureIndex)
	{
        // Within this mesh, only the swatch with the chosen material index stays selected; all
        // others are deselected.
        if(currentVisualProduct.showSwatches)
        {
            foreach(ColorSwatch swatch in currentVisualProduct.swatches)
            {
                if(swatch.meshIndex == meshIndex)
                {
                    if(swatch.textureIndex == textureIndex)
                    {
                        swatch.isSelected = true;
                        // The swatch is loaded only after its diffuse texture is cached, so the
                        // disk read below can find the file.
                        while(!swatch.isLoaded)
                        {
                            yield return null;
                        }
                    }
                    else
                    {
                        swatch.isSelected = false;
                    }
                }
            }
        }

        //End of bytes on disk
        
		if(currentVisualProduct.instancedRenderers[meshIndex] != null)   //Null reference excep on the line below
		{
			// SetMeshShader replaces the material, so the textures the old one holds are kept to be
			// destroyed below.
			Material oldMaterial = currentVisualProduct.instancedRenderers[meshIndex].sharedMaterial;
			Texture oldDiffuseTex = oldMaterial != null ? oldMaterial.GetTexture("_MainTex") : null;
			Texture oldSpecTex = oldMaterial != null ? oldMaterial.GetTexture("_SpecTex") : null;
			SetMeshShader(meshIndex, textureIndex, currentVisualProduct.instancedRenderers[meshIndex]);
			
			Material currentMaterial = currentVisualProduct.instancedRenderers[meshIndex].material;
			Texture2D diffuseTex = null;
			
			string textureType = currentVisualProduct.textureType[meshIndex][textureIndex];
	
	        //Videos load at runtime
			string textureURL = string.Empty;
			// A material without a lit entry (live, video or single-URL) keeps its plain texture.
			if(lightsOn && currentVisualProduct.diffuseLightsTextures.Exists(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex))
			{
				// Lights use the lit diffuse URL when this material has one.
				textureURL = currentVisualProduct.diffuseLightsTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex).URL;
				Debug.Log("Setting texture url to lights url: " + textureURL);
			}
			else
			{
				textureURL = currentVisualProduct.diffuseTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex).URL;
				Debug.Log("Setting texture url to normal url: " + textureURL);
			}
			
			// A video is not read as a texture: it is played from its URL below.
			if(textureURL != " " && textureURL != string.Empty && textureType != "VIDEO")
			{
				Singleton<CacheController>.Instance.LoadBytesFromDisk(textureURL);
				
				// Waits until the cache has read the file into loadedBytes under this URL.
				while(!loadedBytes.ContainsKey(textureURL))
				{
					yield return new WaitForEndOfFrame();
				}
				
				// The material type picks the texture format: "OPAQUE" gets OPAQUE_FORMAT,
				// anything else TRANSPARENT_FORMAT.
				diffuseTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
				loadedBytes.Remove(textureURL);
			}

            if(textureType == "VIDEO")
			{
				Debug.Log("textureURL: " + textureURL);
				Debug.Log("path:" + Application.temporaryCachePath + "/" + CacheController.URLToName(textureURL, true));
				// Videos play full screen from their URL through the platform movie plugin.
				EtceteraAndroid.playMovie(textureURL, 0, false, EtceteraAndroid.ScalingMode.AspectFit, true); // last param *must* be true on iOS or it won't play
			}
			
			if(showBuyNow)	//Changed 5.3.2012
			{
				// The product's link is restored first, so a material without its own link does
				// not keep the previous material's link.
				buyNowURL = currentVisualProduct.baseBuyNowURL;
				// A per-material URL is used only when it is longer than three characters, the
				// same threshold as for the product's link.
				if(currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex] != null && 
						currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex].Length > 3)
				{
					buyNowURL = currentVisualProduct.materialBuyNowURL[meshIndex][textureIndex];
				}
			}

			if(textureType == "OPAQUE" || textureType == "TRANSPARENT" )
            {
				// The old diffuse texture is destroyed here, after the new one is loaded, since
				// the old material no longer uses it.
				if(oldDiffuseTex != null)
				{
					DestroyImmediate(oldDiffuseTex);
				}
				if(diffuseTex != null)
				{
	                currentMaterial.SetTexture("_MainTex", diffuseTex);
				}
            }
            else if(textureType == "LIVEMATERIAL")
            {
				Texture2D specTex = null;
				
				// The lit specular map is used with lights on; otherwise the smallest-resolution
				// plain specular map is used.
				if(lightsOn && currentVisualProduct.specularLightsTextures.Exists(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex))
				{
					textureURL = currentVisualProduct.specularLightsTextures.Find(x => x.meshIndex == meshIndex && x.textureIndex == textureIndex).URL;
				}
				else
				{
					// Empty for a live material without a specular map.
					textureURL = GetTextureURLByResolution(currentVisualProduct.specularTextures, meshIndex, textureIndex, 1);
				}
				
				if(textureURL != string.Empty && textureURL != " ")
				{
					Singleton<CacheController>.Instance.LoadBytesFromDisk(textureURL);
					
					while(!loadedBytes.ContainsKey(textureURL))
					{
						yield return new WaitForEndOfFrame();
					}
					
					specTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
					loadedBytes.Remove(textureURL);
				}
				
				Texture2D normalTex = null;

				// Empty for a live material without a normal map.
				textureURL = GetTextureURLByResolution(currentVisualProduct.normalTextures, meshIndex, textureIndex, 1);
				if(textureURL != string.Empty && textureURL != " ")
				{
					Singleton<CacheController>.Instance.LoadBytesFromDisk(textureURL);
					
					while(!loadedBytes.ContainsKey(textureURL))
					{
						yield return null;
					}
					
					normalTex = CreateProductTextureFromBytes(loadedBytes[textureURL], textureType);
					loadedBytes.Remove(textureURL);
				}
				
				// Clear old bitmaps
				Destroy (oldDiffuseTex);
				Destroy (oldSpecTex);
				
				if(diffuseTex != null)
				{
	                currentMaterial.SetTexture("_MainTex", diffuseTex);
				}
				
				if(specTex != null)
				{
	                currentMaterial.SetTexture("_SpecTex", specTex);
				}
				
				if(normalTex != null)
				{
					currentMaterial.SetTexture("_BumpMap", normalTex);
				}

				LiveTextureInfo currentRealTimeInfo = currentVisualProduct.textureRealtimeInfo[meshIndex][textureIndex];
				
				// Colours, intensities and tiling come from LiveTextureInfo filled in
				// SetVisualProductAmountsAndURLs.
				currentMaterial.SetColor("_Color", currentRealTimeInfo.diffuseColor);
				currentMaterial.SetColor("_SpecColor", currentRealTimeInfo.specColor);
				currentMaterial.SetFloat("_SpecInt", currentRealTimeInfo.specIntensity);
				currentMaterial.SetFloat ("_Shininess", currentRealTimeInfo.specSharpness);
				currentMaterial.SetFloat("_Fresnel", currentRealTimeInfo.fresnelStrength);
				
				currentMaterial.SetTextureScale("_MainTex", 
						new Vector2(currentRealTimeInfo.diffuseTileX, currentRealTimeInfo.diffuseTileY));

				currentMaterial.SetTextureScale("_BumpMap", 
						new Vector2(currentRealTimeInfo.normalTileX, currentRealTimeInfo.normalTileY));

				currentMaterial.SetTextureScale("_SpecTex", 
						new Vector2(currentRealTimeInfo.specularTileX, currentRealTimeInfo.specularTileY));
				// Pushes the material's values to the editor sliders when an EditorController
				// exists.
				if(EditorController.Instance != null)
				{
					EditorController.Instance.SetValuesToSliders(currentMaterial);
				}
			}
			else
			{
				Debug.LogWarning("Could not change material, texture type is not recognized: " + currentVisualProduct.textureType[meshIndex][textureIndex]);
			}
		}
	}
	
	/// <summary>
	/// Destroys the renderer's current material and assigns a fresh copy of the Resources material
	/// for the material type. Products in occlusion mode always get the transparent one.
	/// </summary>
	private void SetMeshShader(int meshIndex, int textureIndex, MeshRenderer mR)
	{
        Destroy (mR.material);
        
        //Occlusion does not get materials from product data
		if(!currentVisualProduct.hasOcclusion)
		{		
			// Types without a match here, such as "VIDEO", get no new material after the destroy.
			if(currentVisualProduct.textureType[meshIndex][textureIndex] == "OPAQUE")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("Opaque")) as Material;
	        }
	        else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "TRANSPARENT")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("Transparent")) as Material;
	        }
	        else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "LIVEMATERIAL")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("Marmo")) as Material;
	        }
	        else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "GLASS")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("Glass")) as Material;
	        }
	        else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "BRUSHEDSTEEL")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("BrushedSteel")) as Material;
	        }
	        else if(currentVisualProduct.textureType[meshIndex][textureIndex] == "CHROME")
	        {
	            mR.material = Instantiate(GetMaterialFromResources("Chrome")) as Material;
	        }
	        
		}
		else
		{
			mR.material = Instantiate(GetMaterialFromResources("Transparent")) as Material;
		}
	}
	
	/// <summary>
	///  Creates the product using the initialised data. 
	/// </summary>
	/// <returns>
	/// The model.
	/// </returns>
	/// <param name='markerTarget'>
	/// Marker target. IMAGETARGETBEHAVIOUR!
	/// </param>
	private void CreateModel(GameObject markerTarget)
	{
        // Each guard returns without building anything: no product, load unfinished, no meshes, or
        // marker already lost.
        if(currentVisualProduct == null)
        {
            return;
        }
        else if (!currentVisualProduct.isInitiallyLoaded)
		{
			Debug.LogWarning("Creating model that is not loaded. Returning.");
			return;
		}
		else if (currentVisualProduct.mesh.Length == 0)
		{
			Debug.LogWarning("Creating model that does not include any mesh data. Returning.");
			return;
		}
		else if (currentTrackTarget == null)
		{
			Debug.Log("Currenttracktarget == null. Returning.");
			return;
		}
		
		//instantiate new gameobject called product
		GameObject visualProductContainer = new GameObject(currentVisualProduct.id.ToString());
        MarkerFollower mF = visualProductContainer.AddComponent<MarkerFollower>();
        
        //20th of January - moved everything to MarkerFollower
        mF.SetBackendTransform(currentProduct);
        
		imageTarget = markerTarget.GetComponent(typeof(ImageTargetBehaviour)) as ImageTargetBehaviour;

		//Create empty container object that is the replacement for imagetarget's scale.x
		GameObject container = new GameObject("Container");
		container.transform.parent = visualProductContainer.transform;
		container.transform.localPosition = Vector3.zero;
		
		for(int i = 0; i < currentVisualProduct.mesh.Length; i ++)
		{
            GameObject currentMesh = new GameObject("Mesh"+i);
            // Meshes are placed on the "Model" layer.
            currentMesh.layer = LayerMask.NameToLayer("Model");

			// Filling instancedRenderers here is what lets SetMaterial, visibility toggling and
			// memory clearing reach each mesh by index.
			currentVisualProduct.instancedRenderers[i] = currentMesh.AddComponent<MeshRenderer>();
			MeshFilter meshFilter = currentMesh.AddComponent<MeshFilter>();
			meshFilter.mesh = currentVisualProduct.mesh[i];
			
            // Queues material 0 for mesh i; the argument has the form "<mesh>#<material>", so mesh
            // 2 gets "2#0".
            Singleton<ViewController>.Instance.ActivateAction(SDGUIAction.ChangeMaterial, i.ToString()+"#0");

			currentMesh.transform.parent = container.transform;
			// The box colliders let ScaleModelToMiniBasedOnCamera measure the model; it keeps
			// colliders whose name contains "mesh", matching "Mesh<i>".
			BoxCollider b = currentMesh.AddComponent<BoxCollider>();
		}
		
		if(currentVisualProduct.hasOcclusion)
		{
			GameObject occluderMesh = new GameObject("OccluderObject");
			
			MeshRenderer oR = occluderMesh.AddComponent<MeshRenderer>();
			MeshFilter oF = occluderMesh.AddComponent<MeshFilter>();
			
			// Occlusion mode places the shadow plane mesh with the "Occlude" material and shows no
			// shadow.
			oF.mesh = currentVisualProduct.shadowPlane;
			currentVisualProduct.occluderObject = occluderMesh;
			oR.material = GetMaterialFromResources("Occlude");
			occluderMesh.transform.parent = container.transform;
		}
		else if(currentVisualProduct.hasShadow)
		{
			//Shadow
			GameObject shadow = new GameObject("Shadow");
		
			MeshRenderer sR = shadow.AddComponent<MeshRenderer>();
			MeshFilter sF = shadow.AddComponent<MeshFilter>();
		
			sF.mesh = currentVisualProduct.shadowPlane;
			currentVisualProduct.shadowMeshInstance = sR;
			if(lightsOn)
			{
				sR.material = GetMaterialFromResources("Lights");
			}
			else
			{
				sR.material = GetMaterialFromResources("Shadow");
			}
			sR.material.SetTexture("_MainTex", currentVisualProduct.shadowPlaneTexture);
			
			shadow.transform.parent = container.transform;     
		}
		
		//Add ground plane that allows placing the product visual on surface but with nothing to hit when on a air.
		if(GameObject.Find("GroundPlane") == null)
		{
			// Created once per scene and left invisible; the 10000 x 10000 quad only gives touch
			// input a surface to hit. ClearVisualProductFromMemory destroys it.
			GameObject groundPlane = GameObject.CreatePrimitive(PrimitiveType.Quad);
			groundPlane.name = "GroundPlane";
			groundPlane.renderer.enabled = false;
			
			BoxCollider c = groundPlane.GetComponent<BoxCollider>();
			c.size = new Vector3(1f,1f,1f);
			
			groundPlane.transform.localScale = new Vector3(10000, 1, 10000);
			groundPlane.layer = LayerMask.NameToLayer("GroundPlane");
			if(currentVisualProduct.useVerticalMovement)
			{
				groundPlane.AddComponent<GroundPlaneVertical>();
			}
		}
		
		//IMPORTANT TRANSFORM SETTINGS VARIABLE. 21st of January Back to old things...
		foreach (Transform child in visualProductContainer.transform)
		{
			// Direct children of the root (the "Container") are turned 180 degrees around Y, and
			// the touch controller is given the same rotation so it starts from that orientation.
			child.localEulerAngles = new Vector3(0, 180,0);
		}
		Singleton<TouchInputController>.Instance.currentAssetRotation = new Vector3(0f, 180f, 0f);
		
		VisualProductObject = visualProductContainer;
        // Both scales are reset to one; any custom size is applied elsewhere, as mini mode stores
        // its result in currentAssetScale instead of on the transform.
        visualProductContainer.transform.localScale = Vector3.one;
        container.transform.localScale = Vector3.one;

        if(useProductMiniMode)
		{
			isProductMini = true;
			StartCoroutine(ScaleModelToMiniBasedOnCamera());
		}

        Dictionary<string, string> analyticsParams = new Dictionary<string, string>();
		// The marker's name and product name, plus loading time in whole seconds (for example 3.6
		// s sends "4"), go into the "ProductLoadedInARView" event.
		analyticsParams.Add("MarkerName", currentTrackTarget.GetComponent<ImageTargetBehaviour>().ImageTarget.Name);
    	string productName = Helper.GetFromContainer(currentProduct, "info.name", string.Empty);
		analyticsParams.Add("ProductName", productName);
        analyticsParams.Add("LoadingTimeInSeconds", (Mathf.RoundToInt(loadingTime)).ToString());
        analytics.LogAnalyticsEvent("ProductLoadedInARView", analyticsParams);

        // Fires once per model, when it is set up completely.
        OnModelReady(visualProductContainer);
	}
	
    /// <summary>
    /// Scales the visual product to mini scale based on the camera position if the camera position is currently inside the 3d asset.
    /// </summary>
	private IEnumerator ScaleModelToMiniBasedOnCamera()
	{
        	// Waits one frame so the newly created colliders report bounds.
        	yield return null;
		 	
            Vector3 cameraLoc = GameObject.Find("ARCamera").transform.position;
            Bounds totalMeshBounds = new Bounds(visualProduct.transform.position, Vector3.zero);

            int safeCounter = 0;

            // safeCounter == 0 forces the first pass; 100 passes stop the loop even if the camera
            // never leaves the bounds.
            while((totalMeshBounds.Contains(cameraLoc) || safeCounter == 0) && safeCounter < 100)
            {
                totalMeshBounds = new Bounds(visualProduct.transform.position, Vector3.zero);
                foreach(Collider col in visualProduct.GetComponentsInChildren<Collider>())
                {
                    if(col.transform.name.ToLower().Contains("mesh"))
                    {
                        totalMeshBounds.Encapsulate(col.bounds);
                    }
                }

                // Each pass removes 10% of the current scale: after three passes the scale is 0.9³
                // = 0.729.
                visualProduct.transform.localScale -= visualProduct.transform.localScale * 0.1f;
                safeCounter += 1;

	            if(currentTrackTarget == null)
	            {
					yield break;
	            }

            }
			// One pass means the camera was outside from the start, so the asset scale is not
			// changed. After three passes, currentAssetScale becomes 0.729 / 1.5 = 0.486.
			if(safeCounter > 1)
            {
				currentAssetScale = visualProduct.transform.localScale.x / 1.5f;  
            }
            visualProduct.transform.localScale = Vector3.one;
	}
#endregion
	
	
	
	
	
	
	
#region PUBLIC_METHODS



	/// <summary>
	/// Sets the current 3D model to match the given marker gameobject.
	/// </summary>
	/// <param name='targetObj'>
	/// Target object.
	/// </param>
	public void TrackTarget(GameObject targetObj, bool trialDelay = false)
	{
		//Start product data loading using the productID obtained from trackablel name.
		if(currentTrackTarget == null)
		{
			CurrentTrackTarget = targetObj; 
			// A load still running from an earlier track is not started again; only the target
			// changes.
			if(!loadingProductData)
			{
				StartCoroutine(LoadVisualProductByID(currentTrackTarget, trialDelay));
			}
			// Focus mode is turned off while a model is shown and turned back on in UntrackTarget.
			Singleton<ViewController>.Instance.ToggleFocus(false);

			//Analytics
			analytics.LogAnalyticsTimedEvent("TrackingTarget", true);
		}
	}
	
	/// <summary>
	/// Clears the current 3D model from line of sight.
	/// </summary>
	/// <param name='targetObj'>
	/// Target object.
	/// </param>
	public void UntrackTarget(GameObject targetObj)
	{
        // Removes every MarkerFollower object when the stored marker matches the one the model was
        // built on.
        if(currentTrackTarget != null)
        {
            UnityEngine.Object[] entityControllers = GameObject.FindObjectsOfType(typeof(MarkerFollower));
            foreach(MarkerFollower entityCtrl in entityControllers)
            {
				if(imageTarget == currentTrackTarget.GetComponent(typeof(ImageTargetBehaviour)) as ImageTargetBehaviour)
				{
		            Destroy(entityCtrl.gameObject);
				}
            }

			CurrentTrackTarget = null;
        }
        
        // Runs even when no target was tracked, or before a product object exists (a trial
        // marker lost while waiting for its ID).
        ClearVisualProductFromMemory();

        // UI reset: product name, swatches, product buttons and brand logo are hidden on every
        // loss.
        Singleton<ViewController>.Instance.StatusLabelHideProductName();
		Singleton<ViewController>.Instance.SetColorSwatchVisibility(false);
		Singleton<ViewController>.Instance.HideProductRelatedButtons();
		Singleton<ViewController>.Instance.statusCtrl.HideBrandLogo();
	    
		// The close button stays only when the app has a product menu or a start screen to return
		// to.
		if(!hasProductMenu && !hasStartScreen)
		{
			Singleton<ViewController>.Instance.statusCtrl.HideCloseButton();
		}
        
		// Focus mode is not re-enabled while a screenshot is being shown.
		if(!Singleton<ViewController>.Instance.screenShotVisible)
		{
	        Singleton<ViewController>.Instance.ToggleFocus(true);
		}
        
        Singleton<ViewController>.Instance.contentCtrl.SetARLoaderVisibility(false, 0);
        // Only the LoadVisualData coroutine started by name is stopped; the flag is then cleared
        // so a new track can start a fresh load.
        StopCoroutine("LoadVisualData");
		loadingProductData = false;

		//Remove the overlay that shows Width, Height and Depth of the physical product.
		if(Singleton<AppController>.Instance.isProductDetailInfoVisible)
		{
			// Calling the toggle while the overlay is visible removes the dimension lines.
			ToggleDimensionsOverlay();
		}

		analytics.LogAnalyticsTimedEvent("TrackingTarget", false);

		// Cloud recognition is re-enabled only when it is in use, an ARController exists and scan
		// mode is on.
		if(Singleton<AppController>.Instance.useCloudReco && Singleton<ARController>.Instance != null && Singleton<AppController>.Instance.scanMode)
		{
			Singleton<ARController>.Instance.EnableCloudReco();
		}
	}
	
	
	
#endregion
}
