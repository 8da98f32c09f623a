using UnityEngine;

public interface IInputManager
{
	DeviceOrientation CurrentDeviceOrientation { get; }
	void RegisterEvent(ITouchInputEventHandler listener);
}
