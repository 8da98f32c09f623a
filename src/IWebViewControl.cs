using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Raises the commands that the web page sends through its bridge.
/// </summary>
public interface IWebViewControl
{
	event System.Action<Dictionary<string, object>> OnHandleCallback;
}
