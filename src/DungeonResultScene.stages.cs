using UnityEngine;

using PortableTasks;
using UniRx;

using ItemsMaster;
using CharactorMaster;
using LvUpMaster;
using AttributeParam;

public partial class DungeonResultScene : HSDLocalScene
{
    FlowMode CurrentMode = FlowMode.None;
}
