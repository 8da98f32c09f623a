using UnityEngine;

/// <summary>
/// The web-player camera's orbit distance, set by ViewController.
/// </summary>
public class WebPlayerCameraController : MonoBehaviour
{
	public float distance;
}
