/*
 * Runs the AR content panel. After the base panel setup, Init looks up the AR child widgets by
 * path, hides most of them, and either slides the loading screen away or hides it. The public
 * toggle and show methods then switch the focus frame, camera button, product arrows, info
 * background, trial-ID popup and screenshot overlay. A staged progress bar is driven by two parts:
 * SetARLoaderVisibility stores the stage and visibility, and Update eases the fill toward that
 * stage's target each frame while the loader is visible. The trial-ID popup runs a per-frame
 * coroutine that mirrors up to four keyboard characters into four labels until the asset
 * controller marks the trial canceled.
 */
using UnityEngine;
using System.Collections;

public class SDGUIContentPanelController : SDGUIPanelController
{
	/// <summary>
	/// The "AR/Loading" object, which SetARLoaderVisibility shows and hides.
	/// </summary>
	public GameObject productLoader;
	private GameObject screenshot;
	private GameObject flash;
	private GameObject horizontalFillObj;
	/// <summary>
	/// Stage 0 to 3, which selects the band of the progress bar that currentDownloadProgress fills
	/// in UpdateHorizontalFill.
	/// </summary>
	private int loadingStage;
	/// <summary>
	/// Read as a fraction of the current stage's band, and reset to 0 only when
	/// SetARLoaderVisibility switches to a different stage.
	/// </summary>
	public float currentDownloadProgress = 0;
	/// <summary>
	/// Gates Update so the bar is only eased while the loader is shown.
	/// </summary>
	private bool loaderVisible;

	private GameObject scanline;
	private GameObject focusObj;
	private GameObject productArrows;
	private GameObject shareComposer;
	private GameObject shareComposerLoader;
	
	public string composerText;
	private bool scanlineAnimating;
	
	private UILabel tipsText;
		
	public AnimationCurve shareArrowAnimCurve;
	
	private GameObject infoBG;
	private UILabel textAreaLabel;
	private bool typerShowing;
	private GameObject twitterButton;
	private GameObject fbButton;
	
	private GameObject trialIDPopup;
	private UILabel trialLabel1;
	private UILabel trialLabel2;
	private UILabel trialLabel3;
	private UILabel trialLabel4;
	private UILabel trialErrorLabel;
	/// <summary>
	/// The last ID submitted through CheckForTrialID, shown in the popup labels while the keyboard
	/// text is empty; it is cleared as soon as anything is typed.
	/// </summary>
	private string previousID = string.Empty;
	private string keyboardText = string.Empty;
	
	private GameObject cameraButton;
	private UISprite cameraButtonSprite;
	
	private GameObject miniScaleHelp;
	private UISprite miniScaleProgress;
	
	private GameObject loadingScreen;
	public AnimationCurve slideCurve;

