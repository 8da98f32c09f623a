/*
 * Base for the GUI panels. Init picks a phone or tablet layout from the screen's physical
 * diagonal, keeps only the children for the current scene type plus the shared and loading
 * content, trims the object's name and caches its UIAnchor. SetLoaderRoutine fades the loading
 * child's sprites and labels in or out.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(UIAnchor))]
[RequireComponent(typeof(UIPanel))]
public class SDGUIPanelController : Singleton<SDGUIPanelController>
{
	
	protected bool moving;
	protected MovementInfo currentMovement = new MovementInfo();
	
	
	protected UIAnchor thisAnchor;
	protected float scaleRatio;
	
	protected Transform loader;	
	private bool loaderCallEnd;
	
	protected bool isTablet;
	
	public struct MovementInfo
	{
		public float units;
		public float moveSpeed;
		public bool smoothMovement;
		public bool instant;
		public float currentXOffset;
		public float targetXOffset;
	}
	
	/// <summary>
	/// Acts only when both Tablet and Phone exist. It destroys Tablet, moves each child of Phone up
	/// to this panel, and then destroys Phone. The loop always takes child 0, because each reparent
	/// shrinks childCount.
	/// </summary>
	private void ChoosePhoneUI()
	{
		isTablet = false;
		if(transform.Find("Tablet") != null && transform.Find("Phone") != null)
		{
			
			Destroy(transform.Find("Tablet").gameObject);
			while(transform.Find("Phone").childCount > 0)
			{
				transform.Find("Phone").GetChild(0).parent = this.transform;
			}
			Destroy(transform.Find("Phone").gameObject);
		}
	}
	
	public virtual void Init () {
			
		// A diagonal over 15 cm, or an unknown dpi (which returns 0), picks tablet. For example,
		// 1080x1920 at 400 dpi gives about 2203 px / 400 = 5.51 in, or about 14.0 cm, so the phone
		// layout is used.
		if(GetScreenPhysicalSizeCm() > 15 || GetScreenPhysicalSizeCm() == 0)
		ChooseTabletUI();
		else
		ChoosePhoneUI();
		
		RemoveOtherSceneChildren();
		
		// Strips the last seven characters of the name; a name shorter than seven characters makes
		// Remove throw.
		transform.name = transform.name.Remove(transform.name.Length - 7);	
		
		thisAnchor = GetComponent<UIAnchor>();
		
	}

	
	protected void RemoveOtherSceneChildren()
	{
		// Keeps children named after the scene type, "SharedContent" and "Loading"; the Loading
		// child is also cached in loader and hidden.
		SceneType st = AppController.Instance.CurrentSceneType;
		foreach(Transform child in transform)		
		{
			if(child.name != st.ToString() && child.name != "SharedContent" && child.name != "Loading")
			{
				Destroy(child.gameObject);
			}
			
			if(child.name == "Loading")
			{
				loader = child;
				loader.gameObject.SetActive(false);
			}
		}
		
	}

	/// <summary>
	/// Waits for loader, then steps alpha by deltaTime at the end of each frame on each direct
	/// child that has a UISprite or UILabel. Fading in goes from 0 to 0.75 in about 0.75 s; fading
	/// out goes from 0.75 to 0 and then deactivates the loader. If loaderCallEnd is set, the
	/// opposite fade follows.
	/// </summary>
	IEnumerator SetLoaderRoutine(bool isLoading)
	{

		while(loader == null)
		{
			yield return null;
		}
		
		float alphaValue;
		if(isLoading)
		{		
			alphaValue = 0;
			loader.gameObject.SetActive(true);

			while(alphaValue < 0.75f)
			{
				yield return new WaitForEndOfFrame();
				alphaValue += Time.deltaTime * 1;
				
				foreach(Transform child in loader.transform)
				{
					if(child.GetComponent<UISprite>() != null)
					{
						child.GetComponent<UISprite>().alpha = alphaValue;	
					}else if(child.GetComponent<UILabel>() != null)
					{
						child.GetComponent<UILabel>().alpha = alphaValue;
					}
				}
			}
		}else{
			alphaValue = 0.75f;
			while(alphaValue > 0f)
			{
				yield return new WaitForEndOfFrame();
				alphaValue -= Time.deltaTime * 1;
				
				foreach(Transform child in loader.transform)
				{
					if(child.GetComponent<UISprite>() != null)
					{
						child.GetComponent<UISprite>().alpha = alphaValue;	
					}else if(child.GetComponent<UILabel>() != null)
					{
						child.GetComponent<UILabel>().alpha = alphaValue;
					}
				}
			}
			loader.gameObject.SetActive(false);
		}
		
		if(loaderCallEnd)
		{
			loaderCallEnd = false;
			StartCoroutine(SetLoaderRoutine(!isLoading));
		}
	}
	
	private float GetScreenPhysicalSizeCm()
	{
		if(Screen.dpi > 0)
		{
			float inches = 0;
			inches = Mathf.Sqrt(Mathf.Pow(Screen.width,2) + Mathf.Pow(Screen.height,2)) / Screen.dpi;
			
			return inches * 2.54f;
		}else{
			return 0;
		}
	}
	
	private void ChooseTabletUI()
	{
		isTablet = true;
		if(transform.Find("Tablet") != null && transform.Find("Phone") != null)
		{
			
			Destroy(transform.Find("Phone").gameObject);
			while(transform.Find("Tablet").childCount > 0)
			{
				transform.Find("Tablet").GetChild(0).parent = this.transform;
			}
			Destroy(transform.Find("Tablet").gameObject);
		}
	}
}
