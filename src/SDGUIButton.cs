using UnityEngine;

/// <summary>
/// Hands its action to ViewController when NGUI sends the click.
/// </summary>
public class SDGUIButton : MonoBehaviour
{
	public SDGUIAction selectedAction;
	public string actionParameter = string.Empty;

	void OnClick()
	{
		ViewController.Instance.ActivateAction(selectedAction, actionParameter);
	}
}
