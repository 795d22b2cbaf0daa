/*
 * Shows a message window whose picture is loaded from an asset bundle and plays its opening
 * animation. It then reacts to taps on the close and OK parts by playing the animation backwards
 * and hiding itself. SetupAndOpen is the usual entry: it looks up a message entry by id, stores
 * the scene needed for loading, wires one finish callback to both OnSubmitted and OnCanceled, and
 * calls SetActiveAndStart. The private state gates MouseProc, so taps only count once the texture
 * has arrived and the window is Opened. Each close path drops the state back to None before
 * blinking.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

/// <summary>
/// 汎用文章ウィンドウコンポーネント
/// </summary>
public class Window04Component : LocalMono
{
    public SsSprite WindowSprite;
    public TextMesh WindowText;
    /// <summary>
    /// Both default to no-op delegates, so a close can invoke them before any caller has assigned
    /// one.
    /// </summary>
    public System.Action OnCanceled = () => { };
    public System.Action OnSubmitted = () => { };
    LocalState state;

    enum LocalState
    {
        None = 0,
        Opened = 1,
    }

    /// <summary>
    /// Must be set before SetActiveAndStart, which uses it to load the window texture.
    /// </summary>
    public HSDLocalScene ParentScene { get; set; }

    /// <summary>
    /// メッセージエントリーを与えて、ウィンドウをアクティブにして、
    /// アニメーション開始
    /// </summary>
    public void SetActiveAndStart(List<WindowMessageMaster.WindowMessageEntry> entires,System.Action OnWindowOpened)
    {
        // Only the first entry is used: its ImageId picks the texture and its WindowText fills the
        // text. The list therefore needs at least one entry, or indexing it throws.
        gameObject.SetActive(true);

        WindowSprite.gameObject.SetActive(true);
        // The sprite is set to frame 0, paused and redrawn, so the window shows its first frame
        // while the texture loads.
        WindowSprite.AnimFrame = 0.0f;
        WindowSprite.Pause();
        WindowSprite.UpdateAlways();

        WindowText.gameObject.SetActive(true);
        WindowText.text = string.Empty;

        // Stays None until the texture arrives, so MouseProc ignores taps during loading.
        this.state = Window04Component.LocalState.None;

        ParentScene.LoadAssetBundleAsTexture(WindowImages.GetWindowImageAssetPathByStringId(entires[0].ImageId), s =>
        {
            WindowSprite.SetNewTexture("img", s);
            WindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
            WindowSprite.AnimFrame = WindowSprite.StartFrame;
            WindowSprite.PlayCount = 1;
            WindowSprite.AnimationFinished = sss =>
            {
                WindowText.text = entires[0].WindowText;
                OnWindowOpened();
            };
            WindowSprite.Play();
            // Set right after Play, so taps are accepted while the opening animation still runs;
            // the text only appears when that animation finishes.
            this.state = Window04Component.LocalState.Opened;
        }, e =>
        {

        });

    }

    // -----------------------------
    // クローズ
    // -----------------------------
    void closeProcess()
    {
        // Set first so MouseProc stops reacting while the close blink and the reverse animation
        // run.
        this.state = LocalState.None;
        this.WindowText.gameObject.SetActive(false);
        LssProc.BlinkSprite(WindowSprite, this, "bt_close_on", false, () =>
        {
            WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            // Reverse playback starts from EndFrame so the opening animation runs backwards
            // exactly once.
            WindowSprite.AnimFrame = WindowSprite.EndFrame;
            WindowSprite.PlayCount=1;
            WindowSprite.AnimationFinished=s =>
            {
                LssProc.ReleaseOnfinished(WindowSprite);
                gameObject.SetActive(false);
                this.WindowSprite.gameObject.SetActive(false);
                this.WindowText.gameObject.SetActive(false);
                OnCanceled();
            };
            WindowSprite.Play();
        });
    }

    // -----------------------------
    // ハードウェアバックキー
    // -----------------------------
    public void BackKeyProcess()
    {
        // Unlike MouseProc, this path does not look at state, so the back key closes the window
        // even before it is Opened.
        closeProcess();
    }

    // -----------------------------
    // UI
    // -----------------------------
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
            /* OK・詳細　*/
            this.state = LocalState.None;
            this.WindowText.gameObject.SetActive(false);
            LssProc.BlinkSprite(WindowSprite, this, "bt_ok", false, () =>
            {
                WindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                WindowSprite.AnimFrame = WindowSprite.EndFrame;
                WindowSprite.PlayCount = 1;
                WindowSprite.AnimationFinished = s =>
                 {
                     LssProc.ReleaseOnfinished(WindowSprite);
                     gameObject.SetActive(false);
                     this.WindowSprite.gameObject.SetActive(false);
                     this.WindowText.gameObject.SetActive(false);
                     OnSubmitted();
                 };
                WindowSprite.Play();
            });
            return true;
        }
        else { return false; }
    }

    public void SetupAndOpen(HSDLocalScene scene,string msgid,System.Action onWindowOpened, System.Action onWindowClosed)
    {
        var entry = WindowMessageMaster.GetMessageEntry(msgid);
        var onFinish = new System.Action(() =>
        {
            onWindowClosed();
        });

        this.ParentScene = scene;
        this.OnSubmitted = onFinish;
        // Both callbacks get the same action, so the caller learns that the window closed but not
        // which button closed it.
        this.OnCanceled = onFinish;
        this.SetActiveAndStart(entry.Entries, () =>
        {
            onWindowOpened();
        });
    }
}
