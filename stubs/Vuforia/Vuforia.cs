// Stand-in for Vuforia (marker tracking SDK, camera device and cloud recognition). No camera image
// is analysed: the host (the device) reports what the camera sees through the members marked as the
// stand-in's own: TrackableBehaviour.ReportStatus, ImageTargetBuilder.ReportFrameQuality,
// TrackerManager.ResetDevice, CameraDevice.IsStarted, TargetFinder.IsRequesting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

public class TrackerManager
{
	public static TrackerManager Instance { get; private set; } = new TrackerManager();

	internal readonly ImageTracker imageTracker = new ImageTracker();
	readonly Vuforia.StateManager stateManager = new Vuforia.StateManager();

	public T GetTracker<T>() where T : Tracker
	{
		return imageTracker as T;
	}

	public Vuforia.StateManager GetStateManager()
	{
		return stateManager;
	}

	// Stand-in's own: a fresh tracker and camera state for a new app run.
	public static void ResetDevice()
	{
		Instance = new TrackerManager();
		CameraDevice.Instance = new CameraDevice();
	}
}

public abstract class Tracker
{
	// Vuforia starts the tracker with the AR camera.
	public bool IsActive { get; private set; } = true;

	public bool Start()
	{
		IsActive = true;
		return true;
	}

	public void Stop()
	{
		IsActive = false;
	}
}

public class ImageTracker : Tracker
{
	internal readonly List<DataSet> activeDataSets = new List<DataSet>();

	public TargetFinder TargetFinder { get; } = new TargetFinder();
	public ImageTargetBuilder ImageTargetBuilder { get; } = new ImageTargetBuilder();

	public DataSet CreateDataSet()
	{
		return new DataSet();
	}

	public bool ActivateDataSet(DataSet dataSet)
	{
		if (!activeDataSets.Contains(dataSet))
			activeDataSets.Add(dataSet);
		return true;
	}

	public bool DeactivateDataSet(DataSet dataSet)
	{
		return activeDataSets.Remove(dataSet);
	}
}

public class TargetFinder
{
	bool requesting;

	public bool StartRecognition()
	{
		requesting = true;
		return true;
	}

	public bool Stop()
	{
		requesting = false;
		return true;
	}

	// Whether cloud recognition is running.
	public bool IsRequesting()
	{
		return requesting;
	}
}

public class DataSet
{
	internal readonly List<ImageTargetBehaviour> behaviours = new List<ImageTargetBehaviour>();

	static string PathOf(string name)
	{
		return AppContext.BaseDirectory + "StreamingAssets/QCAR/" + name + ".xml";
	}

	public static bool Exists(string name)
	{
		return File.Exists(PathOf(name));
	}

	// Creates a GameObject named after each ImageTarget of the dataset file, with its behaviour.
	public bool Load(string name)
	{
		if (!Exists(name))
			return false;
		foreach (var element in XDocument.Load(PathOf(name)).Descendants("ImageTarget"))
		{
			string targetName = (string)element.Attribute("name");
			Add(new GameObject(targetName).AddComponent<ImageTargetBehaviour>(), targetName);
		}
		return true;
	}

	public bool Contains(Trackable trackable)
	{
		return behaviours.Any(b => b.Trackable == trackable);
	}

	// A user-defined target built by the ImageTargetBuilder, on the given object.
	public ImageTargetBehaviour CreateTrackable(TrackableSource trackableSource, GameObject gameObject)
	{
		var behaviour = gameObject.GetComponent<ImageTargetBehaviour>();
		if (behaviour == null)
			behaviour = gameObject.AddComponent<ImageTargetBehaviour>();
		return Add(behaviour, trackableSource.name);
	}

	ImageTargetBehaviour Add(ImageTargetBehaviour behaviour, string targetName)
	{
		behaviour.trackable = new ImageTargetImpl(targetName);
		behaviours.Add(behaviour);
		return behaviour;
	}
}

namespace Vuforia
{
	public class StateManager
	{
		// The live behaviours of the active data sets.
		public IEnumerable<TrackableBehaviour> GetTrackableBehaviours()
		{
			return TrackerManager.Instance.imageTracker.activeDataSets.SelectMany(d => d.behaviours).Where(b => b != null).ToList();
		}
	}
}

