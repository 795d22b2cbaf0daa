
// 成功時リザルトのステート (DungeonResultSuccessStateManager に登録される)
public enum DungeonResultSceneStates
{
    None = 0,
    ApplyingMoneyAndScore,
    SetStar,
    WaitForQuest,
    QuestClearCheck,
    QuestCheck,
    QuestReward,
    WaitForExp,
    Wait1,
    ApplyExp,
    EnterStatus,
    AwakeSkill,
    Wait2,
    OpeningTreasures,
    NewTreasures,
    DisplayTreasuresAndWaitUserInput,
    KikanFromShurenWaitUserInput,
}
