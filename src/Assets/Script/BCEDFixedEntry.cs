/*
 * Holds the data types behind item, equipment and growth results: active attributes with a level
 * and experience, passive skills with numeric parameters, before-and-after growth snapshots, and
 * the equipment entry that carries lists of both. Attribute and passive-skill entries are built
 * from JSON arrays or objects, written to and read from binary streams in a fixed field order, and
 * copied for dry runs so trial level-ups leave the originals unchanged. GouseiGrowResult and
 * PlayGrowExpResult store before and after values and derive differences, gauge positions and
 * level-up flags from them, with the gauges using HSDItemActiveAttr's experience table.
 * BCEquipEntry keeps its active and passive lists, takes its item id from its object id, and
 * computes sale price, icon grade and cached attack-attribute totals from those lists and master
 * tables.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Pairs an event id with a count.
/// </summary>
public class LoginBonusResultEntry {
	public string EventId { get; set; }
	public int Count { get; set; }
}

/// <summary>
/// Holds a floor id together with a list of integer wave definitions for that floor.
/// </summary>
[Serializable]
public class HSDReserveWaveInfo
{
	public int FloorId;
	public List<int> WavesDef;
}

/* ******************************************************************************
 *
 *  巧成長
 * */
public class GouseiGrowResult {
	
	/// <summary>
	/// Three independent attribute slots, each recording level and experience before and after the
	/// operation, along with the slot's attribute type; a slot keeps HSActiveAttrType.None unless
	/// it is assigned.
	/// </summary>
	public int BeforeLv1;
	public int AfterLv1;
	public int BeforeExp1;
	public int AfterExp1;
	public HSActiveAttrType AttrType1 = HSActiveAttrType.None;

	public int BeforeLv2;
	public int AfterLv2;
	public int BeforeExp2;
	public int AfterExp2;
	public HSActiveAttrType AttrType2 = HSActiveAttrType.None;

	public int BeforeLv3;
	public int AfterLv3;
	public int BeforeExp3;
	public int AfterExp3;
	public HSActiveAttrType AttrType3 = HSActiveAttrType.None;

	public int TotalRequiredGold = 0;
	public string TargetID;
	public List<string> SourceIDs;
	
	/// <summary>
	/// 1 growth value
	/// </summary>
	public int GrowthLv1 { get { return this.AfterLv1 - this.BeforeLv1; } }
	/// <summary>
	/// 2 growth value
	/// </summary>
	public int GrowthLv2 { get { return this.AfterLv2 - this.BeforeLv2; } }
	/// <summary>
	/// 3 growth value
	/// </summary>
	public int GrowthLv3 { get { return this.AfterLv3 - this.BeforeLv3; } }
	
	/// <summary>
	/// 1 純粋にレベルと経験値から計算される今のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float BeforeGauge1 { 
		// Gives the level plus the fraction of the next level already earned: level 4 with 30 exp
		// and a requirement of 120 gives 4 + 30/120 = 4.25.
		get { 
			return this.BeforeLv1 + (float)this.BeforeExp1 / HSDItemActiveAttr.GetRequireExpForLevelup(this.BeforeLv1);
		}
	}
	
	/// <summary>
	/// 2 純粋にレベルと経験値から計算される今のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float BeforeGauge2 { 
		get {
			return this.BeforeLv2 + (float)BeforeExp2 / HSDItemActiveAttr.GetRequireExpForLevelup(this.BeforeLv2);
		} 
	}

	/// <summary>
	/// 3 純粋にレベルと経験値から計算される今のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float BeforeGauge3 { 
		get {
			return this.BeforeLv3 + (float)this.BeforeExp3 / HSDItemActiveAttr.GetRequireExpForLevelup(this.BeforeLv3);
		} 
	}

	
	/// <summary>
	/// 1 処理成果を反映した状態から、現在のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float AfterGauge1 { get {
			// A negative requirement is how the experience table marks a level that cannot advance
			// (TryLevelUp stops on it). Dividing by max(exp, 1) then fills the gauge, so level 10
			// with 50 exp gives 11.0, while level 10 with 0 exp gives 10.0.
			var maxexp = HSDItemActiveAttr.GetRequireExpForLevelup(this.AfterLv1);
			if(maxexp < 0) {
				maxexp = Math.Max(this.AfterExp1, 1);
			}
			return this.AfterLv1 + (float)this.AfterExp1 / maxexp;
		} }
	
	/// <summary>
	/// 2 処理成果を反映した状態から、現在のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float AfterGauge2 { get {
			var maxexp = HSDItemActiveAttr.GetRequireExpForLevelup(this.AfterLv2);
			if(maxexp < 0) {
				maxexp = Math.Max(this.AfterExp2, 1);
			}
			return this.AfterLv2 + (float)this.AfterExp2 / maxexp;
		} }

	/// <summary>
	/// 3 処理成果を反映した状態から、現在のゲージの割合。60%ならば0.6fを返す
	/// </summary>
	public float AfterGauge3 { get { 
			var maxexp = HSDItemActiveAttr.GetRequireExpForLevelup(this.AfterLv3);
			if(maxexp < 0) {
				maxexp = Math.Max(this.AfterExp3, 1);
			}
			return this.AfterLv3 + (float)this.AfterExp3 / maxexp;
		} }
	
	/// <summary>
	/// 1 レベルが上がるとyesを返す。
	/// </summary>
	public bool IsLevelUpLv1 { get { return this.AfterLv1 > this.BeforeLv1; } }
	
	/// <summary>
	/// 2 レベルが上がるとyesを返す。
	/// </summary>
	public bool IsLevelUpLv2 { get { return this.AfterLv2 > this.BeforeLv2; } }

	/// <summary>
	/// 3 レベルが上がるとyesを返す。
	/// </summary>
	public bool IsLevelUpLv3 { get { return this.AfterLv3 > this.BeforeLv3; } }
	
	/// <summary>
	/// Returns true only when all six level and experience pairs are unchanged; the attribute types
	/// and TotalRequiredGold are not compared.
	/// </summary>
	public bool IsNoResults()
	{
		if (this.BeforeExp1 == this.AfterExp1 &&
		    this.BeforeExp2 == this.AfterExp2 &&
		    this.BeforeExp3 == this.AfterExp3 &&
		    this.BeforeLv1 == this.AfterLv1 &&
		    this.BeforeLv2 == this.AfterLv2 &&
		    this.BeforeLv3 == this.AfterLv3) {
			return true;
		}
		return false;
	}


}

