/*
 * Shows rewards for quests cleared in this run and then moves to WaitForExp. OnEnter swaps the
 * value window for the quest window. It then builds the reward list from the scene's
 * NewQuestCleared flags and the current dungeon's quest entries. Each OnFrame call with rewards
 * still pending opens a dialog for the first one and removes it. When that dialog calls back, the
 * state dims the fader and goes to QuestReward as a sub-state. Only once the list is empty do
 * input, a skip level of 1 or more, or 60 frames end the state.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestCheck : DungeonResultStateBase
{
    private const int TotalFrames = 60;
    private int CurrentFrame;
    private List<ComsumableItemMaster.RewardResultEntry> cleared;

    public QuestCheck() : base() { }
    public override void OnEnter()
    {
        base.OnEnter();
        Target.WindowResultValue.CloseWindow();
        Target.WindowResultQuest.OpenWindow();

        var doc = Target.GetLocalDocuments();
        var entries = QuestMaster.GetQuestEntries(doc.CurrentTryingDungeonId);

        // NewQuestCleared is set by QuestClearCheck, which must run first for these flags to
        // reflect this run.
        cleared = ComsumableItemMaster.GetItemEntries(Target.NewQuestCleared, entries);



        CurrentFrame = 0;
    }

    public override void OnFrame()
    {
        base.OnFrame();

        if (cleared.Count > 0)
        {
            IsPlaying = false;
            // The sound plays once for each reward, since each call removes the dialog's entry
            // from the list.
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE32);
            Target.RewardDetail.OpenDialog(cleared[0],
                () => {
                    Target.Fader.PlayHalfBlack(-10f);
                    GoSub(DungeonResultSceneStates.QuestReward);
                    IsPlaying = true;
                });
            cleared.RemoveAt(0);
            return;

        }

        if (InputExt.InputAnyFirstDown())
        {
            Target.ResultStateSkipLevel = 1;
        }

        if (Target.ResultStateSkipLevel >= 1)
        {
            Next(DungeonResultSceneStates.WaitForExp);
            return;
        }


        
        CurrentFrame++;
        if (CurrentFrame >= TotalFrames)
        {
            Next(DungeonResultSceneStates.WaitForExp);
            return;
        }
    }

    public override void OnLeave()
    {
        base.OnLeave();
    }
}
