/*
 * Special attack whose workspace takes a damage ratio and an undead killer bonus. A coroutine
 * started before play plays a sound. Each frame runs the shared hit-check, knockback-cancel and
 * damage sequence without attribute effects. The first enemy hit since Reset also starts the
 * particle, at a point derived from the AttackingPartsField bounds.
 */
using UnityEngine;
using System.Collections;

public class SA06 : SAProcessBase
{
	private bool isSEInvoked = false;
	private bool isParticleInvoked = false;
	/// <summary>
	/// Reused position buffer for the particle, overwritten before each use.
	/// </summary>
	private Vector2 v = Vector2.zero;

	public SA06()
	{
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA (HSActiveAttrType.AttackUndead, info.ParametersMinus100[1]);
	}

	public override int GetSAOrder {
		get {
			return 1;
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

		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE34);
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

						// Only the first enemy hit since Reset starts the particle; later hits in
						// the same or later frames skip it.
						if (!isParticleInvoked) {
							// x is 24 to the right of wmrb.x, and y simplifies to wmlt.y. For
							// example, wmrb (100, 40) and wmlt (20, 10) give (124, 10).
							v.Set (AttackingPartsField.wmrb.x + 24.0f, AttackingPartsField.wmrb.y - (AttackingPartsField.wmrb.y - AttackingPartsField.wmlt.y));
							theChara.PManager.PlaySAParticle (ThisSANumber, 0, v);
							isParticleInvoked = true;
						}

						this.PostProcessDamageToEnemy (es, ws);
					}
				}
			});

			AttackToBullet ();
			AttackToObjects ();
		});
	}
}
