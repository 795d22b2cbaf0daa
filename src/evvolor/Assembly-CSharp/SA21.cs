/*
 * Defines a dragon-attribute special attack that uses two particle slots. The sound coroutine
 * plays SE28 at once, SE28 again after 10 frames and SE29 after 37. The particle coroutine waits
 * until animation frame 37, starts slot 1 at the sprite's effect part and moves it with that part
 * through frame 59, then stops it. Slot 0 is played from OnFrame on hits, and cleanupSA stops both
 * slots.
 */
using UnityEngine;
using System.Collections;

public class SA21 : SAProcessBase 
{
	private bool isSEInvoked;
	private bool isParticleInvoked;
	
	private Vector2 v = Vector2.zero;
	
	public SA21()
	{
	}
	
	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace(ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.Set1stAttrPercentBonusForSA(HSActiveAttrType.AttackDragon, info.ParametersMinus100[1]);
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

	public override void cleanupSA()
	{
		base.cleanupSA();
		theChara.PManager.StopSAParticle(ThisSANumber, 0);
		// particleWaitProc stops slot 1 itself when it finishes, but it exits without stopping it
		// when isPlaying goes false.
		theChara.PManager.StopSAParticle(ThisSANumber, 1);
	}
	
	IEnumerator particleWaitProc()
	{
		if (isParticleInvoked) yield break;
		isParticleInvoked = true;
		// This uses < 37, so unlike the <= waits it resumes as soon as AnimFrame reaches 37.
		while (theChara.AttackSprite.AnimFrame < 37f) {
			yield return null;
			if (!isPlaying) {
				isParticleInvoked = false;
				yield break;
			}
		}
		Vector2 efp = theChara.AttackSprite.GetCenterOfPart("effect");
		theChara.PManager.PlaySAParticle(ThisSANumber, 1, efp);
		
		while (theChara.AttackSprite.AnimFrame <= 59f) {
			efp = theChara.AttackSprite.GetCenterOfPart("effect");
			theChara.PManager.MoveSAParticleByFrame(ThisSANumber, 1, efp);
			
			yield return null;
			if (!isPlaying) {
				isParticleInvoked = false;
				yield break;
			}		
		}
		theChara.PManager.StopSAParticle(ThisSANumber, 1);
		
		isParticleInvoked = false;
	}
	
	IEnumerator SEWaitProc()
	{
		if (isSEInvoked) yield break;
		isSEInvoked = true;
		// The first sound plays before any yield, inside beforePlaySA.
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE28);
		
		int i = 0;
		while (i < 10) {
			++i;
			yield return null;
			if (!isPlaying) {
				isSEInvoked = false;
				yield break;
			}
		}
		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE28);
		
		// i continues from 10, so 27 more frames pass before SE29, which lands 37 frames after the
		// start.
		while (i < 37) {
			++i;
			yield return null;
			if (!isPlaying) {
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
				// This block does not set isParticleInvoked, which particleWaitProc holds true
				// from its start until it finishes or aborts. A hit outside that span plays slot 0
				// each time.
				if (!isParticleInvoked) {
					// The y term reduces to wmlt.y, so the point is 24 past wmrb.x at wmlt.y.
					v.Set(AttackingPartsField.wmrb.x + 24f, AttackingPartsField.wmrb.y - (AttackingPartsField.wmrb.y - AttackingPartsField.wmlt.y));
					theChara.PManager.PlaySAParticle(ThisSANumber, 0, v);
				}
				PostProcessDamageToEnemy(es, cw);
			} );
			AttackToBullet();
			AttackToObjects();
		} );
	}
}
