/// <summary>
/// ステージがプールから出す小物の種類です。
/// </summary>
public enum StuffType
{
	FloatingText,
	GuardEffect,
	HitEffect,
	SmallHitEffect,
	Treasure,
	DamageDigits,
}