/* ******************************************************************************
 *
 *  試練の塔版PGexpresult
 * */
public class PlayGrowExpResult
{
	/// <summary>
	/// Holds before and after values for one character: level, experience, coins, three crystal
	/// kinds, base stats and per-id awake levels, plus scores and battle totals.
	/// </summary>
	public int CharIdForMaster;


	public Dictionary<int,int> beforeAwakeLevel;

	public Dictionary<int,int> afterAwakeLevel;


	/// <summary>
	/// レベル前
	/// </summary>
	public int BeforeLv;

	/// <summary>
	/// レベル後
	/// </summary>
	public int AfterLv;

	/// <summary>
	/// 経験値前
	/// </summary>
	public int BeforExp;

	/// <summary>
	/// 経験値後
	/// </summary>
	public int AfterExp;
	
	
	/// <summary>
	/// コイン前
	/// </summary>
	public int BeforeCoin;
	
	/// <summary>
	/// コイン後
	/// </summary>
	public int AfterCoin;
	
	
	/// <summary>
	/// 光のクリスタル前
	/// </summary>
	public int BeforeCryS;
	
	/// <summary>
	/// 光のクリスタル後
	/// </summary>
	public int AfterCryS;
	
	
	/// <summary>
	/// バイオレットのクリスタル前
	/// </summary>
	public int BeforeCryM;
	
	/// <summary>
	/// バイオレットのクリスタル後
	/// </summary>
	public int AfterCryM;
	
	
	/// <summary>
	/// 漆黒のクリスタル前
	/// </summary>
	public int BeforeCryL;
	
	/// <summary>
	/// 漆黒のクリスタル後
	/// </summary>
	public int AfterCryL;

	public int BeforeMaxHP;
	public int BeforeAttack;
	public int BeforeDefence;
	
	public int AfterMaxHP;
	public int AfterAttack;
	public int AfterDefence;
	
	public int ScoreForRed;
	public int ScoreForBlue;
	public int ScoreForYellow;
	public int ScoreForTotal;
	public int ScoreStars;

	public int TotalDamage;
	public int TotalRestoreTime;
	public int ElapsedTime;

    /// <summary>
    /// Lists only the ids whose awake level went up, each mapped to its new level. For before {1:2,
    /// 2:3} and after {1:4, 2:3} the result is {1:4}. Ids that are in the after map but not in the
    /// before map are never reported, and both maps must be non-null.
    /// </summary>
    public Dictionary<int, int> GetPoweruppedAwakeEntries()
    {
        var r = new Dictionary<int, int>();
        foreach(var kvp in this.beforeAwakeLevel)
        {
            if (!this.afterAwakeLevel.ContainsKey(kvp.Key))
            {
                continue;
            }
            if (this.afterAwakeLevel[kvp.Key] > kvp.Value)
            {
                r[kvp.Key] = this.afterAwakeLevel[kvp.Key];
            }
        }
        return r;
    }

