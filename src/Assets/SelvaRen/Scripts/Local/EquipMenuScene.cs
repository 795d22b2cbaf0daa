/*
 * Runs the equipment preparation menu scene. On awake it shows a banner ad, disables one main-menu
 * part, and installs click handlers that play a sound and leave for another scene, either after a
 * fade-out (main menu) or after blinking the pressed button's sprite parts (prep window). Once the
 * fade-in finishes the state becomes Playing, and each update either handles the back key or
 * offers pointer presses to the window and then the main menu. A one-time synthesis tutorial can
 * take over from Playing: it spawns a touch guide on the synthesis button and waits until that
 * part is pressed, then runs the normal synthesis click. OnTouched covers two direct buttons that
 * load levels through LocalScene rather than WaitingScene.
 */
using System;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using LitJson;
//______________________________________________________________________________
//______________________________________________________________________________

public class EquipMenuScene : HSDLocalScene
{
    // Common System ==============================================================
    // -----ここから管理用変数----------------------------------------------------
    // フェード管理
    public CommonFader Fader = null;
    // GUI基準点
    public LocalAnchorPoints GUIAnchor = null;
    // シーンステート
    private LocalState state = LocalState.None;
    // -----ここまで管理用変数----------------------------------------------------

    // -----ここから画面データ変数------------------------------------------------
    // ボタンオブジェクト
    public GameObject MenuButton1 = null;
    public GameObject MenuButton2 = null;
    public GameObject MenuButton3 = null;
    public GameObject MenuButton4 = null;
    // キャラ選択
    public GameObject CharaSelRoot = null;
    public CharaSelBase CharaSelComp = null;
    // ウインドウオブジェクト
    public PrepMenuRootComponent MenuWindowRoot = null;
    // メニュー
    public SsMainMenu SsGMenu = null;
    // バナー
    public SsSprite Banner = null;
    // -----ここまで画面データ変数------------------------------------------------

    private string[] btGouseiParts = new string[] { "bt02_p1", "bt02_p2", "bt02_p3", "bt02_p4", "bt02_p5", "bt02_p6", "text_bt02" };
    /// <summary>
    /// The sale and owned-item sets follow the same pattern: six body parts plus that button's text
    /// part.
    /// </summary>
    private string[] btBaikyakuParts = new string[] { "bt03_p1", "bt03_p2", "bt03_p3", "bt03_p4", "bt03_p5", "bt03_p6", "text_bt03" };
    private string[] btShojiParts = new string[] { "bt05_p1", "bt05_p2", "bt05_p3", "bt05_p4", "bt05_p5", "bt05_p6", "text_bt05" };

    /// <summary>
    /// The scene stays in None until the fade-in calls back, so no input is read during the fade,
    /// and handlers drop back to None so input stops while a transition runs.
    /// </summary>
    private enum LocalState
    {
        None = 0,
        FadeIn = 1,
        Playing = 2,
        WaitingGouseiTutorial = 3,
    }

    // ================================================================================================
    // ゲーム
    // ================================================================================================

