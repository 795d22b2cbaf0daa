/*
 * Runs the item composition screen. OnAwake wires callbacks on the equip window, both dialogs and
 * the global menu, then loads master data, downloads and icons and fades in; input stays blocked
 * until that fade-in sets Playing. OnPlayerUpdate routes input by state: dialog, skit and
 * image-window states take input and return, tutorial steps keyed by session-store flags suppress
 * normal input while isTutorialMode is true, and otherwise the execute and back buttons act. A
 * confirmed composition is applied to a fresh FakeDocuments instance in fake mode, or sent to the
 * server, whose reply gives the success level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NewItemGouseiScene : HSDLocalScene
{
    public CommonFader Fader;
    public UICanvasFader CanvasFader;
    public LocalAnchorPoints GUIAnchor;
    public Canvas MainCanvas;

    public SsSprite WillCompoSkl;

    //------UI関係
    public SsMessageWindows MessageDialog;
    public SsSprite UITopStatusCoin;
    public StatusFieldComponent StatusField;
    public HPGaugeComponent HPGauge;
    public StatusParamsComponent StatusParameters;
    public CharaDetailRoot TownCharaDetailRoot;
    public SsMainMenu SsGlobalMenu;

    public SsSprite ButtonExecute;

    public WindowEquipComponent BaseWindowEquip;
    public WindowCompoVerifyComponent CompoVerifyWindow;
    public WindowCompoAfterComponent CompoAfterWindow;

    public Window04Component ImageWindow;

    public Window02Component Win02;

    public SsSprite WindowEquipCoin;
    public GameObject WindowEquipCoinObject;

    public SsSprite WindowEquipSprite;
    //---VIVID UI
    public CharaAndBaloon Balloon;

    /// <summary>
    /// Tutorial pointer that starts null; each tutorial step passes the current one to
    /// TutorialSession.CreateTutorialGuide and keeps the sprite it returns.
    /// </summary>
    SsSprite guideForTutorial { get; set; }

    /// <summary>
    /// Created in OnAwake, and advanced by OnFrame on every update while state is PlayinSkit.
    /// </summary>
    SkitPlayer skitPlayer = null;
    /// <summary>
    /// Set true only when the first tutorial image window closes. While it is true, OnPlayerUpdate
    /// returns after the tutorial steps, so normal input never runs, and OK on the result dialog
    /// may start the closing skit.
    /// </summary>
    bool isTutorialMode = false;

    //虹のバナー
    public SsSprite Banner;

    /// <summary>
    /// Selects which input OnPlayerUpdate handles. None blocks all of it, and None is also the
    /// starting value because it is the enum's first member.
    /// </summary>
    LocalState state;

    /// <summary>
    /// Passed to GlobalErrorScene.LoadErrorScene when master loading or the server exchange fails.
    /// </summary>
    protected override SceneNameCode SceneCodeName
    {
        get
        {
            return SceneNameCode.ItemGouseiScene;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        BCGoogleAds.ShowBanner();

        isTutorialMode = false;
        skitPlayer = new SkitPlayer();

        BaseWindowEquip.ParentScene = this;
        BaseWindowEquip.ExplicitInitialize();

        //2016-03-14 合成チュートリアル追加
        if ((!HSDLocalScene.doc.CheckFlag("TutorialGousei")) &&
            (CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(-1)) ||
            PlayerPrefs.GetInt(BCPPKeys.GouseiTutorial, 0) == 1) &&
            DungeonSelectScene.IsGouseiTutorialSkitPassed())
        {
            // Fake mode is chosen only when the document lacks the TutorialGousei flag, the gate
            // is open (session key -1 is stored or the GouseiTutorial pref equals 1), and the
            // dungeon-select tutorial skit has been passed. Fake mode later sends every estimate
            // and execute to a FakeDocuments instance.
            BaseWindowEquip.SetItemFakeGouseiMode();

        }
        else
        {
            //通常
            BaseWindowEquip.SetItemGouseiMode();
        }

        //--コインの消費予定を到達点にテキスト表示しちゃお
        BaseWindowEquip.OnCellTapped = (n) =>
        {
            // When CanTapWhetherFavorites returns true the tap ends here, so the cost estimate is
            // neither shown nor recomputed.
            if (BaseWindowEquip.CanTapWhetherFavorites(n))
            {
                return;
            }

            WindowEquipCoinObject.gameObject.SetActive(true);
            HSDLocalDocuments target_doc = GetLocalDocuments();

            //FAKEでは疑似合成時の値
            if (BaseWindowEquip.WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo)
            {
                // In fake mode the estimate is computed on a fresh FakeDocuments instance instead
                // of the player's documents.
                target_doc = FakeDocuments.CreateInstance();
            }

            // Level 0 with the flag true is the same call made before opening the confirm dialog;
            // only the confirmed paths pass false. The result fills the growth estimate and the
            // cost shown below.
            var result = target_doc.Gousei(BaseWindowEquip.WindowState, 0, true);

            BaseWindowEquip.SetDetailEstimateGrowth(result);

            // The total cost is shown as a negative amount on the window's coin sprite.
            ItemBaikyakuScene.SetCoinValue(WindowEquipCoin, result.TotalRequiredGold, ItemBaikyakuScene.CoinValueMode.Minus);
        };

        //--ダイアログ関連
        CompoVerifyWindow.ParentScene = this;
        // Cancel returns input to Playing, hides the cost estimate, and pops and hides the
        // half-black fader that was pushed when the dialog opened.
        CompoVerifyWindow.OnCloseClicked = () =>
        {
            state = LocalState.Playing;

            WindowEquipCoinObject.SetActive(false);

            Fader.PopPlayHalfBlack();
            Fader.gameObject.SetActive(false);
        };

        // Confirm applies the composition, refreshes the page and icons, and opens the result
        // dialog after the verify dialog's close animation.
        CompoVerifyWindow.OnExecuteClicked = () =>
        {
            var target_doc = GetLocalDocuments();

            //FAKEでは何もせず切り替え処理に入る
            if (BaseWindowEquip.WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo)
            {
                target_doc = FakeDocuments.CreateInstance();
            }

            // Input stays blocked until the result dialog sets ResultComp or the error scene
            // loads.
            state = LocalState.None;

            // The tab's equipment and page are captured before composing, so
            // DecrDiffEquipRefCountAndRelease can compare them with the redrawn page once the
            // icons are re-prepared.
            List<BCEquipEntry> before_equips = HSDLocalScene.doc.AllEquipInTab(BaseWindowEquip.WindowState.CurrentTab);
            int before_page_num = BaseWindowEquip.WindowState.CurrentPage;

            if (BaseWindowEquip.WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo)
            {
                //--疑似なら成功した想定で

                GouseiGrowResult res = target_doc.Gousei(BaseWindowEquip.WindowState, 0, false);

                //--装備中のものは解除して、押せなくする
                BaseWindowEquip.WindowState.SetDisablePosIfEquipped(HSDLocalScene.doc);

                // The fake branch makes no server call: the composition was applied just above on
                // the fake documents with level 0. The tutorial guide is hidden here.
                LssProc.SetGameObjectActive(guideForTutorial, false);

                BaseWindowEquip.WindowState.ClearSelectedState();

                BaseWindowEquip.reflesh = true;

                // ページ再描画
                BaseWindowEquip.WindowState.ResetGouseiTabChange(BaseWindowEquip.WindowState.CurrentTab);
                BaseWindowEquip.RedrawPage();

                WindowEquipCoinObject.SetActive(false);

                BaseWindowEquip.PrepareIcons(() =>
                {
                    BaseWindowEquip.SetIcons();
                    BaseWindowEquip.DecrDiffEquipRefCountAndRelease(before_equips, before_page_num);
                });

                // Assigned before CloseWindowAndChangeState, so the result dialog opens, and state
                // becomes ResultComp, only after the close animation ends.
                CompoVerifyWindow.OnCloseAnimationFinished = () =>
                {
                    CompoAfterWindow.StartWindow(res, 0, BaseWindowEquip.WindowState.CurrentTab);

                    state = LocalState.ResultComp;
                };

                CompoVerifyWindow.CloseWindowAndChangeState();

            }
            else
            {
                // This first call, with the flag true, only supplies TargetID and SourceIDs for
                // the request; res is replaced once the server replies.
                GouseiGrowResult res = target_doc.Gousei(BaseWindowEquip.WindowState, 0, true);

                HCObjectsExchange hoe = new HCObjectsExchange();

                // On success, the reply's info.result becomes the success level, and it defaults
                // to 0 when absent. On failure, the error scene is loaded and state stays None.
                hoe.GouseiEquips(this, res.TargetID, res.SourceIDs, (body, head) =>
                {

                    int successLevel = JsonDataExt.GetInt(body["info"], "result", 0);

                    // Applies the composition locally with the server's success level; this result
                    // is what the result dialog shows.
                    res = target_doc.Gousei(BaseWindowEquip.WindowState, successLevel, false);

                    //--装備中のものは解除して、押せなくする
                    BaseWindowEquip.WindowState.SetDisablePosIfEquipped(HSDLocalScene.doc);
                    BaseWindowEquip.WindowState.ClearSelectedState();

                    BaseWindowEquip.reflesh = true;

                    // ページ再描画
                    BaseWindowEquip.WindowState.ResetGouseiTabChange(BaseWindowEquip.WindowState.CurrentTab);
                    BaseWindowEquip.RedrawPage();

                    // Gold is deducted locally by the applied cost (for example, 1200 gold and a
                    // cost of 300 leave 900), and the top coin display is refreshed.
                    GetLocalDocuments().Gold -= res.TotalRequiredGold;
                    StatusParamsComponent.SetCoinOtherTarget(UITopStatusCoin, GetLocalDocuments().Gold);

                    WindowEquipCoinObject.SetActive(false);

                    BaseWindowEquip.PrepareIcons(() =>
                    {
                        BaseWindowEquip.SetIcons();
                        BaseWindowEquip.DecrDiffEquipRefCountAndRelease(before_equips, before_page_num);
                    });

                    CompoVerifyWindow.OnCloseAnimationFinished = () =>
                    {
                        CompoAfterWindow.StartWindow(res, successLevel, BaseWindowEquip.WindowState.CurrentTab);

                        state = LocalState.ResultComp;
                    };

                    CompoVerifyWindow.CloseWindowAndChangeState();

                }, (err) =>
                {
                    GlobalErrorScene.LoadErrorScene(SceneCodeName, err);
                });
            }

        };

        // In tutorial mode, until session key 6 is stored, OK plays skit915 and then points the
        // guide at the global menu's home part. Otherwise it hides the fader, calls AfterCompo and
        // returns to Playing.
        CompoAfterWindow.OnOKClicked = () =>
        {
            //--2016-03-17 チュートリアル用に
            if (isTutorialMode && !CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(6)))
            {
                Fader.PushPlayHalfBlack(-330f);
                // The first callback runs as the skit starts and switches to PlayinSkit so
                // OnPlayerUpdate advances it; the second runs when the skit ends.
                skitPlayer.SetupSkitForScene(this, Camera.main, Balloon, "skit915", () =>
                {

                    //スキットを再生中へ
                    state = LocalState.PlayinSkit;
                }, () =>
                {
                    guideForTutorial = TutorialSession.CreateTutorialGuide(guideForTutorial, SsGlobalMenu.gameObject.transform, SsGlobalMenu.ThisMainSprite.GetCenterOfPart("home"));

                    HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(6));
                    StatusParamsComponent.SetCoinOtherTarget(UITopStatusCoin, GetLocalDocuments().Gold);

                    Fader.SetGameObjectActive(false);
                    guideForTutorial.SetGameObjectActive(true);

                    // In this state only the global menu's caravan check is polled. Because
                    // isTutorialMode is still true, the tutorial block returns before any normal
                    // input.
                    state = LocalState.WaitingMoveCaravanInGouseiTutorial;
                });
            }
            else
            {
                Fader.SetGameObjectActive(false);

                BaseWindowEquip.AfterCompo();
                state = LocalState.Playing;
            }
        };

        //タブ切り替え時に消費リソース表示を消す
        BaseWindowEquip.OnTabChanged = (n) =>
        {
            // A tab change hides the cost estimate shown for the previous selection.
            WindowEquipCoinObject.SetActive(false);
        };

        // Startup chain: load master data if not already loaded, then reserve loading, reserved
        // downloads, icon preparation, and finally the canvas fade-in whose end sets Playing. A
        // master load failure loads the error scene with EC104.
        masterListManager.StartLoadMasterIfNotLoaded(this, () =>
        {
            InitReserveLoading();

            state = LocalState.None;

            StartReservedDownload(() =>
            {
                BaseWindowEquip.PrepareIcons(() =>
                {
                    BaseWindowEquip.SetIcons();

                    //---- フェードイン処理
                    CanvasFader.PlayFadeIn(() =>
                    {
                        state = LocalState.Playing;
                    });
                });
            });
        }, () =>
        {
            GlobalErrorScene.LoadErrorScene(SceneCodeName, "EC104");
        });

        //--グローバルメニューからの遷移
        SsGlobalMenu.OnMenuClicked = (n) =>
        {
            print(n);

            // Menu codes 1–5 each play SE46 and fade out before loading a waiting scene. Codes 1,
            // 2 and 5 set None first to block input; 3 and 4 leave state unchanged during the
            // fade. Code 3 fades the sprite Fader from full black, while the others use the canvas
            // fader, with 2 and 4 enabling it first. Any other code does nothing.
            switch (n)
            {
                case 1:
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForTown();
                    });
                    break;
                case 2:
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForPrepare();
                    });
                    break;
                case 3:
                    Fader.gameObject.SetActive(true);
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    Fader.SetFullBlackToFadeout();
                    Fader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForShopMain();
                    });
                    break;
                case 4:
                    CanvasFader.gameObject.SetActive(true);
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForOthers();
                    });
                    break;
                case 5:
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForDungeonSelect();
                    });
                    break;
            }
        };

        string[] partsNames = { "tab03a", "tab03b_off", "tab03_text_off", "tab03_text_on" };
        // These four parts of the window sprite are hidden for this scene.
        WindowEquipSprite.SetPartsVisible(false, partsNames);

        // The top coin display starts from the player's current gold.
        StatusParamsComponent.SetCoinOtherTarget(UITopStatusCoin, GetLocalDocuments().Gold);
    }

    /// <summary>
    /// Parts of the submit button that blink before the confirm dialog opens.
    /// </summary>
    private string[] gouseiBtnParts = { "part 1", "part 2", "part 3", "text" };

    protected override void OnStart()
    {
        base.OnStart();

        ///--フェードイン処理
        CanvasFader.SetFullBlack();

        // These three start inactive and are brought up later by the dialog, skit and image-window
        // calls.
        CompoVerifyWindow.SetGameObjectInactiveAtLeaveOnStart();
        Balloon.SetGameObjectInactiveAtLeaveOnStart();
        ImageWindow.SetGameObjectInactiveAtLeaveOnStart();

        //虹背景
        Banner.SetPictAreaTemporary("title", 0, 432);

        //スタートでは閉じるボタンを非表示にしておく
        BaseWindowEquip.CloseButton.gameObject.SetActive(false);
        // Only the back button is shown at start; the close button is hidden just above.
        BaseWindowEquip.BackButton.gameObject.SetActive(true);

        BaseWindowEquip.SubmitButton.SetPictAreaTemporary("text", 0, 80);

        // The cost estimate stays hidden until a cell tap shows it.
        WindowEquipCoinObject.gameObject.SetActive(false);

        // The shortage window stays hidden until KingakuHusoku opens it.
        Win02.SetGameObjectActive(false);
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        // None blocks everything, including the tutorial trigger and the button checks below.
        if (state == LocalState.None) return;

        //ダイアログ
        if (state == LocalState.ConfirmComp)
        {
            // In tutorial mode the back key does not close the confirm dialog, so only its mouse
            // handling is live.
            if (InputExt.IfBackKeyProcess() && !isTutorialMode)
            {
                CompoVerifyWindow.BackKeyProcess();
                return;
            }

            // Each modal state handles its own input and returns, so nothing below runs while a
            // dialog, skit or image window is up.
            InputExt.MouseProcessIfDownChain(Camera.main,
                CompoVerifyWindow.MouseProc);
            return;
        }
        else if (state == LocalState.ResultComp)
        {
            if (InputExt.IfBackKeyProcess())
            {
                CompoAfterWindow.BackKeyProcess();
                return;
            }

            InputExt.MouseProcessIfDownChain(Camera.main,
                CompoAfterWindow.MouseProc);
            return;
        }
        else if (state == LocalState.PlayinSkit)
        {
            // The skit advances every frame. The back key goes first to the balloon's confirm
            // window and then to the balloon.
            skitPlayer.OnFrame();

            if (InputExt.IfBackKeyProcess())
            {
                Balloon.ConfirmWindow.BackKeyProcess();
                Balloon.BackKeyProcess();
                return;
            }
            return;
        }
        else if (state == LocalState.PlayingImageWindow)
        {
            if (InputExt.IfBackKeyProcess())
            {
                ImageWindow.BackKeyProcess();
                return;
            }

            InputExt.MouseProcessIfDown(Camera.main,
                ImageWindow.MouseProc);
            return;
        }
        else if (state == LocalState.WaitingMoveCaravanInGouseiTutorial)
        {
            // These two states poll one handler and then fall through to the tutorial and
            // execute-button checks below.
            InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.CheckGlobalMenuCaravan);
        }
        else if (state == LocalState.PlayingWindow02)
        {
            InputExt.MouseProcessIfDownChain(Camera.main, Win02.MouseProc);
        }

        //--2016-03-15 ダンジョンでお話イベントが終わったら、合成画面で確認、そして説明する（皆からするとこれが1回目）
        if ((!HSDLocalScene.doc.OtherFlags.Contains("TutorialGousei")) && 
            CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(1)) &&
            (!CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(2))))
        {
            // Runs when OtherFlags lacks TutorialGousei, session key 1 is stored and key 2 is not.
            // Re-entry is held off by the early-returning skit and image-window states, and
            // finally by storing key 2 when the image window closes.
            Fader.PushPlayHalfBlack(-330f);
            skitPlayer.SetupSkitForScene(this, Camera.main, Balloon, "skit914", () =>
            {
                //スキットを再生中へ
                state = LocalState.PlayinSkit;
            }, () =>
            {
                state = LocalState.None;

                // The skit's end callback sets None and opens the msg005 image window. The
                // window's close callback places the guide on the first icon, stores key 2, turns
                // tutorial mode on and returns to Playing.
                ImageWindow.SetupAndOpen(this, "msg005", () =>
                {
                    state = LocalState.PlayingImageWindow;
                }, () =>
                {
                    guideForTutorial = TutorialSession.CreateTutorialGuide(guideForTutorial, BaseWindowEquip.EquipWindowMain.gameObject.transform, BaseWindowEquip.EquipWindowMain.GetCenterOfPart("icon_base01"));

                    HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(2));

                    isTutorialMode = true;

                    Fader.PopPlayHalfBlack();
                    Fader.SetGameObjectActive(false);

                    state = LocalState.Playing;
                });
            });
        }

        //--  合成チュートリアル用スキップ
        if (isTutorialMode)
        {
            // Steps advance through session keys 3, 4 and 5 in order. Each step accepts only its
            // own tap and then moves the guide on: first icon, second icon, execute button, and
            // finally the dialog's compose button.
            if (!CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(3)))
            {
                if (InputExt.MouseProcessIfDownChain(Camera.main, BaseWindowEquip.MouseProcTutorial1)
                )
                {
                    HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(3));

                    guideForTutorial = TutorialSession.CreateTutorialGuide(guideForTutorial, BaseWindowEquip.EquipWindowMain.gameObject.transform, BaseWindowEquip.EquipWindowMain.GetCenterOfPart("icon_base02"));
                }
            }
            else if (!CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(4)))
            {
                if (InputExt.MouseProcessIfDownChain(Camera.main, BaseWindowEquip.MouseProcTutorial2)
                )
                {
                    HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(4));

                    guideForTutorial = TutorialSession.CreateTutorialGuide(guideForTutorial, ButtonExecute.gameObject.transform, ButtonExecute.GetCenterOfPart("text"));
                    guideForTutorial.transform.Translate(0f, 0f, -400f);
                }
            }
            else if (!CheckGameSessionStoreA(TutorialSession.GetTutorialGouseiSessionKey(5)))
            {
                //---確認ダイアログはIFの影響を受けないように
                if (InputExt.MouseProcessIfDown(Camera.main, ButtonExecute.CheckProcForPart("text")) 
                    && BaseWindowEquip.WindowState.IsReadyToGousei())
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

                    HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(5));

                    guideForTutorial = TutorialSession.CreateTutorialGuide(guideForTutorial, CompoVerifyWindow.gameObject.transform, CompoVerifyWindow.MainWindowSprite.GetCenterOfPart("bt_compo"));

                    // The tutorial estimates on a fresh FakeDocuments instance whatever the window
                    // mode.
                    HSDLocalDocuments target_doc = FakeDocuments.CreateInstance();
                    var result = target_doc.Gousei(BaseWindowEquip.WindowState, 0, true);

                    // When IsNoResults is true no dialog opens, although key 5 is already stored.
                    if (!result.IsNoResults())
                    {
                        //--------合成ボタンを光らせてから表示
                        LssProc.BlinkSpritesForUI(BaseWindowEquip.SubmitButton, this, gouseiBtnParts, () =>
                        {
                            //---- フェードインダイアログ
                            Fader.PushPlayHalfBlack(-80f);
                            CompoVerifyWindow.StartWindow(BaseWindowEquip.WindowState, target_doc, result);
                            state = LocalState.ConfirmComp;
                        });
                    }
                }
            }

            //--チュートリアル中は通常動作を抑止
            return;
        }

        // This execute check is not limited to Playing; outside tutorial mode it runs in any state
        // that reaches this point.
        if (InputExt.MouseProcessIfDown(Camera.main, ButtonExecute.CheckProcForPart("text")))
        {
            //--足りているか確認
            GouseiGrowResult g = HSDLocalScene.doc.Gousei(BaseWindowEquip.WindowState, 0, true);
            // The cost is checked on HSDLocalScene.doc before readiness is checked, and fake mode
            // skips the check. For example, 500 gold against a cost of 800 opens the shortage
            // window and returns.
            if (GetLocalDocuments().Gold < g.TotalRequiredGold && BaseWindowEquip.WindowState.WindowMode != EquipWindowState.EquipWindowMode.FakeCompo)
            {
                //足りない
                KingakuHusoku();
                return;
            }
            
            if (BaseWindowEquip.WindowState.IsReadyToGousei())
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

                //---- 通常は通常のドキュメント、疑似の場合は擬似した状態にするドキュメントを入れる。
                var target_doc = GetLocalDocuments();
                // Fake mode estimates on a FakeDocuments instance, and the execute handler makes
                // the same choice again when confirmed.
                if (BaseWindowEquip.WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo)
                {
                    target_doc = FakeDocuments.CreateInstance();
                }

                var result = target_doc.Gousei(BaseWindowEquip.WindowState, 0, true);

                // The dialog opens only after the submit button's blink ends, with a half-black
                // fader pushed underneath; state becomes ConfirmComp at that point.
                if (!result.IsNoResults())
                {
                    //--------合成ボタンを光らせてから表示
                    LssProc.BlinkSpritesForUI(BaseWindowEquip.SubmitButton, this, gouseiBtnParts, () =>
                    {
                        //---- フェードインダイアログ
                        Fader.PushPlayHalfBlack(-80f);
                        CompoVerifyWindow.StartWindow(BaseWindowEquip.WindowState, target_doc, result);
                        state = LocalState.ConfirmComp;
                    });
                }
            }
        }

        //通常時の処理
        if (state == LocalState.Playing)
        {
            // Global menu taps are checked first; the menu handler set in OnAwake performs the
            // scene change.
            InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.MouseProc);

            //IFL処理もこの段階で完了しておく
            if (InputExt.IfBackKeyProcess() && BaseWindowEquip.SkillDetailOpening)
            {
                // While skill detail is open, the back key closes it instead of leaving the scene.
                BaseWindowEquip.BackKeyProcess();
                return;
            }

            // A tap consumed by the equip window ends the frame, so the back button is not checked
            // in the same frame.
            if (InputExt.MouseProcessIfDownChain(Camera.main,
                BaseWindowEquip.MouseProc))
            {
                return;
            }

            //---戻るボタンと、IFボタンを使った場合
            if ((InputExt.MouseProcessIfDown(Camera.main, BaseWindowEquip.CheckBackButton)) ||

                (InputExt.IfBackKeyProcess() && !BaseWindowEquip.SkillDetailOpening)
            )
            {
                //---OMCUT @暗転
                LssProc.BlinkSpritesForUI(BaseWindowEquip.BackButton, this, new[] { "part 1", "part 2", "icon" }, () =>
                {
                    // After the back button blinks, input is blocked and the canvas fades out into
                    // the waiting scene for preparation.
                    state = LocalState.None;

                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                    CanvasFader.SetGameObjectActive(true);

                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForPrepare();
                    });
                });

                return;
            }
        }
    }

    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);

        // Set on every focus change, whether focus is gained or lost.
        ForcusComesBack = true;
    }

    /// <summary>
    /// None blocks input. ConfirmComp, ResultComp, PlayinSkit and PlayingImageWindow give input to
    /// one window and return. WaitingMoveCaravanInGouseiTutorial and PlayingWindow02 poll one
    /// handler and fall through. Playing enables the normal handlers.
    /// </summary>
    enum LocalState
    {
        None,
        FadeIn,
        Playing,
        ConfirmComp,
        ResultComp,
        PlayinSkit,
        PlayingImageWindow,
        WaitingMoveCaravanInGouseiTutorial,
        PlayingWindow02,
    }

    //---合成に足りていない
    void KingakuHusoku()
    {
        // The close handler is set before the window starts, so closing it returns to Playing and
        // hides the fader dimmed by the start callback.
        Win02.OnWindowClosed = () =>
        {
            Fader.SetGameObjectActive(false);
            state = LocalState.Playing;
        };

        string message = "コインが不足していて\n合成をできません。";

        Win02.SetActiveAndStart(message, () =>
        {
            Fader.PlayHalfBlack(-80f);
            state = LocalState.PlayingWindow02;
        });
    }
}
