/*
 * Runs a special attack skill with order 2. Each frame it first checks whether the character was
 * hit and stops on knockback; otherwise it damages and knocks back each combatable enemy it
 * touches, then attacks bullets and objects. Before the attack, a coroutine plays one sound
 * effect.
 */
using UnityEngine;
using System.Collections;

public class SA02 : SAProcessBase
{
	private bool isSEInvoked = false;
	private float pushRatio;

	public override void Reset()
	{
		isSEInvoked = false;
	}

	public override int GetSAOrder {
		get {
			return 2;
		}
	}

	protected override void PrepareSAWorkspace(PreProcessWorkspace ws, AwakeSkillMaster.SAInfo info)
	{
		base.PrepareSAWorkspace (ws, info);
		ws.SADamageRatio = info.ParametersRatio[0];
		ws.SuppressDealBadStatus = true;
		// Knockback strength grows as the square root of the second parameter, e.g. 1.25 gives
		// sqrt(1.0) = 1.0.
		pushRatio = Mathf.Sqrt (info.ParametersRatio [1] * 0.8f);
	}

	public override void beforePlaySA()
	{
		theChara.StartCoroutine (SEWaitProc ());
	}

	IEnumerator SEWaitProc()
	{
		// The flag stops overlapping sound coroutines, and Reset clears it.
		if (isSEInvoked)
			yield break;

		isSEInvoked = true;

		// When the skill is not playing, the flag is cleared and no sound plays.
		if(!isPlaying)
		{
			isSEInvoked = false;
			yield break;
		}

		HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE20);
		isSEInvoked = false;
	}


	public override void OnFrame() {

		theChara.IsCanceledSpecial = false;

		// 受けのチェック
		CheckDamagedFromEnemyBeforeSA ();
		CheckDamagedFromBulletBeforeSA ();
		// A knockback ends this frame before any attack runs.
		if(CheckDamagedKnockBack ())
			return;

		// 橙処理
		theChara.SetAttackPartsToSAEffect ();
		theChara.SetSpecialAttacking(() => {
			// 敵にダメージを与えられるかどうか

			theStage.ForEachEnemies ((EnemyScript es) => {
				if (LssProc.CombatHitTest (theChara, es)) {
					if (es.IsSpecialAttackCombatable) {
						CombatJudgement.CombatWorkspace ws = CombatJudgement.ProcessSpecialAttack (theStage.GetLocalDocuments (), theChara, es, theStage, this.ppwSA);
						es.SetSpecialAttackedFlags ();
						// With pushRatio 1.0, the blow ratio is 1.5.
						es.SetDamagedBlowRatio (1.5f * pushRatio);

						es.DecreaseHPWithBlowPower ((int)ws.ResultDamageToEnemy);

						theStage.CreateSmallHitEffect (es.gameObject);
						theChara.PManager.PlayHitEffect (es.gameObject.transform.position);

						this.PostProcessDamageToEnemy (es, ws);
					}
				}
			});

			AttackToBullet ();
			AttackToObjects ();
		});
	}
}
