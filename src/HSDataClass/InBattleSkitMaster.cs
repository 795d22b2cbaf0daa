/*
 * Loads the in-battle line table and picks one line for a given character and situation.
 * InitInstance must run before ChooseOne. It reads the header row's columns from the fifth one on
 * as draw weights, and keeps every later row twice: in AllEntries, and in a cache keyed by the
 * row's first and third cells as integers. ChooseOne draws a column index using those weights and
 * returns that row's text at the index, or an empty string when the pair is unknown.
 */
using UnityEngine;
using System.Collections.Generic;
using UniRx;

public class InBattleSkitMaster {
	public static InBattleSkitMaster TheInstance;

	public class InBattleSkitEntry
	{
		public string CharaID;
		public string CharaName;
		public string SituationId;
		public string Situation;

		public List<string> Entries;
	};
	public int[]      ProbEntries;
	public List<InBattleSkitEntry> AllEntries;
	Dictionary<UniRx.Tuple<int,int>, InBattleSkitEntry> cache;

	public static string AssetBundlePath { get {
			return "assets/exportitemroot/tables/in_battle_serifs.txt.asset.mobile";
		}
	}

	public static string ChooseOne(int charId, int situId) {
		var key = UniRx.Tuple.Create(charId, situId);
		if (!TheInstance.cache.ContainsKey(key))
		{
			return string.Empty;
		}

		var found = TheInstance.cache[key];
		var rand = new RandomChoose<int>(0);
		var i = 0;
		for (;i < TheInstance.ProbEntries.Length; i ++) {
			rand.RegisterChoice(i, TheInstance.ProbEntries[i]);
		}

		var decided = rand.Draw();

		if (found.Entries.Count <= decided) {
			return string.Empty;
		}

		return found.Entries[decided];
	}


	/// Init InBattleSkitMaster Instance
	public static void InitInstance(HSDLocalScene scene )  {
		TheInstance = new InBattleSkitMaster();
		var parsedArray = LocalAsset.GetLLString(scene, AssetBundlePath);

		// maxEntry is the number of columns after the four fixed ones. Every data row is cut to
		// this same width, so a data row with fewer cells than the header makes GetRange throw.
		var maxEntry = parsedArray[0].Count - 4;
		TheInstance.ProbEntries = parsedArray[0].GetRange(4, maxEntry).Map(
			(e) => e.ToInt32Or(0), new List<int>().ToArray()
		);

		for (var i = 1; i < parsedArray.Count; i ++) {
			var l = parsedArray[i];
			var ent = new InBattleSkitEntry();
			ent.CharaID = l[0];
			ent.CharaName = l[1];
			ent.SituationId = l[2];
			ent.Situation = l[3];
			ent.Entries = l.GetRange(4, maxEntry);
			TheInstance.AllEntries.Add(ent);
			// A later row with the same character and situation numbers replaces the earlier one
			// in the cache, although both rows stay in AllEntries.
			TheInstance.cache[UniRx.Tuple.Create(l[0].ToInt32(), l[2].ToInt32())] = ent;
		}
	}

	public InBattleSkitMaster() {
		AllEntries = new List<InBattleSkitEntry>();
		cache      = new Dictionary<UniRx.Tuple<int,int>, InBattleSkitEntry>();
	}
}
