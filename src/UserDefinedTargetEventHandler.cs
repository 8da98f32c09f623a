using UnityEngine;
using System.Collections;

/// <summary>
/// Builds markers from the camera frame into AppController's dynamic marker data set and passes
/// the camera frame quality to the camera button.
/// </summary>
public class UserDefinedTargetEventHandler : MonoBehaviour
{
	private ImageTracker imageTracker;
	private ImageTargetBuilder.FrameQuality frameQuality = ImageTargetBuilder.FrameQuality.FRAME_QUALITY_NONE;
	private int targetCounter;

	void Start()
	{
		imageTracker = TrackerManager.Instance.GetTracker<ImageTracker>();
		if (Singleton<AppController>.Instance.dynamicMarkerDataSet == null)
		{
			Singleton<AppController>.Instance.dynamicMarkerDataSet = imageTracker.CreateDataSet();
		}
		imageTracker.ActivateDataSet(Singleton<AppController>.Instance.dynamicMarkerDataSet);
		imageTracker.ImageTargetBuilder.StartScan();
	}

	void Update()
	{
		ImageTargetBuilder.FrameQuality newQuality = imageTracker.ImageTargetBuilder.GetFrameQuality();
		if (newQuality != frameQuality)
		{
			frameQuality = newQuality;
			if (Singleton<ViewController>.Instance.contentCtrl != null)
			{
				Singleton<ViewController>.Instance.contentCtrl.SetFrameQuality(frameQuality);
			}
		}
	}

	public void BuildNewTarget()
	{
		string targetName = "UserDefinedTarget-" + targetCounter++;
		if (imageTracker.ImageTargetBuilder.Build(targetName, 247f))
		{
			StartCoroutine(CreateTarget(targetName));
		}
	}

	/// <summary>
	/// The builder delivers the target source a few frames later; the data set must be
	/// inactive while the trackable is added.
	/// </summary>
	private IEnumerator CreateTarget(string targetName)
	{
		while (imageTracker.ImageTargetBuilder.GetTrackableSource() == null)
		{
			yield return null;
		}
		DataSet dataSet = Singleton<AppController>.Instance.dynamicMarkerDataSet;
		imageTracker.DeactivateDataSet(dataSet);
		ImageTargetBehaviour target = dataSet.CreateTrackable(imageTracker.ImageTargetBuilder.GetTrackableSource(), new GameObject(targetName));
		target.gameObject.AddComponent<LocalTrackTarget>();
		imageTracker.ActivateDataSet(dataSet);
	}
}
