/*
 * Runs the status bar panel. In the AR scene, Init sets up the single navigation button either as
 * a back arrow to the discover or start scene, or as an "X" that triggers a scan, depending on
 * what the asset controller offers, and then hides the button, scale text, brand logo and info
 * button. isCloseButton decides which of the Close and Back show/hide pairs acts on that button.
 * ToggleInfo hides the header elements while info is showing and restores them afterward. The
 * brand logo appears once the asset controller provides it, via a polling coroutine if it is not
 * yet loaded, and is fitted into a 300x100 box.
 */
using UnityEngine;
using System.Collections;

public class SDGUIStatusPanelController : SDGUIPanelController
{
	UITexture brandTexture;
	GameObject closeButton;
	bool waitingForLogo;
	GameObject infoButton;
	
	bool isCloseButton; // Lets us check whether the back button should be visible.
	
	public override void Init () {
		
		base.Init();
		if(Application.loadedLevelName == AppController.Instance.ARSceneName)
		{
			closeButton = this.transform.Find("SharedContent/OpenNaviButton/Button").gameObject;
			
			if(closeButton != null)
			{
				// Priority: a product menu wins over a start screen; with neither, the button
				// becomes a scan "X".
				if(AssetController.Instance.HasProductMenu)
				{
					closeButton.GetComponent<SDGUIButton>().selectedAction = SDGUIAction.GoToDiscoverScene;
					closeButton.GetComponent<UISprite>().spriteName = "nav_arrow";
					isCloseButton = false;
				}else if(AssetController.Instance.HasStartScreen)
				{
					closeButton.GetComponent<SDGUIButton>().selectedAction = SDGUIAction.GoToStartScene;
					closeButton.GetComponent<UISprite>().spriteName = "nav_arrow";
					isCloseButton = false;
				}else{
					closeButton.GetComponent<SDGUIButton>().selectedAction = SDGUIAction.Scan;
					closeButton.GetComponent<UISprite>().spriteName = "X";
					isCloseButton = true;
				}
			}
			
			HideCloseButton();
			HideScale();
			
			if(!ViewController.Instance.UseBrandLogo)
			{				
				// Without a brand logo, the header text is re-anchored with a vertical relative
				// offset of -0.055.
				this.transform.Find("AR/HeaderText").GetComponent<UIAnchor>().relativeOffset = new Vector2(0,-0.055f);
			}

			brandTexture = this.transform.Find("AR/BrandLogo").GetComponent<UITexture>();
			HideBrandLogo();
			
			infoButton = this.transform.Find("AR/InfoButton").gameObject;
			infoButton.SetActive(false);
		}
		
		// Runs in every scene and clears both the header and the scale text.
		HideProductName();
	}
	
	public void ToggleInfoButton(bool isEnabled)
	{
		infoButton.SetActive(isEnabled);
	}
	
	public void ShowProductName()
	{
		GameObject productNameObj = this.transform.Find("AR/HeaderText").gameObject;
		if(productNameObj != null && productNameObj.GetComponent<UILabel>() != null)
		{							
			productNameObj.GetComponent<UILabel>().text = AssetController.Instance.GetCurrentProductName().ToUpper();	
		}
		ShowScale();
	}
	public void HideProductName()
	{
		GameObject productNameObj = this.transform.Find("AR/HeaderText").gameObject;
		if(productNameObj != null && productNameObj.GetComponent<UILabel>() != null)
		{		
			productNameObj.GetComponent<UILabel>().text = string.Empty;
		}
		HideScale();
	}
	
	void ShowScale()
	{		
		GameObject productScaleObj = this.transform.Find("AR/ScaleText").gameObject;
		if(productScaleObj != null && productScaleObj.GetComponent<UILabel>() != null)
		{
			// The scale is shown only when the base scale is below 1, the asset scale is exactly 1
			// and the product allows it. For example, a base scale of 0.02 gives round(1/0.02) =
			// 50, shown as "IN 1/50 SCALE".
			if(AssetController.Instance.CurrentBaseScale < 1 && AssetController.Instance.CurrentAssetScale == 1 && AppController.Instance.CurrentVisualProduct.showScale)
			{										
				productScaleObj.GetComponent<UILabel>().text = "IN 1/" + Mathf.RoundToInt(1f/AssetController.Instance.CurrentBaseScale) + " SCALE";		
			}else{
				productScaleObj.GetComponent<UILabel>().text = string.Empty;	
			}
		}		
		
	}
	void HideScale()
	{	
		GameObject productScaleObj = this.transform.Find("AR/ScaleText").gameObject;	
		if(productScaleObj != null && productScaleObj.GetComponent<UILabel>() != null)
		{
			productScaleObj.GetComponent<UILabel>().text = string.Empty;
		}
	}
	
