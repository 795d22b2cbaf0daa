/*
 * Runs the paid mana stone shop. An age-band prompt must be answered before the purchase list
 * opens, and each purchase goes through BCUnityIAP, with results credited to the local documents.
 * OnAwake wires the global menu (or hides it when the shop was entered from a dungeon), shows the
 * stone count and sets lState to ConfirmAge. OnStart installs the purchase handler on the item
 * list, and OnPlayerUpdate then steps ConfirmAge to WaitConfirmAge to MenuPlaying as the age
 * window reports back. Leaving returns to the shop main scene, or for a dungeon visit purges the
 * session and resumes paused dungeon data.
 */
using UnityEngine;
using UnityEngine.Purchasing;

public class ShopMoneyScene : HSDLocalScene
{
    //** Public references
    // グローバルメニュー
    public SsMainMenu SsGlobalMenu;
    // タイトル
    public SsSprite Banner;
    // 確認窓1
    public Window01Component Win01;
    // 確認窓2
    public Window02Component Win02;
    // 年齢窓3
    public WindowAgeComponent ConfirmAgeWindow;
    // リスト＋コンテンツ部分
    public ShopItemListSetComponent ItemListAndWindow;
    // ステータス値
    public StatusParamsComponent StatusParameters;
    // 戻る
    public SsSprite ReturnButton;
    // アンカー
    public LocalAnchorPoints Anchors;
    // フェード
    public CommonFader Fader;
    // フェード2
    public UICanvasFader UIFader;

    //** Privates
    private enum LocalState
    {
        /// <summary>
        /// ConfirmAge is a one-frame setup step, WaitConfirmAge forwards input to the age window,
        /// MenuPlaying runs the shop list, and None ignores input while a window opens or a scene
        /// fades.
        /// </summary>
        None,
        ConfirmAge,
        WaitConfirmAge,
        MenuPlaying
    }

    /// <summary>
    /// Read each frame by OnPlayerUpdate; written there, by the global menu callbacks and by the
    /// age window callbacks.
    /// </summary>
    private LocalState lState;
    /// <summary>
    /// One-shot flag: false until the first MenuPlaying frame opens the stone list, so the list is
    /// opened only once per scene through this path.
    /// </summary>
    private bool IsShowingOshirase;

