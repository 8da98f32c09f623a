using UnityEngine;

/// <summary>
/// Stands the ground plane upright and turns it to face the AR camera, so dragging the product
/// moves it up and down instead of over the floor.
/// </summary>
public class GroundPlaneVertical : MonoBehaviour
{
	private Transform arCamera;

	void Start()
	{
		arCamera = GameObject.Find("ARCamera").transform;
	}

	void Update()
	{
		// The plane's thin local Y axis points horizontally at the camera.
		Vector3 toCamera = arCamera.position - transform.position;
		float yaw = Mathf.Atan2(toCamera.x, toCamera.z) * Mathf.Rad2Deg;
		transform.rotation = Quaternion.Euler(90f, yaw, 0f);
	}
}
