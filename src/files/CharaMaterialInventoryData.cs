
// キャラ素材の所持データ (WaitingScene の MaterialDataFormat = Dictionary<int, CharaMaterialInventoryData> の値)
public class CharaMaterialInventoryData
{
}
