/// <summary>
/// On its first frame, starts the boss caution cut-in. When the cut-in finishes, the
/// boss-appearance line plays and the stage player is enabled. Runs once.
/// </summary>
public class ShowBossWarningProcess : EventObject
{
    public ShowBossWarningProcess()
    {
    }
    
    public override void OnFrame()
    {
        base.OnFrame();
        
        theStage.UICautionCutIn.PlayCutInAndFinishAuto(()=> {
            theStage.SerifProc.OnAppearBoss();
            theStage.SetStagePlayerEnabled(true);
        });
        
        theStage.UnregisterActionInFrame(this);
    }
}
