// Job 8: moving, rotating and resetting the product with touches; mini mode.
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The device's part: a product chosen by a web-to-app link on resume, its marker found, touches.
static class ArDevice
{
	public static readonly Vector2 Center = new Vector2(384, 512);   // the marker, under the camera's axis

	// Starts (or restarts with data), opens p1001 in AR and finds marker01; gives the product's "Container".
	public static Transform ShowProduct(string launchParams = null, string data = null, Action beforeMarker = null)
	{
		// Without data the app does a plain launch with the optional parameters; with data it
		// relaunches from that data.
		if (data == null)
		{
			Device.Launch(launchParams);
		}
		else
		{
			Relaunch.Start(data);
		}
		Device.ChooseByLink("p1001");
		EngineHost.RunFrames(10);
		// Ten frames let the link take effect first, so beforeMarker can arrange the scene, such
		// as the camera position, before tracking starts.
		beforeMarker?.Invoke();
		Device.Marker(TrackableBehaviour.Status.TRACKED);
		Assert.True(EngineHost.RunUntil(() => AppController.Instance.VisualProductObject != null, 300));
		EngineHost.RunFrame();
		// Container is the object that the touch controller moves and rotates.
		return AppController.Instance.VisualProductObject.transform.Find("Container");
	}

	/// <summary>
	/// A drag of 100 px to the right from Center runs Began at Center, then Moved at +20, +40, +60,
	/// +80 and +100, then Ended, one frame each. The touches are then cleared and a frame runs, so
	/// no touch carries into the next gesture.
	/// </summary>
	public static void Drag(Vector2 from, Vector2 to)
	{
		Touch(TouchPhase.Began, from);
		for (int i = 1; i <= 5; i++)
		{
			Touch(TouchPhase.Moved, from + (to - from) * (i / 5f));
		}
		Touch(TouchPhase.Ended, to);
		Input.touches = new Touch[0];
		EngineHost.RunFrame();
	}

	static void Touch(TouchPhase phase, Vector2 at)
	{
		Input.touches = new[] { new Touch { phase = phase, position = at } };
		EngineHost.RunFrame();
	}
}

public class ProductTransformTests
{
	static TouchInputController Touches => TouchInputController.Instance;

	static GameObject ResetButton()
	{
		return GameObject.Find("ActionButtons/Product").transform.Find("ResetProductTransform").gameObject;
	}

	[Fact]
	public void DragsOnTheModelRotateAndMoveItAndResetPutsItBack()
	{
		using (Device.Serve())
		{
			Transform container = ArDevice.ShowProduct();
			Vector2 c = ArDevice.Center;
			// A 100 px horizontal drag on the model turns the yaw from 180, the reset value, to
			// 130; rotation alone leaves the reset button hidden.
			ArDevice.Drag(c, c + new Vector2(100, 0));
			Assert.Equal(130f, Touches.currentAssetRotation.y, 2);
			Assert.Equal(130f, container.localEulerAngles.y, 2);
			Assert.False(ResetButton().activeSelf);

			// A drag that starts off the model neither moves nor rotates it.
			ArDevice.Drag(new Vector2(100, 100), new Vector2(100, 300));   // beside the model
			Assert.Equal(Vector3.zero, Touches.desiredPosition);
			Assert.Equal(130f, Touches.currentAssetRotation.y, 2);

			// A 100 px upward drag on the model moves it more than 150 units along z, and the move
			// shows the reset button.
			ArDevice.Drag(c, c + new Vector2(0, 100));
			Vector3 offset = Touches.desiredPosition;
			Assert.True(offset.z > 150 && Math.Abs(offset.x) < 0.01f && Math.Abs(offset.y) < 0.01f, offset.ToString());
			Assert.Equal(offset, container.localPosition);
			Assert.True(ResetButton().activeSelf);

			// Reset returns the product to the origin and yaw 180, hides the button, and logs the
			// distance moved, rounded to a whole number.
			ResetButton().SendMessage("OnClick");
			EngineHost.RunFrame();
			Assert.Equal(Vector3.zero, container.localPosition);
			Assert.Equal(180f, container.localEulerAngles.y, 2);
			Assert.False(ResetButton().activeSelf);
			Assert.Contains("Analytics event: ResetProductMovement {MovementAmount=" + Mathf.RoundToInt(offset.magnitude) + "}", EngineHost.Log);
		}
	}

	// A product that asks for vertical movement moves up on the upright ground plane; with movement off in the
	// config no touch handler is registered and the same drag does nothing.
	[Fact]
	public void VerticalMovementAndTheConfigSwitch()
	{
		string root = Device.CopyContent();
		string productFile = Path.Combine(root, "layout/product/p1001.json");
		JsonNode product = JsonNode.Parse(File.ReadAllText(productFile));
		product["ar"]["useVerticalMovement"] = true;
		File.WriteAllText(productFile, product.ToJsonString());
		string fixedConfig = Device.Config(root, "config-fixed", c => c["features"]["useProductMovement"] = false);
		Vector2 c = ArDevice.Center;
		using (Device.Serve(root))
		{
			ArDevice.ShowProduct();
			ArDevice.Drag(c, c + new Vector2(0, 100));
			Vector3 offset = Touches.desiredPosition;
			// With useVerticalMovement, the same upward drag moves the product along y instead of
			// z.
			Assert.True(offset.y > 100 && Math.Abs(offset.x) < 0.01f && Math.Abs(offset.z) < 1f, offset.ToString());

			// ShowProduct relaunches with the fixed config while the same server keeps running.
			ArDevice.ShowProduct(fixedConfig);
			ArDevice.Drag(c, c + new Vector2(0, 100));
			ArDevice.Drag(c, c + new Vector2(100, 0));
			Assert.Equal(Vector3.zero, Touches.desiredPosition);
			Assert.Equal(180f, Touches.currentAssetRotation.y, 2);
		}
	}

	[Fact]
	public void MiniModeShrinksAProductTheCameraIsInside()
	{
		string root = Device.CopyContent();
		string mini = Device.Config(root, "config-mini", c => c["features"]["useProductMiniMode"] = true);
		Vector3 inside = new Vector3(0, 20, 0);
		using (Device.Serve(root))
		{
			// The camera is placed inside the product before the marker is found.
			Transform container = ArDevice.ShowProduct(mini, beforeMarker: () => GameObject.Find("ARCamera").transform.position = inside);
			EngineHost.RunFrames(2);
			Assert.True(AssetController.Instance.IsProductMini);
			Assert.True(AssetController.Instance.CurrentAssetScale < 0.5f);
			// The container's parent is scaled to half the current asset scale, and after
			// shrinking no box collider contains the camera point.
			Assert.Equal(0.5f * AssetController.Instance.CurrentAssetScale, container.parent.localScale.x, 4);
			Assert.DoesNotContain(container.GetComponentsInChildren<BoxCollider>(), b => b.bounds.Contains(inside));
		}
	}
}
