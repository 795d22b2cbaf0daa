/*
 * Shows the result window after a growth synthesis. It plays the window's opening animation and a
 * success animation with a sound, then moves a gauge from the before value to the after value over
 * a fixed number of frames, updating the level and stat digits as it goes. StartWindow fills the
 * fields from the result and hooks the end of the opening animation to switch the state to
 * GaugeIncreasing. OnPlayerUpdate then calls SetGaugeLength each frame until the frame counter
 * reaches GaugeAnimeFrames. Closing through MouseProc or BackKeyProcess blinks the OK button,
 * plays the window in reverse, deactivates the object and notifies the parent through OnOKClicked.
 */
using UnityEngine;

public class WindowCompoAfterComponent : LocalMono
{
    /// <summary>
    ///  ゲージ増加にかけるフレーム数
    /// </summary>
    private const int GaugeAnimeFrames = 120;


    public SsSprite MainWindowSprite;
    public SsSprite SuccessAnimationSprite;
    public SsAnimation[] SucccessAnimes; // スロットの数だけ用意されている
    /// <summary>
    /// Parent callback; it defaults to an empty delegate so closeProcess can invoke it without a
    /// null check.
    /// </summary>
    public System.Action OnOKClicked = () => { };

    enum LocalState
    {
        None,
        GaugeIncreasing,
        Done
    }

    /// <summary>
    /// Only GaugeIncreasing drives per-frame work; None is both the starting and the finished
    /// state, and Done is not assigned anywhere in this class.
    /// </summary>
    LocalState lstate;
    float Begin1;
    float Begin2;
    float Begin3;
    float End1;
    float End2;
    float End3;

    float Unit1;
    float Unit2;
    float Unit3;

    HSActiveAttrType Attr1;
    HSActiveAttrType Attr2;
    HSActiveAttrType Attr3;

    /// <summary>
    /// Stat table value at the starting gauge position, subtracted from later values to show the
    /// increase.
    /// </summary>
    int BeforeValue1 = 0;

    /// <summary>
    /// Frames elapsed since the gauge began to grow; the gauge position is Begin1 + Unit1 * this
    /// counter.
    /// </summary>
    int IncrAnimeFrame = 0;

    int beforeLv;
    int afterLv;
    int currentLv;
    int prevLv;

    public void StartWindow(GouseiGrowResult res, int successAnimId, EquipWindowState.TabName tab)
    {
        gameObject.SetActive(true);

        lstate = LocalState.None;

        // When AttrType1 is None, the level, gauge, level-up and icon parts are hidden, so the
        // window shows no attribute growth.
        if (res.AttrType1 == HSActiveAttrType.None)
        {
            // さいごの属性が「なし」だったら非表示フラグを設定

            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv1", 5,true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv10", 5,true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv100", 5,true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_plus", 5,true);
            MainWindowSprite.SetHideFlagTemporary("gauge01", 5, true);
            MainWindowSprite.SetHideFlagTemporary("lvup01", 5, true);
            MainWindowSprite.SetHideFlagTemporary("icon_skl_atv01", 5, true);
            MainWindowSprite.SetHideFlagTemporary("lvup01", 5, true);
            MainWindowSprite.SetHideFlagTemporary("skl_lv_10", 5, true);
            MainWindowSprite.SetHideFlagTemporary("skl_lv_1", 5, true);
        }
        else
        {
            MainWindowSprite.SetHideFlagTemporary("icon_skl_atv01", 5, false);

            // 表示する最後の属性
            // アイコンを設定
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv1", 5, true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv10", 5, true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv100", 5, true);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_plus", 5, true);
            MainWindowSprite.SetHideFlagTemporary("lvup01", 5, true);
            MainWindowSprite.SetHideFlagTemporary("skl_lv_10", 5, false);
            MainWindowSprite.SetHideFlagTemporary("skl_lv_1", 5, false);

