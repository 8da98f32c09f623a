using UnityEngine;

/// <summary>
/// The names are also the names of the panel children kept for each scene.
/// </summary>
public enum SceneType
{
	Start,
	Discover,
	AR
}
