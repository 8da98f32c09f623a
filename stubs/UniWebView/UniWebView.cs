// Stand-in for UniWebView: a web view component with no browser. It records the URL it loads and
// whether it is shown and logs what it does; the host plays the page through the members marked
// as the stand-in's own (SendPageMessage, BeginPageLoad, Scripts, AnswerScript, IsShown).
using System.Collections.Generic;
using UnityEngine;

public struct UniWebViewEdgeInsets
{
	public int top, left, bottom, right;

	public UniWebViewEdgeInsets(int top, int left, int bottom, int right)
	{
		this.top = top;
		this.left = left;
		this.bottom = bottom;
		this.right = right;
	}
}

public struct UniWebViewMessage
{
	public string path;
}

public class UniWebView : MonoBehaviour
{
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);
	public delegate void LoadBeginDelegate(UniWebView webView);

	public event ReceivedMessageDelegate OnReceivedMessage;
	public event EvalJavaScriptFinishedDelegate OnEvalJavaScriptFinished;
	public event LoadBeginDelegate OnLoadBegin;

	public string url;
	public UniWebViewEdgeInsets insets;

	public string currentUrl { get; private set; }

	public void SetShowSpinnerWhenLoading(bool show)
	{
	}

	public void Load()
	{
		Debug.Log("UniWebView: load " + url);
		currentUrl = url;
	}

	public void Show()
	{
		Debug.Log("UniWebView: show");
		IsShown = true;
	}

	public void Hide()
	{
		Debug.Log("UniWebView: hide");
		IsShown = false;
	}

	public void EvaluatingJavaScript(string javaScript)
	{
		Debug.Log("UniWebView: evaluate " + javaScript);
		Scripts.Add(javaScript);
	}

	// Host side (the stand-in's own): what the page does.
	public bool IsShown { get; private set; }

	public List<string> Scripts { get; } = new List<string>();

	public void SendPageMessage(string path)
	{
		var message = new UniWebViewMessage { path = path };
		if (OnReceivedMessage != null)
			OnReceivedMessage(this, message);
	}

	public void BeginPageLoad(string url)
	{
		currentUrl = url;
		if (OnLoadBegin != null)
			OnLoadBegin(this);
	}

	public void AnswerScript(string result)
	{
		if (OnEvalJavaScriptFinished != null)
			OnEvalJavaScriptFinished(this, result);
	}
}
