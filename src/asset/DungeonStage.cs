/*
 * Loads the dungeon and stage master table from CSV text into one static instance, then answers
 * lookups about dungeons, their ordered stages and whether the player may enter them. InitInstance
 * must run first: it fills dictionaries keyed by id text and per-category lists sorted by
 * ListPriority, which the static accessors then read through theInstance. Opening rules come from
 * each entry's "clearstage:" unlock text, checked against HSDLocalDocuments progress.
 * GetDungeonState layers Shuren per-dungeon states and a separate path for dungeon 22 on top of
 * that, while GetCurrentAvailableDungeonList filters a category by display priority, JST period
 * and weekday.
 */
using System;
using System.Collections.Generic;

public class DungeonStage
{
	public enum DungeonType
	{
		None,
		// 通常確定枠無しダンジョン
		Normal,
		// イベントダンジョン
		EventDungeon,
		// 修練場
		Shuren,
	}

	// ダンジョン選択でのダンジョンの状態（GetDungeonStateの値）
	public static class DungeonState
	{
		// 開放条件を満たしていない（？？？？）
		public const int NotUnlockedWithoutPrompt = 0;
		// 開いている
		public const int UnlockedWithoutPrompt = 1;
		// 鍵で開けられる（確認あり）
		public const int NotUnlockedWithPrompt = 2;
		// 今は開けられない
		public const int TemporarilyNotUnlockedWithPrompt = 3;
		// 修練場: 開放条件を満たしていない
		public const int ShurenNotUnlockedWithoutPrompt = 4;
		// 修練場: 鍵で開けられる（確認あり）
		public const int ShurenNotUnlockedWithPrompt = 5;
		// 修練場: クリア済みで開けられない
		public const int ShurenTemporarilyNotUnlockedWithPrompt = 6;
	}

	/// <summary>
	/// Category names compared with column 9 of the table; they are also the keys of
	/// dungeonsByCategory and dungeonsByCategoryOrderdByDisplayId.
	/// </summary>
	public const string DungeonTypeEvent = "イベント";
	public const string DungeonTypeNormal = "通常";
	public const string DungeonTypeShuren = "修練場";
	/// <summary>
	/// Minutes inserted into the dungeon 22 unlock prompt.
	/// </summary>
	public const int MetaPiyoTimeLimit = 30;
	/// <summary>
	/// Set by InitInstance; most static accessors dereference it without a null check, so
	/// InitInstance must run before them.
	/// </summary>
	static DungeonStage theInstance = null;

	/// <summary>
	/// Keyed by the did column text; each value owns its stage list in table order, header stage
	/// first.
	/// </summary>
	Dictionary<string, DungeonEntry> dungeons = null;
	/// <summary>
	/// Keyed by the sid column text; a repeated sid replaces the earlier entry here, while both
	/// stay in their dungeon's stage list.
	/// </summary>
	Dictionary<string, StageEntry> stages = null;
	/// <summary>
	/// Category text to dungeons in table order; InitInstance uses it to build the sorted copy
	/// below.
	/// </summary>
	Dictionary<string, List<DungeonEntry>> dungeonsByCategory = null;
	/// <summary>
	/// Same lists sorted ascending by ListPriority; GetCurrentAvailableDungeonList copies them
	/// before filtering, so these stay intact.
	/// </summary>
	Dictionary<string, List<DungeonEntry>> dungeonsByCategoryOrderdByDisplayId = null;
	
	public class DungeonEntry 
	{
		private const string ClearStage = "clearstage:";

		public int did;
		public string dname;
		public string unlock;
		public string DungeonType;
		public string bgm;
		public int ListPriority; // 修練場表示順
		public string PeriodBegin; // 開催期間開始年月日
		public string PeriodEnd;   // 開催期間終了年月日
		public string DayGroup;    // 毎週開催日にち（ビットフラグ）
		public List<StageEntry> stages;

		/// <summary>
		/// Result array, allocated on the first GetTimeLimit call and overwritten on every later
		/// call, so all callers share one instance.
		/// </summary>
		private int[] workTimeLimit = null;
		private DateTime workPeriodEnd;

		public DungeonEntry()
		{
			this.stages = new List<StageEntry>();
		}

