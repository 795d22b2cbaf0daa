/*
 * Runs a sound settings window whose SE and BGM buttons switch each channel fully on or off. The
 * choice is stored in PlayerPrefs cursor keys, where 0 means off and any other value means on.
 * StartWindow snapshots the stored cursors, each toggle takes effect at once, and CloseWindow
 * reapplies the snapshot. OK re-reads the snapshot first, so it keeps the changes, while close and
 * back discard them. The state field is Opened only while clicks are taken; it is None while
 * closed and during each button blink.
 */
using UnityEngine;

public class SoundMenuRootComponent : LocalMono {
	private const int cursorMax = 154;

	private enum LocalState {
		None,
		Opened,
	}

	public SsSprite MainWindow;
	/// <summary>
	/// Cursor snapshots from StartWindow or the last OK; CloseWindow rolls both channels back to
	/// these.
	/// </summary>
	private int initSEVolCursor;
	private int initBgmVolCursor;
	private LocalState state = LocalState.None;

	//////////////////////////////////////////
	// Callbacks
	//////////////////////////////////////////
	public System.Action OnWindowClosed = () => {
	};


	//////////////////////
	// action
	//////////////////////
	private void closeProcess () {
		// Close runs only from Opened; setting None first stops a second close or any other click
		// while the button blinks.
		if (state == LocalState.None) {
			return;
		}
		state = LocalState.None;
		LssProc.BlinkSprite (MainWindow, this, "bt_close_on", false, () => {
			state = LocalState.None;
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
			CloseWindow (() => {
				OnWindowClosed ();
			});
		});
	}

	public void BackKeyProcess () {
		closeProcess ();
	}

