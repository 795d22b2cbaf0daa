using System;
using System.Collections.Generic;
using LitJson;

/// <summary>
/// プレイヤーのゲーム状態一式（キャラ・装備・アイテム・魔法石とゴールドの在庫・フラグ・ダンジョン進行・挑戦中の情報）。
/// サーバーのオブジェクト（create_models / update_models の各要素）を Read〜Info で取り込み、
/// マスターと合わせて各画面の問い合わせに答える。
///
/// 取り込むオブジェクトの形（どのキーで種類を見分けるかは UserNameEntryScene.ParseInitialJson / BCJsonDataExt による）
///  BcRootUser   ("user_name" / "last_char_id"): user_name, last_char_id(選択中キャラのobj_id), flags[文字列],
///               progress{"stages":{"sid":{"stars":n}}, "scores":{"sid":n}}, quest_beat_counts[[did,mid,count]],
///               dungeon_clear_states[{"did","clear_count","rewards":[b,b,b]}], stage_drops[[sid,dropGroup,count]],
///               reviewed, skip_ad, currency_code
///  BcUserStock  ("mahouseki"): mahouseki(無償), money_mahouseki(有償), gold, ticket_bill, caravan_level,
///               consumables[n], specials[n], crystals[s,m,l], boost_item_time[epoch], max_equips,
///               free_recover, free_reserve, movie_ad_count, sou_kakin_gaku,
///               dungeon_unlocked{"did":epoch}, shuren_dungeon_states{"did":state},
///               tactics_states{"id":0|1}, tactics_develop_finish(epoch, 開発中でなければ-1), in_develop_tactics_name
///  キャラ       ("chara_id"): obj_id, chara_id, level, total_exp, hp_percent, last_update, equips[obj_id x3],
///               beat_counts[[mid,count]]
///  装備         ("bc_user_equip"): obj_id("装備ID_作成時刻_連番"), bc_user_equip(装備ID), attrs[[type,lv,exp]],
///               skills[[id,[params]]], values[main,sub], box_type, fav, created_at
///  期限付きアイテム ("basic_item"): obj_id, basic_item(アイテムID), expired_at(epoch)
/// 無いキーは今の値のまま（update_models は一部だけのことがある）。
/// </summary>
public class HSDLocalDocuments
{
	#region 基本情報（BcRootUser）

	public string UserName;

	/// 選択中キャラのHoneycombオブジェクトID
	public string HCCurrentSelectedCharObjId;

	/// サーバーのフラグ（チュートリアル等）
	public Dictionary<string, object> OtherFlags;

	/// ダンジョン進行 {"stages":{ "sid": {"stars":n} }, "scores":{ "sid": n }}
	public JsonData Progress;

	public bool Reviewed;
	public bool SkipAdFlag;
	public string LastCurrencyCode;

	#endregion

	#region 在庫（BcUserStock）

	public int FreeMahouseki;
	public int MoneyMahouseki;
	public int Mahouseki { get { return FreeMahouseki + MoneyMahouseki; } }

	public int Gold;
	public int TicketBill;
	public int CaravanLevel;

	/// 消費アイテムの数（0:回復薬 1〜3:ブーストアイテム）。アイテムIDは添字
	public List<int> Consumables;
	/// メダルの数。アイテムIDは 100 + 添字
	public List<int> Specials;
	/// ブーストアイテムを使った時刻（Consumables と同じ添字）
	public List<int> BoostItemTime;
	/// 光・バイオレット・漆黒のクリスタル
	public List<int> Crystals;

	/// 装備の所持上限（開発済みの戦法による拡張を含む）
	public int MaxEquips { get { return maxEquips + CombatJudgement.TheTacticsEffect.ExpansionAmountOfEquip; } set { maxEquips = value; } }
	int maxEquips;
	/// 無料回復薬の残り回数
	public int FreePotionRemain;
	/// 宝箱保護の残り回数
	public int FreeReserveRemain;
	/// 広告動画で回復できる残り回数
	public int MovieAdCount;
	/// 今月の課金総額
	public int SouKakinGaku;

	/// 鍵で開けたダンジョンと開けた時刻 {"did": epoch}
	public JsonData DungeonUnlocked;
	/// 修練場の状態 {"did": 0(閉)/1(開)/2(クリア済)}
	public JsonData ShurenDungeonStates;
	/// 戦術の開発状態 {"id": 1(開発済)}
	public JsonData TacticsStates;
	/// 開発完了時刻（開発中でなければ -1）
	public int TacticsDevelopFinish;
	public string InDevelopTacticsName;

	#endregion

	#region キャラ・装備・アイテム

	/// キャラ（キーは CharObjId）
	public Dictionary<string, HSDCharaEntry> HCCharaCache;

	/// 装備（キーは HoneyCombObjectId）
	public Dictionary<string, BCEquipEntry> BCEquipCache;

	/// 所持装備（取り込んだ順）
	List<BCEquipEntry> equips;

	/// 期限付きアイテム
	class KigenItem
	{
		public string ObjId;
		public int ItemId;
		public long ExpiredAt;
	}
	List<KigenItem> kigenItems;

	/// キャラ別の累計撃破数 (CharId, MonsterId)
	Dictionary<UniRx.Tuple<int, int>, HSDTotalMonsterBeatCountByChar> totalBeatCountByChar;
	/// ダンジョン内での撃破数（結果送信まで） (CharId, MonsterId)
	Dictionary<UniRx.Tuple<int, int>, HSDTotalMonsterBeatCountByChar> workBeatCountByChar;
	/// クエスト用のダンジョン別撃破数 (DungeonId, MonsterId)
	Dictionary<UniRx.Tuple<int, int>, HSDQuestDungeonMonsterBeatCount> questBeatCounts;
	/// ダンジョン別のクリア回数・クエスト報酬
	Dictionary<int, HSDQuestDungeonClearState> dungeonClearStates;
	/// ステージで手に入れたドロップグループ (StageId, DropGroup) → 回数
	Dictionary<UniRx.Tuple<int, int>, int> stageDrops;

	/// 現在のキャラのアウェイクスキルのレベル（AwakeSkillId → Level）
	public Dictionary<int, int> workCurrentAwakeLevel;

	#endregion

	#region 挑戦中のダンジョン

	public DungeonStage.DungeonType CurrentDungeonType;
	public List<DungeonStage.DungeonEntry> LoadedCurrentDungeons;

	public int CurrentTryingDungeonId;
	public int CurrentTryingStageId;
	public int CurrentTryingFloorId;
	public int CurrentTryingStageTargetSec;
	public int WorkCurrentTryingFloorIdForRoute;

	public int LatestTryingDungeonId;
	public int LatestTryingStageId;

	public int BeforeStars;
	public int CurrentStars;
	public bool[] QuestClearStateForResult;

	public bool BattleSkitSkipFlag;

	/// 突入時にサーバーが決めたフロアごとの経験値・ドロップ
	public BCEnterDungeon EnterData;
	List<HSDReserveWaveInfo> reserveWaves;
	Dictionary<int, List<ItemBaseInterface>> reservedDropItems;

	/// 最後のクリア採点
	PlayGrowExpResult latestScore;
	/// 直前の在庫取り込み前のクリスタル
	List<int> crystalsBeforeStore;

	public List<LoginBonusResultEntry> LBResult;

	#endregion

	const string EnterDataFileName = "entered_dungeon.dat";
	const int EnterDataVersion = 1;

	public HSDLocalDocuments()
	{
		Init();
	}

	/// 空の状態にする
	public void Init()
	{
		UserName = string.Empty;
		HCCurrentSelectedCharObjId = string.Empty;
		OtherFlags = new Dictionary<string, object>();
		Progress = NewObject();
		Progress["stages"] = NewObject();
		Progress["scores"] = NewObject();
		Reviewed = false;
		SkipAdFlag = false;
		LastCurrencyCode = string.Empty;

		FreeMahouseki = 0;
		MoneyMahouseki = 0;
		Gold = 0;
		TicketBill = 0;
		CaravanLevel = 0;
		Consumables = new List<int>();
		Specials = new List<int>();
		BoostItemTime = new List<int>();
		Crystals = new List<int>();
		MaxEquips = 0;
		FreePotionRemain = 0;
		FreeReserveRemain = 0;
		MovieAdCount = 0;
		SouKakinGaku = 0;
		DungeonUnlocked = NewObject();
		ShurenDungeonStates = NewObject();
		TacticsStates = NewObject();
		TacticsDevelopFinish = -1;
		InDevelopTacticsName = string.Empty;
		applyTacticsEffect();

		HCCharaCache = new Dictionary<string, HSDCharaEntry>();
		BCEquipCache = new Dictionary<string, BCEquipEntry>();
		equips = new List<BCEquipEntry>();
		kigenItems = new List<KigenItem>();
		totalBeatCountByChar = new Dictionary<UniRx.Tuple<int, int>, HSDTotalMonsterBeatCountByChar>();
		workBeatCountByChar = new Dictionary<UniRx.Tuple<int, int>, HSDTotalMonsterBeatCountByChar>();
		questBeatCounts = new Dictionary<UniRx.Tuple<int, int>, HSDQuestDungeonMonsterBeatCount>();
		dungeonClearStates = new Dictionary<int, HSDQuestDungeonClearState>();
		stageDrops = new Dictionary<UniRx.Tuple<int, int>, int>();
		workCurrentAwakeLevel = new Dictionary<int, int>();

		CurrentDungeonType = DungeonStage.DungeonType.Normal;
		LoadedCurrentDungeons = new List<DungeonStage.DungeonEntry>();
		CurrentTryingDungeonId = 0;
		CurrentTryingStageId = 0;
		CurrentTryingFloorId = 0;
		CurrentTryingStageTargetSec = 0;
		WorkCurrentTryingFloorIdForRoute = 0;
		LatestTryingDungeonId = 0;
		LatestTryingStageId = 0;
		BeforeStars = 0;
		CurrentStars = 0;
		QuestClearStateForResult = new bool[3];
		BattleSkitSkipFlag = false;
		EnterData = null;
		reserveWaves = new List<HSDReserveWaveInfo>();
		reservedDropItems = new Dictionary<int, List<ItemBaseInterface>>();
		latestScore = null;
		crystalsBeforeStore = new List<int>();
		LBResult = new List<LoginBonusResultEntry>();
	}

