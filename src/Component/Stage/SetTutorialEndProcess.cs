/*
 * On its first frame, ends the battle tutorial. It clears paused data, saves the tutorial flag to
 * PlayerPrefs and logs progress. It then fades to white before loading the town wait scene, and
 * unregisters.
 */
using UnityEngine;

public class SetTutorialEndProcess : EventObject
{
    public SetTutorialEndProcess()
    {
    }

    public void Init()
    {
        theStage.endStopFlags.SetLock();
    }

    public override void OnFrame()
    {
        base.OnFrame();
        PauseData.DeletePausedData();
        PlayerPrefs.SetInt(BCPPKeys.BattleTutorial, 1);
        PlayerPrefs.Save();
        UA.CustomForFlag("GameOpeningProgress", "Opening", "SetTutorialEndProcess");
        theStage.Fader.PlayFadeoutToFullWhite(delegate {
            WaitingScene.SetNextColor(Color.white);
            WaitingScene.SetSimpleScreen();
            WaitingScene.LoadWaitSceneForTown();
        });
        theStage.UnregisterActionInFrame(this);
    }
}