	/// <summary>
	/// Acts on the first button hit at v3 and returns false on every path, so the result can't tell
	/// the caller whether a button was hit.
	/// </summary>
	public bool MouseProc (Vector3 v3) {
		if (state == LocalState.None) {
			return false;
		}

		if (MainWindow.CheckPointForInput (v3, "bt_se_on")) {
			// Input is locked for the blink and reopened in its callback, so clicks during the
			// blink are dropped.
			state = LocalState.None;
			LssProc.BlinkSprite (MainWindow, this, "bt_se_on", false, () => {
				state = LocalState.Opened;

				AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);

				// Reads the stored cursor, not the sprite: with the default 1, SE goes off and
				// ChangeSEButtonSprite(false) writes 0, so the next click takes the else branch
				// and restores 1.
				int cursor = PlayerPrefs.GetInt (BCPPKeys.SEVolumeCursor, 1);
				if (cursor != 0) {
					AudioMaster.SetConfigSeVolume (0);
					ChangeSEButtonSprite (false);
				} else {
					AudioMaster.SetConfigSeVolume (1);
					ChangeSEButtonSprite (true);
				}
			});
		} else if (MainWindow.CheckPointForInput (v3, "bt_bgm_on")) {
			state = LocalState.None;
			LssProc.BlinkSprite (MainWindow, this, "bt_bgm_on", false, () => {
				state = LocalState.Opened;

				AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);

				int cursor = PlayerPrefs.GetInt (BCPPKeys.BGMVolumeCursor, 1);
				// The same flip for BGM also mutes or unmutes the jingle source and its cursor, so
				// jingles follow the BGM setting.
				if (cursor != 0) {
					HSDLocalScene.PersistentSingleton.BgmComponent.SetBGMVolume (0);
					HSDLocalScene.PersistentSingleton.JingleAudioSource.volume = 0;
					PlayerPrefs.SetInt (BCPPKeys.JingleVolumeCursor, 0);
					ChangeBGMButtonSprite (false);
				} else {
					HSDLocalScene.PersistentSingleton.BgmComponent.SetBGMVolume (1);
					HSDLocalScene.PersistentSingleton.JingleAudioSource.volume = 1;
					PlayerPrefs.SetInt (BCPPKeys.JingleVolumeCursor, 1);
					ChangeBGMButtonSprite (true);
				}
			});
		} else if (MainWindow.CheckPointForInput (v3, "bt_ok")) {
			print ("7");
			state = LocalState.None;
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
			LssProc.BlinkSprite (MainWindow, this, "bt_ok", false, () => {
				state = LocalState.None;

				// Re-snapshotting here makes the rollback in CloseWindow keep the current toggles;
				// close and back skip this step and revert.
				initSEVolCursor = PlayerPrefs.GetInt (BCPPKeys.SEVolumeCursor, 1);
				initBgmVolCursor = PlayerPrefs.GetInt (BCPPKeys.BGMVolumeCursor, 1);

				Debug.Log ("initSEVolCursor = " + initSEVolCursor);
				Debug.Log ("initBgmVolCursor = " + initBgmVolCursor);

				CloseWindow (() => {
					OnWindowClosed ();
				});
			});
		} else if (MainWindow.CheckPointForInput (v3, "bt_default")) {
			print ("8");
			// Defaults apply before the blink and state is left unchanged, so the window stays
			// open and clickable.
			setDefault ();
			LssProc.BlinkSprite (MainWindow, this, "bt_default", false, () => {
				AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
			});
		} else if (MainWindow.CheckPointForInput (v3, "bt_close")) {
			print ("9");
			closeProcess ();
		}
		return false;
	}

	private void setDefault () {
		AudioMaster.SetConfigSeVolume (1);
		AudioMaster.SetConfigBgmVolume (1);
		ChangeBGMButtonSprite (true);
		ChangeSEButtonSprite (true);
	}

	//////////////////////////////////////////
	// on/off animation
	//////////////////////////////////////////

	private void openWindowCore (System.Action onWindowOpened) {
		LssProc.SetGameObjectActive (MainWindow, true);

		MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
		MainWindow.AnimFrame = 0;
		MainWindow.PlayCount = 1;
		MainWindow.AnimationFinished = (sss) => {
			onWindowOpened ();
			LssProc.ReleaseOnfinished (MainWindow);
		};
		MainWindow.Play ();
	}

	public void StartWindow (System.Action onWindowOpened) {
		// Opened is set before the open animation ends, so clicks are taken while the window is
		// still opening.
		state = LocalState.Opened;
		openWindowCore (onWindowOpened);

		// Missing keys default to 1 (on); the sprite helpers write the value back, so both keys
		// exist after opening.
		initSEVolCursor = PlayerPrefs.GetInt (BCPPKeys.SEVolumeCursor, 1);
		if (initSEVolCursor == 0) {
			ChangeSEButtonSprite (false);
		} else {
			ChangeSEButtonSprite (true);
		}
		initBgmVolCursor = PlayerPrefs.GetInt (BCPPKeys.BGMVolumeCursor, 1);
		if (initBgmVolCursor == 0) {
			ChangeBGMButtonSprite (false);
		} else {
			ChangeBGMButtonSprite (true);
		}

		Debug.Log ("initSEVolCursor = " + initSEVolCursor);
		Debug.Log ("initBgmVolCursor = " + initBgmVolCursor);
	}

	/// <summary>
	/// Plays the open animation in reverse and calls onWindowClosed when it ends; the rollback
	/// below runs at once, not after the animation.
	/// </summary>
	public void CloseWindow (System.Action onWindowClosed) {
		MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
		MainWindow.AnimFrame = MainWindow.Animation.EndFrame;
		MainWindow.PlayCount = 1;
		MainWindow.AnimationFinished = (sss) => {
			LssProc.SetGameObjectActive (MainWindow, false);
			onWindowClosed ();
			LssProc.ReleaseOnfinished (MainWindow);
		};
		MainWindow.Play ();

		Debug.Log ("initSEVolCursor = " + initSEVolCursor);
		Debug.Log ("initBgmVolCursor = " + initBgmVolCursor);
		// Example: SE was on at StartWindow and the player turned it off; initSEVolCursor is 1, so
		// SE volume and cursor return to 1.
		if (initSEVolCursor == 0) {
			AudioMaster.SetConfigSeVolume (0);
			ChangeSEButtonSprite (false);
		} else {
			AudioMaster.SetConfigSeVolume (1);
			ChangeSEButtonSprite (true);
		}
		if (initBgmVolCursor == 0) {
			HSDLocalScene.PersistentSingleton.BgmComponent.SetBGMVolume (0);
			HSDLocalScene.PersistentSingleton.JingleAudioSource.volume = 0;
			PlayerPrefs.SetInt (BCPPKeys.JingleVolumeCursor, 0);
			ChangeBGMButtonSprite (false);
		} else {
			HSDLocalScene.PersistentSingleton.BgmComponent.SetBGMVolume (1);
			HSDLocalScene.PersistentSingleton.JingleAudioSource.volume = 1;
			PlayerPrefs.SetInt (BCPPKeys.JingleVolumeCursor, 1);
			ChangeBGMButtonSprite (true);
		}
	}

	/// <summary>
	/// Swaps the picture region of bt_bgm_on between the on and off images and stores the matching
	/// cursor; it changes no volume itself.
	/// </summary>
	private void ChangeBGMButtonSprite (bool b) {
		if (b) {
			MainWindow.SetPictAreaTemporary ("bt_bgm_on", 464, 512);
			PlayerPrefs.SetInt (BCPPKeys.BGMVolumeCursor, 1);
		} else {
			MainWindow.SetPictAreaTemporary ("bt_bgm_on", 464, 576);
			PlayerPrefs.SetInt (BCPPKeys.BGMVolumeCursor, 0);
		}
	}

	private void ChangeSEButtonSprite (bool b) {
		if (b) {
			MainWindow.SetPictAreaTemporary ("bt_se_on", 464, 512);
			PlayerPrefs.SetInt (BCPPKeys.SEVolumeCursor, 1);
		} else {
			MainWindow.SetPictAreaTemporary ("bt_se_on", 464, 576);
			PlayerPrefs.SetInt (BCPPKeys.SEVolumeCursor, 0);
		}
	}
}
