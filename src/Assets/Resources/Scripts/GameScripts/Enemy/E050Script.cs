/*
 * Enemy that keeps its distance from the main character, driven by eState and advanced once per
 * frame by StandingFrame. It idles until the character is closer than 128 units, then slides away
 * in +x. Between 128 and 160 units it starts Targetting and sways with a FuraFuraCounter for a
 * random 120 to 180 frames. It then attacks through OnAttackStart, whose chained AnimationFinished
 * callbacks move the state to Charge and finally back to IdleFlying. Beyond 160 units the base
 * standing behaviour runs.
 */
using UnityEngine;

/// <summary>
/// E050Script class
/// </summary>
public class E050Script : EnemyScript
{
    /// <summary>
    /// Number of frames the escape distance is spread over when returnSpeed is computed.
    /// </summary>
    const int returnFrame = 30;

    //--- State ---
    enum E050State
    {
        None,
        IdleFlying,
        Escaping,
        Targetting,
        StartCharging,
        Charging,
        Charge,
        Attacking,
        Adjusting,
    }

    public SsAnimation Action1Animation;
    public SsAnimation Action2Animation;

    E050State eState;

    // fura-fura counter
    FuraFuraCounter fc;

    //--- local members ---
    //---- attack ----
    int wait;
    int counter;

    // return speed
    float returnSpeed;
    float minReturnSpeed;

    int chargingCount;
    bool isAttacked;

    //--- methods ---
    protected override void OnStart()
    {
        base.OnStart();

        eState = E050State.IdleFlying;

        // Floor for the escape speed: 1.25 times the main character's maximum walk speed, so a
        // short escape distance still gives a usable per-frame step.
        minReturnSpeed = theStage.MainChara.MaxWalkSpeed * 1.25f;
    }

    /// <summary>
    /// Chains three animations through AnimationFinished. Action1Animation plays once, then its
    /// callback plays Action2Animation once and sets Charge. That second callback loops
    /// StandAnimation (PlayCount 0) and sets IdleFlying. ReleaseOnfinished drops the first handler
    /// before the second is assigned. The caller sets Attacking after this returns, and the
    /// callbacks fire later.
    /// </summary>
    protected virtual void OnAttackStart()
    {
        // 上下に動く
        LssProc.SetAnimeSafety(ThisSprite, Action1Animation);
        ThisSprite.PlayCount = 1;
        ThisSprite.AnimationFinished = delegate(SsSprite s)
        {
            LssProc.ReleaseOnfinished(ThisSprite);
            LssProc.SetAnimeSafety(ThisSprite, Action2Animation);
            ThisSprite.AnimFrame = 0;
            ThisSprite.PlayCount = 1;
            ThisSprite.AnimationFinished = delegate(SsSprite ss)
            {
                SetAdjusting();
                LssProc.SetAnimeSafety(ThisSprite, StandAnimation);
                ThisSprite.AnimFrame = 0;
                ThisSprite.PlayCount = 0;
                ThisSprite.Play();

                eState = E050State.IdleFlying;
            };
            ThisSprite.Play();
            eState = E050State.Charge;
        };
        ThisSprite.Play();

        MoveWithChara();
    }

    /// <summary>
    /// Clears chargingCount and returnSpeed so the next escape recomputes its speed from scratch.
    /// </summary>
    protected void SetAdjusting()
    {
        chargingCount = 0;
        eState = E050State.Adjusting;
        returnSpeed = 0f;
    }

    protected override void StandingFrame()
    {
        var toMyChara = Vector2.Distance(theStage.MainChara.transform.position, this.transform.position);
        var unitsToSpare = 128;

        if (eState == E050State.IdleFlying)
        {
            // Zeroing returnSpeed here makes the Escaping branch compute it again on its first
            // frame.
            if (toMyChara < unitsToSpare) {
                eState = E050State.Escaping;
                returnSpeed = 0f;
            }
        }
        else if (eState == E050State.Escaping)
        {
            if (toMyChara < unitsToSpare)
            {
                // 横に移動する。
                if (returnSpeed == 0f)
                {
                    // Computed once per escape. Example: character x 100 and own x 180 give (100 +
                    // 128 - 180) / 30 = 1.6 per frame, raised to minReturnSpeed when that is
                    // larger.
                    returnSpeed = (theStage.MainChara.transform.position.x + unitsToSpare - this.transform.position.x) / returnFrame;

                    if (returnSpeed < minReturnSpeed)
                    {
                        returnSpeed = minReturnSpeed;
                    }
                }
                this.transform.Translate(returnSpeed, 0, 0);
            }
            else if (toMyChara > unitsToSpare + 32)
            {
                base.StandingFrame();
            }
            else
            {
                eState = E050State.Targetting;
                this.transform.Translate(theStage.MainChara.Speed, 0, 0);

                // 上下に動く + X-SPEED
                chargingCount = 0;
                fc = new FuraFuraCounter();
                // Random.Range on floats gives 2.0 to 3.0 seconds, which becomes 120 to 180 frames
                // after scaling by 60 and truncating.
                wait = (int)(UnityEngine.Random.Range(2.0f, 3.0f) * 60);
            }
            
        }
        else if (eState == E050State.Targetting)
        {
            chargingCount++;
            if (chargingCount >= wait && toMyChara <= unitsToSpare + 32)
            {
                OnAttackStart();

                isAttacked = false;
                eState = E050State.Attacking;
            }

            // While the distance minus the sway already moved stays beyond 160, fc.Current is
            // lowered and the enemy moves by itself. Otherwise it moves along with the character.
            if (toMyChara - fc.TotalMoved > unitsToSpare + 32)
            {
                fc.Current -= 1;
                MoveThis(fc.MoveCurrent());
            }
            else
            {
                MoveWithChara(fc.MoveCurrent());
            }
            fc.OnFrame();
        }
        else if (eState == E050State.Attacking)
        {
            // isAttacked latches true once the attack animation reaches frame 47 and stays true
            // until the next Targetting cycle resets it.
            if (!isAttacked && ThisSprite.AnimFrame >= 47)
            {
                isAttacked = true;
            }
            MoveWithChara();
        }
    }
}