    /// <summary>
	/// レベルが上がるとYesを返す。
	/// </summary>
	public bool IsLevelUp { get { return this.AfterLv > this.BeforeLv; } }

	/// <summary>
	/// コインの成長値を返す
	/// </summary>
	public float DiffCoin(float frame){
		// Spreads the gain over the given frame count, for example 100 to 400 coins over 60 frames
		// gives 5 per frame; a frame of 0 gives infinity or NaN under float division.
		return (float)(this.AfterCoin - this.BeforeCoin)/frame;
	}

	/// <summary>
	/// 光のクリスタルの成長値を返す
	/// </summary>
	public float DiffCryS(float frame){
		return (float)(this.AfterCryS - this.BeforeCryS)/frame;
	}

	/// <summary>
	/// バイオレットのクリスタルの成長値を返す
	/// </summary>
	public float DiffCryM(float frame){
		return (float)(this.AfterCryM - this.BeforeCryM)/frame;
	}

	/// <summary>
	/// 漆黒のクリスタルの成長値を返す
	/// </summary>
	public float DiffCryL(float frame){
		return (float)(this.AfterCryL - this.BeforeCryL)/frame;
	}

	/// <summary>
	/// Each growth value is the after value minus the before value and is negative if the stat
	/// dropped.
	/// </summary>
	public int MaxHPGrowth { get { return AfterMaxHP - BeforeMaxHP; } }
	public int MaxAtkGrowth { get { return AfterAttack - BeforeAttack; } }
	public int MaxDefrowth { get { return AfterDefence - BeforeDefence; } }

}

/// <summary>
/// One active attribute on an item: its type, a level counted from zero, and the experience
/// gathered toward the next level.
/// </summary>
[Serializable]
public class HSDItemActiveAttr : LocalSerializable
{
	public HSActiveAttrType AttrType;
	/// <summary>
	/// lv1 offset
	/// </summary>
	public int AttrLevel;
	public int AttrExp;
	
	/// <summary>
	/// One shared instance with type None, used as the filler for empty attribute slots. Every slot
	/// padded with it refers to this same object.
	/// </summary>
	public static readonly HSDItemActiveAttr Empty;
	
	static HSDItemActiveAttr()
	{
		Empty = new HSDItemActiveAttr();
		Empty.AttrType = HSActiveAttrType.None;
	}
	
	/// <summary>
	/// Writes three Int32 values in the order type, level, exp; Load must read them in that same
	/// order.
	/// </summary>
	public void Write(System.IO.BinaryWriter bw) {
		bw.Write((int)this.AttrType);
		bw.Write(this.AttrLevel);
		bw.Write(this.AttrExp);
	
	}
	
	/// <summary>
	/// The ver argument is not used, so every stream version reads the same three values.
	/// </summary>
	public void Load(System.IO.BinaryReader br, int ver) {
		this.AttrType = (HSActiveAttrType)br.ReadInt32();
		this.AttrLevel = br.ReadInt32();
		this.AttrExp = br.ReadInt32();
	}
	
	/// <summary>
	/// Spends experience one level at a time. With level 0, exp 250 and requirements of 100 and
	/// then 200, it moves to level 1 with 150 exp and stops.
	/// </summary>
	public void TryLevelUp() {
		while(this.AttrExp >= GetRequireExpForLevelup(this.AttrLevel)) {
			// A negative requirement would always pass the loop test and would raise exp when
			// subtracted, so the loop exits here.
			if(GetRequireExpForLevelup(this.AttrLevel) < 0) {
				break;
			}
			this.AttrExp -= GetRequireExpForLevelup(this.AttrLevel);
			this.AttrLevel++;
		}
	}

	/// <summary>
	/// Reads the attribute's table value at the current level from the entry registered for its
	/// type.
	/// </summary>
	public int GetAttrValue() {
		return ActiveAttrs.GetActiveAttrEntryByAttr(this.AttrType).GetTableValue(AttrLevel );
	}

	/// <summary>
	/// 武器レベルの経験値変換レート
	/// </summary>
	public int CalcExpAsResource {
		get { 
			return BCGameLogic.GetGainedExp(this.AttrLevel);
		}
	}
	
	/// <summary>
	/// 武器レベルの所持ゴールド返却レート
	/// </summary>
	public int CalcGoldForResource {
		get { 
			return BCGameLogic.GetRequiredGold(this.AttrLevel);
		}
	}

	/// <summary>
	/// The experience needed to leave a level is the table entry for the next level, so level 0
	/// reads GetRequiredExp(1).
	/// </summary>
	public static int GetRequireExpForLevelup(int level) {
		return BCGameLogic.GetRequiredExp(level+1);
	}