	// Use this for initialization
	public override void Init () {
		// base.Init flattens the phone or tablet layout into this panel before the path lookups
		// below run.
		base.Init();		
		
		// Outside the AR scene every reference below stays null.
		if(Application.loadedLevelName == AppController.Instance.ARSceneName)
		{			
			productLoader = this.transform.Find("AR/Loading").gameObject;
			horizontalFillObj = this.transform.Find("AR/Loading/HorizontalFill").gameObject;
			
			tipsText = this.transform.Find("AR/Loading/Tips/TipText").GetComponent<UILabel>();
			
			cameraButton = this.transform.Find("AR/CameraButton").gameObject;
			cameraButtonSprite = cameraButton.transform.Find("Button").GetComponent<UISprite>();
			// Must follow the cameraButtonSprite lookup, because ToggleCameraButton sets the
			// sprite's colour.
			ToggleCameraButton(false);
			
			miniScaleProgress = this.transform.Find("AR/MiniScaleHelp/Anchor/Progress").GetComponent<UISprite>();
			miniScaleHelp = this.transform.Find("AR/MiniScaleHelp").gameObject;
			miniScaleHelp.SetActive(false);
			
			infoBG = this.transform.Find("AR/InfoBG").gameObject;
			infoBG.SetActive(false);
			
			shareComposer = this.transform.Find("AR/ShareComposer").gameObject;
			shareComposer.SetActive(false);
			
			// Needs productLoader, horizontalFillObj and tipsText, which are all found above.
			SetARLoaderVisibility(false);
						
			productArrows = this.transform.Find("AR/ProductArrows").gameObject;
			//Try to turn this off at the beginning
			productArrows.SetActive(false);
			
			screenshot = this.transform.Find("AR/Screenshot").gameObject;
			// Moves the screenshot directly under this panel, out of the AR child.
			screenshot.transform.parent = this.transform;
			screenshot.SetActive(false);
			
			trialIDPopup = this.transform.Find("AR/TrialID").gameObject;
			trialLabel1 = trialIDPopup.transform.Find("Char1").GetComponent<UILabel>();
			trialLabel2 = trialIDPopup.transform.Find("Char2").GetComponent<UILabel>();
			trialLabel3 = trialIDPopup.transform.Find("Char3").GetComponent<UILabel>();
			trialLabel4 = trialIDPopup.transform.Find("Char4").GetComponent<UILabel>();
			trialErrorLabel = trialIDPopup.transform.Find("Error").GetComponent<UILabel>();
			ToggleTrialIDPopup(false);
			
			loadingScreen = this.transform.Find("AR/LoadingScreen").gameObject;
			if(AppController.Instance.UseSlidingLoadingScreen)
				{	
				StartCoroutine("SlideOffLoadingScreen");
			}else{
				loadingScreen.SetActive(false);
			}
			
			focusObj = this.transform.FindChild("AR/Focus").gameObject;
			// Does nothing if a track target already exists; otherwise it shows the focus frame
			// and sets its marker text.
			ToggleFocus(true);
		}
	}
	
	/// <summary>
	/// Waits 0.75 s, then shifts the screen left by slideCurve(t) times Screen.width from its start
	/// position. t grows at twice deltaTime, so the slide takes about half a second (about 30
	/// frames at 60 fps). The screen is deactivated at the end.
	/// </summary>
	IEnumerator SlideOffLoadingScreen()
	{
		yield return new WaitForSeconds(0.75f);
		Vector3 startPos = loadingScreen.transform.localPosition;
		float timeElapsed = 0;
		
		while(timeElapsed < 1)
		{			
			loadingScreen.transform.localPosition = startPos - new Vector3(slideCurve.Evaluate(timeElapsed) * Screen.width,0,0);
			timeElapsed += Time.deltaTime * 2;
			yield return null;
		}
		
		loadingScreen.SetActive(false);
	}
	
	public void SlideLoadingScreen()
	{
		StartCoroutine("SlideOnLoadingScreen");
	}
	
	/// <summary>
	/// Shifts the screen right by the same curve from wherever it currently sits, so after
	/// SlideOffLoadingScreen it comes back across roughly the width it moved away. The screen stays
	/// active afterward.
	/// </summary>
	IEnumerator SlideOnLoadingScreen()
	{
		loadingScreen.SetActive(true);
		Vector3 startPos = loadingScreen.transform.localPosition;
		float timeElapsed = 0;
		
		while(timeElapsed < 1)
		{			
			loadingScreen.transform.localPosition = startPos + new Vector3(slideCurve.Evaluate(timeElapsed) * Screen.width,0,0);
			timeElapsed += Time.deltaTime * 2;
			yield return null;
		}
	}
	public void ShowMiniScaleHelp()
	{
		if(miniScaleHelp != null)
		{
			miniScaleHelp.SetActive(true);
			miniScaleProgress.transform.gameObject.SetActive(true);
		}
	}
	
	public void HideMiniScaleHelp()
	{
		if(miniScaleHelp != null)
		{
			miniScaleHelp.SetActive(false);
			miniScaleProgress.transform.gameObject.SetActive(false);
		}
	}
	
	public void UpdateMiniScaleHelp(float percentage)
	{		
		// Inverts the value for the fill, so 0.25 gives a fill of 0.75.
		percentage = -percentage + 1;
		if(miniScaleProgress != null)
		miniScaleProgress.fillAmount = percentage;
	}
		
