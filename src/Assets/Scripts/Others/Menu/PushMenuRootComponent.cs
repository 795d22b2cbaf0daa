/*
 * Runs a settings window with two on/off toggles, for push and local notifications, kept in
 * PlayerPrefs. StartWindow loads both flags, defaulting to on, draws them and plays the open
 * animation. Clicks change working copies, which reach PlayerPrefs only when OK is chosen. OK
 * saves the flags and plays the window backwards to close it. Close or the back key plays it
 * backwards without saving. While a button blinks the state is None, so MouseProc ignores further
 * input.
 */
using UnityEngine;

public class PushMenuRootComponent : LocalMono {

	enum LocalState
	{
		None, Opened,
	}

	LocalState state;
	
	public SsSprite MainWindow;

	public System.Action OnOKButton =()=>{};
	public System.Action OnCancelButton =()=>{};

	/// <summary>
	/// These hold the flags as loaded when the window opened.
	/// </summary>
	bool initPushCursorState;
	bool initLocalCursorState;

	/// <summary>
	/// These are the working flags changed by the toggles and by the default button. They are
	/// written out only on OK.
	/// </summary>
	bool dynamicPushCursorState;
	bool dynamicLocalCursorState;
	
	void closeProcess()
	{
		// A close request is ignored while the window is closed or already closing.
		if (state == LocalState.None) {
			return;
		}
		state = LocalState.None;
		LssProc.BlinkSprite(MainWindow,this,"bt_close_on",false,()=>{
			state = LocalState.None;
			processForCancel(()=>{
				
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
				OnCancelButton();
			});
		});

	}
	
	public void BackKeyProcess()
	{
		closeProcess();
	}

	public bool MouseProc ( Vector3 v3 )
	{
		if ( state == LocalState.None ) return false;
		if ( MainWindow.CheckPointForInput(v3,"bt_push_on") )
		{
			
			state = LocalState.None;
			LssProc.BlinkSprite(MainWindow,this,"bt_push_on",false,()=>{
				state = LocalState.Opened;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				dynamicPushCursorState = !dynamicPushCursorState;
				SetPushSprite(dynamicPushCursorState);
			});
			
			
		}
		else if ( MainWindow.CheckPointForInput(v3,"bt_local_push_on") )
		{
			state = LocalState.None;
			LssProc.BlinkSprite(MainWindow,this,"bt_local_push_on",false,()=>{
				state = LocalState.Opened;
				dynamicLocalCursorState = !dynamicLocalCursorState;
				SetLocalSprite(dynamicLocalCursorState);
			});
			
		}
		else if ( MainWindow.CheckPointForInput(v3,"bt_ok") )
		{
			state = LocalState.None;

			LssProc.BlinkSprite(MainWindow, this, "bt_ok", false,()=>{
				state = LocalState.None;
				processForOK(()=>{
						OnOKButton();
				});
			});
		}
		else if ( MainWindow.CheckPointForInput(v3,"bt_default") )
		{
			// Default turns both flags on without blocking input, unlike the other buttons.
			setDefault();

			LssProc.BlinkSprite(MainWindow, this, "bt_default", false,()=>{

			});
		}
		else if ( MainWindow.CheckPointForInput(v3,"bt_close") )
		{
			closeProcess();
		}
		
		return false;
	}

	void setDefault()
	{
		dynamicPushCursorState = true;
		SetPushSprite(dynamicPushCursorState);

		dynamicLocalCursorState = true;
		SetLocalSprite(dynamicLocalCursorState);
	}

	void openWindowCore( System.Action onWindowOpened )
	{
		LssProc.SetGameObjectActive(MainWindow,true);
		MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
		MainWindow.AnimFrame = 0.0f;
		MainWindow.PlayCount = 1;

		// onWindowOpened runs when the forward play ends, and the handler is then passed to
		// ReleaseOnfinished.
		MainWindow.AnimationFinished = (sss)=>{
			onWindowOpened();

			LssProc.ReleaseOnfinished(MainWindow);
		};
		MainWindow.Play();
	}

	public void StartWindow( System.Action onWindowOpened )
	{
		state = LocalState.Opened;
		openWindowCore(onWindowOpened);
		// A stored value of 1 means on, and a missing key counts as on.
		initPushCursorState = PlayerPrefs.GetInt (BCPPKeys.PushCursor, 1) == 1;
		dynamicPushCursorState = PlayerPrefs.GetInt (BCPPKeys.PushCursor, 1) == 1;
		SetPushSprite(initPushCursorState);

		initLocalCursorState = PlayerPrefs.GetInt (BCPPKeys.LocalNotificationCursor, 1) == 1;
		dynamicLocalCursorState = PlayerPrefs.GetInt (BCPPKeys.LocalNotificationCursor, 1) == 1;
		SetLocalSprite(initLocalCursorState);
	}
	void processForOK( System.Action onOK )
	{
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
		SetPush ( dynamicPushCursorState );
		SetLocal ( dynamicLocalCursorState );
		PlayerPrefs.Save();

		// Playing in reverse from the end frame runs the open animation backwards. When it ends,
		// the window is deactivated before the caller's callback runs.
		MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
		MainWindow.AnimFrame = MainWindow.Animation.EndFrame;
		MainWindow.PlayCount = 1;
		
		MainWindow.AnimationFinished = (sss)=>{
			LssProc.SetGameObjectActive(MainWindow,false);
			onOK();
			LssProc.ReleaseOnfinished(MainWindow);
		};
		MainWindow.Play();
	}

	void processForCancel( System.Action onCancel )
	{
		// The toggles are redrawn from the working flags before the close animation plays.
		SetPushSprite (dynamicPushCursorState);
		SetLocalSprite(dynamicLocalCursorState);
		MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
		MainWindow.AnimFrame = MainWindow.Animation.EndFrame;
		MainWindow.PlayCount = 1;
		
		MainWindow.AnimationFinished = (sss)=>{
			LssProc.SetGameObjectActive(MainWindow,false);
			onCancel();
			LssProc.ReleaseOnfinished(MainWindow);
		};
		MainWindow.Play();
	}

	void SetPushSprite( bool b )
	{
		// The on image comes from source Y 512 and the off image from Y 576.
		if ( b == true )
		{
			MainWindow.SetPictAreaTemporary("bt_push_on", 464, 512);
		}
		else
		{
			MainWindow.SetPictAreaTemporary("bt_push_on", 464, 576);
		}
	}

	void SetPush( bool b )
	{
		if ( b == true )
		{
			PlayerPrefs.SetInt(BCPPKeys.PushCursor,1);
		}
		else
		{
			PlayerPrefs.SetInt(BCPPKeys.PushCursor,0);
		}
	}
	void SetLocalSprite( bool b )
	{
		if ( b == true )
		{
			MainWindow.SetPictAreaTemporary("bt_local_push_on", 464, 512);
		}
		else
		{
			MainWindow.SetPictAreaTemporary("bt_local_push_on", 464, 576);
		}
	}
	void SetLocal( bool b )
	{
		if ( b == true )
		{
			PlayerPrefs.SetInt(BCPPKeys.LocalNotificationCursor,1);
		}
		else
		{
			PlayerPrefs.SetInt(BCPPKeys.LocalNotificationCursor,0);
			// Turning local notifications off also cancels notification 1.
			LocalNotificationBridge.CancelNotification(1);
		}
	}

	const int cursorMax = 154;
	
}
