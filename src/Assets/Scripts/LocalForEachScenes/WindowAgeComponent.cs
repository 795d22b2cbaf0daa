/*
 * Age selection window. OpenWindow plays the frame animation forwards and only then shows the
 * description and the three price texts. Each tapped button blinks, hides those texts, plays the
 * animation backwards and deactivates the sprite before reporting. The three age buttons report 1,
 * 2 or 3 through OnWindowAgeSelected, while the close button and the back key report through
 * OnWindowCancelClosed. The component keeps no open or closed state, so MouseProc hit-tests
 * whenever it is called.
 */
using UnityEngine;

/// <summary>
/// 年齢確認ウィンドウ
/// </summary>
public class WindowAgeComponent : LocalMono
{
    public TextMesh TextDescription;
    public TextMesh TextPrice01;
    public TextMesh TextPrice02;
    public TextMesh TextPrice03;
    public SsSprite MainSprite;

    public System.Action OnWindowCancelClosed = () => { };
    /// <summary>
    /// Receives 1 for bt_16, 2 for bt_16-20 and 3 for bt_20.
    /// </summary>
    public System.Action<int> OnWindowAgeSelected = n => { };

    // -----------------------------
    // ウィンドウ表示操作
    // -----------------------------
    public void SetVisible(bool b)
    {
      
        // Toggles the texts and the sprite directly, with no animation; this component's own
        // GameObject is left as it is.
        SetVisibleContents(b);
        LssProc.SetGameObjectActive(MainSprite, b);
    }

    // 説明表示
    void SetVisibleContents(bool b)
    {
        TextDescription.SetGameObjectActive(b);
        TextPrice01.SetGameObjectActive(b);
        TextPrice02.SetGameObjectActive(b);
        TextPrice03.SetGameObjectActive(b);
    }

    // -----------------------------
    // オープン
    // -----------------------------
    public void OpenWindow(string dText,System.Action onWindowOpened)
    {
        // The text is set before the window appears but stays hidden until the animation finishes.
        this.TextDescription.text = dText;
        this.SetGameObjectActive(true);
        LssProc.SetGameObjectActive(MainSprite, true);
        MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
        // Always starts from frame 0, whatever frame an earlier close left the sprite on.
        MainSprite.AnimFrame = 0.0f;
        MainSprite.PlayCount = 1;
        MainSprite.AnimationFinished = sss =>
        {
            SetVisibleContents(true);
            LssProc.ReleaseOnfinished(MainSprite);
            onWindowOpened();

        };
        MainSprite.Play();
    }

    // -----------------------------
    // クローズ
    // -----------------------------
    void closeProcess()
    {
        // The sound and the reverse animation start only after the blink completes.
        LssProc.BlinkSprite(MainSprite, this, "bt_close_on", false, () =>
        {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
            SetVisibleContents(false);
            MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            MainSprite.PlayCount = 1;
            MainSprite.AnimationFinished = ss =>
            {
                LssProc.SetGameObjectActive(MainSprite, false);
                OnWindowCancelClosed();
            };
            MainSprite.Play();
        });
    }

    // -----------------------------
    // ハードウェアバックキー
    // -----------------------------
    public void BackKeyProcess()
    {
        closeProcess();
    }

    // -----------------------------
// UI
// -----------------------------
    public bool MouseProc(Vector3 pos)
    {
        if (MainSprite.CheckPointForInput(pos, "bt_close"))
        {
            closeProcess();
        }
        else if (MainSprite.CheckPointForInput(pos, "bt_16"))
        {
            // Each age button runs the same blink, sound, hide and reverse steps; only the number
            // passed on differs.
            LssProc.BlinkSprite(MainSprite, this, "bt_16", false, () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                SetVisibleContents(false);
                MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                MainSprite.PlayCount = 1;
                MainSprite.AnimationFinished = ss =>
                {
                    LssProc.SetGameObjectActive(MainSprite, false);
                    OnWindowAgeSelected(1);
                };
                MainSprite.Play();
            });
        }
        else if (MainSprite.CheckPointForInput(pos, "bt_16-20"))
        {
            LssProc.BlinkSprite(MainSprite, this, "bt_16-20", false, () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                SetVisibleContents(false);
                MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                MainSprite.PlayCount = 1;
                MainSprite.AnimationFinished = ss =>
                {
                    LssProc.SetGameObjectActive(MainSprite, false);
                    OnWindowAgeSelected(2);
                };
                MainSprite.Play();
            });
        }
        else if (MainSprite.CheckPointForInput(pos, "bt_20"))
        {
            LssProc.BlinkSprite(MainSprite, this, "bt_20", false, () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                SetVisibleContents(false);
                MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
                MainSprite.PlayCount = 1;
                MainSprite.AnimationFinished = ss =>
                {
                    LssProc.SetGameObjectActive(MainSprite, false);
                    OnWindowAgeSelected(3);
                };
                MainSprite.Play();
            });
        }
        // Reached from every branch, so the result is false even after a button was handled.
        return false;
    }
}
