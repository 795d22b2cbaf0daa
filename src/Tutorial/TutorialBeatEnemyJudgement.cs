/*
 * Waits each frame for the wave to be cleared. Then it unregisters, sets the floor-ending state
 * and starts a NextFloorProcess toward NextFloor.
 */
using UnityEngine;

public class TutorialBeatEnemyJudgement : EventObject
{
    public string NextFloor;

    public override void OnFrame()
    {
        if ( theStage.IsWaveCleared() )
        {
            theStage.UnregisterActionInFrame(this);
            theStage.SetStateFloorEnding();
            theStage.RegisterEventInFrame(
                new NextFloorProcess(NextFloor)
                );
        }
    }
}
