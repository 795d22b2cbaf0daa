/*
 * Fills in the star results on entry and moves to WaitForQuest after 120 frames, or as soon as
 * input or an earlier skip makes the shared skip level 1 or more.
 */
using UnityEngine;

public class SetStarState : DungeonResultStateBase
{
    private const int TotalFrames = 120;
    private int CurrentFrame;

    public SetStarState() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
        CurrentFrame = 0;
        Target.WindowResultValue.SetStarResultData();
    }

    public override void OnFrame()
    {
        base.OnFrame();

        if (InputExt.InputAnyFirstDown())
        {
            Target.ResultStateSkipLevel = 1;
        }

        // When ApplyingMoneyAndScoreState was skipped, the level is already 1, so this state
        // leaves on its first frame.
        if (Target.ResultStateSkipLevel >= 1)
        {
            Next(DungeonResultSceneStates.WaitForQuest);
            return;
        }

        CurrentFrame++;
        if (CurrentFrame >= TotalFrames)
        {
            Next(DungeonResultSceneStates.WaitForQuest);
        }
    }

    public override void OnLeave()
    {
        base.OnLeave();
        // The immediate version puts the stars at their final state even when the 120 frames were
        // cut short.
        Target.WindowResultValue.SetStarResultDataImmeidate();
    }
}
