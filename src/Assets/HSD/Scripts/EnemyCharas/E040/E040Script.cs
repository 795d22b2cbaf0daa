/*
 * Enemy that starts firing once the main character is within 500. It plays Action1 once, and when
 * that animation finishes it fires one web bullet moving -12 on x toward a stop point 96 units
 * left of where the bullet spawned. It then waits a random 120 to 300 frames before firing again.
 * While the animation plays the state is None, so StandingFrame does nothing until the finish
 * callback switches to Recharging.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class E040Script : EnemyScript, SubDEGObjectOwner
{
    #region defines

    enum E040State
    {
        None = 0,
        Walking,
        Fire,
        Recharging
    }

    #endregion defines
    #region Public member variables

    public GameObject WebPrefab;

    public SsAnimation Action1Animation;

    /// <summary>
    /// Filled by OnRegisterPrefabs and shared by all instances.
    /// </summary>
    static int webId;
    #endregion Public member variables

    #region member variables

    E040State eState;

    /// <summary>
    /// The number of frames Recharging waits before the next Fire.
    /// </summary>
    int wait;

    int counter;

    #endregion member variables

    #region implements SubDEGObjectOwner

    public GameObject[] GetSubObjects ()
    {
        return new GameObject[] { WebPrefab };
    }

    public void OnRegisterPrefabs(int[] ids)
    {
        webId = ids[0];
    }

    #endregion implements SubDEGObjectOwner

    #region override MonoBehaviour

    protected override void OnStart ()
    {
        base.OnStart ();

        eState = E040State.Walking;
    }

    protected override void StandingFrame ()
    {
        float distance = GetDistanceToChar ();

        var s = eState;
        switch (s)
        {
            case E040State.Walking:
                if (distance < 500f)
                {
                    eState = E040State.Fire;
                }
                break;

            case E040State.Fire:
            {
                    LssProc.SetAnimeSafety (ThisSprite, Action1Animation);

                    ThisSprite.PlayCount = 1;

                    ThisSprite.AnimationFinished = (SsSprite ss) =>
                    {
                        LssProc.ReleaseOnfinished (ThisSprite);

                        // Recharging starts even when the enemy is dead and no web is fired.
                        if (IsLive)
                        {
                            this.CreateBullet<E040BulletScript> (webId, (E040BulletScript web) => {
                                web.TargetPosition = web.transform.position.x - 96;
                                web.Vel.Set(-12, 0, 0);
                            });
                        }

                        counter = 0;
                        // Random.Range(2f, 5f) * 60, truncated, gives a wait of 120 to 300 frames.
                        wait = (int) (UnityEngine.Random.Range(2f,5f) * 60);
                        eState = E040State.Recharging;
                    };

                    ThisSprite.Play ();

                    // With the state at None, later frames neither restart the animation nor
                    // count, until the callback moves on.
                    eState = E040State.None;	// スピード重視

                }
                break;

            case E040State.Recharging:
                // The check comes before the increment. Example: with a wait of 120, Fire starts
                // on the 121st Recharging frame.
                if (counter >= wait)
                {
                    eState = E040State.Fire;
                }
                counter++;

                break;
        }
    }

    #endregion override MonoBehaviour
}
