using Dice;
using MiniJSON;
using DTInputsOld;

public class DungeonResultStateBase : StateBase<DungeonResultScene, DungeonResultSceneStates>
{
    public DungeonResultStateBase() :
		base()
	{
	}
}
