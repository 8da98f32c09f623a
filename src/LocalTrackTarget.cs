using UnityEngine;

/// <summary>
/// Put on each marker: a found marker gets the current product, a lost one (or a forced loss by
/// AppController.StopTracking) clears it. Trial markers wait for a trial ID.
/// </summary>
public class LocalTrackTarget : MonoBehaviour, ITrackableEventHandler, ITrackingEvent
{
	public event System.Action OnTrackingFound = delegate { };
	public event System.Action OnTrackingLost = delegate { };

	private TrackableBehaviour trackableBehaviour;
	private bool isTracked;

	void Start()
	{
		trackableBehaviour = GetComponent<TrackableBehaviour>();
		if (trackableBehaviour != null)
		{
			trackableBehaviour.RegisterTrackableEventHandler(this);
		}
		GameObject controller = GameObject.FindGameObjectWithTag("Controller");
		ITrackingEventListener listener = (ITrackingEventListener)controller.GetComponent(typeof(ITrackingEventListener));
		listener.RegisterTrackingEvent(this);
	}

	void Update()
	{
		if (isTracked && Singleton<AppController>.Instance.forceLoseTarget)
		{
			TrackingLost();
		}
	}

	void OnDestroy()
	{
		if (trackableBehaviour != null)
		{
			trackableBehaviour.UnregisterTrackableEventHandler(this);
		}
	}

	public void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus)
	{
		if (newStatus == TrackableBehaviour.Status.DETECTED ||
			newStatus == TrackableBehaviour.Status.TRACKED ||
			newStatus == TrackableBehaviour.Status.EXTENDED_TRACKED)
		{
			TrackingFound();
		}
		else
		{
			TrackingLost();
		}
	}

	private void TrackingFound()
	{
		if (isTracked)
		{
			return;
		}
		isTracked = true;

		// Trial markers load nothing until a correct trial ID is given in the popup.
		bool trialDelay = Singleton<AssetController>.Instance.TrialMarkerIDs.Contains(trackableBehaviour.TrackableName);
		Singleton<AssetController>.Instance.TrackTarget(gameObject, trialDelay);
		if (trialDelay)
		{
			Singleton<ViewController>.Instance.ToggleTrialIDPopup(true);
		}
		OnTrackingFound();
	}

	private void TrackingLost()
	{
		if (!isTracked)
		{
			return;
		}
		isTracked = false;
		Singleton<AssetController>.Instance.UntrackTarget(gameObject);
		OnTrackingLost();
	}
}
