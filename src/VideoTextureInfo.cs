using UnityEngine;

/// <summary>
/// Slot of a video material. Videos are played from their diffuse URL, so it holds nothing yet.
/// </summary>
public class VideoTextureInfo
{
}
