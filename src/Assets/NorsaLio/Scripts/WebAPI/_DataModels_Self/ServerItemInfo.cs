/// <summary>
/// サーバー側のアイテム番号を持つアイテムです。
/// </summary>
public interface ServerItemInfo
{
	int ServerItemIndex { get; }
}
