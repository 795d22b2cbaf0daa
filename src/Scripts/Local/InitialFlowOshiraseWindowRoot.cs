/*
 * A web page window with agree and exit buttons and an agreement check box. The caller opens it
 * with OpenWindow, then passes taps to MouseProc and the back key to BackKeyProcess. Each control
 * plays a sound, sets the state to None and reports through one of the public Action fields. The
 * check box only reports the tap; the caller shows the tick through SetCheckBoxValue.
 */
using UnityEngine;
using System;

public class InitialFlowOshiraseWindowRoot : LocalMono
{
	public GameObject webViewTarget;
	private UnityWebViewObjectHelper helper;

	public SsSprite   ViewBase;
	public SsSprite   AgreeBtn;
	public SsSprite   ExitBtn;
	public SsSprite   ACheck;
	public int        TypeIndex;
	
	private LocalState state;

	/// <summary>
	/// The callbacks default to empty delegates, so invoking one with no subscriber does nothing.
	/// </summary>
	public Action<string> CallbackFromWebView     = delegate(string msg){};
	public Action         OnExitButtonTapped      = delegate (){};
	public Action         OnAgreeButtonTapped     = delegate (){};
	public Action         OnAgreeCheckBox         = delegate (){};
	public Action         OnWindowClosed          = delegate (){};
	
	protected override void OnAwake()
	{
		base.OnAwake();
		this.state = LocalState.None;
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		this.AgreeBtn.SetPictAreaTemporary("text", 0, 32);
		this.ExitBtn. SetPictAreaTemporary("text", 168, 32 );
		// The window starts with the tick hidden.
		SetCheckBoxValue(false);
	}
	
	protected override void OnPlayerUpdate()
	{
		base.OnPlayerUpdate();
	}
	
	
	private void exitProcess()
	{
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
		this.state = LocalState.None;
		LssProc.BlinkSprite(this.ExitBtn, this, null, false, () => {
			this.OnExitButtonTapped();
		});

	}
	
	public void BackKeyProcess()
	{
		this.exitProcess(  );
	}
	
	public bool MouseProc(Vector3 v)
	{
		// Controls are tested in the order agree, exit, check box. The first hit wins, and
		// returning true tells the caller the tap was consumed.
		if (this.AgreeBtn.CheckPointForInput(v, "part 4"))
		{
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			this.state = LocalState.None;
			// OnAgreeButtonTapped fires when the blink ends, not at the moment of the tap.
			LssProc.BlinkSprite(this.AgreeBtn, this, null, false, () => {
				this.OnAgreeButtonTapped();
			});
			return true;
		}
		else if (this.ExitBtn.CheckPointForInput(v, "part 4"))
		{
			this.exitProcess(  );
			return true;
		}
		else if (this.ACheck.CheckPointForInput(v, "part 1"))
		{
				
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			this.state = LocalState.None;
			this.OnAgreeCheckBox();
			return true;
		}
		return false;
	}
	
	public void SetCheckBoxValue(bool b)
	{
		this.ACheck.SetForceVisible("check", b);
	}
	
	private void callBack(string message){
		Debug.Log (message);
		this.CallbackFromWebView (message);
	}

	public void OpenWindow(string url)
	{
		this.state = LocalState.Opened;
		this.ViewBase.gameObject.SetActive(true);
		LssProc.SetRendererEnable( this.ViewBase, true);
		LoadWebView(url);
	}

	/// <summary>
	/// helper is only assigned in LoadWebView, so call this only after OpenWindow.
	/// </summary>
	public void SetActiveWebView(bool b)
	{
		helper.SetWebViewVisiblity(b);
	}
	public void LoadWebView(string url){
		// Each load replaces the previous helper with a new one.
		helper = new UnityWebViewObjectHelper();

		helper.LoadWebViewWithSSAXSize(Camera.main, webViewTarget,
		                               UnityWebViewObjectHelper.InnerWebViewMode.Share36_6,"https://games.example/caravan/rules/terms/");
	}
	
	private enum LocalState
	{
		None,
		Opened,
		Closed
	}
}
