using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System; // for binary stuff
using System.IO; // for path and directory stuff
using System.Security.Authentication;
using System.Linq;
using MiniJSON;

/// <summary>
/// Owns the single UniWebView for the catalogue page and routes bridge results to OnHandleCallback
/// subscribers.
/// </summary>
public class WebViewController : Singleton<WebViewController>, IWebViewControl
{
	private UniWebView webView;
	public WebViewState currentWebViewState = WebViewState.Closed;
	private string changedURL; // for temp visited layouts within one session
	private string webState; // for webview url state after pressing back button

	// Input management
	public event System.Action<Dictionary<string, object>> OnHandleCallback = delegate {};
	
	public void Init()
	{
		if (Application.loadedLevelName == Singleton<AppController>.Instance.DiscoverSceneName)
		{
			// Offline with no connection loads the cached index; otherwise an absolute http(s)
			// LayoutURL is used as given.
			if (Singleton<AppController>.Instance.UseOfflineMode && !Singleton<AppController>.Instance.IsOnlineAvailable()) {
				OpenWebView (CacheController.cachePath + "/index");
			} else if (Singleton<NetworkController>.Instance.LayoutURL.StartsWith("http")) {
				OpenWebView(Singleton<NetworkController>.Instance.LayoutURL);
			}
			else
			{
				// Relative layout URLs are joined to the server URL, so LayoutURL must end with a
				// slash for "index.html" to land in its folder.
				OpenWebView(Singleton<AppController>.Instance.ServerURL + Singleton<NetworkController>.Instance.LayoutURL + "index.html");
			}
		}
	}
	
	public void OpenWebView(string url)
	{
		Debug.Log ("OpenWebView: " + url);

		//hack to remove whitespace and replace it with encoded spaces
		for (int i = 0; i < url.Length; i++) {
			if (url [i].Equals (' ')) {
				// After replacing, i points at '%', and the loop then steps over "%20", so each
				// space is encoded once and the scan still ends.
				url = url.Remove(i,1);
				url = url.Insert(i,"%20");
			}
		}

		OpenWebView(url, new UniWebViewEdgeInsets(0, 0, 0, 0));
	}
	
	public void OpenWebView(string url, UniWebViewEdgeInsets insets)
	{
		// Does nothing unless closed, so repeated opens while Opening or Open are ignored.
		if (currentWebViewState == WebViewState.Closed) {
			webView = gameObject.GetComponent<UniWebView> ();
			// An existing component means a previous view was not torn down; opening is refused
			// instead of reusing it.
			if (webView == null) {
				webView = gameObject.AddComponent<UniWebView> (); 
				webView.SetShowSpinnerWhenLoading (false);
				webView.OnReceivedMessage += OnReceivedMessage;
				webView.OnEvalJavaScriptFinished += OnEvalJavaScriptFinished; // for bridge commands (web -> app) in js injection
				webView.OnLoadBegin += OnLoadBegin;
			} else {
				Debug.Log("ViewController:OpenWebView() - Can't open webview!");
				return;
			}
			
			webView.insets = insets;

			//if this is an inner url, use this url instead
			if (changedURL != null) {
				url = changedURL;
				Debug.Log("calling web with changedURL " + changedURL);
				changedURL = null;
			}

			// The saved state becomes a fragment, but only when the URL has no fragment of its
			// own, so two "#" never appear.
			if (webState != null && !url.Contains("#")) {
				webView.url = url + "#"+webState;
				webState = null;
				Debug.Log ("calling web with webstate " + webView.url);
			} else {
				webView.url = url;
			}

			Debug.Log ("calling web with " + webView.url);

			//load the webview				
			webView.Load ();
			// Stays Opening until the page sends "webviewopened"; CloseWebView closes it either way.
			currentWebViewState = WebViewState.Opening;
			webView.Show ();
		}
	}
	
	private void OnLoadBegin(UniWebView webView)
	{
		// Stores the page being loaded so a reopen returns to it.
		changedURL = webView.currentUrl;
	}
	
	public void CloseWebView()
	{
		// An opening or open view is closed, also a page that never sent "webviewopened".
		if (currentWebViewState != WebViewState.Closed) {
			OnClosingWebView ();
		}
	}

	private void OnClosingWebView()
	{
		if (webView != null) {
			webView.Hide ();
			// Handlers are removed before Destroy so no callback reaches a destroyed component.
			webView.OnReceivedMessage -= OnReceivedMessage;
			webView.OnEvalJavaScriptFinished -= OnEvalJavaScriptFinished; // for bridge commands (web -> app) in js injection
			webView.OnLoadBegin -= OnLoadBegin;
			Destroy (webView);
		}
		currentWebViewState = WebViewState.Closed;
	}
	
	//only for WebViewJSBridge
	private void OnEvalJavaScriptFinished(UniWebView webView, string result)
	{
		// Currently we have command and callback response as the same dictionary format
		if (result.Length > 0)
		{
			// The result may be a single object or a list of them; anything else is dropped.
			var responseData = Json.Deserialize(result) as Dictionary<string, object>;
			if (responseData != null) {
				OnHandleCallback(responseData);
			} else {
				var responseList = Json.Deserialize(result) as IList;
				if (responseList != null) {
					foreach (var response in responseList) {
						// Entries that are not dictionaries reach handlers as null.
						OnHandleCallback(response as Dictionary<string, object>);
					}
				}
			}
		}
	}
	
	private void OnReceivedMessage(UniWebView webView, UniWebViewMessage message)
	{
		if (message.path != null) {
			if (message.path.Equals ("close")) {
				OnClosingWebView ();
			} else if (message.path.Equals ("webviewopened")) {
				// The page's own message marks it loaded; only then is the bridge told it runs in
				// the app.
				currentWebViewState = WebViewState.Open;

				//for inject
				webView.EvaluatingJavaScript("window.WebViewJsBridge._inapp()");
			}
			//for JWSBridge
			else if (message.path.Equals ("fetch_queue_message")) {
				//for inject
				webView.EvaluatingJavaScript("window.WebViewJsBridge._fetchQueue()");
			}
		} else {
			Debug.Log("unexpected null path in message: " + message.ToString());
		}
	}

	//Sets the webview state. Reset after the webview is closed
	public void SetWebState(string webState) {
		// webState and changedURL exclude each other; setting one clears the other.
		this.webState = webState;
		this.changedURL = null;
		Debug.Log ("set webstate to " + webState);
	}

	//Sets the changeURL. Reset after the webview is closed
	public void SetChangeURL(string changeURL) {
		this.changedURL = changeURL;
		this.webState = null;
		Debug.Log ("set chagneURL to " + changeURL);
	}
}
