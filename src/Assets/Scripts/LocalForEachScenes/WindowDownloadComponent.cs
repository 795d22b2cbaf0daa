/*
 * Download status window run by a small state machine: Invisible after start, Showing while the
 * frame animation plays, and Visible once it finishes. SetLoadingDisplay drives it, starting the
 * animation on the first call and writing progress text only in the Visible state. Placeholder
 * objects are shown until the window becomes Visible, then hidden.
 */
using UnityEngine;

/// <summary>
/// ダウンロードステータス表示ウィンドウコンポーネント
/// </summary>
public class WindowDownloadComponent : LocalMono
{
    public SsSprite MainSprite;
    public TextMesh MainMessage;
    public TextMesh ProgressMessage;
    public GameObject ObjCharMain;
    public GameObject ObjLoadingAnimeIcon;
    public GameObject ObjDownloadWindowRoot;
    public GameObject ObjChara;
    public GameObject ObjAoriText;

    LocalState state;

    /// <summary>
    /// 表示中かどうか
    /// </summary>
    public bool IsDiplaying
    {
        // True from the first SetLoadingDisplay call onward, including during the opening
        // animation.
        get { return state == WindowDownloadComponent.LocalState.Showing || state == LocalState.Visible; }
    }

    /// <summary>
    /// 何もない状態の表示のくり返しアニメをリセットして表示する機構のオン・オフ
    /// 勝手に通知モードにされたとき、リセットしないための措置
    /// </summary>
    public void SetContentsVisible(bool isVisible)
    {
        // Turning on restores only the character and loading icon objects; turning off also hides
        // the download root, the character and the caption objects.
        if (isVisible)
        {
            ObjCharMain.SetActive(true);
            ObjLoadingAnimeIcon.SetActive(true);
        }
        else
        {
            ObjCharMain.SetActive(false);
            ObjLoadingAnimeIcon.SetActive(false);
            ObjDownloadWindowRoot.SetActive(false);
            ObjChara.SetActive(false);
            ObjAoriText.SetActive(false);
        }
    }

    protected override void OnStart()
    {
        base.OnStart();

        LssProc.SetGameObjectActive(MainSprite, false);
        MainMessage.gameObject.SetActive(false);
        ProgressMessage.gameObject.SetActive(false);

        SetContentsVisible(true);

        state = LocalState.Invisible;
    }

    public void SetLoadingDisplay(string txt)
    {
        // The first call only starts the animation and ignores txt, and calls during Showing are
        // dropped. Progress text therefore appears from the first call after the animation ends.
        if (this.state == LocalState.Invisible)
        {
            this.state = LocalState.Showing;
            LssProc.SetGameObjectActive(MainSprite, true);
            MainSprite.AnimationFinished = sss =>
            {
                this.state = WindowDownloadComponent.LocalState.Visible;
                this.MainMessage.gameObject.SetActive(true);
                this.ProgressMessage.gameObject.SetActive(true);

                this.ObjCharMain.SetActive(false);
                this.ObjLoadingAnimeIcon.SetActive(false);
            };
            MainSprite.Play();
        }
        else if (this.state == LocalState.Visible)
        {
            this.ProgressMessage.text = txt;
        }
    }

    enum LocalState
    {
        None = 0,
        Invisible = 1,
        Showing = 2,
        Visible = 3,
    }
}
