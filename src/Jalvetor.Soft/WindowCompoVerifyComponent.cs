/*
 * Confirmation window shown before a growth synthesis. It states the coin cost, loads icon asset
 * bundles for the selected material items, fills up to ten item slots and then plays an opening
 * animation. StartWindow stores the inputs and sets WaitForLoadAssets. The next OnPlayerUpdate
 * runs initProc once, and initProc keeps the object hidden until RequestAssetBundles succeeds.
 * Button input in MouseProc reaches the parent through OnExecuteClicked and OnCloseClicked. Both
 * closing methods release the requested bundles through the scene before playing the window in
 * reverse.
 */
using UnityEngine;

public class WindowCompoVerifyComponent : LocalMono
{
    /// <summary>
    /// Parent callbacks default to empty delegates so they can be invoked without null checks.
    /// </summary>
    public System.Action OnCloseClicked = () => { };
    public System.Action OnExecuteClicked = () => { };
    public System.Action OnCloseAnimationFinished = () => { };
    private HSDLocalScene scene;
    /// <summary>
    /// Must be set before the first update after StartWindow, since initProc calls
    /// RequestAssetBundles on it.
    /// </summary>
    public HSDLocalScene ParentScene
    {
        set { scene = value; }
    }

    public SsSprite MainWindowSprite;
    public TextMesh WindowMessage;
    public Material MatForItemFrame;

    EquipWindowState ewst;
    HSDLocalDocuments docp;
    GouseiGrowResult ggr;

    enum LocalState
    {
        None,
        WaitForLoadAssets,
        Playing
    }

    LocalState lstate;
    /// <summary>
    /// Bundle paths requested in initProc, kept so the close methods can decrement the same
    /// reference counts.
    /// </summary>
    string[] abPathes;

    public void StartWindow(EquipWindowState est , HSDLocalDocuments doc , GouseiGrowResult res)
    {
        ewst = est;
        docp = doc;
        ggr = res;
        // Loading is deferred to OnPlayerUpdate; the object is activated here and then deactivated
        // by initProc until the assets arrive.
        lstate = LocalState.WaitForLoadAssets;

        WindowMessage.text = string.Format("選択した素材と{0}コインを\n消費しますがよろしいですか？", ggr.TotalRequiredGold);

        gameObject.SetActive(true);
    }

    void initProc()
    {
        // The state goes to None first, so the per-frame switch calls initProc only once, even
        // while the request is pending.
        lstate = LocalState.None;

        gameObject.SetActive(false); // 読み込むまで表示は不可

        var items = docp.GetSelectedItemForGousei(ewst);

        // アイコンだけリクエストする（ｵﾏｹで読むので効率アップ）
        var reqAssets = SystemExt.Map<string, BCEquipEntry>(items, (e) => e.ItemIconAssetBundlePath);

        // One path per selected item, in the same order as items, so reqAssets[i] and items[i]
        // describe the same slot.
        abPathes = reqAssets;
        scene.RequestAssetBundles(reqAssets, () =>
        {

            // There are ten fixed slots. Slots past the item count hide the icon and draw the
            // frame with 0 as the last argument. Filled slots load the downloaded texture and pass
            // the item's ItemIconGrade there. Items beyond ten are not shown.
            for (int i = 0; i < 10; i++)
            {
                var name = string.Format("icon_item{0:D2}", i + 1);
                var nameBase = string.Format("icon_base{0:D2}", i + 1);

                // 素材のあるぶんだけ
                if (i >= reqAssets.Length)
                {
                    MainWindowSprite.SetHideFlagTemporary(name, 5, true);
                    //Windosw側でIconいれるときErrorになるのでここでMatをセットしています 
                    MainWindowSprite.ChangeMaterialAndSetNewSize(nameBase, MatForItemFrame);
                    MainWindowSprite.SetPictAreaTemporaryForUnitRepeatX(nameBase, 0, 0, 96, 96, (int)0);
                }
                else
                {
                    MainWindowSprite.SetHideFlagTemporary(name, 5, false);
                    MainWindowSprite.SetNewTexture(name, scene.LoadDownloadedAssetAsTexture(reqAssets[i]));
                    MainWindowSprite.ChangeMaterialAndSetNewSize(nameBase, MatForItemFrame);
                    MainWindowSprite.SetPictAreaTemporaryForUnitRepeatX(nameBase, 0, 0, 96, 96, (int)items[i].ItemIconGrade);
                }

            }


            gameObject.SetActive(true);

            // 開始ここから
            MainWindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
            MainWindowSprite.PlayCount = 1;
            MainWindowSprite.AnimFrame = MainWindowSprite.StartFrame;

            MainWindowSprite.AnimationFinished = (sss) =>
            {

            };

            MainWindowSprite.Play();
            // The message stays hidden during the opening animation and appears when it finishes,
            // through the handler set next.
            WindowMessage.gameObject.SetActive(false);

            MainWindowSprite.AnimationFinished = (sss) =>
            {
                WindowMessage.gameObject.SetActive(true);
            };


            // Playing is not handled in OnPlayerUpdate, so no further per-frame work happens.
            lstate = LocalState.Playing;

        },
        () =>
        {
            // On failure the state stays None and the object stays inactive, so the window never
            // appears.
            Debug.LogError("Start Failed! WindowCompoVerifyComponent::StartWindow");

        });
    }

