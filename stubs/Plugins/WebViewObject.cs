// Stand-in for the web view plug-in (WebViewObject): no browser here. It keeps the address it
// is told to load (and prints it), its visibility, margins and last input, and hands messages
// from the page back to the callback given to Init (CallFromJS).
using System;
using UnityEngine;

public enum InputActions
{
    NONE,
    PRESS,
    MOVE,
    RELEASE
}

public class WebViewObject : MonoBehaviour
{
    [NonSerialized] private Action<string> callback;

    public string Url { get; private set; }
    public bool Visibility { get; private set; }
    public int MarginLeft { get; private set; }
    public int MarginTop { get; private set; }
    public int MarginRight { get; private set; }
    public int MarginBottom { get; private set; }
    public InputActions LastInput { get; private set; }
    public Vector2 LastInputPos { get; private set; }

    public void Init(Action<string> cb = null)
    {
        callback = cb;
    }

    public void LoadURL(string url)
    {
        Url = url;
        Debug.Log("WebViewObject.LoadURL: " + url);
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        MarginLeft = left;
        MarginTop = top;
        MarginRight = right;
        MarginBottom = bottom;
    }

    public void SetVisibility(bool v)
    {
        Visibility = v;
    }

    /// <summary>No page runs here, so scripts have nothing to run in.</summary>
    public void EvaluateJS(string js)
    {
    }

    public void SendInput(InputActions action, int x, int y)
    {
        LastInput = action;
        LastInputPos = new Vector2(x, y);
    }

    /// <summary>A message from the page (a link tapped in it): goes to the Init callback.</summary>
    public void CallFromJS(string message)
    {
        if (callback != null)
        {
            callback(message);
        }
    }
}
