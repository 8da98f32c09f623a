using UnityEngine;

/// <summary>
/// Orbits the camera around the product at the given distance while the mouse is dragged.
/// </summary>
public class WebPlayerCameraController : MonoBehaviour
{
	public float distance = 100f;
	private const float speed = 0.25f;

	private float yaw;
	private float pitch = 30f;
	private Vector3 lastMousePosition;

	void LateUpdate()
	{
		if (Input.GetMouseButton(0) && !Input.GetMouseButtonDown(0))
		{
			yaw += (Input.mousePosition.x - lastMousePosition.x) * speed;
			pitch = Mathf.Clamp(pitch - (Input.mousePosition.y - lastMousePosition.y) * speed, -20f, 80f);
		}
		lastMousePosition = Input.mousePosition;

		Quaternion rotation = Quaternion.Euler(pitch, yaw, 0f);
		transform.rotation = rotation;
		transform.position = rotation * new Vector3(0f, 0f, -distance);
	}
}
