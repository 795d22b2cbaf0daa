/*
 * A confirmation window with OK and close buttons, shown by a sprite animation. SetActiveAndStart
 * plays the animation forward and shows the text when it ends. OK or close plays a sound, blinks
 * the button, plays the animation backwards, hides the window and then calls OnSubmitted or
 * OnCanceled.
 */
using UnityEngine;
using System;

public class Window01Component : LocalMono {
    public System.Action OnCanceled = () => { };
    public System.Action OnSubmitted = () => { };

    public SsSprite WindowSprite;
    public TextMesh WindowText;

    /// <summary>
    /// Swaps in another animation, then opens the same way.
    /// </summary>
    public void SetActiveAndStartWithSSA(SsAnimation ssa, string text, System.Action OnWindowOpened) {
        WindowSprite.Animation = ssa;
        SetActiveAndStart(text, OnWindowOpened);
    }

    public void SetActiveAndStart(string text, Action OnWindowOpened) {
        gameObject.SetActive(true);
        WindowSprite.gameObject.SetActive(true);

        LssProc.SetRendererEnable(WindowSprite, true);
        // The text stays hidden until the open animation finishes.
        Ext.SetRendererEnable(WindowText, false);

        WindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
        WindowSprite.AnimFrame = WindowSprite.StartFrame;
        WindowSprite.PlayCount = 1;
        WindowSprite.AnimationFinished = (SsSprite sss) => {
            WindowText.gameObject.SetActive(true);
            Ext.SetRendererEnable(WindowText, true);
            WindowText.text = text;
            OnWindowOpened();
        };
        WindowSprite.Play();

        // State becomes Opened right away, so taps are accepted while the open animation is still
        // playing.
        state = LocalState.Opened;
    }

    public bool MouseProc(Vector3 v) {
        if (state != LocalState.Opened) {
            return false;
        }

        if (WindowSprite.CheckPointForInput(v, "bt_close")) {
            closeProcess();
            return true;
        }

        if (WindowSprite.CheckPointForInput(v, "bt_ok")) {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            // Setting None first blocks further taps and the back key until the window is opened
            // again.
            state = LocalState.None;
            WindowText.gameObject.SetActive(false);
            LssProc.BlinkSprite(WindowSprite, this, "bt_ok", false, () => {
                WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                WindowSprite.AnimFrame = WindowSprite.EndFrame;
                WindowSprite.PlayCount = 1;
                WindowSprite.AnimationFinished = (SsSprite s) => {
                    LssProc.ReleaseOnfinished(WindowSprite);
                    gameObject.SetActive(false);
                    WindowSprite.gameObject.SetActive(false);
                    OnSubmitted();
                };
                WindowSprite.Play();
            });

            return true;
        }

        return false;
    }

    /// <summary>
    /// The back key cancels, and only while the window is open.
    /// </summary>
    public void BackKeyProcess() {
        if (state != LocalState.Opened) {
            return;
        }
        closeProcess();
    }

    /// <summary>
    /// Has no state check of its own; MouseProc and BackKeyProcess make that check before calling
    /// it.
    /// </summary>
    public void closeProcess() {
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
        state = LocalState.None;
        WindowText.gameObject.SetActive(false);
        LssProc.BlinkSprite(WindowSprite, this, "bt_close_on", false, () => {
            WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            WindowSprite.AnimFrame = WindowSprite.EndFrame;
            WindowSprite.PlayCount = 1;
            WindowSprite.AnimationFinished = (SsSprite s) => {
                LssProc.ReleaseOnfinished(WindowSprite);
                gameObject.SetActive(false);
                WindowSprite.gameObject.SetActive(false);
                OnCanceled();
            };
            WindowSprite.Play();
        });
    }

    private enum LocalState {
        None,
        Opened,
    }
    private LocalState state = LocalState.None;
}