		/// <summary>
		/// Returns the remaining days, hours, minutes and seconds until 23:59:59 of the PeriodEnd
		/// day, or null when PeriodEnd converts to DateTime.MinValue. Example: a span of 2 days 5 h
		/// 3 min 9 s gives {2, 5, 3, 9}; once the end has passed, the parts turn negative.
		/// </summary>
		public int[] GetTimeLimit(DateTime utc)
		{
			if(workTimeLimit == null) {
				this.workPeriodEnd = PeriodEnd.YYYYMMDDtoJSTDateTime();
                workTimeLimit = new int[4];

				// workTimeLimit is already allocated at this point, so later calls skip this block
				// and are stopped by the MinValue check below instead.
				if (workPeriodEnd == DateTime.MinValue) {
					return null;
				}

				this.workPeriodEnd = this.workPeriodEnd.AddHours(23).AddMinutes(59).AddSeconds(59);
			}

			if (workPeriodEnd == DateTime.MinValue) {
				return null;
			}

			TimeSpan span = this.workPeriodEnd - utc;

            workTimeLimit[0] = span.Days;
            workTimeLimit[1] = span.Hours;
            workTimeLimit[2] = span.Minutes;
            workTimeLimit[3] = span.Seconds;
          
			return workTimeLimit;
		}

		public int FieldBGMId
		{
			get {
				// Drops the first three characters of bgm and converts the rest with ToInt32Or,
				// given 1; a bgm shorter than three characters makes Substring throw.
				return this.bgm.Substring(3).ToInt32Or(1);
			}
		}

		public bool CheckIsDungeonOpened(HSDLocalDocuments doc)
		{
			// "initial" in any letter case marks a dungeon as open from the start.
			if(this.unlock.ToLower().Equals("initial")) {
				return true;
			}

			// 特定のステージのクリアが条件
			if(this.unlock.ToLower().StartsWith(ClearStage)) {
				if(doc.Progress == null || !JsonDataExt.ContainsKey(doc.Progress, "stages")) {
					return false;
				}

				// The key keeps the original case of the unlock text, even though the prefix test
				// lowercases it.
				string key = this.unlock.Substring(ClearStage.Length);
				
				// Open once the named stage id appears as a key under Progress["stages"]; any
				// other unlock text leaves the dungeon closed.
				return JsonDataExt.ContainsKey(doc.Progress["stages"], key);
			}	

			return false;
		}

		/// <summary>
		/// True when this dungeon's unlock condition is clearing stage sid; CheckAnyDungeonUnlocked
		/// uses it to find which dungeon a stage clear opens.
		/// </summary>
		public bool CheckClearStageEntry(int sid)
		{
			if(this.unlock.ToLower().StartsWith(ClearStage)) {
				int targetStageId = this.unlock.ParseSubString(ClearStage.Length);
				return (targetStageId == sid);
			}

			return false;
		}
	}

		
	public class StageEntry
	{
		private const string ClearStage = "clearstage:";

		public int sid;
		/// <summary>
		/// True for the first stage row of each dungeon, set by InitInstance when it creates the
		/// DungeonEntry.
		/// </summary>
		public bool IsHeader;
		/// <summary>
		/// Column 2 of the stage's own row; for the header row this is the dungeon's unlock text.
		/// </summary>
		public string unlockStage;
		public string sname;
		public string target;
		public string target_code;
		public int sec;
		public string hint;
		public int parentDid;
		public string ExtraFlag;

		public StageEntry()
		{
            
        }

		/// <summary>
		/// Header stages are always open; any other stage opens only when doc.IsStageCleared
		/// reports its "clearstage:" target, and other unlock texts keep it closed.
		/// </summary>
		public bool CheckIsStageOpened(HSDLocalDocuments doc)
		{
			if(IsHeader) {
				return true;
			}

			// 特定のステージのクリアが条件
			if(this.unlockStage.ToLower().StartsWith(ClearStage)) {
				int targetStageId = this.unlockStage.ParseSubString(ClearStage.Length);
				return doc.IsStageCleared(targetStageId);
			}

			return false;
		}
	}

	public DungeonStage()
	{
		this.dungeons = new  Dictionary<string, DungeonEntry>();
		this.stages = new Dictionary<string, StageEntry>();
		this.dungeonsByCategory = new Dictionary<string, List<DungeonEntry>>();
		this.dungeonsByCategoryOrderdByDisplayId = new Dictionary<string, List<DungeonEntry>>();
	}
	