	public void ToggleCameraButton(bool isEnabled)
	{
		cameraButton.SetActive(isEnabled);		
		if(isEnabled && focusObj != null)
		{
			focusObj.transform.Find("FindMarkerText").GetComponent<UILabel>().text = ViewController.Instance.createMarkerText;
		}		
		// Resets any frame-quality tint on every call, including when the button is hidden.
		cameraButtonSprite.color = Color.white;
	}
	
	public void SetFrameQuality(ImageTargetBuilder.FrameQuality newQuality)
	{		
		// 100/255 is about 0.39. LOW tints the sprite toward red (1, 0.39, 0.39), MEDIUM toward
		// yellow and HIGH toward green. Values not listed leave the colour unchanged.
		float colorIntensity = 100;
		switch(newQuality)
		{
		case ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE:
			cameraButtonSprite.color = Color.white;
			break;
		case ImageTargetBuilder.FrameQuality.FRAME_QUALITY_LOW:
			cameraButtonSprite.color = new Color(1, colorIntensity / 255,colorIntensity / 255);
			break;
		case ImageTargetBuilder.FrameQuality.FRAME_QUALITY_MEDIUM:
			cameraButtonSprite.color = new Color(1,1,colorIntensity / 255);
			break;
		case ImageTargetBuilder.FrameQuality.FRAME_QUALITY_HIGH:
			cameraButtonSprite.color = new Color(colorIntensity / 255,1,colorIntensity / 255);		
			break;
		}
	}
	
	public void ToggleTrialIDPopup(bool isEnabled)
	{
		trialIDPopup.SetActive(isEnabled);
		
		// Opening clears the error and the keyboard text, and resets trialCanceled so the loop in
		// UpdateTrialPopupText runs. It is started by name so that closing can stop it with
		// StopCoroutine.
		if(isEnabled)
		{
			trialErrorLabel.text = string.Empty;
			
			if(!TouchScreenKeyboard.visible)
			ViewController.Instance.ActivateAction(SDGUIAction.ToggleKeyboard);
			
			if(ViewController.Instance.keyboard != null)
			ViewController.Instance.keyboard.text = string.Empty;
			AssetController.Instance.trialCanceled = false;
			
			StartCoroutine("UpdateTrialPopupText");
		}else{
			if(TouchScreenKeyboard.visible)
			ViewController.Instance.ActivateAction(SDGUIAction.ToggleKeyboard);
			
			StopCoroutine("UpdateTrialPopupText");
		}
	}
	
	/// <summary>
	/// Each frame, label n shows typed character n, else character n of previousID, else "_". For
	/// example, with previousID "AB12" and no text typed, the labels show A B 1 2. Typing "X"
	/// clears previousID first, so they then show X _ _ _.
	/// </summary>
	IEnumerator UpdateTrialPopupText()
	{
		yield return new WaitForEndOfFrame();
		while(!AssetController.Instance.trialCanceled)
		{
			if(ViewController.Instance.keyboard != null)
			{
				keyboardText = ViewController.Instance.keyboard.text;
				
				if(keyboardText.Length > 0)
				{
					previousID = string.Empty;
				trialLabel1.text = ViewController.Instance.keyboard.text[0].ToString();
				
				}else if(previousID.Length > 0){
					
				trialLabel1.text = previousID[0].ToString();
				}else{
					trialLabel1.text = "_";
				}
				
				if(keyboardText.Length > 1)
				{
				trialLabel2.text = ViewController.Instance.keyboard.text[1].ToString();
				}else if(previousID.Length > 1){
					trialLabel2.text = previousID[1].ToString();
				}else{
					trialLabel2.text = "_";
				}
				
				if(keyboardText.Length > 2)
				{
				trialLabel3.text = ViewController.Instance.keyboard.text[2].ToString();
				}else if(previousID.Length > 2){
					trialLabel3.text = previousID[2].ToString();
				}else{
					trialLabel3.text = "_";
				}
				
				if(keyboardText.Length > 3)
				{
				trialLabel4.text = ViewController.Instance.keyboard.text[3].ToString();
				}else if(previousID.Length > 3){
					trialLabel4.text = previousID[3].ToString();
				}else{
					trialLabel4.text = "_";
				}
				// Text longer than four characters is cut back to four in the keyboard itself.
				if(keyboardText.Length > 4)
				{
					ViewController.Instance.keyboard.text = keyboardText.Substring(0,4);
				}
			}else{
				Debug.Log("Keyboard is null");
			}
			
			yield return new WaitForEndOfFrame();
		}
	}
	public void CheckForTrialID(string ID = "")
	{
		// With no argument, the ID is built from the four labels, so it can contain "_"
		// placeholders.
		if(ID == string.Empty)
			ID = trialLabel1.text + trialLabel2.text + trialLabel3.text + trialLabel4.text;
			
		previousID = ID;
		AssetController.Instance.SetTrialID(ID);
		ToggleTrialIDPopup(true);
		// Set after ToggleTrialIDPopup, which clears the error text, so this message stays
		// visible.
		trialErrorLabel.text = "Invalid ID!";
	}
	
