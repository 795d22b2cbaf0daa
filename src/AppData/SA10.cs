/*
 * Special attack whose workspace takes a damage ratio, a fire attribute bonus and a guard-ignore
 * bonus. beforePlaySA starts two coroutines. One plays a sound; the other keeps particle 1 on the
 * sprite's "effect" part until animation frame 19 passes, then stops it. Each frame runs the
 * shared hit-check, knockback-cancel and damage sequence, and cleanupSA stops both particles.
 */
using UnityEngine;
using System.Collections;

public class SA10 : SAProcessBase
{
	private bool isSEInvoked = false;
	private bool isParticleInvoked = false;
	private Vector2 v = Vector2.zero;

	public SA10()
	{
	}
	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA (HSActiveAttrType.AttackFire, info.ParametersMinus100[1]);
		// Read from the plain Parameters list, unlike the two values above.
		ws.IgnoreGuardPercentBonus = info.Parameters[2];
	}

	public override int GetSAOrder {
		get {
			return 3;
		}
	}

	public override void Reset()
	{
		isSEInvoked = false;
		isParticleInvoked = false;
	}


	public override void beforePlaySA() {
		theChara.StartCoroutine (SEWaitProc ());
		theChara.StartCoroutine (particleWaitProc ());
	} 

	IEnumerator particleWaitProc()
	{
		// isParticleInvoked marks particle 1 as running; a second start while it runs exits at
		// once.
		if(this.isParticleInvoked)
			yield break;

		this.isParticleInvoked = true;

		Vector2 efp = theChara.AttackSprite.GetCenterOfPart ("effect");
		theChara.PManager.PlaySAParticle (ThisSANumber, 1, efp);

		// Loops while AnimFrame is 19 or less, moving the particle to the part's current centre
		// each frame. If the SA stops partway, the coroutine exits and cleanupSA stops the
		// particle.
		while (theChara.AttackSprite.AnimFrame <= 19f) {
			efp = theChara.AttackSprite.GetCenterOfPart ("effect");
			theChara.PManager.MoveSAParticleByFrame (ThisSANumber, 1, efp);
			yield return null;

			if(!isPlaying)
			{
				isParticleInvoked = false;
				yield break;
			}
		}
		// Normal end: the flag is cleared so the next play can start the particle again.
		theChara.PManager.StopSAParticle (ThisSANumber, 1);
		this.isParticleInvoked = false;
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
		}

		if(!isPlaying)
		{
			isSEInvoked = false;
			yield break;
		}

		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE30);
		isSEInvoked = false;
	}

	public override void cleanupSA()
	{
		base.cleanupSA ();
		theChara.PManager.StopSAParticle (ThisSANumber, 0);
		theChara.PManager.StopSAParticle (ThisSANumber, 1);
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

						// This is the particle-1 flag. While particle 1 runs, no particle 0
						// starts; afterwards, particle 0 starts at the derived position for every
						// enemy hit.
						if (!isParticleInvoked) {
							v.Set (AttackingPartsField.wmrb.x + 24.0f, AttackingPartsField.wmrb.y - (AttackingPartsField.wmrb.y - AttackingPartsField.wmlt.y));
							theChara.PManager.PlaySAParticle (ThisSANumber, 0, v);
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
