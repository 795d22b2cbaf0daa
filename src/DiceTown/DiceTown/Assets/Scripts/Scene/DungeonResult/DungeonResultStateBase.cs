
/// <summary>
/// Fixes StateBase's generic types so that every dungeon-result state works on a DungeonResultScene
/// and uses DungeonResultSceneStates as its keys.
/// </summary>
public class DungeonResultStateBase : StateBase<DungeonResultScene, DungeonResultSceneStates>
{
    public DungeonResultStateBase() :
		base()
	{
	}
}
