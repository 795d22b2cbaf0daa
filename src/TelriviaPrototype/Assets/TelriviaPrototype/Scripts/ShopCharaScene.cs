/*
 * Runs the character shop screen as a per-frame state machine keyed on lState. OnAwake fills the
 * list and loads master data, then downloads every character's image bundles; only after that
 * download does the state become InitList, so OnPlayerUpdate can build the list. From MenuPlaying
 * the scene either plays a tutorial skit, a message window and a server flag, or opens the list
 * and enters Listing. When ListSet reports a join, a Window02 notice is shown, and closing it
 * rebuilds the list from current availability.
 */
using UnityEngine;

public class ShopCharaScene : HSDLocalScene
{
    protected override SceneNameCode SceneCodeName { get { return SceneNameCode.ShopCharaScene; } }
    /// <summary>
    /// OnPlayerUpdate has no case for None, so None is set whenever input must be ignored while a
    /// fade, blink or callback is pending.
    /// </summary>
    private enum LocalState
    {
        None,
        PlayingSkit,
        Window04Playing,
        Window02Playing,
        InitList,
        MenuPlaying,
        Listing
    }

    public SsMainMenu SsGlobalMenu;
    public SsSprite Banner;
    public SsSprite ButtonChara;
    public SsSprite ButtonExt;
    public SsSprite ButtonItem;
    public SsSprite BackButton;
    public StatusParamsComponent StatusParameters;
    public ShopOshiraseWindowRoot Oshirase;
    public ShopCharListSetComponent ListSet;
    public UICanvasFader UIFader;
    LocalState lState;

    SkitPlayer skitPlayer;
    public CharaAndBaloon CaBR;

    public CommonFader Fader;

    /// <summary>
    /// Wraps the character list for the table view; DataSource returns the Data list itself.
    /// </summary>
    public class CharShopEntriy : PrefabTableViewDataSource
    {
        public System.Collections.Generic.List<CharaPersonalMaster.PersonalEntry> Data;

        public object DataSource { get { return Data; } }
    }



    public Window04Component ImageDialog;



    /// <summary>
    /// Plays a skit with CaBR as its only actor, pushing the half-black layer before CineIn and
    /// popping it when the skit finishes. nextState is assigned after onFinished returns, so it
    /// replaces any state that onFinished set synchronously.
    /// </summary>
    void StartSkit(string skitId, LocalState nextState, System.Action onFinished)
    {
        skitPlayer = new SkitPlayer();
        skitPlayer.ParentScene = this;
        skitPlayer.CameraForInput = Camera.main;
        CaBR.Init();
        skitPlayer.Actor1 = CaBR;
        CaBR.SetGameObjectActive(true);
        lState = LocalState.PlayingSkit;
        skitPlayer.FadeOn = ()=> { Fader.PushPlayHalfBlack(-560f); };
        skitPlayer.FadeOff = ()=> { Fader.PopPlayHalfBlack(); };
        skitPlayer.Reset();
        skitPlayer.TheScenario = SkitScenarioMaster.GetScenario(skitId);
        skitPlayer.OnScenePlayFinished = ()=>
        {
            Fader.PopPlayHalfBlack();
            Fader.SetGameObjectActive(false);
            onFinished();
            lState = nextState;
        };
        Fader.PushPlayHalfBlack(-560f);
        skitPlayer.CineIn();
    }

    /// <summary>
    /// Submit and cancel share one close action, so either way the layer is popped, Fader is hidden
    /// and onWindowClosed runs. lState stays None until the dialog's start callback sets
    /// Window04Playing, so no input reaches the dialog before then.
    /// </summary>
    public void PlayWindow04(string msgid, System.Action onWindowClosed)
    {
        lState = LocalState.None;
        var e = WindowMessageMaster.GetMessageEntry(msgid);
        System.Action closeAction = () =>
        {
            Fader.PopPlayHalfBlack();
            Fader.SetGameObjectActive(false);
            onWindowClosed();
        };
        ImageDialog.ParentScene = this;
        ImageDialog.OnSubmitted = closeAction;
        ImageDialog.OnCanceled = closeAction;
        ImageDialog.SetActiveAndStart(e.Entries, ()=> { lState = LocalState.Window04Playing; });
    }

    /// <summary>
    /// The state becomes Window02Playing only once the notice has started. Closing it hides Fader,
    /// rebuilds the list with RefreshPage and returns to Listing.
    /// </summary>
    public void PlayWindow02(string cn)
    {
        Win02.OnWindowCloseClicked =
            () =>
            {
                Fader.SetGameObjectActive(false);
                RefreshPage();
                lState = LocalState.Listing;
            };

        Win02.SetActiveAndStart(
            string.Format("{0}が\n正式加入しました",cn),
            () => { 
                Fader.PlayHalfBlack(-180f);
                lState = LocalState.Window02Playing;
            }
            );
    }
    public Window02Component Win02;



