/*
 * Parses the quest CSV into a static two-level map, dungeon id to quest number to entry, and
 * answers per-dungeon queries for the three quests numbered 1 to 3. Quest progress is judged from
 * the QuestCode text, either "BeatCount:enemy,count" or "ClearRankAll:rank", checked against saved
 * data in HSDLocalDocuments. Reward text is a newline-separated block that RewardStringExt splits
 * into title, item name and contents.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using UniRx;

public class QuestMaster {
	private static QuestMaster theInstance;
	/// <summary>
	/// Maps dungeon id to an inner map of quest number to entry.
	/// </summary>
	private Dictionary<int, Dictionary<int, QuestEntry>> allQuests;

	public static string AssetBundlePath {
		get {
			return  "assets/exportitemroot/tables/quest_master.txt.mobile";
		}
	}

	public QuestMaster() {
		this.allQuests = new Dictionary<int, Dictionary<int, QuestEntry>>();
	}
	
	public static string[] GetQuestDescriptions( int selectedDungeonId) {
		if (!theInstance.allQuests.ContainsKey( selectedDungeonId)) return new string[]{ string.Empty, string.Empty, string.Empty};
		
		var quests = theInstance.allQuests[ selectedDungeonId];
		// Expects quest numbers 1, 2 and 3 to exist for any dungeon that is present, and throws if
		// one is missing.
		return new string[]{ quests[1].Description, quests[2].Description, quests[3].Description};
	}
	
	public static string[] GetQuestRewards( int selectedDungeonId) {
		if (!theInstance.allQuests.ContainsKey( selectedDungeonId)) return new string[]{ string.Empty, string.Empty, string.Empty};
		
		var quests = theInstance.allQuests[ selectedDungeonId];
		return new string[]{ quests[1].RewardMessageText.GetRewardItemName(), quests[2].RewardMessageText.GetRewardItemName(), quests[3].RewardMessageText.GetRewardItemName()};
	}
	
	/// <summary>
	/// For an unknown dungeon, returns a new map in which keys 1 to 3 share one cleared entry. The
	/// map is not stored, and its empty QuestCode matches no condition.
	/// </summary>
	public static Dictionary<int, QuestEntry> GetQuestEntries(int did) {
		if (!theInstance.allQuests.ContainsKey( did)) {
			var rc = new Dictionary<int, QuestEntry>();
			var entry = new QuestEntry();
			entry.ClearForNullEntry();
			rc[ 1] = entry;
			rc[ 2] = entry;
			rc[ 3] = entry;
			return rc;
		} else {
			return theInstance.allQuests[ did];
		}
	}
	
	/// <summary>
	/// progress must have at least three elements, and each one is added to that quest's saved beat
	/// count. For example, "BeatCount:12,5" with 3 saved beats and progress 2 gives 5 &gt;= 5,
	/// which is true.
	/// </summary>
	public static bool[] CheckQuestState( int did, HSDLocalDocuments doc, int[] progress) {
		bool[] rc = new bool[3];
		var entry = GetQuestEntries( did);
		
		for( int i= 0; i< 3; i++) {
			var code = entry[i+1].QuestCode;
			if( code.StartsWith("BeatCount:")) {
				var args = code.Substring( "BeatCount:".Length).SplitToIntArray( ',');
				int enemyId = args[0];
				int requireBeatCount = args[1];
				int val = doc.GetMonsterBeatCountInDungeon( did, enemyId) + progress[i];
				rc[i] = (val >= requireBeatCount);
			} else if( code.StartsWith("ClearRankAll:")) {
				int requireRank = code.Substring( "ClearRankAll:".Length).ToInt32Or( 0);
				float res = doc.GetStarAverageInDungeon( DungeonStage.GetStagesInDungeon( did));
				rc[i] = (res >= requireRank);
			}
		}
		return rc;
	}

	/// <summary>
	/// Filled by ProgressQuestBeatCount, and null until it first runs.
	/// </summary>
	static int[] QuestMonsterIDs;

	/// <summary>
	/// Progresses the quest beat count.
	/// </summary>
	/// <param name="did">Did.</param>
	/// <param name="doc">Document.</param>
	/// <returns>Count of beat, count of require.</returns>
	public static List<UniRx.Tuple<int,int>> ProgressQuestBeatCount( int did, HSDLocalDocuments doc) {
		var rc = new List<UniRx.Tuple<int, int>>();
		// Reset on every call, so slots for quests that are not BeatCount stay 0.
		QuestMonsterIDs = new int[3];

		
		var entry = GetQuestEntries( did);
		for( int i= 0; i< 3; i++) {
			var code = entry[i+1].QuestCode;
			if( code.StartsWith("BeatCount:")) {
				var args = code.Substring( "BeatCount:".Length).SplitToIntArray( ',');
				int enemyId = args[0];
				QuestMonsterIDs[i] = enemyId;
				int requireBeatCount = args[1];
				int beat = doc.GetMonsterBeatCountInDungeon( did, enemyId);
				// Capped at the requirement, so 7 beats of 5 gives (5, 5). Only BeatCount quests
				// add a tuple, so list positions may not match quest numbers.
				if( beat > requireBeatCount) beat = requireBeatCount;
				rc.Add( UniRx.Tuple.Create( beat, requireBeatCount));
			}
		}
		return rc;
	}
	
	public static int[] GetQuestMonsterIDs 	{ get { return QuestMonsterIDs; }}
	
	public static bool[] GetCurrentRewardState(int did, HSDLocalDocuments doc) {
		return doc.GetCurrentRewardState( did);
	}
	
	public static void InitInstance( string str) {
		theInstance = new QuestMaster();
		var lines = CSVReader.ParseCSV( str);
		int tempId = 0;
		foreach (var line in lines) {
			// Rows whose first column is not numeric, such as headers, are skipped.
			if (!line[0].IsNumeric( out tempId)) {
				continue;
			}
			QuestEntry qEntry = new QuestEntry();
			qEntry.DungeonId = tempId;
			qEntry.QuestNo = line[1].ToInt32();
			qEntry.Description = line[2];
			qEntry.QuestCode = line[3];
			qEntry.RewardIcon = line[4];
			qEntry.RewardMessageText = line[5];
			qEntry.RewardItemName = line[6];
			qEntry.RewardItemDescription = line[7];
			qEntry.RewardItemAmount = line[8].ToInt32Or( -1);
			qEntry.MessageId	= line[9];
			qEntry.RewardCode = line[10];

			if (!theInstance.allQuests.ContainsKey( qEntry.DungeonId)) {
				theInstance.allQuests[ qEntry.DungeonId] = new Dictionary<int, QuestEntry>();
			}
			// A later row with the same dungeon and quest number replaces the earlier one.
			theInstance.allQuests[ qEntry.DungeonId][ qEntry.QuestNo] = qEntry;
		}
	}
	
	public class QuestEntry {
		public int		DungeonId;
		public int 		QuestNo;
		public string 	Description;
		public string 	QuestCode;
		public string 	RewardIcon;
		public string 	RewardMessageText;
		public string		MessageId;
		public string		RewardCode;
		public string 	RewardItemName;
		public string 	RewardItemDescription;
		public int 		RewardItemAmount;

		/// <summary>
		/// Leaves RewardItemName and RewardItemDescription null and RewardItemAmount at 0.
		/// </summary>
		public void ClearForNullEntry() {
			DungeonId = 
				QuestNo = -1;
			Description = 
				QuestCode = 
				RewardIcon =
				RewardMessageText =
				MessageId =
				RewardCode = string.Empty;
		}
	}
}

public static class RewardStringExt {
	
	public static string GetRewardMessageTitle( this string original) {
		if( original == null) return string.Empty;
		
		var work1 = original.Split( '\n');
		if( work1.Length < 1) {
			return original.Trim();
		} else {
			return work1[ 0].Trim();
		}
	}
	
	/// <summary>
	/// With a single line, the whole trimmed text is returned as the item name.
	/// </summary>
	public static string GetRewardItemName( this string original) {
		if( original == null) return string.Empty;
		
		var work1 = original.Split( '\n');
		if( work1.Length < 2) {
			return original.Trim();
		} else {
			return work1[ 1].Trim();
		}
	}
	
	public static string GetMessageContents( this string original) {
		if( original == null) return string.Empty;
		
		var work1 = original.Split( '\n');
		if( work1.Length < 3) {
			return original.Trim();
		} else {
			var sb = new System.Text.StringBuilder();
			for( int i= 0; i< work1.Length; i++) {
				if( i < 2) continue;
				sb.Append(work1[i]).AppendLine();
			}
			return sb.ToString();
		}
	}
}
