/*
 * Runs a confirm dialog with a submit part and a close button. Either choice hides the text,
 * blinks the pressed parts, plays the open animation in reverse, deactivates the window and then
 * fires OnSubmitted or OnCanceled. State is set to None first, so each choice is taken once.
 * PushPositionZ and PopPositionZ save and restore positions on a stack and must be called in
 * pairs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Window03Component : LocalMono {
	private enum LocalState {
		None,
		Opened,
	}

	public SsSprite WindowSprite;
	public TextMesh WindowText;
	private LocalState state = LocalState.None;

	private Stack<Vector3> pushPositions = new Stack<Vector3> ();

	//////////////////////////////////////////
	// Callbacks
	//////////////////////////////////////////
	public System.Action OnCanceled = () => {
	};
	public System.Action OnSubmitted = () => {
	};

	protected override void OnAwake () {
		base.OnAwake ();
	}

	//////////////////////
	// action
	//////////////////////
	public void SetActiveAndStart (string text, System.Action OnWindowOpened) {
		gameObject.SetActive (true);
		WindowSprite.gameObject.SetActive (true);

		WindowText.gameObject.SetActive (false);
		// The text is set now but shown only after the open animation, and after the caller's
		// callback has run.
		WindowText.text = text;
		WindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
		WindowSprite.AnimFrame = WindowSprite.StartFrame;
		WindowSprite.PlayCount = 1;
		WindowSprite.AnimationFinished = (sss) => {
			OnWindowOpened ();
			WindowText.gameObject.SetActive (true);
		};
		WindowSprite.Play ();
		state = LocalState.Opened;
	}


	public void BackKeyProcess () {
		if (state != LocalState.Opened) {
			return;
		}
		closeProcess ();
	}

	private void closeProcess () {
		state = LocalState.None;

		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);
		WindowText.gameObject.SetActive (false);
		// Blinks bt_close_on even though the click is tested on bt_close.
		LssProc.BlinkSprite (WindowSprite, this, "bt_close_on", false, () => {
			WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
			WindowSprite.AnimFrame = WindowSprite.EndFrame;
			WindowSprite.PlayCount = 1;
			WindowSprite.AnimationFinished = (s) => {
				LssProc.ReleaseOnfinished (WindowSprite);
				gameObject.SetActive (false);
				WindowSprite.gameObject.SetActive (false);
				WindowText.gameObject.SetActive (false);
				OnCanceled ();
			};
			WindowSprite.Play ();
		});
	}



	public bool MouseProc (Vector3 v) {
		if (state != LocalState.Opened) {
			return false;
		}

		if (WindowSprite.CheckPointForInput (v, "bt_close")) {
			closeProcess ();
			return true;
		} else if (WindowSprite.CheckPointForInput (v, "text_bt01")) {
			state = LocalState.None;
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);

			WindowText.gameObject.SetActive (false);
			

			// The submit blink covers text_bt01 along with three more parts; the close animation
			// starts only after it.
			LssProc.BlinkSpritesForUI (WindowSprite, this, new string[] { "text_bt01", "part 3 (1)", "part 1 (1)", "part 2 (1)" }, () => {

				WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
				WindowSprite.AnimFrame = WindowSprite.EndFrame;
				WindowSprite.PlayCount = 1;
				WindowSprite.AnimationFinished = (s) => {
					LssProc.ReleaseOnfinished (WindowSprite);
					gameObject.SetActive (false);
					WindowSprite.gameObject.SetActive (false);
					WindowText.gameObject.SetActive (false);
					OnSubmitted ();
				};
				WindowSprite.Play ();
			});


			return true;
		}
		return false;
	}

	/// <summary>
	/// 他のGameObjectのz座標＋指定分のzまで、このComponentの持つGameObjectを移動する
	/// </summary>
	public void PushPositionZ (Component c, float zOffset) {
		// The full position is saved, so PopPositionZ restores x and y as well. Example: c at z 10
		// with zOffset -1 moves this object to z 9.
		pushPositions.Push (transform.position);
		float goz = c.transform.position.z + zOffset;
		var v = transform.position;
		v.z = goz;
		transform.position = v;
	}
	public void PopPositionZ () {
		// Stack<T>.Pop throws InvalidOperationException when no push is pending.
		transform.position = pushPositions.Pop ();
	}
}
