/*
 * Runs one special attack with no particles: it plays SE56 at once and again 56 frames later, and
 * each frame resolves hits on enemies, bullets and objects unless a knockback occurs. Its damage
 * ratio and guard-ignore bonus come from the skill parameters.
 */
using System.Collections;

public class SA26 : SAProcessBase
{
	private bool isSEInvoked;

	public override void Reset()
	{
		isSEInvoked = false;
	}

	public override void beforePlaySA()
	{
		theChara.StartCoroutine(SEWaitProc());
	}

	public override int GetSAOrder
	{
		get
		{
			return 1;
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
		// The first play is immediate; the second comes after 56 yields, provided isPlaying stays
		// true throughout.
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE56);
		while (i < 56)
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

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		// Takes the raw Parameters[1] rather than a ratio or minus-100 form.
		ws.IgnoreGuardPercentBonus = info.Parameters[1];
	}

	public override void cleanupSA()
	{
		base.cleanupSA();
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
