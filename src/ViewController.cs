/*
 * Builds and drives the app's UI panels for each scene and routes UI actions and web-view
 * callbacks to the app and asset controllers. Awake gets the analytics, screenshot and web-view
 * interfaces from components on the same GameObject and subscribes to web-view callbacks. Start
 * and OnLevelWasLoaded both call Init, which finds UIRoot and then, depending on the scene, either
 * instantiates panels or finds the downloader labels, and logs analytics for that scene. The panel
 * controller references that InstantiatePanel assigns are shared state that many methods
 * null-check before use. ActivateAction is the central dispatcher for UI actions, and the flags
 * read in SetFromConfig decide which buttons and loading labels appear.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

using MiniJSON;
using Vectrosity;

/// <summary>
/// Only one per GameObject is allowed. Other code reaches it through the Singleton base's Instance.
/// It implements IResetTransform through the OnResetTransform event and ISetFromConfig through
/// SetFromConfig.
/// </summary>
[DisallowMultipleComponent]
public class ViewController : Singleton<ViewController>, IResetTransform, ISetFromConfig
{
    //List with the panel prefabs - editable from the Unity inspector.
    [SerializeField] private GameObject contentPanel;
    /// <summary>
    /// InitView uses this content panel prefab instead of contentPanel when the application name
    /// matches one specific value.
    /// </summary>
    [SerializeField] private GameObject contentPanelHomeSpot;
    /// <summary>
    /// InitView instantiates this panel and actionsPanel only in the AR scene.
    /// </summary>
    [SerializeField] private GameObject statusPanel;
    [SerializeField] private GameObject actionsPanel;

    //List with the panel instances
    [HideInInspector] public List<GameObject> panelInstances = new List<GameObject>();

    //'Local' references to scripts on the panel prefabs
    [HideInInspector] public GameObject uiRoot;
    /// <summary>
    /// InitView sets these three to null and InstantiatePanel reassigns them. Outside the AR scene
    /// only contentCtrl gets a value, and statusCtrl and actionsCtrl stay null.
    /// </summary>
    [HideInInspector] public SDGUIStatusPanelController statusCtrl;
    [HideInInspector] public SDGUIContentPanelController contentCtrl;
    [HideInInspector] public SDGUIActionsPanelController actionsCtrl;

    //'Local' references to AR Camera and PostProcessing script
    [HideInInspector] public GameObject arCamera;
    /// <summary>
    /// Init fills this in the AR scene from every CC_Base component on the ARCamera object, and
    /// EnablePostProcessEffects switches them all on or off together.
    /// </summary>
    private CC_Base[] ccEffects;    // need to set to private, only the EnablePostProcessEffects public function is used

    //Screenshot stuff
    public bool screenShotVisible;                              //Screenshot flag to prevent multiple screenshots
    /// <summary>
    /// Assigned when ToggleKeyboard opens a keyboard. ApplyTrialID acts only when this is non-null.
    /// </summary>
    public TouchScreenKeyboard keyboard;                        //Keyboard reference for the different text fields in the app
    /// <summary>
    /// SetFromConfig appends to this list without clearing it, so every call adds the configured
    /// tips again.
    /// </summary>
    public List<string> tips;                                   //List with tips for the loading screens
    /// <summary>
    /// Flipped by the ToggleInfo action. Any other action closes the info overlay first while this
    /// is true.
    /// </summary>
    public bool infoVisible;
    public bool buyNowIsProductURL;

    // Product Downloader
    private UILabel downloaderEstimated;
    private UILabel downloaderProgress;
    private GameObject downloader;

    //Static startup loading messages are defined in the appconfig
    public string startLoadingUIText;
    public string startLaunchingAppText;
    public string transitionLoadingText;

    //Manages the tiny box on the paper in augmented view
    VectorLine positionalHelperBox;
    /// <summary>
    /// SetFromConfig overwrites this and upper-cases it when the value is not null.
    /// </summary>
    public string findMarkerText = "SCAN A MARKER PAGE";                 //Help output from cloud reconizer eg. "hold camera over poster!"
    public string createMarkerText = "MATCH THE CORNERS OF A MAGAZINE AND PRESS THE ROUND BUTTON BELOW";   //Help output from user defined target recoinzer

    /// <summary>
    /// One dummy per helper-box corner, parented under the visual product so they move with it.
    /// UpdateLinePos reads their world positions.
    /// </summary>
    GameObject[] lineCornerDummyObjects = new GameObject[4];



    /// <summary>
    /// The base width that UpdateLinePos divides by the camera distance and scales by screen size
    /// and asset scale.
    /// </summary>
    public float lineWidth = 4000f;

    public static float referenceWidth = 768f;
    public static float referenceHeight = 1024f;

    //UI events
    public event System.Action OnResetTransform = delegate { };

    /// <summary>
    /// Feature flags parsed from the config in SetFromConfig. They stay false until then.
    /// </summary>
    private bool useDownloadingLabels = false;
    private bool useProductSheet = false;
    private bool useBrandLogo = false;
    private bool useDynamicMarker = false;
    public bool UseBrandLogo { get { return useBrandLogo; } }
    public bool UseDynamicMarker { get { return useDynamicMarker; } }

    /// <summary>
    /// All three are resolved in Awake from components on this GameObject.
    /// </summary>
    IScreenshot screenshotHandle = null;
    IWebViewControl webViewHandle = null;
    IAnalytics analytics = null;



    //--INIT----------------------------------------------------------------------------------------------------

    void Awake()
    {
        // GetComponent by interface type. The "as" cast leaves the field null when no such
        // component exists.
        analytics = GetComponent(typeof(IAnalytics)) as IAnalytics;

        screenshotHandle = GetComponent(typeof(IScreenshot)) as IScreenshot;
        webViewHandle = GetComponent(typeof(IWebViewControl)) as IWebViewControl;
        // The subscription is made once here, while Init reruns on every scene load.
        webViewHandle.OnHandleCallback += HandleCallBackAction;
    }

    void Start()
    {
        // Start and OnLevelWasLoaded both call Init, so the UI is rebuilt for the first scene and
        // for every scene loaded after it.
        Init();
    }

    void OnLevelWasLoaded()
    {        
        Init();
    }

    void Init()
    {
        // Looked up by name on each Init because the UI root belongs to the loaded scene.
        uiRoot = GameObject.Find("UIRoot");
        
        if (uiRoot == null)
        {
            Debug.Log("UI Root not set, can't initialize the view");
            // Returning here skips the panels, the analytics and the forced portrait orientation
            // for this scene.
            return;
        }
        //Instantiate the loading screen if present
        if (Helper.FindChild(uiRoot, "StartSplash") != null)
        {
            InitLoadingScreen();
        }

        // Ends the previous scene's timed analytics event before one of the branches below starts
        // a new one.
        analytics.StopTimedAnalytics();

        //Instantiate the content, actions- and status-panel
        if (Application.loadedLevelName != AppController.Instance.InitialSceneName)
        {
            // Every scene except the initial one gets the panels.
            InitView();
        }
        else
        {
            //Find the Text UILabel object for the product downloader
            GameObject tempDownloaderEstimated = GameObject.Find("DownloadEstimated");
            // In the initial scene only the downloader labels are found by name. Each one stays
            // null when missing.
            if (tempDownloaderEstimated != null)
            {
                downloaderEstimated = tempDownloaderEstimated.GetComponent<UILabel>();
            }
            GameObject tempDownloaderProgress = GameObject.Find("DownloadProgress");
            if (tempDownloaderProgress != null)
            {
                downloaderProgress = tempDownloaderProgress.GetComponent<UILabel>();
            }
            downloader = GameObject.Find("Downloader");
            if (downloader != null)
            {
                // Hidden until SetLoadingTitle activates it.
                downloader.SetActive(false);
            }
        }


        //Force portrait orientation
        Screen.orientation = ScreenOrientation.Portrait;

        // At most one of these branches runs, chosen by comparing the loaded scene against the
        // configured scene names.
        if (Application.loadedLevelName == AppController.Instance.StartSceneName)
        {
            analytics.LogAnalyticsScreen("Start Screen");
            analytics.LogAnalyticsTimedEvent("Start Screen", true);
        }
        else if (Application.loadedLevelName == AppController.Instance.ARSceneName)
        {
            GameObject tempARCamera = GameObject.Find("ARCamera");
            if (tempARCamera != null)
            {
                // Collects every CC_Base post-process component on the AR camera.
                ccEffects = tempARCamera.transform.GetComponents<CC_Base>();
            }
            // The camera button appears only when the app is not in scan mode and dynamic markers
            // are enabled in the config. It relies on contentCtrl, which InitView set above.
            if (!AppController.Instance.scanMode && useDynamicMarker)
            {
                contentCtrl.ToggleCameraButton(true);
            }
            // Effects stay off during the live view. The TakePhoto action turns them on before
            // saving a screenshot.
            EnablePostProcessEffects(false);

            analytics.LogAnalyticsEvent("UserOpenedARView");
            analytics.LogAnalyticsScreen("AR View");
            analytics.LogAnalyticsTimedEvent("AR View", true);
        }
        else if (Application.loadedLevelName == AppController.Instance.DiscoverSceneName)
        {
            analytics.LogAnalyticsEvent("UserOpenedMenu");
            analytics.LogAnalyticsScreen("Menu View");
            analytics.LogAnalyticsTimedEvent("Menu View", true);
            // Shows the transition text through SetLoadingTitle, which displays it only when
            // downloading labels are enabled.
            SetLoadingTitle(Singleton<ViewController>.Instance.transitionLoadingText);
        }
    }
    
    /// <summary>
    /// Takes the current product's corner vectors, raises them, and parents a dummy object at each
    /// one under a new object attached to the visual product. It then draws a closed 3D line
    /// through corners 0-1-2-3 and back to 0. The loop handles at most four corners, while the line
    /// reads indices 0 to 3 directly.
    /// </summary>
    public void CreatePositionalHelperBox()
    {
        Vector3[] vectors = AssetController.Instance.GetCurrentProductCornerVectors();

        GameObject lineCornerParent = new GameObject("lineCornerParent");
        lineCornerParent.transform.parent = AppController.Instance.VisualProductObject.transform;

        for (int i = 0; i < vectors.Length && i < 4; i++)
        {
            // Each corner is raised 0.1 units along world y before both the dummy and the line use
            // it.
            vectors[i] += new Vector3(0, 0.1f, 0);

            lineCornerDummyObjects[i] = new GameObject("LineCornerDummy_" + i);
            lineCornerDummyObjects[i].transform.position = vectors[i];
            lineCornerDummyObjects[i].transform.parent = lineCornerParent.transform;
        }

        // Five points, with the last repeating corner 0 so the box is closed.
        positionalHelperBox = VectorLine.SetLine3D(new Color(1, 0, 0, 1), new Vector3[] { vectors[0], vectors[1], vectors[2], vectors[3], vectors[0] });
        // Welded joins merge the segment ends at the corners, up to the given weld distance.
        positionalHelperBox.joins = Joins.Weld;
        positionalHelperBox.maxWeldDistance = 1000f;
    }

    /// <summary>
    /// Copies each dummy's current world position into the line, so the box follows the product as
    /// it moves. The final point takes dummy 0 again to keep the loop closed.
    /// </summary>
    public void UpdateLinePos()
    {
        if (positionalHelperBox != null)
        {
            for (int i = 0; i < positionalHelperBox.points3.Length; i++)
            {
                if (i == positionalHelperBox.points3.Length - 1)
                {
                    positionalHelperBox.points3[i] = lineCornerDummyObjects[0].transform.position;
                }
                else
                {
                    positionalHelperBox.points3[i] = lineCornerDummyObjects[i].transform.position;
                }
            }
            // The width shrinks with camera distance and grows with screen size and asset scale.
            // Screen.width plus height is halved with integer division before dividing by 888.
            // Example: lineWidth 4000 at distance 2 gives 2000; a 768x1024 screen gives 1792/2 =
            // 896, and 896/888 ≈ 1.009; with scale product 1 the width is about 2018.
            positionalHelperBox.lineWidth = ((lineWidth / (lineCornerDummyObjects[0].transform.position - Camera.main.transform.position).magnitude) * ((Screen.width + Screen.height) / 2 / 888f) * (AssetController.Instance.CurrentAssetScale * AssetController.Instance.CurrentBaseScale));
        }
    }

    public void DestroyPositionalHelperBox()
    {
        // Passes the field by reference to the library's static Destroy.
        VectorLine.Destroy(ref positionalHelperBox);
    }

    /// <summary>
    /// Handles dictionaries sent by JavaScript in the web view. It dispatches on the string value
    /// of "action" and ignores dictionaries without that key or with an unknown action.
    /// </summary>
    private void HandleCallBackAction(Dictionary<string, object> callbackDict)
    {
        // handle the communication between the javascript inside the webview and the Unity c# code
        if (callbackDict.ContainsKey("action"))
        {
            // open AR view with product in click a product mainpage
            if (callbackDict["action"].ToString() == "visualizeProduct")
            {
                // Scan mode is cleared so the AR scene opens showing the chosen product.
                AppController.Instance.scanMode = false;

                if (callbackDict.ContainsKey("product"))
                {
                    Dictionary<string, object> product = callbackDict["product"] as Dictionary<string, object>;
                    if (product.ContainsKey("id"))
                    {
                        // Product data is requested before the scene change, and the product id is
                        // also logged as an analytics parameter.
                        AssetController.Instance.GetProductData(product["id"].ToString());

                        Dictionary<string, string> analyticsParameters = new Dictionary<string, string>();
                        analyticsParameters.Add("ProductID", product["id"].ToString());
                        analytics.LogAnalyticsEvent("VisualizeProductFromCatalog", analyticsParameters);
                    }
                }
                if (callbackDict.ContainsKey("parentMenu"))
                {
                    // Stores the menu the product came from as the web view state.
                    WebViewController.Instance.SetWebState(callbackDict["parentMenu"].ToString());
                }
                // The web view is closed before switching to the AR scene.
                WebViewController.Instance.CloseWebView();
                ActivateAction(SDGUIAction.GoToARScene);
            }
            // open external browser
            else if (callbackDict["action"].ToString() == "openExternalWeb")
            {
                Debug.Log("openExternalWeb");
                if (callbackDict.ContainsKey("url"))
                {
                    // Opens the URL in an in-app web view through the Android plugin. The
                    // openNativeWeb action below hands the URL to the system instead.
                    EtceteraAndroid.showWebView(callbackDict["url"].ToString());
                }
                else
                {
                    Debug.Log("No URL in callback dictionary");
                }
            }
            // native browser URL call
            else if (callbackDict["action"].ToString() == "openNativeWeb")
            {
                if (callbackDict.ContainsKey("url"))
                {
                    Application.OpenURL(callbackDict["url"].ToString());
                }
            }
            // open AR view in Jalrovex scan mode
            else if (callbackDict["action"].ToString() == "jalrovexScan")
            {
                // Turns on cloud recognition and scan mode, then opens the AR view with no product
                // chosen.
                AppController.Instance.useCloudReco = true;
                AppController.Instance.scanMode = true;
                ActivateAction(SDGUIAction.GoToARScene);
            }
            else if (callbackDict["action"].ToString() == "share")
            {
                // A missing key becomes null, and the third share argument is always null here.
                string message = callbackDict.ContainsKey("message") ? callbackDict["message"].ToString() : null;
                string url = callbackDict.ContainsKey("url") ? callbackDict["url"].ToString() : null;
                string image = callbackDict.ContainsKey("image") ? callbackDict["image"].ToString() : null;

                NativeBridge.share(message, url, null, image);
            }
            else if (callbackDict["action"].ToString() == "saveFile")
            {
                // Nothing happens unless both filename and content are present.
                if (callbackDict.ContainsKey("filename") && callbackDict.ContainsKey("content"))
                {
                    string fileName = callbackDict["filename"].ToString();
                    // The content object is serialized back to a JSON string before it is written.
                    string jsonString = Json.Serialize(callbackDict["content"]);

                    // The target must resolve to a file inside the persistent "layout/data"
                    // folder. For example, "a.json" becomes ".../layout/data/a.json" and is
                    // written. "../x" resolves to ".../layout/x" and is rejected. An empty name
                    // resolves to the folder itself and is rejected by the length check.
                    string dataFolder = Path.GetFullPath(Application.persistentDataPath + "/layout/data/");
                    // A trailing separator is guaranteed so the prefix test needs a real child
                    // path. Without it, ".../layout/data2/x" would match the prefix
                    // ".../layout/data".
                    if (!dataFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
                    {
                        dataFolder += Path.DirectorySeparatorChar;
                    }
                    string filePath = Path.GetFullPath(Path.Combine(dataFolder, fileName));
                    if (!filePath.StartsWith(dataFolder, StringComparison.Ordinal) || filePath.Length == dataFolder.Length)
                    {
                        Debug.Log("Invalid filename in callback dictionary");
                        return;
                    }

                    // WriteAllText creates the file or replaces an existing one.
                    File.WriteAllText(filePath, jsonString);

                    // When the content is a dictionary containing currentBrandID, that value
                    // becomes the app's brand id.
                    Dictionary<string, object> fileContent = callbackDict["content"] as Dictionary<string, object>;
                    if (fileContent != null && fileContent.ContainsKey("currentBrandID"))
                    {
                        AppController.Instance.brandID = fileContent["currentBrandID"].ToString();
                    }
                }
            }
        }

    }

    /// <summary>
    /// Forwards to the content panel only when one exists.
    /// </summary>
    public void ToggleFocus(bool isEnabled)
    {
        if (contentCtrl != null)
        {
            contentCtrl.ToggleFocus(isEnabled);
        }
    }

    /// <summary>
    /// Called from Init in every scene except the initial one. It resets the panel list and
    /// controller references, then instantiates the panels for the current scene.
    /// </summary>
    public void InitView()
    {
        //Clear out any panel instances in case we are reloading
        panelInstances.Clear();
        contentCtrl = null;
        actionsCtrl = null;
        statusCtrl = null;

        // Chooses the alternate content prefab based on the configured application name.
        GameObject tempContentPanel = AppController.Instance.ApplicationName == "HomeSpot" ? contentPanelHomeSpot : contentPanel;

        //Create Panel Instances
        this.InstantiatePanel(tempContentPanel);

        // Only the AR scene gets the status and actions panels and has its ARCamera found and
        // activated.
        if (Application.loadedLevelName == AppController.Instance.ARSceneName)
        {
            this.InstantiatePanel(statusPanel);
            this.InstantiatePanel(actionsPanel);
            arCamera = GameObject.Find("ARCamera");
            arCamera.SetActive(true);
        }
    }

    IEnumerator CreateWebPlayerCamera()
    {
        Debug.Log("CreateWebPlayerCamera");
        yield return new WaitForEndOfFrame();
        GameObject cameraObject = new GameObject("WebPlayerCamera");
        var newCamera = cameraObject.AddComponent<Camera>();
        newCamera.backgroundColor = new Color(0.75f, 0.75f, 0.75f);
        newCamera.cullingMask &= ~(1 << 8);
        cameraObject.transform.position = new Vector3(0, 80, -100);
        cameraObject.transform.rotation = Quaternion.Euler(new Vector3(30, 0, 0));

        yield return new WaitForEndOfFrame();
        var orbit = cameraObject.AddComponent<WebPlayerCameraController>();
        orbit.distance = 100;
    }

    //Instantiate the Loading Screen
    void InitLoadingScreen()
    {

    }

    //Instantiate a specific UI Panel Instance
    protected void InstantiatePanel(GameObject panel)
    {
        // A null prefab only logs a warning here; execution continues.
        if (panel == null)
        {
            Debug.LogWarning("Can't instantiate panel its null!");
        }

        // The copy is parented under UIRoot with local scale, rotation and position reset, so it
        // sits at the root's origin whatever the prefab's own transform was.
        GameObject panelInstance = (GameObject)Instantiate(panel);

        //Set it's parent to UIROOT & reset some values
        panelInstance.transform.parent = uiRoot.transform;
        panelInstance.transform.localScale = Vector3.one;
        panelInstance.transform.localEulerAngles = Vector3.zero;
        panelInstance.transform.localPosition = Vector3.zero;

        //Add to our list
        panelInstances.Add(panelInstance);

        //Get its reference

        if (panelInstance.GetComponent<SDGUIContentPanelController>() != null)
        {
            // The controller type on the instance decides which field is assigned. The checks run
            // in the order content, actions, status, and the first match wins. Initializing the
            // content panel also initializes the web view controller.
            contentCtrl = panelInstance.GetComponent<SDGUIContentPanelController>();
            contentCtrl.Init();
            WebViewController.Instance.Init();
        }
        else if (panelInstance.GetComponent<SDGUIActionsPanelController>() != null)
        {
            actionsCtrl = panelInstance.GetComponent<SDGUIActionsPanelController>();
            actionsCtrl.Init();
        }
        else if (panelInstance.GetComponent<SDGUIStatusPanelController>() != null)
        {
            statusCtrl = panelInstance.GetComponent<SDGUIStatusPanelController>();
            statusCtrl.Init();
        }
    }

    /// <summary>
    /// Runs only when the actions panel exists and a track target is set. Config flags and product
    /// state then decide which optional buttons appear.
    /// </summary>
    public void ShowProductRelatedButtons()
    {
        if (actionsCtrl != null && AppController.Instance.CurrentTrackTarget != null)
        {
            if (statusCtrl != null)
            {
                statusCtrl.ToggleInfoButton(true);
                if (useBrandLogo)
                {
                    statusCtrl.ShowBrandLogo();
                }
                statusCtrl.ShowCloseButton();
                statusCtrl.ShowProductName();
            }
            
            actionsCtrl.SetButtonVisibility(SDGUIAction.TakePhoto, true);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleBrowse, true);
            // The reset button appears only when the product has been moved away from the zero
            // position.
            if (TouchInputController.Instance.desiredPosition != Vector3.zero)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, true);
            }
            // The product sheet button depends on the config flag, add-to-cart on the asset
            // controller, and the lights button on the product having lights.
            if (useProductSheet)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleProductSheet, true);
            }
            if (AssetController.Instance.ShowBuyNow)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.AddToCart, true);
            }
            if (AppController.Instance.CurrentVisualProduct.hasLights)
            {
                actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleLights, true);
            }
        }
    }

    /// <summary>
    /// Hides every product-related button. If the info overlay is open, it closes it through the
    /// ToggleInfo action.
    /// </summary>
    public void HideProductRelatedButtons()
    {
        if (actionsCtrl != null)
        {
            statusCtrl.ToggleInfoButton(false);
            statusCtrl.HideBrandLogo();
            statusCtrl.HideCloseButton();
            statusCtrl.HideProductName();
            if (infoVisible)
            {
                ActivateAction(SDGUIAction.ToggleInfo);
            }
            actionsCtrl.SetButtonVisibility(SDGUIAction.TakePhoto, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleBrowse, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleLights, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.ToggleProductSheet, false);
            actionsCtrl.SetButtonVisibility(SDGUIAction.AddToCart, false);
            contentCtrl.ToggleProductArrows(false);
        }
    }

    //Set the loading UI text
    public void SetLoadingTitle(string newTitle, bool forceTitle = false)
    {
        // Acts only when the config enables downloading labels or the caller forces it, and only
        // when the downloader object was found.
        if (useDownloadingLabels || forceTitle)
        {
            if (downloader != null)
            {
                downloader.SetActive(true);
                if (downloaderEstimated != null)
                {
                    // The estimated label is hidden, so only the progress label shows the title.
                    downloaderEstimated.transform.gameObject.SetActive(false);
                }
                if (downloaderProgress != null)
                {
                    downloaderProgress.text = newTitle;
                }
            }
        }
    }

    //Handles all valid SDGUIActions fired from the UI InstantiatedPanel Components
    public void ActivateAction(SDGUIAction activatedAction, string actionParameter = "")
    {
        // Each action runs one branch. Branches that set logEventName get one analytics event at
        // the end, carrying whatever parameters the branch added.
        Debug.Log("ActivateAction: " + activatedAction.ToString());

        Dictionary<string, string> analyticsParameters = new Dictionary<string, string>();

        string logEventName = string.Empty;

        // Any action other than ToggleInfo first closes an open info overlay through a recursive
        // call. ToggleInfo is excluded so it can open the overlay and the recursion stops.
        if (infoVisible && activatedAction != SDGUIAction.ToggleInfo)
        {
            ActivateAction(SDGUIAction.ToggleInfo);
        }

        if (activatedAction == SDGUIAction.GoToARScene)
        {
            // Loads the scene only when it is not already the current one.
            if (Application.loadedLevelName != "ARScene")
            {
                AppController.Instance.LoadScene(AppController.Instance.ARSceneName);
            }
        }
        //Load the Menu Scene
        else if (activatedAction == SDGUIAction.GoToMenuScene)
        {
            if (Application.loadedLevelName != "DiscoverScene")
            {
                AppController.Instance.LoadScene(AppController.Instance.DiscoverSceneName);
                // Scan mode is cleared only when a scene change actually happens.
                AppController.Instance.scanMode = false;
            }
        }
        //Go to Start Screen
        else if (activatedAction == SDGUIAction.GoToStartScene)
        {
            if (Application.loadedLevelName != "StartScene")
            {
                AppController.Instance.LoadScene(AppController.Instance.StartSceneName);
            }
        }
        //Switches the material of a mesh, parameter format: mesh#texture
        else if (activatedAction == SDGUIAction.ChangeMaterial)
        {
            // The parameter has the form "mesh#texture". For example, "2#3" means mesh 2, texture
            // 3. An empty parameter does nothing.
            if (actionParameter == string.Empty)
            {
                return;
            }
            var paraArray = actionParameter.Split(new char[] { '#' });
            var meshIndexString = paraArray[0];
            var textureIndexString = paraArray[1];
            // With swatches shown, a matching swatch that is loaded stops the search and the
            // material is applied. A matching swatch that is not loaded blocks the change unless
            // its texture index is "0". For example, "1#0" with an unloaded swatch still applies,
            // and a parameter with no matching swatch also applies.
            if (AppController.Instance.CurrentVisualProduct.showSwatches)
            {
                foreach (var swatch in AppController.Instance.CurrentVisualProduct.swatches)
                {
                    if (swatch.meshIndex == int.Parse(meshIndexString) && swatch.textureIndex == int.Parse (textureIndexString) )
                    {
                        if (swatch.isLoaded)
                        {
                            Debug.Log ("Swatch IS loaded, change the material. mesh: " + meshIndexString + " texture: " + textureIndexString);
                            break;
                        }
                        if (textureIndexString != "0")
                        {
                            Debug.Log ("Swatch is NOT loaded, do not change material. mesh: " + meshIndexString + " texture: " + textureIndexString);
                            return;
                        }
                    }
                }
            }
            // SetMaterial runs as a coroutine on this component, and the swatch is marked selected
            // in the actions panel when that panel exists.
            StartCoroutine(AssetController.Instance.SetMaterial(int.Parse(meshIndexString), int.Parse(textureIndexString)));
            if (actionsCtrl != null)
            {
                actionsCtrl.SetColorSwatchSelected(int.Parse(meshIndexString), int.Parse(textureIndexString));
            }
        }
        // Toggle product browse in AR view
        else if (activatedAction == SDGUIAction.ToggleBrowse)
        {
            logEventName = "BrowseProductsInAR";
            // Opens the browse page under the configured server URL inside the web view.
            WebViewController.Instance.OpenWebView(AppController.Instance.ServerURL + "/Browse/");
        }
        //Take a photo of the AR Camera contents
        else if (activatedAction == SDGUIAction.TakePhoto)
        {
            Debug.Log("activatedAction == SDGUIAction.TakePhoto");
            // The order matters: effects are turned on, the screenshot is saved, the UI switches
            // to photo mode, and then a coroutine waits for the save before showing the image.
            if (Application.loadedLevelName == AppController.Instance.ARSceneName)
            {
                logEventName = "TakePhoto";
                analyticsParameters.Add("ProductName", AssetController.Instance.GetCurrentProductName());
                EnablePostProcessEffects(true);

                screenshotHandle.SaveScreenshot();

                ShowScreenshotUI(true);
                ShowScreenshotTexture();
            }
        }
        //Close the photo preview
        else if (activatedAction == SDGUIAction.ClosePhoto)
        {
            if (Application.loadedLevelName == AppController.Instance.ARSceneName)
            {
                // Hides the photo UI, which also restarts the AR camera, and releases the
                // screenshot.
                logEventName = "ClosePhoto";
                ShowScreenshotUI(false);
                HideScreenshotTexture();
            }
        }
        //openShareComposer
        else if (activatedAction == SDGUIAction.OpenShareComposer)
        {
            logEventName = "SharingStarted";
            // The saved screenshot file is read and turned into a "data:image/png;base64," URI,
            // which is shared with a fixed message.
            var screenshotPath = screenshotHandle.GetScreenshotByteArrayPath();
            var screenshotBytes = File.ReadAllBytes(screenshotPath);

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("data:image/png;base64,");
            var encoded = System.Convert.ToBase64String(screenshotBytes, 0, screenshotBytes.Length);
            stringBuilder.Append(encoded);

            NativeBridge.share("Check this!", null, null, stringBuilder.ToString());
        }
        //Open Keyboard
        else if (activatedAction == SDGUIAction.ToggleKeyboard)
        {
            // Works as a toggle: it opens a keyboard for the composer text with its input field
            // hidden, or deactivates the stored keyboard when one is already visible.
            if (!TouchScreenKeyboard.visible)
            {
                TouchScreenKeyboard.hideInput = true;
                keyboard = TouchScreenKeyboard.Open(contentCtrl.composerText, TouchScreenKeyboardType.Default, true, false, false);
            }
            else if (keyboard != null)
            {
                keyboard.active = false;
            }
        }
        //Reset the product transform back to the marker
        else if (activatedAction == SDGUIAction.ResetProductTransform)
        {
            logEventName = "ResetProductMovement";
            // The distance moved is rounded to an integer. For example, a desired position of
            // (3,0,4) logs "5".
            analyticsParameters.Add("MovementAmount", Mathf.RoundToInt(TouchInputController.Instance.desiredPosition.magnitude).ToString());
            actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, false);
            // The event starts out holding an empty delegate, so invoking it works even with no
            // subscribers.
            OnResetTransform();
        }
        //Create Dynamic Marker from current product
        else if (activatedAction == SDGUIAction.CreateDynamicMarker)
        {
            // The asset scale is set to 2 before a target is built from the scene's
            // UserDefinedTargetController and tracking starts. The Scan action sets it back to 1.
            AssetController.Instance.CurrentAssetScale = 2;
            UserDefinedTargetEventHandler dynamicMarkerEventHandler = GameObject.Find("UserDefinedTargetController").GetComponent<UserDefinedTargetEventHandler>();
            dynamicMarkerEventHandler.BuildNewTarget();
            AppController.Instance.StartTracking();
        }
        else if (activatedAction == SDGUIAction.ToggleLights)
        {
            // UI and asset lights are toggled together, and only when the actions panel exists.
            if (actionsCtrl != null)
            {
                actionsCtrl.ToggleLights();
                AssetController.Instance.ToggleLights();
            }
        }
        //Show or hide the product's dimensions
        else if (activatedAction == SDGUIAction.ToggleProductSheet)
        {
            AssetController.Instance.ToggleDimensionsOverlay();
        }
        else if (activatedAction == SDGUIAction.AddToCart)
        {
            logEventName = "AddToCart";
            analyticsParameters.Add("AddToCartURL", AssetController.Instance.BuyNowURL);
            EtceteraAndroid.showWebView(AssetController.Instance.BuyNowURL);
        }
        //Start Tracking
        else if (activatedAction == SDGUIAction.Scan)
        {
            // Only when an image tracker exists: tracking stops now, restarts one second later
            // through TurnTrackingOnDelayed, and the asset scale returns to 1.
            if (TrackerManager.Instance.GetTracker<ImageTracker>() != null)
            {
                AppController.Instance.StopTracking();
                StartCoroutine(TurnTrackingOnDelayed());
                Debug.Log("Stop Tracking");
                AssetController.Instance.CurrentAssetScale = 1;
            }
        }
        else if (activatedAction == SDGUIAction.ToggleInfo)
        {
            // The flipped state is pushed to all three panels.
            infoVisible = !infoVisible;
            actionsCtrl.ToggleInfo(infoVisible);
            contentCtrl.ToggleInfo(infoVisible);
            statusCtrl.ToggleInfo(infoVisible);
        }
        else if (activatedAction == SDGUIAction.CancelTrialID)
        {
            // Marks the trial as canceled, hides the popup, and then rescans through the Scan
            // action.
            AssetController.Instance.trialCanceled = true;
            ToggleTrialIDPopup(false);
            ActivateAction(SDGUIAction.Scan);
        }
        else if (activatedAction == SDGUIAction.ApplyTrialID)
        {
            // The trial id is checked only when a keyboard was opened earlier.
            if (keyboard != null)
            {
                contentCtrl.CheckForTrialID(string.Empty);
            }
        }
        if (logEventName != string.Empty)
        {
            analytics.LogAnalyticsEvent(logEventName, analyticsParameters);
        }
    }

    /// <summary>
    /// Waits one second before starting tracking again for the Scan action.
    /// </summary>
    IEnumerator TurnTrackingOnDelayed()
    {
        yield return new WaitForSeconds(1);
        AppController.Instance.StartTracking();
    }

    public void ToggleTrialIDPopup(bool show)
    {
        if (contentCtrl != null)
        {
            contentCtrl.ToggleTrialIDPopup(show);
        }
    }

    //--SCREENSHOT----------------------------------------------------------------------------------------------

    //Show Screenshot UI
    void ShowScreenshotUI(bool value)
    {
        // The close and share buttons follow the value. Showing the photo UI hides the swatches
        // and product buttons. Hiding it restarts the AR camera that ShowScreenshotTextureRoutine
        // stopped, then restores the product buttons.
        actionsCtrl.SetButtonVisibility (SDGUIAction.ClosePhoto, value);
        actionsCtrl.SetButtonVisibility (SDGUIAction.OpenShareComposer, value);

        //HIDE/SHOW OTHER BUTTONS
        if (value == true)
        {
            SetColorSwatchVisibility(false);
            HideProductRelatedButtons();
        }
        else
        {
            AppController.Instance.StartARCamera();
            ShowProductRelatedButtons();
        }
    }

    //Show the texture on top of the screenshot
    public void ShowScreenshotTexture()
    {
        // The coroutine runs on this component and waits for the screenshot to finish saving.
        StartCoroutine(ShowScreenshotTextureRoutine());
    }

    //Hide the screenshot and remove it from memory
    public void HideScreenshotTexture()
    {
        // Removes the screenshot from the content panel, frees it in the screenshot component and
        // clears the visible flag.
        contentCtrl.HideScreenShot();
        screenshotHandle.ClearScreenshotFromMemory ();
        screenShotVisible = false;
    }

    public void EnablePostProcessEffects(bool value)
    {
        // Sets the enabled state of every collected effect to the given value.
        for (int i = 0; i < ccEffects.Length; i++)
        {
            ccEffects[i].enabled = value;
        }
    }

    //Coroutine to set the texture on the screenshot background to be the one taken from the main camera
    IEnumerator ShowScreenshotTextureRoutine()
    {

        //Wait for the screenshot to save
        while (!ScreenshotHandle.Instance.ScreenshotSaved)
        {
            // Polls the screenshot singleton once per frame until it reports the file is saved.
            yield return null;
        }

        Debug.Log("ShowScreenshotTextureRoutine stopped ar camera");
        // The AR camera stays stopped while the photo is shown, until ShowScreenshotUI(false)
        // restarts it.
        AppController.Instance.StopARCamera();

        if (contentCtrl != null)
        {
            contentCtrl.ShowScreenshot();
            // The visible flag is set only when a content panel exists to show the screenshot.
            screenShotVisible = true;
        }
    }
    //--COLORSWATCHES-------------------------------------

    //SetColorSwatches As visible/invisible
    public void SetColorSwatchVisibility(bool isVisible)
    {
        if (actionsCtrl != null)
        {
            // The coroutine is started by name on the actions controller, so it runs on that
            // component rather than this one.
            actionsCtrl.StartCoroutine("SetColorSwatchVisibility", isVisible);
        }
    }

    public void DestroyOldSwatches()
    {
        if (actionsCtrl != null)
        {
            actionsCtrl.DestroySwatches();
        }
    }

    public void CreateColorSwatch(ColorSwatch newSwatch)
    {
        if (actionsCtrl != null)
        {
            actionsCtrl.CreateColorSwatch(newSwatch);
        }
    }

    public Texture2D GetColorSwatchSelectorTexture()
    {
        // Loads from Resources on every call. The result is null if the asset is missing or is not
        // a Texture2D.
        return Resources.Load("ColorSwatchSelector") as Texture2D;
    }

    //--STATUS LABELS-------------------------------------

    public void StatusLabelShowProductName()
    {
        // Does something only in the AR scene and only when a status panel exists.
        if (Application.loadedLevelName == AppController.Instance.ARSceneName && statusCtrl != null)
        {
            statusCtrl.ShowProductName();
        }
    }

    public void StatusLabelHideProductName()
    {
        if (Application.loadedLevelName == AppController.Instance.ARSceneName && statusCtrl != null)
        {
            statusCtrl.HideProductName();
        }
    }

    public void SetFromConfig(IDictionary<string, object> config)
    {
        // A missing key yields a single space as the default.
        startLoadingUIText = Helper.GetFromContainer(config, "startLoadingLabels.loadingUI", " ");

        startLaunchingAppText = Helper.GetFromContainer(config, "startLoadingLabels.launchingApp", " ");
        transitionLoadingText = Helper.GetFromContainer(config, "startLoadingLabels.transitionLoading", " ");

        string valueString = Helper.GetFromContainer(config, "features.useDownloadingLabels", "false");
        // bool.Parse accepts only "true" or "false" in any letter case and throws on any other
        // value. The label is shown right away, but only if this flag allows it.
        useDownloadingLabels = bool.Parse(valueString);
        SetLoadingTitle(startLoadingUIText);

        valueString = Helper.GetFromContainer(config, "features.useProductSheet", "false");
        useProductSheet = bool.Parse(valueString);

        valueString = Helper.GetFromContainer(config, "features.useBrandLogo", "false");
        useBrandLogo = bool.Parse(valueString);

        valueString = Helper.GetFromContainer(config, "features.useDynamicMarker", "false");
        useDynamicMarker = bool.Parse(valueString);

        // May be null when the key is absent, so it is upper-cased only when present.
        findMarkerText = Helper.GetFromContainer(config, "findMarkerText");
        if (findMarkerText != null)
        {
            findMarkerText = findMarkerText.ToUpper();
        }

        // Each entry in the config's tips list is converted to a string and appended to tips.
        if (config.ContainsKey("tips"))
        {
            IList tipsList = config["tips"] as IList;
            for (var i = 0; i < tipsList.Count; i++)
            {
                tips.Add(tipsList[i].ToString());
            }
        }
    }
}
