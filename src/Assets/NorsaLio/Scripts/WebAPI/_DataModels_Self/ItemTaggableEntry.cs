/// <summary>
/// お気に入りロックなど、タグを付けられるアイテムです。
/// </summary>
public interface ItemTaggableEntry
{
	bool IsFavoriteLock { get; set; }
}
