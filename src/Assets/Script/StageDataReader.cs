/*
 * Turns wave entries into stage events and holds the lookup tables used to build them.
 * StageEventEntry packs each event into a five-slot argument list: event id, position, two blank
 * slots, and either an amount or the next id. It is triggered by flag when an event id is given
 * and by position otherwise. Its instruction type comes from the wave's type string, and any
 * unknown type is read as an enemy wave whose spawn count and span come from ExtParam3. At run
 * time a spawner entry is paced by OnFrameForSpawner and CheckNextSpawn. OnEnemyCreated spreads
 * the wave's enemies and passes its treasure on once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GroupDataForEnemy
{
	public List<StageEventEntry> GroupMaster;
	public List<StageEventEntry> TreasureMaster;
	/// <summary>
	/// Only ever counted upward here. Nothing in this class reads or lowers it.
	/// </summary>
	int liveCount;
	
	public GroupDataForEnemy ()
	{
		liveCount = 0;
	}
	
	public void AddEnemy ()
	{
		liveCount++;
	}
}

public class StageDataReader
{
	public List<StageEventEntry> eventList;
	public List<StageEventEntry> definitionList;
	public Dictionary<string, List<StageEventEntry>> groups;
	public Dictionary<string, List<StageEventEntry>> treasures;
	
	public StageDataReader ()
	{
		
	}
	
	/// <summary>
	/// An unknown name gives a new empty list that is not stored. A known name gives the stored
	/// list itself, so changes to it show in the dictionary.
	/// </summary>
	public List<StageEventEntry> GetGroupDefinitions (string groupName) {
		if (groups.ContainsKey (groupName) == false) {
			return new List<StageEventEntry> ();
		}
		return groups [groupName];
	}
	
	/// <summary>
	/// Same lookup rule as GetGroupDefinitions, applied to the treasure table.
	/// </summary>
	public List<StageEventEntry> GetTreasureDefinitions (string treasureData) {
		if (treasures.ContainsKey (treasureData) == false) {
			return new List<StageEventEntry> ();
		}
		return treasures[treasureData];
	}
}

public class StageEventEntry {
	public enum StageEventCondType {
		None,
		Position,
		Flag,
	}
	
	StageEventCondType eventType;
	
	public enum StageEventInstType {
		None,
		CallSkit,
		ChangeSA,
		TutorialSpawnerG,
		TutorialSpawnerSA,
		CreateEnemy,
		Wait,
		SetEndTutorial,
		ImageWindow,
		ShowBossWarning,
		Judgement,
		Message,
		EnemySpawner,
		CallTutorialMeesage,
		CallTutorialGuide,
		EraseTutorialMessage,
		EraseTutorialGuide,
		ChangeBGM,
		SetJustGuardDemo,
	}
	
	public enum StageJudgementType {
		None,
		ClearEnemy,
		EndFloor,
		EndStage,
	}

	public StageEventInstType instType;
	
	public StageJudgementType JudgementType;

	public List<string> EventArgs;
	
	public ItemBaseInterface TreasureItem;
	
	const float dataPositionOffset = 440;
	
	public FloorWaves.WaveEventEntry origEnt;
	
	int SpawnCount;
	int SpawnedCount;
	int SpawnSpan;
	int ThisTimer;
	
	public float ExecutePosX;
	public Monsters.MonsterImplEntry RefMonsterEntry;
	
	
	public StageEventEntry () {
		TreasureItem = null;
	}
	
	/// <summary>
	/// The argument slots are the event id, the spawn point with a "+" sign (so GetValueForPosition
	/// treats it as relative), two empty slots, and "1" as the amount.
	/// </summary>
	public StageEventEntry (FloorWaves.WaveEventEntry ent, string eventId) {
		origEnt = ent;
		EventArgs = new List<string> ();
		EventArgs.Add (eventId);
		EventArgs.Add (String.Format ("+{0}", ent.SpawnPoint));
		EventArgs.Add (string.Empty);
		EventArgs.Add (string.Empty);
		EventArgs.Add ("1");
		
		if (string.IsNullOrEmpty (eventId)) {
			eventType = StageEventCondType.Position;
		}
		else {
			eventType = StageEventCondType.Flag;
		}
		
		
		// With no wave type, the constructor stops here, so instType keeps its default of None and
		// RefMonsterEntry stays null.
		if (string.IsNullOrEmpty (ent.WaveEventType)) {
			return;
		}
		
		instType = StageEventInstType.None;
		if (ent.WaveEventType == "Wait") {
			instType = StageEventInstType.Wait;
		}
		else if (ent.WaveEventType == "SetEndTutorial") {
			instType = StageEventInstType.SetEndTutorial;
		}
		else if (ent.WaveEventType == "CallSkitIm") {
			instType = StageEventInstType.CallSkit;
		}
		else if (ent.WaveEventType == "ImageWindow") {
			instType = StageEventInstType.ImageWindow;
		}
		else if (ent.WaveEventType == "LockSA") {
			instType = StageEventInstType.ChangeSA;
		}
		else if (ent.WaveEventType == "TutorialSpawnerG") {
			RefMonsterEntry = ent.GetRelatedMonsterData();
			instType = StageEventInstType.TutorialSpawnerG;
		}
		else if (ent.WaveEventType == "TutorialSpawnerSA") {
			RefMonsterEntry = ent.GetRelatedMonsterData();
			instType = StageEventInstType.TutorialSpawnerSA;
		}
		else if (ent.WaveEventType == "CallTutorialMeesage") {
			instType = StageEventInstType.CallTutorialMeesage;
		}
		else if (ent.WaveEventType == "CallTutorialGuide") {
			instType = StageEventInstType.CallTutorialGuide;
		}
		else if (ent.WaveEventType == "EraseTutorialMessage") {
			instType = StageEventInstType.EraseTutorialMessage;
		}
		else if (ent.WaveEventType == "EraseTutorialGuide") {
			instType = StageEventInstType.EraseTutorialGuide;
		}
		else if (ent.WaveEventType == "ChangeBGM") {
			instType = StageEventInstType.ChangeBGM;
		}
		else if (ent.WaveEventType == "SetJustGuardDemo") {
			instType = StageEventInstType.SetJustGuardDemo;
		}
		else {
			// The first number is the spawn count and the second is the span in frames. For
			// example, "3,30" gives an EnemySpawner that creates 3 enemies 30 frames apart. "1"
			// gives CreateEnemy, and the second number is never read.
			int[] ary = ent.ExtParam3.SplitToIntArray(',');
			SpawnCount = ary [0];
			if (SpawnCount == 1) {
				instType = StageEventInstType.CreateEnemy;
			}
			else {
				instType = StageEventInstType.EnemySpawner;
				SpawnedCount = 0;
				SpawnSpan = ary [1];
				// A span of 0 is raised to 1 so the modulo in OnFrameForSpawner never divides by
				// zero.
				if (SpawnSpan == 0) {
					SpawnSpan = 1;
				}
			}
			RefMonsterEntry = ent.GetRelatedMonsterData();
			ThisTimer = 0;
		}
	}
	
	/// <summary>
	/// Both helpers compare ordinally and ignore case.
	/// </summary>
	public static bool eq (string s1, string s2) {
		return s1.Equals (s2, StringComparison.OrdinalIgnoreCase);
	}
	public static bool sw (string s1, string s2) {
		return s1.StartsWith (s2, StringComparison.OrdinalIgnoreCase);
	}
	
	/// <summary>
	/// Text that does not parse gives 0 instead of an error. parseInt follows the same rule.
	/// </summary>
	static float parseFloat (string p) {
		float f = 0f;
		if (! float.TryParse (p, out f)) {
			return 0;
		}
		return f;
	}
	static int parseInt (string p) {
		int i = 0;
		if (! int.TryParse (p, out i)) {
			return 0;
		}
		return i;
	}
	
	public bool IsPreloadPositionType {
		get {
			return instType == StageEventInstType.CreateEnemy
				|| instType == StageEventInstType.TutorialSpawnerG
				|| instType == StageEventInstType.TutorialSpawnerSA;
		}
	}

	/// <summary>
	/// True for every instruction type except CreateEnemy, including None.
	/// </summary>
	public bool IsJustPositionType {
		get {
			return (instType != StageEventInstType.CreateEnemy);
		}
	}
	
	public bool IsTutorial {
		get {
			switch (instType) {
			case StageEventInstType.CallTutorialMeesage:
			case StageEventInstType.CallTutorialGuide:
				return true;
			default:
				return false;
			}
		}
	}
	
	public bool IsFlagType {
		get {
			return eventType == StageEventCondType.Flag;
		}
	}
	
	public bool IsAlwaysInvokedType {
		get {
			return eventType == StageEventCondType.Position;
		}
	}
	
	/// <summary>
	/// Definition entries are marked by a first argument that starts with "%".
	/// </summary>
	public bool IsDefinition {
		get {
			return getArg (0).StartsWith ("%");
		}
	}
	
	/// <summary>
	/// Any index outside the list gives an empty string, so reading an optional slot never throws.
	/// </summary>
	public string getArg (int idx) {
		if (idx < 0) {
			return string.Empty;
		}
		if (idx >= EventArgs.Count) {
			return string.Empty;
		}
		return EventArgs [idx];
	}
	
	public bool IsTypeCrateEnemy {
		get {
			return instType == StageEventInstType.CreateEnemy;
		}
	}
	public bool IsTypeSpawner {
		get {
			return instType == StageEventInstType.EnemySpawner;
		}
	}
	public bool IsTypeJudgement {
		get {
			return instType == StageEventInstType.Judgement;
		}
	}
	public bool IsTypeCallSkitIm {
		get {
			return instType == StageEventInstType.CallSkit;
		}
	}
	public bool IsTypeChangeSAIm {
		get {
			return instType == StageEventInstType.ChangeSA;
		}
	}
	public bool IsTypeTutorialSpawnerG {
		get {
			return instType == StageEventInstType.TutorialSpawnerG;
		}
	}
	public bool IsTypeTutorialSpawnerSA {
		get {
			return instType == StageEventInstType.TutorialSpawnerSA;
		}
	}
	
	/// <summary>
	/// The tutorial spawners are listed as false on purpose, and every type not named also gives
	/// false.
	/// </summary>
	public bool IsInvokeImmediate {
		get {
			switch (instType) {
			case StageEventInstType.Wait:
			case StageEventInstType.SetEndTutorial:
			case StageEventInstType.CallSkit:
			case StageEventInstType.ChangeSA:
			case StageEventInstType.ImageWindow:
			case StageEventInstType.ShowBossWarning:
			case StageEventInstType.CallTutorialMeesage:
			case StageEventInstType.CallTutorialGuide:
			case StageEventInstType.SetJustGuardDemo:
				return true;
			case StageEventInstType.TutorialSpawnerG:
			case StageEventInstType.TutorialSpawnerSA:
				return false;
			}
			return false;
		}
	}
	
	public float GetValueForPosition () {
		return parseFloat (getArg (1));
	}
	
	/// <summary>
	/// A leading "+" or "-" makes the position relative to basePos. For example, "+120" with
	/// basePos 1000 gives 120 + 1000 + 440 = 1560, while a plain "120" gives 120 + 440 = 560.
	/// </summary>
	public float GetValueForPosition (float basePos) {
		if (EventArgs [1] [0] == '+' || EventArgs [1] [0] == '-') {
			return parseFloat (getArg (1)) + basePos + dataPositionOffset;
		}
		return parseFloat (getArg (1)) + dataPositionOffset;
	}
	
	/// <summary>
	/// Reads slot 4 as a number. The constructor sets it to "1", and text that is not a number
	/// reads as 0.
	/// </summary>
	public int ValueForEnemyAmount {
		get {
			return parseInt (getArg (4));
		}
	}
	
	public string ValueForNextFloor {
		get {
			return getArg (4);
		}
	}
	
	/// <summary>
	/// A next id makes this a ClearEnemy judgement. Without one, an empty ids array or ids[0] == 0
	/// ends the stage, and any other first id ends the floor and is stored in slot 4. For example,
	/// nextId null with ids {3} gives EndFloor with "3" in slot 4.
	/// </summary>
	public static StageEventEntry CreateClearJudgeForWave (int pos, string evId, string nextId, int[] ids) {
		StageEventEntry ret = new StageEventEntry ();
		if (string.IsNullOrEmpty (evId)) {
			ret.eventType = StageEventCondType.Position;
		}
		else {
			ret.eventType = StageEventCondType.Flag;
		}
		ret.instType = StageEventInstType.Judgement;
		if (string.IsNullOrEmpty (nextId)) {
			if (ids.Length == 0 || ids [0] == 0) {
				ret.JudgementType = StageJudgementType.EndStage;
			}
			else {
				ret.JudgementType = StageJudgementType.EndFloor;
			}
		}
		else {
			ret.JudgementType = StageJudgementType.ClearEnemy;
		}
		ret.EventArgs = new List<string> ();
		ret.EventArgs.Add (evId);
		ret.EventArgs.Add (string.Format ("+{0}", pos));
		ret.EventArgs.Add (string.Empty);
		ret.EventArgs.Add (string.Empty);
		if (ret.JudgementType == StageJudgementType.EndFloor) {
			ret.EventArgs.Add (ids[0].ToString ());
		}
		else {
			ret.EventArgs.Add (nextId);
		}
		return ret;
	}
	
	/// <summary>
	/// Passed to CreateEnemyForWave as the creation callback. It applies the monster's stats, and a
	/// non-empty ExtFlag sets the boss flag.
	/// </summary>
	void onEnemyCreated (EnemyScript target) {
		Monsters.MonsterImplEntry refEnt = origEnt.GetRelatedMonsterData ();
		OnEnemyCreatedProc (target, refEnt);
		// 魔石袋化
		bool IsMagicStoneBag = !string.IsNullOrEmpty (origEnt.ExtFlag);
		target.SetBossFlag (IsMagicStoneBag);
	}
	
	public static void OnEnemyCreatedProc (EnemyScript target, Monsters.MonsterImplEntry refEnt) {
		target.MaxHP = refEnt.HP;
		target.AttackPower = refEnt.Attack;
		target.Defence = refEnt.DamageRatio;
	}

	public void OnEnemyCreated (StageDemoMaster stage, float targetPositionX) {
		// Spread width is ExtParam1 * 32 + 1. The first enemy appears exactly at targetPositionX,
		// and each later one gets a random offset of up to twice the width. For example, ExtParam1
		// = 2 gives width 65 and offsets up to 130.
		float width = origEnt.ExtParam1 * 32f + 1;
		int amt = origEnt.ExtParam2;
		EnemyScript ret = null;
		for (int i = 0; i < amt; i++) {
			float offsetpos = 0f;
			if (i != 0) {
				offsetpos = UnityEngine.Random.Range (0f, width * 2f);
			}
			ret = stage.CreateEnemyForWave (RefMonsterEntry, targetPositionX + offsetpos, onEnemyCreated);
		}
		
		// The treasure goes to the last enemy created and is then cleared, so it is handed out
		// only once. If ExtParam2 is 0, no enemy is made and the treasure is kept.
		if (ret != null && TreasureItem != null) {
			ret.TreasureItem = TreasureItem;
			TreasureItem = null;
		}
	}
	
	/// <summary>
	/// A count of 0 or less always allows a spawn and counts nothing. Otherwise it returns true
	/// SpawnCount times and then false. For example, with SpawnCount 3 it returns true, true, true,
	/// then false.
	/// </summary>
	public bool CheckNextSpawn () {
		if (SpawnCount <= 0) {
			return true;
		}
		if (SpawnCount > SpawnedCount) {
			SpawnedCount++;
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The action runs on the first call, because the timer starts at 0, and then every SpawnSpan
	/// calls after it. With span 30, it runs on calls 0, 30 and 60.
	/// </summary>
	public void OnFrameForSpawner (Action act) {
		if ((ThisTimer % SpawnSpan) == 0) {
			act();
		}
		ThisTimer++;
	}

	public void TryGetSSAXEnemyType (Action<HSDEnemyType> callback) {
		if (this.RefMonsterEntry == null) {
			return;
		}
		callback (this.RefMonsterEntry.GetEnemyType ());
	}
}
