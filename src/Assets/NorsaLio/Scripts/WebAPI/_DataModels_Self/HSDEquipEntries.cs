/*
 * Three serializable equipment records (weapon, shield and accessory) share one layout: an id, a
 * grade, stat values, three active attribute slots, five passive skill slots, and drop, boost,
 * normal and favorite flags, all exposed through the same set of item interfaces. The id serves as
 * the abstract item id, the icon lookup key and the source of the sell price. Weapons report
 * Attack and Critical as main and sub value, while shields and accessories report Defence and NaN.
 * ItemIconEntryExt compares lists of icon entries by their asset bundle path.
 */
using System;
using System.Collections.Generic;

[Serializable] public class HSDWeaponEntry : ItemTaggableEntry, ItemBaseInterface, ServerItemInfo, HCServerProvidedItem, ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry, ItemBoxGradeEntry, ItemDropReservedEntry, HoneycombObjectBase {
	public int WeaponId;
	public float Attack;
	public float Critical;
	/// <summary>
	/// Grade feeds BoxGrade, BoxGradeForDisplay and ItemIconGrade.
	/// </summary>
	public int Grade;

	public List<HSDItemActiveAttr> activeAttrs;
	public List<HSDItemPassiveSkill> passiveSkills;

	/// <summary>
	/// Fills three active attribute slots with type None, level 0 and exp 0, and five passive slots
	/// with PassiveSkillId -1, so a new entry already has every slot in place for index access.
	/// </summary>
	public HSDWeaponEntry() {
		activeAttrs = new List<HSDItemActiveAttr>();
		for (var i = 0; i < 3; i++) {
			var a = new HSDItemActiveAttr();
			a.AttrType = HSActiveAttrType.None;
			a.AttrLevel = 0;
			a.AttrExp = 0;
			activeAttrs.Add(a);
		}
		passiveSkills = new List<HSDItemPassiveSkill>();
		for (var i = 0; i < 5; i++) {
			var a = new HSDItemPassiveSkill();
			a.PassiveSkillId = -1;
			passiveSkills.Add(a);
		}
	}
	public BCEDFixedEntry OriginalData {
		get {
			return null;
		}
		set {
		}
	}

	#region ItemValuesEntry implementation

	public void SetValues(float Main,float Sub) {
		throw new NotImplementedException ();
	}

	#endregion

	#region ServerItemInfo implementation

	public int ServerItemIndex {
		get {
			throw new NotImplementedException ();
		}
	}

	#endregion

	#region ItemBaseInterface implementation
	public int AbstractItemId {
		get {
			return WeaponId;
		}
	}
	#endregion

	/// <summary>
	/// Backing fields for HoneyCombObjectId, IsBoostEntry, DropFloor and IsNewDropGroup;
	/// BCGameLogic.ProcessNewGetFlag sets IsNewDropGroup.
	/// </summary>
	public string HObjectId;
	public bool isBoost;
	public int DropFloorID;
	bool isNewDropGroup;
	#region HoneycombObjectBase implementation

	public string HoneyCombObjectId {
		get { return HObjectId; }
		set { HObjectId = value; }

	}

	#endregion


	#region ItemDropReservedEntry implementation

	public bool IsNewDropGroup {
		get {
			return isNewDropGroup;
		}
		set {
			isNewDropGroup = value;
		}
	}

	public int DropFloor {
		get {
			return DropFloorID;
		}
		set {
			DropFloorID = value;
		}
	}

	#endregion

	#region boost

	public bool IsBoostEntry {
		get {
			return isBoost;
		}
		set {
			isBoost = value;
		}
	}

	#endregion

	public bool isNormal;
	public bool IsFavorite;

	#region ItemDropReservedEntry implementation

	public bool IsNormalEntry {
		get {
			return isNormal;
		}
		set {
			isNormal = value;
		}
	}
	#endregion

	#region ItemBoxGradeEntry implementation

	public int BoxGrade {
		get {
			return Grade;
		}
	}

	public int BoxGradeForDisplay {
		get {
			// Item id 400 always displays grade 3 whatever its Grade; every other id shows its
			// Grade.
			if (AbstractItemId == 400)
				return 3;
			return BoxGrade;
		}
	}

	#endregion

	#region ItemValuesEntry implementation

	public float MainValue {
		get {
			return Attack;
		}
	}

	public float SubValue {
		get {
			return Critical;
		}
	}

	#endregion

	#region ItemSellableEntry implementation

	public int MoneyForSell {
		get {
			// Integer division of the id, so WeaponId 12345 sells for 123; grade and stats play no
			// part.
			return WeaponId / 100;
		}
	}

	#endregion

	#region ItemSkillsEntry implementation

	public void SetSkills(List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv) {
	}

	public List<HSDItemActiveAttr> ActiveAttrs {
		get {
			return activeAttrs;
		}
	}

	public List<HSDItemPassiveSkill> PassiveSkills {
		get {
			return passiveSkills;
		}
	}

	/// <summary>
	/// Passes each active attribute through its own DuplicateForDryRun and collects the results in
	/// a new list, so adding or removing items in the result leaves activeAttrs unchanged.
	/// </summary>
	public List<HSDItemActiveAttr> DuplicateForDryRun() {
		return new List<HSDItemActiveAttr>(activeAttrs.Map<HSDItemActiveAttr, HSDItemActiveAttr>((a)=> {
			return a.DuplicateForDryRun();
		},new int[]{ }));
	}

	#endregion

	#region ItemIconEntry implementation
	public int ItemIconGrade {
		get {
			return Grade;
		}
	}
	/// <summary>
	/// ItemIconEntryExt keys entries on this path, so two entries with the same id count as the
	/// same icon there.
	/// </summary>
	public string ItemIconAssetBundlePath {
		get {
			return ItemIcons.GetItemIconAssetBundlePathById(WeaponId);
		}
	}
	#endregion

	#region ItemTaggableEntry implementation
	/// <summary>
	/// Returns and sets the same value as the public IsFavorite field.
	/// </summary>
	public bool IsFavoriteLock {
		get {
			return IsFavorite;
		}
		set {
			IsFavorite = value;
		}
	}
	#endregion
}

