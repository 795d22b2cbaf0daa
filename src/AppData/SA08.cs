/*
 * Special attack whose workspace takes a damage ratio and a preset critical percent. A coroutine
 * started before play plays a sound. Each frame runs the shared hit-check, knockback-cancel and
 * damage sequence with attribute hit effects, then starts the particle once. Both flags are
 * cleared only in Reset.
 */
using UnityEngine;
using System.Collections;

public class SA08 : SAProcessBase
{
	private bool isSEInvoked = false;
	private bool isParticleInvoked = false;

	public SA08()
	{
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		// Replaces the workspace default of 0 rather than adding to it.
		ws.PreparedCriticalPercent = info.ParametersMinus100[1];
	}

	public override int GetSAOrder {
		get {
			return 2;
		}
	}

	public override void Reset()
	{
		isSEInvoked = false;
		isParticleInvoked = false;
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine (SEWaitProc ());
	} 

	/// <summary>
	/// The flag stops overlapping starts of this coroutine and is cleared once the sound has
	/// played.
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

		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE29);
		isSEInvoked = false;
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
						CombatJudgement.CombatWorkspace ws = CombatJudgement.ProcessSpecialAttack (theStage.GetLocalDocuments (), theChara, es, theStage, this.ppwSA);
						es.SetSpecialAttackedFlags ();
						es.SetDamagedBlowRatio (1.5f);

						es.DecreaseHPWithBlowPower ((int)ws.ResultDamageToEnemy);

						this.PostProcessDamageToEnemyWithAttrEffect (es, ws);
					}
				}
			});

			AttackToBullet ();
			AttackToObjects ();

		});

		// Placed after the damage step, so the particle starts on the first frame that knockback
		// does not cancel. It does not start again until Reset clears the flag.
		while (!isParticleInvoked) {
			theChara.PManager.PlaySAParticle (ThisSANumber, 0);
			isParticleInvoked = true;
		}
	}
}
