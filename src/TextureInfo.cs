using UnityEngine;

/// <summary>
/// A texture URL of one material. Plain textures keep resolution 1, where the lookup starts.
/// </summary>
public class TextureInfo
{
	public string URL = string.Empty;
	public int meshIndex;
	public int textureIndex;
	public int resolution = 1;
}
