/// <summary>
/// ステージ上でSsSpriteを持つもの: ポーズ時にスプライトのアニメを止める/再開する
/// </summary>
public interface WithSsSprites
{
	void SetAllSpritesToPause(bool pause);
}