/// <summary>
/// Same layout as HSDWeaponEntry, with Defence as its only stat and ShieldId as its id.
/// </summary>
[Serializable] public class HSDShieldEntry : ItemTaggableEntry, ItemBaseInterface, ServerItemInfo, HCServerProvidedItem, ItemValuesEntry, ItemIconEntry, ItemSkillsEntry, ItemSellableEntry, ItemBoxGradeEntry, ItemDropReservedEntry, HoneycombObjectBase {
	public int ShieldId;
	public float Defence;
	public int Grade;

	public List<HSDItemActiveAttr> activeAttrs;
	public List<HSDItemPassiveSkill> passiveSkills;

	/// <summary>
	/// Same slot prefill as the weapon: three None attributes and five passive slots with id -1.
	/// </summary>
	public HSDShieldEntry() {
		activeAttrs = new List<HSDItemActiveAttr>();
		for (var i = 0; i < 3; i++) {
			var a = new HSDItemActiveAttr();
			a.AttrType = HSActiveAttrType.None;
			a.AttrLevel = 0;
			a.AttrExp = 0;
			activeAttrs.Add(a);
		}
		passiveSkills = new List<HSDItemPassiveSkill>();
		for (var i = 0; i < 5; i++) {
			var a = new HSDItemPassiveSkill();
			a.PassiveSkillId = -1;
			passiveSkills.Add(a);
		}
	}

	public BCEDFixedEntry OriginalData {
		get {
			return null;
		}
		set {
		}
	}

	#region ItemValuesEntry implementation

	public void SetValues(float Main,float Sub) {
		throw new NotImplementedException ();
	}

	#endregion

	#region ServerItemInfo implementation

	public int ServerItemIndex {
		get {
			throw new NotImplementedException ();
		}
	}

	#endregion

	#region ItemBaseInterface implementation

	public int AbstractItemId {
		get {
			return ShieldId;
		}
	}
	#endregion

	#region HoneycombObjectBase implementation
	/// <summary>
	/// Backing fields for the boost, drop floor and new-drop-group properties below, even though
	/// they sit inside the HoneycombObjectBase region.
	/// </summary>
	public string HObjectId;
	public bool isBoost;
	public int DropFloorID;
	bool isNewDropGroup;

	public string HoneyCombObjectId {
		get { return HObjectId; }
		set { HObjectId = value; }

	}
	#endregion


	#region ItemDropReservedEntry implementation

	public bool IsNewDropGroup {
		get {
			return isNewDropGroup;
		}
		set {
			isNewDropGroup = value;
		}
	}

	public int DropFloor {
		get {
			return DropFloorID;
		}
		set {
			DropFloorID = value;
		}
	}

	#endregion

	#region boost

	public bool IsBoostEntry {
		get {
			return isBoost;
		}
		set {
			isBoost = value;
		}
	}

	#endregion
	public bool isNormal;
	public bool IsFavorite;

	#region ItemBoxGradeEntry implementation

	public int BoxGrade {
		get {
			return Grade;
		}
	}

	public int BoxGradeForDisplay {
		get {
			// As for weapons, id 400 displays grade 3.
			if (AbstractItemId == 400)
				return 3;
			return BoxGrade;
		}
	}

	#endregion


	#region ItemDropReservedEntry implementation

	public bool IsNormalEntry {
		get {
			return isNormal;
		}
		set {
			isNormal = value;
		}
	}
	#endregion

	#region ItemValuesEntry implementation

	public float MainValue {
		get {
			return Defence;
		}
	}

	public float SubValue {
		get {
			// NaN compares unequal and unordered with every value, including itself, so callers
			// must test it with float.IsNaN rather than ==.
			return float.NaN;
		}
	}

	#endregion

	#region ItemSellableEntry implementation

	public int MoneyForSell {
		get {
			// By integer division, ShieldId 12345 sells for 123.
			return ShieldId / 100;
		}
	}

	#endregion

	#region ItemSkillsEntry implementation

	public void SetSkills(List<HSDItemActiveAttr> act,List<HSDItemPassiveSkill> psv) {
	}

	public List<HSDItemActiveAttr> ActiveAttrs {
		get {
			return activeAttrs;
		}
	}

	public List<HSDItemPassiveSkill> PassiveSkills {
		get {
			return passiveSkills;
		}
	}

	/// <summary>
	/// Same copy rule as the weapon's DuplicateForDryRun.
	/// </summary>
	public List<HSDItemActiveAttr> DuplicateForDryRun() {
		return new List<HSDItemActiveAttr>(activeAttrs.Map<HSDItemActiveAttr, HSDItemActiveAttr>((a)=> {
			return a.DuplicateForDryRun();
		},new int[]{ }));
	}

	#endregion

	#region ItemIconEntry implementation
	public int ItemIconGrade {
		get {
			return Grade;
		}
	}
	public string ItemIconAssetBundlePath {
		get {
			return ItemIcons.GetItemIconAssetBundlePathById(ShieldId);
		}
	}
	#endregion

	#region ItemTaggableEntry implementation
	public bool IsFavoriteLock {
		get {
			return IsFavorite;
		}
		set {
			IsFavorite = value;
		}
	}
	#endregion
}

