/*
 * Loads the attribute growth table from the scene's downloaded asset into one static instance.
 * Entries are keyed by the integer in each row's first column.
 */
using System.Collections.Generic;

public class AttrGrowMaster
{
	public static string AssetBundlePath
	{
		get
		{
			return "assets/exportitemroot/tables/attr_grow_table.txt.asset.mobile";
		}
	}

	public Dictionary<int,AttrGrowMaster.AttrGrowEntry> Entries;

	public static AttrGrowMaster TheInstance;

	/// <summary>
	/// Each row is read as key, required experience, experience given as material and cost as
	/// material. A duplicate key overwrites the earlier row, and non-numeric cells fail in ToInt32.
	/// </summary>
	public static void InitInstance(HSDLocalScene scene)
	{
		TheInstance = new AttrGrowMaster ();

		var ltl = LocalAsset.GetLLString (scene,AssetBundlePath);
		foreach (var l in ltl) {
			var a = new AttrGrowEntry ();
			a.ExpRequired = l [1].ToInt32 ();
			a.ExpForMaterial = l [2].ToInt32 ();
			a.CostForMaterial = l [3].ToInt32 ();
			TheInstance.Entries [l[0].ToInt32()] = a;
		}
	}

	public AttrGrowMaster()
	{
		Entries = new Dictionary<int, AttrGrowEntry> ();
	}

    public class AttrGrowEntry
    {
        public int ExpRequired;
		public int ExpForMaterial;
		public int CostForMaterial;
    }
}
