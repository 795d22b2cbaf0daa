/*
 * Serializable character record plus small counter records keyed by pairs of ids. Character HP is
 * kept as a percentage that refills linearly: RecoverSecondsPercent times the character's
 * RestCorbal factor gives the seconds per one percent. ApplyCharHP turns LiveHPPerCent and
 * LastUpdate into a full-HP timestamp and an HP value. RecalcHPState runs the other way, deriving
 * the percentage from the current time and TimeWillFullHP. ResetHPInfoFromLastServerState or
 * SetCurrentRatio sets the starting point these calculations use.
 */
using System;
using System.Collections.Generic;

[Serializable] public class HSDCharaEntry
{
	private const double RecoverSecondsPercent = 72;
	public int CharaId;
	public string CharObjId;
	/// <summary>
	/// Raw level; reads go through CappedLevel, which clamps it to 40 for master lookups.
	/// </summary>
	private int workLevel;
	public int TotalExp;
	public int CurrentHP;


	// Server side managed
	public double ServerHPPerCent;
	public int ServerLastUpdate;

	// Local side only
	public double LiveHPPerCent;
	public int LastUpdate;
	public int TimeWillFullHP;
	public HSDCharaEntry()
	{
	}

	public int CappedLevel {
		get { return workLevel > 40?40:workLevel; }
	}

	public void SetLevel(int lvl) {
		workLevel = lvl;
	}

	public void IncrLevel() {
		++workLevel;
	}

	public void ResetHPInfoFromLastServerState() {
		LiveHPPerCent = ServerHPPerCent;
		LastUpdate = ServerLastUpdate;
	}

	public int GetTotalMinutesForFull(DateTime now) {
		return UnixEpochTimeLogic.CalcDiffSec (TimeWillFullHP, now);
	}

	public double GetRecoverSecondsPercent(HSDLocalDocuments doc) {
		var rc = RecoverSecondsPercent;
		var instRc = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).RestCorbal;
		return rc * instRc;

	}

	public void ApplyCharHP(HSDLocalDocuments doc) {
		double instRc = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).RestCorbal;
		double rc = RecoverSecondsPercent * instRc;

		// Example with RestCorbal 1: rc is 72 seconds per percent, so at 50 percent with
		// LastUpdate T the full time is T + 3600, and a maxHP of 200 gives CurrentHP 100.
		TimeWillFullHP = LastUpdate+(int)((100-LiveHPPerCent) * rc);
		int maxHP = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).TotalMaxHP;
		int tmpCurHP =(int)(maxHP * LiveHPPerCent / 100);

		if (tmpCurHP > maxHP)
			tmpCurHP = maxHP;

		CurrentHP = tmpCurHP;
	}

	/// <summary>
	/// Performs the same calculation as ApplyCharHP.
	/// </summary>
	public void TitleApplyCharHP(HSDLocalDocuments doc) {
		double instRc = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).RestCorbal;
		double rc = RecoverSecondsPercent * instRc;

		TimeWillFullHP = LastUpdate+(int)((100-LiveHPPerCent) * rc);
		int maxHP = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).TotalMaxHP;
		int tmpCurHP =(int)(maxHP * LiveHPPerCent / 100);

		if (tmpCurHP > maxHP)
			tmpCurHP = maxHP;

		CurrentHP = tmpCurHP;
	}

	public void SetCurrentRatio(HSDLocalDocuments doc,MainGameData main) {
		// The current UTC epoch seconds, shifted by the server correction, become the new base
		// time, so the refill counts from now at the present percentage.
		LastUpdate = UnixEpochTimeLogic.GetUnixEpochTime (DateTime.UtcNow) - main.CorrectionSec;
		ApplyCharHP (doc);
	}

	public void RecalcHPState(HSDLocalDocuments doc,MainGameData main) {
		var now = UnixEpochTimeLogic.GetUnixEpochTime (DateTime.UtcNow) - main.CorrectionSec;
		var maxHP = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).TotalMaxHP;

		// Runs only below maxHP; once HP is full, LiveHPPerCent and CurrentHP are left as they
		// are.
		if (CurrentHP < maxHP) {
			double instRc = CharactorMaster.GetActiveStatus (doc, CharaId, CappedLevel).RestCorbal;
			var RC = RecoverSecondsPercent * instRc;
			// requiredSec is the moment HP would have been at 0 percent. With RC 72 and
			// TimeWillFullHP at T + 3600, it is T - 3600. At now = T + 720, 4320 seconds have
			// passed, so LiveHPPerCent becomes 4320 / 7200 * 100 = 60.
			var requiredSec = (TimeWillFullHP - RC * 100);
			var secSpent = now - requiredSec;
			LiveHPPerCent = secSpent / (RC * 100) * 100;
			var tmpCurHP =(int)(maxHP * LiveHPPerCent / 100);
			if (tmpCurHP > maxHP)
				tmpCurHP = maxHP;
			CurrentHP = tmpCurHP;
		}

	}

	public void RecoverHP(HSDLocalDocuments doc) {
		// A full percentage makes ApplyCharHP set TimeWillFullHP equal to LastUpdate and CurrentHP
		// to maxHP.
		LiveHPPerCent = 100;
		ApplyCharHP (doc);
	}

	#region equipment

	public List<string> Equips { get; set; }

	private List<string> storedEquips { get; set; }

	/// <summary>
	/// Copies the current Equips entries into a separate list, created on the first call and
	/// refilled on later calls, so later changes to Equips don't alter the snapshot. Equips must
	/// not be null.
	/// </summary>
	public void StoreCurrentEquips() {
		if (storedEquips == null)
			storedEquips = new List<string> (Equips);
		else {
			storedEquips.Clear ();
			storedEquips.AddRange (Equips);
		}
	}
	#endregion

	public string ToEquipString() {
		// Reads Equips indexes 0 to 2, so Equips needs at least three entries.
		return string.Format("[\"{0}\",\"{1}\",\"{2}\",\"{3}\"]",CharObjId,Equips[0],Equips[1],Equips[2]);
	}

	public string ToEquipStringForLog() {
		return string.Format("{0},{1},{2},{3}",CharObjId,Equips[0],Equips[1],Equips[2]);
	}
}

