// Stands in for the web view plug-in's WebViewObject: a plain component that holds the page
// address, margins and visibility it is given; no browser draws anything.
using System;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
	public string url;
	public bool visible;
	public int marginLeft, marginTop, marginRight, marginBottom;
	Action<string> callback;

	public void Init(Action<string> cb = null) { callback = cb; }
	public void LoadURL(string address) { url = address; }
	public void SetVisibility(bool v) { visible = v; }
	public void SetMargins(int left, int top, int right, int bottom) { marginLeft = left; marginTop = top; marginRight = right; marginBottom = bottom; }
}