    protected override void OnAwake()
    {
        base.OnAwake();
        BCGoogleAds.ShowBanner();
        // Part 2 is disabled from the start; the back-key path later disables part 1 as well.
        this.SsGMenu.SetPartsState (2, false);
        // Ids 1, 3, 4 and 5 each play SE46, enable the fader so its fade can show, and load a
        // waiting scene when the fade-out ends; any other id is only printed.
        this.SsGMenu.OnMenuClicked = (int n) => 
        {
            print (n);
            switch (n) 
            {
            // かえる
            case 1:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE46);
                this.Fader.gameObject.SetActive (true);
                this.Fader.PlayFadeOut (() => WaitingScene.LoadWaitSceneForTown ());
                break;
            // コイン
            case 3:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE46);
                this.Fader.gameObject.SetActive (true);
                this.Fader.SetFullBlackToFadeout ();
                this.Fader.PlayFadeOut (() => WaitingScene.LoadWaitSceneForShopMain ());
                break;
            // ミニゲーム選択
            case 4:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE46);
                this.Fader.gameObject.SetActive (true);
                this.Fader.PlayFadeOut (() => WaitingScene.LoadWaitSceneForOthers ());
                break;
            // ダンジョン選択
            case 5:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE46);
                this.Fader.gameObject.SetActive (true);
                this.Fader.PlayFadeOut (() => WaitingScene.LoadWaitSceneForDungeonSelect ());
                break;
            }
        };

        // Ids 1, 2, 3 and 5 set state to None before blinking, so OnPlayerUpdate stops routing
        // input during the blink, and the next scene loads from the blink callback; id 1 blinks a
        // single text part, the others a whole part set.
        this.MenuWindowRoot.OnPrepMenuButtonClicked = (int n) => 
        {
            print (n);

            switch (n) {
            // キャラステータス
            case 1:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE45);
                this.state = LocalState.None;
                LssProc.BlinkSprite (this.MenuWindowRoot.ThisMainWindowSprite, this, "text_bt01", false, () => WaitingScene.LoadWaitSceneForCharaDetail ());
                break;
            // 合成
            case 2:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE45);
                this.state = LocalState.None;
                LssProc.BlinkSpritesForUI (this.MenuWindowRoot.ThisMainWindowSprite, this, this.btGouseiParts, () => WaitingScene.LoadWaitSceneForGousei ());
                break;
            // 売却
            case 3:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE45);
                this.state = LocalState.None;
                LssProc.BlinkSpritesForUI (this.MenuWindowRoot.ThisMainWindowSprite, this, this.btBaikyakuParts, () => WaitingScene.LoadNextWaitingSceneWithInit (ScenesDefinition.SceneItemBaikyakuName));
                break;
            // 使用
            case 5:
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE45);
                this.state = LocalState.None;
                LssProc.BlinkSpritesForUI (this.MenuWindowRoot.ThisMainWindowSprite, this, this.btShojiParts, () => WaitingScene.LoadNextWaitingSceneWithInit (ScenesDefinition.SceneItemShojiName));
                break;
            }
        };
    }

    //-----------------------------------------------------------------------------
    protected override void OnStart()
    {
        base.OnStart();
        // Input handling starts only when this callback sets Playing.
        this.Fader.PlayFadeIn(() => this.state = LocalState.Playing);
        this.Banner.SetPictAreaTemporary("title", 0, 48);
    }

    //---------------------------------------------------------------------------
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        switch (state)
        {
        // プレイ中
        case LocalState.Playing:
            // 戻る処理をとりあえず処理
            if (InputExt.IfBackKeyProcess ()) 
            {
                AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE46);
                // フェードキャンバス有効化
                this.Fader.gameObject.SetActive (true);
                // ボタン無効化
                this.SsGMenu.SetPartsState (1, false);
                // フェードアウト
                this.Fader.PlayFadeOut (() => WaitingScene.LoadWaitSceneForTown ());
                // Leaving the switch here skips the tutorial check and menu input for this frame.
                break;
            }

            // 合成
            if (!SystemExt.Contains (HSDLocalScene.doc.OtherFlags, "TutorialGousei") && 
                CheckGameSessionStoreA (TutorialSession.GetTutorialGouseiSessionKey (0)) &&
                !CheckGameSessionStoreA (TutorialSession.GetTutorialGouseiSessionKey (1)))
            {
                // Reached only when the tutorial flag is absent from OtherFlags, session key 0 is
                // stored and key 1 is not; storing key 1 below keeps this branch from matching
                // again while that key stays stored.
                state = LocalState.None;
                // The guide prefab is loaded and instantiated, given local z -10, parented to the
                // main window sprite keeping its local values, then moved onto the centre of the
                // synthesis text part.
                var tutoTouch = GameObject.Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide")) as GameObject;
                tutoTouch.SetLocalPosition (0f, 0f, -10f);
                tutoTouch.transform.SetParent (this.MenuWindowRoot.ThisMainWindowSprite.gameObject.transform, false);
                tutoTouch.Set2DPosition (this.MenuWindowRoot.ThisMainWindowSprite.GetCenterOfPart ("text_bt02"));

                tutoTouch.GetComponent<SsSprite> ().Play ();
                HSDLocalScene.SetGameSessionStore (TutorialSession.GetTutorialGouseiSessionKey (1));
                this.state = LocalState.WaitingGouseiTutorial;
            }
            else 
            {
                // メニュー
                InputExt.MouseProcessIfDownChain (
                    Camera.main,
                    this.MenuWindowRoot.MouseProc,
                    this.SsGMenu.MouseProc
                );
            }
            // In the else branch a press is offered to the prep window first and then to the main
            // menu through the down-chain helper.
            break;

        // Only a press on the synthesis text part counts here; it reuses the window handler with
        // id 2, which sets state to None, so the press is acted on once.
        case LocalState.WaitingGouseiTutorial:
            if (InputExt.MouseProcessIfDownChain(
                    Camera.main, 
                    this.MenuWindowRoot.ThisMainWindowSprite.CheckProcForPart ("text_bt02")
                )) {
                this.MenuWindowRoot.OnPrepMenuButtonClicked.Invoke (2);
            }
            break;
        case LocalState.None:
            break;
        case LocalState.FadeIn:
            break;
        default:
            break;
        }
    }

    //---------------------------------------------------------------------------
    public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button)
    {
        base.OnTouched(source, tpe, button);

        // Only Down events act; every other phase returns after the base call.
        if (tpe != TouchProcessEvent.Down) 
        {
            return;
        }

        // MenuButton1 opens character selection on page 1; whichever cell is then touched, the
        // callback fades out and loads the equip-change scene.
        if (source == this.MenuButton1) 
        {
            this.CharaSelRoot.SetActive (true);
            this.CharaSelComp.SetCharaPage (this.GetMainGameData (), 1);
            this.CharaSelComp.CharaCellTouched = (int n) => {
                Fader.PlayFadeOut (() => 
                {
                    LocalScene.LoadLevel(ScenesDefinition.SceneChangeEquipMenuName);
                });
            };
        }
        else if (source == this.MenuButton2) 
        {
            // MenuButton2 fades straight to the synthesis scene.
            Fader.PlayFadeOut (() => 
            {
                LocalScene.LoadLevel(ScenesDefinition.SceneItemGouseiName);
            });
        }
    }

    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);
        // Any focus change, gained or lost, sets the shared ForcusComesBack flag.
        HSDLocalScene.ForcusComesBack = true;
    }
}
