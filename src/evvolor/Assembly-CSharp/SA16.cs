/*
 * Defines a water-attribute special attack that also raises the critical damage ratio from
 * parameter 2. On start, one coroutine plays SE28 at once and SE40 after 22 more frames. The other
 * waits until the animation passes frame 10, then starts particle slot 0 at the sprite's effect
 * part. It moves the particle to follow that part each frame through frame 26 and then stops it.
 * cleanupSA also stops the same slot.
 */
using UnityEngine;
using System.Collections;

public class SA16 : SAProcessBase 
{
	private bool isSEInvoked;
	private bool isParticleInvoked;
	
	private Vector2 v = Vector2.zero;
	
	public SA16()
	{
	}
	
	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackWater, info.ParametersMinus100[1]);
		// Index 2 is read through ParametersMinus100Ratio, unlike indices 0 and 1.
		ws.CriticalDamageRatioBonus = info.ParametersMinus100Ratio[2];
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
		if (isParticleInvoked) yield break;
		isParticleInvoked = true;
		
		while (theChara.AttackSprite.AnimFrame <= 10f) { 
			yield return null;
			if (!isPlaying) {
				isParticleInvoked = false;
				yield break;
			}
		}
		
		v = theChara.AttackSprite.GetCenterOfPart("effect");
		theChara.PManager.PlaySAParticle(ThisSANumber, 0, v);
		
		// Each pass re-reads the effect part and moves the particle before yielding. This keeps
		// the particle on that part until AnimFrame goes past 26, or until isPlaying goes false,
		// which leaves the particle for cleanupSA to stop.
		while (theChara.AttackSprite.AnimFrame <= 26f) {
			v = theChara.AttackSprite.GetCenterOfPart("effect");
			theChara.PManager.MoveSAParticleByFrame(ThisSANumber, 0, v);
			
			yield return null;
			if (!isPlaying) {
				isParticleInvoked = false;
				yield break;
			}
		}
		theChara.PManager.StopSAParticle(ThisSANumber, 0);
		
		isParticleInvoked = false;
	}
	
	IEnumerator SEWaitProc()
	{
		if (isSEInvoked) yield break;
		isSEInvoked = true;
		
		int i = 0;
		// i starts at 0, so this wait is skipped and SE28 plays during beforePlaySA.
		while (i < 0) {
			++i;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE28);
		
		// i continues from 0, so 22 yields pass between the two sounds, each followed by an
		// isPlaying check.
		while (i < 22) {
			++i;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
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
				PostProcessDamageToEnemyWithAttrEffect(es, cw);
			} );
			AttackToBullet();
			AttackToObjects();
		} );
	}
}
