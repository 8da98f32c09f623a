using UnityEngine;

/// <summary>
/// Tells the product model whether touches may move and rotate it.
/// </summary>
public interface IMovementRotationReport
{
	bool UseProductMovement { get; }
	bool UseProductRotation { get; }
	bool UseVerticalMovement { get; }
	DeviceOrientation CurrentDeviceOrientation { get; }
}
