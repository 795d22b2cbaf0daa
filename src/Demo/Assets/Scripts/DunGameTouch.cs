using UnityEngine;

public class DunGameTouch : LocalMono {

    public StageDemoMaster TargetScene;
    
    protected override void OnAwake()
    {
        base.OnAwake();

        // Sends touches named "MainTouch" to the target scene's handler. TargetScene must be
        // assigned before Awake.
        RegisterPointTouchProc("MainTouch", TargetScene.GamePlayTouchProc);
    }
    
}