	/// <summary>
	/// Copies the three fields into a new instance so TryLevelUp can run on the copy without
	/// changing this entry.
	/// </summary>
	public HSDItemActiveAttr DuplicateForDryRun()
	{
		var r = new HSDItemActiveAttr();
		r.AttrType = this.AttrType;
		r.AttrLevel = this.AttrLevel;
		r.AttrExp = this.AttrExp;
		return r;
	}
		
	/// <summary>
	/// Expects an array of [type, level, exp] arrays. Items that are not arrays or have fewer than
	/// three values are skipped, and any values after the third are ignored.
	/// </summary>
	public static List<HSDItemActiveAttr> ReadEntryFromList(LitJson.JsonData jsonData)
	{
		var r = new List<HSDItemActiveAttr>();
		//	[1,1,1]
		if(!jsonData.IsArray)
		{
			return r;
		}

		for(int i = 0 ; i < jsonData.Count ; ++i)
		{
			if(!jsonData[i].IsArray)
			{
				continue;
			}
			if(jsonData[i].Count < 3)
			{
				continue;
			}
			var entry = new HSDItemActiveAttr();
			entry.AttrType = (HSActiveAttrType)jsonData[i][0].GetInt();
			entry.AttrLevel = jsonData[i][1].GetInt();
			entry.AttrExp = jsonData[i][2].GetInt();
			r.Add(entry);
		}
		return r;
	}

	/// <summary>
	/// Expects an array of objects with attr_id and lv; exp is optional and defaults to 0. A null
	/// or non-array input gives an empty list.
	/// </summary>
	public static List<HSDItemActiveAttr> ReadEntryFromReserved(LitJson.JsonData jsonData)
	{
		//[
		//{
		//    "attr_id": 20000,
		//    "lv": 2
		//},
		//{
		//    "attr_id": 80000,
		//    "lv": 2
		//},
		//{
		//    "attr_id": 30000,
		//    "lv": 2
		//}
		//]
		var r = new List<HSDItemActiveAttr>();

		if(jsonData == null)
		{
			return r;
		}

		if(!jsonData.IsArray )
		{
			return r;
		}

		for(int i = 0 ; i < jsonData.Count ; ++i)
		{
			var el = jsonData[i];
			var entry = new HSDItemActiveAttr();
			entry.AttrType = (HSActiveAttrType)el["attr_id"].GetInt();
			entry.AttrLevel = el["lv"].GetInt(); 
			entry.AttrExp = el.GetInt("exp",0);
			r.Add(entry);
		}
		return r;
	}
}

public static class HSDItemActiveAttrExt 
{
	/// <summary>
	/// Returns true when any non-None attribute type in source also appears in dst; a null or empty
	/// list on either side gives false.
	/// </summary>
	public static bool Contains(this List<HSDItemActiveAttr> source, List<HSDItemActiveAttr> dst)
	{
		if (source == null) { return false; }
		if (dst == null) { return false; }
		if (source.Count == 0) { return false;  }
		if (dst.Count == 0) { return false; }

		foreach(var sa in source)
		{
			// Because None entries in source are skipped, None never counts as a match, even when
			// dst holds None slots.
			if (sa.AttrType == HSActiveAttrType.None)
			{
				continue;
			}
			foreach(var da in dst)
			{
				if(sa.AttrType == da.AttrType)
				{
					return true;
				}
			}
		}

		return false;
	}
}

/// <summary>
/// Per-element and per-category integer totals, filled by BCEquipEntry.GetAttributesInfo.
/// </summary>
public class BasicIntAttributes {
	public int FireValue;
	public int WaterValue;
	public int WoodValue;
	public int DarkValue;
	public int LightValue;
	public int HeavyValue;
	public int BeastValue;
	public int MechValue;
	public int FlyingValue;
	public int UndeadValue;
	public int MagicalValue;
	public int DragonValue;
	
	/// <summary>
	/// Sets all twelve totals back to zero.
	/// </summary>
	public void Reset() {
		FireValue = 0;
		WaterValue = 0;
		WoodValue = 0;
		DarkValue = 0;
		LightValue = 0;
		HeavyValue = 0;
		BeastValue = 0;
		MechValue = 0;
		FlyingValue = 0;
		UndeadValue = 0;
		MagicalValue = 0;
		DragonValue = 0;
	}
}
public class BasicFloatAttributes {
	public float FireRatio;
	public float WaterRatio;
	public float WoodRatio;
	public float DarkRatio;
	public float LightRatio;	
}
/// <summary>
/// A passive skill id with a list of double parameters; an id of -1 marks an empty slot.
/// </summary>
[Serializable]
public class HSDItemPassiveSkill : LocalSerializable
{
	public int PassiveSkillId;
	private List<double> ParametersD;
	
