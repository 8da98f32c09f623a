using UnityEngine;

/// <summary>
/// Raised with the product container once the model is built on the marker.
/// </summary>
public interface ICreateModel
{
	event System.Action<GameObject> OnModelReady;
}
