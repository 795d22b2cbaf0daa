/*
 * Sets up a menu scene with two input sources. The global menu bar fades out and loads the town,
 * prepare, shop or dungeon select scenes. An other-menu window handles buttons 1, 2, 3 and 5,
 * which blink and load the chara detail, gousei, SceneItemBaikyakuName and SceneItemShojiName
 * scenes. OnStart fades the scene in and sets state to Playing when the fade ends. Each update
 * offers a tap to the window first and to the global menu second.
 */
using UnityEngine;

public class SoundMenuScene : HSDLocalScene
{
    
    //**Public references
    // フェ－ド
    public CommonFader Fader;

    // 各領域の原点情報へのアクセス
    public LocalAnchorPoints GUIAnchor;

    // メニュー表示の部品
    public GlobalMenuRoot GMenu;
    public GameObject MenuButton1;
    public GameObject MenuButton2;
    public GameObject MenuButton3;
    public GameObject MenuButton4;

    // キャラ選択メニュー
    public GameObject CharaSelRoot;
    public CharaSelBase CharaSelComp; // キャラ選択の基底スクリプト

    // オーソドックスには使用しないが他メニューへの窓を開くシーン
    public OthersMenuRootComponent MenuWindowRoot;
    
    public SsMainMenu SsGMenu; // 既存のメニュー

    /**
     * Privates
    */
    private enum LocalState
    {
        /// <summary>
        /// Playing is set once the fade-in completes; the window's button handler sets None before
        /// its blink.
        /// </summary>
        None,
        FadeIn,
        Playing,
    }

    private LocalState state;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Part 4 of the global menu is disabled; GlobalMenuOthers has no case below, so that code
        // is ignored here.
        SsGMenu.SetPartsState(4, false);

        SsGMenu.OnMenuClicked = (n) =>
        {
            print(n);
            switch (n)
            {
                case BCConstantInGame.GlobalMenuTown:
                    Fader.gameObject.SetActive(true);
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForTown();
                    });
                    break;
                case BCConstantInGame.GlobalMenuPrepare:
                    Fader.gameObject.SetActive(true);
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForPrepare();
                    });
                    break;
                case BCConstantInGame.GlobalMenuShop:
                    Fader.gameObject.SetActive(true);
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForShopMain();
                    });
                    break;
                case BCConstantInGame.GlobalMenuDungeon:
                    Fader.gameObject.SetActive(true);
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForDungeonSelect();
                    });
                    break;
                // Codes not listed are ignored, and no case changes state.
                default:
                    break;
            }
        };

        // ウィンドウからの処理
        MenuWindowRoot.OnOtherMenuButtonClicked = (n) =>
        {
            print(n);
            // Each handled button sets state to None, blinks its part (bt01, bt02, bt03 or bt05)
            // on the window sprite, then loads its scene; 4 and any other value are ignored.
            switch (n)
            {
                case 1:
                    state = LocalState.None;
                    LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this,
                                        "bt01", false,
                                        () =>
                                        {
                                            WaitingScene.LoadWaitSceneForCharaDetail();
                                        });
                    break;
                case 2:
                    state = LocalState.None;
                    LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this,
                                        "bt02", false,
                                        () =>
                                        {
                                            WaitingScene.LoadWaitSceneForGousei();
                                        });
                    break;
                case 3:
                    state = LocalState.None;
                    LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this,
                                        "bt03", false,
                                        () =>
                                        {
                                            // Loads by scene name with an empty argument array.
                                            WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneItemBaikyakuName, new string[0]);
                                        });
                    break;
                case 5:
                    state = LocalState.None;
                    LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this,
                                        "bt05", false,
                                        () =>
                                        {
                                            WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneItemShojiName, new string[0]);
                                        });
                    break;
                default:
                    break;
            }
        };
    }

    protected override void OnStart()
    {
        base.OnStart();
        // state becomes Playing only after the fade-in callback runs.
        Fader.PlayFadeIn(() =>
        {
            state = LocalState.Playing;
        });
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        // Runs on every update, whatever the state; the window gets the first chance at a tap and
        // the global menu the second.
        InputExt.MouseProcessIfDownChain(Camera.main,
                                         (p) =>
                                         {
                                             return MenuWindowRoot.MouseProc(p);
                                         },
                                         (p) =>
                                         {
                                             return SsGMenu.MouseProc(p);
                                         });
    }
}
