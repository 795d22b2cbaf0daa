/*
 * Runs one special attack that adds a wood-attribute bonus and guard-ignore to the damage, plays
 * particle 0 once at the start, and plays two sounds 35 frames apart. OnFrame resolves hits after
 * the damage and knockback checks, and cleanupSA stops the particle.
 */
using System.Collections;

public class SA27 : SAProcessBase
{
	private bool isParticleInvoked;
	private bool isSEInvoked;

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		// ParametersMinus100[1] feeds the wood bonus, and the raw Parameters[2] feeds the
		// guard-ignore bonus.
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackWood, info.ParametersMinus100[1]);
		ws.IgnoreGuardPercentBonus = info.Parameters[2];
	}

	public override int GetSAOrder
	{
		get
		{
			return 3;
		}
	}

	public override void Reset()
	{
		// Only the particle flag is cleared here; SEWaitProc clears its own flag when it finishes
		// or stops.
		isParticleInvoked = false;
	}

	public override void beforePlaySA()
	{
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
		// When not playing, this resets the flag and exits; otherwise particle 0 plays on the
		// first call after Reset and is skipped on later calls.
		if (!isPlaying)
		{
			isParticleInvoked = false;
			yield break;
		}
		while (!isParticleInvoked)
		{
			theChara.PManager.PlaySAParticle(ThisSANumber, 0);
			isParticleInvoked = true;
			yield break;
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
		// SE28 plays at once, and SE29 follows after 35 frames unless isPlaying turns false first.
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE28);
		while (i < 35)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE29);
		isSEInvoked = false;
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
