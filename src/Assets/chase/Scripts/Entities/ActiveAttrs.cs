/*
 * Holds the active-attribute table parsed from a CSV asset in one static instance. InitInstance
 * must run before any lookup, because GetActiveAttrEntryByAttr reads theInstance directly.
 */
using System.Collections.Generic;

public class ActiveAttrs
{
    public static ActiveAttrs theInstance;

    public static string AssetBundlePath
    {
        get
        {
            return "assets/exportitemroot/tables/active_attrs.txt.mobile";
        }
    }

    public Dictionary<int, ActiveAttrEntry> Entries;

    /// <summary>
    /// Casts the enum straight to the dictionary key, so it matches only weapon rows keyed by raw
    /// AttrId and other rows stored at AttrId + 1000. Returns null when no row has that key.
    /// </summary>
    public static ActiveAttrEntry GetActiveAttrEntryByAttr(HSActiveAttrType attrType1)
    {
        var altuid = (int) attrType1;
        if (theInstance.Entries.ContainsKey (altuid) == false) {
            return null;
        }
        return theInstance.Entries[altuid];
    }

    /// <summary>
    /// Columns are item type, attribute id, text, description, then any number of float table
    /// values. Rows with an empty first cell are skipped, and a later row with the same key
    /// replaces an earlier one.
    /// </summary>
    public static void InitInstance(string str)
    {
        theInstance = new ActiveAttrs();
        var ltl = CSVReader.ParseCSV(str);
        foreach (var lv in ltl)
        {
            if (string.IsNullOrEmpty(lv[0]))
            {
                continue;
            }

            var ent = new ActiveAttrEntry();
            ent.ItemType = lv[0];
            ent.AttrId = lv[1].ToInt32();
            ent.AttrText = lv[2];
            ent.Description = lv[3];
            ent.TableValues = lv.SubListAsFloat(4);

            theInstance.Entries[ent.AltUnqAttrId] = ent;
        }
    }

    public ActiveAttrs()
    {
        Entries = new Dictionary<int, ActiveAttrEntry>();
    }


    public class ActiveAttrEntry
    {
        public string ItemType;
        public int AttrId;
        public string AttrText;
        public string Description;
        public float[] TableValues;

		/// <summary>
		/// Weapon rows keep AttrId; every other item type is offset by 1000, so AttrId 5 on a
		/// non-weapon row gives key 1005.
		/// </summary>
		public int AltUnqAttrId {
			get {
				if (this.ItemType == "weapon") {
					return this.AttrId;
				} else {
					return this.AttrId + 1000;
				}
			}
		}

		/// <summary>
		/// Levels are 1-based: level 1 reads TableValues[0]. Levels below 1 or past the table end
		/// give 0, and the float is truncated toward zero.
		/// </summary>
		public int GetTableValue(int attrLevel)
		{
			var index = attrLevel - 1;
			if (index < 0) {
				return 0;
			}
			if (index >= this.TableValues.Length) {
				return 0;
			}
			return (int)this.TableValues [index];
		}
    }

}
