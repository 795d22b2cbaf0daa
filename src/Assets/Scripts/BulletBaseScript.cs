/*
 * Base behaviour for enemy projectiles. Each frame it counts frames, runs the subclass hook
 * OnMainProcess, and then removes the bullet once it has fallen far enough behind the main
 * character. While hasHitJudge is set, it exposes one point-shaped hit test sized by Radius and
 * tied to ThisSprite. OnStart sets that flag and the base CollidedWithMainChar clears it, so a
 * bullet using the base collision hits once per start. Static helpers derive a horizontal speed or
 * a gravity for arcing shots, and PlayHitSoundAuto picks a sound from the parent enemy's attack
 * values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BulletBaseScript : DEGameObject {

    public EnemyScript Parent;
    public float AttackPower;
    public float PushAttackPower;
    public float Radius;
    /// <summary>
    /// Typed reference to the instance returned by createDefaultWorkAttackingInstance, kept so
    /// Radius can be set without a cast.
    /// </summary>
    protected AttackingPartsPoint attack;
    private bool hasHitJudge;
    /// <summary>
    /// Counts OnFrame calls since the last OnStart and is reset there.
    /// </summary>
    protected int frames;
    public SsSprite ThisSprite;

    protected void UnsetHitJudge()
    {
        hasHitJudge = false;
    }

    protected bool HasHitJudge()
    {
        return hasHitJudge;
    }

    public virtual bool IsBreakableByNormal()
    {
        return false;
    }

    public virtual bool IsBreakableBySA()
    {
        return false;
    }

    public virtual void OnHitBySpecialAttack()
    {
    }

    protected override AttackingParts createDefaultWorkAttackingInstance()
    {
        return attack = new AttackingPartsPoint();
    }

    /// <summary>
    /// Yields nothing while hit judgement is off. Otherwise it refreshes the source sprite and
    /// radius on every call, so a change to Radius after start still applies.
    /// </summary>
    public override IEnumerable<AttackingParts> GetAttackHitTests()
    {
        if (!hasHitJudge)
        {
            yield break;
        }
        workAParts.Source = ThisSprite;
        attack.Radius = Radius;
        yield return workAParts;
    }

    public override int Priority
    {
        get { return 6; }
    }

    public override void SetAllSpritesToPause(bool pause)
    {
        ThisSprite.SetPause(pause);
    }

    protected override bool startOnRestart
    {
        get { return true; }
    }

    /// <summary>
    /// Resetting the frame count and the hit flag here, together with startOnRestart returning
    /// true, lets a reused bullet start over like a new one.
    /// </summary>
    protected override void OnStart()
    {
        base.OnStart();
        ThisSprite.AnimFrame = ThisSprite.StartFrame;
        hasHitJudge = true;
        frames = 0;
    }

    public override void OnFrame()
    {
        base.OnFrame();
        // The frame is counted before OnMainProcess, so subclasses see frames as 1 on the first
        // frame. The delete check runs after the subclass has moved the bullet.
        ++frames;
        OnMainProcess();
        if (OnJudgeAutoDelete())
        {
            theStage.UnregisterBullet(this);
            ReleaseOnLastUpdate();
        }
    }

    protected virtual void OnMainProcess()
    {
    }

    /// <summary>
    /// Example: charaX 500 and bulletX 100 give behind 400 &gt; 320, so the bullet is deleted. With
    /// behind 50, it is deleted only after frame 600. A bullet level with or ahead of the character
    /// (behind &lt;= 0) is never deleted here.
    /// </summary>
    protected virtual bool OnJudgeAutoDelete()
    {
        float charaX = theStage.MainChara.transform.position.x;
        float bulletX = transform.position.x;
        float behind = charaX - bulletX;
        if (behind > 320)
        {
            return true;
        }
        if (behind > 0 && frames > 600)
        {
            return true;
        }
        return false;
    }

    public override void OnRelease()
    {
        StopAllParticles();
        base.OnRelease();
    }

    public virtual void SetStatus(GameObject dst)
    {
    }

    public virtual void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
    {
        hasHitJudge = false;
    }

    protected virtual float gravityForBullet
    {
        get { return 0.5f; }
    }

    /// <summary>
    /// vx is distance / flightTime - targetSpeed, where flightTime = 2*AbsVy/gravity. Example:
    /// distance 200, gravity 0.5, AbsVy 10, targetSpeed 2 give 100/20 - 2 = 3 and flightTime 40.
    /// Since 3*40 &gt; 0, 3 is kept. If vx*flightTime &lt;= 0, a fallback between 2.5 and 4.5 is
    /// used instead.
    /// </summary>
    public static float CalculateVxForShooting(float distance, float gravity, float targetSpeed, float AbsVy)
    {
        float vx = distance * gravity / (2.0f * AbsVy) - targetSpeed;
        float flightTime = 2.0f * AbsVy / gravity;
        if (vx * flightTime <= 0)
        {
            vx = 4.0f + Random.Range(-1.5f, 0.5f);
        }
        return vx;
    }

    /// <summary>
    /// Solves the vx formula for gravity. Example: velY 10, velX 3, targetSpeed 2, distance 200
    /// give 5*2*10/200 = 0.5.
    /// </summary>
    public static float CalculateGravity(float velY, float velX, float targetSpeed, float distance)
    {
        return (velX + targetSpeed) * 2.0f * velY / distance;
    }

    public virtual void SetParticlePause(bool b)
    {
    }

    /// <summary>
    /// Only the first positive value, checked in the order fire, water, wood, light, dark, plays a
    /// sound. With no parent, no RefData or no positive value, nothing plays.
    /// </summary>
    public virtual void PlayHitSoundAuto()
    {
        if (Parent == null)
        {
            return;
        }
        if (Parent.RefData == null)
        {
            return;
        }
        if (Parent.RefData.WorkAttackFire > 0)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
        }
        else if (Parent.RefData.WorkAttackWater > 0)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE17);
        }
        else if (Parent.RefData.WorkAttackWood > 0)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE18);
        }
        else if (Parent.RefData.WorkAttackLight > 0)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE19);
        }
        else if (Parent.RefData.WorkAttackDark > 0)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE20);
        }
    }
}
