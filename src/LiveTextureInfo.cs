using UnityEngine;

/// <summary>
/// Settings of a live material. A key missing from the product JSON keeps the plain value here.
/// </summary>
public class LiveTextureInfo
{
	public Color diffuseColor = Color.white;
	public Color specColor = Color.white;
	public float specIntensity;
	public float specSharpness;
	public float fresnelStrength;
	public float diffuseTileX = 1f;
	public float diffuseTileY = 1f;
	public float specularTileX = 1f;
	public float specularTileY = 1f;
	public float normalTileX = 1f;
	public float normalTileY = 1f;
}