	public static DungeonEntry GetDungeonEntry(int currentTryingDungeonId)
	{
		// The key is the id's decimal text, matching how InitInstance stores the did column.
		if (theInstance.dungeons.ContainsKey(currentTryingDungeonId.ToString())) {
			return theInstance.dungeons[currentTryingDungeonId.ToString()];
		}

		return null;
	}

	/// <summary>
	/// None and any unlisted type fall back to the normal category; the indexer throws
	/// KeyNotFoundException if the table had no row of the chosen category.
	/// </summary>
	public static List<DungeonEntry> GetCurrentAvailableDungeonList(DungeonType t)
	{
		List<DungeonEntry> ret = null;

		switch (t) {
		case DungeonType.EventDungeon:
			ret = theInstance.dungeonsByCategoryOrderdByDisplayId[DungeonTypeEvent];
			break;
		case DungeonType.Normal:
			ret = theInstance.dungeonsByCategoryOrderdByDisplayId[DungeonTypeNormal];
			break;
		case DungeonType.Shuren:
			ret = theInstance.dungeonsByCategoryOrderdByDisplayId[DungeonTypeShuren];
			break;
		default:
			ret = theInstance.dungeonsByCategoryOrderdByDisplayId[DungeonTypeNormal];
			break;
		}

		// Copies the cached sorted list so that RemoveAll cannot shrink it.
		ret = new List<DungeonEntry>(ret);
		ret.RemoveAll(ent =>
		    {
		        // 表示順序をマイナスにすれば画面非表示処理へ
		        if(ent.ListPriority < 0) {
		            // A negative ListPriority hides a dungeon whatever its period or weekday.
		            return true;
		        }

				// 現UTC
				DateTime utcNow = DateTime.UtcNow;
		        // JST曜日
		        DayOfWeek dayOfWeek = utcNow.AddHours(9).DayOfWeek;

                // 開始より前
                if (string.IsNullOrEmpty(ent.PeriodBegin) == false)
		        {
		            DateTime periodBegin = ent.PeriodBegin.YYYYMMDDtoJSTDateTime();
		            if (utcNow < periodBegin)
		            {
		                return true;
		            }
		        }

		        // 終了より後
		        if (string.IsNullOrEmpty(ent.PeriodEnd) == false)
		        {
		            // A dungeon stays listed through 23:59:59 of its PeriodEnd day; an empty begin
		            // or end text leaves that side unbounded.
		            DateTime periodEnd = ent.PeriodEnd.YYYYMMDDtoJSTDateTime().AddHours(23).AddMinutes(59).AddSeconds(59);
		            if (utcNow > periodEnd)
		            {
		                return true;
		            }
		        }


		        // 曜日指定外
		        if (string.IsNullOrEmpty(ent.DayGroup) == false)
		        {
		            // The weekday comes from UTC plus nine hours, so 20:00 UTC on a Sunday is
		            // tested as Monday.
		            if (ent.DayGroup.ContainsDay(dayOfWeek) == false)
		            {
		                return true;
		            }
                }

                return false;
		    });

		return ret;
	}

	// ダンジョンを開くために必要な鍵の数
	public static int GetRequiredShurenKeys(int did)
	{
		// Returns -1 for an unknown dungeon; otherwise the count is the second ':'-separated field
		// of the header stage's ExtraFlag, so "x:3" gives 3.
		if(!theInstance.dungeons.ContainsKey(did.ToString())) {
			return -1;
		}
		
		List<StageEntry> ret = theInstance.dungeons[did.ToString()].stages;
		string flag = ret[0].ExtraFlag;
		string[] tokens = flag.Split(':');
		

		return int.Parse(tokens[1]);
	}

	

	/// <summary>
	/// Picks the first Shuren dungeon in display order that needs zero keys, or 0 when none does or
	/// the category list is empty.
	/// </summary>
	private int getFirstShurenDid()
	{
		List<DungeonEntry> list = dungeonsByCategoryOrderdByDisplayId[DungeonTypeShuren];

		if(list == null || list.Count == 0) {
			return 0;
		}

		int requiredKeys = -1;
		foreach(DungeonEntry ent in list) {
			requiredKeys = GetRequiredShurenKeys(ent.did);

			if(requiredKeys == 0) {
				return ent.did;
			}
		}

		return 0;
	}

