/*
 * Sends a failure cause to one of four loaders. Each loader stops BGM and jingles, writes a
 * user-facing message into the static ErrorMessage, reports a code through UA and loads the global
 * error scene. ErrorMessage is static, so it outlives the scene load, and the new scene's OnAwake
 * hands it to Window02. Closing that window fades out and returns to the initial scene.
 */
using UnityEngine;

public class GlobalErrorScene : HSDLocalScene {

    private enum LocalState {
        None,
        Window02Active,
    }

    /// <summary>
    /// Fixed codes reported for the three recognized causes; the generic path reports the raw cause
    /// instead.
    /// </summary>
    private static class ErrorCode {
        public const string ErrorCodeRestricted = "EC04031";
        public const string ErrorCodeRequireUpdate = "EC04032";
        public const string ErrorCodeInMaintenance = "EC05001";
    }

    /// <summary>
    /// Must be set before LoadLevel, because the newly loaded scene reads it in OnAwake.
    /// </summary>
    public static string ErrorMessage { get; set; }

    public Window02Component Window02;
    public CommonFader Fader;

    private LocalState lState;

    public UICanvasFader CanvasFader;

    private bool isCheck;

    /// <summary>
    /// Three causes pick a fixed message and code. Any other cause, null included, falls to Load.
    /// For example, "EC002" shows the update-required text and reports ErrorCodeRequireUpdate.
    /// </summary>
    public static void LoadErrorScene(SceneNameCode sceneName, string cause)
    {
        // NoScene stands in so the later SceneCode and CreateDisplayErrorCode calls have an
        // object.
        if (sceneName == null)
        {
            sceneName = SceneNameCode.NoScene;
        }

        if (cause == "EC001")
            MaintenanceLoad(sceneName);
        else if (cause == "EC002")
            RequireUpdateLoad(sceneName);
        else if (cause == "EC003")
            RestrictedAccessLoad(sceneName);
        else
            Load(sceneName, cause);
    }

    private static void Load(SceneNameCode sceneName, string cause)
    {
        // The jingle stop sits inside the same guard, so it is skipped whenever the persistent
        // scene or its BGM component is missing.
        if (HSDLocalScene.PersistentSingleton != null
            && HSDLocalScene.PersistentSingleton.BgmComponent != null)
        {
            HSDLocalScene.PersistentSingleton.BgmComponent.StopBGMWithUnloadAB();
            JingleMaster.GetInstance().StopJingleWithUnloadAB();
        }

        // Shows the display form built by the scene code, while the report below sends the raw
        // cause.
        ErrorMessage = string.Format("＜通信エラー＞\n通信環境の良いところで\nOKをタッチしてください。\n\nエラーコード: {0}", sceneName.CreateDisplayErrorCode(cause));

        UA.ReportError(sceneName.SceneCode, cause);

        LoadLevel(ScenesDefinition.SceneGlobalErrorName);
    }

    private static void RestrictedAccessLoad(SceneNameCode sceneName)
    {
        if (HSDLocalScene.PersistentSingleton != null
            && HSDLocalScene.PersistentSingleton.BgmComponent != null)
        {
            HSDLocalScene.PersistentSingleton.BgmComponent.StopBGMWithUnloadAB();
            JingleMaster.GetInstance().StopJingleWithUnloadAB();
        }

        // Puts the contact ID stored in PlayerPrefs into the message.
        ErrorMessage = string.Format("現在接続に制限をかけています。\n\n以下の情報と一緒にサポートに連絡をしてください\n問い合わせID: {0}", PlayerPrefs.GetString(BCPPKeys.ContactId));

        UA.ReportError(sceneName.SceneCode, ErrorCode.ErrorCodeRestricted);

        LoadLevel(ScenesDefinition.SceneGlobalErrorName);
    }

    private static void RequireUpdateLoad(SceneNameCode sceneName)
    {
        if (HSDLocalScene.PersistentSingleton != null
            && HSDLocalScene.PersistentSingleton.BgmComponent != null)
        {
            HSDLocalScene.PersistentSingleton.BgmComponent.StopBGMWithUnloadAB();
            JingleMaster.GetInstance().StopJingleWithUnloadAB();
        }

        ErrorMessage = "アプリの更新が必要です。\n\nストアからアプリのアップデートを\n行ってから起動してください。";

        UA.ReportError(sceneName.SceneCode, ErrorCode.ErrorCodeRequireUpdate);

        LoadLevel(ScenesDefinition.SceneGlobalErrorName);
    }

    private static void MaintenanceLoad(SceneNameCode sceneName)
    {
        if (HSDLocalScene.PersistentSingleton != null
            && HSDLocalScene.PersistentSingleton.BgmComponent != null)
        {
            HSDLocalScene.PersistentSingleton.BgmComponent.StopBGMWithUnloadAB();
            JingleMaster.GetInstance().StopJingleWithUnloadAB();
        }

        ErrorMessage = "サーバのメンテナンス中です。\n現在アプリをプレイすることは\n出来ません。\n\nメンテナンスの終了を\nお待ちください。";

        UA.ReportError(sceneName.SceneCode, ErrorCode.ErrorCodeInMaintenance);

        LoadLevel(ScenesDefinition.SceneGlobalErrorName);
    }

    protected override void OnAwake()
    {
        base.OnAwake();

        InitDocument();

        lState = LocalState.None;

        // Registered before the window starts, so closing it always leads to a fade-out and the
        // initial scene.
        Window02.OnWindowClosed = delegate
        {
            Fader.PlayFadeOut(delegate
            {
                HSDLocalScene.LoadLevel(ScenesDefinition.SceneInitialSceneName);
            });
        };

        Window02.SetActiveAndStart(ErrorMessage, delegate
        {
            lState = LocalState.Window02Active;
        });

        Fader.PlayFadeIn(delegate
        {
            lState = LocalState.Window02Active;
        });
    }

    /// <summary>
    /// Routes input to the window from the start, without waiting for the window or fade callbacks
    /// that set the same state.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();

        lState = LocalState.Window02Active;
    }

    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();

        switch (lState)
        {
            case LocalState.Window02Active:
                InputExt.MouseProcessIfDown(Camera.main, Window02.MouseProc);
                break;
        }
    }
}
