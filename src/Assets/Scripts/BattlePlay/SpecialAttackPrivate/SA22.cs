/*
 * Runs one special attack that boosts the character's maximum walk speed and then decays it every
 * frame, while the attack parts damage enemies, bullets and objects they touch. beforePlaySA
 * applies the boost and starts two coroutines on the character: one times a sound, and one makes a
 * particle follow the sprite's effect part. OnFrame decays the speed and resolves hits. cleanupSA
 * stops the particle and hands back the reciprocal of the total speed factor. Both coroutines stop
 * early once isPlaying turns false.
 */
using System.Collections;
using UnityEngine;

public class SA22 : SAProcessBase
{
	private const float redrat = 0.94406086f;
	private int frameCounter;
	private float totalAccel;
	private bool isSEInvoked;

	private bool isParticleInvoked;

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackDark, info.ParametersMinus100[1]);
		ws.PreparedCriticalPercent = info.ParametersMinus100[2];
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
		isParticleInvoked = false;
		frameCounter = 0;
		totalAccel = 0f;
	}

	public override void beforePlaySA()
	{
		theChara.ModifyMaxWalkSpeed(10f);
		// totalAccel tracks the product of every factor passed to ModifyMaxWalkSpeed during this
		// play, starting at 10.
		totalAccel = 10f;
		theChara.SetMaxSpeed();
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}

	private IEnumerator particleWaitProc()
	{
		// This guard lets only one particle coroutine run at a time; every exit path clears it so
		// a later play can start another.
		if (isParticleInvoked)
		{
			yield break;
		}
		isParticleInvoked = true;
		// Polls once per frame until the effect part becomes active, then plays particle 0 once at
		// the centre of that part.
		while (true)
		{
			if (!isPlaying)
			{
				isParticleInvoked = false;
				yield break;
			}
			if (theChara.AttackSprite.IsPartActive("effect"))
			{
				Vector2 efp = theChara.AttackSprite.GetCenterOfPart("effect");
				theChara.PManager.PlaySAParticle(ThisSANumber, 0, efp);
				break;
			}
			yield return null;
		}
		// Moves the particle to the part's centre each frame while the part stays active, then
		// stops it.
		while (theChara.AttackSprite.IsPartActive("effect"))
		{
			if (!isPlaying)
			{
				isParticleInvoked = false;
				yield break;
			}
			Vector2 efp = theChara.AttackSprite.GetCenterOfPart("effect");
			theChara.PManager.MoveSAParticleByFrame(ThisSANumber, 0, efp);
			yield return null;
		}
		theChara.PManager.StopPauseSAParticle(ThisSANumber, 0);
		isParticleInvoked = false;
	}

	public override void cleanupSA()
	{
		base.cleanupSA();
		theChara.PManager.StopPauseSAParticle(ThisSANumber, 0);
		// Passing 1 / totalAccel makes all speed factors from this play multiply out to 1; after
		// two frames that is 1 / 8.9125.
		theChara.ModifyMaxWalkSpeed(1f / totalAccel);
	}

	private IEnumerator SEWaitProc()
	{
		if (isSEInvoked)
		{
			yield break;
		}
		isSEInvoked = true;
		int i = 0;
		// Counts six frames, checking isPlaying after each yield, before the sound plays.
		while (i < 6)
		{
			i++;
			yield return null;
			if (!isPlaying)
			{
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE22);
		isSEInvoked = false;
	}

	public override void OnFrame()
	{
		frameCounter++;
		theChara.ModifyMaxWalkSpeed(0.94406086f);
		// With a start of 10, one frame leaves totalAccel at 9.4406086 and two frames leave it at
		// about 8.9125.
		totalAccel *= 0.94406086f;
		theChara.SetMaxSpeed();
		theChara.IsCanceledSpecial = false;
		CheckDamagedFromEnemyBeforeSA();
		CheckDamagedFromBulletBeforeSA();
		// On a knockback the frame ends before hit resolution, so no damage is dealt that frame.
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
					// The cast to int truncates the fractional part of the computed damage.
					es.DecreaseHPWithBlowPower((int)combatWorkspace.ResultDamageToEnemy);
					PostProcessDamageToEnemyWithAttrEffect(es, combatWorkspace);
				}
			});
			AttackToBullet();
			AttackToObjects();
		});
	}
}
