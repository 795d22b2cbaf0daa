/*
 * Applies its LockSA flag to the stage on the first frame the stage is playing, then unregisters
 * so it runs only once.
 */
using UnityEngine;

public class LockPlayerSA : EventObject
{
    public string NextFloor;
    public bool LockSA;
    
    public override void OnFrame()
    {
        if ( !theStage.IsPlaying() ) return;
        
        theStage.SetLockSA(LockSA);
        theStage.UnregisterActionInFrame(this);
    }
}
