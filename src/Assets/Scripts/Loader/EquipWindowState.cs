/*
 * Holds the cursor, page and selection state for an equipment list shown in three tabs (weapon,
 * shield and accessory). WindowMode decides what a touch does: ChangeEquip moves the cursor, Sell
 * toggles cells for selling, and Compo or FakeCompo pick one base cell and then material cells.
 * Nearly every per-tab lookup goes through CurrentTab, so SetTabPage sets which tab's data later
 * calls touch. SetInitialCursorPos seeds the cursors from the document and, outside ChangeEquip,
 * builds DisablePos, which SetTouch and GetIsCanSelect then read for the current tab. Selections
 * live in CellStateForMark, keyed by absolute item index rather than by the cell on screen.
 */
using System;
using System.Collections.Generic;

public class EquipWindowState
{
		/// <summary>
		/// Chooses the touch behaviour in SetTouch and the index CurrentSelectedForDetailPos
		/// reports; set it before SetInitialCursorPos, which reads it to decide whether to build
		/// DisablePos.
		/// </summary>
		public EquipWindowState.EquipWindowMode WindowMode;

		/// <summary>
		/// The three real tabs in a fixed order, walked by SetDisablePosIfEquipped; None is not
		/// among them.
		/// </summary>
		public readonly EquipWindowState.TabName[] TabNames = new EquipWindowState.TabName[]{
			EquipWindowState.TabName.Weapon,
			EquipWindowState.TabName.Shield,
			EquipWindowState.TabName.Accessory
		};

		/// <summary>
		/// Tab shown before the last SetTabPage or MovePage call; None until the first one.
		/// </summary>
		public EquipWindowState.TabName PrevTab;

		//Parameters
		public EquipWindowState.TabName CurrentTab;

		/// <summary>
		/// Per-tab index of the item equipped when the window opened, shifted by MoveInitCursorPos.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, int> InitCursorPos;

		/// <summary>
		/// Per-tab cursor index; a touch moves it in ChangeEquip, while in Sell and compo modes the
		/// index it holds cannot be marked.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, int> CurrentCursorPos;

		/// <summary>
		/// Per-tab absolute index of the compo base cell, -1 when no base is chosen.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, int> GouseiMotoPos;

		/// <summary>
		/// Per-tab absolute index of the cell touched last in Sell or compo modes, -1 when nothing
		/// has been touched since the last reset.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, int> LastSelectPos;

		/// <summary>
		/// Per-tab indexes that cannot be marked; entries exist only after SetDisablePosIfEquipped
		/// has run, and GetIsCanSelect and the Sell and compo paths of SetTouch look up the current
		/// tab in it directly.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, List<int>> DisablePos;

		/// <summary>
		/// Equip indexes copied from the document by SetInitialCursorPos and compared later by
		/// SelectedEquipIsInitIndex.
		/// </summary>
		int initEquipWeaponIndex;

		int initEquipShieldIndex;

		int initEquipAccessoryIndex;

		/// <summary>
		/// Page shown before the last SetTabPage or MovePage call; -1 until then.
		/// </summary>
		public int PrevPage;

		public int CurrentPage;

		/// <summary>
		/// Total item count of the current list; SetTouch ignores absolute indexes at or above it,
		/// and the constructor leaves it at 0, so no touch registers until a caller sets it.
		/// </summary>
		public int MaxIcons;

		/// <summary>
		/// Highest page index; pages run from 0 to MaxPage, so the default of 9 gives ten pages.
		/// </summary>
		public int MaxPage;

		/// <summary>
		/// Active attributes of the compo base item, set when a base is chosen and cleared when the
		/// base is dropped.
		/// </summary>
		List<HSDItemActiveAttr> gouseimotoAttr;

		/// <summary>
		/// Per-tab map from absolute item index to its mark; an index with no entry is unmarked,
		/// and the entry count is what IsReadyToGousei and IsReadyToBaikyaku test.
		/// </summary>
		public Dictionary<EquipWindowState.TabName, Dictionary<int, EquipWindowState.EquipItemCellState>> CellStateForMark;

		/// <summary>
		/// Holds the last array built by GetCurrentSelectedIndexesForGousei in compo mode.
		/// </summary>
		int[] ret;

