/*
 * Plays the level and experience display of a dungeon result, then hands over to EnterStatus.
 * OnEnter closes the quest window, dims the fader and asks the scene for the textures the level
 * component needs. Only when they have loaded does it switch to Playing and start that component.
 * A second callback then marks the component as finished. OnFrame leaves when the component
 * finishes or when input raises the shared skip level to 2. OnLeave snaps the experience display
 * to its end and hides the level-up particles, whichever way the state ended.
 */
using UnityEngine;

public class ApplyExpState : DungeonResultStateBase
{
    private bool callLvExpComponentIsFinished;
    private enum LocalState { None, LoadingTexture, Playing }

    private LocalState state;

    public ApplyExpState() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
        callLvExpComponentIsFinished = false;
        Target.WindowResultQuest.CloseWindow();

        state = LocalState.LoadingTexture;
        // Input is ignored until this callback fires, so nothing can skip the state while the
        // textures are still loading.
        Target.RequestTextureForCallLvExpComponent(()=>{
            state = LocalState.Playing;
            Target.CallLvExpComponent(() =>
            {
                callLvExpComponentIsFinished = true;
            });
        });

        Target.Fader.PlayHalfBlack(-100f);
    }

    public override void OnFrame()
    {
        base.OnFrame();
        switch(state)
        {
        case LocalState.LoadingTexture:
            break;
        case LocalState.Playing:
            if (InputExt.InputAnyFirstDown())
            {
                // The skip level is stored on the scene, so later states compare it against their
                // own thresholds. Wait2 uses 2, so it ends at once after a skip here.
                Target.ResultStateSkipLevel = 2;
            }

            if (Target.ResultStateSkipLevel >= 2)
            {
                Next(DungeonResultSceneStates.EnterStatus);
            }

            if (callLvExpComponentIsFinished)
            {
                if (Target.EffectLvUp.AnimFrame >= 12f)
                {
                    Target.LvUpParticleEffect.gameObject.SetActive(true);
                }

                Next(DungeonResultSceneStates.EnterStatus);
                return;
            }
            break;
        }
    }

    public override void OnLeave()
    {
        base.OnLeave();
        // FinishImmediate is needed when a skip leaves before the component's own callback has
        // fired.
        Target.LvExp.FinishImmediate();
        Target.LvUpParticleEffect.gameObject.SetActive(false);
    }
}
