/*
 * Enemy that splits once when damaged. OnDamagedProcess creates another E090 at the same x, copies
 * MaxHP and the current HP into it, and calls SetDuplicating. The copy reads that flag in its own
 * OnStart, so these fields must be set before it starts. A copy starts in Duplicating, is thrown
 * along crashVector and then walks. DuplicatedFlag is set on both enemies, which stops either one
 * from splitting again.
 */
using UnityEngine;

/// <summary>
/// E090Script class
/// </summary>
public class E090Script : EnemyScript
{
    //--- State ---
    enum E090State
    {
        None,
        Walking,
        Duplicating,
    }

    public SsAnimation Action1Animation;

    E090State eState;

    //--- extends ---
    protected int duplicateHP;
    bool duplicateFlag;
    public bool DuplicatedFlag;

	public void SetDuplicating()
	{
		duplicateFlag = true;
	}

    protected override void OnStart()
    {
        base.OnStart();
        // A copy takes duplicateHP as its current HP, shows its HP gauge if present and is
        // launched in an arc. The flag is cleared so only the first start takes this path.
        if (duplicateFlag)
        {
            eState = E090State.Duplicating;
            LssProc.SetAnimeSafety(ThisSprite, Action1Animation);
            duplicateFlag = false;

            // duplicate
            DuplicatedFlag = true;
            this.CurrentHP = duplicateHP;
            if (StatusInfo != null)
            {
                StatusInfo.gameObject.SetActive(true);
                RefreshHPGauge();
            }

            // Launch velocity x is 1.5 to 4 and y is 9 to 11, because the integer Random.Range(-3,
            // 0) gives -3, -2 or -1. Gravity is -0.4 per frame.
            this.crashVector.SetParameters(
                this.transform.position,
                new UnityEngine.Vector3(4 + UnityEngine.Random.Range(-2.5f, 0), 12 + UnityEngine.Random.Range(-3, 0), 0),
                new UnityEngine.Vector3(0, -0.4f, 0)
                );
            this.crashVector.SetReboundCo(0.4f);
            this.crashVector.SetReboundHeight(EnemyPosHeight);
        }
        else
        {
            eState = E090State.Walking;
            DuplicatedFlag = false;
        }
    }

    protected override void OnDamagedProcess()
    {
        base.OnDamagedProcess();
        if (!DuplicatedFlag)
        {
            E090Script t = theStage.CreateEnemy<E090Script>(this.RefData, this.transform.position.x);
            t.MaxHP = this.MaxHP;
            t.duplicateHP = this.CurrentHP;
			t.SetDuplicating();
            DuplicatedFlag = true;
        }
    }

    protected override void StandingFrame()
    {
		switch (eState) {
		case E090State.Walking:
			base.StandingFrame ();
			break;

		case E090State.Duplicating:
			this.transform.position = this.crashVector.CurrentValue;
			this.crashVector.OnFrame ();
			// The arc ends when judgeEndBeingPushed reports it. The copy then returns to the stand
			// animation and normal walking.
			if (this.judgeEndBeingPushed ()) {
				LssProc.SetAnimeSafety(ThisSprite, StandAnimation);
				eState = E090State.Walking;
			}
			break;
		}
    }
}
