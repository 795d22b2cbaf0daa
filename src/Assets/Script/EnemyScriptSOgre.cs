/*
 * Drives one enemy whose arm and shield are separate sprites animated in step with its body. When
 * a live enemy is hit, all three sprites play their hit animation once, and a finish callback on
 * the body puts them back on their standing and walking loops. When a dead enemy is hit, it is
 * taken out of the stage's enemy count and drops rewards. A strong hit then sends it spinning away
 * along crashVector. A weaker hit knocks it down, and its down animation plays in two parts before
 * it is released. Each frame, the position is read from crashVector before that vector is stepped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SOgreScript : EnemyScript {
	public SsSprite OgreArm;
	public SsSprite OgreShield;
	public SsAnimation WalkAnimeShield;
	public SsAnimation WalkAnimeArm;
	public SsAnimation AttackedAnimeBody;
	public SsAnimation AttackedAnimeShield;
	public SsAnimation AttackedAnimeArm;

	protected override void OnStart () {
		base.OnStart();
		beingDamagedFlag = false;
	}

	bool beingDamagedFlag;

	/// <summary>
	/// The three sprites must be given their animations, rewound and set to one play before Play
	/// starts them, or they would run out of step. Only the body gets a finish callback, and that
	/// callback restores all three sprites, sets them to loop (play count 0) and clears the flag.
	/// </summary>
	protected override void OnDamagedProcess () {
		// 停止 - 盾もろとも
		beingDamagedFlag = true;
		LssProc.SetAnimeSafety (ThisSprite, AttackedAnimeBody);
		LssProc.SetAnimeSafety (OgreArm, AttackedAnimeArm);
		LssProc.SetAnimeSafety (OgreShield, AttackedAnimeShield);
		LssProc.RewindAnime (ThisSprite, OgreArm, OgreShield);
		LssProc.SetPlayCount (1, ThisSprite, OgreArm, OgreShield);
		ThisSprite.AnimationFinished = (s) => {
			LssProc.SetAnimeSafety (ThisSprite, StandAnimation);
			LssProc.SetAnimeSafety (OgreArm, WalkAnimeArm);
			LssProc.SetAnimeSafety (OgreShield, WalkAnimeShield);
			LssProc.SetPlayCount (0, ThisSprite, OgreArm, OgreShield);
			LssProc.RewindAnime (ThisSprite, OgreArm, OgreShield);
			beingDamagedFlag = false;
		};
		LssProc.Play (ThisSprite, OgreArm, OgreShield);
	}

	protected override bool judgeEndDamaging () {
		return beingDamagedFlag;
	}

	/// <summary>
	/// Yields the arm as the defending part unless the enemy is lying down. The same workDParts
	/// object is reused on every call, so callers should not keep it between enumerations.
	/// </summary>
	public override IEnumerable<DefencingParts> GetDefenceHitTests () {
		if (state == LocalState.LayingDown) {
			yield break;
		}
		workDParts.Source = OgreArm;
		yield return workDParts;
		yield break;
	}

	public override void OnFrame () {
		stateCounter.ConsumeCount();
		
		// ローカルステートのチェック
		if (state == LocalState.Damaged) {
			if (IsLive) {
				state = LocalState.Damaging;
				if (StatusInfo != null) {
					StatusInfo.gameObject.SetActive (true);
				}
				OnDamagedProcess();
				state = LocalState.Standing;
			}
			else {
				if (StatusInfo != null) {
					StatusInfo.gameObject.SetActive (false);
				}
				OnEnemyRemoveHook(this);
				CreateRewards (theStage.GetMainGameData ());
				
				// A killing blow with power above 20 starts the spinning crash. The horizontal
				// term is damagedBlewRatio + 18, with a fixed 9 and -0.1 as the other given terms.
				if (damagedPower > 20) {
					state = LocalState.Crashing;
					crashVector.SetParameters (transform.position, new Vector3 (damagedBlewRatio  + 18, 9.0f, 0.0f), new Vector3 (0.0f, -0.1f, 0.0f));
					crashVector.SetReboundHeight (EnemyPosHeight);
				}
				else {
					state = LocalState.LayingDown;
					crashVector.SetReboundCo (0.5f);
					// Random.Range(-3, -1) is the integer overload, so it adds -3 or -2. For
					// example, with damagedPower 10 the second term is 7 or 8, and the first is
					// damagedBlewRatio + 5 plus a float from -2 to just under 6.
					crashVector.SetParameters (transform.position, new Vector3 (damagedBlewRatio + damagedPower / 2.0f + Random.Range(-2.0f, 6.0f), damagedPower + Random.Range (-3, -1), 0.0f), new Vector3 (0.0f, -1.0f, 0.0f));
					crashVector.SetReboundHeight (EnemyPosHeight);
					// Only frames 0 to 23 of the down animation play now. Frames 24 to 29 are held
					// back until the knock-down movement stops.
					LssProc.SetAnimeSafety (ThisSprite, DownAnimation, ThisMaterial);
					ThisSprite.AnimFrame = 0;
					ThisSprite.EndFrame = 23;
					ThisSprite.PlayCount = 1;
					ThisSprite.AnimationFinished = (s) => { };
					ThisSprite.Play ();
				}
			}
		}
		else if (state == LocalState.Pushed) {
			if (IsLive) {
				state = LocalState.Standing;
			}
		}
		else if (state == LocalState.Standing) {
			
		}
		
		// うまく飛ばす処理(瀕死)
		if (state == LocalState.Crashing) {
			// Spins 15 degrees per frame and makes smoke on every even frame. In this method, f
			// advances only here.
			Ext.Rotate2D (transform, -15f);
			if (f % 2 == 0) {
				theStage.CreateCrashSmoke (this);
			}
			transform.position = crashVector.CurrentValue;
			
			crashVector.OnFrame();
			f++;
		}
		else if (state == LocalState.BeingPushed) {
			transform.position = crashVector.CurrentValue;
			crashVector.OnFrame ();
			if (judgeEndBeingPushed ()) {
				transform.position = crashVector.CurrentValue;
				HitByNormalAttack = false;
				HitBySpecialAttack = false;
				state = LocalState.Standing;
			}
		}
		else if (state == LocalState.Damaging) {
			transform.position = crashVector.CurrentValue;
			crashVector.OnFrame ();
			if (judgeEndDamaging ()) {
				transform.position = crashVector.CurrentValue;
				HitByNormalAttack = false;
				HitBySpecialAttack = false;
				state = LocalState.Standing;
			}
		}
		else if (state == LocalState.LayingDown) {
			transform.position = crashVector.CurrentValue;
			crashVector.OnFrame();
			// Once the body lands, the second part of the down animation plays, and its finish
			// callback releases the enemy. Moving to None stops this branch from restarting it.
			if (crashVector.IsMoving == false) {
				ThisSprite.AnimationFinished = OnDownAnimationEnded;
				ThisSprite.AnimFrame = 24;
				ThisSprite.EndFrame = 29;
				ThisSprite.PlayCount = 1;
				ThisSprite.Play ();
				state = LocalState.None;
			}
		}
		
		// Removes the enemy after 120 crash frames, or when it is more than 1000 units from the
		// main camera (a squared distance over 1,000,000).
		if (f > 120 || (Camera.main.transform.position - transform.position).sqrMagnitude > 1000000) {
			theStage.UnregisterEnemy(this);
			ReleaseOnLastUpdate ();
		}
	}
	
	/// <summary>
	/// After a push, the character that pushed is knocked back.
	/// </summary>
	public override void OnPostPush (MovingChara c) {
		base.OnPostPush (c);
		c.SetKnockBack ();
	}
	
	private static void IgnoreAnimationFinished(SsSprite s) {
		
	}
	private void OnDownAnimationEnded(SsSprite ss) {
		theStage.UnregisterEnemy(this);
		ReleaseOnLastUpdate ();
	}
}
