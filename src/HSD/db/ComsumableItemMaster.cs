/*
 * Loads consumable item rows into a shared instance with lookup maps by item id and by icon name,
 * and builds reward and special-cost helpers on top. InitInstance must run before any lookup.
 * CreateSpecialsCostDescription and CanUseSpecialsCost take the (index, count) pairs from
 * CharShopPriceEntry.SpecialInfo.
 */
using System;
using System.Collections.Generic;
using System.Text;

using UnityEngine;

using UniRx;

public class ComsumableItemMaster {
  public static ComsumableItemMaster TheInstance;

  public class ComsumableItemEntry {
    public string ItemID;
    public string IconName;
    public string ItemName;
    public string ItemDescription;

    /// <summary>
    /// Shared entry whose fields are all left null.
    /// </summary>
    public static readonly ComsumableItemEntry FreeCoin = new ComsumableItemEntry();

    public ComsumableItemEntry() { }
  }

  public List<ComsumableItemEntry> AllEntry;
  public Dictionary<string, ComsumableItemEntry> cache;
  public Dictionary<string, ComsumableItemEntry> cacheByIcon;

  public ComsumableItemMaster() { 
    this.AllEntry = new List<ComsumableItemEntry>();
    this.cache = new Dictionary<string, ComsumableItemEntry>();
    this.cacheByIcon = new Dictionary<string, ComsumableItemEntry>();
  }

  public static string AssetBundlePath { 
    get {
      return "assets/exportitemroot/tables/comsumable_items.txt.asset.mobile";
    }
  }

  public static void InitInstance(HSDLocalScene scene) { 
    TheInstance = new ComsumableItemMaster();

    var li = LocalAsset.GetLLString(scene, AssetBundlePath);
    foreach(var col in li) {
      var e = new ComsumableItemEntry();
      e.ItemID = col[0];
      e.IconName = col[1];
      e.ItemName = col[2];
      e.ItemDescription = col[3];

      // A duplicate id or icon name overwrites its map entry, while AllEntry keeps every row.
      TheInstance.AllEntry.Add(e);
      TheInstance.cache[e.ItemID] = e;
      TheInstance.cacheByIcon[e.IconName] = e;
    }
  }

  /// <summary>
  /// Ids are zero-padded to three digits, so 7 becomes "item_007" and 104 becomes "item_104";
  /// unknown ids give null.
  /// </summary>
  public static ComsumableItemEntry GetItemById(int id) {
    var targetId = string.Format("item_{0:D3}", id);
    if (!TheInstance.cache.ContainsKey(targetId)) { return null; }

    return TheInstance.cache[targetId];
  }

  public static ComsumableItemEntry GetItemByIcon(string iconId) {
    if (!TheInstance.cacheByIcon.ContainsKey(iconId)) { return null; }
    return TheInstance.cacheByIcon[iconId];
  }

  public class RewardResultEntry {
    public QuestMaster.QuestEntry OrigQuest;
  }

  /// <summary>
  /// Passes all three flags set, so the updated argument has no effect.
  /// </summary>
  public static List<RewardResultEntry> GetAllItemEntries(bool[] updated, Dictionary<int, QuestMaster.QuestEntry> rewards) { 
    return GetItemEntries(new bool[] { true, true, true }, rewards);
  }

  /// <summary>
  /// Flag i selects reward key i + 1, for at most three flags, and missing keys are skipped. With
  /// flags {false, true} and rewards keyed 1 and 2, only key 2 is returned, and the short array
  /// ends the scan after index 1.
  /// </summary>
  public static List<RewardResultEntry> GetItemEntries(bool[] updated, Dictionary<int, QuestMaster.QuestEntry> rewards) {
    var result = new List<RewardResultEntry>();
    for(int i = 0; i < 3; ++i) {
      if (updated.Length <= i) { return result; }
      if (updated[i]) {
        var itemIndex = i + 1;
        if (!rewards.ContainsKey(itemIndex)) { continue; }
        var origEntry = rewards[itemIndex];

        var newEntry = new RewardResultEntry();
        newEntry.OrigQuest = origEntry;
        result.Add(newEntry);
      }
    }

    return result;
  }

  public static string CreateSpecialsCostDescription(List<UniRx.Tuple<int, int>> specialInfo) {
    var sb = new StringBuilder();
    foreach(var si in specialInfo) {
      // Special index n maps to item 100 + n, so a padded (0,0) pair adds a line for item_100 with
      // count 0.
      var spEntry = ComsumableItemMaster.GetItemById(100 + si.Item1);
      sb.AppendFormat("{0}×{1}", spEntry.ItemName, si.Item2).AppendLine();
    }

    return sb.ToString();
  }

  public static bool CanUseSpecialsCost(List<UniRx.Tuple<int, int>> specialInfo, HSDLocalDocuments doc) {
   foreach(var si in specialInfo) {
      // The pair's index selects the player's stock in doc.Specials, which must cover the required
      // count.
      if(doc.Specials[si.Item1] < si.Item2) {
        return false;
      }
    }
    return true;
  }
}