	/// <summary>
	/// A shared instance whose id is -1 and whose parameter list is null.
	/// </summary>
	public static readonly HSDItemPassiveSkill Empty;
	
	static HSDItemPassiveSkill()
	{
		Empty = new HSDItemPassiveSkill();
		Empty.PassiveSkillId = -1;
	}
	
	/// <summary>
	/// Writes the id and then the parameter list; Load reads them back in the same order.
	/// </summary>
	public void Write(System.IO.BinaryWriter bw) {
		bw.Write(this.PassiveSkillId);
		bw.Write(this.ParametersD);
	}
	
	public void Load(System.IO.BinaryReader br, int ver) {
		this.PassiveSkillId = br.ReadInt32();
		this.ParametersD = GListEx.ReadDoubleList(br);
	}
	
	/// <summary>
	/// Reads the first parameter as a float and returns 0 when the list is null or empty;
	/// ParameterF2 does the same with the second.
	/// </summary>
	public float ParameterF1 {
		get {
			if(this.ParametersD == null)
			{
				return 0.0f;
			}
			if(this.ParametersD.Count < 1)
			{
				return 0.0f;
			}
			return (float)this.ParametersD[0];
		}
	}
	public float ParameterF2 {
		get {
			if(this.ParametersD == null)
			{
				return 0.0f;
			}
			if(this.ParametersD.Count < 2)
			{
				return 0.0f;
			}
			return (float)this.ParametersD[1];
		}
	}

	public HSDItemPassiveSkill DuplicateForDryRun()
	{
		var r = new HSDItemPassiveSkill();
		r.PassiveSkillId = this.PassiveSkillId;
		// The parameter list is copied into a new list so changes made during a dry run do not
		// reach the original.
		r.ParametersD = this.ParametersD == null ? null : new List<double>(this.ParametersD);
		return r;
	}

	/// <summary>
	/// Expects an array of [id, [params...]] arrays; items that are not arrays or have fewer than
	/// two values are skipped.
	/// </summary>
	public static List<HSDItemPassiveSkill> ReadEntry(LitJson.JsonData jsonData)
	{
		var r = new List<HSDItemPassiveSkill>();
		//	[1,1,1]
		if(!jsonData.IsArray)
		{
			return r;
		}
		
		for(int i = 0 ; i < jsonData.Count ; ++i)
		{
			if(!jsonData[i].IsArray)
			{
				continue;
			}
			if(jsonData[i].Count < 2)
			{
				continue;
			}
			var entry = new HSDItemPassiveSkill();
			entry.PassiveSkillId = jsonData[i][0].GetInt();
			entry.ParametersD = jsonData[i][1].GetDoubleArray();
			r.Add(entry);
		}
		return r;
	}

	/// <summary>
	/// Reads the same [id, [params]] layout as ReadEntry, and also returns an empty list for a null
	/// input.
	/// </summary>
	public static List<HSDItemPassiveSkill> ReadEntryFromReserved(LitJson.JsonData jsonData)
	{
		var r = new List<HSDItemPassiveSkill>();
		
		if(jsonData == null)
		{
			return r;
		}
		
		if(!jsonData.IsArray )
		{
			return r;
		}
		
		for(int i = 0 ; i < jsonData.Count ; ++i)
		{
			var el = jsonData[i];
			if(!el.IsArray)
			{
				continue;
			}
			
			if(el.Count < 2)
			{
				continue;
			}
			var entry = new HSDItemPassiveSkill();
			entry.PassiveSkillId = jsonData[i][0].GetInt();
			entry.ParametersD = jsonData[i][1].GetDoubleArray();
			r.Add(entry);
		}
		return r;
	}

	public void SetBaseParameters(string parameters) {
		// Splits on commas and parses each part with double.Parse, so "1.5,2" gives [1.5, 2.0]. An
		// empty or non-numeric part throws, and the existing list is replaced.
		ParametersD = new List<double>(parameters.Split(',').Map(e => double.Parse(e)));
	}
}

/// <summary>
/// Of these members, only HoneyCombObjectId and ExpirationDate keep any data.
/// </summary>
public class BCItemEntry : ItemTaggableEntry,ItemBaseInterface,ServerItemInfo,HCServerProvidedItem,ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry,ItemBoxGradeEntry , ItemDropReservedEntry, HoneycombObjectBase
{
	
	public long ExpirationDate;
	
	// HCServerProvidedItem
	
	private string objId;
	
	// original
	public BCEDFixedEntry OriginalData {
		// Always reads as null, and any value assigned to it is discarded.
		get { return null; }
		set { }
	}

