/// <summary>
/// 装備の属性（アクティブ属性）です。
/// 武器の属性は属性表(ActiveAttrs)のIDそのまま、防具の属性はID + 1000 です。
/// </summary>
public enum HSActiveAttrType
{
	None = -1,

	// 武器: 属性攻撃
	AttackFire = 1,
	AttackWater = 2,
	AttackWood = 3,
	AttackLight = 4,
	AttackDark = 5,
	// 武器: キラー（竜・魔・不死・飛行）
	AttackDragon = 6,
	AttackMagical = 7,
	AttackUndead = 8,
	AttackFlying = 9,
	AttackMech = 10,
	AttackBeast = 11,
	AttackHeavy = 12,
	// 武器: その他
	Critable = 13,
	SPD = 14,

	// 防具: 属性耐性
	RegFire = 1001,
	RegWater = 1002,
	RegWood = 1003,
	RegLight = 1004,
	RegDark = 1005,
	// 防具: その他
	RegQuick = 1006,
	SPDRate = 1007,
}
