using System;
using System.Collections.Generic;
using UnityEngine;

//売却シーン、所持している装備から売るものを選ばせ、コインに換える
public class ItemBaikyakuScene : HSDLocalScene
{
    public CommonFader Fader;
    public UICanvasFader CanvasFader;

    //------UI関係
    public SsSprite UITopStatusCoin;
    public SsMainMenu SsGlobalMenu;

    public WindowEquipComponent BaseWindowEquip;
    public WindowSaleVerifyComponent SaleVerifyWindow;
    public Window02Component SaleResultMessageWindow;

    //売却予定のコイン
    public SsSprite WindowEquipCoin;
    public GameObject WindowEquipCoinObject;

    LocalState state;

    //売却の結果（サーバーの返事と確認ウィンドウの閉じ終わりの両方を待つ）
    bool saleAnswered;
    bool verifyWindowClosed;
    string saleResultMessage;

    public enum CoinValueMode
    {
        Plus,
        Minus,
    }

    /// <summary>
    /// コインの増減の見込みを表示する（売却は＋、合成は－）
    /// </summary>
    public static void SetCoinValue(SsSprite target, int value, CoinValueMode mode)
    {
        int max = 999999;
        if (value > max)
        {
            value = max;
        }
        if (value < 0)
        {
            value = 0;
        }
        int[] digits = value.SplitToTrimmedDigit(6);
        target.SetPictAreaTemporaryForTrimmedDigit("num_100000", 176, 552, 16, digits[0]);
        target.SetPictAreaTemporaryForTrimmedDigit("num_10000", 176, 552, 16, digits[1]);
        target.SetPictAreaTemporaryForTrimmedDigit("num_1000", 176, 552, 16, digits[2]);
        target.SetPictAreaTemporaryForTrimmedDigit("num_100", 176, 552, 16, digits[3]);
        target.SetPictAreaTemporaryForTrimmedDigit("num_10", 176, 552, 16, digits[4]);
        target.SetPictAreaTemporaryForTrimmedDigit("num_1", 176, 552, 16, digits[5]);
        target.SetForceVisible("plus", mode == CoinValueMode.Plus);
        target.SetForceVisible("minus", mode == CoinValueMode.Minus);
    }

