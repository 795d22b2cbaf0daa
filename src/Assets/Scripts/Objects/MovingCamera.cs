/*
 * Positions a camera once per frame, either at a fixed point or following a target plus an offset,
 * keeping its height at the y it had on Awake and its z at zero. SetShaking starts a short shake
 * that adds scaled offsets from a fixed pattern over the following frames. Setting flag stops all
 * updates.
 */
using UnityEngine;

public class MovingCamera : LocalMono, FrameAction
{
    public MovingChara Refer;

    private bool isShaking;

    public Vector3 FixedPos;
    public GameObject RelativeTarget;
    public Vector3 RelativeTargetOffset;

    private const float shakingRadius = 6f;
    private LocalMode localMode;

    public int Priority
    {
        get
        {
            return 6;
        }
    }

    private int f;

    private enum LocalMode
    {
        None,
        Relative,
        Fixed,
    }
    /// <summary>
    /// One entry per shaking frame; each is multiplied by ratio, so a ratio of 0.5 gives offsets of
    /// ±3.
    /// </summary>
    private readonly Vector3[] ShakePattern =
    new Vector3[]
    {
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(shakingRadius,0,0),
        new Vector3(shakingRadius,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(-shakingRadius,0,0),
        new Vector3(-shakingRadius,0,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,-shakingRadius,0),
        new Vector3(0,-shakingRadius,0),
        new Vector3(0,0,0),
        new Vector3(0,0,0),
        new Vector3(0,shakingRadius,0),
        new Vector3(0,shakingRadius,0),
    };
    private float ratio = 1f;
    public void SetCameraRelative()
    {
        this.localMode = LocalMode.Relative;
    }

    public void SetCameraFixed()
    {
        this.localMode = LocalMode.Fixed;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        this.originalPos = this.transform.position;
        this.isShaking = false;
        this.localMode = LocalMode.Fixed;
    }

    public void SetShaking(float rat)
    {
        this.f = 0;
        this.ratio = rat;
        this.isShaking = true;
    }

    public void OnFrame()
    {
        if (this.flag)
        {
            return;
        }

        // In None mode workPos is left unchanged, so the camera keeps its last computed x.
        switch (this.localMode)
        {
            case LocalMode.Fixed:
                this.workPos = this.FixedPos;
                break;
            case LocalMode.Relative:
                // RelativeTarget must be assigned before switching to Relative mode.
                this.workPos = this.RelativeTarget.transform.position + this.RelativeTargetOffset;
                break;
        }
        this.workPos.y = this.originalPos.y;

        if (this.isShaking)
        {
            this.workPos += (this.ShakePattern[this.f % this.ShakePattern.Length] * this.ratio);
            this.f++;

            // With 20 entries the shake stops once f reaches 19, so indices 0 to 18 are applied
            // over 19 frames.
            if (this.f + 1 == this.ShakePattern.Length)
            {
                this.f = 0;
                this.isShaking = false;
            }
        }

        this.workPos.z = 0;
        this.transform.position = this.workPos;
    }

    private Vector3 originalPos;
    public bool flag;
    private Vector3 workPos;
}
