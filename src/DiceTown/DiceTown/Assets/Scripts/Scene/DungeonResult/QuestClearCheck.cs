/*
 * Animates the quest check marks that this run has newly earned and offers each one's reward, then
 * moves to WaitForExp. OnEnter resets the shared skip level and draws the marks already held. It
 * computes which of the three slots went from not cleared to cleared and stores those flags on the
 * scene for later states. OnFrame then works through the slots in order. It plays a slot's check
 * animation and waits for input. Then it opens that slot's reward dialog and runs QuestReward as a
 * sub-state. On return it moves to the next slot. Input cannot skip this state.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestClearCheck : DungeonResultStateBase
{
    /// <summary>
    /// One flag per quest slot: a slot is true only when it was not cleared before and is cleared
    /// now.
    /// </summary>
    private bool[] willAnimes;
    private int animeIndex = 0;
    private int waitFlame = 0;

    private enum MachineState
    {
        WaitUserInputForReward,
        None,
        CheckAnimating,
        CheckAnimatingWait,
        CheckAnimatingCheck,
        Done
    }

    private MachineState state;
    private List<ComsumableItemMaster.RewardResultEntry> cleared;

    public QuestClearCheck() : base() { }

    public override void OnEnter()
    {
        base.OnEnter();
        Target.WindowResultValue.CloseWindow();
        Target.WindowResultQuest.OpenWindow();

        // -1 sits below every threshold the later states use (1, 2 and 3), so no skip from an
        // earlier result carries into this sequence.
        Target.ResultStateSkipLevel = -1;

        state = MachineState.CheckAnimating;
        animeIndex = 0;
        waitFlame = 0;

        var doc = Target.GetLocalDocuments();
        var curQuestState = doc.QuestClearStateForResult;
        var newQuestState = QuestMaster.CheckQuestState(doc.CurrentTryingDungeonId, doc, new int[3]);

        willAnimes = new bool[3];
        for (int i = 0; i < curQuestState.Length;i++)
        {
            Target.WindowResultQuest.SetQuestClearCheckVisible(i + 1, curQuestState[i]);
            Target.WindowResultQuest.SetQuestCompleteMarkVisivle(i + 1, curQuestState[i]);
            // For example, a before state of [true, false, false] and an after state of [true,
            // true, false] give willAnimes [false, true, false], so only slot 2 animates.
            willAnimes[i] = !curQuestState[i] && newQuestState[i];
        }

        var entries = QuestMaster.GetQuestEntries(doc.CurrentTryingDungeonId);

        // cleared is read by slot index further down, so it needs an entry at each index that
        // willAnimes marks true.
        cleared = ComsumableItemMaster.GetAllItemEntries(willAnimes, entries);
        Target.NewQuestCleared = willAnimes;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        switch (state)
        {
            case MachineState.CheckAnimating:
                // This check comes before the loop so that willAnimes is never read at index 3.
                if (animeIndex == 3)
                {
                    state = MachineState.Done;
                    return;
                }

                // The loop skips slots that need no animation. In the example above, index 0 is
                // skipped and slot 2 (index 1) plays.
                while(!willAnimes[animeIndex])
                {
                    animeIndex++;
                    if (animeIndex == 3)
                    {
                        state = MachineState.Done;
                        return;
                    }
                }

                // Setting None afterwards makes the state idle until the animation callback sets
                // WaitUserInputForReward.
                Target.WindowResultQuest.PlayQuestCheck(animeIndex + 1, () => { state = MachineState.WaitUserInputForReward; });
                state = MachineState.None;
                waitFlame = 0;
                break;
            case MachineState.WaitUserInputForReward:
                if (!InputExt.InputAnyFirstDown())
                {
                    break;
                }

                state = MachineState.None;

                // Setting None first stops this dialog from opening again on later frames before
                // the player closes it.
                Target.RewardDetail.OpenDialog(cleared[animeIndex],
                    () => {
                        Target.Fader.PlayHalfBlack(-10f);
                        GoSub(DungeonResultSceneStates.QuestReward);
                        // This runs when the QuestReward sub-state returns, moving past the slot
                        // just rewarded and resuming the scan.
                        OnPopedCallback = () =>
                        {
                            animeIndex++;
                            state = MachineState.CheckAnimating;
                        };
                    });
                break;
            case MachineState.CheckAnimatingWait:
                waitFlame++;
                if (waitFlame > 45)
                {
                    AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE32);
                    Target.WindowResultQuest.SetQuestClearCheckVisible(animeIndex + 1, true);
                    animeIndex++;

                    if (animeIndex == 3)
                    {
                        state = MachineState.Done;
                        break;
                    }

                    state = MachineState.CheckAnimating;
                }

                break;
            case MachineState.Done:
                Next(DungeonResultSceneStates.WaitForExp);
                break;
        }
    }

    public override void OnLeave()
    {
        // Leaving always shows the check mark of every newly cleared slot, so each mark ends
        // visible.
        for (int i = 0; i < 3;i++)
        {
            if (willAnimes[i])
                Target.WindowResultQuest.SetQuestClearCheckVisible(i + 1, true);
        }     
        base.OnLeave();
    }
}
