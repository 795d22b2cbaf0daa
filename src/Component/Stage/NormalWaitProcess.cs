/*
 * Holds an end-stop lock for WaitFrames frames: Init takes the lock, and OnFrame counts down and
 * releases it at zero. WaitFrames 3 releases on the fourth frame.
 */
using UnityEngine;


public class NormalWaitProcess : EventObject
{
    public int WaitFrames;

    int stopId;

    public NormalWaitProcess()
    {
    }

    public void Init()
    {
        stopId = theStage.endStopFlags.SetLock();
    }

    public override void OnFrame()
    {
        base.OnFrame();
        if ( WaitFrames == 0 )
        {
            theStage.UnregisterActionInFrame(this);
            theStage.endStopFlags.ReleaseLock(stopId);
        }
        else
        {
            WaitFrames--;
        }
    }
}
