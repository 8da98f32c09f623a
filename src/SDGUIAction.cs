using UnityEngine;

/// <summary>
/// Actions that GUI buttons hand to ViewController.ActivateAction.
/// </summary>
public enum SDGUIAction
{
	GoToARScene,
	GoToMenuScene,
	GoToStartScene,
	ChangeMaterial,
	ToggleBrowse,
	TakePhoto,
	ClosePhoto,
	OpenShareComposer,
	ToggleKeyboard,
	ResetProductTransform,
	CreateDynamicMarker,
	ToggleLights,
	AddToCart,
	Scan,
	ToggleInfo,
	CancelTrialID,
	ApplyTrialID,
	ToggleProductSheet,
	// The status panel's back button; handled as the menu scene.
	GoToDiscoverScene = GoToMenuScene
}