	public static int GetFirstShurenDid()
	{
		return theInstance.getFirstShurenDid();
	}

	/// <summary>
	/// True only when the first stage of every Shuren dungeon is recorded under Progress["stages"];
	/// an empty category counts as not cleared.
	/// </summary>
	private bool isAllShurenCleared(HSDLocalDocuments doc)
	{
		List<DungeonEntry> list = dungeonsByCategoryOrderdByDisplayId[DungeonTypeShuren];

		if(null == list || list.Count == 0) {
			return false;
		}

		foreach(DungeonEntry ent in list) {
			int firstStageId = GetStageId(ent.did, 0);

			if(!doc.Progress.ContainsKey("stages")) {
				return false;
			}

			if(!doc.Progress["stages"].ContainsKey(firstStageId.ToString())) {
				return false;
			}
		}
		
		return true;
	}

	public static bool IsAllShurenCleared(HSDLocalDocuments doc)
	{
		return theInstance.isAllShurenCleared(doc);
	}

	public static bool IsShurenDungeon(int did)
	{
		DungeonEntry ent = GetDungeonEntry(did);
		if(null == ent) {
			return false;
		}

		return (ent.DungeonType == DungeonStage.DungeonTypeShuren);
	}

	public static string GetLockedPrompt(int did)
	{
		// Dungeon 22 gets its own wording with MetaPiyoTimeLimit inserted; Shuren dungeons show
		// their required key count, and all others get a generic key prompt.
		if (did == 22) {
			return "メタピヨの森は経験値を稼げます。\n鍵を開けますか？（制限時間" + DungeonStage.MetaPiyoTimeLimit + "分）\n\n※12:00以降と18:00以降でそれぞれ\n1回ずつ開ける事ができます。";		
		}
		
		if(IsShurenDungeon(did)) {
			return "この修練場を開くには\n修練場の鍵が" + GetRequiredShurenKeys(did) + "個必要です。\n\n鍵を開きますか？";
		}

		return "ロックされているので鍵を使って開けますか？";
	}

	public static string GetCanNotOpenLockPrompt(int did)
	{
		// Same three-way split as GetLockedPrompt, for a dungeon that cannot be opened now.
		if (did == 22) {
			return "今はメタピヨの森に\n入れません。\n\n※12:00以降と18:00以降のそれぞれ\n1回ずつ開ける事ができます。";		
		}
		
		if(IsShurenDungeon(did)) {
			return "この修練場はクリア済みです。";
		}
		
		return "ロックされていて入れません。";
	}

	/// <summary>
	/// Returns -1 for a null list or for an index outside 0..Count-1.
	/// </summary>
	public static int IndexToAvailableDungeonId(int idx, List<DungeonEntry> ret) 
	{
		if(ret == null) {
			return -1;
		}

		if(idx < 0) {
			return -1;
		}

		if(ret.Count <= idx) {
			return -1;
		}

		return ret[idx].did;
	}

	public static int DungeonIdToListIndex(int did, List<DungeonEntry> list) 
	{
		// List.FindIndex yields -1 when no entry has that did.
		return list.FindIndex(ent => { return ent.did == did; });
	}

	public static string AssetBundlePath {
		get {
			return "assets/exportitemroot/tables/dungeon_stage_master.txt.mobile"; 
		}
	}

	public static int GetAvailableDungeonStages(int index, List<DungeonEntry> list)
	{
		// The result is the list's entry count.
		return list.Count;
	}

	/// <summary>
	/// Among entries whose unlock condition holds and whose state is UnlockedWithoutPrompt or
	/// ShurenNotUnlockedWithPrompt, returns the one with the highest ListPriority, the earlier
	/// entry winning ties. Example: qualifying priorities 1, 3, 3 give the first dungeon with 3.
	/// With no match it returns 0, or in Shuren mode the first dungeon that needs no keys.
	/// </summary>
	public static int GetDeepestClearedDungeonId(HSDLocalDocuments doc, List<DungeonEntry> list)
	{
		int ret = 0;
		int maxPriority = int.MinValue;

		foreach(DungeonEntry ent in list) {
			int did = ent.did;

			// 開放条件を満たしているか
			if(!CheckClearCondition(did, doc)) {
				continue;
			}

			if(GetDungeonState(doc,did) != (int)DungeonState.UnlockedWithoutPrompt && GetDungeonState(doc, did) != (int)DungeonState.ShurenNotUnlockedWithPrompt) {
				continue;
			}
			if(ent.ListPriority > maxPriority) {
				maxPriority = ent.ListPriority;
				ret = did;
			}
		}

		if(doc.CurrentDungeonType == DungeonType.Shuren && ret <= 0) {
			ret = GetFirstShurenDid();
		}
		
		return ret;
	}

