using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sits on the product container: follows the tracked marker at the product's scale and turns
/// touches on the model into rotation (horizontal drag) or movement over the ground plane
/// (vertical drag). The offset and rotation live in TouchInputController so they outlast the
/// model.
/// </summary>
public class MarkerFollower : MonoBehaviour
{
	public Vector3 CurrentPosition;

	// Screen pixels a finger must travel before a drag counts as rotation or movement.
	private const float dragThreshold = 10f;
	// Degrees of rotation per screen pixel of horizontal drag.
	private const float rotationSpeed = 0.5f;

	private string state = MarkerState.Idle;
	private Vector3 startScreenPosition;
	private float startRotationY;
	private Vector3 startDesiredPosition;
	private Vector3 startGroundPoint;
	private Transform container;
	private Camera arCamera;
	private IMovementRotationReport report;

	void Start()
	{
		arCamera = GameObject.Find("ARCamera").GetComponent<Camera>();
		report = (IMovementRotationReport)GameObject.FindGameObjectWithTag("Controller").GetComponent(typeof(IMovementRotationReport));
		Singleton<ViewController>.Instance.OnResetTransform += ResetTransform;
	}

	void OnDestroy()
	{
		if (Singleton<ViewController>.Instance != null)
		{
			Singleton<ViewController>.Instance.OnResetTransform -= ResetTransform;
		}
	}

	/// <summary>
	/// The product's own transform settings are read by AssetController (ar.scale is the base scale,
	/// ar.useVerticalMovement stands the ground plane up), so the container is only placed on the
	/// marker at that scale at once.
	/// </summary>
	public void SetBackendTransform(Dictionary<string, object> product)
	{
		FollowMarker();
	}

	public void SetState(string newState)
	{
		if (newState == MarkerState.Waiting)
		{
			startScreenPosition = CurrentPosition;
			state = MarkerState.Waiting;
		}
		else if (newState == MarkerState.Release)
		{
			if (Singleton<TouchInputController>.Instance.desiredPosition != Vector3.zero && Singleton<ViewController>.Instance.actionsCtrl != null)
			{
				Singleton<ViewController>.Instance.actionsCtrl.SetButtonVisibility(SDGUIAction.ResetProductTransform, true);
			}
			state = MarkerState.Idle;
		}
	}

	void LateUpdate()
	{
		if (state == MarkerState.Waiting)
		{
			ChooseDrag();
		}
		if (state == MarkerState.Rotate)
		{
			Vector3 rotation = Singleton<TouchInputController>.Instance.currentAssetRotation;
			rotation.y = startRotationY - (CurrentPosition.x - startScreenPosition.x) * rotationSpeed;
			Singleton<TouchInputController>.Instance.currentAssetRotation = rotation;
		}
		else if (state == MarkerState.Movement)
		{
			Vector3 groundPoint;
			if (GetGroundPoint(CurrentPosition, out groundPoint))
			{
				Singleton<TouchInputController>.Instance.desiredPosition = startDesiredPosition + groundPoint - startGroundPoint;
			}
		}
		FollowMarker();
	}

	/// <summary>
	/// Once the finger has moved far enough, a mostly horizontal drag rotates and a mostly
	/// vertical one moves, each only when the config allows it.
	/// </summary>
	private void ChooseDrag()
	{
		Vector3 delta = CurrentPosition - startScreenPosition;
		if (delta.magnitude < dragThreshold)
		{
			return;
		}
		if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
		{
			if (report.UseProductRotation)
			{
				startRotationY = Singleton<TouchInputController>.Instance.currentAssetRotation.y;
				state = MarkerState.Rotate;
			}
		}
		else if (report.UseProductMovement && GetGroundPoint(startScreenPosition, out startGroundPoint))
		{
			startDesiredPosition = Singleton<TouchInputController>.Instance.desiredPosition;
			state = MarkerState.Movement;
		}
	}

	/// <summary>
	/// Where the ray through the screen point meets the ground plane, in the container's space.
	/// </summary>
	private bool GetGroundPoint(Vector3 screenPoint, out Vector3 localPoint)
	{
		localPoint = Vector3.zero;
		RaycastHit hit;
		if (!Physics.Raycast(arCamera.ScreenPointToRay(screenPoint), out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("GroundPlane")))
		{
			return false;
		}
		localPoint = transform.InverseTransformPoint(hit.point);
		return true;
	}

	private void FollowMarker()
	{
		GameObject target = Singleton<AppController>.Instance.CurrentTrackTarget;
		if (target == null)
		{
			return;
		}
		transform.position = target.transform.position;
		transform.rotation = target.transform.rotation;
		transform.localScale = Vector3.one * (Singleton<AssetController>.Instance.CurrentAssetScale * Singleton<AssetController>.Instance.CurrentBaseScale);

		if (container == null)
		{
			container = transform.Find("Container");
		}
		if (container != null)
		{
			container.localPosition = Singleton<TouchInputController>.Instance.desiredPosition;
			container.localEulerAngles = Singleton<TouchInputController>.Instance.currentAssetRotation;
		}
	}

	private void ResetTransform()
	{
		Singleton<TouchInputController>.Instance.desiredPosition = Vector3.zero;
		Singleton<TouchInputController>.Instance.currentAssetRotation = new Vector3(0f, 180f, 0f);
	}
}
