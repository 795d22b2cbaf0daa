/*
 * Water bullet. On start it takes a tail particle and an explosion particle from the stage, and
 * then it flies straight toward its target at 35 units per frame. Touching the main character
 * hides the sprite, stops the tail and plays the explosion directly. Falling below the sea level
 * calls onGrounded, which does the same and also marks ReadyToRemove. OnFrame waits for the
 * explosion to stop before it unregisters and releases the bullet. SetParticlePause records which
 * particles were running so that unpausing resumes only those.
 */
using UnityEngine;

using Random = UnityEngine.Random;

public class E031BulletScript : BulletBaseScript
{
    #region defines

    enum LocalState
    {
        None = 0,

        Shooting = 1,
        Staying = 2,
        Ground = 3,
        ReadyToRemove = 4,
    }

    enum E031BulletState
    {
        None = 0,
        ReadyToRemove,
    }

    #endregion defines

    #region member variables

    Vector2 Vel;

    E031BulletState bState;
    /// <summary>
    /// Makes onGrounded's hide-and-explode step and its ReadyToRemove mark happen once.
    /// </summary>
    bool expFlag = false;
    bool isExpPlaying;
    bool isTailPlaying;

    public ParticleControllerBase exp;
    ParticleControllerBase tail;

    #endregion member variables

    #region MonoBehaviour

    protected override void OnStart ()
    {
        expFlag = false;
        bState = E031BulletState.None;

        var efs = Parent as E031Script;

        // Start is skipped, including base.OnStart and the particle setup, unless the parent is an
        // E031Script or a subclass such as E034Script.
        if (efs == null)
            return;

        base.OnStart ();

        // Particles are fetched only while the fields are null, so a later start of the same
        // instance keeps its existing pair.
        if (tail == null)
        {
            tail = theStage.ParticleSources.ProvideWaterTailParticle(transform);
        }

        if (exp == null)
        {
            exp = theStage.ParticleSources.ProvideWaterExpParticle(transform);
        }

        LssProc.SetMeAndRendererEnable (ThisSprite, true);

        tail.PlayMainParticle();
        // The explosion begins stopped and plays only after a collision or grounding.
        exp.StopParticle();
    }

    public override void OnFrame ()
    {
        base.OnFrame();

        var s = bState;
        switch (s)
        {
            case E031BulletState.ReadyToRemove:
                // Removal waits for the explosion to finish. Resetting to None afterward stops
                // this case from running again.
                if (exp.IsPlaying)
                    break;

                theStage.UnregisterBullet(this);
                ReleaseOnLastUpdate();

                bState = E031BulletState.None;
                break;
        }
    }

    public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
    {
        base.CollidedWithMainChar(targetChar, state);

        LssProc.SetMeAndRendererEnable (ThisSprite, false);

        tail.StopParticle();
        exp.PlayMainParticle();

        // The sound plays only when the character is not guarding, but the explosion plays either
        // way.
        if(targetChar.GetIsGuarding() == false)
        {
            HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE17);
        }
    }

    protected override void OnMainProcess ()
    {
        base.OnMainProcess ();

        Vector3 level = Parent.theStage.SeaLevel.transform.position;
        // Being below the sea level's y counts as grounded.
        if (level.y > this.transform.position.y)
        {
            onGrounded();
            return;
        }

        transform.Translate (Vel);
    }

    #endregion MonoBehaviour

    #region member methods

    public override void SetStatus (GameObject dst)
    {
        base.SetStatus (dst);
        Vector3 diff = dst.transform.position - this.transform.position;
        diff.Normalize ();

        ThisSprite.transform.localRotation = Quaternion.identity;

        // The velocity is fixed here. Example: a target 300 left and 400 down normalizes to (-0.6,
        // -0.8), which gives Vel (-21, -28).
        Vel = diff * 35f;
    }

    void onGrounded ()
    {
        if (expFlag)
            return;

        expFlag = true;

        LssProc.SetMeAndRendererEnable (ThisSprite, false);

        tail.StopParticle();
        exp.PlayMainParticle();

        bState = E031BulletState.ReadyToRemove;
    }

    #endregion member methods

    #region implements BulletBaseScript

    public override void SetParticlePause(bool b)
    {
        base.SetParticlePause(b);

        // 「必要がなくなった」Controllerはアクティブでない
        if(b)
        {
            // Records what was playing before pausing, so the resume branch restarts only those
            // particles.
            isExpPlaying = exp.IsPlaying;
            isTailPlaying = tail.IsPlaying;

            if(exp.IsPlaying)   exp.MainParticle.Pause();
            if(tail.IsPlaying)  tail.MainParticle.Pause();
        }
        else
        {
            if(isExpPlaying)    exp.MainParticle.Play();
            if(isTailPlaying)   tail.MainParticle.Play();
        }
    }

    #endregion implements BulletBaseScript
}
