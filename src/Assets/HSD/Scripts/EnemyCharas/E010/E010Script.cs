/*
 * Enemy that waits until the main character is within 128 units. It then slides sideways toward a
 * spot 120 units from the character and wobbles there for 120 to 180 frames using a
 * FuraFuraCounter. Next it plays an attack animation that launches one feather bullet at frame 47.
 * StandingFrame moves through E010State each frame, and the finish callback of OnAttackStart puts
 * the enemy back in Adjusting, so the cycle repeats. The feather prefab id is static and shared by
 * every instance.
 */
using System;

using UnityEngine;

using Random = UnityEngine.Random;

public class E010Script : EnemyScript, SubDEGObjectOwner
{
    #region defines

    enum E010State
    {
        None = 0,
        Standing,
        Adjusting,
        Targetting,
        Attacking
    }

    /// <summary>
    /// Number of frames the Adjusting slide would take to close the gap; StandingFrame divides the
    /// x distance by it.
    /// </summary>
    const int returnFrame = 30;

    #endregion defines
    #region static member variables

    static int featherId;

    #endregion static member variables
    #region public member variables

    public GameObject PrefabForFeather;

    public SsAnimation Action1Animation;
    public SsAnimation Action2Animation;

    #endregion public member variables

    #region member variables

    /// <summary>
    /// The x step per frame during Adjusting. A value of 0 means it has not been computed yet, so
    /// it is set on the first Adjusting frame that finds the character closer than 120.
    /// </summary>
    float returnSpeed;

    /// <summary>
    /// A floor for returnSpeed, 1.25 times the character's MaxWalkSpeed, so the slide stays faster
    /// than the character walks.
    /// </summary>
    float minReturnSpeed;

    E010State eState;
    int chargingCount;
    FuraFuraCounter fc;

    /// <summary>
    /// The number of charge frames for Targetting, reached as this.wait. StandingFrame's local wait
    /// of 120 is a distance threshold.
    /// </summary>
    int wait;

    /// <summary>
    /// Makes OnAttack fire once per attack animation.
    /// </summary>
    bool isAttacked;

    #endregion member variables

    #region static member methods

    #endregion static member methods
    #region implements  SubDEGObjectOwner

    public GameObject[] GetSubObjects()
    {
        // The array order must match the ids order that OnRegisterPrefabs reads.
        return new GameObject[] { PrefabForFeather };
    }

    /// <summary>
    /// This is virtual so subclasses can store their own bullet id.
    /// </summary>
    public virtual void OnRegisterPrefabs(int[] ids)
    {
        featherId = ids[0];
    }

    #endregion implements  SubDEGObjectOwner
    #region implements MonoBehaviour

    // Use this for initialization
    protected override void OnStart()
    {
        base.OnStart();

        eState = E010State.Standing;

        // ここから少し速度で寄ってくる
        minReturnSpeed = theStage.MainChara.MaxWalkSpeed * 1.25f;
    }

    #endregion implements MonoBehaviour

    #region callbacks

    protected virtual void OnAttack()
    {
        if (IsLive == false)
            return;

        this.CreateBullet (featherId, (E010BulletScript e) => {

            e.transform.parent = theStage.SeaLevel;
            e.SetStatus (theStage.MainChara.gameObject);
        });
    }

    protected virtual void OnAttackStart()
    {
        LssProc.SetAnimeSafety(ThisSprite, Action1Animation);

        ThisSprite.PlayCount = 1;

        // When the one-shot attack animation ends, the enemy re-enters Adjusting and switches back
        // to the stand animation.
        ThisSprite.AnimationFinished = (SsSprite s) =>
        {
            SetAdjusting();

            LssProc.ReleaseOnfinished(ThisSprite);

            LssProc.SetAnimeSafety(ThisSprite, StandAnimation);

            ThisSprite.PlayCount = 0;   // infinite
            ThisSprite.Play();
        };

        ThisSprite.Play();
    }

    #endregion callbacks

    #region member methods

    protected void SetAdjusting()
    {
        chargingCount = 0;
        eState = E010State.Adjusting;
        returnSpeed = 0.0f;
    }

    protected override void StandingFrame()
    {
        float distance = Vector2.Distance(theStage.MainChara.transform.position, this.transform.position);

        int wait = 120;
        if (eState == E010State.Standing)
        {
            // 2 * 64 = 128 units, measured as a straight-line distance.
            if (distance < 2 * 64)
            {
                eState = E010State.Adjusting;
                returnSpeed = 0.0f;
            }
        }
        else if (eState == E010State.Adjusting)
        {
            if (distance < wait)
            {
                if (returnSpeed == 0.0f)
                {
                    Vector3 pos = theStage.MainChara.transform.position;
                    // Example: character at x 0 and enemy at x 50 gives dx = 0 + 120 - 50 = 70, so
                    // the step is 70 / 30 ≈ 2.33, unless minReturnSpeed is larger.
                    float dx = pos.x + wait - base.transform.position.x;

                    returnSpeed = dx / returnFrame;

                    if (returnSpeed < minReturnSpeed)
                        returnSpeed = minReturnSpeed;
                }

                base.transform.Translate(returnSpeed, 0, 0);
            }
            else
            {
                // Beyond 152 the base behaviour runs. Between 120 and 152 the enemy locks into
                // Targetting.
                if (distance > wait + 32)
                {
                    base.StandingFrame();
                }
                else
                {
                    eState = E010State.Targetting;

                    // キャラの移動ぶんずらす
                    transform.Translate(theStage.MainChara.Speed, 0, 0);

                    chargingCount = 0;

                    // 不規則な移動をするか
                    fc = new FuraFuraCounter();

                    // Random.Range(2f, 3f) * 60 gives a charge of 120 to 180 frames.
                    this.wait = (int)(Random.Range(2f, 3f) * 60);
                }
            }
        }
        else if (eState == E010State.Targetting)
        {
            ++chargingCount;

            if (chargingCount >= this.wait)
            {
                // If the character has left the 152 range when charging ends, the enemy keeps
                // wobbling and rechecks every frame.
                if (distance <= wait + 32)
                {
                    OnAttackStart();
                    isAttacked = false;
                    eState = E010State.Attacking;
                }
            }

            // The distance is reduced by the wobble accumulated so far. Past the threshold,
            // Current is lowered by one before MoveThis; otherwise the wobble is applied through
            // MoveWithChara.
            if (distance - fc.TotalMoved > wait + 32)
            {
                fc.Current--;
                MoveThis(fc.MoveCurrent());
            }
            else
            {
                MoveWithChara(fc.MoveCurrent());
            }

            // OnFrame runs after the value is consumed, so the first Targetting frame moves by the
            // initial Current of 0.
            fc.OnFrame();
        }
        else if (eState == E010State.Attacking)
        {
            if (!isAttacked)
            {
                if (ThisSprite.AnimFrame >= 47f)
                {
                    OnAttack();
                    isAttacked = true;
                }
            }

            MoveWithChara();
        }
    }

    #endregion member methods

}
