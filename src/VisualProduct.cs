/*
 * A plain holder with no methods: public arrays, index-keyed dictionaries, texture lists, display
 * options, load-progress flags, shadow and occluder objects, and buy-now and size strings for one
 * product, all written and read by other classes.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Everything loaded for the current product. The per-mesh containers are keyed by mesh index,
/// since they are filled before the mesh count is known.
/// </summary>
public class VisualProduct
{
	public string id;
	public int meshAmount;
	/// <summary>
	/// Unlike the collections below, the arrays are null until assigned, and nothing here ties
	/// meshAmount, textureAmount or swatchAmount to their lengths.
	/// </summary>
	public Mesh[] mesh;
	public string[] meshURL;
	public int[] textureAmount;
	public MeshRenderer[] instancedRenderers;
	public int swatchAmount;

	/// <summary>
	/// Each dictionary starts empty, so a mesh index not yet filled is a missing key, and reading
	/// it with the indexer throws KeyNotFoundException.
	/// </summary>
	public Dictionary<int, Texture2D[]> texture = new Dictionary<int, Texture2D[]>();
	public Dictionary<int, Texture2D[]> textureSpecular = new Dictionary<int, Texture2D[]>();
	public Dictionary<int, Texture2D[]> textureLights = new Dictionary<int, Texture2D[]>();
	public Dictionary<int, Texture2D[]> textureSpecularLights = new Dictionary<int, Texture2D[]>();
	public Dictionary<int, string[]> materialBuyNowURL = new Dictionary<int, string[]>();
	public Dictionary<int, LiveTextureInfo[]> textureRealtimeInfo = new Dictionary<int, LiveTextureInfo[]>();
	public Dictionary<int, VideoTextureInfo[]> videoTextures = new Dictionary<int, VideoTextureInfo[]>();
	public Dictionary<int, string[]> textureType = new Dictionary<int, string[]>();

	public List<TextureInfo> diffuseTextures = new List<TextureInfo>();
	public List<TextureInfo> diffuseLightsTextures = new List<TextureInfo>();
	public List<TextureInfo> specularTextures = new List<TextureInfo>();
	public List<TextureInfo> specularLightsTextures = new List<TextureInfo>();
	public List<TextureInfo> normalTextures = new List<TextureInfo>();
	public List<ColorSwatch> swatches = new List<ColorSwatch>();

	public bool hasShadow;
	public bool hasLights;
	public bool hasOcclusion;
	public bool showSwatches;
	public bool showScale;
	public bool useVerticalMovement;

	/// <summary>
	/// All progress flags start false, and nothing in this class sets them.
	/// </summary>
	public bool isInitiallyLoaded;
	public bool isFullyLoaded;
	public bool meshesInitLoaded;
	public bool texturesInitLoaded;
	public bool texturesFullyLoaded;
	public bool swatchesInitLoaded;

	public string shadowPlaneURL;
	public string shadowPlaneTextureURL;
	public string shadowPlaneTextureLightsURL;
	public Mesh shadowPlane;
	public Texture2D shadowPlaneTexture;
	public MeshRenderer shadowMeshInstance;
	public GameObject occluderObject;

	public string baseBuyNowURL;
	/// <summary>
	/// Sizes are kept as text, so any arithmetic on them needs a parse first.
	/// </summary>
	public string width;
	public string height;
	public string depth;
}
