
/// <summary>
/// Pauses for up to 60 frames before moving to the state given to the constructor. Any input raises
/// the scene's shared skip level to this state's own level, and a level already at or above it ends
/// the wait on the first frame. The one-argument constructor uses int.MaxValue, so only input skips
/// that wait. That input stores int.MaxValue, which then passes every later threshold check.
/// </summary>
public class WaitState : DungeonResultStateBase
{
    private const int TotalFrames = 60;
    private DungeonResultSceneStates next;
    private int skipLevel;
    private int CurrentFrame;

    public WaitState(DungeonResultSceneStates n) : this(n,int.MaxValue){}
    public WaitState(DungeonResultSceneStates n, int skipQuestLevel) : base()
    {
        next = n;
        skipLevel = skipQuestLevel;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        CurrentFrame = 0;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        if (InputExt.InputAnyFirstDown())
        {
            Target.ResultStateSkipLevel = skipLevel;
        }


        if (Target.ResultStateSkipLevel >= skipLevel)
        {
            Next(next);
        }

        CurrentFrame++;
        if (CurrentFrame >= TotalFrames)
        {
            Next(next);
            return;
        }
    }

    public override void OnLeave()
    {
        base.OnLeave();
    }
}
