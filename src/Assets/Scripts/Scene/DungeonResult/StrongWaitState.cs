
/// <summary>
/// Waits with no frame limit until an input goes down, then moves to the state given to the
/// constructor, whatever the scene's shared skip level is.
/// </summary>
public class StrongWaitState : DungeonResultStateBase
{
	private DungeonResultSceneStates next;
	private int skipLevel;

	public StrongWaitState(DungeonResultSceneStates n) : base()
	{
		next = n;
	}

	public override void OnFrame()
	{
		base.OnFrame();
		if (InputExt.InputAnyFirstDown())
		{
			Next(next);
		}
	}
}