    protected override void OnAwake()
    {
        base.OnAwake();
        BCGoogleAds.ShowBanner();
        Banner.SetPictAreaTemporary("title", 0, 96);
        var charaList = new CharShopEntriy();
        charaList.Data = CharaPersonalMaster.GetCurrentAvailableList(doc);
        ListSet.Root.SetData(charaList);
        lState = LocalState.None;
        // On success, image bundles for all characters, not only available ones, are downloaded
        // before InitList. On failure the error scene loads and lState stays None.
        masterListManager.StartLoadMasterIfNotLoaded(this, () => {
            InitReserveLoading();
            AddReserveLoadingAssetBundles(CharaImages.GetCharaImagePathes(CharaPersonalMaster.GetAllChara().Map(e => e.CharaId)));
            StartReservedDownload(() => { lState = LocalState.InitList; });
        },()=>{
            GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), "EC104");
        });
        // Called by ListSet with the joined character's name; the stone display is re-read from
        // local documents right after the notice starts.
        ListSet.KanyuKanryo =
            cn =>
            {
                PlayWindow02(cn);
                StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
            };

        SsGlobalMenu.SetPartsState(3, false);
        SsGlobalMenu.OnMenuClicked = n =>
        {
            print(n);
            switch (n)
            {
                case 1://HOME
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    UIFader.gameObject.SetActive(true);
                    UIFader.SetFaderEnable(true);
                    UIFader.SetFullBlackToFadeout();
                    UIFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForTown(); });
                    break;
                case 2://PREP
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    UIFader.gameObject.SetActive(true);
                    UIFader.SetFaderEnable(true);
                    UIFader.SetFullBlackToFadeout();
                    UIFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForPrepare(); });
                    break;
                case 3://SHOP
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    UIFader.gameObject.SetActive(true);
                    UIFader.SetFaderEnable(true);
                    UIFader.SetFullBlackToFadeout();
                    UIFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForShopMain(); });
                    break;
                case 4://MORE
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    UIFader.gameObject.SetActive(true);
                    UIFader.SetFaderEnable(true);
                    UIFader.SetFullBlackToFadeout();
                    UIFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForOthers(); });
                    break;
                case 5://QUEST
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);
                    UIFader.gameObject.SetActive(true);
                    UIFader.PlayFadeOut(() => { WaitingScene.LoadWaitSceneForDungeonSelect(); });
                    break;
            }

        };

        StatusParameters.SetStone(GetLocalDocuments().Mahouseki);
    }

    protected override void OnStart()
    {
        base.OnStart();
        ImageDialog.SetGameObjectInactiveAtLeaveOnStart();
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (lState)
        {
            // Runs once after the downloads. Moving on to MenuPlaying keeps Init from being
            // repeated.
            case LocalState.InitList:
                ListSet.SetInitData(this);
                ListSet.Init();
                lState = LocalState.MenuPlaying;
                break;

            case LocalState.MenuPlaying:
                // Tutorial branch. The state returns to MenuPlaying, with medal progress set to 2,
                // only when the server flag call succeeds, so the check runs again next frame. A
                // flag error loads the error scene instead.
                if(TutorialSession.CheckTutorialMedalProgress(1, 2))
                {
                    lState = LocalState.None;
                    StartSkit("skit919", LocalState.None, ()=>
                    {
                        PlayWindow04("msg008", () =>
                        {
                            BCConnectFlow.AddServerFlag(this, doc, "TutorialMedal",
                (bo, he) =>
                {
                    lState = LocalState.MenuPlaying;
                    TutorialSession.SetTutorialMedalProgress(2);
                },
                er => GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), er));});
                    });
                }else
                {
                    ListSet.OpenMessageSet();
                    lState = LocalState.Listing;
                }
                break;
            case LocalState.Listing:
                // A click taken by the global menu ends this frame, so the back button and the
                // list see no input.
                if (InputExt.MouseProcessIfDown(Camera.main, SsGlobalMenu.MouseProc)) { break; }



                // While the character detail is open nothing happens here and ListSet.OnFrame
                // still runs. Otherwise None blocks input during the blink, and the break skips
                // OnFrame.
                if (InputExt.MouseProcessIfDown(Camera.main, BackButton.CheckPointForInput) || InputExt.IfBackKeyProcess())
                {
                    if (ListSet.CharaDetailOpened == true)
                    {

                    }
                    else
                    {
                        lState = LocalState.None;
                        LssProc.BlinkSprite(BackButton, this, string.Empty, false,
                    () =>
                    {
                            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
                            WaitingScene.LoadWaitSceneForShopMain();
                        }
                        );
                        break;
                    }
                }

                ListSet.OnFrame();

                break;

            case LocalState.PlayingSkit:
                skitPlayer.OnFrame();
                // The skit frame has already run when the back key is passed to both the confirm
                // window and the balloon.
                if (InputExt.IfBackKeyProcess())
                {
                    CaBR.ConfirmWindow.BackKeyProcess();
                    CaBR.BackKeyProcess();
                    break;
                }

                break;
            // Each frame either the back key or a click, not both, goes to the open window.
            case LocalState.Window04Playing:
                if (InputExt.IfBackKeyProcess())
                {
                    ImageDialog.BackKeyProcess();
                }
                else
                {
                    InputExt.MouseProcessIfDown(Camera.main, ImageDialog.MouseProc);
                }
                break;
            case LocalState.Window02Playing:
                if (InputExt.IfBackKeyProcess())
                {
                    Win02.BackKeyProcess();
                }
                else
                {
                    InputExt.MouseProcessIfDown(Camera.main, Win02.MouseProc);
                }
                break;
        }
    }

    /// <summary>
    /// Rebuilds the data source and passes this scene again, without the ListSet.Init call that
    /// InitList makes.
    /// </summary>
    void RefreshPage()
    {
        var charaList = new CharShopEntriy();
        charaList.Data = CharaPersonalMaster.GetCurrentAvailableList(doc);
        ListSet.Root.SetData(charaList);
        ListSet.SetInitData(this);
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
