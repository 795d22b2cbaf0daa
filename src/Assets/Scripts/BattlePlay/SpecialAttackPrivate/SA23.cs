/*
 * Runs one special attack that starts a sound and a particle on timers keyed to frames and
 * animation, then resolves hits every frame. beforePlaySA sets maximum speed and starts both
 * coroutines on the character. OnFrame checks for incoming damage first and deals damage only when
 * no knockback occurred. cleanupSA stops particle 0.
 */
using System.Collections;
using UnityEngine;

public class SA23 : SAProcessBase
{
	private int frameCounter;
	private bool isParticleInvoked;
	private bool isSEInvoked;

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackDark, info.ParametersMinus100[1]);
	}

	public override void Reset()
	{
		isParticleInvoked = false;
		frameCounter = 0;
	}

	public override int GetSAOrder
	{
		get
		{
			return 3;
		}
	}

	public override void beforePlaySA()
	{
		theChara.SetMaxSpeed();
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}

	public override void cleanupSA()
	{
		base.cleanupSA();
		theChara.PManager.StopSAParticle(ThisSANumber, 0);
	}

	private IEnumerator particleWaitProc()
	{
		// isPlaying is checked only once here; after that the loop waits on the animation frame
		// alone.
		if (!isPlaying)
		{
			isParticleInvoked = false;
			yield break;
		}
		// Particle 0 plays once, on the first frame where AnimFrame reaches 22. The flag then
		// stays true until Reset, so later calls skip the loop.
		while (!isParticleInvoked)
		{
			if (theChara.AttackSprite.AnimFrame >= 22f)
			{
				theChara.PManager.PlaySAParticle(ThisSANumber, 0);
				isParticleInvoked = true;
				yield break;
			}
			yield return null;
		}
	}

	private IEnumerator SEWaitProc()
	{
		if (isSEInvoked)
		{
			yield break;
		}
		isSEInvoked = true;
		int i = 0;
		// Waits 18 frames, stopping if the attack ends in between, then plays SE30.
		while (i < 18)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE30);
		isSEInvoked = false;
	}

	public override void OnFrame()
	{
		frameCounter++;
		Debug.Log(frameCounter);
		theChara.IsCanceledSpecial = false;
		CheckDamagedFromEnemyBeforeSA();
		CheckDamagedFromBulletBeforeSA();
		// A knockback ends the frame before any hit is resolved.
		if (CheckDamagedKnockBack())
		{
			return;
		}
		theChara.SetAttackPartsToSAEffect();
		theChara.SetSpecialAttacking(delegate
		{
			theStage.ForEachEnemies(delegate(EnemyScript es)
			{
				if (LssProc.CombatHitTest(theChara, es) && es.IsSpecialAttackCombatable)
				{
					CombatJudgement.CombatWorkspace combatWorkspace = CombatJudgement.ProcessSpecialAttack(theStage.GetLocalDocuments(), theChara, es, theStage, ppwSA);
					es.SetSpecialAttackedFlags();
					es.SetDamagedBlowRatio(1.5f);
					es.DecreaseHPWithBlowPower((int)combatWorkspace.ResultDamageToEnemy);
					PostProcessDamageToEnemyWithAttrEffect(es, combatWorkspace);
				}
			});
			AttackToBullet();
			AttackToObjects();
		});
	}
}
