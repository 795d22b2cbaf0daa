/// <summary>
/// 弾・敵に当たったときのキャラの状態
/// </summary>
public enum HSDCharaState
{
	Neutral,
	Attacking,
	Guard,
	JustGuard,
	Defenced,
	JustDefenced,
}
