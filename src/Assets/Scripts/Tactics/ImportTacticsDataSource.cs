/*
 * Converts master tactics entries into TacticsDataEntry rows for the list, adding flags computed
 * from the player's caravan level and gold.
 */
using System.Collections.Generic;

public class ImportTacticsDataSource : TacticsDataSource {
	public ImportTacticsDataSource(){
	}
	public void ImportData(List<TacticsEntriesMaster.TacticsEntry> source
	                       		, int currentCaravanLv, int currentGold)
	{
		// before is the previous element of the list as passed in, so CanDevelop depends on that
		// list's order.
		TacticsEntriesMaster.TacticsEntry before = null;
		foreach (var entry in source){
			TacticsDataEntry dat = new TacticsDataEntry();
			dat.TacticsId = entry.TacticsEntryId;
			dat.TacticsName = entry.TacticsName;
			dat.Description = entry.Description;
			dat.CostCoin = entry.CostCoin;
			dat.CaravanLevel = entry.CaravanLevel;
			dat.Minutes = entry.Minutes;
			dat.RewardId = entry.RewardId;
			dat.RewardText = entry.RewardText;
			dat.RewardName = entry.RewardName;
			dat.RewardContents = entry.RewardContents;
			dat.RewardAmount = entry.RewardAmounts;
			dat.Group = entry.Group;
			dat.GroupName = entry.GroupName;
			// Example with all levels met: for [X developed, Y not, Z], X is true by level alone,
			// Y is true because X is developed, and Z is false because Y is not developed.
			if(before != null){
				dat.CanDevelop = entry.CaravanLevel <= currentCaravanLv
					&& before.IsDeveloped;
			}
			else {
				dat.CanDevelop = entry.CaravanLevel <= currentCaravanLv;
			}
			// The cost check is inclusive, so gold exactly equal to the cost is enough.
			dat.EnoughCost = currentGold >= entry.CostCoin;
			dat.EnoughCaravanLevel = currentCaravanLv >= entry.CaravanLevel;
			dat.isDeveloped = entry.IsDeveloped;
			before = entry;
			Add (dat);
		}
	}
}
