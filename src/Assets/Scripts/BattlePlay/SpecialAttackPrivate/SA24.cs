/*
 * Runs one special attack that multiplies the character's maximum walk speed by 5.77 and then
 * decays it every frame, with extra damage when a hammer is equipped. beforePlaySA applies the
 * boost, plays the sound at once and starts particle 0. OnFrame decays the speed and, for each
 * enemy hit, also plays particle 1 at that enemy. cleanupSA stops both particle slots and passes
 * the reciprocal of the total speed factor.
 */
using System.Collections;
using UnityEngine;

public class SA24 : SAProcessBase
{
	private const float MaxSpeed = 5.77f;

	private const float redrat = 0.94406086f;

	private int frameCounter;

	private float totalAccel;
	private bool isSEInvoked;

	private bool isParticleInvoked;

	private Vector2 v = Vector2.zero;

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		HSDLocalDocuments localDocuments = theStage.GetLocalDocuments();
		// Reads the item class of the current character's first equip through BCEquipCache; a
		// hammer multiplies the ratio again, e.g. ratios 2.0 and 1.5 give 3.0.
		if (ItemsMaster.GetEntry(localDocuments.BCEquipCache[localDocuments.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "hammer")
		{
			ws.SADamageRatio *= info.ParametersRatio[1];
		}
	}

	public override int GetSAOrder
	{
		get
		{
			return 1;
		}
	}

	public override void Reset()
	{
		frameCounter = 0;
		totalAccel = 0f;
	}

	public override void beforePlaySA()
	{
		theChara.ModifyMaxWalkSpeed(5.77f);
		// totalAccel tracks the product of the speed factors; after one frame it is 5.77 ×
		// 0.94406086 ≈ 5.4472.
		totalAccel = 5.77f;
		theChara.SetMaxSpeed();
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}

	public override void cleanupSA()
	{
		base.cleanupSA();
		theChara.PManager.StopPauseSAParticle(ThisSANumber, 0);
		theChara.PManager.StopPauseSAParticle(ThisSANumber, 1);
		// The reciprocal makes all speed factors from this play multiply out to 1.
		theChara.ModifyMaxWalkSpeed(1f / totalAccel);
	}

	private IEnumerator particleWaitProc()
	{
		if (!isPlaying)
		{
			isParticleInvoked = false;
			yield break;
		}
		// The body runs once: it plays particle 0 and sets the flag, which ends the loop. After
		// one frame's yield the flag is cleared again.
		while (!isParticleInvoked)
		{
			theChara.PManager.PlaySAParticle(ThisSANumber, 0);
			isParticleInvoked = true;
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
		// The flag is set and cleared within the same step, so the sound plays on every call.
		isSEInvoked = true;
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE50);
		isSEInvoked = false;
	}

	public override void OnFrame()
	{
		frameCounter++;
		theChara.ModifyMaxWalkSpeed(0.94406086f);
		totalAccel *= 0.94406086f;
		theChara.SetMaxSpeed();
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
					// v is reused for each hit and takes only the enemy's x and y, so particle 1
					// appears at each enemy struck that frame.
					v.Set(es.transform.position.x, es.transform.position.y);
					theChara.PManager.PlaySAParticle(ThisSANumber, 1, v);
					PostProcessDamageToEnemyWithAttrEffect(es, combatWorkspace);
				}
			});
			AttackToBullet();
			AttackToObjects();
		});
	}
}
