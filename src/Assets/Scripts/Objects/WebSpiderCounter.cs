/*
 * Times a webbed state in calls to OnProcess: while IsWebbed, each call advances a frame counter,
 * firing OnEndCallback and clearing the state once it reaches WebCount, and firing
 * OnProcessCallback otherwise.
 */
using System;
using UnityEngine;

public class WebSpiderCounter
{
    public bool IsWebbed;
    public int WebCount;
    private int currentFrame;

    public ParticleControllerBase ThisParticle;
    public float SpeedRatio;

    public System.Action<WebSpiderCounter> OnProcessCallback = (p) =>
    {
    };

    public System.Action<WebSpiderCounter> OnEndCallback = (p) =>
    {
    };

    public void Reset()
    {
        IsWebbed = false;
        this.currentFrame = 0;
    }

    public void OnProcess()
    {
        if (!this.IsWebbed)
        {
            return;
        }

        this.currentFrame++;
        // With WebCount 3, the first two calls fire OnProcessCallback and the third ends the web.
        if (this.currentFrame >= this.WebCount)
        {
            this.currentFrame = 0;
            this.IsWebbed = false;
            this.OnEndCallback(this);
        }
        else
        {
            this.OnProcessCallback(this);
        }
    }
}
