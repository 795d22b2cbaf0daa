/*
 * A minimal scene that fades in and then, while Playing, runs single-tap touch detection for the
 * "MainTouch" key on the main camera each update. The handler registered on awake fades out and
 * loads build index 2 on any touch it receives, whatever the event type or button. Before the
 * fade-in completes the state is None and no touches are tested, and OnTouched adds nothing beyond
 * the base call.
 */
using UnityEngine;
using UnityEngine.UI;

using LitJson;

// ================================================================================================
// 本体
// ================================================================================================

public class EquipScene : LocalScene
{
    // -----ここから管理用変数----------------------------------------------------
    // フェード管理
    public CommonFader Fader = null;
    // GUI基準点
    public LocalAnchorPoints GUIAnchor = null;
    // シーンステート
    private LocalState state = LocalState.None;
    // -----ここまで管理用変数----------------------------------------------------

    private enum LocalState
    {
        None = 0,
        FadeIn = 1,
        Playing = 2,
    }

    //-----------------------------------------------------------------------------
    // 起動
    protected override void OnAwake()
    {
        base.OnAwake();
        this.RegisterTouchProc("MainTouch", (TouchProcessEvent tpe, int n) =>
        {
            this.Fader.PlayFadeOut(() =>
            {
                // Application.LoadLevel takes a build-settings index, so the scene reached depends
                // on the scene order in the build.
                Application.LoadLevel(2);
            });
        });
    }

    // 開始
    protected override void OnStart()
    {
        base.OnStart();
        this.Fader.PlayFadeIn(() => this.state = LocalState.Playing);
    }

    //---------------------------------------------------------------------------
    // 更新
    protected override void OnPlayerUpdate()
    {
        base.OnPlayerUpdate();
        switch (state)
        {
            // プレイ中
            case LocalState.Playing:
                // タッチ処理判定
                LocalScene.TouchProcess2DOrderedSingleTap("MainTouch", new Camera[] { Camera.main });

                break;
            case LocalState.None:
                break;
            case LocalState.FadeIn:
                break;
            default:
                break;
        }
    }

    // OnClick関数
    public override void OnTouched(GameObject source, TouchProcessEvent tpe, int button)
    {
        base.OnTouched(source, tpe, button);
    }
}
