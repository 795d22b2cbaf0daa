/*
 * Shows a modal message with an OK button, a Cancel button or both, and reports the press through
 * a stored callback. Each Open method sets the text, activates the canvas and lays out the
 * buttons. A single visible button is centred at x 0; two buttons are placed at x -58 and x 58.
 * DialogButtonCallback is called by the buttons with a message string. It hides the canvas and
 * then invokes the callback: in OK mode with 0, in OKCancel mode with 0 for "dialogok" and 1 for
 * anything else, and in None mode it does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class DialogCanvas : LocalMono {

	enum DialogMode{
		None,
		OK,
		OKCancel
	}

	public Text DialogText;
	public RectTransform ButtonRectOK;
	public RectTransform ButtonRectCancel;

	/// <summary>
	/// Each Open call replaces this callback, so only the most recent caller is notified.
	/// </summary>
	Action<int> buttonOKCallback;
	/// <summary>
	/// Decides how DialogButtonCallback turns a press into a result code.
	/// </summary>
	DialogMode mode;

	public void OpenDialog(String message, Action<int> onButtonOK){
		this.mode = DialogMode.OK;
		this.DialogText.text = message;
		this.buttonOKCallback = onButtonOK;
		this.gameObject.SetActive (true);
		// localPosition returns a Vector3 struct copy, so the changed copy must be assigned back
		// for the move to take effect.
		Vector3 pos = this.ButtonRectOK.localPosition;
		pos.x = 0f;
		this.ButtonRectOK.localPosition = pos;
		this.ButtonRectOK.gameObject.SetActive (true);
		this.ButtonRectCancel.gameObject.SetActive (false);
	}
	public void OpenCancelDialog(String message, Action<int> onButtonOK){
		this.mode = DialogMode.OK;
		this.DialogText.text = message;
		this.buttonOKCallback = onButtonOK;
		this.gameObject.SetActive (true);
		Vector3 pos = this.ButtonRectCancel.localPosition;
		pos.x = 0f;
		this.ButtonRectCancel.localPosition = pos;
		this.ButtonRectOK.gameObject.SetActive (false);
		this.ButtonRectCancel.gameObject.SetActive (true);
	}
	public void OpenOKCancelDialog(String message, Action<int> onButtonOK){
		this.mode = DialogMode.OKCancel;
		this.DialogText.text = message;
		this.buttonOKCallback = onButtonOK;
		this.gameObject.SetActive (true);
		Vector3 posOK = this.ButtonRectOK.localPosition;
		posOK.x = -58f;
		this.ButtonRectOK.localPosition = posOK;
		Vector3 posCAN = this.ButtonRectCancel.localPosition;
		posCAN.x = 58f;
		this.ButtonRectCancel.localPosition = posCAN;
		this.ButtonRectOK.gameObject.SetActive (true);
		this.ButtonRectCancel.gameObject.SetActive (true);
	}
	
	public void DialogButtonCallback(String message){
		switch (this.mode) {		
		case DialogMode.OK:
			// The canvas is hidden before the callback runs. A callback that opens a new dialog
			// therefore leaves it visible instead of having it hidden right after.
			this.gameObject.SetActive(false);
			this.buttonOKCallback(0);
			break;
		case DialogMode.OKCancel:
			this.gameObject.SetActive(false);
			// Any message other than "dialogok", such as a cancel button's, maps to 1.
			int x = (message == "dialogok") ? 0 : 1;
			this.buttonOKCallback(x);
			break;
		default: break;
		}
	}
}