[Serializable] public class HSDQuestDungeonMonsterBeatCount {
	public int DungeonId;
	public int MonsterId;
	public int Count;

	/// <summary>
	/// Builds a record from a (dungeon id, monster id) pair, with Count starting at 0.
	/// </summary>
	public static HSDQuestDungeonMonsterBeatCount Construct(UniRx.Tuple<int,int> t) {
		var inst = new HSDQuestDungeonMonsterBeatCount ();
		inst.DungeonId = t.Item1;
		inst.MonsterId = t.Item2;
		return inst;
	}
}

[Serializable] public class HSDQuestDungeonClearState {
	public int DungeonId;
	public int ClearCount;
	public bool IsRewardEarned01;
	public bool IsRewardEarned02;
	public bool IsRewardEarned03;


	public static HSDQuestDungeonClearState Construct(int k) {
		var inst = new HSDQuestDungeonClearState ();
		inst.DungeonId = k;
		return inst;
	}
}

[Serializable] public class HSDQuestStageClearState {
	public int StageId;
	public int ClearCount;
	public int MaxStars;
	public int MaxScore;
}

[Serializable] public class HSDTotalMonsterBeatCountByChar {
	public int CharId;
	public int MonsterId;
	public int Count;
	public static HSDTotalMonsterBeatCountByChar Construct(UniRx.Tuple<int,int> k) {
		var inst = new HSDTotalMonsterBeatCountByChar ();
		inst.CharId = k.Item1;
		inst.MonsterId = k.Item2;
		return inst;
	}
}

public class HSDTotalAttrBeatCountByChar {
	public int CharId;
	public int AttrId;
	public int Count;
	public static HSDTotalAttrBeatCountByChar Construct(UniRx.Tuple<int,int> k) {
		var inst = new HSDTotalAttrBeatCountByChar ();
		inst.CharId = k.Item1;
		inst.AttrId = k.Item2;
		return inst;
	}
}

public class HSDTotalFinishActionCountByChar {
	public int CharId;
	public int SAId;
	public int Count;
	public static HSDTotalFinishActionCountByChar Construct(UniRx.Tuple<int,int> k) {
		var inst = new HSDTotalFinishActionCountByChar ();
		inst.CharId = k.Item1;
		inst.SAId = k.Item2;
		return inst;
	}
}

public class HSDTotalClearDungeonCountByChar {
	public int CharId;
	public int DungeonId;
	public int Count;
}
