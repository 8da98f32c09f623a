using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The analytics service cannot be reached, so every event is written to the log:
/// "Analytics event: name {k=v, k2=v2}", "Analytics screen: name",
/// "Analytics timed event started: name" and "Analytics timed event ended: name (1.50s)".
/// </summary>
public class Analytics : MonoBehaviour, IAnalytics
{
	private Dictionary<string, float> timedEvents = new Dictionary<string, float>();

	public void StartAnalytics(string id)
	{
		Debug.Log("Analytics started: " + id);
	}

	public void LogAnalyticsEvent(string eventName, Dictionary<string, string> parameters = null)
	{
		string text = "Analytics event: " + eventName;
		if (parameters != null && parameters.Count > 0)
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				pairs.Add(pair.Key + "=" + pair.Value);
			}
			text += " {" + string.Join(", ", pairs.ToArray()) + "}";
		}
		Debug.Log(text);
	}

	public void LogAnalyticsScreen(string screenName)
	{
		Debug.Log("Analytics screen: " + screenName);
	}

	/// <summary>
	/// Starting an event that runs already restarts its clock; ending one that does not run
	/// logs nothing.
	/// </summary>
	public void LogAnalyticsTimedEvent(string eventName, bool start)
	{
		if (start)
		{
			timedEvents[eventName] = Time.time;
			Debug.Log("Analytics timed event started: " + eventName);
		}
		else if (timedEvents.ContainsKey(eventName))
		{
			float duration = Time.time - timedEvents[eventName];
			timedEvents.Remove(eventName);
			Debug.Log("Analytics timed event ended: " + eventName + " (" + duration.ToString("0.00", CultureInfo.InvariantCulture) + "s)");
		}
	}

	public void StopTimedAnalytics()
	{
		foreach (string eventName in new List<string>(timedEvents.Keys))
		{
			LogAnalyticsTimedEvent(eventName, false);
		}
	}
}
