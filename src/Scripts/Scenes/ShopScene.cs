/*
 * Runs the shop hub. It waits for the in-app purchase service to start and, if the store's
 * currency code differs from the one saved last time, sends the new code to the server before the
 * menu becomes active; until then lState stays None and OnPlayerUpdate ignores input. In
 * MenuPlaying the notice window opens once, and taps go to the chara, item or mana stone sub-shops
 * or to the global menu, while the back key returns to town. When the medal tutorial is at its
 * start step, a touch guide is placed on the chara button and from then on only that button is
 * accepted.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopScene : HSDLocalScene
{
    //** Public references
    // グローバルメニュー
    public SsMainMenu SsGlobalMenu;
    // タイトル
    public SsSprite Banner;
    // ステータス値
    public StatusParamsComponent StatusParameters;
    // メインメニュー領域
    public SsSprite ButtonMenu;
    // お知らせ
    public ShopOshiraseWindowRoot Oshirase;

    //** Privates
    private enum LocalState
    {
        /// <summary>
        /// MenuPlaying accepts all hub input, WaitingMedalTutorial accepts only the chara button,
        /// and None ignores input.
        /// </summary>
        None,
        PlayingSkit,
        MenuPlaying,
        WaitingMedalTutorial,
    }

    private LocalState lState;
    /// <summary>
    /// One-shot flag: the notice window is opened on the first MenuPlaying frame only.
    /// </summary>
    private bool IsShowingOshirase;
    /// <summary>
    /// Used for every scene change this class starts: it is activated, enabled, set to full black
    /// and faded out before the next waiting scene loads.
    /// </summary>
    public UICanvasFader CanvasFader;
    protected override SceneNameCode SceneCodeName
    {
        get { return SceneNameCode.ShopScene; }
    }

    // ボタン操作周りの部品管理定数類
    // キャラ
    private static readonly string[] shopCharaButtons =
        new string[]
    {
        "bt_text_01",
        "bt_l_01",
        "bt_r_01",
        "bt_c_01",
        "part 2"
    };
    // アイテム
    private static readonly string[] shopItemButtons =
        new string[]
    {
        "bt_text_02",
        "bt_l_02",
        "bt_r_02",
        "bt_c_02",
        "part 1"
    };
    // マナストーン
    private static readonly string[] shopMoneyButtons =
        new string[]
    {
        "bt_text_04",
        "bt_l_04",
        "bt_r_04",
        "bt_c_04",
        "part 3"
    };

    protected override void OnAwake()
    {
        base.OnAwake();

        BCGoogleAds.ShowBanner();
        Banner.SetPictAreaTemporary("title", 0, 96);

        IsShowingOshirase = false;

        // Input stays off until the CallOnStart callback below moves the scene to MenuPlaying.
        lState = LocalState.None;

        SsGlobalMenu.SetPartsState(3, false);
        // Every listed destination hides the notice window and closes its web view before the
        // fade-out, then loads the matching waiting scene; no case changes lState.
        SsGlobalMenu.OnMenuClicked = (n) =>
        {
            switch (n)
            {
                case BCConstantInGame.GlobalMenuTown:
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                    LocalMonoExt.SetGameObjectActive(Oshirase, false);
                    Oshirase.CloseWebView();
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForTown();
                    });
                    break;
                case BCConstantInGame.GlobalMenuPrepare:
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                    LocalMonoExt.SetGameObjectActive(Oshirase, false);
                    Oshirase.CloseWebView();
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForPrepare();
                    });
                    break;
                case BCConstantInGame.GlobalMenuOthers:
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                    LocalMonoExt.SetGameObjectActive(Oshirase, false);
                    Oshirase.CloseWebView();
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForOthers();
                    });
                    break;
                case BCConstantInGame.GlobalMenuDungeon:
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                    LocalMonoExt.SetGameObjectActive(Oshirase, false);
                    Oshirase.CloseWebView();
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForDungeonSelect();
                    });
                    break;
                // Codes not listed, including GlobalMenuShop, are ignored.
                default:
                    break;
            }
        };

        // ステータス値
        StatusParameters.SetStone(GetLocalDocuments().Mahouseki);

        // The callback gets a success flag and a second value that is not read here; on failure
        // the scene leaves for the error scene with EC106.
        BCIAP.Purchaser.CallOnStart((res, reso)=>{
            if (!res)
            {
                GlobalErrorScene.LoadErrorScene(SceneCodeName, "EC106");
            }
            else
            {
                // 言語（通貨）変更によりアイテム情報の取得へ
                if (doc.LastCurrencyCode == BCIAP.Purchaser.CurrentCurrencyCode)
                {
                    lState = LocalState.MenuPlaying;
                }else{
                    // アイテム情報の取得
                    HCObjectsExchange exchange = new HCObjectsExchange();
                    exchange.UpdateCurrencyCode(this, BCIAP.Purchaser.CurrentCurrencyCode,
                        (bo, he) =>
                        {
                            // Success
                            lState = LocalState.MenuPlaying;
                            doc.LastCurrencyCode = BCIAP.Purchaser.CurrentCurrencyCode;
                        },
                        (err) =>
                        {
                            // Error
                            GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), err);
                        });
                }
            }
        });
    }

    protected override void OnStart()
    {
        base.OnStart();

    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        // Only MenuPlaying and WaitingMedalTutorial act. The else-if chain in MenuPlaying handles
        // at most one action per frame, in the order back key, tutorial start, sub-shop buttons,
        // then global menu.
        switch (lState)
        {
            case LocalState.MenuPlaying:
                // その他お知らせ
                if (!IsShowingOshirase)
                {
                    IsShowingOshirase = true;
                    // Opens the notice window with a fixed page address on the first MenuPlaying
                    // frame.
                    Oshirase.OpenWindow("http://www.yahoo.co.jp/");
                }

                if (InputExt.IfBackKeyProcess())
                {
                    // 戻る動作へ
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                    // The back key behaves like the town menu entry, but also passes
                    // GlobalMenuTown with false to SetPartsState before fading.
                    SsGlobalMenu.SetPartsState(BCConstantInGame.GlobalMenuTown, false);
                    LocalMonoExt.SetGameObjectActive(Oshirase, false);
                    Oshirase.CloseWebView();
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForTown();
                    });
                }
                else if (TutorialSession.CheckTutorialMedalProgress(0, TutorialProgressParamsKind.MedalStart))
                {
                    // lState is cleared while the guide is built, then set to
                    // WaitingMedalTutorial. The guide prefab gets a local z of -10, is parented
                    // under the global menu with its local values kept (SetParent false), is
                    // centred on the bt_text_01 part and played, and tutorial progress is set to
                    // MedalShopCharaAnimationPlayed.
                    lState = LocalState.None;
                    GameObject moga = Instantiate(Resources.Load("Prefabs/Tutorial/TutorialTouchGuide"))
                        as GameObject;
                    moga.SetLocalPosition(0, 0, -10f);
                    moga.transform.SetParent(SsGlobalMenu.gameObject.transform, false);
                    moga.Set2DPosition(ButtonMenu.GetCenterOfPart("bt_text_01"));
                    moga.GetComponent<SsSprite>().Play();

                    TutorialSession.SetTutorialMedalProgress(TutorialProgressParamsKind.MedalShopCharaAnimationPlayed);
                    lState = LocalState.WaitingMedalTutorial;
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, ButtonMenu.CheckProcForParts(shopCharaButtons)))
                {
                    // キャラに移動
                    LssProc.BlinkSpritesForUI(ButtonMenu, this,
                                                   shopCharaButtons,
                                                   () =>
                                                   {
                                                       // Runs after the blink: click sound, then the chara
                                                       // sub-shop loads; hit testing and blinking both use
                                                       // the five part names in shopCharaButtons, and the
                                                       // item and mana stone buttons follow the same
                                                       // pattern with their own lists.
                                                       AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                                       WaitingScene.LoadWaitSceneForShopChara();
                                                   });
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, ButtonMenu.CheckProcForParts(shopItemButtons)))
                {
                    // アイテムに移動
                    LssProc.BlinkSpritesForUI(ButtonMenu, this,
                                                   shopItemButtons,
                                                   () =>
                                                   {
                                                       AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                                       WaitingScene.LoadWaitSceneForShopItem();
                                                   });
                }
                else if (InputExt.MouseProcessIfDown(Camera.main, ButtonMenu.CheckProcForParts(shopMoneyButtons)))
                {
                    // マナストーン
                    LssProc.BlinkSpritesForUI(ButtonMenu, this,
                                                   shopMoneyButtons,
                                                   () =>
                                                   {
                                                       AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                                       WaitingScene.LoadWaitSceneForShopMoney();
                                                   });
                }
                else if (InputExt.MouseProcessIfDown(Camera.main,
                                         (p) =>
                                         {
                                             // Taps not taken by the sub-shop buttons are offered
                                             // to the global menu last.
                                             return SsGlobalMenu.MouseProc(p);
                                         }))
                {
                }
                break;
            case LocalState.WaitingMedalTutorial:
                // During the tutorial only the chara button responds; the back key, the other
                // buttons and the global menu are ignored, and lState stays here until the scene
                // changes.
                if (InputExt.MouseProcessIfDown(Camera.main, ButtonMenu.CheckProcForParts(shopCharaButtons)))
                {
                    // キャラに移動
                    LssProc.BlinkSpritesForUI(ButtonMenu, this,
                                                   shopCharaButtons,
                                                   () =>
                                                   {
                                                       AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                                                       WaitingScene.LoadWaitSceneForShopChara();
                                                   });
                }
                break;
            default:
                break;
        }
    }

    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);
        // Every focus change, gained or lost, sets ForcusComesBack after the base handling.
        ForcusComesBack = true;
    }
}