	//ServeritemInfo
	public void SetValues(float Main, float Sub) {
		throw new NotImplementedException();
	}
	
	public int ServerItemIndex {
		get { throw new NotImplementedException();  }
	}

	public void SetSkills (List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv) {
		throw new NotImplementedException();
	}

	public List<HSDItemActiveAttr> DuplicateForDryRun ()
	{
		throw new NotImplementedException ();
	}
	
	public List<HSDItemActiveAttr> ActiveAttrs { get { throw new NotImplementedException(); } }
	public List<HSDItemPassiveSkill> PassiveSkills { get { throw new NotImplementedException(); } }
	
	public int AbstractItemId { get { throw new NotImplementedException(); } }

	public bool IsNewDropGroup { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	public int DropFloor { get { throw new NotImplementedException();  } set { throw new NotImplementedException();  } }
	public bool IsBoostEntry { get { throw new NotImplementedException();  } set { throw new NotImplementedException();  } }
	public bool IsNormalEntry { get { throw new NotImplementedException();  } set { throw new NotImplementedException();  } }

	public int BoxGrade {
		get {
			throw new NotImplementedException();
		}
	}

	public int BoxGradeForDisplay {
		get {
			throw new NotImplementedException();
		}
	}
	
	public int MoneyForSell {
		get {
			throw new NotImplementedException();
		}
	}	
	
	public string ItemIconAssetBundlePath { get {
			throw new NotImplementedException();
		} }
	
	public int ItemIconGrade { get {
			throw new NotImplementedException();
		} }

	public float MainValue {
		get {
			throw new NotImplementedException();
		}
	}
	
	public float SubValue {
		get {
			throw new NotImplementedException();
		}
	}

	public string HoneyCombObjectId {
		get {
			return objId;
		}
		set {
			objId = value;
		} 
	}

	public bool IsFavoriteLock {
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}
}



/// <summary>
/// An equipment item made of an object id whose first underscore-separated part is the item id,
/// active attribute and passive skill lists, box grade, server indices and favorite-lock state.
/// </summary>
[Serializable]
public class BCEquipEntry : ItemTaggableEntry, ItemBaseInterface,ServerItemInfo,HCServerProvidedItem,ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry,ItemBoxGradeEntry , ItemDropReservedEntry, HoneycombObjectBase
{
	// original
	public BCEDFixedEntry OriginalData { 
		get { return this.origData; } 
		set { this.origData = value; }
	}
	
	private BCEDFixedEntry origData;
	
	// others
	private BasicIntAttributes cacheAttr;
	
	/// <summary>
	/// Builds the totals on the first call and returns the same object afterward. The cache is not
	/// rebuilt when al changes, and several attributes of the same type add together.
	/// </summary>
	public BasicIntAttributes GetAttributesInfo() {
		
		if(this.cacheAttr == null) {
			this.cacheAttr = new BasicIntAttributes();
			
			foreach(var attr in this.ActiveAttrs) {
				switch(attr.AttrType) {
				case HSActiveAttrType.AttackFire:
					this.cacheAttr.FireValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackWater:
					this.cacheAttr.WaterValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackWood:
					this.cacheAttr.WoodValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackLight:
					this.cacheAttr.LightValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackDark:
					this.cacheAttr.DarkValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackDragon:
					this.cacheAttr.DragonValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackMagical:
					this.cacheAttr.MagicalValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackUndead:
					this.cacheAttr.UndeadValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackFlying:
					this.cacheAttr.FlyingValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackMech:
					this.cacheAttr.MechValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackBeast:
					this.cacheAttr.BeastValue += attr.GetAttrValue();
					break;
				case HSActiveAttrType.AttackHeavy:
					this.cacheAttr.HeavyValue += attr.GetAttrValue();
					break;
				}
			}
		}
		return this.cacheAttr;
	}
	
	public int ServerId;
	public int SeqIndex;
	
	/// <summary>
	/// al and pl are the active and passive lists that ActiveAttrs and PassiveSkills expose.
	/// SetSkills pads them to at least 3 and 5 entries.
	/// </summary>
	public List<HSDItemActiveAttr> al;
	public List<HSDItemPassiveSkill> pl;
	
	//ItemValuesEntry
	public int BoxType;
	public List<double> UniqParams;
	
	/// <summary>
	/// Replaces UniqParams with exactly two entries, Main at index 0 and Sub at index 1, which
	/// MainValue and SubValue read.
	/// </summary>
	public void SetValues(float Main, float Sub) {
		UniqParams = new List<double>();
		UniqParams.Add(Main);
		UniqParams.Add(Sub);
	}
	
