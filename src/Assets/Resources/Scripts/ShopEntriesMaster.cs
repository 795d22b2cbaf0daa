/*
 * Reads shop rows from an asset and sorts them by their id prefix into mana stone entries, normal
 * entries, per-character entries, a single HP recovery entry and a medal list, all held on a
 * static instance. Later calls look up character prices through the "chara_NNN" id format, and
 * RemoveAdRemoveItem removes the "item_d" entries after loading.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class ShopEntriesMaster {
	public static ShopEntriesMaster TheInstance;
	public List<ShopEntry> ManaStoneEntries;
	public List<ShopEntry> NormalEntries;
	public Dictionary<string, ShopCharaEntry> CharaEntries;
	public ShopEntry RecoverEntry;
	public List<string> MedalDefinitions;

	public ShopEntriesMaster() {
		this.ManaStoneEntries = new List<ShopEntry>();
		this.NormalEntries = new List<ShopEntry>();
		this.CharaEntries = new Dictionary<string, ShopCharaEntry>();
		this.MedalDefinitions = new List<string>(); 
	}

	public static string AssetBundlePath {
		get {
			return  "assets/exportitemroot/tables/shop_entries.txt.asset.mobile";
		}
	}

	/// <summary>
	/// Pads to three digits, so cid 7 gives "chara_007".
	/// </summary>
	public static string GetCharaShopId( int cid) {
		return String.Format( "chara_{0:D3}", cid);
	}
	
	/// <summary>
	/// Works on the static instance, not on this object. It does nothing if loading has not run.
	/// </summary>
	public void RemoveAdRemoveItem() {
		if( ShopEntriesMaster.TheInstance == null) return;
		if( ShopEntriesMaster.TheInstance.ManaStoneEntries == null) return;
		
		ShopEntriesMaster.TheInstance.ManaStoneEntries.RemoveAll(
			(se) => { if( se.ShopEntryId.StartWithSafety( "item_d")) return true; return false;});
	}
	
	/// <summary>
	/// Returns null when the character has no shop row.
	/// </summary>
	public static CharaPersonalMaster.CharShopPriceEntry CreateEntry( int cid) {
		var id = GetCharaShopId( cid);
		if (!ShopEntriesMaster.TheInstance.CharaEntries.ContainsKey( id)) return null;

		var entry = ShopEntriesMaster.TheInstance.CharaEntries[ id];

		return new CharaPersonalMaster.CharShopPriceEntry( entry.ItemName, entry.Cost, entry.Medals.ToArray());
	}
	
	public static void InitInstance(HSDLocalScene scene) {
		ShopEntriesMaster.TheInstance = new ShopEntriesMaster();
		var lines = LocalAsset.GetLLString( scene, AssetBundlePath);

		foreach (var line in lines) {
			if (line[0].StartsWith( "item_")) {
				var entry = new ShopEntry();
				entry.ShopEntryId = line[0];
				entry.ItemName = line[1];
				entry.Cost = line[2].ToInt32();
				entry.Description = line[3];
				entry.DetailDescription = line[4];
				// Only "item_a" rows read stone counts. Rows with fewer than 7 columns get 0 for
				// both.
				if (line[0].StartsWith( "item_a")) {
					// AdRevomeは回復アイテムがあるので
					if (line.Count >= 7) {
						entry.YuuryouStones = line[5].ToInt32();
						entry.MuryouStones = line[6].ToInt32();
					} else {
						entry.YuuryouStones = 0;
						entry.MuryouStones = 0;
					}
				}
				// "item_a" entries keep CostType None. "item_" rows with prefixes other than a to
				// e are parsed but not stored.
				if (entry.ShopEntryId.StartsWith( "item_a")) {
					TheInstance.ManaStoneEntries.Add( entry);
				} else if (entry.ShopEntryId.StartsWith( "item_b") ||
							entry.ShopEntryId.StartsWith( "item_c")) {
					entry.CostType = ShopCostType.ManaStone;
					TheInstance.NormalEntries.Add( entry);
				} else if (entry.ShopEntryId.StartsWith( "item_d")) {
					entry.CostType = ShopCostType.ManaStone;
					entry.YuuryouStones = 0;
					entry.MuryouStones = 360;
					TheInstance.ManaStoneEntries.Insert( 0, entry);
				} else if (entry.ShopEntryId.StartsWith( "item_e")) {
					entry.CostType = ShopCostType.TicketBill;
					TheInstance.NormalEntries.Add( entry);
				}
			} else if (line[0].StartsWith("chara_")) {
				var entry = new ShopCharaEntry();
				entry.ShopEntryId = line[0];
				entry.ItemName = line[1];
				entry.Cost = line[2].ToInt32();
				// Every column from index 3 on becomes a medal value.
				entry.Medals = line.SubListAsInt( 3);
				TheInstance.CharaEntries[ entry.ShopEntryId] = entry;
			} else if (line[0].StartsWith( "recover_hp")) {
				var entry = new ShopEntry();
				entry.ShopEntryId = line[0];
				entry.ItemName = line[1];
				entry.Cost = line[2].ToInt32();
				entry.Description = line[3];
				// Only one recover entry is kept, so a later row replaces an earlier one.
				TheInstance.RecoverEntry = entry;
			} else if (line[0].StartsWith( "medals")) {
				// 2本目はExchangeで
				TheInstance.MedalDefinitions = line.SubList( 1);
			}
		}
	}
	
	public class ShopEntry
	{
		public string ShopEntryId;
		public string ItemName;
		public int Cost;
		public ShopCostType CostType;
		public string Description;
		public string DetailDescription;
		
		// item_a用追加項目
		public int YuuryouStones;
		public int MuryouStones;
		

	}
	
	public class ShopCharaEntry : ShopEntry {
		public List<int> Medals;
	}
	
	public enum ShopCostType {
		None,
		ManaStone,
		TicketBill,
		Cash
	}
}
