/*
 * Adds a static counter to its base's single playback, shared by every instance. The counter rises
 * on each start, falls on each finish, and resets to zero on any instance's Awake.
 */
using UnityEngine;

public class OneShotAnimeSingleton : OneShotAnime
{
    private static int playCount;
    
    protected override void OnAwake()
    {
        base.OnAwake();
        playCount = 0;
    }
    protected override void OnStart()
    {
        base.OnStart();
        playCount++;
        ThisAnime.ResetAnimationFrames();
        ThisAnime.PlayCount = 1;
        ThisAnime.AnimationFinished = (s) =>
        {
            playCount--;
            theStage.UnregisterActionInFrame(this);
            ReleaseOnLastUpdate();
        };
        ThisAnime.Play();
    }
}
