using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HSDLocalScene : LocalScene {

    public static PersistentComponent PersistentSingleton = null;
    public PersistentComponent Persistent = null;


    protected static Dictionary<string, int> gameSessionData = new Dictionary<string, int>();
    public static bool getSeverTimeInvoked = false;

    public static bool ForcusComesBack = false;
    #region Reserve Area (仮設領域)

    protected static MasterListManager masterListManager;
    protected ABLoader LaLoader;
    List<ABLocalURL> reserved;

    /// <summary>
    /// Enemyタイプと、プレハブID間のテーブル
    /// </summary>
    protected Dictionary<HSDEnemyType, int> TypeToInnerPrefabID;

    /// <summary>
    /// アプリデータの内容はここ
    /// 台帳に対応するイメージ
    /// </summary>
    private static HSDAppData appUserData;

    /// <summary>
    /// このクラスのHSDのシーン
    /// </summary>
    public static HSDLocalScene CurrentScene;

    /// <summary>
    /// ラージデータ相当情報
    /// </summary>
    protected static HSDLocalDocuments doc;


    protected List<SsSprite> forMouseInput;

    #endregion Reserve Area (仮設領域)


    #region Unmanaged AssetBundle Area (非管理アセットバンドル領域)

    protected static ABLoader UnmanagedLaLoader = new ABLoader();
    static Dictionary<string, ABLocalURL> unmanagedList = new Dictionary<string, ABLocalURL>();

    #endregion

    /// <summary>
    /// このシーンの名前
    /// viewers managementでつかう
    /// </summary>
    protected virtual SceneNameCode SceneCodeName { get { return SceneNameCode.BaseScene; } }

    protected SceneNameCode CreateSubSceneCode(int code) { return this.SceneCodeName.CreateSubCode(code); }

    #region 汎用セッションデータストアサービス

    public void SetGameSessionStoreA(string key) { SetGameSessionStore(key, true); }
    public static void SetGameSessionStore(string key) { SetGameSessionStore(key, true); }

    public static void SetGameSessionStoreA(string key, bool flag) { SetGameSessionStore(key, flag); }
    public static void SetGameSessionStore(string key, bool flag) { gameSessionData[key] = flag ? 1 : 0; }

    public bool CheckGameSessionStoreA(string key) { return CheckGameSessionStore(key); }
    public static bool CheckGameSessionStore(string key)
    {
        if (!gameSessionData.ContainsKey(key)) { return false; }
        return gameSessionData[key] == 1;
    }

    public bool CheckAndResetGameSessionStoreA(string key) { return CheckAndResetGameSessionStore(key); }
    public static bool CheckAndResetGameSessionStore(string key)
    {
        var res = CheckGameSessionStore(key);
        SetGameSessionStore(key, false);
        return res;
    }

    protected void SetGameSessionStoreValueA(string key, int v) { SetGameSessionStoreValue(key, v); }
    protected static void SetGameSessionStoreValue(string key, int v) { gameSessionData[key] = v; }
    protected int GetGameSessionStoreValueA(string key) { return GetGameSessionStoreValue(key); }
    protected static int GetGameSessionStoreValue(string key)
    {
        if (!gameSessionData.ContainsKey(key)) { return 0; }
        return gameSessionData[key];
    }
    #endregion

    /// <summary>
    /// サーバからUnixTimeを取り出して、その情報からすこしずつ時間を進めるタイマーもスタート
    /// </summary>
    /// <param name="m"></param>
    protected static void GetServerTime(MonoBehaviour m, System.Action action)
    {
        if (getSeverTimeInvoked) { return; }
        getSeverTimeInvoked = true;

        var serverTime = new HCObjectsExchange();
        serverTime.GetTime(m, (long sTime) =>
        {
            Debug.LogWarning(String.Format("serverTime = {0}", sTime));
            var appData = GetMainGameDataS();
            appData.ServerUnixEpochTime = sTime;
            int sabun = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow, (int)sTime);
            sabun = Mathf.Abs(sabun) > 30 ? sabun : 0;
            appData.CorrectionSec = sabun;
            doc.GetCurrentChara().ResetHPInfoFromLastServerState();
            doc.GetCurrentChara().ApplyCharHP(doc);
            action();
            getSeverTimeInvoked = false;
        });
    }

    protected bool RegisterEnemyPrefav(HSDEnemyType et)
    {
        if (!TypeToInnerPrefabID.ContainsKey(et))
        {
            TypeToInnerPrefabID[et] = ObjectPool.RegisterPrefavFromResources(HSDEnemyTypeExt.ToPrefabPathString(et));
            return true;
        }

        return false;
    }

    /// <summary>
    /// アセットバンドルの予約ダウンロードリストリセット
    /// </summary>
    protected void InitReserveLoading()
    {
        reserved = new List<ABLocalURL>();
    }

    protected void AddReserveLoadingAssetBundle(string relPath)
    {
        if (string.IsNullOrEmpty(relPath)) { return; }
        var url = masterListManager.GetABUrl(relPath);
        reserved.Add(url);
    }

    protected void AddReserveLoadingAssetBundles(string[] relPath)
    {
        foreach (var r in relPath)
        {
            this.AddReserveLoadingAssetBundle(r);
        }
    }

    /// <summary>
    /// 全テーブルのみ
    /// </summary>
    protected void AddReserveLoadingAllTablesAssetBundles()
    {
        this.AddReserveLoadingAssetBundles(WaitingScene.AllTableAssetBundlePathes);
    }
    /// <summary>
    /// ダンジョンで使うキャラ用画像の取得
    /// </summary>
    protected void AddReservedLoadingAllImagesAssetBundles()
    {
        for (int i = 1; i <= 6; ++i)
        {
            this.AddReserveLoadingAssetBundle(CharaImages.GetCharaTextureForDungeonAssetBundlePath(i));
        }
    }

    /// <summary>
    /// ロード状態なアセットバンドル(文字列化済み）からのテーブルデータをすべての全域テーブルへ反映する
    /// </summary>
    protected void InitInstanceAllTable()
    {
        WeaponSkillMaster.InitInstance(this.GetDownloadedAssetAsString(WeaponSkillMaster.AssetBundlePath));
        ItemsMaster.InitInstance(this.GetDownloadedAssetAsString(ItemsMaster.AssetBundlePath));
        DungeonStage.InitInstance(this.GetDownloadedAssetAsString(DungeonStage.AssetBundlePath));
        StageFloor.InitInstance(this.GetDownloadedAssetAsString(StageFloor.AssetBundlePath));
        FloorWaves.InitInstance(this);
        Monsters.InitInstance(
        this.GetDownloadedAssetAsString(Monsters.AssetBundlePath)
        , this.GetDownloadedAssetAsString(Monsters.AssetBundlePath2)
        );
        CharactorMaster.InitInstance(this.GetDownloadedAssetAsString(CharactorMaster.AssetBundlePath));
        AwakeSkillMaster.InitInstance(this.GetDownloadedAssetAsString(AwakeSkillMaster.AssetBundlePath));
        ActiveAttrs.InitInstance(this.GetDownloadedAssetAsString(ActiveAttrs.AssetBundlePath));
        SkitScenarioMaster.InitInstance(this.GetDownloadedAssetAsString(SkitScenarioMaster.AssetBundlePath));
        CharaPersonalMaster.InitInstance(this.GetDownloadedAssetAsString(CharaPersonalMaster.AssetBundlePath));
        QuestMaster.InitInstance(this.GetDownloadedAssetAsString(QuestMaster.AssetBundlePath));
        WindowMessageMaster.InitInstance(this.GetDownloadedAssetAsString(WindowMessageMaster.AssetBundlePath));
        InBattleSkitMaster.InitInstance(this);
        ComsumableItemMaster.InitInstance(this);
        ShopEntriesMaster.InitInstance(this);
        LoginBonusMaster.InitInstance(this);
        AttrGrowMaster.InitInstance(this);
        TacticsEntriesMaster.InitInstance(this);


        WaitingScene.AllTableAssetBundlePathes.ForEach(s =>
        {
            this.ForceUnload(this.GetDownloadedResult(s));
        });
    }


    /// <summary>
    /// 特定画面でしか使わないテーブル用
    /// ダンジョン選択画面で使うテーブルを初期化
    /// マスターを初期化して、アセットバンドルのロードデータまでアンロード
    /// </summary>
    protected void InitInstanceTablesForDungeonSelect()
    {
        WeaponSkillMaster.InitInstance(this.GetDownloadedAssetAsString(WeaponSkillMaster.AssetBundlePath));
        ItemsMaster.InitInstance(this.GetDownloadedAssetAsString(ItemsMaster.AssetBundlePath));
        DungeonStage.InitInstance(this.GetDownloadedAssetAsString(DungeonStage.AssetBundlePath));
        StageFloor.InitInstance(this.GetDownloadedAssetAsString(StageFloor.AssetBundlePath));
        Monsters.InitInstance(
        this.GetDownloadedAssetAsString(Monsters.AssetBundlePath)
        , this.GetDownloadedAssetAsString(Monsters.AssetBundlePath2)
        );
        CharactorMaster.InitInstance(this.GetDownloadedAssetAsString(CharactorMaster.AssetBundlePath));
        AwakeSkillMaster.InitInstance(this.GetDownloadedAssetAsString(AwakeSkillMaster.AssetBundlePath));
        ActiveAttrs.InitInstance(this.GetDownloadedAssetAsString(ActiveAttrs.AssetBundlePath));
        SkitScenarioMaster.InitInstance(this.GetDownloadedAssetAsString(SkitScenarioMaster.AssetBundlePath));
        CharaPersonalMaster.InitInstance(this.GetDownloadedAssetAsString(CharaPersonalMaster.AssetBundlePath));
        QuestMaster.InitInstance(this.GetDownloadedAssetAsString(QuestMaster.AssetBundlePath));
        WindowMessageMaster.InitInstance(this.GetDownloadedAssetAsString(WindowMessageMaster.AssetBundlePath));
        ComsumableItemMaster.InitInstance(this);
        AttrGrowMaster.InitInstance(this);
        TacticsEntriesMaster.InitInstance(this);


        WaitingScene.AllTableAssetBundlePathes.ForEach(s =>
        {
            this.ForceUnload(this.GetDownloadedResult(s));
        });
    }

    /// <summary>
    /// 特定画面でしか使わないテーブル用
    /// 馬車の画面のテーブルを初期化
    /// マスターを初期化して、アセットバンドルのロードデータまでアンロード
    /// </summary>
    protected void InitInstanceTablesForCaravan()
    {
        WeaponSkillMaster.InitInstance(this.GetDownloadedAssetAsString(WeaponSkillMaster.AssetBundlePath));
        ItemsMaster.InitInstance(this.GetDownloadedAssetAsString(ItemsMaster.AssetBundlePath));
        CharactorMaster.InitInstance(this.GetDownloadedAssetAsString(CharactorMaster.AssetBundlePath));
        AwakeSkillMaster.InitInstance(this.GetDownloadedAssetAsString(AwakeSkillMaster.AssetBundlePath));
        ActiveAttrs.InitInstance(this.GetDownloadedAssetAsString(ActiveAttrs.AssetBundlePath));
        SkitScenarioMaster.InitInstance(this.GetDownloadedAssetAsString(SkitScenarioMaster.AssetBundlePath));
        CharaPersonalMaster.InitInstance(this.GetDownloadedAssetAsString(CharaPersonalMaster.AssetBundlePath));
        QuestMaster.InitInstance(this.GetDownloadedAssetAsString(QuestMaster.AssetBundlePath));
        WindowMessageMaster.InitInstance(this.GetDownloadedAssetAsString(WindowMessageMaster.AssetBundlePath));
        ComsumableItemMaster.InitInstance(this);
        LoginBonusMaster.InitInstance(this);
        TacticsEntriesMaster.InitInstance(this);


        WaitingScene.AllTableAssetBundlePathes.ForEach(s =>
        {
            this.ForceUnload(this.GetDownloadedResult(s));
        });
    }

    /// <summary>
    /// ドキュメントの初期化
    /// </summary>
    public void InitDocument()
    {
        doc = new HSDLocalDocuments();

        doc.Init();


    }

    #region 持っているアセットバンドルつなぎ

    /// <summary>
    /// 予約されたアセットバンドルのDLを開始する
    /// </summary>
    /// <param name="onFinished"></param>
    protected void StartReservedDownload(Action onFinished)
    {
        Action start = () => this.StartCoroutine(this.downloadProcess(onFinished));
        masterListManager.StartLoadMasterIfNotLoaded(this, start, start);
    }

    private ABResult GetDownloadedResult(string relPath)
    {
        var url = masterListManager.GetABUrl(relPath);
        var res = LaLoader.GetCache(url);

        return res;
    }

    /// <summary>
    /// 相対パスを指定し、得たアセットの生データの文字列を得る
    /// </summary>
    /// <param name=""></param>
    /// <returns></returns>
    public string GetDownloadedAssetAsString(string relPath)
    {
        string res = string.Empty;
        var abr = this.GetDownloadedResult(relPath);
        if (abr == null) { return res; }
        var b = abr.GetWWW().assetBundle;
        if (b == null) { return res; }
        res = b.GetFirstAssetAsString();

        return res;
    }

    public List<List<string>> GetDownloadedSOTableAssetAsLLString(string relPath)
    {
        var lls = new List<List<string>>();

        var abr = this.GetDownloadedResult(relPath);
        if (abr == null) { return lls; }
        var b = abr.GetWWW().assetBundle;
        if (b == null) { return lls; }
        var sot = b.GetFirstAssetAsSOTable();
        foreach (var sol in sot.SourceLines)
        {
            lls.Add(sol.SourceCells);
        }

        return lls;
    }

    /// <summary>
    /// 相対パスを指定し、得たアセットの生データから、テクスチャを得る
    /// </summary>
    /// <param name=""></param>
    /// <returns></returns>
    public Texture LoadDownloadedAssetAsTexture(string relPath)
    {
        if (string.IsNullOrEmpty(relPath)) { return null; }

        var abr = GetDownloadedResult(relPath);
        if (abr == null) { return null; }
        if (abr.IsWWWNull) { return null; }
        var b = abr.GetWWW().assetBundle;
        if (b == null) { return null; }
        abr.AddRef();

        var tex = b.GetFirstAssetAsTexture();
        return tex;
    }


    public ABResult LoadDownloadedAssetResult(string relPath)
    {
        var abr = GetDownloadedResult(relPath);
        if (abr == null) { return null; }
        var b = abr.GetWWW().assetBundle;
        if (b == null) { return null; }
        abr.AddRef();
        return abr;
    }

    protected IEnumerator downloadProcess(Action onFinished)
    {
        int current = 0;
        foreach (var e in reserved)
        {
            while (current > 5)
            {
                yield return null;
            }

            current++;
            if (unmanagedList.ContainsKey(e.OriginalRelPath))
            {
                if (UnmanagedLaLoader.HasCache(e) == true)
                {
                    current--;
                }
                else
                {
                    Action<ABResult> completed = w =>
                    {
                        current--;
                    };

                    Action<ABResult> errored = w =>
                        {
                            current--;
                        };

                    UnmanagedLaLoader.StartLoading(this, e, completed, errored);
                }
            }
            else
            {
                Action<ABResult> completed = w =>
                {
                    current--;
                };

                Action<ABResult> errored = w =>
                    {
                        current--;
                    };

                LaLoader.StartLoading(this, e, completed, errored);
            }
        }

        while (current > 0)
        {
            yield return null;
        }

        onFinished();
    }

    public void ForceUnload(ABResult e)
    {

        if (e == null) { return; }
        LaLoader.UnloadEntry(e.Url);

    }

    public void DecrRefCountByABPathes(string[] itemIconAssetBundlePathes)
    {
        if (itemIconAssetBundlePathes == null) { return; }
        foreach (var r in itemIconAssetBundlePathes)
        {
            this.DecrRefCountByABPath(r);
        }
    }

    public void DecrRefCountByABPath(string itemIconAssetBundlePath)
    {
        if (string.IsNullOrEmpty(itemIconAssetBundlePath)) { return; }
        var url = masterListManager.GetABUrl(itemIconAssetBundlePath);
        LaLoader.DecrRefCount(url);

    }

    public void EnsureRelease()
    {
        LaLoader.ReleaseByRefCount();
    }


    /// <summary>
    /// アセットバンドルのロードを開始する
    /// </summary>
    /// <param name="onLoaded"></param>
    public void RequestAssetBundle(string relPath, Action<ABResult> ols, Action<ABResult> ole)
    {
        var url = masterListManager.GetABUrl(relPath);

        LaLoader.StartLoading(this, url, ols, ole);
    }

    /// <summary>
    /// アセットバンドルのロードを開始する
    /// </summary>
    /// <param name="onLoaded"></param>
    public void RequestAssetBundles(string[] relPathes, Action ols, Action ole)
    {
        int downloads = relPathes.Length;
        bool isAllNull = true;
        foreach (var r in relPathes)
        {
            if (string.IsNullOrEmpty(r))
            {
                downloads--;
            }
            else
            {
                isAllNull = false;
                Action<ABResult> olsb = w =>
                {
                    downloads--;
                    if (downloads <= 0)
                    {
                        ols();
                    }
                };

                Action<ABResult> oleb = w =>
                {
                    downloads--;
                    ole();
                    if (downloads <= 0)
                    {
                        ols();
                    }
                };

                RequestAssetBundle(r, olsb, oleb);
            }
        }
        if (isAllNull) { ols(); }
    }

    /// <summary>
    /// アセットバンドルのロードを開始する
    /// </summary>
    /// <param name="onLoaded"></param>
    public void GetAssetBundleAsTexture(string relPath, Action<Texture> ols, Action<WWW> ole)
    {
        RequestAssetBundle(relPath
         , w =>
         {
             ols(w.GetAssetTexture());
         }, r =>
         {
             ole(r.GetWWW());
         });
    }

    public void LoadAssetBundleAsTexture(string relPath, Action<Texture> ols, Action<WWW> ole)
    {
        RequestAssetBundle(relPath
         , w =>
         {
             // 手動でロードするものはAddする
             w.AddRef();
             ols(w.GetAssetTexture());
         }, r =>
         {
             ole(r.GetWWW());
         });
    }

    #endregion 持っているアセットバンドルつなぎ

    private void CreatePermanent()
    {
        var obj = GameObject.Find("ForCoroutine");
        if (obj != null) { return; }
        obj = new GameObject("ForCoroutine");
        obj.AddComponent<PermanentComponent>();
    }


    public static void TryGetScene(Action<HSDLocalScene> ifAvailable)
    {
        if (CurrentScene != null)
        {
            ifAvailable(CurrentScene);
        }
    }

    /// <summary>
    /// この記述を上書きしてOnAwakeを運用する
    /// </summary>
    protected override void OnAwake()
    {
        #region Unity init

#if HSD_DEV
        Application.targetFrameRate = 200;
#else
        Application.targetFrameRate = 60;
#endif
        Application.runInBackground = false;//アプリケーション非アクティブ時、バックグラウンドでザッピング起こさない
        Input.gyro.enabled = false;

        Screen.fullScreen = false;
        #endregion

        this.TypeToInnerPrefabID = new Dictionary<HSDEnemyType, int>();

        base.OnAwake();

        this.CreatePermanent();

        CurrentScene = this;

        if (LaLoader == null) { LaLoader = new ABLoader(); }
        if (masterListManager == null) { masterListManager = new MasterListManager(); }
        if (appUserData == null)
        {
            appUserData = HSDAppData.CreateInstance(Application.persistentDataPath);

        }

        if (doc == null)
        {
            doc = new HSDLocalDocuments();

        }

        new LocalTasks().StartCoRoutine(this);

        this.forMouseInput = new List<SsSprite>();

        if (PersistentSingleton != null && this.Persistent != null)
        {
            this.Persistent.DestroyOnLateUpdate();
        }
        else if (PersistentSingleton == null && this.Persistent != null)
        {
            PersistentSingleton = this.Persistent;
            PersistentSingleton.DoNotDestroyMeOnLoad();
        }
    }

    /// <summary>
    /// AppDataをLoadし直してdocに代入する
    /// </summary>
    protected void InitSession()
    {
        appUserData = HSDAppData.InitInstance();
    }

    /// <summary>
    /// AppDataをローカルに保存する
    /// </summary>
    protected void SaveLocalDocument()
    {
    }

    protected override void OnDestroyChain()
    {
        CurrentScene = null;
        LaLoader.ReleaseContents();

        //BGM無音化
        if (AudioMaster.ThisInstance != null)
        {
            AudioMaster.ThisInstance.ResetLoopAudioDic();
        }
        base.OnDestroyChain();
    }

    protected virtual void OnDSInitProcessFinished() { }

    protected bool IsCachingReady()
    {
        return Caching.ready && Caching.enabled;
    }

    public MainGameData GetMainGameData() { return appUserData.data; }
    public static MainGameData GetMainGameDataS() { return appUserData.data; }

    public HSDLocalDocuments GetLocalDocuments() { return doc; }

    /// <summary>
    /// 入力に反応するようにさせる、セル画を登録
    /// </summary>
    /// <param name="target"></param>
    protected void RegisterSsForTouch(SsSprite target)
    {
        this.forMouseInput.Add(target);
    }

    /// <summary>
    /// 登録したセル画に対してタッチ判定を行い
    /// 戻りかみでデリゲートに通知する
    /// </summary>
    /// <param name="c">判定するカメラ情報（Main Camera等）</param>
    /// <param name="callback">通知先デリゲート（引数はSsSpriteのパーツ名）</param>
    protected List<SsPart> TouchProcessForRegisteredSs(Camera c)
    {
        List<SsPart> hitParts = new List<SsPart>();
        if (!Input.GetMouseButtonDown(0)) { return hitParts; }

        var mpos = Input.mousePosition;
        var wp = c.ScreenToWorldPoint(mpos);
        foreach (var e in forMouseInput)
        {
            SsPart hitPart = e.GetSsPartContainsPointForPartsIgnoreZ(wp);
            if (hitPart != null)
            {
                hitParts.Add(hitPart);
            }
        }
        return hitParts;
    }

    /// <summary>
    /// 登録したセル画に対してタッチ判定を行い
    /// 戻りかみでデリゲートに通知する
    /// </summary>
    /// <param name="c">判定するカメラ情報（Main Camera等）</param>
    /// <param name="callback">通知先デリゲート（引数はSsSpriteのパーツ名）</param>
    protected void TouchProcessForRegisteredSs(Camera c, Func<SsPart, bool> callback)
    {
        if (!Input.GetMouseButtonDown(0)) { return; }

        var mpos = Input.mousePosition;
        var wp = c.ScreenToWorldPoint(mpos);
        foreach (var e in forMouseInput)
        {
            SsPart hitPart = e.GetSsPartContainsPointForPartsIgnoreZ(wp);
            if (callback(hitPart)) { return; }
        }
    }

    /// <summary>
    /// 登録したセル画に対してタッチ判定を行い
    /// 戻りかみでデリゲートに通知する
    /// </summary>
    /// <param name="c">判定するカメラ情報（Main Camera等）</param>
    /// <param name="callback">通知先デリゲート（引数はSsSpriteのパーツ名）</param>
    protected void TouchProcessForRegisteredSs(Camera c, Func<SsSprite, bool> callback)
    {
        if (!Input.GetMouseButtonDown(0)) { return; }

        var mpos = Input.mousePosition;
        var wp = c.ScreenToWorldPoint(mpos);
        foreach (var e in forMouseInput)
        {
            if (e.CheckPointForInput(wp))
            {
                if (callback(e)) { return; }
            }
        }
    }




    /// <summary>
    /// BGM用アセットがロードされたら、BGMを再生します
    /// </summary>
    protected void PlayBGMAfterLoaded(string assetBundleRelPath)
    {
        if (assetBundleRelPath != null)
        {
            var a = LoadDownloadedUnmanagedAssetResult(assetBundleRelPath);
            AudioClip audio = a.GetWWW().assetBundle.GetFirstAsset<AudioClip>();
            PersistentSingleton.BgmComponent.PlayBGM(audio, true, assetBundleRelPath);
        }
        else
        {
            PersistentSingleton.BgmComponent.PlayBGM(null, false, null);
        }
    }

    //PS4専用：jingleデータ設定
    protected void LoadJingleAsset(string[] assetBundleRelPathes)
    {
        if (assetBundleRelPathes.Length > 0)
        {

            AudioClip[] audio = new AudioClip[4];
            for (int i = 0; i < assetBundleRelPathes.Length; i++)
            {
                ABResult a = LoadDownloadedUnmanagedAssetResult(assetBundleRelPathes[i]);
                AudioClip aa = a.GetWWW().assetBundle.GetFirstAsset<AudioClip>();
                audio[i] = aa;
            }
            JingleMaster logic = JingleMaster.GetInstance();
            logic.jingle01 = audio[0];
            logic.jingle02 = audio[1];
            logic.jingle03 = audio[2];
            logic.jingle04 = audio[3];
            logic.JingleSource = PersistentSingleton.JingleAudioSource;
            logic.BGMSourceDiversion = PersistentSingleton.BgmComponent.BGMSource;
        }
    }

    #region 外部アセットのロード API

    public static ABResult LoadDownloadedUnmanagedAssetResult(string relPath)
    {
        var abr = GetUnmanagedDownloadedResult(relPath);
        if (abr == null) { return null; }
        var b = abr.GetWWW().assetBundle;
        if (b == null) { return null; }
        abr.AddRef();
        return abr;
    }

    private static ABResult GetUnmanagedDownloadedResult(string relPath)
    {
        var url = masterListManager.GetABUrl(relPath);
        var res = UnmanagedLaLoader.GetCache(url);

        return res;
    }

    public static void UnloadUnmanagedAssetBundle(string relPath)
    {
        var url = masterListManager.GetABUrl(relPath);
        if (url == null) { return; }
        unmanagedList.Remove(url.OriginalRelPath);
        UnmanagedLaLoader.UnloadEntry(url);
    }

    /// <summary>
    /// 非管理アセットバンドルの予約ダウンロードリストリセット
    /// </summary>
    protected void AddReserveLoadingUnmanagedAssetBundle(string relPath)
    {
        if (string.IsNullOrEmpty(relPath)) { return; }
        var url = masterListManager.GetABUrl(relPath);
        reserved.Add(url);
        unmanagedList[url.OriginalRelPath] = url;
    }

    #endregion 外部アセットのロード API

    /// <summary>
    /// ダンジョン進入時のライフ用制限時間表示ロジック
    /// </summary>
    /// <param name="minutes"></param>
    /// <param name="seconds"></param>
    /// <param name="timespan"></param>
    public static void ClockTimeLimit(SsSprite target, int minutes,
    int seconds, double timespan, double max, Action timeIsZero)
    {
        if (timespan > max || timespan < 0)
        {
            timeIsZero();
        }

        if (seconds == 60)
        {
            target.SetPictAreaTemporary("timer_min10", 40 + (minutes / 10) * 24, 808);
            target.SetPictAreaTemporary("timer_min_1", 40 + (minutes % 10 + 1) * 24, 808);
            target.SetPictAreaTemporary("timer_sec_10", 40, 808);
            target.SetPictAreaTemporary("timer_sec_1", 40, 808);
        }
        else
        {
            if (minutes >= 10)
            {
                target.SetPictAreaTemporary("timer_min10", 40 + (minutes / 10) * 24, 808);
                target.SetPictAreaTemporary("timer_min_1", 40 + (minutes % 10) * 24, 808);
            }
            else
            {
                target.SetPictAreaTemporary("timer_min10", 40, 808);
                target.SetPictAreaTemporary("timer_min_1", 40 + (minutes % 10) * 24, 808);
            }

            if (seconds >= 10)
            {
                target.SetPictAreaTemporary("timer_sec_10", 40 + (seconds / 10) * 24, 808);
                target.SetPictAreaTemporary("timer_sec_1", 40 + (seconds % 10) * 24, 808);
            }
            else
            {
                target.SetPictAreaTemporary("timer_sec_10", 40, 808);
                target.SetPictAreaTemporary("timer_sec_1", 40 + (seconds % 10) * 24, 808);
            }
        }
    }

    /// <summary>
    /// 24時間表示の時計盤に時間、分を表示する
    /// </summary>
    /// <param name="target"></param>
    /// <param name="hours"></param>
    /// <param name="minutes"></param>
    public static void ClockTimeLimit24H(SsSprite target, 
    int hours, int minutes, System.Action hourIsZero)
    {
        if (hours <= 0 && minutes <= 0)
        {
            hourIsZero();
        }

        int PictAreaX = 296;
        int PictAreaY = 496;
        int HalfDigit = 24;
        int hourOnes = 10 - (hours % 10);
        int minutesOnes = 10 - (minutes % 10);

        if (hours >= 10)
        {
            int hourTens = 10 - (hours / 10);
            target.SetPictAreaTemporary("ev_hour_10"
            , PictAreaX - (hourTens) * HalfDigit, PictAreaY);
            if (hourOnes < 10)
            {
                target.SetPictAreaTemporary("ev_hour_1"
                    , PictAreaX - (hourOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_hour_1"
                , PictAreaX, PictAreaY);
            }
        }
        else
        {
            target.SetPictAreaTemporary("ev_hour_10"
            , PictAreaX, PictAreaY);
            if (hourOnes < 10)
            {
                target.SetPictAreaTemporary("ev_hour_1"
                    , PictAreaX - (hourOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_hour_1"
                , PictAreaX, PictAreaY);
            }
        }

        if (minutes >= 10)
        {
            int minutesTens = 10 - (minutes / 10);
            target.SetPictAreaTemporary("ev_min_10"
            , PictAreaX - (minutesTens) * HalfDigit, PictAreaY);
            if (minutesOnes < 10)
            {
                target.SetPictAreaTemporary("ev_min_1"
                , PictAreaX - (minutesOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_min_1"
                , PictAreaX, PictAreaY);
            }
        }
        else
        {
            target.SetPictAreaTemporary("ev_min_10"
            , PictAreaX, PictAreaY);
            if (minutesOnes < 10)
            {
                target.SetPictAreaTemporary("ev_min_1"
                , PictAreaX - (minutesOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_min_1"
                , PictAreaX, PictAreaY);
            }
        }
    }

    /// <summary>
    /// イベントの残り日数を表示する
    /// </summary>
    /// <param name="target"></param>
    /// <param name="days"></param>
    public static void ClockTimeLimitDays(SsSprite target, int days)
    {
        if (days <= 0) { return; }

        int PictAreaX = 296;
        int PictAreaY = 496;
        int HalfDigit = 24;
        int daysOnes = (days % 10);

        if (days >= 10)
        {
            int dayTens = (days / 10);
            target.SetPictAreaTemporary("ev_day_10"
            , PictAreaX - (10 - dayTens) * HalfDigit, PictAreaY);
            if (daysOnes > 0)
            {
                target.SetPictAreaTemporary("ev_day_1"
                , PictAreaX - (10 - daysOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_day_1"
                , PictAreaX, PictAreaY);
            }
        }
        else
        {
            target.SetForceVisible("ev_day_10", false);
            if (daysOnes > 0)
            {
                target.SetPictAreaTemporary("ev_day_1"
                , PictAreaX - (10 - daysOnes) * HalfDigit, PictAreaY);
            }
            else
            {
                target.SetPictAreaTemporary("ev_day_1"
                , PictAreaX, PictAreaY);
            }
        }
    }
}
