using UnityEngine;

/// <summary>
/// A button of the actions panel with its info label and group.
/// </summary>
public class ActionButton
{
	public SDGUIAction action;
	public GameObject gameObjectInstance;
	public GameObject infoInstance;
	public bool isVisible;
	public string buttonGroup;
}
