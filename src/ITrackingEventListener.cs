using UnityEngine;

public interface ITrackingEventListener
{
	void RegisterTrackingEvent(ITrackingEvent handler);
}
