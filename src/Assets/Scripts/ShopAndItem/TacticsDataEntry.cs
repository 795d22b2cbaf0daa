/*
 * Plain data rows for a tactics list, plus two list types that hand themselves to PrefabTableView
 * as their own DataSource.
 */
using System.Collections.Generic;
using UniRx;

/// <summary>
/// Keeps the master entry next to the copied fields.
/// </summary>
public class TacticsEntry : TacticsDataEntry
{
	public TacticsEntriesMaster.TacticsEntry OriginalEntry;
}

public class TacticsDataEntry {

	public string TacticsId;

	public string TacticsName;

	public string Description;

	public int CostCoin;
	public int CaravanLevel;
	public int Minutes;

	public string RewardId;
	public string RewardText;
	public string RewardName;
	public string RewardContents;
	public int RewardAmount;

	// データ上で分離されている情報
	public TacticsEntriesMaster.TacticsGroup Group;
	public string GroupName;

	public bool CanDevelop;

	// 条件
	public bool EnoughCost;
	public bool EnoughCaravanLevel;

	/// <summary>
	/// Starts false; nothing here sets it.
	/// </summary>
	public bool isDeveloped = false;

}

public class TacticsDataSource : List<TacticsDataEntry> , PrefabTableViewDataSource {

	/// <summary>
	/// Returns the list itself, so cells can cast it back to its list type.
	/// </summary>
	public object DataSource
	{
		get {
			return this;
		}
	}
}

public class TacticsGroupDataSource : List<TacticsEntriesMaster.TacticsGroup> , PrefabTableViewDataSource {

	public object DataSource
	{
		get {
			return this;
		}
	}
}
