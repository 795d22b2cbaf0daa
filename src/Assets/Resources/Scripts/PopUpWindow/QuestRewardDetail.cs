/*
 * Shows a quest reward popup whose window is a sprite animation. OpenDialog activates the object,
 * writes the reward amount and icon into parts of MainWindowSprite, and plays the animation
 * forward. Only when that animation ends does it fill in and show the name and description texts,
 * then call the caller's callback. CloseWindow blinks the "bt_ok" part, hides the texts and plays
 * the animation in reverse, calling the caller's callback when it finishes. MouseProc lets the
 * owner check whether a point hits "bt_ok".
 */
using UnityEngine;
using System;

public class QuestRewardDetail : LocalMono {

    public SsSprite MainWindowSprite;
    public TextMesh ItemName;
    public TextMesh ItemDescription;
    

    #region オーバーライド
	// ================================ オーバーライド ================================

    protected override void OnAwake() {
        base.OnAwake();
        // The sprite is switched on here and off again in OnStart, so after startup the window
        // stays hidden until OpenDialog switches it back on.
        LssProc.SetGameObjectActive(MainWindowSprite, true);
    }

    protected override void OnStart() {
        base.OnStart();
        LssProc.SetGameObjectsActive(false, MainWindowSprite);
        ItemName.SetGameObjectActive(false);
        ItemDescription.SetGameObjectActive(false);
    }

    #endregion

    #region メソッド

    //数字の変更
    public void SetAmountNumber (int a) {
        // The first entry of the split goes to part "num_pos_10" and the second to "num_pos_1", so
        // only two digit places are drawn.
        var split = SystemExt.SplitToTrimmedDigit(a, 2);
        //数字情報を変更
        this.MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_pos_10", 0, 552, 16, split[0]);
        this.MainWindowSprite.SetPictAreaTemporaryForTrimmedDigit("num_pos_1", 0, 552, 16, split[1]);
    }
    
    /// <summary>
    /// ウインドウを開く
    /// </summary>
    public void OpenDialog (ComsumableItemMaster.RewardResultEntry ent, Action OnWindowOpened) {
        // ウィンドウを出してから作用させる
        this.SetGameObjectActive(true);
        SetAmountNumber(ent.OrigQuest.RewardItemAmount);

        LssProc.SetGameObjectActive(MainWindowSprite, true);
        MainWindowSprite.GetPart("icon_pos").SetNewTexture(PossesionRootComponent.GetConsumableItemTexture(ent.OrigQuest.RewardIcon));

        MainWindowSprite.PlayDirection = SsAnimePlayDirection.Forward; //順方向
        // The texts are filled and shown only inside the finish callback, so they appear after the
        // opening animation and not during it.
        LssProc.PlayOnce(MainWindowSprite, () => {
            ItemName.text = ent.OrigQuest.RewardItemName;
            ItemDescription.text = ent.OrigQuest.RewardItemDescription;

            ItemName.SetGameObjectActive(true);
            ItemDescription.SetGameObjectActive(true);
            // 呼び元のAction実行
            OnWindowOpened();
        });
        

        
    }

    /// <summary>
    /// ウインドウを閉じる
    /// </summary>
    public void CloseWindow(Action OnWindowClosed) {

        LssProc.BlinkSprite(this.MainWindowSprite, this, "bt_ok", false, () => {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            this.ItemName.SetGameObjectActive(false);
            this.ItemDescription.SetGameObjectActive(false);
            // パーツウィンドウ閉じる
            MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse; //逆方向

            // The handler is assigned before Play() so it is already in place when the reversed
            // animation ends.
            MainWindowSprite.AnimationFinished = delegate (SsSprite sss) {
                //呼び元のAction実行
                OnWindowClosed();
            };

            MainWindowSprite.Play();
        });
        
    }

    public bool MouseProc(Vector3 arg) {
        // True when the point lies on the "bt_ok" part of the window sprite.
        return (this.MainWindowSprite.CheckPointForInput(arg, "bt_ok"));
    }

	#endregion

    #region フィールド
	// ================================ フィールド ================================

	#endregion
}
