/// <summary>
/// Counts frames spent in the Standing state, starting from the enemy's initial local x position
/// truncated to an integer.
/// </summary>
public class GobAScript : EnemyScript
{
    /// <summary>
    /// 現在の待機時間
    /// </summary>
    private int localCount;

    protected override void OnStart()
    {
        base.OnStart();
        this.localCount = 0 + (int)this.transform.localPosition.x;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        if (this.state == LocalState.Standing)
        {
            this.localCount++;
        }
    }
}
