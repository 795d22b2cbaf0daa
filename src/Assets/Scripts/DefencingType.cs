/// <summary>
/// 防御（被弾）判定の形です（DefencingParts）。
/// </summary>
public enum DefencingType
{
	Field,
}