		public enum EquipWindowMode
		{
				None,
				ChangeEquip,
				Compo,
				FakeCompo,
				Sell
		}

		public enum TabName
		{
				None,
				Weapon,
				Shield,
				Accessory
		}

		public enum EquipItemCellState
		{
				None,
				OriginalSelected,
				CurrentSelected,
				GouseiMoto,
				GouseiSozai,
				Baikyaku
		}

		public EquipWindowState ()
		{
				// Every dictionary except DisablePos gets an entry for each of the three tabs, so
				// per-tab lookups work for every tab but None.
				CellStateForMark = new Dictionary<EquipWindowState.TabName, Dictionary<int, EquipWindowState.EquipItemCellState>> ();
				CellStateForMark [EquipWindowState.TabName.Weapon] = new Dictionary<int, EquipWindowState.EquipItemCellState> ();
				CellStateForMark [EquipWindowState.TabName.Shield] = new Dictionary<int, EquipWindowState.EquipItemCellState> ();
				CellStateForMark [EquipWindowState.TabName.Accessory] = new Dictionary<int, EquipWindowState.EquipItemCellState> ();
				DisablePos = new Dictionary<EquipWindowState.TabName, List<int>> ();
				InitCursorPos = new Dictionary<EquipWindowState.TabName, int> ();
				CurrentCursorPos = new Dictionary<EquipWindowState.TabName, int> ();
				GouseiMotoPos = new Dictionary<EquipWindowState.TabName, int> ();
				LastSelectPos = new Dictionary<EquipWindowState.TabName, int> ();
				EquipWindowState.TabName[] array = new EquipWindowState.TabName[]{EquipWindowState.TabName.Weapon, EquipWindowState.TabName.Shield, EquipWindowState.TabName.Accessory};
				foreach (EquipWindowState.TabName key in array) {
						InitCursorPos [key] = 0;
						CurrentCursorPos [key] = 0;
						// -1 means no base and no last touch, kept apart from 0, which is a real
						// item index.
						GouseiMotoPos [key] = -1;
						LastSelectPos [key] = -1;
				}
				PrevPage = -1;
				PrevTab = EquipWindowState.TabName.None;
				CurrentPage = 0;
				CurrentTab = EquipWindowState.TabName.Weapon;
				MaxPage = 9;
				WindowMode = EquipWindowState.EquipWindowMode.None;
		}

		//Properties
		public int CurrentInitCursorPos {
				get {
						return InitCursorPos [CurrentTab];
				}
		}
		//Methods

		public void MoveInitCursorPos(int move){
				InitCursorPos [CurrentTab] += move;
		}

		public int CurrentSelectedCursorPos {
				get {
						return CurrentCursorPos [CurrentTab];
				}
		}
		//Methods

		public void MoveCurrentSelectedCursorPos(int move){
				CurrentCursorPos [CurrentTab] += move;
		}

		/// <summary>
		/// Index whose details should be shown: the cursor in ChangeEquip and None, the last
		/// touched cell in Sell, Compo and FakeCompo, which is -1 right after a reset.
		/// </summary>
		public int CurrentSelectedForDetailPos {
				get {
						switch (WindowMode) {
						case EquipWindowMode.ChangeEquip:
								return CurrentCursorPos [CurrentTab];
						case EquipWindowMode.Sell:
								return LastSelectPos [CurrentTab];
						case EquipWindowMode.Compo:
						case EquipWindowMode.FakeCompo:
								return LastSelectPos [CurrentTab];
						default:
								return CurrentCursorPos [CurrentTab];
						}
				}
		}
		//Methods

		public bool IsGouseiMoto(int n)
		{
				return (CellStateForMark [CurrentTab].ContainsKey (n)) && CellStateForMark [CurrentTab][n] == EquipWindowState.EquipItemCellState.GouseiMoto;
		}

		public bool IsGouseiSozai(int n)
		{
				return (CellStateForMark [CurrentTab].ContainsKey (n)) && CellStateForMark [CurrentTab] [n] == EquipWindowState.EquipItemCellState.GouseiSozai;
		}