	public void ShowCloseButton()
	{
		// The Close pair acts only in "X" mode and the Back pair only otherwise, so ToggleInfo
		// calling both affects the button exactly once.
		if(closeButton != null && isCloseButton)
		{
			closeButton.SetActive(true);
		}		
	}
	
	public void HideCloseButton()
	{
		if(closeButton != null && isCloseButton)
		{
			closeButton.SetActive(false);
		}		
	}
	
	public void ShowBackButton()
	{
		if(closeButton != null && !isCloseButton)
		{
			closeButton.SetActive(true);
		}		
	}
	
	public void HideBackButton()
	{
		if(closeButton != null && !isCloseButton)
		{
			closeButton.SetActive(false);
		}		
	}
	
	
	
	public void ToggleInfo(bool isShowing)
	{
		if(isShowing)
		{
			HideProductName();
			HideCloseButton();
			HideBackButton();
			HideBrandLogo();
		}else{
			ShowProductName();
			ShowCloseButton();	
			ShowBackButton();
			ShowBrandLogo();
		}
	}
	
	public void ShowBrandLogo()
	{
		if(brandTexture != null)
		{	
			if(AssetController.Instance.BrandLogo == null) 
			{
				// waitingForLogo ensures only one WaitForBrandLogo runs at a time.
				if(!waitingForLogo)
				{
					waitingForLogo = true;
					StartCoroutine("WaitForBrandLogo");
				}else{
					Debug.Log("Already waiting for brand logo, returning");
				}
				return;
			}
			
			brandTexture.mainTexture = AssetController.Instance.BrandLogo;			
			
			if(brandTexture.mainTexture != null)
			{
				Debug.Log("Brand logo set correctly!");
				brandTexture.mainTexture.wrapMode = TextureWrapMode.Clamp;
				brandTexture.gameObject.SetActive(true);
				int i_mr_width = 300;
				int i_mr_height = 100;
				
				// Scales by the smaller of the two ratios so the logo fits inside 300x100 and
				// keeps its aspect. For example, a 600x100 texture gives 300/600 = 0.5 < 100/100 =
				// 1, so it is shown at 300x50.
				if((float)i_mr_width / (float)brandTexture.mainTexture.width < (float)i_mr_height / (float)brandTexture.mainTexture.height)
				{
					float ratio = (float)i_mr_width / (float)brandTexture.mainTexture.width;
					brandTexture.width = i_mr_width;
					brandTexture.height = Mathf.RoundToInt(brandTexture.mainTexture.height * ratio);
				}else{
					float ratio = (float)i_mr_height / (float)brandTexture.mainTexture.height;
					brandTexture.height = i_mr_height;
					brandTexture.width = Mathf.RoundToInt(brandTexture.mainTexture.width * ratio);
				}
				
				brandTexture.transform.localScale = new Vector3(1,1,1);
				return;
			}else{
				Debug.Log("brandTexture.mainTexture == null, returning...");
			}
			
			brandTexture.gameObject.SetActive(false);
		}
	}
	
	public void HideBrandLogo()
	{
		if(brandTexture != null)
		{	
			// Clearing the flag ends any pending WaitForBrandLogo loop, so hiding before the logo
			// arrives cancels the later show.
			waitingForLogo = false;
			brandTexture.gameObject.SetActive(false);
		}
	}
		

	
	/// <summary>
	/// Checks at the end of each frame. When the logo arrives, it clears the flag, which also ends
	/// the loop, and calls ShowBrandLogo, which now finds the texture and sizes it.
	/// </summary>
	IEnumerator WaitForBrandLogo()
	{
		while(waitingForLogo)
		{
			yield return new WaitForEndOfFrame();
			
			if(AssetController.Instance.BrandLogo != null && waitingForLogo)
			{
				waitingForLogo = false;
				ShowBrandLogo();
			}
		}
	}
}
