/*
 * Defines a dark-attribute special attack that sets a damage ratio and a dark bonus. It plays its
 * particle and one sound effect as soon as it starts, and in OnFrame it damages each enemy that is
 * hit. Hits finish through PostProcessDamageToEnemy rather than the attribute-effect variant.
 */
using UnityEngine;
using System.Collections;

public class SA14 : SAProcessBase 
{
	private bool isSEInvoked;
	private bool isParticleInvoked;
	
	public SA14()
	{
	}
	
	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackDark, info.ParametersMinus100[1]);
	}
	
	public override int GetSAOrder
	{
		get { return 3; }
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
		// isPlaying is checked before the particle guard. If the special has stopped, the flag is
		// cleared so a later start can play the particle again.
		if (!isPlaying) {
			isParticleInvoked = false;
			yield break;
		}		
		// The loop body runs at most once: it plays slot 0, marks the flag and ends. The flag
		// stays true until Reset clears it, so further starts in the same run skip the particle.
		while (!isParticleInvoked) {
			theChara.PManager.PlaySAParticle(ThisSANumber, 0);
			isParticleInvoked = true;
			yield break;
		}
	}
	
	IEnumerator SEWaitProc()
	{
		if (isSEInvoked) yield break;
		isSEInvoked = true;
		
		int i = 0;
		while (i < 0) {
			++i;
			yield return null;
		}
		// No yield comes before this check, so SE40 plays during beforePlaySA if the special is
		// playing.
		if (!isPlaying) {
			isSEInvoked = false;
			yield break;
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE40);
		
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
				PostProcessDamageToEnemy(es, cw);
			} );
			AttackToBullet();
			AttackToObjects();
		} );
	}
}
