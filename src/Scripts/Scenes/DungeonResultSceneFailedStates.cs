
// 失敗時リザルトのステート (DungeonResultFailedStateManager に登録される)
public enum DungeonResultSceneFailedStates
{
    None = 0,
    ShowTreasures,
    WaitUserInputBeforeProtectDialog,
    WaitForConfirmDialogInput,
    OpeningTreasures,
    NewTreasures,
    WaitUserInputAfterProtectDialog,
    DisplayTreasuresAndWaitUserInput,
    ApplyingMoneyAndScore,
    SetStar,
    Wait1,
    QuestFailedCheck,
    QuestFailedReward,
    Wait2,
    ApplyExp,
    EnterStatus,
    Wait3,
    AwakeSkill,
}
