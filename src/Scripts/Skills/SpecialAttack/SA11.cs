/*
 * Runs a special attack whose only workspace setting is its damage ratio. beforePlaySA starts a
 * coroutine that plays SE35 at once and SE29 twenty yielded frames later. Playback stopping aborts
 * the coroutine and clears its guard. OnFrame hits each enemy that passes the hit test and the
 * combatable check. The damage is then post-processed with the attribute-effect variant.
 */
using UnityEngine;


public class SA11 : SAProcessBase {
	bool isSEInvoked = false;

	public SA11() : base() { }

	public override void Reset() {
		this.isSEInvoked = false;
	}

	public override int GetSAOrder {
		get {
			return 1;
		}
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info) {
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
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
		// i starts at 0, so this loop is skipped and SE35 plays immediately.
		while (i < 0) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE35);
		while (i < 20) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE29);

		this.isSEInvoked = false;
		yield break;
	}

	public override void OnFrame() {
		theChara.IsCanceledSpecial = false;

		CheckDamagedFromEnemyBeforeSA();
		CheckDamagedFromBulletBeforeSA();
		// When knockback is detected, no hits are applied this frame.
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
				// Unlike the other special attacks, this one uses the attribute-effect
				// post-processing.
				PostProcessDamageToEnemyWithAttrEffect(es, combatResult);
			});
			this.AttackToBullet();
			this.AttackToObjects();
		});
	}
}
