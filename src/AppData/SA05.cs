/*
 * Special attack whose workspace takes a damage ratio and a killer bonus for the AttackFlying
 * type. beforePlaySA starts the particle at once through a coroutine; that coroutine sees
 * isPlaying true because WillPlaySA sets it first. beforePlaySA also rearms the sound flag, so the
 * first OnFrame plays the sound. Every frame then runs the shared hit-check, knockback-cancel and
 * damage sequence with attribute hit effects.
 */
using UnityEngine;
using System.Collections;

public class SA05 : SAProcessBase
{
	private bool isParticleInvoked = false;
	private bool sePlayed = false;

	public SA05()
	{
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine (particleWaitProc ());
		// Reset leaves this flag alone, so it is rearmed here for each play.
		sePlayed = false;
	}

	public override int GetSAOrder {
		get {
			return 2;
		}
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA (HSActiveAttrType.AttackFlying, info.ParametersMinus100[1]);
	}

	IEnumerator particleWaitProc()
	{
		// If the SA has already ended, only the flag is cleared and no particle starts.
		if(!isPlaying)
		{
			isParticleInvoked = false;
			yield break;
		}

		while (!isParticleInvoked) {

			theChara.PManager.PlaySAParticle (ThisSANumber, 0);
			isParticleInvoked = true;
			yield break;
		}
	}


	public override void Reset()
	{
		isParticleInvoked = false;
	}

	public override void cleanupSA()
	{
		base.cleanupSA ();
		theChara.PManager.StopSAParticle (ThisSANumber, 0);
	}

	public override void OnFrame() {

		// Runs before the knockback check, so the sound plays even if the first frame cancels the
		// SA.
		if(!sePlayed)
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE29);
			sePlayed = true;
		}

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
	}
}