            // 武器なら
            if (tab == EquipWindowState.TabName.Weapon)
            {
                MainWindowSprite.SetNewTexture("icon_skl_atv01", UnityEngine.Resources.Load<UnityEngine.Texture2D>(ItemAttributeIcons.GetItemAttributeIconResoursePath(res.AttrType1, 0)));
                MainWindowSprite.SetNewTexture("icon_skl_atv01 (5)", UnityEngine.Resources.Load<UnityEngine.Texture2D>(ItemAttributeIcons.GetItemAttributeIconResoursePath(res.AttrType1, 0)));
            }
            else if (tab == EquipWindowState.TabName.Shield)
            {
                MainWindowSprite.SetNewTexture("icon_skl_atv01", UnityEngine.Resources.Load<UnityEngine.Texture2D>(ItemAttributeIcons.GetItemRegAttributeIconResoursePath(res.AttrType1, 0)));
                MainWindowSprite.SetNewTexture("icon_skl_atv01 (5)", UnityEngine.Resources.Load<UnityEngine.Texture2D>(ItemAttributeIcons.GetItemRegAttributeIconResoursePath(res.AttrType1, 0)));
            }

        }

        Begin1 = res.BeforeGauge1;
        End1 = res.AfterGauge1;
        // Per-frame gauge step, so that after GaugeAnimeFrames (120) frames the gauge lands
        // exactly on End1; for example, Begin1 2.0 and End1 3.5 give 0.0125 per frame.
        Unit1 = (End1 - Begin1) / GaugeAnimeFrames;
        Attr1 = res.AttrType1;

        {
            // 表示する最初の値

            var ae = ActiveAttrs.GetActiveAttrEntryByAttr(Attr1);
            var exValue = Begin1;

            // TableValues is indexed by the whole part of the gauge minus one, so a gauge under 1
            // means a value of 0; for example, Begin1 3.4 reads TableValues[2].
            BeforeValue1 = exValue < 1 ? 0 : (int)ae.TableValues[(int)Mathf.Floor(exValue) - 1];

            // The value is split into hundreds, tens and ones and drawn into the "(5)" digit
            // parts, which keep showing the starting value.
            int[] spliedValue = SystemExt.SplitToDigit(BeforeValue1, 3);
            int bw = 1024;
            int bh = 392;

            MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv100 (5)", bw, bh, 24, spliedValue[0]);
            MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv10 (5)", bw, bh, 24, spliedValue[1]);
            MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv1 (5)", bw, bh, 24, spliedValue[2]);
        }
        

        beforeLv = res.BeforeLv1;
        afterLv = res.AfterLv1;
        prevLv = beforeLv;

        // Reset before Play so that the GaugeIncreasing state, set by the finished handler, starts
        // counting from zero.
        IncrAnimeFrame = 0;   // これは先に設定しておく

        MainWindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
        MainWindowSprite.PlayCount = 1;
        MainWindowSprite.AnimFrame = MainWindowSprite.StartFrame;


        // The gauge only starts once the opening animation has played through once forward.
        MainWindowSprite.AnimationFinished = (SsSprite sss) =>
        {
            lstate = LocalState.GaugeIncreasing; // ゲージ増加を開始
        };

        MainWindowSprite.Play();

        SuccessAnimationSprite.AnimFrame = SuccessAnimationSprite.StartFrame;
        // successAnimId indexes SucccessAnimes directly, so it must be within the array length.
        SuccessAnimationSprite.Animation = SucccessAnimes[successAnimId];
        SuccessAnimationSprite.PlayCount = 1;
        SuccessAnimationSprite.Play();

        var tempSuccessID = successAnimId;
        // Id 2 plays SE08; every other id, including ids outside 0–2, plays SE07.
        switch (tempSuccessID)
        {
            case 0:
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE07);
                break;
            case 1:
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE07);
                break;
            case 2:
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE08);
                break;
            default:
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE07);
                break;
        }

    }

    void CloseWindow()
    {
        LssProc.BlinkSprite(MainWindowSprite, this, "bt_ok", false, () =>
        {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            MainWindowSprite.PlayCount = 1;
            MainWindowSprite.AnimFrame = MainWindowSprite.EndFrame;

            // This handler replaces the one set in StartWindow, then clears itself so that a later
            // playback of this sprite does not deactivate the object again.
            MainWindowSprite.AnimationFinished = (sss) =>
            {
                MainWindowSprite.AnimationFinished = s => { };
                gameObject.SetActive(false);
            };

            MainWindowSprite.Play();


        });
    }
    
    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (lstate)
        {
            case LocalState.GaugeIncreasing:
                // The counter advances before the gauge is drawn, so the first drawn position is
                // Begin1 + Unit1 and the 120th is End1; after that the state returns to None and
                // updates stop.
                IncrAnimeFrame++;
                SetGaugeLength();

                if (IncrAnimeFrame >= GaugeAnimeFrames)
                {
                    lstate = LocalState.None;
                }
                else
                {
                    SetGaugeLength();
                }
                break;
        }

    }

    void SetGaugeLength()
    {
        // Once the tracked level reaches 30, the gauge, level and value digits are no longer
        // updated.
        if (prevLv >= 30) return;
        var ae = ActiveAttrs.GetActiveAttrEntryByAttr(Attr1);
        var exValue = Begin1 + Unit1 * IncrAnimeFrame;

        currentLv = (int)Mathf.Floor(exValue);

        // Gauge width is the fractional part scaled by 44.5; for example, 2.75 gives 0.75 * 44.5 =
        // 33.375, and the width drops back to 0 at each whole number.
        MainWindowSprite.SetScaleXAllFrameTemporary("gauge01", 44.5f * (exValue - Mathf.Floor(exValue)));

        // A new whole number, compared against prevLv (which starts at BeforeLv1), reveals the
        // increase digits, the plus sign and lvup01, and plays SE33 once per change.
        if (currentLv != prevLv)
        {
            // 表示する最後スキルレベル
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv1", 5, false);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv10", 5, false);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_lv100", 5, false);
            MainWindowSprite.SetHideFlagTemporary("num_sklup01_plus", 5, false);
            MainWindowSprite.SetHideFlagTemporary("lvup01", 5, false);
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE33);

            prevLv = currentLv;

        }
        else
        {
            // Within a level, lvup01 is hidden again once the gauge passes the halfway point of
            // that level.
            if (exValue - Mathf.Floor(exValue) >= 0.5)
            {
                MainWindowSprite.SetHideFlagTemporary("lvup01", 5, true);
            }
        }

        // The level is drawn as two digits, tens then ones.
        var splittedLv = SystemExt.SplitToDigit(currentLv, 2);

        MainWindowSprite.SetPictAreaTemporaryForDigit("skl_lv_10", 1024, 440, 16, splittedLv[0]);
        MainWindowSprite.SetPictAreaTemporaryForDigit("skl_lv_1", 1024, 440, 16, splittedLv[1]);

        var splittedValue = SystemExt.SplitToDigit(exValue < 1 ? 0 : (int)ae.TableValues[(int)Mathf.Floor(exValue) - 1], 3);
        // The increase is the current table value minus BeforeValue1; for example, a start value
        // of 12 and a current value of 20 show 8.
        var splittedValueIncr = SystemExt.SplitToDigit((exValue < 1 ? 0 : (int)ae.TableValues[(int)Mathf.Floor(exValue) - 1]) - BeforeValue1, 3);

        // 左下段（スキルの値）
        int bw = 1024;
        int bh = 392;
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv100", bw, bh, 24, splittedValue[0]);
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv10", bw, bh, 24, splittedValue[1]);
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_skl01_lv1", bw, bh, 24, splittedValue[2]);
        // 右上段（スキルの上がった値）
        bw = 152;
        bh = 760;
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_sklup01_lv100", bw, bh, 16, splittedValueIncr[0]);
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_sklup01_lv10", bw, bh, 16, splittedValueIncr[1]);
        MainWindowSprite.SetPictAreaTemporaryForDigit("num_sklup01_lv1", bw, bh, 16, splittedValueIncr[2]);

    }

    /// <summary>
    /// Returns true only when the point hits bt_ok, so the caller can tell whether this window
    /// consumed the input.
    /// </summary>
    public bool MouseProc(Vector3 v3)
    {
        // 終わったらOKButton（非表示の確認ボタン）を押して下さい
        if (MainWindowSprite.CheckPointForInput(v3, "bt_ok"))
        {
            closeProcess();
            return true;
        }

        return false;
    }

    public void BackKeyProcess()
    {
        closeProcess();
    }

    /// <summary>
    /// OnOKClicked is called right after CloseWindow returns, without waiting for the blink or the
    /// closing animation.
    /// </summary>
    private void closeProcess()
    {
        CloseWindow(); // 自分
        OnOKClicked(); // 親
    }

}