	public void ToggleScanline(bool isEnabled)
	{
		isEnabled = false;
		if(scanline == null)
		{			
			scanline = this.transform.Find("AR/ScanlinePanel/Scanline").gameObject;
			
		}
		if(scanline != null) 
		{			
			scanline.SetActive(isEnabled);
			StartCoroutine("AnimateScanline");
			if(isEnabled == false || scanlineAnimating)
			scanlineAnimating = false;
		}
	}
	
	/// <summary>
	/// Starts at y=450 and moves down at 100 units per second, wrapping back to 450 below -450, so
	/// one pass takes 9 s. The loop only ends once scanline is destroyed.
	/// </summary>
	IEnumerator AnimateScanline()
	{		
		scanlineAnimating = true;
		scanline.transform.localPosition = new Vector3(0,450,0);
		float scanlineSpeed = 100;
		while((scanline != null))
		{
			yield return null;
			scanline.transform.localPosition = scanline.transform.localPosition - new Vector3(0,Time.deltaTime * scanlineSpeed,0);
			if(scanline.transform.localPosition.y < -450)
				scanline.transform.localPosition = new Vector3(0,450,0);			
		}	
		scanlineAnimating = false;
	}
	
	// Sets whether product arrows should be shown or not
	public void ToggleProductArrows(bool isEnabled)
	{
		if(productArrows == null)
		{
			productArrows = this.transform.FindChild("AR/ProductArrows").gameObject;
		}
		
		if(productArrows != null) 
		{
			// Enabling is refused when there is no current track target or when the app disables
			// product arrows; disabling is always applied.
			if(isEnabled && AppController.Instance.CurrentTrackTarget == null)
			{
				return;
			}
			if(isEnabled && !AppController.Instance.UseProductArrows)
			{
				return;
			}
			productArrows.SetActive(isEnabled);
		}
	}

	
	public void ToggleInfo(bool isEnabled)
	{
		infoBG.SetActive(isEnabled);
	}
	
	
	public void ToggleFocus(bool isEnabled)
	{		
		if(focusObj == null)
		focusObj = this.transform.FindChild("AR/Focus").gameObject;
		
		if(focusObj != null)
		{
			// While a track target exists, requests to show the focus frame are ignored.
			if(isEnabled && AppController.Instance.CurrentTrackTarget != null)
			return;
			
			ToggleScanline(isEnabled);
			
			focusObj.SetActive(isEnabled);
			
			if(isEnabled)
			{
				if(ViewController.Instance.UseDynamicMarker && !AppController.Instance.scanMode)
				{
					ToggleCameraButton(isEnabled);
				}
				// The create-marker prompt is used only with dynamic markers outside scan mode,
				// which is the same condition that shows the camera button above; otherwise the
				// find-marker prompt is shown.
				string text = (!AppController.Instance.scanMode && ViewController.Instance.UseDynamicMarker) ? ViewController.Instance.createMarkerText : ViewController.Instance.findMarkerText;
				focusObj.transform.Find("FindMarkerText").GetComponent<UILabel>().text = text;
			}else{
				ToggleCameraButton(isEnabled);
			}
		}
	}
	
