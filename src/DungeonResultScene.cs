using UnityEngine;
using UnityEngine.UI;

using PortableTasks;
using UniRx;

using ItemsMaster;
using CharactorMaster;
using LvUpMaster;
using AttributeParam;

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

    LocalState state;

    DungeonResultSuccessStateManager successProcess;
    DungeonResultFailedStateManager failedProcess;
}
