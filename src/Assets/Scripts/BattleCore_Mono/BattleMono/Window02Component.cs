/*
 * Shows a message window that opens with an animation, shows its text once open, and closes from
 * its OK button or the back key. Clicks are taken only in Opened, which SetActiveAndStart sets as
 * the open animation starts. Closing fires OnWindowCloseClicked as the close animation starts and
 * OnWindowClosed when it ends.
 */
using UnityEngine;

public class Window02Component : LocalMono {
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
	/// <summary>
	/// Called when the close animation of the window has finished.
	/// </summary>
	public System.Action OnWindowClosed = () => {
	};

	//////////////////////
	// action
	//////////////////////
	public void SetActiveAndStart (string txt, System.Action onWindowsOpened) {
		gameObject.SetActive (true);
		MainSprite.gameObject.SetActive (true);
		WindowText.gameObject.SetActive (false);
		MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		MainSprite.AnimFrame = MainSprite.StartFrame;
		MainSprite.PlayCount = 1;
		// The text is assigned only here, so it appears after the open animation.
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
			// The handler replaces itself with an empty one, so a later play of the sprite won't
			// repeat the close.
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

		if (MainSprite.CheckPointForInput (v, "bt_ok")) {
			closeProcess ();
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

	/// <summary>
	/// Has no state check of its own; MouseProc and BackKeyProcess hold the Opened guard.
	/// </summary>
	public void closeProcess () {
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
		state = LocalState.None;
		LssProc.BlinkSprite (MainSprite, this, "bt_ok", false, () => {
			state = LocalState.None;
			closeWindow ();
			OnWindowCloseClicked ();
		});
	}
}
