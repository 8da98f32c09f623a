/*
 * A persistent singleton component that drives the app's scene flow and holds feature flags and
 * shared scene objects. Awake reads the bundled Info text asset, parses launch parameters from
 * PlayerPrefs, starts analytics and keeps the object alive across loads. Init runs on Start and
 * again after each level load: it starts downloads in the initial and viewer scenes and sets up
 * cloud recognition objects in the AR scene. Scene changes go through LoadScene, which records the
 * scene type before loading. On resume, a PlayerPrefs "url" entry is parsed into parameters that
 * open a web view, fetch a product or load the AR scene.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using System.Net;
using Vectrosity;

/// <summary>
/// App controller. controls the main state of the app flow and caches scene objects
/// </summary>
[DisallowMultipleComponent] // you will get error if you will attempt to add another component of the same type to gameobject
public class AppController : Singleton<AppController>,  ISetFromConfig 
{
	// network related fields
	private const string serverURL = "http://content.example/";
	
	// scene names 
	private const string startSceneName = "SDStartScene";
	/// <summary>
	/// These names are compared with Application.loadedLevelName and passed to LoadLevelAsync, so
	/// they must match the scene names in the build.
	/// </summary>
	private const string discoverSceneName = "SDDiscoverScene";
	private const string arSceneName = "SDARScene";
	private const string initialSceneName = "SDInitial";
	private const string viewerSceneName = "SD3DViewer";

	// config action names
	public const string ACTION_START = "start";
	/// <summary>
	/// Matched by RunConfigAction. An empty action acts like ACTION_START, and any unmatched value
	/// loads the discover scene.
	/// </summary>
	public const string ACTION_UPGRADE = "upgrade";
	public const string ACTION_MENU = "menu";
	public const string ACTION_AR = "ar";
	
	/// <summary>
	/// Set only in LoadAsyncScene, before the load starts; scene names other than AR, discover and
	/// start leave it unchanged.
	/// </summary>
	private SceneType currentSceneType;
	private string applicationName;
	private string applicationVersion;
	private Analytics analytics;
	private bool useOfflineMode;
	private bool hideBrowseButton;
	private bool useProductArrows;
	/// <summary>
	/// Awake clears this when offline mode is on and the connectivity probe fails.
	/// </summary>
	public bool useCloudReco;
	private bool useSlidingLoadingScreen;
	/// <summary>
	/// RunConfigAction copies useCloudReco into this, and a web2app launch into AR clears it. In
	/// the AR scene it forces the cloud prefab and removes the user-defined target objects.
	/// </summary>
	public bool scanMode;
	
	private Color _loaderColor;
	
	[SerializeField]
	private GameObject cloudRecoPrefab;
	
	private string googleAnalyticsID;
	/// <summary>
	/// Filled once by ParseLaunchParams during Awake.
	/// </summary>
	private Dictionary<string, string> launchParams = new Dictionary<string, string>();

    public bool isProductDetailInfoVisible = false;
    
	/// <summary>
	/// Only logs the uri; link handling reads the PlayerPrefs "url" entry instead.
	/// </summary>
	public void OnAndroidWebToApp(string uri)
	{
		Debug.Log("Launched from web2app: " + uri);
	}
	
    /// <summary>
    /// A missing "url" key reads as an empty string, so it counts the same as no launch.
    /// </summary>
    public bool LaunchedFromWeb2App()
	{
		if (PlayerPrefs.GetString("url", string.Empty).Length > 0)
		{
	    	 Debug.Log("Was launched by web2app.");
	    	 return true;
		}
		
		Debug.Log("Was NOT launched by web2app.");
		return false;
	}
	
	/// <summary>
	/// Waits 0.5 seconds of scaled time after resume before reading PlayerPrefs.
	/// </summary>
	private IEnumerator CheckWeb2AppAfterPause()
	{
		yield return new WaitForSeconds(0.5f);
		if(LaunchedFromWeb2App())
		{
			ApplyWeb2AppLaunch();
		}
	}
	
	/// <summary>
	/// Unity passes false on resume; only then is the link check scheduled.
	/// </summary>
	public void OnApplicationPause(bool isPaused)
	{
		if (!isPaused)
			StartCoroutine(CheckWeb2AppAfterPause());
	}
	
	public void ApplyWeb2AppLaunch()
	{
		Dictionary<string, string> webParams = new Dictionary<string, string>();
		
		// The key is deleted before any other check, so a link is handled at most once, even when
		// it is dropped below.
		string url = PlayerPrefs.GetString("url");
		
		// remove web2app param after we have got them
		PlayerPrefs.DeleteKey("url");

		// Any URL containing "authorize" is discarded without analytics or a scene change.
		if (url.Contains("authorize"))
			return;

		string[] prefixAndParams = url.Split('?');
		url = prefixAndParams[prefixAndParams.Length - 1];
				
		string[] seperatedKeyAndValuePairs = url.Split('&');
		
		foreach(string parameter in seperatedKeyAndValuePairs)
		{
			Debug.Log("Param: " + parameter);
			// Pairs without '=' or with more than one '=' are skipped. A key that appears twice
			// keeps its last value.
			if (parameter.Contains("=") && parameter.Split('=').Length == 2)
			{
				string key = parameter.Split('=')[0];
				string value = parameter.Split('=')[1];
				webParams[key] = value;
			}
		}
		
		// Because url was replaced above, the "URL" event value holds only the query part.
		Dictionary<string, string> event_params = new Dictionary<string, string>();
		event_params.Add("URL", url);

		// The "key" branch returns early, so it skips analytics and the AR load.
		if (webParams.ContainsKey("key"))
		{
			Debug.Log("Will launch html with " + webParams["key"].ToString());
            WebViewController.Instance.SetWebState(webParams["key"].ToString());
            LoadScene(discoverSceneName);
            return;
		}

		// "productid" takes precedence over "jalrovexid"; only one of the two is acted on.
		if (webParams.ContainsKey("productid"))
		{
			event_params.Add("Product ID", webParams["productid"].ToString());
			// This branch records the id for analytics and sets the flag; it starts no product
			// request.
			launchedByWeb2App = true;
		}
		else if (webParams.ContainsKey("jalrovexid"))
		{
			AssetController.Instance.GetProductData(webParams["jalrovexid"]);
			launchedByWeb2App = true;

            if(webParams.ContainsKey("backurl"))
            {
                WebViewController.Instance.SetChangeURL(webParams["backurl"].ToString());
                Debug.Log("back url is " + NetworkController.Instance.LayoutURL);
            }


		}
		
		if (webParams.ContainsKey("ref"))
		{
			event_params.Add("Referrer", webParams["ref"].ToString());
		}
		
		if (webParams.ContainsKey("via"))
        {
			event_params.Add("Via", webParams["via"].ToString());
		}
		
		// Reached for product links and for links with neither product key; each case ends in the
		// AR scene unless AR is already loaded.
		analytics.LogAnalyticsEvent("AppOpenFromWeb2App", event_params);
		
		Debug.Log("loading " + Application.loadedLevelName);
		
		// Leaves the current scene alone when the AR scene is already loaded; otherwise turns off
		// scan mode and loads AR.
		if (Application.loadedLevelName != ARSceneName) 
		{
			scanMode = false;
			LoadScene(ARSceneName);
		}
	}
	
	/// <summary>
	/// Set by product links; LoadAsyncScene clears it when leaving the AR scene for discover or
	/// start.
	/// </summary>
	private bool launchedByWeb2App = false;
	
	/// <summary>
	/// Raised by StopTracking and lowered by StartTracking.
	/// </summary>
	public bool forceLoseTarget = false;
	
	#region Awake_Start
	/// <summary>
	/// LoadInfoFile must run first so googleAnalyticsID is set before StartAnalytics; an Analytics
	/// component is required on the same object.
	/// </summary>
	void Awake() 
	{
		LoadInfoFile();
		
		ParseLaunchParams();
		
		analytics = GetComponent<Analytics>();
		analytics.StartAnalytics(googleAnalyticsID);
		
		if (useOfflineMode && !IsOnlineAvailable()) 
		{
			useCloudReco = false;
		}

		// Keeps this object and its fields across loads; OnLevelWasLoaded then reruns Init for
		// each new scene.
		DontDestroyOnLoad(this); // should be persistent across levels
	}
	
	void Start() 
	{
		Init();
	}
	
	void OnLevelWasLoaded()
	{
		Init();
	}
	#endregion
	#region Usefull_Methods
	/// <summary>
	/// Found by Init only in the AR scene; StopARCamera and StartARCamera dereference them, so they
	/// need that Init to have run.
	/// </summary>
	private GameObject arCamera;
	private GameObject androidScreenRefreshObject;

	private void Init()
	{
		NativeBridge.init();
		
		// The saved offline choice is applied only when the probe fails; when online the current
		// value stays.
		if (PlayerPrefs.HasKey("UseOfflineMode") && !IsOnlineAvailable()) 
		{
			useOfflineMode = PlayerPrefs.GetInt("UseOfflineMode") == 0 ? false : true;
		}
		
		// The initial and viewer scenes show an empty loading title and start the download
		// routine.
		if (Application.loadedLevelName == initialSceneName || Application.loadedLevelName == viewerSceneName) 
		{
			ViewController.Instance.SetLoadingTitle(string.Empty, true);
			StartCoroutine(NetworkController.Instance.InitDownloadRoutine());
		} 
		else if (Application.loadedLevelName == arSceneName && AppController.Instance.CurrentVisualProduct != null) 
		{ 
			// On entering AR while a visual product is still set, its data is cleared from memory.
			AssetController.Instance.ClearVisualProductFromMemory();
		}
		
		if (Application.loadedLevelName == arSceneName) 
		{
			arCamera = GameObject.Find("ARCamera");

			// Cloud recognition is created when it is enabled or in scan mode; otherwise the cloud
			// object is destroyed.
			if (useCloudReco || scanMode) 
			{
				// A new cloud recognition instance is created each time the AR scene loads.
				Instantiate(cloudRecoPrefab);
			} 
			else 
			{
				Destroy(GameObject.Find("CloudRecognition"));
			}
			
			androidScreenRefreshObject = GameObject.Find("AndroidScreenRefreshObject");
		
			if (scanMode) 
			{
				Destroy(GameObject.Find("UserDefinedTarget"));
				Destroy(GameObject.Find("UserDefinedTargetController"));
			}
		}
	}
	
	/// <summary>
	/// Assigning this also recolors every Loader found, including the assignment in LoadInfoFile
	/// during Awake.
	/// </summary>
	public Color loaderColor { 
		get{ return _loaderColor;}

		set{
			_loaderColor = value;
			UpdateLoaderColors();
		}
	}

	private void UpdateLoaderColors()
	{
		UnityEngine.Object[] loaders = UnityEngine.Object.FindObjectsOfType(typeof(Loader));
		foreach (Loader loader in loaders) 
		{
			if(loader.readColorFromAppController)
			{
				// Setting the color on sharedMaterial changes every renderer that shares that
				// material.
				loader.renderer.sharedMaterial.SetColor("_Color", loaderColor);
			}
		}
	}
	
	/// <summary>
	/// Expects "key=value" entries separated by ';', such as "brand=x;mode=ar". Entries that do not
	/// split into exactly two parts are skipped, and a repeated key throws from Dictionary.Add.
	/// </summary>
	private void ParseLaunchParams()
	{
		launchParams = new Dictionary<string, string>();
		
		string launchParamsString = PlayerPrefs.GetString("launchParams");
		
		Debug.Log("launch params are " + launchParamsString);
		
		if (launchParamsString != string.Empty) 
		{
			string[] seperator = new string[] { ";" };
			
			string[] keyValuePairs = launchParamsString.Split(seperator, System.StringSplitOptions.RemoveEmptyEntries);
			
			foreach(string keyValuePair in keyValuePairs) 
			{
				string[] keyValue = keyValuePair.Split('=');
				
				if (keyValue.Length == 2)
				{
					launchParams.Add(keyValue[0], keyValue[1]);
				}
			}
		}
	}

	/// <summary>
	/// Blocks the caller until the request opens or fails; any exception yields false.
	/// </summary>
	public bool IsOnlineAvailable() 
	{
		try 
		{
			using (WebClient wc = new WebClient()) 
			{
				using (wc.OpenRead("http://www.google.com")) 
				{
					return true;
				}
			}
		} 
		catch 
		{
			return false;
		}
	}
	#endregion
	#region Loading
	public string ServerURL { get { return serverURL; } }
	public string StartSceneName { get { return startSceneName; } }
	public string DiscoverSceneName { get { return discoverSceneName; } }
	public string ARSceneName { get { return arSceneName; } }
	public string InitialSceneName { get { return initialSceneName; } }
	public SceneType CurrentSceneType { get { return currentSceneType; } }
	public Dictionary<string, string> LaunchParams { get { return launchParams; } }
	public GameObject VisualProductObject { get; set; }
	public GameObject CurrentTrackTarget { get; set; }
	public VisualProduct CurrentVisualProduct { get; set; }
	public string ApplicationName { get { return applicationName; } }
	public string ApplicationVersion { get { return applicationVersion; } }
	public Dictionary<string, object> CurrentProductData { get; set; }
	public bool UseOfflineMode { get { return useOfflineMode; } }
	public bool HideBrowseButton { get { return hideBrowseButton; } }
	public bool UseProductArrows { get { return useProductArrows; } }
	public bool UseSlidingLoadingScreen { get { return useSlidingLoadingScreen; } }
	public bool LaunchedByWeb2App { 
		get { 
			return launchedByWeb2App; 
		} 
	}
	
	public DataSet dynamicMarkerDataSet;
	public string brandID;
	
	/// <summary>
	/// The dictionary indexers throw KeyNotFoundException if any of these four keys is absent from
	/// the Info file.
	/// </summary>
	public void LoadInfoFile() // loads Info from Resources
	{
		// only one TextAsset is used to communicate with devs.
		TextAsset infoData = Resources.Load("Info") as TextAsset;
		Dictionary<string, string> parsedData = Helper.ParseInfoFile(infoData.ToString());
		
		
		applicationName = parsedData["App Name"];
		applicationVersion = parsedData["App Version"];
		googleAnalyticsID = parsedData["Google Analytics ID"];
		
		string stringHexColor = parsedData["Loader Color(RGBA)"];
		
		loaderColor = Helper.ParseStringToRGBA(stringHexColor);
	}
	
	public void LoadScene(string sceneName) 
	{
		Debug.Log("LoadScene: " + sceneName);
		
		StartCoroutine(LoadAsyncScene(sceneName));
	}
	
	/// <summary>
	/// scanMode is reset from useCloudReco before dispatch, so each config action starts with the
	/// same scan setting.
	/// </summary>
	public void RunConfigAction(string action) 
	{			
		scanMode = this.useCloudReco;
		
		Debug.Log("RunConfigAction : " + action);		
		
		if (action == string.Empty || action == ACTION_START) 
		{
			LoadScene(startSceneName);
		}
		else if (action == ACTION_MENU)
		{
			LoadScene(discoverSceneName);
		}
		else if (action == ACTION_UPGRADE) 
		{
			Helper.DisplayNativeMessage("New Version Available!", "You are using an old version of the application, please update and restart the application.", new string[] { "Update" });
		}
		else if (action == ACTION_AR)
		{
			LoadScene(arSceneName);
		}
		else 
		{
			LoadScene(discoverSceneName);
		}
	}

	/// <summary>
	/// Closes the web view first; the one-second slide delay applies whenever the current scene is
	/// AR and sliding is enabled, even when reloading AR.
	/// </summary>
	private IEnumerator LoadAsyncScene(string sceneName) 
	{
        WebViewController.Instance.CloseWebView();
        if (Application.loadedLevelName == ARSceneName && useSlidingLoadingScreen) 
        {
            ViewController.Instance.contentCtrl.SlideLoadingScreen();
            yield return new WaitForSeconds(1.0f);
		} 
		
		if (sceneName == arSceneName) 
		{
			currentSceneType = SceneType.AR;
		} 
		else if (sceneName == discoverSceneName) 
		{
			if (Application.loadedLevelName == ARSceneName) 
			{
				launchedByWeb2App = false;
			}
			currentSceneType = SceneType.Discover;
		} 
		else if (sceneName == startSceneName) 
		{
			if (Application.loadedLevelName == ARSceneName) 
			{
				launchedByWeb2App = false;
			}
			currentSceneType = SceneType.Start;
		}
		
		yield return Application.LoadLevelAsync(sceneName);
	}
	#endregion
	/// <summary>
	/// Uses the objects cached by Init, which exist only after the AR scene has loaded.
	/// </summary>
	public void StopARCamera() 
	{
		
		Debug.Log("StopARCamera()");
		CameraDevice.Instance.Stop();
		androidScreenRefreshObject.SetActive(false);
		arCamera.SetActive(false);
	}

	public void StopTracking()
	{
		if (Application.loadedLevelName == arSceneName)
		{
			forceLoseTarget = true;
			TrackerManager.Instance.GetTracker<ImageTracker>().Stop();
		}
	}
	
	public void StartTracking()
	{
		if (Application.loadedLevelName == arSceneName)
		{
			forceLoseTarget = false;
			TrackerManager.Instance.GetTracker<ImageTracker>().Start();
			// The tracker is started and its target finder stopped, so only local image tracking
			// resumes.
			TrackerManager.Instance.GetTracker<ImageTracker>().TargetFinder.Stop();
		}
	}
	/// <summary>
	/// Tries continuous autofocus, then trigger autofocus, then normal mode, stopping at the first
	/// one the device accepts.
	/// </summary>
	public void SetCameraFocus()
	{
		if (CameraDevice.Instance != null)
		{
		    if(!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_CONTINUOUSAUTO)) 
			{
				if(!CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_TRIGGERAUTO)) 
				{
					CameraDevice.Instance.SetFocusMode(CameraDevice.FocusMode.FOCUS_MODE_NORMAL);
				}
			}
		}
	}
	
	/// <summary>
	/// Activates the camera object before starting the device, then applies focus and restarts
	/// tracking.
	/// </summary>
	public void StartARCamera() 
	{
		
		Debug.Log("StartARCamera()");
		// start arCamera again
		if (!arCamera.activeSelf ) 
		{
			arCamera.SetActive(true);
		}
		androidScreenRefreshObject.SetActive(true);
		CameraDevice.Instance.Start();
		SetCameraFocus();
		StartTracking();
	}
	/// <summary>
	/// Missing keys fall back to the given defaults; Boolean.Parse throws FormatException on
	/// anything other than true or false. Values are written to the singleton instance, and the
	/// offline flag is saved for Init to read back.
	/// </summary>
	public void SetFromConfig(IDictionary<string,object> config) 
	{
		var val = string.Empty;

		val = Helper.GetFromContainer(config, "features.useOfflineMode", "false");
		Singleton<AppController>.Instance.useOfflineMode = Boolean.Parse(val);
		
		val = Helper.GetFromContainer(config, "features.useCloudReco", "false");
		Singleton<AppController>.Instance.useCloudReco = Boolean.Parse(val);
		
		val = Helper.GetFromContainer(config, "features.useProductArrows", "false");
		Singleton<AppController>.Instance.useProductArrows = Boolean.Parse(val);
		
		val = Helper.GetFromContainer(config, "features.hideBrowseButton", "true");
		Singleton<AppController>.Instance.hideBrowseButton = Boolean.Parse(val);
		
		val = Helper.GetFromContainer(config, "features.useSlidingLoadingScreen", "false");
		Singleton<AppController>.Instance.useSlidingLoadingScreen = Boolean.Parse(val);
		
		if (Singleton<AppController>.Instance.useOfflineMode)
		{
			PlayerPrefs.SetInt("UseOfflineMode", 1);
		}
		else
		{
			PlayerPrefs.SetInt("UseOfflineMode", 0);
		}
	}
}
