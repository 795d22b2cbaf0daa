/*
 * Shows a text window by playing its sprite animation forwards and revealing the text when the
 * animation ends. It closes again by playing the animation backwards after the close or OK part is
 * tapped. SetActiveAndStartWithSSA swaps in another animation before running the same opening
 * steps. The private state is set to Opened as soon as playback starts and back to None at the
 * start of each close, which is what MouseProc checks before hit-testing. OnSubmitted or
 * OnCanceled is called once the reverse animation finishes.
 */
using UnityEngine;
using UniRx;


/// <summary>
/// 体験版説明ウィンドウのコンポーネントスクリプト
/// </summary>
public class Window08Component : LocalMono
{
    public SsSprite WindowSprite;
    public TextMesh WindowText;
    public System.Action OnCanceled = () => { };
    public System.Action OnSubmitted = () => { };
    LocalState state;

    enum LocalState
    {
        None = 0,
        Opened = 1,
    }

    public void SetActiveAndStartWithSSA(SsAnimation ssa, string text, System.Action OnWindowOpened)
    {
        // The animation must be replaced before SetActiveAndStart, which reads its StartFrame for
        // the opening playback.
        WindowSprite.Animation = ssa;
        SetActiveAndStart(text, OnWindowOpened);
    }

    public void SetActiveAndStart(string text, System.Action OnWindowOpened)
    {
        this.gameObject.SetActive(true);
        this.WindowSprite.gameObject.SetActive(true);
        LssProc.SetRendererEnable(WindowSprite, true);
        // The text renderer stays off during the opening animation and is turned on in the finish
        // handler, together with the text.
        WindowText.SetRendererEnable(false);
        WindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
        WindowSprite.AnimFrame = WindowSprite.StartFrame;
        WindowSprite.PlayCount = 1;
        WindowSprite.AnimationFinished = sss =>
        {
            this.WindowText.gameObject.SetActive(true);
            WindowText.SetRendererEnable(true);
            WindowText.text = text;
            OnWindowOpened();
        };
        WindowSprite.Play();
        // Set right after Play, so taps are accepted while the window is still opening.
        this.state = Window08Component.LocalState.Opened;

    }

    public bool MouseProc(Vector3 v)
    {
        if (this.state != LocalState.Opened) { return false; }
        if (WindowSprite.CheckPointForInput(v, "bt_close"))
        {
            closeProcess();
            return true;
        }
        else if (WindowSprite.CheckPointForInput(v, "bt_ok"))
        {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            this.state = LocalState.None;
            this.WindowText.gameObject.SetActive(false);
            // These parts blink together as the OK feedback before the window closes.
            string[] spritenames = new string[] { "bt_ok", "ms_100", "ms_10", "ms_1" };
            LssProc.BlinkSpritesForUI(WindowSprite, this, spritenames, () =>
            {

                WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                WindowSprite.AnimFrame = WindowSprite.EndFrame;
                WindowSprite.PlayCount = 1;
                WindowSprite.AnimationFinished = s =>
                {
                    LssProc.ReleaseOnfinished(WindowSprite);
                    gameObject.SetActive(false);
                    this.WindowSprite.gameObject.SetActive(false);
                    OnSubmitted();
                };
                WindowSprite.Play();
            });
            return true;
        }
        else { return false; }
    }

    // -----------------------------
    // ハードウェアバックキー
    // -----------------------------
    public void BackKeyProcess()
    {
        closeProcess();
    }

    /// <summary>
    /// Public, so other code can close the window directly; like BackKeyProcess, it does not look
    /// at state.
    /// </summary>
    public void closeProcess()
    {
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
        this.state = LocalState.None;
        // The text is hidden before the blink, so only the frame animates backwards.
        this.WindowText.gameObject.SetActive(false);
        LssProc.BlinkSprite(WindowSprite, this, "bt_close_on", false, () =>
        {
            WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            WindowSprite.AnimFrame = WindowSprite.EndFrame;
            WindowSprite.PlayCount = 1;
            WindowSprite.AnimationFinished = s =>
            {
                LssProc.ReleaseOnfinished(WindowSprite);
                gameObject.SetActive(false);
                this.WindowSprite.gameObject.SetActive(false);
                OnCanceled();
            };
            WindowSprite.Play();
        });
    }
}