	public void SetARLoaderVisibility(bool showLoader, int stage = 0)
	{		
		if(Application.loadedLevelName != AppController.Instance.ARSceneName)
		return;
		
		loaderVisible = showLoader;
		
		if(showLoader)
		{	
			// Progress resets only on a stage change, so showing the same stage again keeps its
			// progress.
			if(loadingStage != stage)
			{					
				currentDownloadProgress = 0;
			}
			
			loadingStage = stage;
		}
		
		if(!showLoader && horizontalFillObj != null)
		{
			// Emptying the bar on hide makes the next show ease up from zero.
			horizontalFillObj.GetComponent<UISprite>().fillAmount = 0;
		}
		
		productLoader.SetActive(showLoader);
		
		// A random tip is picked only when there is more than one tip; otherwise the tips
		// container is hidden. Random.Range's integer maximum is exclusive, so the index stays in
		// range.
		if(ViewController.Instance.tips.Count > 1)
		{
			tipsText.text = ViewController.Instance.tips[Random.Range(0,ViewController.Instance.tips.Count)];
		}else if(transform.Find("AR/Loading/Tips") != null)
		{
			transform.Find("AR/Loading/Tips").gameObject.SetActive(false);
		}
	}
	
	void Update()
	{
		if(horizontalFillObj != null && loaderVisible)
		{
			UpdateHorizontalFill();
		}
	}
	
	void UpdateHorizontalFill()
	{
		float fillAmount = 0;
		float startFill = horizontalFillObj.GetComponent<UISprite>().fillAmount;
		
		// The stage bands are 0 to 0.3, 0.3 to 0.7, 0.7 to 0.95, and 1 for stage 3; any other
		// stage targets 0. For example, stage 1 with progress 0.5 targets 0.5.
		if(loadingStage == 0)
		{
			fillAmount = (0.3f) * currentDownloadProgress;			
		}else if(loadingStage == 1)
		{
			fillAmount = 0.3f + (0.4f) * currentDownloadProgress;
		}else if(loadingStage == 2)
		{
			fillAmount = 0.7f + (0.25f) * currentDownloadProgress;
		}else if(loadingStage == 3){
			fillAmount = 1;
		}
		
		// Lerping by deltaTime closes only that fraction of the gap per frame. From 0.3 toward 0.5
		// at a deltaTime of 0.016, the bar moves about 0.0032 in one frame.
		horizontalFillObj.GetComponent<UISprite>().fillAmount = Mathf.Lerp(startFill,fillAmount,Time.deltaTime);
	}
	
	public void ShowScreenshot()
	{
		if(screenshot != null)
		{
			StartCoroutine(ShowScreenshotRoutine());
		}
	}  
	
	IEnumerator ShowScreenshotRoutine()
	{
		// Polls each frame until ScreenshotHandle reports the image saved, then hides the focus
		// frame and shows the texture at full screen size with depth -2.
		while(!ScreenshotHandle.Instance.ScreenshotSaved)
		{
			yield return null;
		}
		
		ViewController.Instance.ToggleFocus(false);
		
		screenshot.SetActive(true);
		screenshot.transform.localScale = Vector3.one;
		UITexture screenshotTex = screenshot.GetComponent<UITexture>();
		screenshotTex.mainTexture = (Texture)ScreenshotHandle.Instance.ScreenshotTexture;
		screenshotTex.depth = -2;
		screenshotTex.width = Screen.width;
		screenshotTex.height = Screen.height;
	}  
	
	public void HideScreenShot()
	{
		if(screenshot != null)
		{
			screenshot.SetActive(false);
			// Restores the focus frame that ShowScreenshotRoutine hid.
			ViewController.Instance.ToggleFocus(true);
		}
	}
}
