using System;

/// <summary>
/// 装備アイテム（武器・盾・アクセサリ・木の宝箱）の共通インターフェースです。
/// ドロップ、宝箱、リザルト、装備画面はこの型を通してアイテムを扱います。
/// </summary>
public interface ItemBaseInterface : ServerItemInfo, HCServerProvidedItem, ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry, ItemBoxGradeEntry, ItemDropReservedEntry, HoneycombObjectBase
{
	/// アイテムマスタ(ItemsMaster)上のアイテムID
	int AbstractItemId { get; }

	/// サーバーが予約したドロップの元データ（ないときはnull）
	BCEDFixedEntry OriginalData { get; set; }
}