    protected override SceneNameCode SceneCodeName
    {
        get
        {
            return SceneNameCode.ItemBaikyakuScene;
        }
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        BCGoogleAds.ShowBanner();

        BaseWindowEquip.ParentScene = this;
        BaseWindowEquip.ExplicitInitialize();
        BaseWindowEquip.SetItemBaikyakuMode();

        //--売却額の見込みを表示
        BaseWindowEquip.OnCellTapped = (n) =>
        {
            WindowEquipCoinObject.SetActive(BaseWindowEquip.WindowState.IsReadyToBaikyaku());
            SetCoinValue(WindowEquipCoin, GetLocalDocuments().GetBaikyakuKakaku(BaseWindowEquip.WindowState), CoinValueMode.Plus);
        };

        //タブ切り替え時に売却額の表示を消す
        BaseWindowEquip.OnTabChanged = (n) =>
        {
            WindowEquipCoinObject.SetActive(false);
        };

        //--ダイアログ関連
        SaleVerifyWindow.ParentScene = this;
        SaleVerifyWindow.OnCloseClicked = () =>
        {
            state = LocalState.None;
        };

        SaleVerifyWindow.OnCloseAnimationFinished = () =>
        {
            verifyWindowClosed = true;
            if (saleAnswered)
            {
                showSaleResult();
                return;
            }
            if (state == LocalState.None)
            {
                //売らずに閉じた
                Fader.PopPlayHalfBlack();
                Fader.SetGameObjectActive(false);
                state = LocalState.Playing;
            }
        };

        SaleVerifyWindow.OnExecuteClicked = () =>
        {
            state = LocalState.Selling;
            saleAnswered = false;
            verifyWindowClosed = false;
            sell();
        };

        SaleResultMessageWindow.OnWindowClosed = () =>
        {
            Fader.PopPlayHalfBlack();
            Fader.SetGameObjectActive(false);
            state = LocalState.Playing;
        };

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
            switch (n)
            {
                case 1:
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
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
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForShopMain();
                    });
                    break;
                case 4:
                    state = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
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
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.PlayFadeOut(() =>
                    {
                        WaitingScene.LoadWaitSceneForDungeonSelect();
                    });
                    break;
            }
        };

        StatusParamsComponent.SetCoinOtherTarget(UITopStatusCoin, GetLocalDocuments().Gold);
    }

    protected override void OnStart()
    {
        base.OnStart();

        ///--フェードイン処理
        CanvasFader.SetFullBlack();

        SaleVerifyWindow.SetGameObjectInactiveAtLeaveOnStart();
        SaleResultMessageWindow.SetGameObjectActive(false);

        //閉じるボタンは使わず、戻るボタンで戻る
        BaseWindowEquip.CloseButton.gameObject.SetActive(false);
        BaseWindowEquip.BackButton.gameObject.SetActive(true);

        WindowEquipCoinObject.SetActive(false);
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (state)
        {
            case LocalState.ConfirmSale:
                if (InputExt.IfBackKeyProcess())
                {
                    SaleVerifyWindow.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDownChain(Camera.main, SaleVerifyWindow.MouseProc);
                return;

            case LocalState.ResultSale:
                if (InputExt.IfBackKeyProcess())
                {
                    SaleResultMessageWindow.BackKeyProcess();
                    return;
                }
                InputExt.MouseProcessIfDown(Camera.main, SaleResultMessageWindow.MouseProc);
                return;

            case LocalState.Playing:
                playing();
                return;
        }
    }

    void playing()
    {
        InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.MouseProc);

        if (InputExt.IfBackKeyProcess() && BaseWindowEquip.SkillDetailOpening)
        {
            BaseWindowEquip.BackKeyProcess();
            return;
        }

        if (InputExt.MouseProcessIfDownChain(Camera.main, BaseWindowEquip.MouseProc))
        {
            return;
        }

        //--売却ボタン（選んだものがある時だけ出ている）
        if (InputExt.MouseProcessIfDown(Camera.main, BaseWindowEquip.CheckSubmitButton))
        {
            if (!BaseWindowEquip.WindowState.IsReadyToBaikyaku())
            {
                return;
            }

            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            state = LocalState.None;

            LssProc.BlinkSpritesForUI(BaseWindowEquip.SubmitButton, this, BaseWindowEquip.parts, () =>
            {
                //---- フェードインダイアログ
                Fader.PushPlayHalfBlack(-80f);
                SaleVerifyWindow.StartWindow(BaseWindowEquip.WindowState, () =>
                {
                    state = LocalState.ConfirmSale;
                });
            });
            return;
        }

        //---戻るボタンと、IFボタンを使った場合
        if (InputExt.MouseProcessIfDown(Camera.main, BaseWindowEquip.CheckBackButton) ||
            (InputExt.IfBackKeyProcess() && !BaseWindowEquip.SkillDetailOpening))
        {
            LssProc.BlinkSpritesForUI(BaseWindowEquip.BackButton, this, new[] { "part 1", "part 2", "icon" }, () =>
            {
                state = LocalState.None;

                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                CanvasFader.SetGameObjectActive(true);

                CanvasFader.SetFaderEnable(true);
                CanvasFader.PlayFadeOut(() =>
                {
                    WaitingScene.LoadWaitSceneForPrepare();
                });
            });
        }
    }

    //---選んだ装備をサーバーに売り、コインを受け取る
    void sell()
    {
        var doc = GetLocalDocuments();
        var ws = BaseWindowEquip.WindowState;

        BCEquipEntry[] items = doc.GetSelectedItem(ws);
        string[] objIds = items.Map(e => e.HoneyCombObjectId);
        int kakaku = doc.GetBaikyakuKakaku(ws);

        List<BCEquipEntry> before_equips = doc.AllEquipInTab(ws.CurrentTab);
        int before_page_num = ws.CurrentPage;

        HCObjectsExchange hoe = new HCObjectsExchange();
        hoe.SellEquips(this, objIds, (body, head) =>
        {
            string ri = body.GetString("info", "ri");
            if (ri == "equipped")
            {
                saleResultMessage = "装備中のアイテムは\n売却できません。";
            }
            else if (ri == "not_found")
            {
                saleResultMessage = "売却するアイテムが\n見つかりません。";
            }
            else
            {
                //--持ち物から除き、コインはサーバーの在庫から読む
                doc.RemoveEquips(objIds);
                doc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(body)));
                StatusParamsComponent.SetCoinOtherTarget(UITopStatusCoin, doc.Gold);

                saleResultMessage = string.Format("{0}コインで\n売却しました。", kakaku);
            }

            //--装備中の位置を取り直し、選択を解いてページを描き直す
            ws.SetInitialCursorPos(doc);
            ws.ResetBaikyakuTabChange(ws.CurrentTab);
            BaseWindowEquip.reflesh = true;
            BaseWindowEquip.RedrawPage();

            WindowEquipCoinObject.SetActive(false);

            BaseWindowEquip.PrepareIcons(() =>
            {
                BaseWindowEquip.SetIcons();
                BaseWindowEquip.DecrDiffEquipRefCountAndRelease(before_equips, before_page_num);
            });

            saleAnswered = true;
            if (verifyWindowClosed)
            {
                showSaleResult();
            }
        }, (err) =>
        {
            GlobalErrorScene.LoadErrorScene(SceneCodeName, err);
        });
    }

    void showSaleResult()
    {
        saleAnswered = false;
        verifyWindowClosed = false;
        SaleResultMessageWindow.SetActiveAndStart(saleResultMessage, () =>
        {
            state = LocalState.ResultSale;
        });
    }

    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);

        ForcusComesBack = true;
    }

    enum LocalState
    {
        None,
        Playing,
        ConfirmSale,
        Selling,
        ResultSale,
    }
}
