// Stand-in for the web view plug-in (WebViewObject): no browser here. It fetches the address it
// is told to load (prints it, and the page's status and title when the answer is in), and keeps
// its visibility and top margin.
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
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
    private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
    [NonSerialized] private Task<string> loading;

    public string Url { get; private set; }
    public bool Visibility { get; private set; }
    public int MarginTop { get; private set; }

    /// <summary>No page runs here, so nothing calls back.</summary>
    public void Init(Action<string> cb = null)
    {
    }

    public void LoadURL(string url)
    {
        Url = url;
        Debug.Log("WebViewObject.LoadURL: " + url);
        loading = Task.Run(async () =>
        {
            try
            {
                HttpResponseMessage response = await client.GetAsync(url);
                Match title = Regex.Match(await response.Content.ReadAsStringAsync(), "<title>(.*?)</title>");
                return (int)response.StatusCode + " " + (title.Success ? title.Groups[1].Value : "");
            }
            catch (Exception e)
            {
                return "error " + e.Message;
            }
        });
    }

    private void Update()
    {
        if (loading != null && loading.IsCompleted)
        {
            Debug.Log("WebViewObject page: " + loading.Result);
            loading = null;
        }
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
        MarginTop = top;
    }

    public void SetVisibility(bool v)
    {
        Visibility = v;
    }

    /// <summary>No page runs here, so scripts have nothing to run in.</summary>
    public void EvaluateJS(string js)
    {
    }

    /// <summary>No page here to take the pointer.</summary>
    public void SendInput(InputActions action, int x, int y)
    {
    }
}
