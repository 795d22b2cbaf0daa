/*
 * A pop-up text-input dialog driven by a sprite animation. OpenDialog plays the open animation
 * before showing the prompt and input field, and CloseDialog plays it backwards before hiding.
 * Taps on the close and OK buttons blink the button, then call the OnClosePressed or OnOKPressed
 * handler.
 */
using System;
using UnityEngine;

public class UserTextInputDialogRoot : LocalMono {
    public System.Action OnClosePressed = () => { };
    public System.Action OnOKPressed = () => { };
    
    public SsSprite MainSprite;
    public TextMesh DisplayPrompt;
    public GameObject CanvasRoot;
    public UnityEngine.UI.InputField UserInput;

    /// <summary>
    /// Cleared by OpenDialog, so a dialog opened before Start is not hidden by Start.
    /// </summary>
    bool disableMeOnStart = false;
    
    protected override void OnAwake() {
        base.OnAwake();
        disableMeOnStart = true;
        state = LocalState.None;
    }

    protected override void OnStart() {
        base.OnStart();
        if (disableMeOnStart == true) {
            MainSprite.gameObject.SetActive(false);
            DisplayPrompt.gameObject.SetActive(false);
            CanvasRoot.gameObject.SetActive(false);
        }
    }

    public void OpenDialog(string prompt, Action OnWindowOpened) {
        // Repeated calls while the open animation runs are ignored.
        if (state == LocalState.Opening) {
            return;
        }

        state = LocalState.Opening;

        disableMeOnStart = false;
        MainSprite.gameObject.SetActive(true);
        LssProc.PlayOnce(MainSprite, () => {
            DisplayPrompt.gameObject.SetActive(true);
            DisplayPrompt.text = prompt;
            CanvasRoot.gameObject.SetActive(true);
            // The callback runs before state becomes Opened.
            OnWindowOpened();
            state = LocalState.Opened;
        });
    }

    public void CloseDialog(Action OnClosed) {
        state = LocalState.None;

        DisplayPrompt.gameObject.SetActive(false);
        CanvasRoot.gameObject.SetActive(false);

        // Plays the animation backwards from its last frame; OnClosed runs after it ends and the
        // sprite is hidden.
        MainSprite.AnimFrame = MainSprite.EndFrame;
        MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        MainSprite.AnimationFinished = (sss) => {
            MainSprite.gameObject.SetActive(false);
            OnClosed();
        };
        MainSprite.Play();
    }

    public bool MouseProc(Vector3 pos) {
        // Input is refused in None, which covers the closed dialog and the blink of a pressed
        // button, so one press cannot fire twice.
        if (state == LocalState.None) {
            return false;
        }

        if (MainSprite.CheckPointForInput(pos, "bt_close")) {
            state = LocalState.None;
            LssProc.BlinkSprite(MainSprite, this, "bt_close_on", false, () => {
                state = LocalState.Opened;
                OnClosePressed();
            });
            return true;
        }

        if (MainSprite.CheckPointForInput(pos, "bt_ok")) {
            okProcess();
            return true;
        }

        return false;
    }

    void okProcess() {
        state = LocalState.None;
        LssProc.BlinkSprite(MainSprite, this, "bt_ok", false, () => {
            state = LocalState.Opened;
            OnOKPressed();
        });
    }

    /// <summary>
    /// The back key acts as OK, not as close.
    /// </summary>
    public void BackKeyProcess() {
        okProcess();
    }

    enum LocalState { None, Opening, Opened }
    LocalState state = LocalState.None;
}
