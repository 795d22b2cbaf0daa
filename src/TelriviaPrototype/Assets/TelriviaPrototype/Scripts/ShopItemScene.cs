/*
 * Runs the item shop screen. OnAwake wires the global menu, shows the stone and ticket counts and
 * puts the list in purchase mode, and OnPlayerUpdate then opens the normal shop entries once and
 * routes input. When a detail window is submitted, the handler set in OnStart sends the exchange
 * to the server and turns the reply's result code into a message. It then reloads the user's stock
 * and counts and shows the message in PromptWindow until it is closed. The entry classes at the
 * end hold what one shop list row shows.
 */
using UnityEngine;

public class ShopItemScene : HSDLocalScene
{
    protected override SceneNameCode SceneCodeName { get { return SceneNameCode.ShopItemScene; } }
    /// <summary>
    /// OnPlayerUpdate has no case for None, so None blocks input while a request, fade or blink is
    /// pending.
    /// </summary>
    private enum LocalState
    {
        None,
        WaitConfirmAge,
        MenuPlaying,
        WaitPrompt
    }

    public SsMainMenu SsGlobalMenu;
    public SsSprite Banner;
    public WindowAgeComponent ConfirmAgeWindow;
    public Window02Component PromptWindow;
    public ShopItemListSetComponent ItemListAndWindow;
    public StatusParamsComponent StatusParameters;
    public SsSprite ReturnButton;
    LocalState lState;
    public LocalAnchorPoints Anchors;

    public CommonFader Fader;

    public UICanvasFader CanvasFader;

    protected override void OnAwake()
    {
        base.OnAwake();
        BCGoogleAds.ShowBanner();
        Banner.SetPictAreaTemporary("title", 0, 96);
        SsGlobalMenu.SetPartsState(3, false);
        SsGlobalMenu.OnMenuClicked = n =>
        {

            switch (n)
            {
                case 1://HOME
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForTown(); });
                    break;
                case 2://PREP
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForPrepare(); });
                    break;
                case 3://SHOP
                    lState = LocalState.None;
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForShopMain(); });
                    break;
                case 4://MORE
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForOthers(); });
                    break;
                case 5://QUEST
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    CanvasFader.gameObject.SetActive(true);
                    CanvasFader.SetFaderEnable(true);
                    CanvasFader.SetFullBlackToFadeout();
                    CanvasFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForDungeonSelect(); });
                    break;
            }

        };

        StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
        StatusParameters.SetTicket(GetLocalDocuments().TicketBill);
        IsShowingOshirase = false;
        ItemListAndWindow.SetItemPurchaseMode();
        lState = LocalState.MenuPlaying;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // Input stops when the detail is submitted. A server reply leads to WaitPrompt, and a
        // request error leads to the error scene.
        ItemListAndWindow.OnDetailSubmitClosed = ent =>
        {
            lState = LocalState.None;
            var hc = new HCObjectsExchange();
            hc.ExchangeItem(this, ent.OriginalEntry.ShopEntryId,
                (bo, he) => {
                    Fader.PushPlayHalfBlack(-100f);
                    PromptWindow.OnWindowCloseClicked =
                    () =>
                    {
                        Fader.SetGameObjectActive(false);
                        lState = LocalState.MenuPlaying;
                    };
                    string m = string.Empty;
                    var ri = bo.GetString("info", "ri");
                    // Only the code in info/ri picks the message. For payment_failed the entry's
                    // cost type picks the currency, and any other cost type leaves m empty. Any
                    // code not matched below counts as a purchase and is logged with
                    // UA.CustomForFlag.
                    if(ri=="payment_failed")
                    {
                        if (ent.OriginalEntry.CostType == ShopEntriesMaster.ShopCostType.ManaStone)
                        {
                            m = "マナストーンが足りません";
                        }
                        else if (ent.OriginalEntry.CostType == ShopEntriesMaster.ShopCostType.TicketBill)
                        {
                            m = "修練の証が足りません";
                        }
                    }else if (ri == "max_storage")
                    {
                        m = "これ以上倉庫を大きくできません";
                    }
                    else if (ri == "max_recover")
                    {
                        m = "これ以上回復薬回数を増やせません";
                    }
                    else if (ri == "max_reserve")
                    {
                        m = "これ以上保護回数を増やせません";
                    }
                    else
                    {
                        UA.CustomForFlag("ItemShop", "ExchangeItem", ent.OriginalEntry.ShopEntryId);
                        m = "購入が完了しました";
                    }
                    // Stock is reloaded from the response's update models for every result,
                    // failures included, before the counters are redrawn.
                    doc.ReadUserStockInfo(BCJsonDataExt.GetUpdateModels(bo).GetBCUserStockEntry());

                    StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
                    StatusParameters.SetTicket(GetLocalDocuments().TicketBill);
                    // WaitPrompt is set only once the prompt has started. Closing it hides Fader
                    // and returns to MenuPlaying, where the list is not reopened because
                    // IsShowingOshirase stays true.
                    PromptWindow.SetActiveAndStart(m, () => { lState = LocalState.WaitPrompt; });
                },
                err => { GlobalErrorScene.LoadErrorScene(this.SceneCodeName, err); }
                );
        };
    }

    /// <summary>
    /// Guards the one-time OpenShopList call. Only OnAwake resets it to false; OnPlayerUpdate sets
    /// it to true.
    /// </summary>
    bool IsShowingOshirase = false;

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        switch(lState)
        {
            case LocalState.MenuPlaying:
                if(!IsShowingOshirase)
                {
                    IsShowingOshirase = true;
                    ItemListAndWindow.OpenShopList(ShopEntriesMaster.TheInstance.NormalEntries, this);
                }


                // A menu click ends this frame, so the return button and the list see no input.
                if (InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.MouseProc)) { break; }
                if (InputExt.MouseProcessIfDown(Camera.main, ReturnButton.CheckPointForInput) || InputExt.IfBackKeyProcess())
                {
                  
                    // While a list window is open, back does nothing here and
                    // ItemListAndWindow.OnFrame still runs. Otherwise None blocks input during the
                    // blink, and the break skips OnFrame.
                    if(ItemListAndWindow.WindowOpening)
                    {

                    }else
                    {
                        lState = LocalState.None;
                        LssProc.BlinkSprite(ReturnButton, this, string.Empty, false,
                        () =>
                        {
                            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                            WaitingScene.LoadWaitSceneForShopMain();
                        }
                        );
                        break;
                    }
                }
                ItemListAndWindow.OnFrame();


                break;
            case LocalState.WaitConfirmAge:
                {
                    // In this state only the age window receives clicks.
                    InputExt.MouseProcessIfDown(Camera.main, ConfirmAgeWindow.MouseProc);
                }
                break;
            case LocalState.WaitPrompt:
                {
                    InputExt.MouseProcessIfDown(Camera.main, PromptWindow.MouseProc);
                }
                break;
        }
        
    }

    /// <summary>
    /// ForcusComesBack is set whether focus was gained or lost.
    /// </summary>
    protected override void OnChangeFocus(bool focusStatus)
    {
        base.OnChangeFocus(focusStatus);
        ForcusComesBack = true;
    }
}