	/// <summary>
	/// Scans stages from last to first and returns the first open one. Example: header A, B
	/// unlocked by A, C unlocked by B; with only A cleared, C is closed and B is returned.
	/// </summary>
	public static int GetDeepestClearedStageId(int did, HSDLocalDocuments doc)
	{
		List<StageEntry> list = theInstance.dungeons[did.ToString()].stages;
	
		for(int idx = 0; idx < list.Count; idx++) {
			int searchIndex = (list.Count - idx) - 1;

			StageEntry ent = list[searchIndex];

			if(ent.CheckIsStageOpened(doc)) {
				return ent.sid;
			}
		}

		return list[0].sid;
	}

	/// <summary>
	/// False for an unknown id or a null entry; otherwise the entry's own unlock check decides.
	/// </summary>
	public static bool CheckClearCondition(int dungeonId, HSDLocalDocuments hSDLocalDocuments)
	{
		string key = dungeonId.ToString();
		
		if(!theInstance.dungeons.ContainsKey(key)) {
			return false;
		}

		// 開ける条件を満たしているか
		DungeonEntry ent = theInstance.dungeons[key];

		if(ent == null) {
			return false;
		}
		
		return ent.CheckIsDungeonOpened(hSDLocalDocuments);
	}
	
	/// <summary>
	/// Returns the did of the first dungeon, in dictionary enumeration order, whose unlock is
	/// clearing this stage, or -1 if there is none.
	/// </summary>
	public static int CheckAnyDungeonUnlocked(int currentTryingStageId)
	{
		foreach(var cell in theInstance.dungeons) {
			if(cell.Value.CheckClearStageEntry(currentTryingStageId)) {
				return cell.Value.did;
			}
		}
		return -1;
	}

	/// <summary>
	/// Finds the entry by comparing did in a linear scan, not by key lookup; null when no entry has
	/// that id.
	/// </summary>
	static string CheckDayOfWeek(int targetDungeonId)
	{
		if (theInstance.dungeons == null) {
			return null;
		}
		
		foreach(var cell in theInstance.dungeons) {
			if(cell.Value.did == targetDungeonId) {
				return cell.Value.DayGroup;
			}
		}

		return null;
	}

	/// <summary>
	/// Same scan as CheckDayOfWeek, returning PeriodBegin instead.
	/// </summary>
	static string CheckEventPeriodBegin(int targetDungeonId)
	{
		if (theInstance.dungeons == null) {
			return null;
		}
		
		foreach(var cell in theInstance.dungeons) {
			if(cell.Value.did == targetDungeonId) {
				return cell.Value.PeriodBegin;
			}
		}
		return null;
	}

	/// <summary>
	/// Tests for the digits 0 through 6 in that order, not in string order, and maps the first one
	/// found: 0→0, 1→64, 2→128, 3→192, 4→256, 5→320, 6→0. Example: "53" matches "3" first in test
	/// order and yields 192. Returns -1 for an unknown dungeon or when no digit matches.
	/// </summary>
	public static int LeftForDayOfWeek(int targetDungeonId)
	{
		string groupBit = CheckDayOfWeek(targetDungeonId);
		if (groupBit == null)
		{
			return -1;
		}

		if (groupBit.Contains("0"))
		{
			return 0;
		}
		else if (groupBit.Contains("1"))
		{
			return 64;
		}
		else if (groupBit.Contains("2")) 
		{
			return 128;
		}
		else if (groupBit.Contains("3")) 
		{
			return 192;
		}
		else if (groupBit.Contains("4")) 
		{
			return 256;
		}
		else if (groupBit.Contains("5")) 
		{
			return 320;
		}
		else if (groupBit.Contains("6")) 
		{
			return 0;
		}
		
		return -1;
	}

