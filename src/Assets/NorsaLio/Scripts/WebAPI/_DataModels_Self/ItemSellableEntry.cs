/// <summary>
/// 売却できるアイテムです。
/// </summary>
public interface ItemSellableEntry
{
	int MoneyForSell { get; }
}
