/// <summary>
/// 攻撃判定の形です（AttackingParts）。
/// </summary>
public enum AttackingType
{
	None,
	Field,
	Point,
}
