/// <summary>
/// キャラ(MovingChara)に登録して、キャラに起きたことを受け取るもの (チュートリアルの判定など)
/// </summary>
public interface MovingCharEvents
{
	/// <summary>特殊攻撃で敵を倒した</summary>
	void OnBeatedBySpecialAction(MovingChara mc, EnemyScript es);

	/// <summary>敵の攻撃をガードした</summary>
	void OnCharaGuarded(MovingChara mc, EnemyScript es);
}
