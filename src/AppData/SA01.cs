/*
 * Special attack whose workspace takes a damage ratio and a fire attribute bonus. A coroutine
 * started before play waits for animation frame 22 to start the particle. OnFrame plays a sound on
 * its 22nd call, then runs the shared sequence: hit checks, knockback cancel, then damage with
 * attribute hit effects. Reset must run between plays so the frame counter and the particle flag
 * start over.
 */
using UnityEngine;
using System.Collections;

public class SA01 : SAProcessBase
{
	private bool isParticleInvoked = false;
	/// <summary>
	/// Counts OnFrame calls since Reset; it advances even on frames that knockback then cancels.
	/// </summary>
	int frameCounter = 0;

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA (HSActiveAttrType.AttackFire, info.ParametersMinus100[1]);
	}

	public override int GetSAOrder {
		get {
			return 3;
		}
	}

	public override void Reset()
	{
		isParticleInvoked = false;
		frameCounter = 0;
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine (particleWaitProc ());
	} 

	IEnumerator particleWaitProc()
	{
		if(!isPlaying)
		{
			isParticleInvoked = false;
			yield break;
		}

		while (!isParticleInvoked) {
			// Polled once per frame until the attack animation reaches frame 22.
			if(theChara.AttackSprite.AnimFrame >= 22.0f)
			{
				theChara.PManager.PlaySAParticle (ThisSANumber, 0);
				isParticleInvoked = true;
				yield break;
			}
			yield return null;
		}
	}

	public override void cleanupSA()
	{
		base.cleanupSA ();
		theChara.PManager.StopSAParticle (ThisSANumber, 0);
	}

	public override void OnFrame() {

		// The counter starts at 0, so the sound plays on the 22nd call.
		if(this.frameCounter == 21)
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE30);
		}
		this.frameCounter++;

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
