/*
 * The final screen of a cleared result, where the treasures are shown and the player can change
 * equipment or go on. OnEnter connects the change-equipment button to a handler that opens and
 * refreshes the equipment window. On the tutorial path it starts a skit that sets a tutorial flag
 * once it has run. OnFrame first lets the scene handle touches on opened treasures. Otherwise, a
 * tap on the next button's text or the back key blinks the button, plays a sound and leaves the
 * scene. It goes through the dungeon-select waiting scene when the GameNotClear session value is
 * set, and through SetTouchToExit otherwise.
 */
using UnityEngine;

public class WaitUserInputState : DungeonResultStateBase
{
    public WaitUserInputState() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();

        Target.UIForClearStage.OnChangeEquipClicked = () =>
        {
            Target.WindowEquip.WindowState.ClearSelectedState();
            Target.WindowEquip.gameObject.SetActive(true);
            LssProc.SetGameObjectActive(Target.WindowEquip.CloseButton, true);
            Target.WindowEquip.RedrawPage();
            // The icons are set only after PrepareIcons calls back, so they are not drawn before
            // they are ready.
            Target.WindowEquip.PrepareIcons(() => { Target.WindowEquip.SetIcons(); });
        };

        if (Target.CallTutorial)
        {
            Target.SetStartPlaySkit("skit916", () =>
            {
                // AddIfNotExists keeps the flag to a single entry even if this result screen shows
                // the tutorial more than once.
                SystemExt.AddIfNotExists(Target.GetLocalDocuments().OtherFlags, "TutorialResult");
            });
        }
    }

    public override void OnFrame()
    {
        base.OnFrame();
        // A treasure touch takes the whole frame, so the same touch cannot also trigger the next
        // button.
        if (Target.TreasureOpenedStateTouchProcess())
        {
            return;
        }

        if (InputExt.MouseProcessIfDown(Camera.main, Target.TsugiheButtonSprite.CheckProcForPart("text")) || InputExt.IfBackKeyProcess())
        {
            LssProc.BlinkSpritesForUI(Target.TsugiheButtonSprite, Target, Target.tsugiheButtonParts, () =>
            {
                AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

                if (Target.CheckGameSessionStoreA("GameNotClear"))
                {
                    // The session value is cleared before loading, so the next result screen does
                    // not take this path again.
                    HSDLocalScene.SetGameSessionStore("GameNotClear", false);
                    WaitingScene.LoadWaitSceneForDungeonSelect();
                    Next(DungeonResultSceneStates.None);
                    return;
                }


                Target.SetTouchToExit();
                Next(DungeonResultSceneStates.None);
            });

            return;
        }
    }


}
