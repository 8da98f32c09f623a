/*
 * Web view states; Closed is 0, so it is the default.
 */
using UnityEngine;

public enum WebViewState
{
	Closed,
	Opening,
	Open
}
