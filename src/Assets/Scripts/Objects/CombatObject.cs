using System.Collections.Generic;

/// <summary>
/// 当たり判定を持つもの: 攻撃判定パーツと防御判定パーツを返す (LssProc.CombatHitTest)
/// </summary>
public interface CombatObject
{
	IEnumerable<AttackingParts> GetAttackHitTests();
	IEnumerable<DefencingParts> GetDefenceHitTests();
}
