/*
 * Shows a web view over a sprite frame chosen by screen shape. OnStart picks the tall or short
 * frame animation and hides the frame. OpenWindow shows the frame, marks the window Opened, and
 * creates a web view helper to load a page. CloseWebView hides the web view through that helper.
 */
using System;
using UnityEngine;

public class ShopOshiraseWindowRoot : LocalMono
{
    public SsSprite ViewBase;
    public SsAnimation ViewBaseTall;
    public SsAnimation ViewBaseShort;
    public int TypeIndex = 0;
    enum LocalState
    {
        None, Opened, Closed
    }
    LocalState state = LocalState.None;
    /// <summary>
    /// A new helper is created on each LoadWebView. CloseWebView reads it, so a window must have
    /// been opened first.
    /// </summary>
    UnityWebViewObjectHelper helper;
    public System.Action<string> CallbackFromWebView = (string msg) => { };

    public System.Action OnWindowClosed = () => { };
    public GameObject webViewTarget;
    public bool MouseProc(Vector3 pos)
    {
        if (state != LocalState.Opened)
        {
            return false;
        }
        return false;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        state = LocalState.None;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The frame animation is chosen before the frame is hidden; OpenWindow shows it again
        // later.
        if (ScreenExt.IsTallScreen())
        {
            ViewBase.Animation = ViewBaseTall;
        } else
        {
            ViewBase.Animation = ViewBaseShort;
        }
        ViewBase.gameObject.SetActive(false);
    }

    void callBack(string message)
    {
        Debug.Log(message);
        CallbackFromWebView(message);
    }

    public void OpenWindow(string url)
    {
        state = LocalState.Opened;
        ViewBase.gameObject.SetActive(true);
        LssProc.SetRendererEnable(ViewBase, true);
        LoadWebView(url);
    }

    public void CloseWebView()
    {
        helper.SetWebViewVisiblity(false);
    }

    public void LoadWebView(string url)
    {
        helper = new UnityWebViewObjectHelper();
        // The web view is laid out from the main camera and webViewTarget, with a mode chosen from
        // the screen resolution.
        helper.LoadWebViewWithSSAXSize(Camera.main, webViewTarget, ScreenExt.GetWebViewModeFromResolution(), @"https://download.example/Site/Shop/index.html");
    }
}
