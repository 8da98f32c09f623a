using UnityEngine;
using System.Collections.Generic;

public interface IAnalytics
{
	void LogAnalyticsEvent(string eventName, Dictionary<string, string> parameters = null);
	void LogAnalyticsScreen(string screenName);
	void LogAnalyticsTimedEvent(string eventName, bool start);
	void StopTimedAnalytics();
}
