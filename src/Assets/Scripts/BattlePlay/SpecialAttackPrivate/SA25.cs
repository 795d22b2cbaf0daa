/*
 * Runs one special attack that plays a repeating sound and places a particle at the character once
 * the effect part appears. Hits are checked per attacking part source rather than per enemy.
 * beforePlaySA starts both coroutines, OnFrame resolves hits after the damage and knockback
 * checks, and cleanupSA stops particle 0. Reset clears both guards so a new play can start fresh
 * coroutines.
 */
using System.Collections;
using UnityEngine;

public class SA25 : SAProcessBase
{ 
	private bool isSEInvoked;

	private bool isParticleInvoked;

	private Vector2 v = Vector2.zero;

	public override void Reset()
	{
		isSEInvoked = false;
		isParticleInvoked = false;
	}

	public override int GetSAOrder
	{
		get
		{
			return 3;
		}
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		// Same hammer rule as elsewhere: if the first equip's item class is "hammer",
		// ParametersRatio[1] multiplies the base ratio.
		ws.SADamageRatio = info.ParametersRatio[0];
		HSDLocalDocuments localDocuments = theStage.GetLocalDocuments();
		if (ItemsMaster.GetEntry(localDocuments.BCEquipCache[localDocuments.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "hammer")
		{
			ws.SADamageRatio *= info.ParametersRatio[1];
		}
	}

	public override void beforePlaySA()
	{
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}

	private IEnumerator particleWaitProc()
	{
		if (isParticleInvoked)
		{
			yield break;
		}
		isParticleInvoked = true;
		int i = 0;
		// Waits until the animation passes frame 1, leaving if the attack ends, then stops
		// particle 0 before replaying it.
		while (theChara.AttackSprite.AnimFrame <= 1f)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isParticleInvoked = false;
				yield break;
			}
		}
		theChara.PManager.StopSAParticle(ThisSANumber, 0);
		while (true)
		{
			if (!isPlaying)
			{
				isParticleInvoked = false;
				yield break;
			}
			Vector3 efp;
			// Plays particle 0 once at the character's own position on the first frame the effect
			// part is active, then the coroutine ends.
			if (theChara.AttackSprite.IsPartActive("effect"))
			{
				efp = theChara.transform.position;
				theChara.PManager.PlaySAParticle(ThisSANumber, 0, efp);
				break;
			}
			yield return null;
		}
		isParticleInvoked = false;
	}

	private IEnumerator SEWaitProc()
	{
		if (isSEInvoked)
		{
			yield break;
		}
		isSEInvoked = true;
		// Plays SE56 six times, at frames 5, 10, 15, 20, 25 and 30. i carries over between the
		// loops, so each wait is five frames, and any check of isPlaying that fails ends the
		// sequence.
		int i = 0;
		while (i < 5)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 10)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 15)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 20)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 25)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 30)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		isSEInvoked = false;
	}

	public override void cleanupSA()
	{
		base.cleanupSA();
		theChara.PManager.StopSAParticle(ThisSANumber, 0);
	}

	public override void OnFrame()
	{
		theChara.IsCanceledSpecial = false;
		CheckDamagedFromEnemyBeforeSA();
		CheckDamagedFromBulletBeforeSA();
		if (CheckDamagedKnockBack())
		{
			return;
		}
		theChara.SetAttackPartsToSAEffect();
		theChara.SetSpecialAttacking(delegate
		{
			theStage.ForEachEnemies(delegate(EnemyScript es)
			{
				// Combatability and the special-attacked flags are keyed by
				// AttackingPartsField.SourceName, so an enemy can be hit again by a different part
				// source.
				if (LssProc.CombatHitTest(theChara, es) && es.CheckSpecialAttackCombatable(AttackingPartsField.SourceName))
				{
					CombatJudgement.CombatWorkspace combatWorkspace = CombatJudgement.ProcessSpecialAttack(theStage.GetLocalDocuments(), theChara, es, theStage, ppwSA);
					es.SetSpecialAttackedFlags(AttackingPartsField.SourceName);
					es.SetDamagedBlowRatio(1.5f);
					es.DecreaseHPWithBlowPower((int)combatWorkspace.ResultDamageToEnemy);
					// Uses PostProcessDamageToEnemy rather than the AttrEffect variant used by the
					// sibling attacks; no attribute bonus is set in this class.
					PostProcessDamageToEnemy(es, combatWorkspace);
				}
			});
			AttackToBullet();
			AttackToObjects();
		});
	}
}
