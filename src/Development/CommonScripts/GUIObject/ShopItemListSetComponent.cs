/*
 * Runs a shop item list with a purchase confirmation window as a state machine polled by OnFrame.
 * OnStart wires the cell tap handler: a tap released over a cell blinks it, records the entry at
 * that index and opens DetailWindow, whose cancel and submit callbacks return to Listing. In the
 * mode set by SetMahousekiPurchaseMode, submitting first compares the running total plus the price
 * with a limit from the scene documents, and may show Win02 instead of submitting. OpenShopList
 * and OpenShopByMoneyList set the scroll range, build the data source and enter Listing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopItemListSetComponent : LocalMono
{
    public PrefabTableView Root;
    public WindowBuyVerifyRootComponent DetailWindow;
    public Window02Component Win02;
	NormalShopItemDataEntry currentEntry;

    /// <summary>
    /// Chooses whether submitting runs the spending-limit check. The two mode methods set it, and
    /// the submit handler reads it.
    /// </summary>
    bool checkNenreiKakin = false;

    public System.Action OnClosed = () => { };
    public System.Action OnDetailCancelClosed = () => { };
    public System.Action<NormalShopItemDataEntry> OnDetailSubmitClosed = (NormalShopItemDataEntry n) => { };

	public void SetMahousekiPurchaseMode() {
        checkNenreiKakin = true;
	}

    public void SetItemPurchaseMode()
    {
        checkNenreiKakin = false;
    }


    /// <summary>
    /// True in Detail and false in Listing; other states leave it as it was.
    /// </summary>
    public bool WindowOpening = false;

    enum LocalState
    {
        None,
        Closing,
        Listing,
        Detail,
        BuyCompleteDialog
      }
    LocalState lState = LocalState.None;
    /// <summary>
    /// Scene from the last Open call. The spending check reads documents and game data from it, so
    /// an Open must come before any submit.
    /// </summary>
    HSDLocalScene mScene;

    protected override void OnStart()
    {
        base.OnStart();
        DetailWindow.InitComponent();
        Root.ResetAll();
        Root.SetMouseRelease();
        Root.OnCellTapped = (int n) =>
        {
            // None blocks OnFrame input until this tap is resolved; the branches below set the
            // state again.
            lState = LocalState.None;
            InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main, (pos) =>
            {
                SsSprite outValue = null;
                string key = Root.TryHitTestAllCell(pos,out outValue);
                if (string.IsNullOrEmpty(key))
                {
                    lState = LocalState.Listing;
                    return;
                }
                LssProc.BlinkWholeSprite(outValue, this, false, () =>
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
                    currentEntry = null;
                    ShopItemDataSouce s = Root.DataSource.DataSource as ShopItemDataSouce;
                    if (s != null)
                    {
                        // An out-of-range index returns to the list. If the data source is not a
                        // ShopItemDataSouce, the range check is skipped and currentEntry stays
                        // null.
                        if (s.Count <= n || n < 0)
                        {
                            lState = LocalState.Listing;
                            return;
                        }
                        currentEntry = s[n] as NormalShopItemDataEntry;
                    }

            // Both close handlers are reassigned on every tap.
            DetailWindow.OnWindowClosedWithClose = () =>
                    {
                        OnDetailCancelClosed();
                        LocalMonoExt.SetGameObjectActive(DetailWindow.Fader, false);
                        lState = LocalState.Listing;
                    };
                    DetailWindow.OnWindowClosedWithSubmit = () =>
                    {
                        if (checkNenreiKakin)
                        {
                            HSDLocalDocuments h = mScene.GetLocalDocuments();
                            MainGameData m = mScene.GetMainGameData();
                            int max = h.KakinSeigen(m.MoneyShopAgeLimit);
                            // The limit applies only when max is positive. With max 5000,
                            // SouKakinGaku 4500 and price 600, the total 5100 is over 5000, so the
                            // warning opens instead of submitting.
                            if (h.SouKakinGaku + (int)currentEntry.Price > max && max > 0)
                            {
                                DetailWindow.Fader.PushPlayHalfBlack(-100.0f);
                                Win02.OnWindowCloseClicked = () =>
                                {
                                    LocalMonoExt.SetGameObjectActive(DetailWindow.Fader, false);
                                    lState = LocalState.Listing;
                                };
                                // While the warning shows, the state is BuyCompleteDialog, so
                                // OnFrame sends mouse input to Win02; its close callback hides the
                                // fader and returns to Listing.
                                Win02.SetActiveAndStart("今月の購入可能な金額を\n超えています。\nマナストーンを購入できません。", () => {
                                    lState = LocalState.BuyCompleteDialog;
                                });
                            }
                            else
                            {
                                OnDetailSubmitClosed(currentEntry);
                                lState = LocalState.Listing;
                            }
                        }
                        else
                        {
                            OnDetailSubmitClosed(currentEntry);
                            lState = LocalState.Listing;
                        }
                    };
                    
                    // If OpenWindow returns false, the state goes straight back to Listing.
                    // Otherwise its opened callback pushes a half-black fade and enters Detail.
                    if (!DetailWindow.OpenWindow(Root.DataSource, n, () => {
                        DetailWindow.Fader.PushPlayHalfBlack(-30.0f);
                        lState = LocalState.Detail;
                    }))
                    {
                        lState = LocalState.Listing;
                    }
                });
            }); 


        };
        // The list starts hidden in Closing, which OnFrame ignores, until one of the Open methods
        // runs.
        Root.gameObject.SetActive(false);
        lState = LocalState.Closing;
    }

    /// <summary>
    /// Twice the amount by which 568 exceeds the camera's orthographic size, floored at 0. Size 480
    /// gives (568-480)*2 = 176, and size 600 gives 0.
    /// </summary>
    public static int ListMaxOffsetCalibrationY
    {
        get {
            var gap = 568 - (int)Camera.main.orthographicSize;
            if (gap < 0)
            {
                return 0;
            }
            return gap * 2;
        }
    }
    public void OpenShopList(List<ShopEntriesMaster.ShopEntry> list, HSDLocalScene scene)
    {
        lState = LocalState.Listing;
        mScene = scene;
        // ここでスクロールまで設定してしまおう。
        int numListed = list.Count;
        float cellSize = 160.0f ;//106 + 44 + 10;
        var maxHeight = numListed * cellSize;
        // 上を詰める。
        float selectorHeight = Camera.main.orthographicSize * 2 - (cellSize * 3) + (80.0f * 1);
        Root.SetMaxScrollOffsetY((int)Mathf.Max(0,maxHeight - selectorHeight));
        Root.SetMinScrollOffsetY(0);
        Root.gameObject.SetActive(true);

        NormalShopItemDataSource n = new NormalShopItemDataSource();
        n.ImportDataFromItem(list);
        SetDocuments(n);
    }

    /// <summary>
    /// Same scroll calculation as OpenShopList, but the entries are tagged ShopMoney.
    /// </summary>
    public void OpenShopByMoneyList(List<ShopEntriesMaster.ShopEntry> list, HSDLocalScene scene)
    {
        lState = LocalState.Listing;
        mScene = scene;
        // ここでスクロールまで設定してしまおう。
        int numListed = list.Count;
        float cellSize = 160.0f;//106 + 44 + 10;
        var maxHeight = numListed * cellSize;
        // 上を詰める。
        float selectorHeight = Camera.main.orthographicSize * 2 - (cellSize * 3) + (80.0f * 1);
        Root.SetMaxScrollOffsetY((int)Mathf.Max(0, maxHeight - selectorHeight));
        Root.SetMinScrollOffsetY(0);
        Root.gameObject.SetActive(true);
        ShopByMoneyItemDataSource n = new ShopByMoneyItemDataSource();
        n.ImportDataFromItem(list);
        SetDocuments(n);
    }

    public void OnFrame()
    {
        switch (lState)
        {
            case LocalState.Listing:
                WindowOpening = false;
                LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", new Camera[] { Camera.main });
                Root.OnFrame();
                break;
            case LocalState.Detail:
                WindowOpening = true;
                // The back key is checked first and ends the frame, so that frame's mouse input
                // never reaches DetailWindow.
                if (InputExt.IfBackKeyProcess())
                {
                    DetailWindow.BackKeyProcess();
                    return;
                }

                InputExt.MouseProcessIfDown(Camera.main, DetailWindow.MouseProc);
                break;
            case LocalState.BuyCompleteDialog:
                InputExt.MouseProcessIfDown(Camera.main, Win02.MouseProc);
                break;
        }
    }

    /// <summary>
    /// SetDocument、GameRootへの割り当てをしてある前提で建設的には最初のOpenの前に呼び出す。
    /// </summary>
    /// <param name="list"></param>
    public void SetDocuments(ShopItemDataSouce list)
    {
        Root.SetData(list);
    }
}