		public bool CurrentTabContainsGouseiSozai()
		{
				return CellStateForMark [CurrentTab].ContainsValue (EquipWindowState.EquipItemCellState.GouseiSozai);
		}

		public bool CurrentTabContainsBaikyakuSozai()
		{
				return CellStateForMark [CurrentTab].ContainsValue (EquipWindowState.EquipItemCellState.Baikyaku);
		}

		public bool NothingIsSelectedInGousei()
		{
				// True only when the current tab holds no mark of any kind, sale marks included.
				return CellStateForMark [CurrentTab].Count <= 0;
		}

		public bool IsBaikyakuSozai(int n)
		{
				return (CellStateForMark [CurrentTab].ContainsKey (n)) && CellStateForMark [CurrentTab] [n] == EquipWindowState.EquipItemCellState.Baikyaku;
		}

		/// <summary>
		/// Points both the initial and the current cursor of each tab at the item the document
		/// reports as equipped, so in Sell and compo modes that item starts under the cursor and
		/// cannot itself be marked.
		/// </summary>
		public void SetInitialCursorPos(HSDLocalDocuments doc)
		{
				initEquipWeaponIndex = doc.CurrentEquipWeaponIndex;
				initEquipShieldIndex = doc.CurrentEquipShieldIndex;
				initEquipAccessoryIndex = doc.CurrentEquipAccessoryIndex;
				InitCursorPos [EquipWindowState.TabName.Weapon] = initEquipWeaponIndex;
				CurrentCursorPos [EquipWindowState.TabName.Weapon] = initEquipWeaponIndex;
				InitCursorPos [EquipWindowState.TabName.Shield] = initEquipShieldIndex;
				CurrentCursorPos [EquipWindowState.TabName.Shield] = initEquipShieldIndex;
				InitCursorPos [EquipWindowState.TabName.Accessory] = initEquipAccessoryIndex;
				CurrentCursorPos [EquipWindowState.TabName.Accessory] = initEquipAccessoryIndex;

				if (WindowMode == EquipWindowMode.Compo || WindowMode == EquipWindowMode.FakeCompo || WindowMode == EquipWindowMode.Sell) {
						SetDisablePosIfEquipped (doc);
				}
		}

		/// <summary>
		/// Returns weapon, shield and accessory flags in that order, each true when that tab's
		/// cursor still sits on the index recorded by SetInitialCursorPos.
		/// </summary>
		public bool[] SelectedEquipIsInitIndex()
		{
				bool[] ret = new bool[3];
				ret [0] = CurrentCursorPos [EquipWindowState.TabName.Weapon] == initEquipWeaponIndex;
				ret [1] = CurrentCursorPos [EquipWindowState.TabName.Shield] == initEquipShieldIndex;
				ret [2] = CurrentCursorPos [EquipWindowState.TabName.Accessory] == initEquipAccessoryIndex;

				return ret;
		}

		/// <summary>
		/// Rebuilds each tab's list from scratch, adding the index doc.GetEquipIndexById returns
		/// for every entry of doc.HCCharaCache; repeated indexes are kept, which the Contains
		/// checks tolerate.
		/// </summary>
		public void SetDisablePosIfEquipped(HSDLocalDocuments doc)
		{
				foreach(EquipWindowState.TabName t in TabNames){
						DisablePos[t] = new List<int>();
						foreach (KeyValuePair<string, HSDCharaEntry> pair in doc.HCCharaCache) {
								DisablePos[t].Add (doc.GetEquipIndexById (t, pair.Value));
						}
				}
		}
		//Methods

		public void SetTabPage(EquipWindowState.TabName tab)
		{
				// The test runs before PrevTab is updated, so the tab being left loses its last
				// touch only when the previous call also changed tab; MovePage sets PrevTab to
				// CurrentTab, so a tab switch right after a page move keeps it.
				if (PrevTab != CurrentTab) {
						LastSelectPos [CurrentTab] = -1;
				}
				PrevTab = CurrentTab;
				CurrentTab = tab;
				PrevPage = CurrentPage;
				// Switching tab always returns to the first page.
				CurrentPage = 0;
		}