	#region JSON helpers

	static JsonData NewObject()
	{
		return JsonMapper.ToObject("{}");
	}

	static bool Has(JsonData o, string key)
	{
		return JsonDataExt.ContainsKey(o, key) && o[key] != null;
	}

	static int ReadInt(JsonData o, string key, int current)
	{
		if (!Has(o, key)) { return current; }
		return (int)JsonDataExt.GetLong(o[key]);
	}

	static long ReadLong(JsonData o, string key, long current)
	{
		if (!Has(o, key)) { return current; }
		return JsonDataExt.GetLong(o[key]);
	}

	static double ReadDouble(JsonData o, string key, double current)
	{
		if (!Has(o, key)) { return current; }
		var v = o[key];
		if (v.IsString) { return double.Parse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture); }
		return JsonDataExt.GetDouble(v);
	}

	static bool ReadBool(JsonData o, string key, bool current)
	{
		if (!Has(o, key)) { return current; }
		var v = o[key];
		if (v.IsBoolean) { return JsonDataExt.GetBool(v); }
		if (v.IsString) { return v.ToString() == "1" || v.ToString().ToLower() == "true"; }
		return JsonDataExt.GetLong(v) != 0;
	}

	static string ReadString(JsonData o, string key, string current)
	{
		if (!Has(o, key)) { return current; }
		return o[key].ToString();
	}

	static List<int> ReadIntList(JsonData o, string key, List<int> current)
	{
		if (!Has(o, key) || !o[key].IsArray) { return current; }
		var r = new List<int>();
		var arr = o[key];
		for (int i = 0; i < arr.Count; i++) {
			r.Add(arr[i] == null ? 0 : (int)JsonDataExt.GetLong(arr[i]));
		}
		return r;
	}

	static JsonData ReadObject(JsonData o, string key, JsonData current)
	{
		if (!Has(o, key) || !o[key].IsObject) { return current; }
		return o[key];
	}

	static int ElementInt(JsonData arr, int i)
	{
		if (arr == null || !arr.IsArray || arr.Count <= i || arr[i] == null) { return 0; }
		return (int)JsonDataExt.GetLong(arr[i]);
	}

	JsonData progressPart(string name)
	{
		if (Progress == null || !Progress.IsObject) {
			Progress = NewObject();
		}
		if (!Has(Progress, name) || !Progress[name].IsObject) {
			Progress[name] = NewObject();
		}
		return Progress[name];
	}

	#endregion

	#region サーバーのオブジェクトの取り込み

	/// BcRootUser
	public void ReadBasicInfo(JsonData src)
	{
		if (src == null || !src.IsObject) { return; }

		UserName = ReadString(src, "user_name", UserName);
		HCCurrentSelectedCharObjId = ReadString(src, "last_char_id", HCCurrentSelectedCharObjId);

		if (Has(src, "flags") && src["flags"].IsArray) {
			OtherFlags.Clear();
			var flags = src["flags"];
			for (int i = 0; i < flags.Count; i++) {
				if (flags[i] == null) { continue; }
				OtherFlags.AddIfNotExists(flags[i].ToString());
			}
		}

		if (Has(src, "progress") && src["progress"].IsObject) {
			Progress = src["progress"];
			progressPart("stages");
			progressPart("scores");
		}

		if (Has(src, "quest_beat_counts") && src["quest_beat_counts"].IsArray) {
			questBeatCounts.Clear();
			var arr = src["quest_beat_counts"];
			for (int i = 0; i < arr.Count; i++) {
				var e = HSDQuestDungeonMonsterBeatCount.Construct(UniRx.Tuple.Create(ElementInt(arr[i], 0), ElementInt(arr[i], 1)));
				e.Count = ElementInt(arr[i], 2);
				questBeatCounts[UniRx.Tuple.Create(e.DungeonId, e.MonsterId)] = e;
			}
		}

		if (Has(src, "dungeon_clear_states") && src["dungeon_clear_states"].IsArray) {
			dungeonClearStates.Clear();
			var arr = src["dungeon_clear_states"];
			for (int i = 0; i < arr.Count; i++) {
				var o = arr[i];
				if (o == null || !o.IsObject) { continue; }
				var e = HSDQuestDungeonClearState.Construct(ReadInt(o, "did", 0));
				e.ClearCount = ReadInt(o, "clear_count", 0);
				if (Has(o, "rewards") && o["rewards"].IsArray) {
					var rw = o["rewards"];
					e.IsRewardEarned01 = rw.Count > 0 && rw[0] != null && rw[0].IsBoolean && JsonDataExt.GetBool(rw[0]);
					e.IsRewardEarned02 = rw.Count > 1 && rw[1] != null && rw[1].IsBoolean && JsonDataExt.GetBool(rw[1]);
					e.IsRewardEarned03 = rw.Count > 2 && rw[2] != null && rw[2].IsBoolean && JsonDataExt.GetBool(rw[2]);
				}
				dungeonClearStates[e.DungeonId] = e;
			}
		}

		if (Has(src, "stage_drops") && src["stage_drops"].IsArray) {
			stageDrops.Clear();
			var arr = src["stage_drops"];
			for (int i = 0; i < arr.Count; i++) {
				stageDrops[UniRx.Tuple.Create(ElementInt(arr[i], 0), ElementInt(arr[i], 1))] = ElementInt(arr[i], 2);
			}
		}

		Reviewed = ReadBool(src, "reviewed", Reviewed);
		SkipAdFlag = ReadBool(src, "skip_ad", SkipAdFlag);
		LastCurrencyCode = ReadString(src, "currency_code", LastCurrencyCode);
	}

	/// BcUserStock
	public void ReadUserStockInfo(JsonData src)
	{
		if (src == null || !src.IsObject) { return; }

		FreeMahouseki = ReadInt(src, "mahouseki", FreeMahouseki);
		MoneyMahouseki = ReadInt(src, "money_mahouseki", MoneyMahouseki);
		Gold = ReadInt(src, "gold", Gold);
		TicketBill = ReadInt(src, "ticket_bill", TicketBill);
		CaravanLevel = ReadInt(src, "caravan_level", CaravanLevel);

		Consumables = ReadIntList(src, "consumables", Consumables);
		Specials = ReadIntList(src, "specials", Specials);
		BoostItemTime = ReadIntList(src, "boost_item_time", BoostItemTime);
		crystalsBeforeStore = new List<int>(Crystals);
		Crystals = ReadIntList(src, "crystals", Crystals);

		MaxEquips = ReadInt(src, "max_equips", maxEquips);
		FreePotionRemain = ReadInt(src, "free_recover", FreePotionRemain);
		FreeReserveRemain = ReadInt(src, "free_reserve", FreeReserveRemain);
		MovieAdCount = ReadInt(src, "movie_ad_count", MovieAdCount);
		SouKakinGaku = ReadInt(src, "sou_kakin_gaku", SouKakinGaku);

		DungeonUnlocked = ReadObject(src, "dungeon_unlocked", DungeonUnlocked);
		ShurenDungeonStates = ReadObject(src, "shuren_dungeon_states", ShurenDungeonStates);
		TacticsStates = ReadObject(src, "tactics_states", TacticsStates);
		TacticsDevelopFinish = ReadInt(src, "tactics_develop_finish", TacticsDevelopFinish);
		InDevelopTacticsName = ReadString(src, "in_develop_tactics_name", InDevelopTacticsName);
		applyTacticsEffect();
	}

	/// 開発済みの戦法の効果を戦闘計算（CombatJudgement.TheTacticsEffect）に反映する
	void applyTacticsEffect()
	{
		var ws = new CombatJudgement.TacticsEffectWorkSpace();
		ws.Init();
		foreach (string id in TacticsStates.Keys) {
			if (TacticsStates[id].GetInt() != 1) { continue; }
			Action<CombatJudgement.TacticsEffectWorkSpace> act;
			if (CombatJudgement.TacticsEffectActions.TryGetValue(id, out act)) { act(ws); }
			else { CombatJudgement.AddBuffToTacticsEffectOtherActions(ws, id); }
		}
		CombatJudgement.TheTacticsEffect = ws;
	}

	/// キャラ一体。既にあるキャラはその場で更新する（画面が持っている現在HPなどは残す）
	public void ReadCharInfo(JsonData src)
	{
		if (src == null || !src.IsObject || !Has(src, "chara_id")) { return; }

		int charaId = ReadInt(src, "chara_id", 0);
		string objId = ReadString(src, "obj_id", null);
		HSDCharaEntry c = null;
		if (!string.IsNullOrEmpty(objId) && HCCharaCache.ContainsKey(objId)) {
			c = HCCharaCache[objId];
		} else {
			c = GetChara(charaId);
		}

		bool isNew = (c == null);
		if (isNew) {
			c = new HSDCharaEntry();
			c.Equips = new List<string>();
			c.SetLevel(1);
		}
		if (string.IsNullOrEmpty(objId)) {
			objId = isNew ? charaId.ToString() : c.CharObjId;
		}
		if (!isNew && c.CharObjId != objId) {
			HCCharaCache.Remove(c.CharObjId);
			if (HCCurrentSelectedCharObjId == c.CharObjId) {
				HCCurrentSelectedCharObjId = objId;
			}
		}

		c.CharaId = charaId;
		c.CharObjId = objId;
		if (Has(src, "level")) {
			c.SetLevel(ReadInt(src, "level", 1));
		}
		c.TotalExp = ReadInt(src, "total_exp", c.TotalExp);
		c.ServerHPPerCent = ReadDouble(src, "hp_percent", isNew ? 100.0 : c.ServerHPPerCent);
		c.ServerLastUpdate = ReadInt(src, "last_update", c.ServerLastUpdate);

		if (Has(src, "equips") && src["equips"].IsArray) {
			var eq = new List<string>();
			var arr = src["equips"];
			for (int i = 0; i < arr.Count; i++) {
				eq.Add(arr[i] == null ? string.Empty : arr[i].ToString());
			}
			while (eq.Count < 3) {
				eq.Add(string.Empty);
			}
			c.Equips = eq;
		}

		// サーバーの累計はこの回の撃破も含んでいる
		if (Has(src, "beat_counts") && src["beat_counts"].IsArray) {
			removeBeatCountsOf(totalBeatCountByChar, charaId);
			removeBeatCountsOf(workBeatCountByChar, charaId);
			var arr = src["beat_counts"];
			for (int i = 0; i < arr.Count; i++) {
				var key = UniRx.Tuple.Create(charaId, ElementInt(arr[i], 0));
				var e = HSDTotalMonsterBeatCountByChar.Construct(key);
				e.Count = ElementInt(arr[i], 1);
				totalBeatCountByChar[key] = e;
			}
		}

		if (isNew) {
			c.ResetHPInfoFromLastServerState();
		}

		HCCharaCache[objId] = c;
	}

	static void removeBeatCountsOf(Dictionary<UniRx.Tuple<int, int>, HSDTotalMonsterBeatCountByChar> d, int charaId)
	{
		var keys = new List<UniRx.Tuple<int, int>>();
		foreach (var kv in d) {
			if (kv.Key.Item1 == charaId) { keys.Add(kv.Key); }
		}
		foreach (var k in keys) {
			d.Remove(k);
		}
	}

	public void ReadCharListInfo(List<JsonData> src)
	{
		if (src == null) { return; }
		foreach (var e in src) {
			ReadCharInfo(e);
		}
		BuildCache();
	}

	/// 装備一つ。同じobj_idの装備はその場で更新する
	public BCEquipEntry ReadEquipInfo(JsonData src)
	{
		if (src == null || !src.IsObject) { return null; }
		string objId = ReadString(src, "obj_id", null);
		if (string.IsNullOrEmpty(objId)) {
			if (!Has(src, "bc_user_equip")) { return null; }
			objId = HoneycombObjectLocal.GenerateObjectId(src["bc_user_equip"].ToString());
		}

		BCEquipEntry e;
		if (!BCEquipCache.TryGetValue(objId, out e)) {
			e = new BCEquipEntry();
			e.HoneyCombObjectId = objId;
			e.SetSkills(padAttrs(new List<HSDItemActiveAttr>()), padSkills(new List<HSDItemPassiveSkill>()));
			e.SetValues(0f, 0f);
			equips.Add(e);
			BCEquipCache[objId] = e;
		}

		if (Has(src, "attrs") || Has(src, "pasvs")) {
			var al = Has(src, "attrs") ? HSDItemActiveAttr.ReadEntryFromList(src["attrs"]) : e.ActiveAttrs;
			var pl = Has(src, "pasvs") ? HSDItemPassiveSkill.ReadEntry(src["pasvs"]) : e.PassiveSkills;
			e.SetSkills(padAttrs(al), padSkills(pl));
		}
		if (Has(src, "values") && src["values"].IsArray) {
			var v = src["values"];
			float main = v.Count > 0 && v[0] != null ? (float)JsonDataExt.GetDouble(v[0]) : 0f;
			float sub = v.Count > 1 && v[1] != null ? (float)JsonDataExt.GetDouble(v[1]) : 0f;
			e.SetValues(main, sub);
		}
		e.BoxType = ReadInt(src, "box_type", e.BoxType);
		if (Has(src, "fav")) {
			e.IsFavoriteLock = ReadBool(src, "fav", false);
			e.ApplyFavLock();
		}
		e.CreatedAt = ReadLong(src, "created_at", e.CreatedAt);
		return e;
	}

	static List<HSDItemActiveAttr> padAttrs(List<HSDItemActiveAttr> l)
	{
		var r = new List<HSDItemActiveAttr>(l);
		while (r.Count < 3) {
			var a = new HSDItemActiveAttr();
			a.AttrType = HSActiveAttrType.None;
			r.Add(a);
		}
		return r;
	}

	static List<HSDItemPassiveSkill> padSkills(List<HSDItemPassiveSkill> l)
	{
		var r = new List<HSDItemPassiveSkill>(l);
		while (r.Count < 5) {
			var p = new HSDItemPassiveSkill();
			p.PassiveSkillId = -1;
			r.Add(p);
		}
		return r;
	}

	/// 期限付きアイテム
	public void ReadItemInfo(JsonData src)
	{
		if (src == null || !src.IsObject || !Has(src, "basic_item")) { return; }
		string objId = ReadString(src, "obj_id", null);
		if (string.IsNullOrEmpty(objId)) {
			objId = HoneycombObjectLocal.GenerateObjectId(src["basic_item"].ToString());
		}
		var it = kigenItems.Find(k => k.ObjId == objId);
		if (it == null) {
			it = new KigenItem();
			it.ObjId = objId;
			kigenItems.Add(it);
		}
		it.ItemId = ReadInt(src, "basic_item", it.ItemId);
		it.ExpiredAt = ReadLong(src, "expired_at", it.ExpiredAt);
	}

	/// 交換などの応答の create_models / update_models を種類ごとに取り込む
	void readModels(JsonData response)
	{
		if (response == null || !response.IsObject) { return; }
		var all = new List<JsonData>();
		all.AddRange(BCJsonDataExt.GetCreateModels(response));
		all.AddRange(BCJsonDataExt.GetUpdateModels(response));
		foreach (var obj in all) {
			if (obj.ContainsKey("bc_user_equip")) {
				ReadEquipInfo(obj);
			} else if (obj.ContainsKey("chara_id")) {
				ReadCharInfo(obj);
			} else if (obj.ContainsKey("mahouseki")) {
				ReadUserStockInfo(obj);
			} else if (obj.ContainsKey("user_name") || obj.ContainsKey("last_char_id")) {
				ReadBasicInfo(obj);
			} else if (obj.ContainsKey("basic_item")) {
				ReadItemInfo(obj);
			}
		}
		BuildCache();
	}

	/// キャラ加入（ExchangeChara の応答）
	public void AddOnJoin(JsonData response)
	{
		readModels(response);
	}

	/// 合成チュートリアル完了の付与（ADD_FLAG_TUT_G の応答）
	public void AddOnGouseiTutorialCompleted(JsonData response)
	{
		readModels(response);
		AddFlag("TutorialGousei");
	}

	/// LOGIN_BONUS の応答 info.login_bonus = [{"event_id","count"}]
	public void ParseLoginBonusResult(JsonData response)
	{
		LBResult = new List<LoginBonusResultEntry>();
		if (response == null || !Has(response, "info")) { return; }
		var info = response["info"];
		if (!Has(info, "login_bonus") || !info["login_bonus"].IsArray) { return; }
		var arr = info["login_bonus"];
		for (int i = 0; i < arr.Count; i++) {
			var o = arr[i];
			if (o == null || !o.IsObject || !Has(o, "event_id")) { continue; }
			var e = new LoginBonusResultEntry();
			e.EventId = o["event_id"].ToString();
			e.Count = ReadInt(o, "count", 1);
			LBResult.Add(e);
		}
	}

	/// キャッシュを組み直す（装備のobj_id表）
	public void BuildCache()
	{
		if (HCCharaCache == null) {
			HCCharaCache = new Dictionary<string, HSDCharaEntry>();
		}
		BCEquipCache = new Dictionary<string, BCEquipEntry>();
		foreach (var e in equips) {
			BCEquipCache[e.HoneyCombObjectId] = e;
		}
	}

	/// 装備を一つ持ち物に加える
	public void AddItem(ItemBaseInterface item)
	{
		if (item == null) { return; }
		var e = BCEquipEntry.CreateFromIbi(item);
		var tag = item as ItemTaggableEntry;
		e.IsFavoriteLock = tag != null && tag.IsFavoriteLock;
		e.ApplyFavLock();
		var old = equips.FindIndex(x => x.HoneyCombObjectId == e.HoneyCombObjectId);
		if (old >= 0) {
			equips[old] = e;
		} else {
			equips.Add(e);
		}
		BCEquipCache[e.HoneyCombObjectId] = e;
	}

	#endregion

	#region フラグ

	public bool CheckFlag(string flag)
	{
		return OtherFlags.Contains(flag);
	}

	public void AddFlag(string flag)
	{
		OtherFlags.AddIfNotExists(flag);
	}

	#endregion

	#region キャラ

	List<HSDCharaEntry> orderedCharas()
	{
		var l = new List<HSDCharaEntry>(HCCharaCache.Values);
		l.Sort((a, b) => a.CharaId - b.CharaId);
		return l;
	}

	public HSDCharaEntry GetCurrentChara()
	{
		HSDCharaEntry c;
		if (!string.IsNullOrEmpty(HCCurrentSelectedCharObjId) && HCCharaCache.TryGetValue(HCCurrentSelectedCharObjId, out c)) {
			return c;
		}
		var l = orderedCharas();
		return l.Count > 0 ? l[0] : null;
	}

	public HSDCharaEntry CurrentChara { get { return GetCurrentChara(); } }

	public int CurrentCharId {
		get {
			var c = GetCurrentChara();
			return c == null ? 0 : c.CharaId;
		}
	}

	public int CurrentLevel {
		get {
			var c = GetCurrentChara();
			return c == null ? 0 : c.CappedLevel;
		}
	}

	public void SetCurrentCharId(int charaId)
	{
		var c = GetChara(charaId);
		if (c != null) {
			HCCurrentSelectedCharObjId = c.CharObjId;
		}
	}

	public HSDCharaEntry GetChara(int charaId)
	{
		foreach (var c in HCCharaCache.Values) {
			if (c.CharaId == charaId) {
				return c;
			}
		}
		return null;
	}

	public HSDCharaEntry GetCharaDataById(int charaId)
	{
		return GetChara(charaId);
	}

	public bool HasChara(int charaId)
	{
		return GetChara(charaId) != null;
	}

	public int GetCurrentLevelById(int charaId)
	{
		var c = GetChara(charaId);
		return c == null ? 0 : c.CappedLevel;
	}

	public HSDCharaEntry GetCharaDataByOrderedIndex(int n)
	{
		var l = orderedCharas();
		if (n < 0 || n >= l.Count) { return null; }
		return l[n];
	}

	public int GetCharaCounts()
	{
		return HCCharaCache.Count;
	}

	public int[] GetCharaIds()
	{
		return orderedCharas().Map(c => c.CharaId);
	}

	/// キャラバンのテントに出せる所持キャラ（選択中のキャラと出せないキャラを除く）
	public int[] GetCharaIdsForCaravan()
	{
		var r = new List<int>();
		int current = CurrentCharId;
		foreach (var c in orderedCharas()) {
			if (c.CharaId == current) { continue; }
			if (Array.IndexOf(CharaPersonalMaster.CharShopPriceEntry.CaravanExcludeCharIds, c.CharaId) >= 0) { continue; }
			r.Add(c.CharaId);
		}
		return r.ToArray();
	}

	/// 選択中のキャラのHPを全快にする
	public void RecoverCurrentCharHPFull(MainGameData mgd)
	{
		var c = GetCurrentChara();
		if (c == null) { return; }
		c.LastUpdate = UnixEpochTimeLogic.GetUnixEpochTime(DateTime.UtcNow) - mgd.CorrectionSec;
		c.ServerHPPerCent = 100;
		c.ServerLastUpdate = c.LastUpdate;
		c.RecoverHP(this);
	}

	#endregion

	#region アウェイクスキル

	public int[] GetAllAwakeSkillIds(int charaId)
	{
		var ids = CharaPersonalMaster.GetEntryById(charaId).AwakeSkillIds;
		return ids == null ? new int[0] : ids;
	}

	Dictionary<int, int> awakeLevels(int charaId, int level)
	{
		var r = new Dictionary<int, int>();
		foreach (var aid in GetAllAwakeSkillIds(charaId)) {
			var entry = AwakeSkillMaster.GetSkillEntry(aid);
			r[aid] = entry == null ? 0 : entry.JudgeCurrentLevelByCharID(this, charaId, level);
		}
		return r;
	}

	/// 各アウェイクスキルの今のレベル（GetAllAwakeSkillIds と同じ並び、まだ使えないものは -1）
	public List<int> GetAvailableAwakeSkills(int charaId, int level)
	{
		var lv = awakeLevels(charaId, level);
		var r = new List<int>();
		foreach (var aid in GetAllAwakeSkillIds(charaId)) {
			r.Add(lv[aid] > 0 ? lv[aid] : -1);
		}
		return r;
	}

	public AwakeSkillMaster.AwakeSkillLevelEntries GetAvailableAwakeEntires(int charaId, int level)
	{
		return AwakeSkillMaster.GetSkillEntries(GetAllAwakeSkillIds(charaId), awakeLevels(charaId, level));
	}

	/// 選択中のキャラのアウェイクスキルのレベルを計算しなおす
	public void CalclateAvailableEntries()
	{
		var r = new Dictionary<int, int>();
		var c = GetCurrentChara();
		if (c != null) {
			foreach (var aid in GetAllAwakeSkillIds(c.CharaId)) {
				var entry = AwakeSkillMaster.GetSkillEntry(aid);
				r[aid] = entry == null ? 0 : entry.JudgeCurrentLevel(this);
			}
		}
		workCurrentAwakeLevel = r;
	}

	public List<AwakeSkillMaster.SAInfo> GetCurrentSAIDs()
	{
		CalclateAvailableEntries();
		return AwakeSkillMaster.GetAvailableSAIDs(CurrentCharId, workCurrentAwakeLevel);
	}

	#endregion

	#region 撃破数

	public void AddWorkBeatCountByChar(int charaId, int monsterId)
	{
		var key = UniRx.Tuple.Create(charaId, monsterId);
		HSDTotalMonsterBeatCountByChar e;
		if (!workBeatCountByChar.TryGetValue(key, out e)) {
			e = HSDTotalMonsterBeatCountByChar.Construct(key);
			workBeatCountByChar[key] = e;
		}
		e.Count++;
	}

	/// 確定した累計（ダンジョン内の分は ApplyWorkValues で入る）
	int totalBeatCount(int monsterId, int charaId)
	{
		HSDTotalMonsterBeatCountByChar e;
		return totalBeatCountByChar.TryGetValue(UniRx.Tuple.Create(charaId, monsterId), out e) ? e.Count : 0;
	}

	public bool CheckTotalBeatEnemyCount(int monsterId, int count, int charaId)
	{
		return totalBeatCount(monsterId, charaId) >= count;
	}

	public bool CheckTotalBeatEnemyCountForCurrentChar(int monsterId, int count)
	{
		return CheckTotalBeatEnemyCount(monsterId, count, CurrentCharId);
	}

	/// ダンジョン内の作業値を確定させる（結果送信の後）
	public void ApplyWorkValues()
	{
		foreach (var kv in workBeatCountByChar) {
			HSDTotalMonsterBeatCountByChar e;
			if (!totalBeatCountByChar.TryGetValue(kv.Key, out e)) {
				e = HSDTotalMonsterBeatCountByChar.Construct(kv.Key);
				totalBeatCountByChar[kv.Key] = e;
			}
			e.Count += kv.Value.Count;
		}
		workBeatCountByChar.Clear();
	}

	/// この回の撃破数を挑戦中ダンジョンのクエスト用撃破数に足す
	public void ApplyBeatCountInSession(Dictionary<int, int> sessionBeatCount)
	{
		if (sessionBeatCount == null) { return; }
		foreach (var kv in sessionBeatCount) {
			var key = UniRx.Tuple.Create(CurrentTryingDungeonId, kv.Key);
			HSDQuestDungeonMonsterBeatCount e;
			if (!questBeatCounts.TryGetValue(key, out e)) {
				e = HSDQuestDungeonMonsterBeatCount.Construct(key);
				questBeatCounts[key] = e;
			}
			e.Count += kv.Value;
		}
	}

	public int GetMonsterBeatCountInDungeon(int did, int monsterId)
	{
		HSDQuestDungeonMonsterBeatCount e;
		return questBeatCounts.TryGetValue(UniRx.Tuple.Create(did, monsterId), out e) ? e.Count : 0;
	}

	#endregion

	#region ステージ・ダンジョンの進行

	public bool IsStageCleared(int sid)
	{
		return JsonDataExt.ContainsKey(progressPart("stages"), sid.ToString());
	}

	public int GetStarValueByStage(int sid)
	{
		var stages = progressPart("stages");
		var key = sid.ToString();
		if (!Has(stages, key)) { return 0; }
		return ReadInt(stages[key], "stars", 0);
	}

	public float GetStarAverageInDungeon(List<DungeonStage.StageEntry> stages)
	{
		if (stages == null || stages.Count == 0) { return 0f; }
		int total = 0;
		foreach (var s in stages) {
			total += GetStarValueByStage(s.sid);
		}
		return (float)total / stages.Count;
	}

	public void SetScoreInStage(int sid, int score)
	{
		var scores = progressPart("scores");
		var key = sid.ToString();
		int old = ReadInt(scores, key, 0);
		if (score > old || !Has(scores, key)) {
			scores[key] = Math.Max(score, old);
		}
	}

	/// 挑戦中のステージをクリア済みにする。
	/// 0: もともとクリア済み 1: 初めてのクリア 2: 初めてのクリアでダンジョンが開いた
	public int SetStageCleared()
	{
		int sid = CurrentTryingStageId;
		var stages = progressPart("stages");
		var key = sid.ToString();
		bool already = Has(stages, key);
		if (!already || !stages[key].IsObject) {
			stages[key] = NewObject();
		}
		var ent = stages[key];
		ent["stars"] = Math.Max(ReadInt(ent, "stars", 0), CurrentStars);

		HSDQuestDungeonClearState cs;
		if (!dungeonClearStates.TryGetValue(CurrentTryingDungeonId, out cs)) {
			cs = HSDQuestDungeonClearState.Construct(CurrentTryingDungeonId);
			dungeonClearStates[CurrentTryingDungeonId] = cs;
		}
		cs.ClearCount++;

		if (already) {
			return 0;
		}
		return DungeonStage.CheckAnyDungeonUnlocked(sid) >= 0 ? 2 : 1;
	}

	public bool[] GetCurrentRewardState(int did)
	{
		HSDQuestDungeonClearState cs;
		if (!dungeonClearStates.TryGetValue(did, out cs)) {
			return new bool[3];
		}
		return new bool[] { cs.IsRewardEarned01, cs.IsRewardEarned02, cs.IsRewardEarned03 };
	}

	/// 突入前のクエスト達成状態と星の数を覚える（リザルトで比べる）
	public void StoreQuestStateBeforeEnter()
	{
		QuestClearStateForResult = QuestMaster.CheckQuestState(CurrentTryingDungeonId, this, new int[3]);
		BeforeStars = GetStarValueByStage(CurrentTryingStageId);
		CurrentStars = BeforeStars;
	}

	public void SetLatesetTryingInfo()
	{
		LatestTryingDungeonId = CurrentTryingDungeonId;
		LatestTryingStageId = CurrentTryingStageId;
	}

	/// ドロップグループをステージで手に入れたと記録する。初めてなら true
	public bool SetDropInStage(int sid, int dropGroup)
	{
		var key = UniRx.Tuple.Create(sid, dropGroup);
		int n;
		stageDrops.TryGetValue(key, out n);
		stageDrops[key] = n + 1;
		return n == 0;
	}

	public int GetDropInStage(int sid, int dropGroup)
	{
		int n;
		return stageDrops.TryGetValue(UniRx.Tuple.Create(sid, dropGroup), out n) ? n : 0;
	}

	/// 今の種類（通常・イベント・修練場）のダンジョン一覧を読む
	public void LoadCurrentDungeonEntries()
	{
		LoadedCurrentDungeons = new List<DungeonStage.DungeonEntry>(DungeonStage.GetCurrentAvailableDungeonList(CurrentDungeonType));
	}

	/// 挑戦するダンジョンとステージが今の一覧に無ければ、一覧の中の一番進んだところにする
	public void SetCurrentDungeonEntries()
	{
		if (LoadedCurrentDungeons == null || LoadedCurrentDungeons.Count == 0) { return; }
		if (DungeonStage.DungeonIdToListIndex(CurrentTryingDungeonId, LoadedCurrentDungeons) >= 0) { return; }
		int did = GetLatestOpenedDungeonId();
		if (DungeonStage.DungeonIdToListIndex(did, LoadedCurrentDungeons) < 0) {
			did = LoadedCurrentDungeons[0].did;
		}
		CurrentTryingDungeonId = did;
		CurrentTryingStageId = GetLatestOpenedStageIdInDungeon(did);
	}

	public void SwitchDungeonSelectTypeRight()
	{
		switch (CurrentDungeonType) {
		case DungeonStage.DungeonType.EventDungeon:
			CurrentDungeonType = DungeonStage.DungeonType.Shuren;
			break;
		case DungeonStage.DungeonType.Shuren:
			CurrentDungeonType = DungeonStage.DungeonType.Normal;
			break;
		default:
			CurrentDungeonType = DungeonStage.DungeonType.EventDungeon;
			break;
		}
		LoadCurrentDungeonEntries();
	}

	public void SwitchDungeonSelectTypeLeft()
	{
		switch (CurrentDungeonType) {
		case DungeonStage.DungeonType.EventDungeon:
			CurrentDungeonType = DungeonStage.DungeonType.Normal;
			break;
		case DungeonStage.DungeonType.Shuren:
			CurrentDungeonType = DungeonStage.DungeonType.EventDungeon;
			break;
		default:
			CurrentDungeonType = DungeonStage.DungeonType.Shuren;
			break;
		}
		LoadCurrentDungeonEntries();
	}

	public int GetLatestOpenedDungeonId()
	{
		return DungeonStage.GetDeepestClearedDungeonId(this, LoadedCurrentDungeons);
	}

	public int GetLatestOpenedStageIdInDungeon(int did)
	{
		return DungeonStage.GetDeepestClearedStageId(did, this);
	}

	/// 時間限定ダンジョン（12時以降・18時以降(JST)にそれぞれ一回、鍵で30分開く）の状態（DungeonStage.DungeonState）
	public int GetLockedDungeonStateForLimitedDungeon(int did)
	{
		if (!DungeonStage.CheckClearCondition(did, this)) {
			return DungeonStage.DungeonState.NotUnlockedWithoutPrompt;
		}
		var now = DateTime.UtcNow;
		string key = did.ToString();
		bool opened = JsonDataExt.ContainsKey(DungeonUnlocked, key) && DungeonUnlocked[key] != null;
		DateTime unlocked = opened ? UnixEpochTimeLogic.CreateDateTime(JsonDataExt.GetLong(DungeonUnlocked[key])) : DateTime.MinValue;
		if (opened && (now - unlocked).TotalMinutes < DungeonStage.MetaPiyoTimeLimit) {
			return DungeonStage.DungeonState.UnlockedWithoutPrompt;
		}

		// 今の開放枠の始まり（JSTの12:00か18:00）
		var jst = now.AddHours(9);
		DateTime slotJst;
		if (jst.Hour >= 18) {
			slotJst = jst.Date.AddHours(18);
		} else if (jst.Hour >= 12) {
			slotJst = jst.Date.AddHours(12);
		} else {
			slotJst = jst.Date.AddHours(-6);
		}
		var slotStart = slotJst.AddHours(-9);
		if (opened && unlocked >= slotStart) {
			return DungeonStage.DungeonState.TemporarilyNotUnlockedWithPrompt;
		}
		return DungeonStage.DungeonState.NotUnlockedWithPrompt;
	}

	#endregion

	#region 突入中のダンジョン

	/// EnterDungeon の応答（予約情報）を覚える。中断からの再開のためファイルにも残す
	public void StoreDungeonInfo(JsonData response)
	{
		EnterData = new BCEnterDungeon(response);
		reservedDropItems.Clear();
		try {
			if (System.IO.File.Exists(enterDataPath)) {
				System.IO.File.Delete(enterDataPath);
			}
			MetaBinary.WriteOnce(enterDataPath, EnterDataVersion, EnterData);
		} catch (System.IO.IOException e) {
			UnityEngine.Debug.LogWarning(e.Message);
		}
	}

	/// 中断したダンジョンの予約情報を読み直す
	public void RestoreDungeonInfo()
	{
		reservedDropItems.Clear();
		if (!System.IO.File.Exists(enterDataPath)) {
			EnterData = null;
			return;
		}
		EnterData = MetaBinary.ReadOnce<BCEnterDungeon>(enterDataPath, EnterDataVersion);
	}

	static string enterDataPath {
		get { return System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, EnterDataFileName); }
	}

	BCEDReservedInfoEntry reservedFloor(int floorId)
	{
		if (EnterData == null || EnterData.Reserved == null) { return null; }
		return EnterData.Reserved.Find(e => e.FloorID == floorId);
	}

	public int GetTotalExp(int floorId)
	{
		var f = reservedFloor(floorId);
		return f == null ? 0 : f.Exp;
	}

	/// 今のフロアで出る宝箱（同じフロアでは同じものを返す）
	public List<ItemBaseInterface> GetCurrentReservedDropItems()
	{
		List<ItemBaseInterface> r;
		if (reservedDropItems.TryGetValue(CurrentTryingFloorId, out r)) {
			return r;
		}
		r = new List<ItemBaseInterface>();
		var f = reservedFloor(CurrentTryingFloorId);
		if (f != null && f.Entries != null) {
			foreach (var d in f.Entries) {
				var e = BCEquipEntry.CreateFromReserved(d, f.FloorID);
				e.IsBoostEntry = d.BoostFlag;
				e.IsNormalEntry = d.NormalFlag;
				r.Add(e);
			}
		}
		reservedDropItems[CurrentTryingFloorId] = r;
		return r;
	}

	public void ReleaseReservedItems()
	{
		reservedDropItems.Clear();
	}

	public void ClearReserveWaveInfo()
	{
		reserveWaves.Clear();
	}

	public void SetReserveWaveInfo(int floorId, List<int> waves)
	{
		reserveWaves.RemoveAll(w => w.FloorId == floorId);
		var info = new HSDReserveWaveInfo();
		info.FloorId = floorId;
		info.WavesDef = waves;
		reserveWaves.Add(info);
	}

	public List<int> GetReserveWaveInfo(int floorId)
	{
		var w = reserveWaves.Find(e => e.FloorId == floorId);
		return (w == null || w.WavesDef == null) ? new List<int>() : w.WavesDef;
	}

	#endregion

	#region 採点とリザルト

	/// クリア時の採点（赤:被ダメージ 青:回復時間 黄:経過時間 各50000点）とクエスト報酬の更新
	public void ApplyCurrentTotalScore(PlayGrowExpResult result, MainGameData mgd)
	{
		result.TotalDamage = mgd.SessionTotalDamage;
		result.TotalRestoreTime = (int)mgd.SessionRestoreTime;
		result.ElapsedTime = mgd.SessionElapsedTime / 60;

		var status = CharactorMaster.GetActiveStatus(this, CurrentCharId, CurrentLevel);
		double maxHP = Math.Max(1, status.TotalMaxHP);
		double target = Math.Max(1, CurrentTryingStageTargetSec);

		result.ScoreForRed = (int)(50000.0 * maxHP / (maxHP + Math.Max(0, result.TotalDamage)));
		result.ScoreForBlue = (int)(50000.0 * target / (target + Math.Max(0, result.TotalRestoreTime)));
		result.ScoreForYellow = result.ElapsedTime <= target ? 50000 : (int)(50000.0 * target / result.ElapsedTime);
		result.ScoreForTotal = result.ScoreForRed + result.ScoreForBlue + result.ScoreForYellow;
		result.ScoreStars = 1 + (result.ScoreForTotal >= 100000 ? 1 : 0) + (result.ScoreForTotal >= 135000 ? 1 : 0);

		if (!DungeonStage.IsShurenDungeon(CurrentTryingDungeonId)) {
			var quests = QuestMaster.CheckQuestState(CurrentTryingDungeonId, this, new int[3]);
			HSDQuestDungeonClearState cs;
			if (!dungeonClearStates.TryGetValue(CurrentTryingDungeonId, out cs)) {
				cs = HSDQuestDungeonClearState.Construct(CurrentTryingDungeonId);
				dungeonClearStates[CurrentTryingDungeonId] = cs;
			}
			cs.IsRewardEarned01 |= quests[0];
			cs.IsRewardEarned02 |= quests[1];
			cs.IsRewardEarned03 |= quests[2];
		}

		latestScore = result;
	}

	/// 結果を取り込んだ後の、コイン・経験値・クリスタル・能力値の前後（キャラの取り込み前に呼ぶ）
	public PlayGrowExpResult ApplyPlayCoinExpScoreResult(MainGameData mgd, int goldBeforeStore)
	{
		var r = new PlayGrowExpResult();
		var c = GetCurrentChara();
		int cid = c.CharaId;
		r.CharIdForMaster = cid;
		r.beforeAwakeLevel = new Dictionary<int, int>(workCurrentAwakeLevel);

		r.BeforeCoin = goldBeforeStore;
		r.AfterCoin = Gold;
		r.BeforeCryS = crystal(crystalsBeforeStore, 0);
		r.BeforeCryM = crystal(crystalsBeforeStore, 1);
		r.BeforeCryL = crystal(crystalsBeforeStore, 2);
		r.AfterCryS = crystal(Crystals, 0);
		r.AfterCryM = crystal(Crystals, 1);
		r.AfterCryL = crystal(Crystals, 2);

		r.BeforExp = c.TotalExp;
		r.AfterExp = c.TotalExp + mgd.SessionReservedExp;
		r.BeforeLv = c.CappedLevel;
		int afterLv = CharactorMaster.GetMaxEntry(cid, r.AfterExp).Level;
		r.AfterLv = Math.Min(40, Math.Max(r.BeforeLv, afterLv));
		r.afterAwakeLevel = awakeLevels(cid, r.AfterLv);

		var before = CharactorMaster.GetActiveStatus(this, cid, r.BeforeLv);
		var after = CharactorMaster.GetActiveStatus(this, cid, r.AfterLv);
		r.BeforeMaxHP = before.TotalMaxHP;
		r.BeforeAttack = before.TotalStrength;
		r.BeforeDefence = before.TotalDefence;
		r.AfterMaxHP = after.TotalMaxHP;
		r.AfterAttack = after.TotalStrength;
		r.AfterDefence = after.TotalDefence;

		if (latestScore != null) {
			r.ScoreForRed = latestScore.ScoreForRed;
			r.ScoreForBlue = latestScore.ScoreForBlue;
			r.ScoreForYellow = latestScore.ScoreForYellow;
			r.ScoreForTotal = latestScore.ScoreForTotal;
			r.ScoreStars = latestScore.ScoreStars;
			r.TotalDamage = latestScore.TotalDamage;
			r.TotalRestoreTime = latestScore.TotalRestoreTime;
			r.ElapsedTime = latestScore.ElapsedTime;
		}
		return r;
	}

	static int crystal(List<int> l, int i)
	{
		return (l != null && l.Count > i) ? l[i] : 0;
	}

	#endregion

	#region 在庫の操作

	/// 無償の魔法石から先に使う
	public void ConsumeMahouseki(int amount)
	{
		int fromFree = Math.Min(amount, FreeMahouseki);
		FreeMahouseki -= fromFree;
		MoneyMahouseki = Math.Max(0, MoneyMahouseki - (amount - fromFree));
	}

	public void AddConsmubles(int index, int delta)
	{
		while (Consumables.Count <= index) {
			Consumables.Add(0);
		}
		Consumables[index] += delta;
	}

	public void DecrAdMovieCount()
	{
		if (MovieAdCount > 0) {
			MovieAdCount--;
		}
	}

	/// 年齢区分（1:16歳未満 2:16〜19歳 3:20歳以上）ごとの月の課金上限（0は上限なし）
	public int KakinSeigen(int ageCategory)
	{
		switch (ageCategory) {
		case 1: return 5000;
		case 2: return 10000;
		default: return 0;
		}
	}

	List<KigenItem> validKigenItems()
	{
		long now = UnixEpochTimeLogic.GetUnixEpochTime(DateTime.UtcNow);
		var l = kigenItems.FindAll(k => k.ExpiredAt <= 0 || k.ExpiredAt > now);
		// 期限の近いものから。期限の無いもの(0)は最後
		l.Sort((a, b) => (a.ExpiredAt <= 0 ? long.MaxValue : a.ExpiredAt).CompareTo(b.ExpiredAt <= 0 ? long.MaxValue : b.ExpiredAt));
		return l;
	}

	/// 期限付き回復薬を持っているか
	public bool ExistKigenAriKaihuku()
	{
		return validKigenItems().Count > 0;
	}

	/// 期限の近い回復薬のobj_id
	public string GetKigenAriKaihukuId()
	{
		var l = validKigenItems();
		return l.Count > 0 ? l[0].ObjId : string.Empty;
	}

	public void UseKigenAriKaihuku(string objId)
	{
		kigenItems.RemoveAll(k => k.ObjId == objId);
	}

	/// 持ち物一覧（消費アイテム・メダル・期限付きアイテム）
	public List<PossessionItemData> CreatePossessionItemDataList()
	{
		var r = new List<PossessionItemData>();
		for (int i = 0; i < Consumables.Count; i++) {
			if (Consumables[i] > 0) {
				r.Add(new PossessionItemData(Consumables[i], i, false, DateTime.MaxValue));
			}
		}
		for (int i = 0; i < Specials.Count; i++) {
			if (Specials[i] > 0) {
				r.Add(new PossessionItemData(Specials[i], 100 + i, false, DateTime.MaxValue));
			}
		}
		foreach (var k in validKigenItems()) {
			var kigen = k.ExpiredAt > 0 ? UnixEpochTimeLogic.CreateDateTime(k.ExpiredAt) : DateTime.MaxValue;
			r.Add(new PossessionItemData(1, k.ItemId, k.ExpiredAt > 0, kigen));
		}
		return r;
	}

	#endregion

	#region 装備

	static string itemTypeOf(EquipWindowState.TabName tab)
	{
		switch (tab) {
		case EquipWindowState.TabName.Weapon: return ItemsMaster.ItemTypeStringWeapon;
		case EquipWindowState.TabName.Shield: return ItemsMaster.ItemTypeStringShield;
		case EquipWindowState.TabName.Accessory: return ItemsMaster.ItemTypeStringAccessory;
		default: return null;
		}
	}

	static int slotOf(EquipWindowState.TabName tab)
	{
		switch (tab) {
		case EquipWindowState.TabName.Weapon: return 0;
		case EquipWindowState.TabName.Shield: return 1;
		case EquipWindowState.TabName.Accessory: return 2;
		default: return -1;
		}
	}

	static int slotOf(string itemType)
	{
		if (itemType == ItemsMaster.ItemTypeStringWeapon) { return 0; }
		if (itemType == ItemsMaster.ItemTypeStringShield) { return 1; }
		if (itemType == ItemsMaster.ItemTypeStringAccessory) { return 2; }
		return -1;
	}

	static string itemTypeOf(BCEquipEntry e)
	{
		var ent = ItemsMaster.GetEntry(e.AbstractItemId);
		return ent == null ? null : ent.ItemType;
	}

	public List<BCEquipEntry> AllEquipInTab(EquipWindowState.TabName tab)
	{
		string t = itemTypeOf(tab);
		if (t == null) { return new List<BCEquipEntry>(); }
		return equips.FindAll(e => itemTypeOf(e) == t);
	}

	BCEquipEntry equipAt(EquipWindowState.TabName tab, int pos)
	{
		var l = AllEquipInTab(tab);
		if (pos < 0 || pos >= l.Count) { return null; }
		return l[pos];
	}

	BCEquipEntry equipOf(HSDCharaEntry c, int slot)
	{
		if (c == null || c.Equips == null || slot < 0 || c.Equips.Count <= slot) { return null; }
		var id = c.Equips[slot];
		BCEquipEntry e;
		if (string.IsNullOrEmpty(id) || !BCEquipCache.TryGetValue(id, out e)) { return null; }
		return e;
	}

	public BCEquipEntry CurrentEquipItem(int slot)
	{
		return equipOf(GetCurrentChara(), slot);
	}

	public BCEquipEntry GetCurrentEquip(EquipWindowState.TabName tab, int pos)
	{
		return equipAt(tab, pos);
	}

	public int GetItemAmount(EquipWindowState.TabName tab)
	{
		return AllEquipInTab(tab).Count;
	}

	public int GetAmountOfEquipOfEachTab(EquipWindowState.TabName tab)
	{
		return AllEquipInTab(tab).Count;
	}

	public int GetTotalItemAmount()
	{
		return equips.Count;
	}

	public bool GetIsEquipMax()
	{
		return equips.Count > MaxEquips;
	}

	/// ページ数（空でも1ページ）
	public int GetPageForEquipWindow(EquipWindowState.TabName tab, int cellsInPage)
	{
		int n = GetItemAmount(tab);
		if (cellsInPage <= 0 || n == 0) { return 1; }
		return (n + cellsInPage - 1) / cellsInPage;
	}

	/// ページに並ぶ装備（空きは null）
	public List<ItemIconEntry> GetDrawEntries(EquipWindowState.TabName tab, int page, int cellsInPage)
	{
		var r = new List<ItemIconEntry>();
		var l = AllEquipInTab(tab);
		for (int i = 0; i < cellsInPage; i++) {
			int pos = page * cellsInPage + i;
			r.Add(page >= 0 && pos < l.Count ? l[pos] : null);
		}
		return r;
	}

	public int GetItemId(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? -1 : e.AbstractItemId;
	}

	public int GetIconGrade(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? -1 : e.ItemIconGrade;
	}

	public int GetMainValue(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? 0 : toInt(e.MainValue);
	}

	public int GetSubValue(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? 0 : toInt(e.SubValue);
	}

	static int toInt(float f)
	{
		return float.IsNaN(f) ? 0 : (int)f;
	}

	public List<HSDItemActiveAttr> GetActiveSkills(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? null : e.ActiveAttrs;
	}

	public List<HSDItemPassiveSkill> GetPassiveSkills(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e == null ? null : e.PassiveSkills;
	}

	public bool IsFavorite(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		return e != null && e.IsFavoriteLock;
	}

	public void SwitchFavorite(EquipWindowState.TabName tab, int pos)
	{
		var e = equipAt(tab, pos);
		if (e != null) {
			e.IsFavoriteLock = !e.IsFavoriteLock;
		}
	}

	/// 送っていないお気に入りの変更を取り消す
	public void InitFavoriteStates()
	{
		foreach (var e in equips) {
			e.IsFavoriteLock = e.OriginalFavLock;
		}
	}

	/// お気に入りの変更を確定し、(付けたobj_id, 外したobj_id) を返す
	public UniRx.Tuple<List<string>, List<string>> ApplyFavs()
	{
		var favs = new List<string>();
		var unfavs = new List<string>();
		foreach (var e in equips) {
			if (!e.IsFavChanged) { continue; }
			if (e.IsFavoriteLock) {
				favs.Add(e.HoneyCombObjectId);
			} else {
				unfavs.Add(e.HoneyCombObjectId);
			}
			e.ApplyFavLock();
		}
		return UniRx.Tuple.Create(favs, unfavs);
	}

	public int GetEquipIndexById(EquipWindowState.TabName tab, HSDCharaEntry c)
	{
		var e = equipOf(c, slotOf(tab));
		if (e == null) { return -1; }
		return AllEquipInTab(tab).IndexOf(e);
	}

	public int CurrentEquipWeaponIndex { get { return GetEquipIndexById(EquipWindowState.TabName.Weapon, GetCurrentChara()); } }
	public int CurrentEquipShieldIndex { get { return GetEquipIndexById(EquipWindowState.TabName.Shield, GetCurrentChara()); } }
	public int CurrentEquipAccessoryIndex { get { return GetEquipIndexById(EquipWindowState.TabName.Accessory, GetCurrentChara()); } }

	/// 装備変更を始める前の装備を選択中のキャラに覚えさせる
	public void StoreCurrentEquipIndexes()
	{
		var c = GetCurrentChara();
		if (c != null && c.Equips != null) {
			c.StoreCurrentEquips();
		}
	}

	/// 装備ウィンドウで選んだ装備を選択中のキャラに付ける
	public void ModifyEquipState(EquipWindowState ws, bool[] canEquip)
	{
		var c = GetCurrentChara();
		if (c == null) { return; }
		if (c.Equips == null) { c.Equips = new List<string>(); }
		while (c.Equips.Count < 3) { c.Equips.Add(string.Empty); }
		for (int i = 0; i < ws.TabNames.Length; i++) {
			if (canEquip != null && canEquip.Length > i && !canEquip[i]) { continue; }
			var tab = ws.TabNames[i];
			var e = equipAt(tab, ws.CurrentCursorPos[tab]);
			if (e == null) { continue; }
			c.Equips[slotOf(tab)] = e.HoneyCombObjectId;
		}
	}

	/// 選択中のキャラのその種類の装備のメイン値
	public int GetCurrentMainValue(EquipWindowState.TabName tab)
	{
		var e = CurrentEquipItem(slotOf(tab));
		return e == null ? 0 : toInt(e.MainValue);
	}

	public int GetCurrentMainValue(string itemType)
	{
		var e = CurrentEquipItem(slotOf(itemType));
		return e == null ? 0 : toInt(e.MainValue);
	}

	public List<HSDItemPassiveSkill> GetCurrentPassiveSkills(EquipWindowState.TabName tab)
	{
		var e = CurrentEquipItem(slotOf(tab));
		return (e == null || e.PassiveSkills == null) ? new List<HSDItemPassiveSkill>() : e.PassiveSkills;
	}

	/// 攻撃力 = (キャラの攻撃力 + 武器 + 戦法) x 倍率 x ステージの攻撃力補正
	public float GetCurrentAttack(float ratio, StageDemoMaster stage)
	{
		var w = CurrentEquipItem(0);
		float atk = CharactorMaster.GetAttack(CurrentCharId, CurrentLevel) + (w == null ? 0f : w.MainValue) + CombatJudgement.TheTacticsEffect.BasicAttackBonus;
		return atk * ratio * (stage == null ? 1f : stage.BuffAtkRatio);
	}

	/// 防御力 = キャラの防御力 + 戦法 + 盾 x 盾補正 + アクセサリ
	public float GetCurrentDefence(float shieldRatio)
	{
		var s = CurrentEquipItem(1);
		var a = CurrentEquipItem(2);
		float def = CharactorMaster.GetDefence(CurrentCharId, CurrentLevel) + CombatJudgement.TheTacticsEffect.BasicDefenseBonus;
		if (s != null) { def += s.MainValue * shieldRatio; }
		if (a != null && !float.IsNaN(a.MainValue)) { def += a.MainValue; }
		return def;
	}

	/// 武器のクリティカル率
	public float GetCurrentCritical {
		get {
			var w = CurrentEquipItem(0);
			return (w == null || float.IsNaN(w.SubValue)) ? 0f : w.SubValue;
		}
	}

	/// 装備の属性攻撃値の合計
	public BasicIntAttributes GetBasicAttrAttackParameters()
	{
		var r = new BasicIntAttributes();
		r.Reset();
		for (int i = 0; i < 3; i++) {
			var e = CurrentEquipItem(i);
			if (e == null) { continue; }
			var a = e.GetAttributesInfo();
			r.FireValue += a.FireValue;
			r.WaterValue += a.WaterValue;
			r.WoodValue += a.WoodValue;
			r.DarkValue += a.DarkValue;
			r.LightValue += a.LightValue;
			r.HeavyValue += a.HeavyValue;
			r.BeastValue += a.BeastValue;
			r.MechValue += a.MechValue;
			r.FlyingValue += a.FlyingValue;
			r.UndeadValue += a.UndeadValue;
			r.MagicalValue += a.MagicalValue;
			r.DragonValue += a.DragonValue;
		}
		return r;
	}

	BCEquipEntry[] equipsOf(HSDCharaEntry c)
	{
		return new BCEquipEntry[] { equipOf(c, 0), equipOf(c, 1), equipOf(c, 2) };
	}

	public string[] GetEquipItemAssetBundlePathesById(HSDCharaEntry c)
	{
		return equipsOf(c).Map(e => e == null ? string.Empty : e.ItemIconAssetBundlePath);
	}

	public string[] GetEquipItemAssetBundlePathes()
	{
		return GetEquipItemAssetBundlePathesById(GetCurrentChara());
	}

	/// 装備中の武器・盾の絵（アクセサリは絵が無いので空）
	public string[] GetEquippedItemImageAssetBundlePathes()
	{
		return equipsOf(GetCurrentChara()).Map(e => e == null ? string.Empty : ItemIcons.GetItemEquipImageAssetBundlePathById(e.AbstractItemId));
	}

	public ItemIconEntry[] GetEquipItemIconEntries()
	{
		return equipsOf(GetCurrentChara()).Map(e => (ItemIconEntry)e);
	}

	public int[] GetItemIconGrades(HSDCharaEntry c)
	{
		return equipsOf(c).Map(e => e == null ? -1 : e.ItemIconGrade);
	}

	public int[] GetItemIconGradesFromCurrentEquips()
	{
		return GetItemIconGrades(GetCurrentChara());
	}

	public List<HSDItemActiveAttr>[] GetEquipItemAttrs(HSDCharaEntry c)
	{
		return equipsOf(c).Map(e => e == null ? null : e.ActiveAttrs);
	}

	public List<HSDItemActiveAttr>[] GetEquipItemAttrs()
	{
		return GetEquipItemAttrs(GetCurrentChara());
	}

	/// 持っている装備すべてのアイコンと絵
	public string[] GetAllItemIconAndEquipImageEntry()
	{
		var r = new List<string>();
		foreach (var e in equips) {
			var icon = e.ItemIconAssetBundlePath;
			var image = ItemIcons.GetItemEquipImageAssetBundlePathById(e.AbstractItemId);
			if (!string.IsNullOrEmpty(icon) && !r.Contains(icon)) { r.Add(icon); }
			if (!string.IsNullOrEmpty(image) && !r.Contains(image)) { r.Add(image); }
		}
		return r.ToArray();
	}

	BCEquipEntry[] selected(EquipWindowState ws)
	{
		var idx = ws.GetCurrentSelectedIndexesForGousei();
		if (idx == null) { return new BCEquipEntry[0]; }
		var l = AllEquipInTab(ws.CurrentTab);
		var r = new List<BCEquipEntry>();
		foreach (var i in idx) {
			if (i >= 0 && i < l.Count) { r.Add(l[i]); }
		}
		return r.ToArray();
	}

	/// 売却に選んだ装備
	public BCEquipEntry[] GetSelectedItem(EquipWindowState ws)
	{
		return selected(ws);
	}

	/// 合成の素材に選んだ装備（合成元を除く）
	public BCEquipEntry[] GetSelectedItemForGousei(EquipWindowState ws)
	{
		var all = selected(ws);
		if (all.Length <= 1) { return new BCEquipEntry[0]; }
		var r = new BCEquipEntry[all.Length - 1];
		Array.Copy(all, 1, r, 0, r.Length);
		return r;
	}

	/// 売却額
	public int GetBaikyakuKakaku(EquipWindowState ws)
	{
		int total = 0;
		foreach (var e in selected(ws)) {
			total += e.MoneyForSell;
		}
		return total;
	}

	/// 合成。合成元（選んだ最初の装備）の属性に、同じ属性を持つ素材の経験値を足す。
	/// successLevel はサーバーの判定（0:通常 1:大成功 2:超成功、経験値 x1 / x1.5 / x2）。
	/// dryRun なら見積もりだけ、そうでなければ合成元を育てて素材を持ち物から除く。
	public GouseiGrowResult Gousei(EquipWindowState ws, int successLevel, bool dryRun)
	{
		var res = new GouseiGrowResult();
		res.SourceIDs = new List<string>();
		var all = selected(ws);
		if (all.Length == 0) {
			res.TargetID = string.Empty;
			return res;
		}

		var target = all[0];
		res.TargetID = target.HoneyCombObjectId;
		var attrs = dryRun ? target.DuplicateForDryRun() : target.ActiveAttrs;

		var gained = new int[attrs.Count];
		for (int s = 1; s < all.Length; s++) {
			var src = all[s];
			res.SourceIDs.Add(src.HoneyCombObjectId);
			if (src.ActiveAttrs == null) { continue; }
			foreach (var sa in src.ActiveAttrs) {
				if (sa.AttrType == HSActiveAttrType.None) { continue; }
				int ti = attrs.FindIndex(a => a.AttrType == sa.AttrType);
				if (ti < 0) { continue; }
				gained[ti] += sa.CalcExpAsResource;
				res.TotalRequiredGold += sa.CalcGoldForResource;
			}
		}

		double mul = 1.0 + 0.5 * Math.Max(0, successLevel);
		var before = new int[attrs.Count, 2];
		for (int i = 0; i < attrs.Count; i++) {
			before[i, 0] = attrs[i].AttrLevel;
			before[i, 1] = attrs[i].AttrExp;
			if (attrs[i].AttrType == HSActiveAttrType.None || gained[i] == 0) { continue; }
			attrs[i].AttrExp += (int)(gained[i] * mul);
			attrs[i].TryLevelUp();
		}

		if (attrs.Count > 0) {
			res.AttrType1 = attrs[0].AttrType;
			res.BeforeLv1 = before[0, 0]; res.BeforeExp1 = before[0, 1];
			res.AfterLv1 = attrs[0].AttrLevel; res.AfterExp1 = attrs[0].AttrExp;
		}
		if (attrs.Count > 1) {
			res.AttrType2 = attrs[1].AttrType;
			res.BeforeLv2 = before[1, 0]; res.BeforeExp2 = before[1, 1];
			res.AfterLv2 = attrs[1].AttrLevel; res.AfterExp2 = attrs[1].AttrExp;
		}
		if (attrs.Count > 2) {
			res.AttrType3 = attrs[2].AttrType;
			res.BeforeLv3 = before[2, 0]; res.BeforeExp3 = before[2, 1];
			res.AfterLv3 = attrs[2].AttrLevel; res.AfterExp3 = attrs[2].AttrExp;
		}

		if (!dryRun) {
			for (int s = 1; s < all.Length; s++) {
				equips.Remove(all[s]);
				BCEquipCache.Remove(all[s].HoneyCombObjectId);
			}
		}
		return res;
	}

	/// 売却などで手放した装備を持ち物から除く
	public void RemoveEquips(string[] objIds)
	{
		foreach (var id in objIds) {
			BCEquipEntry e;
			if (id != null && BCEquipCache.TryGetValue(id, out e)) {
				equips.Remove(e);
				BCEquipCache.Remove(id);
			}
		}
	}

	#endregion
}
