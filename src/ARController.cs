using UnityEngine;

/// <summary>
/// Sits on the cloud recognition object of the AR scene.
/// </summary>
public class ARController : Singleton<ARController>
{
	/// <summary>
	/// Starts cloud recognition again, e.g. after the recognised product was lost.
	/// </summary>
	public void EnableCloudReco()
	{
		TrackerManager.Instance.GetTracker<ImageTracker>().TargetFinder.StartRecognition();
	}
}
