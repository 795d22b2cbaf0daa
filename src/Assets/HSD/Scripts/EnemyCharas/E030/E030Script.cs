/*
 * Caster enemy. Once the main character is closer than 320 and the enemy is on screen, it spawns a
 * one-shot magic effect at a fixed offset. When that effect's animation finishes, the effect is
 * released, and one E030BulletScript is fired if the enemy is still alive. StandingFrame moves
 * from Standing to PlayMagic to Waiting. After 180 frames it casts again if still on screen, or
 * drops back to Standing. The bullet and effect ids are static and shared by every instance.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class E030Script : EnemyScript, SubDEGObjectOwner
{
    #region defines

    enum E030State
    {
        None = 0,
        Standing,
        PlayMagic,  // Attacking
        Waiting
    }

    #endregion defines
    #region public member variables

    public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;

    public GameObject BulletPrefab;
    public GameObject EffectPrefab;

    /// <summary>
    /// Filled by OnRegisterPrefabs in the same order GetSubObjects returns the prefabs.
    /// </summary>
    static int bulletId;
    static int effectId;

    #endregion public member variables

    #region member variables

    /// <summary>
    /// The most recently created effect, kept so SetPause can pause its sprite.
    /// </summary>
    E030EffectScript effect;

    E030State eState;

    int counter;

    /// <summary>
    /// The position of the effect relative to this enemy, passed to CreateEffect.
    /// </summary>
    readonly Vector3 offsetForEffect = new Vector3 (-23f, 26f, 0f);

    #endregion member variables

    #region implements SubDEGObjectOwner

    public GameObject[] GetSubObjects ()
    {
        return new GameObject[] { BulletPrefab, EffectPrefab };
    }

    public void OnRegisterPrefabs (int[] ids)
    {
        bulletId = ids[0];
        effectId = ids[1];
    }

    #endregion implements SubDEGObjectOwner

    #region EnemyScript

    protected override void OnStart ()
    {
        base.OnStart ();

        eState = E030State.Standing;
    }

    protected override void StandingFrame ()
    {
        float distance = GetDistanceToChar ();

        var s = eState;
        switch (s)
        {
            case E030State.Standing:
                if (distance < 320f && IsInScreen ())
                {
                    eState = E030State.PlayMagic;
                }
                break;

            case E030State.PlayMagic:
                // PlayMagic lasts one frame: the effect is requested and the state moves to
                // Waiting at once. The bullet comes later, from the animation callback.
                this.CreateEffect<E030EffectScript> (effectId, offsetForEffect, (E030EffectScript es) =>
                {
                    effect = es;

                    es.MainSprite.AnimFrame = 0;
                    es.MainSprite.PlayCount = 1;

                    es.MainSprite.AnimationFinished = (SsSprite ss) =>
                    {
                        // While frozen, the finish callback returns without releasing the effect
                        // or firing.
                        if(IsFrozen)
                            return;

                        LssProc.ReleaseOnfinished (es.MainSprite);
                        theStage.UnregisterActionInFrame(es);
                        es.ReleaseOnLastUpdate ();

                        // The effect is released whether or not the enemy is alive; the bullet
                        // needs IsLive.
                        if(IsLive)
                            this.CreateBullet<E030BulletScript>(bulletId, (E030BulletScript bs) => {});
                    };

                    es.MainSprite.Play ();
		        });

					counter = 0;
				eState = E030State.Waiting;
				break;

			case E030State.Waiting:
                counter++;
                // After 180 Waiting frames the enemy casts again only while it is on screen.
                if (counter >= 180)
                {
                    if(IsInScreen())
                    {
                        eState = E030State.PlayMagic;
                    }
                    else
                    {
                        eState = E030State.Standing;
                    }
                }
                break;
		}
	}

    public override void SetPause(bool b)
    {
        base.SetPause(b);
        // Before the first cast there is no effect sprite to pause.
        if (effect == null)
        {
            return;
        }
        effect.MainSprite.SetPause(b);
    }

    #endregion EnemyScript

    #region member methods

    #endregion member methods

}
