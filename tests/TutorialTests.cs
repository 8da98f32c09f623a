// Job 15: the first-use tutorial.
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Shows a product in AR and walks the tutorial on the tagged Controller object through its states
/// with button clicks, camera moves and drags, checking the state and canvas text after each.
/// Finishing removes the component and stores 1 under the Tutorial preference. A second showing
/// with the same data path then starts no tutorial. Losing the marker sends the state back to Idle.
/// </summary>
public class TutorialTests
{
	/// <summary>
	/// Looked up on each access, so it reads null once the tutorial has removed itself.
	/// </summary>
	static Tutorial OnController => GameObject.FindGameObjectWithTag("Controller").GetComponent<Tutorial>();
	static string Text => GameObject.Find("TutorialCanvas(Clone)/Text").GetComponent<Text>().text;

	static void Next()
	{
		GameObject.Find("TutorialCanvas(Clone)/Button").GetComponent<Button>().onClick.Invoke();
		EngineHost.RunFrame();
	}

	[Fact]
	public void StepsFollowTheCameraAndTheModelAndTheEndIsRemembered()
	{
		using (Device.Serve())
		{
			string data = null;
			Transform camera = null;
			// Runs before the marker is tracked: it captures the data path and camera and checks
			// that no tutorial canvas exists yet.
			ArDevice.ShowProduct(beforeMarker: () =>
			{
				data = Application.persistentDataPath;
				camera = GameObject.Find("ARCamera").transform;
				Assert.Null(GameObject.Find("TutorialCanvas(Clone)"));
			});
			Tutorial tutorial = OnController;
			Assert.Equal("Title", tutorial.CurrentState);
			Assert.StartsWith("Great!", Text);

			Next();
			Assert.Equal("MoveDevice", tutorial.CurrentState);
			Assert.Equal("Walk around the product.", Text);
			Vector3 start = camera.position;
			for (int i = 1; i <= 6; i++)   // 100 units a frame, back and forth: 600 in all
			{
				// Odd i moves 100 out and even i comes back. The state stays MoveDevice through
				// 500 units and turns RotateModel on the sixth frame.
				camera.position = start + new Vector3(100 * (i % 2), 0, 0);
				EngineHost.RunFrame();
				Assert.Equal(i < 6 ? "MoveDevice" : "RotateModel", tutorial.CurrentState);
			}
			Assert.Equal("Drag left or right to turn it.", Text);

			Vector2 c = ArDevice.Center;
			ArDevice.Drag(c, c + new Vector2(100, 0));   // 50 degrees
			Assert.Equal("MoveModel", tutorial.CurrentState);
			Assert.Equal("Drag up or down to move it.", Text);
			ArDevice.Drag(c, c + new Vector2(0, 150));
			Assert.Equal("End", tutorial.CurrentState);
			Assert.Equal("Well done!", Text);

			Next();
			Assert.Null(OnController);
			Assert.Null(GameObject.Find("TutorialCanvas(Clone)"));
			Assert.Equal(1, PlayerPrefs.GetInt("Tutorial"));

			// Reuses the first run's data path; with the end stored, no tutorial controller
			// appears.
			ArDevice.ShowProduct(data: data);
			Assert.Null(OnController);
		}
	}

	[Fact]
	public void LosingTheModelSendsTheStepBackToIdle()
	{
		using (Device.Serve())
		{
			ArDevice.ShowProduct();
			Assert.Equal("Title", OnController.CurrentState);
			Device.Marker(TrackableBehaviour.Status.NOT_FOUND);
			EngineHost.RunFrames(2);
			Assert.True(AppController.Instance.VisualProductObject == null);
			Assert.Equal("Idle", OnController.CurrentState);
		}
	}
}