	/// <summary>
	/// Replaces any earlier instance. Columns: 0 did, 1 name, 2 unlock, 3 target, 4 target code, 5
	/// seconds, 6 sid, 7 stage name, 8 hint, 9 category, 10 bgm, 11 list priority, 12–14 period
	/// begin, period end and day group, 15 optional ExtraFlag. int.Parse throws on non-numeric did,
	/// sec or sid text.
	/// </summary>
	public static void InitInstance(string str)
	{
		theInstance = new DungeonStage();

		var rows = CSVReader.ParseCSV(str);

		int currentDungeonId = 0;
			
		foreach (var row in rows) {
			// Rows with an empty target column are skipped entirely.
			if(string.IsNullOrEmpty(row[3])) {
				continue;
			}
			
			string target = row[3];
			string target_code = row[4];
			int sec = int.Parse(row[5]);
			int sid = int.Parse(row[6]);
			string sname = row[7];
			string hint = row[8];

			bool bNewDungeon = false;

			// A did seen for the first time opens a new dungeon, and its row becomes the header
			// stage; rows with an empty did, or a did already seen, add a non-header stage.
			if(!string.IsNullOrEmpty(row[0]) && !theInstance.dungeons.ContainsKey(row[0])) {
				bNewDungeon = true;

				var de      = new DungeonEntry();
				de.did      = int.Parse(row[0]);
				de.dname    = row[1];
				de.unlock   = row[2];
				de.DungeonType = row[9];
				de.bgm      = row[10];
				// ToInt32Or is given 99 for the priority column.
				de.ListPriority = row[11].ToInt32Or(99);
				de.PeriodBegin = row[12];
				de.PeriodEnd = row[13];
				de.DayGroup = row[14];
				theInstance.dungeons[row[0]] = de;
				// Later rows with an empty did attach to this most recent dungeon.
				currentDungeonId = de.did;

				if(!theInstance.dungeonsByCategory.ContainsKey(row[9]))
				{
					theInstance.dungeonsByCategory[row[9]] = new List<DungeonEntry>();
				}

				theInstance.dungeonsByCategory[row[9]].Add(de);
			}
			
			var se      = new StageEntry();
			se.unlockStage = row[2];
			se.IsHeader = bNewDungeon;
			se.sid      = sid;
			se.sname    = sname;
			se.hint     = hint;
			se.sec      = sec;
			se.target_code = target_code;
			se.target   = target;
			se.parentDid = currentDungeonId;
			se.ExtraFlag = row.GetSafety(15, string.Empty); // ExtraFlag無く無ければEmpty;
			theInstance.stages[row[6]] = se;

			// Adds the stage to the row's own did when present, otherwise to the last dungeon
			// created.
			theInstance.dungeons [string.IsNullOrEmpty(row [0]) ? currentDungeonId.ToString() : row [0]].stages.Add(se);

		}

		foreach(var kv in theInstance.dungeonsByCategory) {
			theInstance.dungeonsByCategoryOrderdByDisplayId[kv.Key] = new List<DungeonEntry>(kv.Value);

			// Sorts ascending by ListPriority; List.Sort is not stable, so dungeons with equal
			// priority may change relative order.
			theInstance.dungeonsByCategoryOrderdByDisplayId[kv.Key].Sort((DungeonEntry a, DungeonEntry b) => {
				return a.ListPriority - b.ListPriority;
			});
		}
	}
	
	// "did" ⇒ DungeonId
	// "dno" ⇒ 0-indexのダンジョン配列順位番号
	// "sno" ⇒ 0-indexのステージ配列順位番号
	// "sid" ⇒ StageId
	
	public static string GetDungeonName(int no)
	{
		// The only accessor that tolerates InitInstance not having run.
		if (theInstance == null)
			return string.Empty;
		
		if (!theInstance.dungeons.ContainsKey(no.ToString())) {
			return string.Empty;
		}
		
		return theInstance.dungeons[no.ToString()].dname;

	}

