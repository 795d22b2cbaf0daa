/*
 * Registers every state of the successful dungeon-result sequence under its key; the starting key
 * comes from the constructor. The Next calls in the states chain them as follows:
 * ApplyingMoneyAndScore, SetStar, WaitForQuest, QuestClearCheck, WaitForExp, ApplyExp,
 * EnterStatus, AwakeSkill, Wait2, OpeningTreasures, then DisplayTreasuresAndWaitUserInput, which
 * ends at None. QuestReward and NewTreasures are reached only through GoSub from other states. The
 * scene's ResultStateSkipLevel is shared across this chain, so a skip in one state can cut short
 * later waits.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

public class DungeonResultSuccessStateManager : BaseManager<DungeonResultScene, DungeonResultSceneStates>
{
    public DungeonResultSuccessStateManager(DungeonResultScene t, DungeonResultSceneStates s) : base(t, s) { }

    protected override void SetupStates()
    {
        // The base setup runs first, before any registration.
        base.SetupStates();
        RegisterState(DungeonResultSceneStates.QuestClearCheck, new QuestClearCheck());
        RegisterState(DungeonResultSceneStates.ApplyingMoneyAndScore, new ApplyingMoneyAndScoreState());
        RegisterState(DungeonResultSceneStates.SetStar, new SetStarState());
        // StrongWaitState ignores the skip level, so even after a skip the player must press again
        // before the quest results appear.
        RegisterState(DungeonResultSceneStates.WaitForQuest, new StrongWaitState(DungeonResultSceneStates.QuestClearCheck));
        RegisterState(DungeonResultSceneStates.QuestCheck, new QuestCheck());
        RegisterState(DungeonResultSceneStates.QuestReward, new QuestReward());
        RegisterState(DungeonResultSceneStates.WaitForExp, new StrongWaitState(DungeonResultSceneStates.ApplyExp));
        RegisterState(DungeonResultSceneStates.Wait1, new WaitState(DungeonResultSceneStates.ApplyExp, 1));
        RegisterState(DungeonResultSceneStates.ApplyExp, new ApplyExpState());
        RegisterState(DungeonResultSceneStates.EnterStatus, new EnterStatusState());
        RegisterState(DungeonResultSceneStates.AwakeSkill, new AwakeSkillStatusState());
        // Wait2 ends at once once the skip level reaches 2, which ApplyExpState sets on input.
        RegisterState(DungeonResultSceneStates.Wait2, new WaitState(DungeonResultSceneStates.OpeningTreasures, 2));
        RegisterState(DungeonResultSceneStates.OpeningTreasures, new OpeningTreasuresState());
        RegisterState(DungeonResultSceneStates.NewTreasures, new NewTreasuresState());
        RegisterState(DungeonResultSceneStates.DisplayTreasuresAndWaitUserInput, new WaitUserInputState());
        RegisterState(DungeonResultSceneStates.KikanFromShurenWaitUserInput, new KikanFromShuren());
    }
}
