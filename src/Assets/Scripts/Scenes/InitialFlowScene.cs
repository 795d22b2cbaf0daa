/*
 * Runs the terms-of-use flow. After a special fade-in, lState sends back-key and mouse input to
 * one of three targets: Oshirase, the quit confirmation Window01 or the notice Window02. The check
 * box toggles isCheck. Agreeing while it is set stores the EULA flag and fades to user name entry;
 * otherwise Window02 asks the user to tick the box. While a dialog is up, the web view and
 * WebViewTarget are hidden, and they come back when it closes.
 */
using UnityEngine;

public class InitialFlowScene : HSDLocalScene {

    private enum LocalState
    {
        None,
        MenuPlaying,
        Window01Active,
        Window02Active,
    }

    public Window01Component Window01;
    public GameObject WebViewTarget;
    public Window02Component Window02;
    public InitialFlowOshiraseWindowRoot Oshirase;

    public CommonFader Fader;

    private LocalState lState;

    /// <summary>
    /// Makes OpenWindow run only on the first MenuPlaying frame, even though MenuPlaying is
    /// re-entered after every dialog.
    /// </summary>
    private bool IsShowingOshirase;

    public UICanvasFader CanvasFader;

    private bool isCheck;

    protected override void OnAwake()
    {
        base.OnAwake();

        IsShowingOshirase = false;

        lState = LocalState.None;
        
        // Sets None so no input is routed while Window01 starts; its start callback then enables
        // Window01Active.
        Oshirase.OnExitButtonTapped = delegate
        {               
            Oshirase.SetActiveWebView(false);
            WebViewTarget.SetActive(false);

            Fader.PlayHalfBlack();
            lState = LocalState.None;

            // Reassigned on every exit tap, replacing the previous handlers.
            Window01.OnCanceled = delegate
                {
                    // Returns to MenuPlaying without reopening the page, because IsShowingOshirase
                    // stays true.
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    lState = LocalState.MenuPlaying;
                    Oshirase.SetActiveWebView(true);
                    WebViewTarget.SetActive(true);
                };

            Window01.OnSubmitted = delegate
                {
                    Application.Quit();
                };

            Window01.SetActiveAndStart("アプリを終了してよろしいですか？", delegate
            {
                lState = LocalState.Window01Active;
            });
        };

        Oshirase.OnAgreeButtonTapped = delegate
        {
            Oshirase.SetActiveWebView(false);
            WebViewTarget.SetActive(false);

            Fader.PlayHalfBlack();
            lState = LocalState.None;
            // isCheck follows the check box through OnAgreeCheckBox; the flow moves on only when
            // it is true.
            if (isCheck)
            {
                // Records acceptance under BCPPKeys.EULA before leaving the scene.
                PlayerPrefs.SetInt(BCPPKeys.EULA, 1);

                Oshirase.SetActiveWebView(false);
                WebViewTarget.SetActive(false);

                Fader.PlayFadeOut(() =>
                {
                    LoadLevel(ScenesDefinition.SceneUserNameEntryName);
                });
            }
            else
            {
                // Closing the notice restores MenuPlaying and the web view, so the user can tick
                // the box and tap agree again.
                Window02.OnWindowClosed = () =>
                {
                    LocalMonoExt.SetGameObjectActive(Fader, false);

                    lState = LocalState.MenuPlaying;
                    Oshirase.SetActiveWebView(true);
                    WebViewTarget.SetActive(true);
                };

                string message = "ゲームを開始するには\n規約の内容を確認してから\nチェックボックスに\nチェックをつけてください。";

                // Hides the web view again once the window has started, then gives it input.
                Window02.SetActiveAndStart(message, () =>
                {
                    WebViewTarget.SetActive(false);
                    Oshirase.SetActiveWebView(false);

                    lState = LocalState.Window02Active;
                });
            }
        };
        
        // Flips the on-screen box and isCheck together so they stay in step; isCheck starts false.
        Oshirase.OnAgreeCheckBox = delegate
        {
            if (isCheck == false)
            {
                Oshirase.SetCheckBoxValue(true);
                isCheck = true;
            }
            else
            {
                Oshirase.SetCheckBoxValue(false);
                isCheck = false;
            }
        };
    }

    /// <summary>
    /// Both dialogs start hidden and the fader starts fully black. Input stays off until the
    /// special fade-in sets MenuPlaying.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();

        lState = LocalState.None;

        LocalMonoExt.SetGameObjectActive(Window01, false);
        LocalMonoExt.SetGameObjectActive(Window02, false);

        LocalMonoExt.SetGameObjectActive(Fader, true);
        Fader.SetFullBlack();
        Fader.PlayFadeInSpecial(() =>
            {
                lState = LocalState.MenuPlaying;
            });
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (lState)
        {
            case LocalState.MenuPlaying:
                if (IsShowingOshirase == false)
                {
                    IsShowingOshirase = true;
                    Oshirase.OpenWindow("http://www.yahoo.co.jp/");
                }

                // A back-key press takes priority; mouse presses are handled only on frames
                // without one.
                if (InputExt.IfBackKeyProcess())
                {
                    Oshirase.BackKeyProcess();
                }
                else
                {
                    InputExt.MouseProcessIfDown(Camera.main, Oshirase.MouseProc);
                }
                break;
            case LocalState.Window01Active:
                if (InputExt.IfBackKeyProcess())
                {
                    Window01.BackKeyProcess();
                }
                else
                {
                    InputExt.MouseProcessIfDown(Camera.main, Window01.MouseProc);
                }
                break;
            case LocalState.Window02Active:
                if (InputExt.IfBackKeyProcess())
                {
                    Window02.BackKeyProcess();
                }
                else
                {
                    InputExt.MouseProcessIfDown(Camera.main, Window02.MouseProc);
                }
                break;
        }
    }
}
