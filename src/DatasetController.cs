/*
 * Loads the app's local image-target dataset when cloud recognition is off, or when offline mode
 * is on with no connection, and then starts extended tracking on its targets.
 */
using Vuforia;
using UnityEngine;

public class DatasetController : MonoBehaviour
{
    private DataSet currentDataSet;

    private void Start()
    {
        if (!Singleton<AppController>.Instance.useCloudReco || (Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable()))
        {
            // Nothing happens unless a dataset named after the application exists. A failed load
            // or activation is logged and returns before any tracking starts.
            if (DataSet.Exists(Singleton<AppController>.Instance.ApplicationName))
            {
                var iTracker = TrackerManager.Instance.GetTracker<ImageTracker>();

                if (null != iTracker)
                {
                    currentDataSet = iTracker.CreateDataSet();
                    if (!currentDataSet.Load(Singleton<AppController>.Instance.ApplicationName))
                    {
                        Debug.Log("Can't load dataset.");
                        return;
                    }

                    if (!iTracker.ActivateDataSet(currentDataSet))
                    {
                        Debug.Log("Could not activate data set.");
                        return;
                    }

                    StartExtendedTracking();
                }
            }
        }
    }

    /// <summary>
    /// Walks every trackable the state manager knows. Each one in the loaded dataset gets a
    /// LocalTrackTarget component, and extended tracking starts on its image target.
    /// </summary>
    private void StartExtendedTracking()
    {
        var trackables = TrackerManager.Instance.GetStateManager().GetTrackableBehaviours();

        foreach (var tb in trackables)
        {
            if (currentDataSet.Contains(tb.Trackable))
            {
                tb.gameObject.AddComponent<LocalTrackTarget>();
                var trackable = (tb.gameObject.GetComponent<ImageTargetBehaviour>().ImageTarget) as ExtendedTrackable;
                trackable.StartExtendedTracking();
            }
        }
    }
}
