/*
 * Loads the tactics table from an asset into a static singleton and indexes it three ways:
 * per-group ordered lists, an id lookup across all groups, and a per-group id lookup. InitInstance
 * must run before any lookup, because it creates TheInstance and fills every index. It keeps only
 * rows whose id starts with "bt", takes each entry's developed flag from the scene's saved
 * documents, and files the entry under a group picked from the second and third id segments. Later
 * code reads the lists for display and sets IsDeveloped through ChangeIsDevelopFlagToTrue.
 */
using UnityEngine;
using System.Collections.Generic;

public class TacticsEntriesMaster
{
    /// <summary>
    /// Set by InitInstance and null until it has run; each call replaces it with a freshly loaded
    /// table.
    /// </summary>
    public static TacticsEntriesMaster TheInstance;

    public static string AssetBundlePath
    {
        get {
            return "assets/exportitemroot/tables/develop_caravan.txt.asset.mobile";
        }
    }

    /// <summary>
    /// Holds entries per group in table row order, and GetTacticsEntryIndex returns positions in
    /// these lists. InitInstance registers all four groups, so each key exists even when a group
    /// has no rows.
    /// </summary>
    public Dictionary<TacticsGroup, List<TacticsEntry>> TacticsEntries;
    /// <summary>
    /// Id lookup across all groups; a later row with the same id overwrites the earlier one here.
    /// </summary>
    public Dictionary<string, TacticsEntry> TacticsEntriesFromId = new Dictionary<string, TacticsEntry>();
    public Dictionary<TacticsGroup, Dictionary<string, TacticsEntry>> TacticsEntriesFromGroup = new Dictionary<TacticsGroup, Dictionary<string, TacticsEntry>>();

    public TacticsEntriesMaster()
    {
        TacticsEntries = new Dictionary<TacticsGroup, List<TacticsEntry>>();
    }

    /// <summary>
    /// An unknown id throws KeyNotFoundException, as the Dictionary indexer does.
    /// </summary>
    public TacticsEntry SearchTacticsEntry(string tid)
    {
        return TacticsEntriesFromId[tid];
    }

    public Dictionary<string, TacticsEntry> SearchTacticsEntry(TacticsGroup gr)
    {
        return TacticsEntriesFromGroup[gr];
    }

    /// <summary>
    /// Counts from zero while walking the group's list, so the first entry returns 0. Returns -1
    /// when the group is absent or no entry has that id. Example: for the list bt_red_00_a,
    /// bt_red_00_b, looking up the second id gives 1.
    /// </summary>
    public int GetTacticsEntryIndex(TacticsGroup gr, string tid)
    {
        if(TacticsEntries.ContainsKey(gr) == false)
        {
            return -1;
        }

        int result = -1;

        foreach(var entry in TacticsEntries[gr])
        {
            ++result;
            if(entry.TacticsEntryId == tid)
            {
                return result;
            }
        }

        return -1;
    }

    /// <summary>
    /// Changes only the in-memory entry, which all three indexes share as the same object; nothing
    /// here writes the saved documents.
    /// </summary>
    public void ChangeIsDevelopFlagToTrue(string id)
    {
        TacticsEntry entry = SearchTacticsEntry(id);
        entry.IsDeveloped = true;
    }

    /// <summary>
    /// One table row, copied from fixed columns 1 through 12; GroupName is carried over from column
    /// 0.
    /// </summary>
    public class TacticsEntry
    {
        public string TacticsEntryId;
        public string TacticsName;
        public string Description;
        public int CostCoin;
        public int CaravanLevel;
        public int Minutes;
        public string RewardId;
        public string RewardIconName;
        public string RewardText;
        public string RewardName;
		public string RewardContents;
        public int RewardAmounts;
        public TacticsGroup Group;
        public string GroupName;
        /// <summary>
        /// True when the saved state for this id is 1; stays false when no saved state exists.
        /// </summary>
        public bool IsDeveloped;
    }

    public enum TacticsGroup
    {
        None,
        Red00,
        Red01,
        Yellow01,
        Blue01
    }

