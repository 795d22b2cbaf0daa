/*
 * A coin that pops up with a randomized launch velocity, falls under gravity, bounces off a fixed
 * ground line, and releases itself when its one-shot animation ends. OnAwake wires the bounce
 * callbacks into a Bounding2DNumber, and OnStart seeds it with the start position, speed and
 * gravity. Each OnFrame copies the current value to the transform before stepping it, so the drawn
 * position trails the simulation by one step.
 */
using UnityEngine;

public class DunCoinScript : DEGameObject {

    public SsSprite ThisSprite;
    private static float ground = -135;

    public override void SetAllSpritesToPause(bool pause)
    {
        ThisSprite.SetPause(pause);
    }
    protected override AttackingParts createDefaultWorkAttackingInstance()
    {
        return null;
    }
    protected override DefencingParts createDefaultWorkDefendingInstance()
    {
        return null;
    }

    private Bounding2DNumber pos;

    private const float rebound = 0.5f;
    protected override void OnStart()
    {
        base.OnStart();
        ThisSprite.AnimFrame = ThisSprite.StartFrame;
        ThisSprite.PlayCount = 1;
        ThisSprite.AnimationFinished = bsl;
        ThisSprite.Play();

        // The integer Random.Range overload excludes its maximum, so the x speed is -4 to 3 and
        // the y speed is 12 plus -3 to 2, which gives 9 to 14.
        pos.SetParameters(transform.position, defaultInitSpeed + new Vector3( Random.Range( -4,4 ), Random.Range(-3,3), 0 ), defaultGravity);
    }
    protected override bool startOnRestart
    {
        get { return true; }
    }

    private bool judgeBound(AccelNumber an)
    {
        return (an.CurrentValue.y < ground);
    }

    /// <summary>
    /// Mirrors the position about the ground line and reverses the vertical speed at half strength.
    /// Example: y -140 becomes -130, and a y speed of -10 becomes 5.
    /// </summary>
    private static void onBound(AccelNumber an)
    {
        Vector3 speed = an.CurrentSpeed;
        Vector3 current = an.CurrentValue;


        an.SetSpeed(speed.x, speed.y * -rebound, speed.z);
        an.SetPosition(current.x, (-current.y + ground * 2), current.z);

    }
    protected override void OnAwake()
    {
        base.OnAwake();
        pos = new Bounding2DNumber();
        pos.OnBound = new System.Action<AccelNumber>(onBound);
        pos.JudgeBound = new System.Func<AccelNumber, bool>(judgeBound);

    }

    public override void OnFrame()
    {
        transform.position = pos.CurrentValue;
        pos.OnFrame();
    }

    public override int Priority
    {
        get { return 5; }
    }

    private readonly Vector3 defaultGravity = new Vector3(0, -1.0f, 0 );
    private readonly Vector3 defaultInitSpeed = new Vector3(0, 12.0f, 0 );


    /// <summary>
    /// Runs when the single animation play finishes; it leaves the per-frame updates and releases
    /// the coin.
    /// </summary>
    private void bsl(SsSprite s)
    {

        theStage.UnregisterActionInFrame(this);
        ReleaseOnLastUpdate();



    }

}