		public void MovePage (int move)
		{
				this.PrevTab = this.CurrentTab;
				this.PrevPage = this.CurrentPage;
				int num2 = this.CurrentPage + move;
				// Wraps the page into 0..MaxPage: with MaxPage 9, page 0 moved by -1 gives -1,
				// plus 10 gives 9; page 9 moved by +1 gives 10, and 10 % 10 gives 0.
				while (num2 < 0) {
						num2 += MaxPage + 1;
				}
				if (num2 > this.MaxPage) {
						num2 %= MaxPage + 1;
				}
				this.CurrentPage = num2;
		}

		//Methods

		public void ClearSelectedState()
		{
				// Wipes marks in all tabs, but resets the base and last-touch positions only for
				// the current tab and leaves gouseimotoAttr untouched.
				foreach (KeyValuePair<EquipWindowState.TabName, Dictionary<int, EquipWindowState.EquipItemCellState>> current in CellStateForMark) {
						current.Value.Clear ();
				}
				GouseiMotoPos [CurrentTab] = -1;
				LastSelectPos [CurrentTab] = -1;
		}

		public bool IsReadyToBaikyaku()
		{
				// Selling needs at least one mark in the current tab.
				return (WindowMode == EquipWindowState.EquipWindowMode.Sell) && CellStateForMark [CurrentTab].Count >= 1;
		}

		public bool IsReadyToGousei()
		{
				// Compo needs at least two marks, the base plus one material.
				return (WindowMode == EquipWindowState.EquipWindowMode.Compo || WindowMode == EquipWindowState.EquipWindowMode.FakeCompo) && CellStateForMark [CurrentTab].Count >= 2;
		}

		/// <summary>
		/// Returns null both when no attributes are stored and when the list is empty, so callers
		/// need only a null check.
		/// </summary>
		public List<HSDItemActiveAttr> GetGouseimotoAttr()
		{
				if (gouseimotoAttr == null) {
						return null;
				}
				return (gouseimotoAttr.Count == 0) ? null : gouseimotoAttr;
		}

		public void SetTouch(int n, HSDLocalDocuments doc, int pageCellNumber)
		{
				// n is the cell on the visible page; it becomes an absolute index, e.g. cell 3 on
				// page 2 with 15 cells per page gives 3 + 2 * 15 = 33.
				int num = n + CurrentPage * pageCellNumber;
				if (num >= MaxIcons) {
						return;
				}
				switch (WindowMode) {
				case EquipWindowMode.ChangeEquip:
						CurrentCursorPos [CurrentTab] = n + CurrentPage * pageCellNumber;
						break;
				case EquipWindowMode.Sell:
						// LastSelectPos is updated before the refusals below, so details follow
						// the touch even when the item cannot be marked.
						LastSelectPos [CurrentTab] = num;
						if (CurrentSelectedCursorPos == num) {
								return;
						}
						if (DisablePos [CurrentTab].Contains (num)) {
								return;
						}
						if (!CellStateForMark [CurrentTab].ContainsKey (num)) {
								// At most 10 items can be marked for sale; touching a marked item
								// still unmarks it when the cap is reached.
								if (CellStateForMark [CurrentTab].Count >= 10) {
										return;
								}
								CellStateForMark [CurrentTab] [num] = EquipWindowState.EquipItemCellState.Baikyaku;
						} else if (CellStateForMark [CurrentTab] [num] == EquipWindowState.EquipItemCellState.Baikyaku) {
								CellStateForMark [CurrentTab].Remove (num);
						} else {
								CellStateForMark [CurrentTab] [num] = EquipWindowState.EquipItemCellState.Baikyaku;
						}
						break;
				case EquipWindowMode.Compo:
				case EquipWindowMode.FakeCompo:
						LastSelectPos [CurrentTab] = num;
						// With no marks yet, the touch chooses the base; an item whose first
						// active attribute has level 30 or more is refused as base.
						if (CellStateForMark [CurrentTab].Count == 0) {
								ItemBaseInterface currentEquip = doc.GetCurrentEquip (CurrentTab, num);
								if (currentEquip.ActiveAttrs [0].AttrLevel >= 30) {
										return;
								}
								CellStateForMark [CurrentTab] [num] = EquipWindowState.EquipItemCellState.GouseiMoto;
								GouseiMotoPos [CurrentTab] = num;
								if (currentEquip != null) {
										gouseimotoAttr = currentEquip.ActiveAttrs;
								}
						} else if (!CellStateForMark [CurrentTab].ContainsKey (num)) {
								// Later touches on unmarked cells add materials, refused for the
								// cursor item, disabled items, once 11 marks exist (the base and
								// ten materials), or when the item's attributes fail the Contains
								// test against the base's attributes.
								if (CurrentSelectedCursorPos == num) {
										return;
								}
								if (DisablePos [CurrentTab].Contains (num)) {
										return;
								}
								if (CellStateForMark [CurrentTab].Count >= 11) {
										return;
								}
								ItemBaseInterface currentEquip = doc.GetCurrentEquip (CurrentTab, num);
								List<HSDItemActiveAttr> gouseimotoAttr = this.GetGouseimotoAttr ();
								if (currentEquip != null && !gouseimotoAttr.Contains (currentEquip.ActiveAttrs)) {
										return;
								}
								CellStateForMark [CurrentTab] [num] = EquipWindowState.EquipItemCellState.GouseiSozai;
						} else if (CellStateForMark [CurrentTab] [num] == EquipWindowState.EquipItemCellState.GouseiSozai) {
								CellStateForMark [CurrentTab].Remove (num);
						} else if (CellStateForMark [CurrentTab] [num] == EquipWindowState.EquipItemCellState.GouseiMoto) {
								CellStateForMark [CurrentTab].Clear ();
								GouseiMotoPos [CurrentTab] = -1;
								gouseimotoAttr = null;
								LastSelectPos [CurrentTab] = -1;
						}
						break;
				}
		}

