/// <summary>
/// パッシブスキルのパラメータの表示の仕方の種類です（EquipDatabase）。
/// </summary>
public enum PassiveSkillParameterType
{
	Type1,
	Type2,
	Type3,
	Type4,
	Type5,
}