	public static int GetDungeonState(HSDLocalDocuments doc, int dungeonId)
	{
		// In Shuren mode a stored state decides: 0 gives a key prompt if the unlock condition
		// holds and the locked state otherwise, 2 gives the cleared state, and any other value
		// counts as open. Dungeons without a stored state fall through to the rules below.
		if(doc.CurrentDungeonType == DungeonType.Shuren) {
			string key = dungeonId.ToString();
			if(JsonDataExt.ContainsKey(doc.ShurenDungeonStates, key)) {
				int state = doc.ShurenDungeonStates[key].GetInt();
				if(state == 0) {
					return (DungeonStage.CheckClearCondition(dungeonId, doc) ? (int)DungeonState.ShurenNotUnlockedWithPrompt : (int)DungeonState.ShurenNotUnlockedWithoutPrompt);
				} else if(state == 2) {
					return (int)DungeonState.ShurenTemporarilyNotUnlockedWithPrompt;
				} else {
					return (int)DungeonState.UnlockedWithoutPrompt;
				}
			}
		}

		// Dungeon 22's state comes wholly from doc.GetLockedDungeonStateForLimitedDungeon.
		if (dungeonId == 22)
		{
			int metaPiyoState = doc.GetLockedDungeonStateForLimitedDungeon(dungeonId);
			return metaPiyoState;
		}

		return (DungeonStage.CheckClearCondition(dungeonId, doc) ? (int)DungeonState.UnlockedWithoutPrompt : (int)DungeonState.NotUnlockedWithoutPrompt);
	}

	public static StageEntry GetStageEntry(int sid)
	{
		if (!theInstance.stages.ContainsKey(sid.ToString())) {
			return null;
		}

		return theInstance.stages[sid.ToString()];
	}

	public static string GetStageName(int dno, int sno)
	{
		// Looks up by dungeon id text and returns empty for an unknown dungeon or an index past
		// the end.
		if (!theInstance.dungeons.ContainsKey(dno.ToString())) {
			return string.Empty;
		}
		var list = theInstance.dungeons [dno.ToString ()].stages;

		if (list.Count <= sno) {
			return string.Empty;
		}

		return list[sno].sname;
	}
	
	public static string GetStageHint(int sid)
	{
		if(!theInstance.stages.ContainsKey(sid.ToString())) {
			return string.Empty;
		}
		
		return theInstance.stages[sid.ToString()].hint;
	}
	
	/// <summary>
	/// 0 for an unknown stage.
	/// </summary>
	public static int GetStageTargetTimeInSec(int sid)
	{
		if(!theInstance.stages.ContainsKey(sid.ToString())) {
			return 0;
		}
		
		return theInstance.stages [sid.ToString()].sec;
	}

	public static bool IsFinalStageOnMainScenario(int sid)
	{
		StageEntry ent = GetStageEntry(sid);

		// A scenario end is marked by the ExtraFlag text "scenario_end".
		return ent.ExtraFlag == "scenario_end";
	}

	// ステージ進行
	public static int GetStageId(int selectedDungeonNo, int no)
	{
		// Falls back to stage id 1 for an unknown dungeon or an index past the end.
		if (!theInstance.dungeons.ContainsKey(selectedDungeonNo.ToString())) {
			return 1;
		}
		var list = theInstance.dungeons [selectedDungeonNo.ToString ()].stages;

		if (list.Count <= no) {
			return 1;
		}

		return list[no].sid;
	}

	/// <summary>
	/// Position of sid in the dungeon's stage list; 0 for an unknown dungeon or sid, which is also
	/// the header's index.
	/// </summary>
	public static int GetStageIndex(int did, int sid)
	{
		if(!theInstance.dungeons.ContainsKey(did.ToString())) {
			return 0;
		}

		List<StageEntry> list = theInstance.dungeons[did.ToString()].stages;

		for(int i = 0; i < list.Count; ++i) {
			StageEntry ent = list[i];
			if(ent.sid == sid) {
				return i;
			}
		}

		return 0;

	}


	// のんびりしたいときは何階からか
	public static int GetFirstFloorIdAtStage(int selectedDungeonNo, int no)
	{
		// Same lookup and fallback of 1 as GetStageId, then passes the stage id to
		// StageFloor.GetFirstFloorId.
		if (!theInstance.dungeons.ContainsKey(selectedDungeonNo.ToString())) {
			return 1;
		}
		
		var list = theInstance.dungeons [selectedDungeonNo.ToString ()].stages;

		if (list.Count <= no) {
			return 1;
		}

		int stageId = list [no].sid;

		return StageFloor.GetFirstFloorId(stageId);
	}

	public static List<StageEntry> GetStagesInDungeon(int dno)
	{
		if (!theInstance.dungeons.ContainsKey(dno.ToString())) {
			return null;
		}
		
		// Returns the dungeon's own list, so changes to it alter the loaded table.
		return theInstance.dungeons [dno.ToString ()].stages;
	}
}
