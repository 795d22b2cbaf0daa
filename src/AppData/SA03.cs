/*
 * Special attack whose workspace takes a damage ratio and a critical damage bonus. A coroutine
 * started before play plays a sound. Each frame runs the shared hit-check, knockback-cancel and
 * damage sequence with attribute hit effects, then starts the particle once the attack animation
 * reaches frame 5. Only Reset clears the particle flag, so a replay needs Reset for the particle
 * to show again; cleanupSA stops it.
 */
using UnityEngine;
using System.Collections;

public class SA03 : SAProcessBase
{
	private bool isParticleInvoked = false;
	private bool isSEInvoked = false;

	public override void Reset()
	{
		isParticleInvoked = false;
		isSEInvoked = false;
	}

	public override int GetSAOrder {
		get {
			return 1;
		}
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine (SEWaitProc ());
	} 

	/// <summary>
	/// isSEInvoked keeps a second copy from starting while one is pending and is cleared once the
	/// sound has played.
	/// </summary>
	IEnumerator SEWaitProc()
	{
		if (isSEInvoked)
			yield break;

		isSEInvoked = true;

		int f = 0;
		while (f < 0) {
			f++;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
		}

		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE28);
		isSEInvoked = false;
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.CriticalDamageRatioBonus = info.ParametersMinus100Ratio[1];
	}

	public override void cleanupSA()
	{
		base.cleanupSA ();
		theChara.PManager.StopSAParticle (ThisSANumber, 0);
	}

	public override void OnFrame() {

		theChara.IsCanceledSpecial = false;

		// 受けのチェック
		CheckDamagedFromEnemyBeforeSA ();
		CheckDamagedFromBulletBeforeSA ();
		if(CheckDamagedKnockBack ())
			return;

		// 橙処理
		theChara.SetAttackPartsToSAEffect ();
		theChara.SetSpecialAttacking(() => {
			// 敵にダメージを与えられるかどうか

			theStage.ForEachEnemies ((EnemyScript es) => {
				if (LssProc.CombatHitTest (theChara, es)) {
					if (es.IsSpecialAttackCombatable) {
						CombatJudgement.CombatWorkspace ws = CombatJudgement.ProcessSpecialAttack (theStage.GetLocalDocuments (), theChara, es, theStage, ppwSA);
						es.SetSpecialAttackedFlags ();
						es.SetDamagedBlowRatio (1.5f);
						es.DecreaseHPWithBlowPower((int)ws.ResultDamageToEnemy);
						this.PostProcessDamageToEnemyWithAttrEffect (es, ws);
					}
				}
			});

			AttackToBullet ();
			AttackToObjects ();
		});

		// Checked after the damage step, so a frame that knockback cancels above never starts the
		// particle.
		if(!isParticleInvoked && theChara.AttackSprite.AnimFrame >= 5f)
		{
			theChara.PManager.PlaySAParticle (ThisSANumber, 0);
			isParticleInvoked = true;
		}
	}
}
