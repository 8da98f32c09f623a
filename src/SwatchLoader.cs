using UnityEngine;

/// <summary>
/// Shows a swatch's loading progress as the sweep of the ring on this object.
/// </summary>
public class SwatchLoader : MonoBehaviour
{
	public void SetProgress(float progress)
	{
		BuildCircleMesh circle = GetComponent<BuildCircleMesh>();
		circle.startAngle = 0f;
		circle.endAngle = Mathf.Clamp01(progress) * 360f;
	}
}
