using UnityEngine;

/// <summary>
/// 最初のシーン(InitialScene)のルート
/// 常駐オブジェクト・アプリデータ・ドキュメントを用意し、
/// 規約同意の有無で規約画面かニックネーム登録画面へ進む
/// (登録済みのユーザーはニックネーム登録画面からそのままタイトルのロードへ進む)
/// 再起動(エラー画面、引き継ぎ)もこのシーンから
/// </summary>
public class InitialSceneScript : HSDLocalScene
{
    /// <summary>
    /// 常駐オブジェクトが持つプッシュ通知の登録先へ、端末のトークンと通知設定を登録する
    /// トークンをまだ受け取っていなければ何もしない
    /// </summary>
    public static void CallPushRegisterProc()
    {
        if (PersistentSingleton == null || PersistentSingleton.MessageRegister == null)
        {
            return;
        }

        PersistentSingleton.MessageRegister.Register(
            PersistentSingleton,
            BCPPKeys.CheckInt(BCPPKeys.PushCursor, 1));
    }

    protected override void OnAwake()
    {
        // 常駐オブジェクトの登録、アプリデータ・ドキュメントの生成は基底で
        base.OnAwake();

        // 起動・再起動ごとにアプリデータを読み直し、ドキュメントを初期化する
        InitSession();
        InitDocument();
    }

    protected override void OnStart()
    {
        base.OnStart();

        // デバッグメニューからの起動
        if (CheckGameSessionStore("debug"))
        {
            WaitingScene.TryLoadWaitSceneForDebugMenu();
            return;
        }

        if (PlayerPrefs.GetInt(BCPPKeys.EULA, 0) != 1)
        {
            // 規約に未同意
            LoadLevel(ScenesDefinition.SceneInitialFlowName);
            return;
        }

        // ユーザー作成・ニックネーム登録(済みならタイトルのロードへ)
        LoadLevel(ScenesDefinition.SceneUserNameEntryName);
    }
}