/// <summary>
/// Same layout as HSDShieldEntry, with AccessoryId as its id and NaN as its sub value.
/// </summary>
[Serializable] public class HSDAccessoryEntry : ItemTaggableEntry, ItemBaseInterface, ServerItemInfo, HCServerProvidedItem, ItemValuesEntry, ItemIconEntry, ItemSkillsEntry,ItemSellableEntry,ItemBoxGradeEntry, ItemDropReservedEntry, HoneycombObjectBase {
	public int AccessoryId;
	public int Grade;
	public float Defence;
	public List<HSDItemActiveAttr> activeAttrs;
	public List<HSDItemPassiveSkill> passiveSkills;

	/// <summary>
	/// Same slot prefill as the weapon and shield entries.
	/// </summary>
	public HSDAccessoryEntry() {
		activeAttrs = new List<HSDItemActiveAttr>();
		for (var i = 0; i < 3; i++) {
			var a = new HSDItemActiveAttr();
			a.AttrType = HSActiveAttrType.None;
			a.AttrLevel = 0;
			a.AttrExp = 0;
			activeAttrs.Add(a);
		}
		passiveSkills = new List<HSDItemPassiveSkill>();
		for (var i = 0; i < 5; i++) {
			var a = new HSDItemPassiveSkill();
			a.PassiveSkillId = -1;
			passiveSkills.Add(a);
		}
	}

	public BCEDFixedEntry OriginalData {
		get {
			return null;
		}
		set {
		}
	}

	#region ItemValuesEntry implementation

	public void SetValues(float Main, float Sub) {
		throw new NotImplementedException();
	}

	#endregion

	#region ServerItemInfo implementation

	public int ServerItemIndex {
		get {
			throw new NotImplementedException();
		}
	}

	#endregion

	#region ItemBaseInterface implementation

	public int AbstractItemId {
		get {
			return AccessoryId;
		}
	}
	#endregion

	#region HoneycombObjectBase implementation
	public string HObjectId;
	public bool isBoost;
	public int DropFloorID;
	bool isNewDropGroup;

	public string HoneyCombObjectId {
		get { return HObjectId; }
		set { HObjectId = value; }

	}
	#endregion


	#region ItemDropReservedEntry implementation

	public bool IsNewDropGroup {
		get {
			return isNewDropGroup;
		}
		set {
			isNewDropGroup = value;
		}
	}

	public int DropFloor {
		get {
			return DropFloorID;
		}
		set {
			DropFloorID = value;
		}
	}

	#endregion

	#region boost

	public bool IsBoostEntry {
		get {
			return isBoost;
		}
		set {
			isBoost = value;
		}
	}

	#endregion
	public bool isNormal;
	public bool IsFavorite;

	#region ItemDropReservedEntry implementation

	public bool IsNormalEntry {
		get {
			return isNormal;
		}
		set {
			isNormal = value;
		}
	}
	#endregion

	#region ItemBoxGradeEntry implementation

	public int BoxGrade {
		get {
			return Grade;
		}
	}

	public int BoxGradeForDisplay {
		get {
			if (AbstractItemId == 400)
				return 3;
			return BoxGrade;
		}
	}

	#endregion

	#region ItemValuesEntry implementation

	public float MainValue {
		get {
			return Defence;
		}
	}

	public float SubValue {
		get {
			return float.NaN;
		}
	}

	#endregion

	#region ItemSellableEntry implementation

	public int MoneyForSell {
		get {
			// AccessoryId / 100, rounded down.
			return AccessoryId / 100;
		}
	}

	#endregion

	#region ItemSkillsEntry implementation

	public void SetSkills(List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv) {
	}

	public List<HSDItemActiveAttr> ActiveAttrs {
		get {
			return activeAttrs;
		}
	}

	public List<HSDItemPassiveSkill> PassiveSkills {
		get {
			return passiveSkills;
		}
	}

	public List<HSDItemActiveAttr> DuplicateForDryRun() {
		return new List<HSDItemActiveAttr>(activeAttrs.Map<HSDItemActiveAttr, HSDItemActiveAttr>((a) => {
			return a.DuplicateForDryRun();
		}, new int[] { }));
	}

	#endregion

	#region ItemIconEntry implementation
	public int ItemIconGrade {
		get {
			return Grade;
		}
	}
	public string ItemIconAssetBundlePath {
		get {
			return ItemIcons.GetItemIconAssetBundlePathById(AccessoryId);
		}
	}
	#endregion

	#region ItemTaggableEntry implementation
	public bool IsFavoriteLock {
		get {
			return IsFavorite;
		}
		set {
			IsFavorite = value;
		}
	}
	#endregion
}

