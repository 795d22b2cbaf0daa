/*
 * Runs one special attack. PrepareSAWorkspace puts the damage ratio and a water-attack percent
 * bonus into the workspace. beforePlaySA starts a sound coroutine and a particle coroutine on the
 * character. OnFrame applies hits to each enemy that passes the hit test and the combatable check.
 * Both coroutines stop early and clear their guard flag once isPlaying turns false. cleanupSA then
 * stops particle slot 0, used per hit, and slot 1, used by the tracked effect.
 */
using UnityEngine;


public class SA07 : SAProcessBase {
	/// <summary>
	/// Guard flags stop a repeated beforePlaySA from starting a second copy of a coroutine that is
	/// still running. Each coroutine clears its own flag on every exit path, and Reset clears both.
	/// </summary>
	bool isSEInvoked = false;
	bool isParticleInvoked = false;
	/// <summary>
	/// Scratch position that is refilled for each hit particle.
	/// </summary>
	Vector2 v = Vector2.zero;

	public SA07() : base() { }

	public override void Reset() {
		this.isSEInvoked = false;
		this.isParticleInvoked = false;
	}

	public override int GetSAOrder {
		get {
			return 3;
		}
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info) {
		base.PrepareSAWorkspace(ws, info);
		// Parameter 0 scales the damage, and parameter 1 becomes the water-attack percent bonus.
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackWater, info.ParametersMinus100[1]);
	}

	public override void beforePlaySA() {
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}

	System.Collections.IEnumerator particleWaitProc() {
		if (this.isParticleInvoked) {
			yield break;
		}
		this.isParticleInvoked = true;

		int i = 0;
		// Particle 1 starts once the attack animation passes frame 38. It then follows the
		// "effect" part's centre every frame until frame 68 is passed.
		while (theChara.AttackSprite.AnimFrame <= 38) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isParticleInvoked = false;
				yield break;
			}
		}
		Vector2 efp = theChara.AttackSprite.GetCenterOfPart("effect");
		theChara.PManager.PlaySAParticle(ThisSANumber, 1, efp);
		while (theChara.AttackSprite.AnimFrame <= 68) {
			efp = theChara.AttackSprite.GetCenterOfPart("effect");
			theChara.PManager.MoveSAParticleByFrame(ThisSANumber, 1, efp);
			yield return null;
			// Returning here leaves slot 1 running, which is why cleanupSA also stops slot 1.
			if (!this.isPlaying) {
				this.isParticleInvoked = false;
				yield break;
			}
		}
		theChara.PManager.StopSAParticle(ThisSANumber, 1);
		this.isParticleInvoked = false;
		yield break;
	}

	System.Collections.IEnumerator SEWaitProc() {
		if (this.isSEInvoked) {
			yield break;
		}
		this.isSEInvoked = true;

		int i = 0;
		// i starts at 0, so this loop is skipped and the first SE37 plays at once. The second SE37
		// plays after 17 more yielded frames.
		while (i < 0) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE37);
		while (i < 17) {
			++i;
			yield return null;
			if (!this.isPlaying) {
				this.isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE37);

		this.isSEInvoked = false;
		yield break;
	}

	public override void cleanupSA() {
		base.cleanupSA();

		theChara.PManager.StopSAParticle(ThisSANumber, 0);
		theChara.PManager.StopSAParticle(ThisSANumber, 1);
	}

	public override void OnFrame() {
		theChara.IsCanceledSpecial = false;

		CheckDamagedFromEnemyBeforeSA();
		CheckDamagedFromBulletBeforeSA();
		// When knockback is detected, the frame ends here and no hits are applied.
		if (this.CheckDamagedKnockBack()) {
			return;
		}
		
		theChara.SetAttackPartsToSAEffect();
		// The callback runs the hit pass: enemies first, then bullets, then objects.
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
				// Marks the enemy under the same source name that the combatable check above
				// tested.
				es.SetSpecialAttackedFlags(AttackingPartsField.SourceName);
				es.SetDamagedBlowRatio(1.5f);// fix damage blow

				es.DecreaseHPWithBlowPower((int)combatResult.ResultDamageToEnemy);
				v.Set(es.transform.position.x, es.transform.position.y);
				// Plays particle slot 0 at the hit enemy's position, once for each enemy hit.
				theChara.PManager.PlaySAParticle(ThisSANumber, 0, v);
				PostProcessDamageToEnemy(es, combatResult);
			});
			this.AttackToBullet();
			this.AttackToObjects();
		});
	}
}
