/*
 * Runs a scrolling character list and its detail panel as a state machine polled by OnFrame.
 * Listing sends touches to the list, Detail sends the back key and mouse to DetailRoot, and None
 * and Closing ignore input. Init wires the cell tap handler, which hit-tests the release point,
 * blinks the cell, requests the character's standing-image asset bundle and opens the detail. The
 * bundle is released and unloaded when the detail parts exit. Init must precede OpenMessageSet,
 * and SetInitData must run before the first open.
 */
using System;
using UnityEngine;


public class ShopCharListSetComponent : LocalMono
{
    public BuyCharasSelectorRootComponent Root;
    public BuyCharaDetailComponent DetailRoot;
    public HSDLocalScene ParentScene;
    public CommonFader Fader;
    /// <summary>
    /// Bundle result for the detail now shown. OnDetailPartsExited drops its reference, unloads it
    /// and clears this field.
    /// </summary>
    ABResult refForDelete = null;
    /// <summary>
    /// 実装漏れを確認するためまでの措置。
    /// </summary>
    public bool CharaDetailOpened = false;
    public System.Action OnClosed = () => { };
    /// <summary>
    /// Raised with the tapped character's CharaName when DetailRoot reports KanyuKanryo.
    /// </summary>
    public System.Action<string> KanyuKanryo = (string charaName) => { };

    enum LocalState
    {
        None,
        Closing,
        Listing,
        Detail,
    }
    LocalState lState = LocalState.None;

    /// <summary>
    /// いくつかコールバックを設定した後に呼び出してください。
    /// </summary>
    public void Init()
    {
        Root.Init();
        Root.SetMouseRelease();
        // n is the tapped cell index. The tap is acted on only if the release point hits a cell
        // and that cell's data is a CharaPersonalMaster.PersonalEntry.
        Root.OnCellTapped = (int n) =>
        {
            SsSprite outValue = null;
            InputExt.MouseProcessIfUpMultiKeyCallback(Camera.main, (pos) =>
            {
                string key = Root.TryHitTestAllCell(pos, out outValue);
                if (string.IsNullOrEmpty(key)) { return; }
                var dat = Root.ProvideDataForCell(n) as CharaPersonalMaster.PersonalEntry;
                if (dat == null)
                {
                    return;
                }
                // None stops OnFrame from feeding input while the blink and bundle load run.
                lState = LocalState.None;
                LssProc.BlinkWholeSprite(outValue, this, false, () =>
                {
                    Fader.PlayHalfBlack(-50.0f);
                    // Set before the bundle request so exiting the detail always finds a handler.
                    DetailRoot.OnDetailPartsExited = () =>
                    {
                        refForDelete.RelRef();
                        ParentScene.ForceUnload(refForDelete);
                        refForDelete = null;
                        lState = LocalState.Listing;
                    };
                    // On success the detail opens with the loaded texture and the state becomes
                    // Detail; on failure the list resumes in Listing.
                    ParentScene.RequestAssetBundle(CharaImages.GetCharaStandingImageAssetBundlePath(dat.CharaId), (r) =>
                    {
                        refForDelete = r;
                        DetailRoot.OpenDetail(ParentScene.GetLocalDocuments(), dat,r.GetAssetTexture());
                        lState = LocalState.Detail;
                    }, (f) => { lState = LocalState.Listing; });
                    DetailRoot.KanyuKanryo = () =>
                    {
                        KanyuKanryo(dat.CharaName);
                    };
                });

            }); 

        };

        // The list starts hidden in Closing, which OnFrame ignores, until OpenMessageSet.
        Root.gameObject.SetActive(false);
        lState = LocalState.Closing;

    }

    protected override void OnStart()
    {
        base.OnStart();
    }

    /// <summary>
    /// 最初のInitを呼んだ後に呼び出してください。
    /// </summary>
    public void OpenMessageSet()
    {
        lState = LocalState.Listing;

        Root.gameObject.SetActive(true);

        Root.SetMinScrollOffsetY(0);
        var casted = Root.DataSource as ShopCharaScene.CharShopEntriy;
        if (casted != null && casted.Data != null)
        {
            var maxCharas = casted.Data.Count;
            // とりあえず世代を上に詰めるということでで最上段一つ分下げておきましょう。
            int maxScrollY = (int)Mathf.Max(0, (float)((maxCharas + 2) * 192)-Camera.main.orthographicSize * 2.0f);
            Root.SetMaxScrollOffsetY(maxScrollY);
        } else
        {
            Root.SetMaxScrollOffsetY(0);
        }
    }

    public void OnFrame()
    {
        switch (lState)
        {
            case LocalState.Listing:
                // CharaDetailOpened is refreshed from the state on every frame.
                CharaDetailOpened = false;
                Fader.SetGameObjectActive(false);
                LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", new Camera[] { Camera.main });
                Root.OnFrame();
                break;
            case LocalState.Detail:
                CharaDetailOpened = true;
                // The back key is checked first and ends the frame, so that frame's mouse input
                // never reaches the detail.
                if (InputExt.IfBackKeyProcess())
                {
                    DetailRoot.BackKeyProcess();
                    return;
                }

                InputExt.MouseProcessIfDown(Camera.main, DetailRoot.MouseProc);
                break;
        }

    }


    /// <summary>
    /// SetDocument、GameRootへの割り当てをしてある前提で建設的には最初のOpenの前に呼び出す。
    /// </summary>
    public void SetInitData(HSDLocalScene scene)
    {
        Root.SetParentScene(scene);
        Root.OnCreateAll();
    }
}