	public long CreatedAt;
	
	private string objId;
	
	/// <summary>
	/// Returns the value of the first attribute whose type matches, and 1 when none matches.
	/// </summary>
	public int GetAttrValue(HSActiveAttrType attr) {
		for(int i = 0 ; i < this.al.Count ; ++i) {
			if(attr == this.al[i].AttrType) {
				return this.al[i].GetAttrValue();
			}
		}
		return 1;
	}
	
	/// <summary>
	/// Shares the source's attribute and skill lists instead of copying them, and copies BoxGrade
	/// into BoxType.
	/// </summary>
	public static BCEquipEntry CreateFromIbi(ItemBaseInterface source) {
		
		var entry = new BCEquipEntry ();
		entry.SetValues (source.MainValue,source.SubValue);
		entry.al = source.ActiveAttrs;
		entry.pl = source.PassiveSkills;
		
		entry.BoxType = source.BoxGrade;

		// When the source has no object id, a new id is generated from its item id and written
		// back onto the source before it is copied here.
		if(string.IsNullOrEmpty(source.HoneyCombObjectId))
		{
			//no honeycomb object 
			source.HoneyCombObjectId = HoneycombObjectLocal.GenerateObjectId(source.AbstractItemId.ToString());
		}
		entry.objId = source.HoneyCombObjectId;
		return entry;	
	}

	public static BCEquipEntry CreateFromReserved(BCEDFixedEntry source,int floorId)
	{
		var entry = new BCEquipEntry();
		entry.al = source.Attrs;
		entry.pl = source.Passives;

		entry.BoxType = source.BoxType ;
		// Puts the item id first so EquipItemId can parse it; the other two parts are fixed.
		entry.objId = string.Format("{0}_1234_1234" , source.ItemId); // アイテムID_生成日時_アイテムタイプ
		entry.ServerId = source.BoxIndex ;
		entry.SeqIndex = source.BoxSeq;
		entry.DropFloor = floorId;

		entry.OriginalData = source;
		return entry;
	}
	
	//ServeritemInfo
	public int ServerItemIndex {
		get { return ServerId; }
	}
	
	// favorite lock

	public bool IsFavoriteLock { get; set; }
	public bool OriginalFavLock { get; set; }
	/// <summary>
	/// True while the current lock differs from the last value committed by ApplyFavLock.
	/// </summary>
	public bool IsFavChanged {
		get {
			return !(IsFavoriteLock == OriginalFavLock);
		}
	}

	/// <summary>
	/// Commits the current lock state, so IsFavChanged reads false until the lock changes again.
	/// </summary>
	public void ApplyFavLock()
	{
		OriginalFavLock = IsFavoriteLock;
	}
	
	// skills
	public void SetSkills (List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv) {
		// Stores the given lists themselves, so padding also grows the caller's lists.
		al = act;
		// Padding adds the shared Empty instance, so every padded active slot is one object and a
		// change made through one slot shows in all of them.
		while(al.Count < 3)
		{
			al.Add(HSDItemActiveAttr.Empty);
		}
		pl = psv;
		// Passive slots are padded with separate new instances whose id is -1, so each slot can be
		// edited on its own.
		while(pl.Count < 5)
		{
			pl.Add(new HSDItemPassiveSkill { PassiveSkillId = -1 });
		}
	}

	/// <summary>
	/// Makes a new list of copies of each active attribute, for dry-run level-ups.
	/// </summary>
	public List<HSDItemActiveAttr> DuplicateForDryRun()
	{
		return new List<HSDItemActiveAttr>(this.al.Map(a => a.DuplicateForDryRun()));
	}
	
	public List<HSDItemActiveAttr> ActiveAttrs { get { return al; } }
	public List<HSDItemPassiveSkill> PassiveSkills { get { return pl; } }
	
	// abstract
	public int AbstractItemId { get { return EquipItemId; } }
	
	public int DropFloor { get; set; }
	public bool IsBoostEntry { get; set; }
	public bool IsNormalEntry { get; set; }
	public bool IsNewDropGroup { get; set; }
	
	public int BoxGrade {
		get {
			return this.BoxType;
		}
	}


	public int BoxGradeForDisplay {
		get {
			// Item id 400 always shows grade 3, whatever its BoxType.
			if(AbstractItemId == 400) {
				return 3;
			}
			return BoxGrade;
		}
	}
	
