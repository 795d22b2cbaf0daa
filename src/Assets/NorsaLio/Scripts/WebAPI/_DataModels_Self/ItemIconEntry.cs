/// <summary>
/// アイコンを表示できるアイテムです。
/// </summary>
public interface ItemIconEntry
{
	string ItemIconAssetBundlePath { get; }
	int ItemIconGrade { get; }
}