public static class ItemIconEntryExt {
	/// <summary>
	/// Returns the op1 entries whose icon path is absent from op2, as dictionary keys with the
	/// value true. Null elements in either list are skipped.
	/// </summary>
	public static Dictionary<ItemIconEntry,bool> Subtract(List<ItemIconEntry> op1,List<ItemIconEntry> op2) {
		var m = new Dictionary<string,ItemIconEntry>();

		foreach (var it in op1) {
			if (it == null)
				continue;
			// Keyed by path, so when op1 holds several entries with one path only the last
			// survives; op1 paths a, b, b and op2 path b leave just a.
			m[it.ItemIconAssetBundlePath] = it;
		}

		foreach (var it in op2) {
			if (it == null)
				continue;
			// Removal is by path, so any op2 entry with the same icon removes the op1 entry even
			// if it is a different object.
			if (m.ContainsKey (it.ItemIconAssetBundlePath))
				m.Remove (it.ItemIconAssetBundlePath);
		}

		var res = new Dictionary<ItemIconEntry, bool>();
		// Every surviving entry becomes a key, so the result reads as a set of entries.
		foreach (var it in m)
			res[it.Value] = true;
		
		return res;
	}

	/// <summary>
	/// Returns the entries of op2 whose icon path also occurs in op1. Unlike Subtract, the keys are
	/// op2's objects, and several op2 entries sharing a path all appear. Null elements are skipped.
	/// </summary>
	public static Dictionary<ItemIconEntry,bool> Overlapped(List<ItemIconEntry> op1,List<ItemIconEntry> op2) {
		var m = new Dictionary<string,bool>();

		var res = new Dictionary<ItemIconEntry, bool>();

		foreach (var it in op1) {
			if (it == null)
				continue;
			// Only paths are recorded from op1; its entry objects never reach the result.
			m[it.ItemIconAssetBundlePath] = true;
		}

		foreach (var it in op2) {
			if (it == null)
				continue;
			if (m.ContainsKey (it.ItemIconAssetBundlePath))
				res[it] = true;
		}
		
		return res;
	}
}