/// <summary>
/// The list serves as its own data source: DataSource returns this instance.
/// </summary>
public class ShopItemDataSouce : System.Collections.Generic.List<ShopItemDataEntry>, PrefabTableViewDataSource
{

    public object DataSource { get { return this; } }
}



/// <summary>
/// Carries the master shop entry; the purchase handler reads its ShopEntryId and CostType.
/// </summary>
public class NormalShopItemDataEntry : ShopItemDataEntry
{
    public ShopEntriesMaster.ShopEntry OriginalEntry;
}

public class ShopItemDataEntry
{
    public ShopItemDataKind EntryType;
    public int ShopRemains;
    public string Title;
    public string Abstract;
    public string MessageBegin;
    public string HeaderIcon;
    /// <summary>
    /// Holds a value only after IsHeaderIconFromAssetBundle runs, because each call overwrites it.
    /// </summary>
    public int HeaderAssetBundleIconEquipId = 0;
    public string Formula;
    public string AnountString;
    public System.DateTime LimitTime;
    public decimal Price;
    public string Descripion;
    public int IconType;
    /// <summary>
    /// Resets the id to 0 first, so an empty HeaderIcon or one without the prefix returns false and
    /// leaves 0. For "EquipIcon:1234" the remainder "1234" goes through ToInt32Or, with 1001 as its
    /// second argument, and the method returns true.
    /// </summary>
    public bool IsHeaderIconFromAssetBundle()
    {
        HeaderAssetBundleIconEquipId = 0;
        if(string.IsNullOrEmpty( HeaderIcon))
        {
            return false;
        }
        if(HeaderIcon.StartsWith("EquipIcon:"))
        {
            HeaderAssetBundleIconEquipId = HeaderIcon.Substring("EquipIcon:".Length).ToInt32Or(1001);
            return true;
        }
        return false;
    }
}
