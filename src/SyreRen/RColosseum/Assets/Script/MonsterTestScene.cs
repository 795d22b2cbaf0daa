/// <summary>
/// モンスターテストのシーン(MonsterTestScene、デバッグメニューのサンドボックス)のルートスクリプトです。
/// ダンジョンのステージをモンスターテストのモードで動かします。
/// </summary>
public class MonsterTestScene : StageDemoMaster
{
	protected override bool IsMonsterTest
	{
		get
		{
			return true;
		}
	}
}