		/// <summary>
		/// The same reset as touching the base, for a named tab; ResetBaikyakuTabChange is the Sell
		/// counterpart and leaves the base fields alone.
		/// </summary>
		public void ResetGouseiTabChange(EquipWindowState.TabName tab)
		{
				CellStateForMark [tab].Clear ();
				GouseiMotoPos [tab] = -1;
				gouseimotoAttr = null;
				LastSelectPos [tab] = -1;
		}

		public void ResetBaikyakuTabChange(EquipWindowState.TabName tab)
		{
				CellStateForMark [tab].Clear ();
				LastSelectPos [tab] = -1;
		}

		public int[] GetCurrentSelectedIndexesForGousei()
		{
				switch (WindowMode) {
				case EquipWindowMode.Compo:
				case EquipWindowMode.FakeCompo:
						// Base index goes to slot 0 and materials fill from slot 1 in the
						// dictionary's enumeration order, e.g. base 4 with materials 7 and 9 gives
						// {4, 7, 9}; Sell returns all marked indexes in enumeration order, other
						// modes null.
						ret = new int[CellStateForMark [CurrentTab].Count];
						int j = 1;
						foreach (KeyValuePair<int, EquipWindowState.EquipItemCellState> kv in CellStateForMark [CurrentTab]) {
								if (kv.Value == EquipWindowState.EquipItemCellState.GouseiMoto) {
										ret [0] = kv.Key;
								} else {
										ret [j] = kv.Key;
										++j;
								}
						}
						return ret;
				case EquipWindowMode.Sell:
						int[] array = new int[CellStateForMark [CurrentTab].Count];
						int i = 0;
						foreach (KeyValuePair<int, EquipWindowState.EquipItemCellState> kv in CellStateForMark [CurrentTab]) {
								array [i] = kv.Key;
								++i;
						}
						return array;
				default:
						return null;
				}
		}

		/// <summary>
		/// Uses the same absolute index as SetTouch; false for the cursor item and for disabled
		/// items, without looking at marks or MaxIcons.
		/// </summary>
		public bool GetIsCanSelect (int n, int pageCellNumber)
		{
				int selectIndex = n + CurrentPage * pageCellNumber;
				if (CurrentSelectedCursorPos == selectIndex) {
						return false;
				}
				if (DisablePos[CurrentTab].Contains(selectIndex)) {
						return false;
				}
				return true;
		}
}
