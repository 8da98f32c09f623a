using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Adds the app's extra components to the Controller once the config is known: the tutorial,
/// until it has been finished once (PlayerPrefs "Tutorial" is 1).
/// </summary>
public class AppSpecific : IDisposable
{
	private GameObject controller;
	private GameObject uiPrefab;
	private GameObject uiEvent;

	public AppSpecific(string appName, GameObject controller, GameObject uiPrefab, GameObject uiEvent)
	{
		this.controller = controller;
		this.uiPrefab = uiPrefab;
		this.uiEvent = uiEvent;
	}

	public void SetComponentsOnApp(Dictionary<string, object> config)
	{
		if (PlayerPrefs.GetInt("Tutorial", 0) == 1)
		{
			return;
		}
		Tutorial tutorial = controller.AddComponent<Tutorial>();
		tutorial.SetPrefab(uiPrefab, uiEvent);
	}

	public void Dispose()
	{
	}
}
