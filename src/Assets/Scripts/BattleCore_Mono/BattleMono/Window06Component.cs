/*
 * Shows an item confirm window with close, shop and sell buttons. Shop and sell blink and then
 * hand off to a WaitingScene loader, while close or back plays the close animation. The text
 * appears after the open animation; OnWindowCloseClicked fires as the close animation starts and
 * OnWindowClosed when it ends.
 */
using UnityEngine;

/// <summary>
/// item_confirm02 
/// </summary>
public class Window06Component : LocalMono {
	private enum LocalState {
		None,
		Opened,
	}

	public SsSprite MainSprite;
	public TextMesh WindowText;
	private LocalState state = LocalState.None;

	//////////////////////////////////////////
	// Callbacks
	//////////////////////////////////////////
	public System.Action OnWindowCloseClicked = () => {
	};
	public System.Action OnWindowClosed = () => {
	};

	public void SetActiveAndStart (string txt, System.Action onWindowsOpened) {
		gameObject.SetActive (true);
		MainSprite.gameObject.SetActive (true);
		WindowText.gameObject.SetActive (false);
		MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		MainSprite.AnimFrame = MainSprite.StartFrame;
		MainSprite.PlayCount = 1;
		MainSprite.AnimationFinished = (sss) => {
			WindowText.gameObject.SetActive (true);
			WindowText.text = txt;
			onWindowsOpened ();
		};
		MainSprite.Play ();
		state = LocalState.Opened;
	}

	private void closeWindow () {
		WindowText.gameObject.SetActive (false);
		MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		MainSprite.AnimFrame = MainSprite.EndFrame;
		MainSprite.PlayCount = 1;
		MainSprite.AnimationFinished = (s) => {
			// Clears its own handler so a later play of the sprite won't repeat the close.
			MainSprite.AnimationFinished = (ss) => {
			};
			MainSprite.gameObject.SetActive (false);
			OnWindowClosed ();
		};
		MainSprite.Play ();
	}



	public bool MouseProc (Vector3 v) {
		if (state != LocalState.Opened) {
			return false;
		}

		if (MainSprite.CheckPointForInput (v, "bt_close")) {
			closeProcess ();
			return true;
		} else if (MainSprite.CheckPointForInput (v, "bt_shop")) {
			// State stays Opened during the shop and sell blinks, unlike close.
			LssProc.BlinkSprite (MainSprite, this, "bt_shop", false, () => {
				WaitingScene.LoadWaitSceneForShopItem ();
			});
			return true;
		} else if (MainSprite.CheckPointForInput (v, "bt_sell")) {
			LssProc.BlinkSprite (MainSprite, this, "bt_sell", false, () => {
				WaitingScene.LoadWaitSceneForPrepare ();
			});
			return true;
		}
		return false;
	}

	public void BackKeyProcess () {
		if (state != LocalState.Opened) {
			return;
		}
		closeProcess ();
	}

	public void closeProcess () {
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
		state = LocalState.None;
		// Blinks bt_close_on while MouseProc tests bt_close; the Opened guard lives in MouseProc
		// and BackKeyProcess, not here.
		LssProc.BlinkSprite (MainSprite, this, "bt_close_on", false, () => {
			state = LocalState.None;
			closeWindow ();
			OnWindowCloseClicked ();
		});
	}
}
