/*
 * Holds one possessed item's count, id and Kigen, and looks up the item's master entry by id at
 * construction.
 */
using System;

public class PossessionItemData {
	public int Kosuu;
	public int ItemId;
	public bool HasKigen;
	public ComsumableItemMaster.ComsumableItemEntry relatedMasterData;

	public DateTime Kigen = DateTime.MaxValue;
	public PossessionItemData (int kosuu,int itemId,bool hasKigen, DateTime kigen){
		this.relatedMasterData = ComsumableItemMaster.GetItemById(itemId);
		this.Kosuu = kosuu;
		this.Kigen = kigen;
		this.ItemId = itemId;
		this.HasKigen = hasKigen;
	}
}
