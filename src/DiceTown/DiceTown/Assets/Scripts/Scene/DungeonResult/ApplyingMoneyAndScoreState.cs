/*
 * Counts up the money and score values over 120 frames and then moves to SetStar. Any input sets
 * the shared skip level to 1, and a level of 1 or more also moves to SetStar. On the normal path,
 * each frame passes the current frame number to the window so it can draw the running value.
 */
using UnityEngine;

public class ApplyingMoneyAndScoreState : DungeonResultStateBase
{
    private const int TotalFrames = 120;
    private int CurrentFrame;

    public ApplyingMoneyAndScoreState():base(){}
    public override void OnEnter()
    {
        base.OnEnter();
        CurrentFrame = 0;
    }

    public override void OnFrame()
    {
        base.OnFrame();

        if (InputExt.InputAnyFirstDown())
        {
            Target.ResultStateSkipLevel = 1;
        }

        if (Target.ResultStateSkipLevel >= 1)
        {
            Next(DungeonResultSceneStates.SetStar);
        }

        CurrentFrame++;
        // On the 120th call, two window effects fire in place of a final SetDataInFrame. Frames 1
        // to 119 draw partial values.
        if (CurrentFrame >= TotalFrames)
        {
            Target.WindowResultValue.CallbackForEffect(3);
            Target.WindowResultValue.CallbackForEffect(4);
            Next(DungeonResultSceneStates.SetStar);
            return;
        }

        Target.WindowResultValue.SetDataInFrame(CurrentFrame);
    }

    public override void OnLeave()
    {
        base.OnLeave();
        // This writes the final values on every exit, so a skipped count still ends by showing the
        // full totals.
        Target.WindowResultValue.SetScoreResultData();
    }
}
