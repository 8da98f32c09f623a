using UnityEngine;

/// <summary>
/// Raised when the product is to go back to its place on the marker.
/// </summary>
public interface IResetTransform
{
	event System.Action OnResetTransform;
}
