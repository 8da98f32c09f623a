// Stand-in for the Etcetera plug-in (EtceteraAndroid): native web view, movie player and alert.
// Each call is logged; shown web views and alerts are also recorded in static lists (the stand-in's own, for the host).
using System.Collections.Generic;
using UnityEngine;

public static class EtceteraAndroid
{
	public enum ScalingMode { AspectFit }

	public static readonly List<string> ShownWebViews = new List<string>();
	public static readonly List<string[]> Alerts = new List<string[]>();  // {title, message, button}

	public static void showWebView(string url)
	{
		Debug.Log("EtceteraAndroid.showWebView: " + url);
		ShownWebViews.Add(url);
	}

	public static void playMovie(string pathOrUrl, uint bgColor, bool showControls, ScalingMode scalingMode, bool closeOnTouch)
	{
		Debug.Log("EtceteraAndroid.playMovie: " + pathOrUrl);
	}

	public static void showAlert(string title, string message, string positiveButton)
	{
		Debug.Log("EtceteraAndroid.showAlert: " + title + " | " + message + " | " + positiveButton);
		Alerts.Add(new string[] { title, message, positiveButton });
	}
}
