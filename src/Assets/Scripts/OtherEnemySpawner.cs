/// <summary>
/// 他の敵を生み出す敵: ステージが生み出される敵のプレハブも予め登録する
/// </summary>
public interface OtherEnemySpawner
{
	HSDEnemyType[] Spanwns { get; }
}
