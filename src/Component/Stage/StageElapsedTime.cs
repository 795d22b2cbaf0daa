/// <summary>
/// Counts frames while Measure is true. NextFloorProcess stops it and adds MeasuredFrames to the
/// game data.
/// </summary>
public class StageElapsedTime : EventObject
{
    public bool Measure = false;
    public int MeasuredFrames = 0;

    public int ElapsedTimeInSec
    {
        get
        {
            // Integer division at 60 frames per second, so 59 frames gives 0 and 125 gives 2.
            return MeasuredFrames / 60;
        }
    }

    public override void OnFrame()
    {
        base.OnFrame();

        if (Measure)
        {
            MeasuredFrames++;
        }
    }
}