public interface ITrackableEventHandler
{
	void OnTrackableStateChanged(TrackableBehaviour.Status previousStatus, TrackableBehaviour.Status newStatus);
}

public interface Trackable
{
	string Name { get; }
}

public interface ExtendedTrackable : Trackable
{
	bool StartExtendedTracking();
}

public interface ImageTarget : ExtendedTrackable
{
}

class ImageTargetImpl : ImageTarget
{
	public ImageTargetImpl(string name)
	{
		Name = name;
	}

	public string Name { get; }

	public bool StartExtendedTracking()
	{
		return true;
	}
}

public class TrackableBehaviour : MonoBehaviour
{
	public enum Status { UNKNOWN, NOT_FOUND, DETECTED, TRACKED, EXTENDED_TRACKED }

	internal Trackable trackable;
	readonly List<ITrackableEventHandler> handlers = new List<ITrackableEventHandler>();

	public Trackable Trackable { get { return trackable; } }
	public string TrackableName { get { return trackable != null ? trackable.Name : ""; } }
	public Status CurrentStatus { get; private set; } = Status.UNKNOWN;

	public void RegisterTrackableEventHandler(ITrackableEventHandler handler)
	{
		handlers.Add(handler);
	}

	public bool UnregisterTrackableEventHandler(ITrackableEventHandler handler)
	{
		return handlers.Remove(handler);
	}

	// Stand-in's own: the device found (DETECTED, TRACKED, EXTENDED_TRACKED) or lost the target.
	// Every report goes to the handlers; a found report is ignored while the ImageTracker is stopped.
	public void ReportStatus(Status newStatus)
	{
		bool found = newStatus == Status.DETECTED || newStatus == Status.TRACKED || newStatus == Status.EXTENDED_TRACKED;
		if (found && !TrackerManager.Instance.imageTracker.IsActive)
			return;
		var previousStatus = CurrentStatus;
		CurrentStatus = newStatus;
		foreach (var handler in handlers.ToArray())
			handler.OnTrackableStateChanged(previousStatus, newStatus);
	}
}

public class ImageTargetBehaviour : TrackableBehaviour
{
	public ImageTarget ImageTarget { get { return trackable as ImageTarget; } }
}

public class CameraDevice
{
	public enum FocusMode { FOCUS_MODE_NORMAL, FOCUS_MODE_TRIGGERAUTO, FOCUS_MODE_CONTINUOUSAUTO }

	public static CameraDevice Instance { get; internal set; } = new CameraDevice();

	// Stand-in's own, for the host: Vuforia starts the camera with the AR camera.
	public bool IsStarted { get; private set; } = true;

	public bool Start()
	{
		IsStarted = true;
		return true;
	}

	public bool Stop()
	{
		IsStarted = false;
		return true;
	}

	public bool SetFocusMode(FocusMode mode)
	{
		return true;
	}
}

public class TrackableSource
{
	internal string name;
}

public class ImageTargetBuilder
{
	public enum FrameQuality { FRAME_QUALITY_NONE, FRAME_QUALITY_LOW, FRAME_QUALITY_MEDIUM, FRAME_QUALITY_HIGH }

	FrameQuality frameQuality = FrameQuality.FRAME_QUALITY_NONE;
	bool scanning;
	TrackableSource trackableSource;

	public bool StartScan()
	{
		scanning = true;
		return true;
	}

	public FrameQuality GetFrameQuality()
	{
		return frameQuality;
	}

	// Builds a target from the current camera frame; it succeeds while scanning.
	public bool Build(string targetName, float sceneSizeWidth)
	{
		if (!scanning)
			return false;
		trackableSource = new TrackableSource { name = targetName };
		return true;
	}

	public TrackableSource GetTrackableSource()
	{
		return trackableSource;
	}

	// Stand-in's own: the quality of the camera frame, as the device reports it.
	public void ReportFrameQuality(FrameQuality quality)
	{
		frameQuality = quality;
	}
}
