/*
 * Manages an AR panel of action buttons and of per-mesh rows of color swatches. Init collects the
 * buttons from the ActionButtons groups, hides them all, and stacks the visible ones through
 * RefreshButtonGroups. SetButtonVisibility reruns that stacking after each change.
 * CreateColorSwatch adds swatches one at a time and builds a labeled row for a mesh index on first
 * use; rows are kept in objectSwatchLists and swatch objects in colorSwatches, both keyed by mesh
 * index. RefreshSwatchPositions lays these out only while swatches are visible,
 * SetColorSwatchVisibility waits for any running slide-up before switching, and DestroySwatches
 * tears everything down.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SDGUIActionsPanelController : SDGUIPanelController
{
	/// <summary>
	/// Drag panel that holds the per-mesh rows; it is set only when AR/ColorSwatchList exists.
	/// </summary>
	private GameObject colorSwatchList;
	private GameObject colorSwatchInfo;
	private GameObject goToHelpButton;

	public GameObject objectSwatchListPrefab;
	public GameObject colorSwatchPrefab;

	/// <summary>
	/// Sprite height of the first button created, used as the vertical step between stacked
	/// buttons; 0 means not yet set.
	/// </summary>
	private int oneButtonHeight;
	public AnimationCurve swatchAnimCurve;

	private Vector3 buttonGroupOriginalPos;
	
	/// <summary>
	/// One entry per button child found at Init, in hierarchy order; isVisible follows the active
	/// state this class gives each button.
	/// </summary>
	private List<ActionButton> actionButtons = new List<ActionButton>();
	private List<GameObject> buttonGroups = new List<GameObject>();
	
	/// <summary>
	/// One row object per mesh index, created with the first swatch for that index.
	/// </summary>
	private Dictionary<int, GameObject> objectSwatchLists = new Dictionary<int, GameObject>();
	/// <summary>
	/// Same keys as objectSwatchLists; holds each row's swatch objects in creation order.
	/// </summary>
	private Dictionary<int, List<GameObject>> colorSwatches = new Dictionary<int, List<GameObject>>();

	public bool colorSwatchesVisible = false;
	/// <summary>
	/// True while AnimateSwatchesUp runs; SetColorSwatchVisibility polls it before changing
	/// visibility.
	/// </summary>
	private bool animating = false;
	private bool destroying = false;

	public override void Init ()
	{
		base.Init();

		if (transform.Find("AR/ColorSwatchList") != null)//in browse mode there is no swatchlist
		{
			colorSwatchList = transform.Find("AR/ColorSwatchList/SwatchDragPanel").gameObject;
			// NGUI clip range is center x, center y, width, height, so this clips to a
			// screen-sized area centered on the panel.
			colorSwatchList.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, Screen.width, Screen.height);
			
			colorSwatchInfo = transform.Find("AR/ColorSwatchList/Info").gameObject;
			colorSwatchInfo.SetActive(false);
		}
		else
		{
			Debug.LogWarning("Could not find the colorswatchlist!");
		}

		//setup the gotohelp button only for the main app
		if (transform.Find("AR/GoToHelp") != null) {
			// The help button is kept only for one application name, hidden until ToggleInfo shows
			// it; for any other name it is destroyed.
			if(Singleton<AppController>.Instance.ApplicationName == "Jalrovex"){
				goToHelpButton = transform.Find("AR/GoToHelp").gameObject;
				goToHelpButton.SetActive(false);
			}else{
				Destroy(transform.Find("AR/GoToHelp").gameObject);
			}
		}
		
		// Buttons must exist first, because RefreshButtonGroups positions only entries already in
		// actionButtons.
		CreateActionButtons();
		RefreshButtonGroups();
	}
	
	private void CreateActionButtons()
	{
		Transform actionButtonGroup = transform.Find("AR/ActionButtons");
		
		// Each direct child of ActionButtons is a group and each of its children a button; this
		// order decides which group is index 1 in RefreshButtonGroups.
		foreach (Transform group in actionButtonGroup) {
			
			buttonGroups.Add(group.gameObject);

			foreach (Transform child in group)
			{
				CreateActionButton(child.gameObject, group.name);
			}
		}
	}
	
	private void CreateActionButton(GameObject button, string buttonGroup)
	{
		ActionButton actionButton = new ActionButton();
		// Every button child needs an SDGUIButton component; its selectedAction is how the button
		// is found later.
		actionButton.action = button.GetComponent<SDGUIButton>().selectedAction;
		actionButton.gameObjectInstance = button;
		
		if (button.transform.Find("Info") != null)
		{
			actionButton.infoInstance = button.transform.Find("Info").gameObject;
			actionButton.infoInstance.SetActive(false);
		}
	
		//set the correct icon for the add to cart button
		if( actionButton.action == SDGUIAction.AddToCart){
			if(Singleton<ViewController>.Instance.buyNowIsProductURL){
				button.GetComponent<UISprite>().spriteName = "open_website";
			}
		}

		actionButton.isVisible = false;
		actionButton.gameObjectInstance.SetActive(false);
		actionButton.buttonGroup = buttonGroup;
		
		actionButtons.Add(actionButton);
		
		// Only the first button's sprite height is read, and all buttons are then stacked by it.
		if (oneButtonHeight == 0)
		{
			oneButtonHeight = button.GetComponent<UISprite>().height;
		}
	}
	
	public IEnumerator SetColorSwatchVisibility(bool isVisible)
	{
		// Waits out a running slide-up so this call does not write visibility in the middle of its
		// position updates.
		while (animating)
		{
			yield return new WaitForEndOfFrame();
		}

		if (isVisible)
		{
			// The coroutine runs up to its first yield right away and sets animating, so a later
			// call waits in the loop above.
			StartCoroutine(AnimateSwatchesUp());
		}

		Debug.Log("Color swatches visible: " + isVisible);
		
		colorSwatchesVisible = isVisible;
		colorSwatchList.SetActive(isVisible);
		
		//always enable all swatch
		foreach (KeyValuePair<int, GameObject> swatchList in objectSwatchLists)
		{
			// Rows hidden by CreateColorSwatch while swatches were invisible are switched back on
			// here.
			swatchList.Value.SetActive(true);
		}
		
		// This comes after colorSwatchesVisible is set, because RefreshSwatchPositions returns
		// early while it is false.
		RefreshSwatchPositions();
	}
	
	public void ToggleInfo(bool isEnabled)
	{
		foreach (ActionButton button in actionButtons)
		{
			// Info bubbles are shown only for visible buttons that have an Info child.
			if (button.isVisible && button.infoInstance != null)
			{
				button.infoInstance.SetActive(isEnabled);
			}
			
			// The label text is set even for a hidden add-to-cart button; a missing Info or Label
			// makes the lookup throw NullReferenceException, which is caught and logged.
			if (button.action == SDGUIAction.AddToCart)
			{
				if(Singleton<ViewController>.Instance.buyNowIsProductURL){
					try{
						button.infoInstance.transform.Find("Label").GetComponent<UILabel>().text = "Go to the product website";
					}catch (System.NullReferenceException e){
						Debug.Log ("Could not find the ui label: " + e.Message);
					}
				}else{
					try{
						button.infoInstance.transform.Find("Label").GetComponent<UILabel>().text = "Buy the product";
					}catch (System.NullReferenceException e){
						Debug.Log ("Could not find the ui label: " + e.Message);
					}
				}
			}
		}
		
		//special help button
		if (goToHelpButton != null) {
			goToHelpButton.SetActive (isEnabled);
		}

		if (colorSwatchesVisible) {
			colorSwatchInfo.SetActive(isEnabled);
		}
	}
	
	IEnumerator AnimateSwatchesUp()
	{
		animating = true;
		
		// Rows slide from y = -100 to y = 100. A curve value v maps to y = 200v - 100, capped at
		// 100, so the loop ends once the curve reaches 1; for example, v = 0.5 puts rows at y = 0.
		float targetHeight = 100.0f;
		float currentY = -targetHeight;
		float animTime = 0.0f;
		
		while (currentY < targetHeight)
		{
			foreach (KeyValuePair<int, GameObject> swatchList in objectSwatchLists)
			{
				// Position is written before the next y is computed, so the first frame shows rows
				// at -100.
				swatchList.Value.transform.localPosition = new Vector3(swatchList.Value.transform.localPosition.x, currentY, swatchList.Value.transform.localPosition.z);
			}
			
			animTime += Time.deltaTime;
			currentY = Mathf.Min((swatchAnimCurve.Evaluate(animTime) * targetHeight * 2.0f) - targetHeight, targetHeight);
			yield return new WaitForEndOfFrame();
		}
		
		// The loop exits before writing its final y, so this pass places every row exactly at the
		// target.
		currentY = targetHeight;
		
		foreach (KeyValuePair<int, GameObject> swatchList in objectSwatchLists)
		{
			swatchList.Value.transform.localPosition = new Vector3(swatchList.Value.transform.localPosition.x, currentY, swatchList.Value.transform.localPosition.z);
		}
		
		animating = false;
	}
	
	public void DestroySwatches()
	{
		foreach (KeyValuePair<int, GameObject> swatchList in objectSwatchLists)
		{
			if (colorSwatches.ContainsKey(swatchList.Key))
			{
				// Each swatch's own material copy goes with it.
				foreach (GameObject swatch in colorSwatches[swatchList.Key])
				{
					Destroy(swatch.transform.Find("Button").GetComponent<UITexture>().material);
				}
				colorSwatches[swatchList.Key].Clear();
				colorSwatches[swatchList.Key].TrimExcess();
			}

			// Destroying the row also removes the swatches parented under it.
			Destroy(swatchList.Value);
		}
		
		colorSwatches.Clear();
		objectSwatchLists.Clear();
		Debug.Log("Swatches destroyed.");
		
		// Returns the drag panel to x = 0 and recenters its clip range at x = 0, putting the list
		// back at its start position.
		colorSwatchList.transform.localPosition = new Vector3(0, colorSwatchList.transform.localPosition.y, colorSwatchList.transform.localPosition.z);
		
		if (colorSwatchList.GetComponent<UIPanel>() != null)
		{
			Vector4 newClipRange = colorSwatchList.GetComponent<UIPanel>().clipRange;
			newClipRange.x = 0;
			colorSwatchList.GetComponent<UIPanel>().clipRange = newClipRange;
		}
	}

	private void CreateNewObjectSwatchList(string label, int meshIndex)
	{
		GameObject swatchList = Instantiate(objectSwatchListPrefab) as GameObject;
		swatchList.name = "SwatchList_" + meshIndex;
	
		if (!objectSwatchLists.ContainsKey(meshIndex))
		{
			objectSwatchLists.Add(meshIndex, swatchList);
		}
		// The row title is the category name in upper case.
		swatchList.transform.Find("ObjectSwatchLabel").GetComponent<UILabel>().text = label.ToUpper();
		
		// Parented under the drag panel, then scale is reset to one after the reparenting.
		swatchList.transform.parent = colorSwatchList.transform;
		swatchList.transform.localScale = Vector3.one;
		
		colorSwatches.Add(meshIndex, new List<GameObject>());
	}
	
	public void CreateColorSwatch(ColorSwatch newSwatch)
	{
		Debug.Log("Creating color swatch: " + newSwatch.meshIndex + " _ " + newSwatch.textureIndex);
		GameObject swatch = Instantiate(colorSwatchPrefab) as GameObject;
		// The name holds mesh and texture index; HideColorSwatchLoader, SetColorSwatchLoadProgress
		// and SetColorSwatchSelected find swatches by rebuilding it, for example mesh 2 and
		// texture 5 give 2_5Swatch.
		swatch.name = newSwatch.meshIndex + "_" + newSwatch.textureIndex + "Swatch";
		
		// The row for a mesh index is created with its first swatch, checked by its key in
		// colorSwatches.
		if (!colorSwatches.ContainsKey(newSwatch.meshIndex))
		{
			CreateNewObjectSwatchList(newSwatch.categoryName, newSwatch.meshIndex);
		}
		
		swatch.transform.parent = objectSwatchLists[newSwatch.meshIndex].transform.Find("Swatches");
		swatch.transform.localScale = Vector3.one;
		
		swatch.transform.localPosition = Vector3.zero;
		
		swatch.transform.Find("Selected/Label").GetComponent<UILabel>().text = newSwatch.textureName;
		SDGUIButton SDGUIButton = swatch.transform.Find("Button").GetComponent<SDGUIButton>();
		// Parameter format is meshIndex#textureIndex, for example 2#5, carried with the
		// ChangeMaterial action.
		SDGUIButton.actionParameter = newSwatch.meshIndex + "#" + newSwatch.textureIndex;
		SDGUIButton.selectedAction = SDGUIAction.ChangeMaterial;
		
		UITexture swatchTexture = swatch.transform.Find("Button").GetComponent<UITexture>();
		
		// Each swatch gets its own material instance, so setting its texture leaves the prefab's
		// material and other swatches unchanged.
		swatchTexture.material = Instantiate(swatchTexture.material) as Material;
		swatchTexture.material.SetTexture("_MainTex", newSwatch.swatchTexture);
		
		// Swatches start unselected; SetColorSwatchSelected marks one per mesh index.
		swatch.transform.Find("Selected").gameObject.SetActive(false);
		
		//only enable swatchlist && swatch if colorswatch is visible!
		if (!colorSwatchesVisible) {	
			// Rows hidden here are switched back on by SetColorSwatchVisibility.
			objectSwatchLists[newSwatch.meshIndex].SetActive(false);
		}
		
		colorSwatches[newSwatch.meshIndex].Add(swatch);
		
		// Does nothing while swatches are hidden; layout then happens when
		// SetColorSwatchVisibility shows them.
		RefreshSwatchPositions();
	}
	
	public void RefreshSwatchListPositions(float swatchWidth)
	{
		// Key of the anchor row, the latest row found with no swatches before it; -1 means none
		// yet.
		int lastEnabledSwatchesCount = -1;

		// Only mesh indexes 0 to 9 are placed; rows with other keys keep their position.
		for (int i = 0; i < 10; ++i)
		{
			if (objectSwatchLists.ContainsKey(i))
			{
				//calculates the swatch width inside the parent list
				float swatchListCenter = 0;
				float preceedingObjectSwatchCount = 0;
				float currentObjectSwatchCount = 0;

				float firstObjectSwatchCount = 0;

				if(colorSwatches.ContainsKey(i))
				{
					currentObjectSwatchCount = colorSwatches[i].Count;

					Debug.Log("Swatch list" + i + " has " + currentObjectSwatchCount + " own swatches.");
				}
				// Sums swatch counts of the rows strictly between the anchor and this row; the
				// anchor's own count is read separately below.
				for (int j = lastEnabledSwatchesCount; j < i; ++j)
				{
					if (colorSwatches.ContainsKey(j) && j != lastEnabledSwatchesCount) {
						preceedingObjectSwatchCount += colorSwatches [j].Count; 
					}
				}
				Debug.Log("Swatch list" + i + " has " + preceedingObjectSwatchCount + " mid swatches.");

				if(colorSwatches.ContainsKey(lastEnabledSwatchesCount)){
					firstObjectSwatchCount = colorSwatches[lastEnabledSwatchesCount].Count;

				}
				Debug.Log("Swatch list" + i + " has " + firstObjectSwatchCount + " first swatches.");

				//if no preceeding swatches exist, set the alignemnt to middle
				//this if case ensures the following swatches are centered, not the first one.
				if( (preceedingObjectSwatchCount == 0) && (firstObjectSwatchCount == 0) ){
					swatchListCenter = 0;
					lastEnabledSwatchesCount = i;
				}else{
					// Places this row's center after the anchor's right half and all rows between.
					// With width 150 and rows 0, 1 and 2 holding 3, 2 and 4 swatches, centers are
					// 0, 150*(1.5+0+1) = 375 and 150*(1.5+2+2) = 825, so the rows sit edge to
					// edge.
					swatchListCenter = swatchWidth * ( (firstObjectSwatchCount)/2 + (preceedingObjectSwatchCount) + (currentObjectSwatchCount / 2));
				}


				objectSwatchLists[i].transform.localPosition = new Vector3(swatchListCenter, objectSwatchLists[i].transform.localPosition.y, objectSwatchLists[i].transform.localPosition.z);
			}
		}
	}
	
	public void RefreshSwatchPositions()
	{
		if (!colorSwatchesVisible)
		{
			return;
		}
		
		// Width of one swatch in local units; row spacing and swatch spacing both use it.
		float swatchWidth = 150.0f;
		
		//positions inside the colorswatchlist
		RefreshSwatchListPositions(swatchWidth);
		
		//position inside a colorswatchlist
		foreach (KeyValuePair<int, GameObject> swatchList in objectSwatchLists)
		{
			if (colorSwatches.ContainsKey(swatchList.Key))
			{
				int meshIndex = swatchList.Key;

				for (int i = 0; i < colorSwatches[meshIndex].Count; ++i)
				{
					// Centers a row's swatches on the row origin; for example, 3 swatches at width
					// 150 sit at x = -150, 0 and 150.
					float xPos = i * swatchWidth - (float)((colorSwatches[meshIndex].Count - 1) * swatchWidth) / 2.0f;	
					
					if (colorSwatches.ContainsKey(meshIndex))
					{
						colorSwatches[meshIndex][i].transform.localPosition = new Vector3(xPos, 0, 0);
					}

					//swatch name separator
					if (i == colorSwatches[meshIndex].Count - 1)
					{
						// The list with the highest key is laid out last; its separator is hidden.
						if (meshIndex == objectSwatchLists.Keys.Max())
						{
							swatchList.Value.transform.Find("Separator").GetComponent<UITexture>().alpha = 0.0f;
						}
						else
						{
							swatchList.Value.transform.Find("Separator").GetComponent<UITexture>().alpha = 1.0f;
							// The separator sits half a swatch right of the last swatch, at the
							// row's right edge, and 10 units up; with 3 swatches that is x = 225.
							swatchList.Value.transform.Find("Separator").transform.localPosition = new Vector3(xPos + swatchWidth / 2.0f, 10, 0);
						}
					}
				}
			}
		}
	}
	
	public void HideColorSwatchLoader(ColorSwatch targetSwatch)
	{
		// Nothing happens if the mesh index has no row or no swatch has the matching name.
		if (colorSwatches.ContainsKey(targetSwatch.meshIndex))
		{
			foreach (GameObject colorSwatch in colorSwatches[targetSwatch.meshIndex])
			{
				if (colorSwatch.name == targetSwatch.meshIndex + "_" + targetSwatch.textureIndex + "Swatch")
				{
					if (colorSwatch.transform.Find("Loader") != null)
					{
						Destroy(colorSwatch.transform.Find("Loader").gameObject);
					}
				}
			}
		}
	}
	
	public void SetColorSwatchLoadProgress(ColorSwatch targetSwatch, float progress)
	{
		if (colorSwatches.ContainsKey(targetSwatch.meshIndex))
		{
			foreach (GameObject colorSwatch in colorSwatches[targetSwatch.meshIndex])
			{
				if (colorSwatch.name == targetSwatch.meshIndex + "_" + targetSwatch.textureIndex + "Swatch")
				{
					// Find returns null once HideColorSwatchLoader has destroyed "Loader"; the update
					// is then skipped.
					if (colorSwatch.transform.Find("Loader/Loader") != null && colorSwatch.transform.Find("Loader/Loader").GetComponent<SwatchLoader>() != null)
					{
						colorSwatch.transform.Find("Loader/Loader").GetComponent<SwatchLoader>().SetProgress(progress);
					}
				}
			}
		}
	}
	
	public void SetColorSwatchSelected(int meshIndex, int textureIndex)
	{
		Debug.Log("SetColorSwatchSelected: " + meshIndex);
		
		if (colorSwatches.ContainsKey(meshIndex))
		{
			// The swatch named for the texture index is marked and all others of that mesh are
			// cleared, so at most one per mesh shows Selected.
			foreach (GameObject colorSwatch in colorSwatches[meshIndex])
			{
				if (colorSwatch.name == meshIndex + "_" + textureIndex + "Swatch")
				{
					colorSwatch.transform.Find("Selected").gameObject.SetActive(true);
				}
				else
				{
					colorSwatch.transform.Find("Selected").gameObject.SetActive(false);
				}
			}
		}
	}
	
	public void ToggleLights()
	{
		// Flips the global light state, then gives every ToggleLights button the matching sprite.
		Singleton<AssetController>.Instance.LightsOn = !Singleton<AssetController>.Instance.LightsOn;
		
		string newSpriteName;
		if (Singleton<AssetController>.Instance.LightsOn)
		{
			newSpriteName = "lightsOn";
		}
		else
		{
			newSpriteName = "lightsOff";
		}
		
		foreach(ActionButton button in actionButtons)
		{
			if (button.action == SDGUIAction.ToggleLights)
			{
				button.gameObjectInstance.GetComponent<UISprite>().spriteName = newSpriteName;
			}
		}
	}
	
	public void SetButtonVisibility(SDGUIAction action, bool isVisible)
	{
		foreach (ActionButton button in actionButtons)
		{
			// Only the first button with this action is changed, because of the break below.
			if (button.action == action && button.gameObjectInstance != null)
			{
				if (action == SDGUIAction.ToggleLights)
				{
					if (Singleton<AssetController>.Instance.LightsOn) 
					{
						button.gameObjectInstance.GetComponent<UISprite>().spriteName = "lightsOn";
					}
					else
					{
						button.gameObjectInstance.GetComponent<UISprite>().spriteName = "lightsOff";
					}
				}
				
				if( action == SDGUIAction.AddToCart){
					if(Singleton<ViewController>.Instance.buyNowIsProductURL){
						button.gameObjectInstance.GetComponent<UISprite>().spriteName = "open_website";
					}else{
						button.gameObjectInstance.GetComponent<UISprite>().spriteName = "add_to_cart";
					}
				}
				
				//never show the browse button when it is configured as hidden
				if (action == SDGUIAction.ToggleBrowse && isVisible && Singleton<AppController>.Instance.HideBrowseButton) {
					// Returning here also skips RefreshButtonGroups, so the layout stays as it
					// was.
					return;
				}
				
				button.isVisible = isVisible;
				button.gameObjectInstance.SetActive(isVisible);
				
				break;
			}
		}
		
		// Restacks after every call, also when no button matched.
		RefreshButtonGroups();
	}
	
	private void RefreshButtonGroups()
	{
		// Stacks visible buttons downward inside each group by oneButtonHeight, hides a group with
		// none, and sizes each group's background sprite to its stack height.
		int yPos = 0;
		int totalYPos = 0;
		
		int visibleButtonsCount = 0;

		for (int i = 0; i < buttonGroups.Count; ++i)
		{
			yPos = 0;
			
			// The second group is moved below the first using the visible count of group 0, with
			// fixed tablet and phone offsets; on a tablet with 3 visible buttons, y = -105 - 204 -
			// 25 = -334.
			if (i == 1)
			{
				if (isTablet)
				{
					buttonGroups[i].transform.localPosition = new Vector3(-77, -105 - visibleButtonsCount*68 - 25, 0);
				}
				else
				{
					buttonGroups[i].transform.localPosition = new Vector3(-77, -115 - visibleButtonsCount*106 - 30, 0);
				}

			}
			
			foreach (ActionButton button in actionButtons)
			{
				if (button.buttonGroup ==  buttonGroups[i].name && button.isVisible == true)
				{
					// Buttons stack in actionButtons order, which is the hierarchy order read in
					// CreateActionButtons.
					button.gameObjectInstance.transform.localPosition = new Vector3(0, -yPos, 0);
					
					yPos += oneButtonHeight;
					
					visibleButtonsCount++;

				}
			}
			
			// yPos is 0 here only when the group has no visible button, so such a group is hidden.
			if (yPos == 0)
			{
				buttonGroups[i].SetActive(false);
			}
			else if (buttonGroups[i].activeSelf == false)
			{
				buttonGroups[i].SetActive(true);
			}
			
			
			buttonGroups[i].GetComponent<UISprite>().height = yPos;
			totalYPos += yPos;

		}
	}
}
