// Stand-in for the web-view plug-in (gree unity-webview's WebViewObject) and the helper over it that the
// game names without a namespace. Nothing is shown: LoadWebViewWithSSAXSize puts a WebViewObject on the
// target object (as the plug-in does; the game destroys that component to close the view) and keeps the url,
// the layout mode and whether the view is visible.
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    public string Url { get; private set; }
    public bool Visibility { get; set; }
    public void LoadURL(string url) { Url = url; }
}

public class UnityWebViewObjectHelper
{
    /// The view's size and place on screen, named after the screen layouts the game picks from.
    public enum InnerWebViewMode { Setting36_10or16, Sharing4_3, Share36_6 }

    public WebViewObject WebView { get; private set; }
    public InnerWebViewMode Mode { get; private set; }
    public string Url { get { return WebView == null ? null : WebView.Url; } }
    public bool IsVisible { get { return WebView != null && WebView.Visibility; } }

    public void LoadWebViewWithSSAXSize(Camera camera, GameObject target, InnerWebViewMode mode, string url)
    {
        Mode = mode;
        WebView = target.GetComponent<WebViewObject>();
        if (WebView == null) WebView = target.AddComponent<WebViewObject>();
        WebView.LoadURL(url);
        WebView.Visibility = true;
    }

    public void SetWebViewVisiblity(bool visible)
    {
        if (WebView != null) WebView.Visibility = visible;
    }
}