    /// <summary>
    /// 毎フレーム更新
    /// </summary>
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (lstate)
        {
            case LocalState.WaitForLoadAssets:  // 項目読み込み開始
                initProc();
                break;
        }

    }

    /// <summary>
    /// Closes with SE01 and calls OnCloseAnimationFinished once the reverse animation ends;
    /// CloseWindow below differs only in playing SE02 and not notifying the parent.
    /// </summary>
    public void CloseWindowAndChangeState()
    {
        decrSelectedEquipsRefCount();
        WindowMessage.gameObject.SetActive(false);
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
        MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        MainWindowSprite.PlayCount = 1;
        MainWindowSprite.AnimFrame = MainWindowSprite.EndFrame;

        MainWindowSprite.AnimationFinished = (sss) =>
        {
            MainWindowSprite.AnimationFinished = s => { };
            gameObject.SetActive(false);
            OnCloseAnimationFinished(); // 親に送る
        };

        MainWindowSprite.Play();

    }

    // ほんとうに非表示にするだけ
    public void CloseWindow()
    {
        decrSelectedEquipsRefCount();
        WindowMessage.gameObject.SetActive(false);
        AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
        MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
        MainWindowSprite.PlayCount = 1;
        MainWindowSprite.AnimFrame = MainWindowSprite.EndFrame;

        MainWindowSprite.AnimationFinished = (sss) =>
        {
            MainWindowSprite.AnimationFinished = s => { };
            gameObject.SetActive(false);
        };

        MainWindowSprite.Play();

    }

    void decrSelectedEquipsRefCount()
    {
        scene.DecrRefCountByABPathes(abPathes);
    }


    /// <summary>
    /// Icon slots are checked first and only consume the click, so a point on an icon never reaches
    /// the buttons below.
    /// </summary>
    public bool MouseProc(Vector3 v)
    {
        if (MainWindowSprite.CheckPointForInput(v, "icon_item01"))
        {
            print("icon_item01");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item02"))
        {
            print("icon_item02");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item03"))
        {
            print("icon_item03");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item04"))
        {
            print("icon_item04");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item05"))
        {
            print("icon_item05");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item06"))
        {
            print("icon_item06");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item07"))
        {
            print("icon_item07");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item08"))
        {
            print("icon_item08");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item09"))
        {
            print("icon_item09");
            return true;
        }

        if (MainWindowSprite.CheckPointForInput(v, "icon_item10"))
        {
            print("icon_item10");
            return true;
        }

        // とめる
        if (MainWindowSprite.CheckPointForInput(v, "bt_close") && ewst.WindowMode!=EquipWindowState.EquipWindowMode.FakeCompo)
        {
            closeProcess();
            return true;
        }

        // ならす
        if (MainWindowSprite.CheckPointForInput(v, "bt_compo"))
        {
            // Executing does not close this window; what follows is left to the handler of
            // OnExecuteClicked.
            LssProc.BlinkSprite(MainWindowSprite, this, "bt_compo", false, () =>
            {
                print("bt_compo");
                OnExecuteClicked(); // 親に送る
            });

            return true;
        }

        return false;

    }

    public void BackKeyProcess()
    {
        closeProcess();
    }

    private void closeProcess()
    {
        // OnCloseClicked runs before CloseWindow, both inside the callback passed to the
        // bt_close_on blink.
        LssProc.BlinkSprite(MainWindowSprite, this, "bt_close_on", false, () =>
        {
            print("bt_close");
            OnCloseClicked(); // 親に送る
            CloseWindow();
        });
    }

}
