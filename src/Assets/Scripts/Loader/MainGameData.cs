/*
 * Collects the results of one dungeon run: treasures picked up, counters for damage, time,
 * experience and defeats, boost-item flags, and flags that drive star and reveal animations
 * afterward. Picked-up items enter through AddTreasureData or RestoreFromTreasureData, can be
 * patched by ApplyTempInfo, and StoreClearResult or StoreFailedResult turns them into NewItems,
 * NewItemsValues, ServerIds and icon paths. CreateCurrentSessionData and Restore move the counters
 * and treasure list to and from a SessionState for saving.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.IO;

public class MainGameData{
		public long ServerUnixEpochTime;
		public int CorrectionSec;

		/// <summary>
		/// Per-id flag; an id with no entry counts as not in use.
		/// </summary>
		public Dictionary<int, bool> UseBoostItemFlag = new Dictionary<int, bool>();

		public bool MoveFromTitleToChukei;
		public int MoveFromTitleToChukeiHP;

		public bool ClearSuccessFlag;
		public bool ChuukeiKikanFlag;

		public bool MoveShopFromDungeon;
		public int MoneyShopAgeLimit;

		public Dictionary<DungeonStage.DungeonType, int> LatestDungeonIds = new Dictionary<DungeonStage.DungeonType, int>();
		public Dictionary<DungeonStage.DungeonType, int> LatestStageIds = new Dictionary<DungeonStage.DungeonType, int>();
		public List<int> ServerIds{get; set;}

		/// <summary>
		/// Box record for each treasure picked up in this run, appended together with
		/// GotTreasureEntries by AddTreasureData.
		/// </summary>
		List<TreasureData> treasures;
		public List<ItemsMaster.ItemImplEntry> NewItems;
		public List<ItemBaseInterface> NewItemsValues;
		public PlayGrowExpResult GrowForResult;

		public string[] NewItemAssetBundlePathes;

		/// <summary>
		/// Item behind each picked-up treasure, read by procStoreResult and ApplyTempInfo.
		/// </summary>
		List<ItemBaseInterface> GotTreasureEntries;

		public long LastFloorEnteredServerTime;
		public int SessionTotalDamage;
		public int SessionElapsedTime;
		public int SessionReservedExp;
		public long SessionRestoreTime;

		public MainGameData(){

				// Creates the treasure and session collections so they are non-null from the
				// start; NewItems and NewItemsValues stay null until a result is stored.
				ResetStatus ();
		}

		public void Save(BinaryWriter bw){

		}

		public void Load(BinaryReader br, int ver){

		}

		public void StoreFailedResult(){
			
				procStoreResult (false);
		}

		public void StoreClearResult(){
				procStoreResult (true);
		}

		/// <summary>
		/// Builds the result lists from GotTreasureEntries in order, so ServerIds, NewItems and
		/// NewItemsValues hold one entry per item at the same position.
		/// </summary>
		void procStoreResult(bool isCleared){
				ClearSuccessFlag = isCleared;

				List<int> serverIds = new List<int>();
				List<ItemsMaster.ItemImplEntry> newItems = new List<ItemsMaster.ItemImplEntry>();
				List<ItemBaseInterface> newEquipItemSummary = new List<ItemBaseInterface>();
				foreach (ItemBaseInterface bci in EnumTempTreasures ()) {
						serverIds.Add (bci.ServerItemIndex);
						ItemsMaster.ItemImplEntry entry = ItemsMaster.GetEntry (bci.AbstractItemId);
						entry.WorkExtraInfo = bci;
						newItems.Add (entry);
						
						newEquipItemSummary.Add (bci);
				}

				List<string> pathList = new List<string> (newItems.Map (e=>ItemIcons.GetItemIconAssetBundlePathById (e.ItemId)));
				// Items with no icon path are dropped, so NewItemAssetBundlePathes can be shorter
				// than NewItems and its positions need not match.
				pathList.RemoveAll (ss=> string.IsNullOrEmpty(ss));
				string[] assetBundlePathes = pathList.ToArray ();
				NewItemAssetBundlePathes = assetBundlePathes;

				NewItems = newItems;
				NewItemsValues = newEquipItemSummary;
				ServerIds = serverIds;
		}

		/// <summary>
		/// Overwrites an existing flag or adds a new one.
		/// </summary>
		public void SetBoostItemFlag(int i, bool b){
				if (CheckBoostItemFlag (i)) {
						UseBoostItemFlag [i] = b;
				} else {
						UseBoostItemFlag.Add (i, b);
				}
		}

		public bool GetUseBoostItemFlag(int n){
				return CheckBoostItemFlag (n) ? UseBoostItemFlag [n] : false;
		}

		public bool CheckBoostItemFlag(int i){
				if (!UseBoostItemFlag.ContainsKey (i)) {
						return false;
				}
				return true;
		}

		public void ResetBoostItemFlag(){
				UseBoostItemFlag.Clear ();
		}

		/// <summary>
		/// Replaces the treasure lists, cleared floor list and defeat counts with new empty ones;
		/// numeric counters are left to ResetCurrentSessionMemory.
		/// </summary>
		public void ResetStatus(){
				treasures = new List<TreasureData> ();
				GotTreasureEntries = new List<ItemBaseInterface> ();
				SessionStoredClearedFloorId = new List<int> ();
				SessionBeatCount = new Dictionary<int, int> ();
		}

		/// <summary>
		/// Null items are ignored; otherwise the record, built from the item's grade, floor and
		/// server index plus the given x offset, is appended together with the item.
		/// </summary>
		public void AddTreasureData(ItemBaseInterface s, float ofx){

				if (s == null) {
						return;
				}

				int gradeId = s.BoxGrade;

				TreasureData tr = new TreasureData ();
				tr.TreasureBoxGradeId = gradeId;
				tr.PositionOffsetX = ofx;
				tr.DroppedFloorId = s.DropFloor;

				tr.ServerIndex = s.ServerItemIndex;
				treasures.Add (tr);
				GotTreasureEntries.Add (s);
		}

		/// <summary>
		/// Takes source itself as the treasure list and appends to GotTreasureEntries without
		/// clearing it, one rebuilt item per treasure whose floor and box are found in the reserved
		/// drops with BoostFlag or NormalFlag set; other treasures keep a record but get no item.
		/// </summary>
		public void RestoreFromTreasureData(List<TreasureData> source, BCEnterDungeon reserved){

				treasures = source;

				foreach (TreasureData t in treasures) {
						var floor = reserved.Reserved.Find (e => e.FloorID == t.DroppedFloorId);
						if (floor == null) {
								continue;
						}
						var drop = floor.Entries.Find (e => e.BoxIndex == t.ServerIndex);
						if (drop == null) {
								continue;
						}
						if (drop.BoostFlag || drop.NormalFlag) {
							GotTreasureEntries.Add (BCEquipEntry.CreateFromReserved (drop, floor.FloorID));
						}
				}
		}

		/// <summary>
		/// Updates the first item whose server index equals idx; an unknown index does nothing.
		/// </summary>
		public void ApplyTempInfo(BCEquipEntry drop, int idx){
				ItemBaseInterface entry = GotTreasureEntries.Find (e => e.ServerItemIndex == idx);
				if (entry == null) {
						return;
				}
				entry.SetValues (drop.MainValue, drop.SubValue);
		}

		public IEnumerable<ItemBaseInterface> EnumTempTreasures(){

				foreach (ItemBaseInterface t in GotTreasureEntries) {
						yield return t;
				}
		}

		public GotTreasureEntries GetTreasuresData(){

				// Counts box grades 0, 1 and 2 only, e.g. grades 0, 2, 2, 5 give one normal, two
				// very rare and nothing for 5.
				GotTreasureEntries ret = new GotTreasureEntries ();
				foreach (TreasureData data in treasures) {
						switch (data.TreasureBoxGradeId) {
						case 0:
								ret.TreasuresNormal++;
								break;
						case 1:
								ret.TreasuresRare++;
								break;
						case 2:
								ret.TreasuresVeryRare++;
								break;
						}
				}
				return ret;
		}

		public IEnumerable<int> GetTreasureIds(){

				foreach (TreasureData t in treasures) {
						yield return t.TreasureBoxGradeId;
				}
		}

		public void AddRestoreTime(long restTime){
				SessionRestoreTime += restTime;
		}

		public SessionState CreateCurrentSessionData(HSDLocalDocuments doc, int lastLiveHP, int lastSaved){
				// The cleared-floor list, defeat counts and treasure list are handed over by
				// reference, so the returned state shares them and later changes here show up in
				// it.
				SessionState ret = new SessionState ();
				ret.Did = doc.CurrentTryingDungeonId;
				ret.Sid = doc.CurrentTryingStageId;
				ret.Fid = doc.CurrentTryingFloorId;
				ret.SessionElapsedTime = SessionElapsedTime;
				ret.SessionBeatCount = SessionBeatCount;
				ret.SessionReservedExp = SessionReservedExp;
				ret.SessionTotalRestoreTime = SessionRestoreTime;
				ret.SessionStoredClearedFloorId = SessionStoredClearedFloorId;
				ret.SessionTotalDamage = SessionTotalDamage;
				ret.LastLiveHP = lastLiveHP;
				ret.LastSavedTime = lastSaved;
				ret.LastFloorEnteredServerTime = LastFloorEnteredServerTime;
				ret.SessionTreasures = treasures;
				return ret;
		}

		/// <summary>
		/// Takes the state's collections by reference too; its dungeon, stage and floor ids,
		/// LastLiveHP and LastSavedTime are not applied here.
		/// </summary>
		public void Restore(SessionState state){
				LastFloorEnteredServerTime = state.LastFloorEnteredServerTime;
				SessionElapsedTime = state.SessionElapsedTime;
				SessionRestoreTime = state.SessionTotalRestoreTime;
				SessionBeatCount = state.SessionBeatCount;
				SessionReservedExp = state.SessionReservedExp;
				SessionStoredClearedFloorId = state.SessionStoredClearedFloorId;
				SessionTotalDamage = state.SessionTotalDamage;
				treasures = state.SessionTreasures;
		}

		public List<int> SessionStoredClearedFloorId{get;set;}

		public Dictionary<int, int> SessionBeatCount{get;set;}

		public void StoreClearedFloodId(int CurrentTryingFloorId){

			SessionStoredClearedFloorId.Add (CurrentTryingFloorId);
		}

		public void AddBeatCountInSession(int mid){
				// A first defeat of an id starts the count at 0, then the increment makes it 1.
				if (!SessionBeatCount.ContainsKey (mid)) {
						SessionBeatCount [mid] = 0;
				}
				SessionBeatCount [mid]++;
		}

		public void AddTotalDamageAmountInSession(int damaged){
				SessionTotalDamage += damaged;
		}

		public void AddElapsedTime(int measuredFrames){
				SessionElapsedTime += measuredFrames;
		}

		public void AddReservedExp(int totalExp){
				SessionReservedExp += totalExp;
		}
	
		/// <summary>
		/// Empties the floor list and defeat counts in place, which also empties any SessionState
		/// still sharing them; treasures are kept.
		/// </summary>
		public void ResetCurrentSessionMemory(){
				SessionReservedExp = 0;
				SessionTotalDamage = 0;
				SessionElapsedTime = 0;
				SessionRestoreTime = 0;

				SessionStoredClearedFloorId.Clear ();
				SessionBeatCount.Clear ();
		}

		public void ClearTreasures(){
				treasures.Clear ();
				GotTreasureEntries.Clear ();
		}

		public void ClearNewItemData(){
				NewItems.Clear ();
				NewItemsValues.Clear ();
		}

		public IEnumerable<TreasureData> GetTreasures(){
				foreach (TreasureData t in treasures) {
						yield return t;
				}
		}


		public bool SetsInitialPosition;
		public bool SetsModifyStageStars;
		public bool SetsRevealDungeon;
		public bool SetsRevealStage;
		public int ModifyStageStarsBefore;
		public int ModifyStageStarsAfter;
		public int ModifyStageStarsDungeonId;
		public int ModifyStageStarsStageId;

		public void SetModifyStarsAnimation(HSDLocalDocuments doc){

				// Only a rise in stars sets up the star change with before and after counts;
				// otherwise SetsInitialPosition is raised, and both paths record the latest
				// dungeon and stage ids.
				if (doc.BeforeStars < doc.CurrentStars) {
						SetsModifyStageStars = true;
						ModifyStageStarsBefore = doc.BeforeStars;
						ModifyStageStarsAfter = doc.CurrentStars;
						ModifyStageStarsDungeonId = doc.LatestTryingDungeonId;
						ModifyStageStarsStageId = doc.LatestTryingStageId;
				} else {
						SetsModifyStageStars = false;
						SetsInitialPosition = true;
						ModifyStageStarsDungeonId = doc.LatestTryingDungeonId;
						ModifyStageStarsStageId = doc.LatestTryingStageId;
				}
		}

		/// <summary>
		/// Lowers the four flags but keeps the stored star counts and ids.
		/// </summary>
		public void ClearStageModifyInfo(){
				SetsModifyStageStars = false;
				SetsInitialPosition = false;
				SetsRevealDungeon = false;
				SetsRevealStage = false;
		}
}