    protected override SceneNameCode SceneCodeName
    {
        get
        {
            return SceneNameCode.ShopMoneyScene;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        // From a dungeon the global menu is hidden, so the only ways out are the return button and
        // cancelling the age prompt, and both resume the dungeon instead of loading the shop main
        // scene.
        if (GetMainGameData().MoveShopFromDungeon)
        {
            // ダンジョンからのショップの場合
            LocalMonoExt.SetGameObjectActive(SsGlobalMenu, false);
        }
        else
        {
            // グローバルメニューの設定
            SsGlobalMenu.SetPartsState(3, false);
            // Most destinations follow one pattern: clear lState so the update loop stops taking
            // input, play the confirm sound, show the canvas fader and load the target waiting
            // scene once the fade-out finishes.
            SsGlobalMenu.OnMenuClicked = (n) =>
            {
                print(n);
                switch (n)
                {
                    case BCConstantInGame.GlobalMenuTown:
                        // フラグなし
                        lState = LocalState.None;

                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForTown();
                        });
                        break;
                    case BCConstantInGame.GlobalMenuPrepare:
                        // フラグなし
                        lState = LocalState.None;

                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForPrepare();
                        });
                        break;
                    case BCConstantInGame.GlobalMenuShop:
                        // フラグなし
                        lState = LocalState.None;

                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForShopMain();
                        });
                        break;
                    case BCConstantInGame.GlobalMenuOthers:
                        // フラグなし
                        lState = LocalState.None;

                        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46); // 決定
                        UIFader.gameObject.SetActive(true);
                        UIFader.SetFaderEnable(true);
                        UIFader.SetFullBlackToFadeout();
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForOthers();
                        });
                        break;
                    case BCConstantInGame.GlobalMenuDungeon:
                        // フラグなし
                        lState = LocalState.None;

                        UIFader.gameObject.SetActive(true);
                        UIFader.PlayFadeOut(() =>
                        {
                            WaitingScene.LoadWaitSceneForDungeonSelect();
                        });
                        break;
                    // Any other menu code is ignored and lState is left unchanged.
                    default:
                        break;
                }
            };
        }

        // ステータス値
        StatusParameters.SetStone(GetLocalDocuments().Mahouseki);

        BCGoogleAds.ShowBanner();
        Banner.SetPictAreaTemporary("title", 0, 96);

        IsShowingOshirase = false;
        // The return button stays hidden until an age band is chosen; OnWindowAgeSelected shows it
        // again.
        LssProc.SetGameObjectActive(ReturnButton, false);

        // マナストーン購入モードへ
        ItemListAndWindow.SetMahousekiPurchaseMode();

        // 起動直後は年齢確認をしてください
        lState = LocalState.ConfirmAge;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // 継続窓の閉じるコールバック
        LocalMonoExt.SetGameObjectActive(Win02, false);
        // Win02 and the age window start hidden; the age window is opened later by the ConfirmAge
        // step in OnPlayerUpdate.
        LocalMonoExt.SetGameObjectActive(ConfirmAgeWindow, false);
        // Runs when a detail window's submit closes: the entry's ShopEntryId is handed to
        // BCUnityIAP.ProcessIAP with four callbacks, for success, store failure, server check
        // failure and IAP error, and only the success callback changes the documents.
        ItemListAndWindow.OnDetailSubmitClosed = (ent) =>
        {
            BCUnityIAP.ProcessIAP(this, ent.OriginalEntry.ShopEntryId,
            (bo, he) =>
            {
                // OnFinished
                if (ent.OriginalEntry != null)
                {
                    // Paid and free stones are credited separately and the price is added to the
                    // running spend total; the int cast drops any fraction, so a price of 120.99
                    // adds 120.
                    doc.MoneyMahouseki += ent.OriginalEntry.YuuryouStones;
                    doc.FreeMahouseki += ent.OriginalEntry.MuryouStones;
                    doc.SouKakinGaku += (int)ent.Price;
                    // For this one entry id, the ad-skip flag is set on the documents, the banner
                    // is hidden, the entry is removed from the master list, and the list is
                    // reopened so the bought entry is no longer shown.
                    if (ent.OriginalEntry.ShopEntryId == "item_d_001")
                    {
                        doc.SkipAdFlag = true;
                        BCGoogleAds.SetBannerInvisible(doc.SkipAdFlag);
                        BCGoogleAds.HideBanner();
                        ShopEntriesMaster.TheInstance.RemoveAdRemoveItem();
                        ItemListAndWindow.OpenShopByMoneyList(ShopEntriesMaster.TheInstance.ManaStoneEntries,
                                                               this);
                    }
                }
                // The success path and a user cancel both end this way: hide the fader and refresh
                // the stone display from the documents.
                LocalMonoExt.SetGameObjectActive(Fader, false);
                StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
            },
            (p, pre) =>
            {
                // OnPurchaseFailed
                if (pre == PurchaseFailureReason.UserCancelled)
                {
                    // A user cancel is not treated as an error; the scene stays usable with the
                    // balance unchanged.
                    LocalMonoExt.SetGameObjectActive(Fader, false);
                    StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
                }
                else
                {
                    // Any other store failure reason leaves for the error scene with sub-code 1
                    // and EC105; server check failures use sub-code 2 with the server's message,
                    // and IAP errors use sub-code 3 with EC106.
                    GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), "EC105");
                }
            },
            (err) =>
            {
                // OnServerCheckFail
                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), err);
            },
            (errorIAP) =>
            {
                //IAP error
                GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), "EC106");
            });
        };
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        // Drives the scene's state machine once per frame; None and any other state do nothing.
        switch (lState)
        {
            // On the first MenuPlaying frame the stone list opens, with the ad-remove entry
            // dropped first if the flag is already set so it is not listed; on later frames taps
            // are offered to the global menu.
            case LocalState.MenuPlaying:
                // その他お知らせ
                if (!IsShowingOshirase)
                {
                    IsShowingOshirase = true;
                    if (doc.SkipAdFlag)
                    {
                        ShopEntriesMaster.TheInstance.RemoveAdRemoveItem();
                    }
                    ItemListAndWindow.OpenShopByMoneyList(ShopEntriesMaster.TheInstance.ManaStoneEntries,
                                                           this);
                }
                else if (InputExt.MouseProcessIfDown(Camera.main,
                                         (p) => { return SsGlobalMenu.MouseProc(p); }))
                {

                }

                // The return button and the back key share one path, but only while no detail
                // window is open; otherwise the input is left to the item list, which keeps
                // running through OnFrame.
                if (InputExt.MouseProcessIfDown(Camera.main, ReturnButton.CheckPointForInput)
                    || InputExt.IfBackKeyProcess())
                {
                    if (!ItemListAndWindow.WindowOpening)
                    {
                        // 決定を押したらフラグなし
                        lState = LocalState.None;

                        // Blink the return button, then play the back sound and leave: a dungeon
                        // visit reads the server epoch time before InitSession and writes it back
                        // after, so that value survives the purge, then restores the paused
                        // dungeon if PauseData reports one; otherwise the shop main scene loads.
                        LssProc.BlinkSprite(ReturnButton, this, string.Empty, false,
                                            () =>
                                            {
                                                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02); // 戻る
                                                if (GetMainGameData().MoveShopFromDungeon)
                                                {
                                                    //ServerTime
                                                    long unixTime = GetMainGameData().ServerUnixEpochTime;

                                                    //ALL Cashed data purge
                                                    InitSession();

                                                    //ServerTime
                                                    GetMainGameData().ServerUnixEpochTime = unixTime;

                                                    //Pause Data getter check.
                                                    if (PauseData.CheckPausedData())
                                                    {
                                                        DebugScene.restoreDungeonProc(GetMainGameData(), doc);
                                                    }
                                                }
                                                else
                                                {
                                                    WaitingScene.LoadWaitSceneForShopMain();
                                                }
                                            });
                        // Returning here skips OnFrame for this frame, since the scene is already
                        // leaving.
                        return;
                    }
                }

                // Lets the item list and its windows process input on each MenuPlaying frame.
                ItemListAndWindow.OnFrame();
                break;
            // Runs for one frame only: lState goes to None at once, so the callbacks below are
            // installed a single time, and input is ignored until OpenWindow's completion callback
            // moves the state to WaitConfirmAge.
            case LocalState.ConfirmAge:
                lState = LocalState.None;

                // A tap on the global menu is still honoured on this setup frame.
                InputExt.MouseProcessIfDown(Camera.main,
                                            (p) => { return SsGlobalMenu.MouseProc(p); });

                // Cancelling the age prompt fades out and leaves the shop the same way the return
                // button does, but without the back sound.
                ConfirmAgeWindow.OnWindowCancelClosed = () =>
                {
                    Fader.PlayFadeOut(() =>
                    {
                        if (GetMainGameData().MoveShopFromDungeon)
                        {
                            //ServerTime
                            long unixTime = GetMainGameData().ServerUnixEpochTime;

                            //ALL Cashed data purge
                            InitSession();

                            //ServerTime
                            GetMainGameData().ServerUnixEpochTime = unixTime;

                            //Pause Data getter check.
                            if (PauseData.CheckPausedData())
                            {
                                DebugScene.restoreDungeonProc(GetMainGameData(), doc);
                            }
                        }
                        else
                        {
                            WaitingScene.LoadWaitSceneForShopMain();
                        }
                    });
                };
                // Choosing an age band stores n on the main game data, shows the return button and
                // switches to MenuPlaying, so the stone list opens on the next update.
                ConfirmAgeWindow.OnWindowAgeSelected = (n) =>
                {
                    GetMainGameData().MoneyShopAgeLimit = n;
                    LssProc.SetGameObjectActive(ReturnButton, true);

                    lState = LocalState.MenuPlaying;
                };
                //お知らせ
                ConfirmAgeWindow.OpenWindow("未成年者がマナストーンを購入する場合には\n必ず保護者の同意が必要です。\nまた、年齢帯によって購入制限があります。\nあなたの年齢帯のボタンをタップしてください。",
                                             () =>
                                             {
                                                 lState = LocalState.WaitConfirmAge;
                                             });
                break;
            // While the prompt is up, the back key goes to the window; otherwise a tap is offered
            // to the global menu first and, if that does not take it, to the age window.
            case LocalState.WaitConfirmAge:
                //規約同意
                if (InputExt.IfBackKeyProcess())
                {
                    ConfirmAgeWindow.BackKeyProcess();
                }
                else
                {
                    if (InputExt.MouseProcessIfDown(Camera.main,
                                                    (p) => { return SsGlobalMenu.MouseProc(p); }))
                    {
                    }
                    else if (InputExt.MouseProcessIfDown(Camera.main,
                                                         (p) => { return ConfirmAgeWindow.MouseProc(p); }))
                    {
                    }
                }
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// After the base handling, every focus change, gained or lost, sets ForcusComesBack.
    /// </summary>
    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);
        ForcusComesBack = true;
    }
}
