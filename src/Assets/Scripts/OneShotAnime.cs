/*
 * Plays its sprite animation once from the first frame whenever it starts. When the animation
 * ends, it unregisters itself from the stage's per-frame actions and releases both itself and the
 * sprite.
 */
using UnityEngine;
 
public class OneShotAnime : DEGameObject
{
    public SsSprite ThisAnime;

    public OneShotAnime()
    {
    }

    protected override bool startOnRestart
    {
        get
        {
            return true;
        }
    }
    public override int Priority
    {
        get
        {
            return 7;
        }
    }

    public override void SetAllSpritesToPause(bool pause)
    {
        ThisAnime.SetPause(pause);

    }

    protected override void OnStart()
    {
        base.OnStart();
        ThisAnime.ResetAnimationFrames();
        // A play count of 1 makes AnimationFinished fire after the first full pass.
        ThisAnime.PlayCount = 1;
        ThisAnime.AnimationFinished = (s) =>
        {
            theStage.UnregisterActionInFrame(this);
            ReleaseOnLastUpdate();
            LssProc.ReleaseOnfinished(ThisAnime);
        };
        ThisAnime.Play();
    }
}
