/*
 * Holds the flow mode that ManagerFlow uses to choose a manager.
 */
using UnityEngine;

using UniRx;

using static ItemsMaster;
using static CharactorMaster;

public partial class DungeonResultScene : HSDLocalScene
{
    FlowMode CurrentMode = FlowMode.None;
}