    static public void InitInstance(HSDLocalScene scene)
    {
        TheInstance = new TacticsEntriesMaster();

        List<List<string>> importData = LocalAsset.GetLLString(scene, TacticsEntriesMaster.AssetBundlePath);
 
        // Registers the four groups up front, so the Add calls in the row loop can index them
        // directly.
        TheInstance.TacticsEntries.Add(TacticsGroup.Red00, new List<TacticsEntry>());
        TheInstance.TacticsEntries.Add(TacticsGroup.Red01, new List<TacticsEntry>());
        TheInstance.TacticsEntries.Add(TacticsGroup.Yellow01, new List<TacticsEntry>());
        TheInstance.TacticsEntries.Add(TacticsGroup.Blue01, new List<TacticsEntry>());

        TheInstance.TacticsEntriesFromGroup.Add(TacticsGroup.Red00, new Dictionary<string, TacticsEntry>());
        TheInstance.TacticsEntriesFromGroup.Add(TacticsGroup.Red01, new Dictionary<string, TacticsEntry>());
        TheInstance.TacticsEntriesFromGroup.Add(TacticsGroup.Yellow01, new Dictionary<string, TacticsEntry>());
        TheInstance.TacticsEntriesFromGroup.Add(TacticsGroup.Blue01, new Dictionary<string, TacticsEntry>());

        string groupName = null;

        foreach (var rowDatas in importData)
        {
            // Column 0 is filled only on a group's first row. A blank cell keeps the last
            // non-empty name, so every row below a header row shares its group name.
            if(rowDatas[0] != string.Empty)
            {
                groupName = rowDatas[0];
            }

            // Ids are underscore-separated: segment 0 marks a tactics row, and segments 1 and 2
            // choose the group. Example: "bt_yellow_01" splits into bt, yellow and 01 and lands in
            // Yellow01.
            string[] diffs = rowDatas[1].Split('_');

            if(diffs[0] == "bt")
            {
                TacticsEntry importEntry = new TacticsEntry();

                importEntry.TacticsEntryId = rowDatas[1];
                importEntry.TacticsName = rowDatas[2];
                importEntry.Description = rowDatas[3];
                importEntry.CostCoin = SystemExt.ToInt32(rowDatas[4]);
                importEntry.CaravanLevel = SystemExt.ToInt32(rowDatas[5]);
                importEntry.Minutes = SystemExt.ToInt32(rowDatas[6]);
                importEntry.RewardId = rowDatas[7];
                importEntry.RewardIconName = rowDatas[8];
                var tempRewardText = rowDatas[9].Replace("\r\n", "\n").Split('\n');
                // Normalizes CRLF to LF and keeps at most the first two lines. An empty cell gives
                // empty text, a single line is kept as is, and "a\nb\nc" becomes "a\nb".
                importEntry.RewardText = (rowDatas[9] == string.Empty) ? string.Empty : (tempRewardText.Length < 2) ? tempRewardText[0] : string.Format("{0}\n{1}", tempRewardText[0], tempRewardText[1]);
                importEntry.RewardName = rowDatas[10];
				importEntry.RewardContents = rowDatas[11];
                // A blank amount cell becomes 0 instead of being parsed.
                importEntry.RewardAmounts = rowDatas[12] != string.Empty ? SystemExt.ToInt32(rowDatas[12]) : 0;
                importEntry.GroupName = groupName;

                {
                    HSDLocalDocuments localDocuments =  scene.GetLocalDocuments();

                    if(localDocuments.TacticsStates.ContainsKey(importEntry.TacticsEntryId))
                    {
                        importEntry.IsDeveloped = (localDocuments.TacticsStates[importEntry.TacticsEntryId].GetInt() == 1);
                    }
                }

                // Joining segments 1 and 2 gives keys such as "red00"; any other combination
                // matches no case and leaves Group at its default.
                switch(diffs[1] + diffs[2])
                {
                    case "red00":
                        {
                            importEntry.Group = TacticsGroup.Red00;
                            TheInstance.TacticsEntries[TacticsGroup.Red00].Add(importEntry);
                        }
                        break;
                    case "red01":
                        {
                            importEntry.Group = TacticsGroup.Red01;
                            TheInstance.TacticsEntries[TacticsGroup.Red01].Add(importEntry);
                        }
                        break;
                    case "yellow01":
                        {
                            importEntry.Group = TacticsGroup.Yellow01;
                            TheInstance.TacticsEntries[TacticsGroup.Yellow01].Add(importEntry);
                        }
                        break;
                    case "blue01":
                        {
                            importEntry.Group = TacticsGroup.Blue01;
                            TheInstance.TacticsEntries[TacticsGroup.Blue01].Add(importEntry);
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
                // Dictionary.Add throws on an id repeated within a group, whereas the id index
                // below overwrites.
                TheInstance.TacticsEntriesFromGroup[importEntry.Group].Add(importEntry.TacticsEntryId, importEntry);
                TheInstance.TacticsEntriesFromId[importEntry.TacticsEntryId] = importEntry;
            }
        }
    }
}
