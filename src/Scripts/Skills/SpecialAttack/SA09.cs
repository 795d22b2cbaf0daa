/*
 * Runs a special attack that adds bad-status and poison bonuses. beforePlaySA starts only a sound
 * coroutine, which plays SE35 three times. OnFrame applies hits to qualifying enemies the same way
 * as the other special attacks. Each hit also plays particle slot 0 beside the attack parts, and
 * cleanupSA stops that slot.
 */
using UnityEngine;


public class SA09 : SAProcessBase {
	bool isSEInvoked = false;
	bool isParticleInvoked = false;
	Vector2 v = Vector2.zero;

	public SA09() : base() { }

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info) {
		base.PrepareSAWorkspace(ws, info);
		// Parameter 0 is the damage ratio. Parameter 1 goes to the first bad-status percent bonus.
		// Parameter 2 goes to poison damage per second.
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.DealBadStatusPercentBonus[0] = info.ParametersMinus100[1];
		ws.DealPoisonDamagePerSecBonus = info.Parameters[2];
	}

	public override int GetSAOrder {
		get {
			return 3;
		}
	}

	public override void Reset() {
		this.isSEInvoked = false;
		this.isParticleInvoked = false;
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine(SEWaitProc());
	}

	System.Collections.IEnumerator SEWaitProc() {
		if (this.isSEInvoked) {
			yield break;
		}
		this.isSEInvoked = true;

		int i = 0;
		// The counter starts at 0, so the first SE35 plays immediately. The next ones play at 17
		// and at 38 yielded frames.
		while (i < 0) {
			++i;
			yield return null;
			// Stopping playback aborts the remaining sounds and frees the guard, so a later
			// beforePlaySA can start a fresh run.
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE35);
		while (i < 17) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE35);
		while (i < 38) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE35);

		this.isSEInvoked = false;
		yield break;
	}

	public override void cleanupSA() {
		base.cleanupSA();

		theChara.PManager.StopSAParticle(ThisSANumber, 0);
	}

	public override void OnFrame() {
		theChara.IsCanceledSpecial = false;

		this.CheckDamagedFromEnemyBeforeSA();
		this.CheckDamagedFromBulletBeforeSA();
		// When knockback is detected, this frame applies no hits.
		if (this.CheckDamagedKnockBack()) {
			return;
		}
		
		theChara.SetAttackPartsToSAEffect();
		theChara.SetSpecialAttacking(() => {
			theStage.ForEachEnemies(delegate(EnemyScript es) {
				if (!LssProc.CombatHitTest(theChara, es)) {
					return;
				}
				if (!es.CheckSpecialAttackCombatable(AttackingPartsField.SourceName)) {
					return;
				}

				var combatResult = CombatJudgement.ProcessSpecialAttack(
						theStage.GetLocalDocuments(),
						theChara,
						es,
						theStage,
						this.ppwSA
				);
				es.SetSpecialAttackedFlags(AttackingPartsField.SourceName);
				es.SetDamagedBlowRatio(1.5f);// fix damage blow

				es.DecreaseHPWithBlowPower((int)combatResult.ResultDamageToEnemy);
				if (!isParticleInvoked) {
					// x is 24 units right of the attack parts' right-bottom corner. The y
					// expression reduces to wmlt.y, the left-top y.
					v.Set(
						AttackingPartsField.wmrb.x + 24f,
						AttackingPartsField.wmrb.y - (AttackingPartsField.wmrb.y - AttackingPartsField.wmlt.y)
						);
					theChara.PManager.PlaySAParticle(ThisSANumber, 0, v);
				}
				PostProcessDamageToEnemy(es, combatResult);
			});
			this.AttackToBullet();
			this.AttackToObjects();
		});
	}
}