	/// <summary>
	/// Adds the master base price, 100 per attribute level, and the price of each passive skill
	/// found for the item's type. For example, base 500, levels 2, 0 and 1, and one skill priced
	/// 200 give 500 + 300 + 200 = 1000. Skills with no master entry add nothing.
	/// </summary>
	public int MoneyForSell {
		get {
			var ent = ItemsMaster.GetEntry(AbstractItemId);
			var price = ent.BasePrice;
			var lv_price = 0;
			al.ForEach(aent => {
				lv_price += aent.AttrLevel * 100;
			});
			var skill_price = 0;
			pl.ForEach(pent => {
				var entry = WeaponSkillMaster.GetSkillEntry(ent.ItemType, pent.PassiveSkillId);
				if(entry == null) {
					return ;
				}
				skill_price += entry.Price;
			});
			return price + lv_price + skill_price;
		}
	}
	
	public string ItemIconAssetBundlePath { get {
			var eitem_ent = ItemsMaster.GetEntry(EquipItemId);
			return ItemIcons.GetItemIconAssetBundlePath(eitem_ent);
		} }
	
	/// <summary>
	/// Chest type 3 gives grade 3. Otherwise the count of non-empty passive slots decides: three or
	/// more give 2, one or two give 1, and none gives 0.
	/// </summary>
	public int ItemIconGrade { get {
			if(ItemsMaster.GetEntry(this.AbstractItemId ).ChestType == 3) {
				return 3;
			}
			var cnt = 0;
			for(int i = 0 ; i < this.PassiveSkills.Count ; ++i) {
				if(this.PassiveSkills[i].PassiveSkillId != -1) {
					++ cnt;
				}
			}

			if(cnt >= 3) {
				return 2;
			}
			if(cnt >= 1) {
				return 1;
			}
			return 0;
		} }

	/// <summary>
	/// Returns 0 when SetValues has not been called; otherwise it reads index 0, and SubValue reads
	/// index 1.
	/// </summary>
	public float MainValue {
		get {
			if(UniqParams == null)
			{
				return 0.0f;
			}
			return (float)UniqParams[0];
		}
	}
	
	public float SubValue {
		get {
			if(UniqParams == null)
			{
				return 0.0f;
			}
			return (float)UniqParams[1];
		}
	}
	/// EquipItemId_createepoch_TypeId
	public int EquipItemId { get
		{
			// Parses the part before the first underscore, so "1203_x_y" gives 1203; a null objId
			// throws.
			var splited = objId.Split('_');
			return splited[0].ToInt32();
		} 
	}
	public string EquipItemTypeString {
		get {
			var eitem_ent = ItemsMaster.GetEntry(EquipItemId);
			return eitem_ent.ItemType;
		}
	}

	public string HoneyCombObjectId {
		get {
			return objId;
		}
		set {
			objId = value;
		} 
	}

	/// <summary>
	/// Each string fills the passive slot at the same position, using the "weapon" skill table, so
	/// PassiveSkills needs at least as many entries as strs.
	/// </summary>
	public void SetWeaponPassiveSkills(string[] strs) {
		var cnt = 0;
		foreach(var str in strs) {
			++ cnt;
			// An empty string still advances the slot index, so ["", "12"] fills only slot 1 and
			// leaves slot 0 unchanged.
			if( string.IsNullOrEmpty(str) ) {
				continue;
			}
			var entry = WeaponSkillMaster.GetSkillEntry("weapon", str.ToInt32());
			// Sets the id and then replaces the slot's parameters with the master entry's
			// comma-separated defaults; a missing master entry throws here.
			PassiveSkills[cnt-1].PassiveSkillId = str.ToInt32();
			PassiveSkills[cnt-1].SetBaseParameters(entry.Parameters);
		}
	}

	/// <summary>
	/// Same slot-by-position filling as SetWeaponPassiveSkills, but using the "shield" skill table.
	/// </summary>
	public void SetShieldPassiveSkills(string[] strs) {
		var cnt = 0;
		foreach(var str in strs) {
			++ cnt;
			if( string.IsNullOrEmpty(str) ) {
				continue;
			}
			var entry = WeaponSkillMaster.GetSkillEntry("shield", str.ToInt32());
			PassiveSkills[cnt-1].PassiveSkillId = str.ToInt32();
			PassiveSkills[cnt-1].SetBaseParameters(entry.Parameters);
		}
	}

	/// <summary>
	/// Same slot-by-position filling as SetWeaponPassiveSkills, but using the "accessory" skill
	/// table.
	/// </summary>
	public void SetAccessoryPassiveSkills(string[] strs) {
		var cnt = 0;
		foreach(var str in strs) {
			++ cnt;
			if( string.IsNullOrEmpty(str) ) {
				continue;
			}
			var entry = WeaponSkillMaster.GetSkillEntry("accessory", str.ToInt32());
			PassiveSkills[cnt-1].PassiveSkillId = str.ToInt32();
			PassiveSkills[cnt-1].SetBaseParameters(entry.Parameters);
		}
	}

}
