using UnityEngine;

/// <summary>
/// One material choice of a mesh, shown as a swatch button.
/// </summary>
public class ColorSwatch
{
	public int meshIndex;
	public int textureIndex;
	public string swatchURL;
	public string categoryName;
	public string textureName;
	public Texture2D swatchTexture;
	public bool isLoaded;
	public bool isSelected;
}
