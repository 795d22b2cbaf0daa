/*
 * A notice window with a title, a close button and a frame around an embedded web view. OnStart
 * picks the title strip by TypeIndex and the tall or short frame by screen ratio. OpenWindow shows
 * all three sprites and loads the URL in a layout mode chosen by the same ratio test. Taps count
 * only while the state is Opened. Closing blinks the button, destroys the WebViewObject on
 * webViewTarget, hides the sprites and raises OnWindowClosed.
 */
using System;
using UnityEngine;

public class OshiraseWindowRoot : LocalMono
{
    public GameObject webViewTarget;
    public SsSprite MainSprite;
    public SsSprite CloseButton;
    public SsSprite ViewBase;
    public SsAnimation ViewBaseTall;
    public SsAnimation ViewBaseShort;
    public int       TypeIndex;
    
    private LocalState state;
	protected UnityWebViewObjectHelper helper;


	public Action<String> CallbackFromWebView = delegate(string msg){};
    public Action OnWindowClosed    = delegate (){};

    private void closeProcess()
    {
        this.state = LocalState.None;
		// The state stays None during the blink, so MouseProc cannot start a second close.
		LssProc.BlinkSpritesForUI (CloseButton, this, new string[]{"part 1", "part 2", "icon"}, () => {
			this.state = LocalState.Closed;
			AudioMaster.ThisInstance.PlayWav( AudioMaster.SEId.SE02 );

			// Removing the component tears down the web view; the next OpenWindow creates a new
			// helper.
			UnityEngine.Object.Destroy(webViewTarget.GetComponent<WebViewObject>());
			this.MainSprite.gameObject.SetActive(false);
			this.CloseButton.gameObject.SetActive(false);
			this.ViewBase.gameObject.SetActive(false);
			
			this.OnWindowClosed();
		});
    }

    public void BackKeyProcess()
    {
        this.closeProcess();
    }
    

    public bool MouseProc(Vector3 pos)
    {
        if (this.state != LocalState.Opened)
        {
            return false;
        }
        if (this.CloseButton.CheckPointForInput(pos))
        {
            this.closeProcess();

            return true;
        }

        return false;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        this.state = LocalState.None;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Titles are 48-pixel rows stacked in one strip 352 wide. For example, TypeIndex 2 selects
        // rows 96 to 144.
        MainSprite.SetPictAreaTemporary("title", 0, this.TypeIndex * 48, 352, (this.TypeIndex + 1) * 48);
        
        this.MainSprite.gameObject.SetActive(false);
        this.CloseButton.gameObject.SetActive(false);

		// The frame and the web view mode come from the same ratio test, so they match.
		if (ScreenExt.IsTallScreen ()) {
			this.ViewBase.Animation = this.ViewBaseTall;
		}else {
			this.ViewBase.Animation = this.ViewBaseShort;
		}

        this.ViewBase.gameObject.SetActive(false);
    }
    
    
    private void callBack(string message){
        Debug.Log (message);
        CallbackFromWebView (message);
    }   

    public void OpenWindow(string url)
    {
        this.state = LocalState.Opened;
        // helper is created only here, so LoadWebView must run after OpenWindow.
        helper = new UnityWebViewObjectHelper();
        
        this.MainSprite.gameObject.SetActive(true);
		LssProc.SetRendererEnable (this.MainSprite, true);
        this.CloseButton.gameObject.SetActive(true);
		LssProc.SetRendererEnable (this.CloseButton, true);
        this.ViewBase.gameObject.SetActive(true);
		LssProc.SetRendererEnable (this.ViewBase, true);

        LoadWebView(url);
    }
    

    public void LoadWebView(string url){
        helper.LoadWebViewWithSSAXSize(Camera.main,webViewTarget,
		   ScreenExt.GetWebViewModeFromResolution(),url);
    }


    private enum LocalState
    {
        None,
        Opened,
        Closed
    }


}
