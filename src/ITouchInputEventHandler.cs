using UnityEngine;

public interface ITouchInputEventHandler
{
	void OnTouchDown(Vector3 position);
	void OnTouchDrag(Vector3 position);
	void OnTouchEnd(Vector3 position);
	void OnTouchStationary(Vector3 position);
}
