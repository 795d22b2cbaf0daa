/*
 * Web shot that moves by Vel.x through MoveThis each frame and stops once its x is at or below
 * TargetPosition. It reports only a defence hit area and can be broken by normal and special
 * attacks. A special attack, or touching the main character while attacking, neutral or defending,
 * flags it for auto-deletion. Defended touches also knock the character back and slow it.
 */
using System.Collections;

using UnityEngine;

using Random = UnityEngine.Random;

public class E040BulletScript : BulletBaseScript
{
    public float TargetPosition;
    public Vector3 Vel;
    /// <summary>
    /// Once set, OnJudgeAutoDelete reports true, so the bullet is deleted.
    /// </summary>
    bool willRemoved;

    public override System.Collections.Generic.IEnumerable<DefencingParts> GetDefenceHitTests()
    {
        workDParts.Source = ThisSprite;
        yield return workDParts;
    }

    public override bool IsBreakableByNormal()
    {
        return true;
    }

    public override bool IsBreakableBySA()
    {
        return true;
    }

    protected override void OnStart()
    {
        base.OnStart();
        ThisSprite.AnimFrame = 0;
        // The sprite is reset to frame 0 and played once.
        ThisSprite.UpdateAlways();
        ThisSprite.PlayCount = 1;
        ThisSprite.Play();

        willRemoved = false;
    }

    protected override void OnMainProcess()
    {
        base.OnMainProcess();

        MoveThis(Vel.x);

        // The check follows the move, so the shot stops on the first frame it reaches or passes
        // the target.
        if(transform.position.x <= TargetPosition)
        {
            Vel.x = 0;
        }
    }

    public override void OnHitBySpecialAttack()
    {
        // The hit judge is removed at once so the shot cannot hit again before deletion.
        UnsetHitJudge();
        willRemoved = true;
    }

    protected override bool OnJudgeAutoDelete()
    {
        if (willRemoved)
            return true;

        // Otherwise the base deletion rule decides.
        return base.OnJudgeAutoDelete();
    }

    public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
    {
        // States not listed here leave the shot active.
        switch(state)
        {
            case HSDCharaState.Attacking:
            case HSDCharaState.Neutral:
                {
                    UnsetHitJudge();
                    willRemoved = true;
                }
                break;

            case HSDCharaState.Defenced:
            case HSDCharaState.JustDefenced:
                {
                    targetChar.SetKnockBack();
                    targetChar.SetSlow(0.25f, 300);
                    UnsetHitJudge();
                    willRemoved = true;
                }
                break;
        }
    }
}
