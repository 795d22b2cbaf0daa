/*
 * Runs one special attack: it loads a damage ratio, a dark-attack bonus and a guard-ignore bonus
 * into the workspace. On start it launches two coroutines that time a particle and two sound
 * effects against the attack animation, while OnFrame resolves hits against every enemy the stage
 * reports. The two bool flags are shared by the coroutines and Reset, and they keep each coroutine
 * from running twice at once. A coroutine that sees isPlaying turn false clears its flag and
 * stops, and cleanupSA stops particle slot 0.
 */
using UnityEngine;
using System.Collections;

public class SA12 : SAProcessBase 
{
	private bool isSEInvoked;
	private bool isParticleInvoked;
	
	public SA12()
	{
	}
	
	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		// Entries 0, 1 and 2 of the info's parameter arrays feed the damage ratio, the dark bonus
		// and the guard-ignore bonus, in that order.
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackDark, info.ParametersMinus100[1]);
		ws.IgnoreGuardPercentBonus = info.Parameters[2];
	}
	
	public override int GetSAOrder
	{
		get { return 2; }
	}

	public override void Reset()
	{
		isSEInvoked = false;
		isParticleInvoked = false;
	}
	
	public override void beforePlaySA()
	{
		theChara.StartCoroutine(SEWaitProc());
		theChara.StartCoroutine(particleWaitProc());
	}
	
	IEnumerator particleWaitProc()
	{
		// A second start while one run is still waiting returns at once, so the particle plays
		// once per run.
		if (isParticleInvoked) yield break;
		isParticleInvoked = true;
		// Frame 12 itself still waits, so the particle plays on the first resume where AnimFrame
		// is above 12.
		while (theChara.AttackSprite.AnimFrame <= 12f) {
			yield return null;
			if (!isPlaying) {
				isParticleInvoked = false;
				yield break;
			}
		}
		theChara.PManager.PlaySAParticle(ThisSANumber, 0);
		isParticleInvoked = false;
	}
	
	IEnumerator SEWaitProc()
	{
		if (isSEInvoked) yield break;
		isSEInvoked = true;
		
		// The coroutine yields 12 times and checks isPlaying after each yield before SE40 plays.
		// Then i runs on to 16, so SE39 follows 4 frames later.
		int i = 0;
		while (i < 12) {
			++i;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE40);
		
		while (i < 16) {
			++i;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE39);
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
			return;
		
		theChara.SetAttackPartsToSAEffect();
		
		theChara.SetSpecialAttacking(() => {
			theStage.ForEachEnemies((es) => {
				if (!LssProc.CombatHitTest(theChara, es))
					return;
				if (!es.IsSpecialAttackCombatable)
					return;
				
				CombatJudgement.CombatWorkspace cw = CombatJudgement.ProcessSpecialAttack(
					theStage.GetLocalDocuments(),
					theChara, es, theStage,
					ppwSA);
				es.SetSpecialAttackedFlags();
				es.SetDamagedBlowRatio(1.5f);
				es.DecreaseHPWithBlowPower((int)cw.ResultDamageToEnemy);
				PostProcessDamageToEnemyWithAttrEffect(es, cw);
			} );
			AttackToBullet();
			AttackToObjects();
		} );
	}
}
