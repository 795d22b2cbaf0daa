/*
 * Declares the states that OnPlayerUpdate switches on, the current state and the two managers.
 * Only the manager matching the flow mode is created in OnAwake.
 */
using UnityEngine;
using UnityEngine.UI;

using UniRx;

using static ItemsMaster;
using static CharactorMaster;

public partial class DungeonResultScene : HSDLocalScene
{
    enum LocalState
    {
        None,
        StageFailedInit,
        StageFailedInitLoaded,
        StageFailed,
        StageFailedDialog,
        StageClearedInit,
        StageClearedInitLoaded,
        StageClearedValue,
        StageClearedQuest,
        StageClearedGrowing,
        ManagerFlow,
        ShowSubWindowDetail,
        StageClearedGrowingFinish,
        WaitForSkillExit,
        ChangingEquip,
        EquipDetail,
        PlayingSkit,
        PlayingImageWindow,
    }

    /// <summary>
    /// Starts as None, so nothing runs until OnAwake's download callback sets a starting state.
    /// </summary>
    LocalState state;

    DungeonResultSuccessStateManager successProcess;
    DungeonResultFailedStateManager failedProcess;
}
