using UnityEngine;

/// <summary>
/// A marker that reports when it is found and lost.
/// </summary>
public interface ITrackingEvent
{
	event System.Action OnTrackingFound;
	event System.Action OnTrackingLost;
}
