/*
 * Moves a 3D point under constant acceleration, one step per Frame call. Callers read CurrentValue
 * and CurrentSpeed between steps and may overwrite position or speed, while the acceleration keeps
 * the value given to the constructor.
 */
using UnityEngine;

public class AccelNumber : NumberBase
{
    private Vector3 pos;
    private Vector3 speed;
    private Vector3 accel;

    public AccelNumber(Vector3 initPos, Vector3 initSpeed, Vector3 initAccel)
    {
        this.pos = initPos;
        this.accel = initAccel;
        this.speed = initSpeed;
    }

    public Vector3 CurrentValue
    {
        get
        {
            return this.pos;
        }
    }

    public Vector3 CurrentSpeed
    {
        get
        {
            return this.speed;
        }
    }

    /// <summary>
    /// Speed is updated before position, so each step moves by the new speed. Starting at rest with
    /// accel (1,0,0), the x position goes 1, 3, 6.
    /// </summary>
    public void Frame()
    {
        this.speed += this.accel;
        this.pos += this.speed;
    }

    public void SetPosition(float x, float y, float z)
    {
        this.pos.Set(x, y, z);
    }

    public void SetSpeed(float x, float y, float z)
    {
        this.speed.Set(x, y, z);
    }

    /// <summary>
    /// unit : degree
    /// </summary>
    public float GetSpeedAngle()
    {
        // Only x and y count. Speed (0,1,z) gives 90, and zero speed gives 0 because Atan2(0,0) is
        // 0.
        return Mathf.Rad2Deg * Mathf.Atan2(this.speed.y, this.speed.x);
    }
}
