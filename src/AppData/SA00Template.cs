/*
 * Default special attack for any id the factory does not map. Each frame it lets enemies and
 * bullets hit the character and stops if that set knockback. It then damages every overlapping
 * enemy that accepts special attacks, with a fixed 1.5 blow ratio, and hits bullets and static
 * objects in range.
 */
using UnityEngine;

public class SA00Template : SAProcessBase
{
	public SA00Template()
	{
	}

	public override int GetSAOrder {
		get {
			return 0;
		}
	}

	public override void OnFrame() {

		theChara.IsCanceledSpecial = false;

		// 受けのチェック
		CheckDamagedFromEnemyBeforeSA ();
		CheckDamagedFromBulletBeforeSA ();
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
						es.SetDamagedBlowRatio (1.5f);

						es.DecreaseHPWithBlowPower ((int)ws.ResultDamageToEnemy);

						this.PostProcessDamageToEnemy (es, ws);
					}
				}
			});

			AttackToBullet ();
			AttackToObjects ();
		});
	}
}
