/// <summary>
/// ショップ・メッセージのリストの項目の種類です（ShopItemDataEntry.EntryType）。
/// </summary>
public enum ShopItemDataKind
{
	ShopItem,
	ShopMoney,
	Message,
}
