/*
 * Runs the stage-clear treasure screen. It fills up to ten cells from the game data's temporary
 * treasures and then reveals them one per turn from OnFrame. It also hit-tests taps on cells and
 * status buttons, and saves and restores the equip detail window. Call order: SetOpeningBoxes (or
 * SetOpeningBoxesForFailed), then SetOpeningBoxesTextures if needed, then OnFrame every frame
 * until IsFinishedProcessing returns true. OpenAllImmediate skips straight to the end.
 */
#pragma warning disable 0618, 0649
using System.Collections.Generic;
using UnityEngine;

public class StageClearUI : LocalMono, FrameAction {
	public TreasureCell[] TreasureCells;
	public SsSprite TreasureBaseWindow;
	public SsSprite StatusBase;
	public SsItemStatsEffectLayer EffectLayer;
	public WindowEquipDetailComponent WindowEquipRoot;
	public SsSprite EquipDetail;
	public TextMesh ItemName;
	public SsSprite GetNewItemEffectSprite;
	
	/// <summary>
	/// TreasureCells must have at least this many entries, because both setup methods index them up
	/// to this count.
	/// </summary>
	const int BoxesMax = 10;
	LocalState state;
	int f;
	int revealIndex;
	int treasuresCount;
	Vector3 equipDetailPos;
	bool equipDetailActive;
	
	public System.Action<int> OnTreasureCellOpened = (n) => {
		
	};
	public System.Action OnChangeEquipClicked = () => {
		
	};
	
	public void SetOpeningBoxesForFailed (MainGameData data, List<ItemsMaster.ItemImplEntry> newItems, List<ItemBaseInterface> items) {
		f = 0;
		revealIndex = 0;
		treasuresCount = 0;
		state = LocalState.OpeningBoxesFailed;
		bool done = true;
		var enumer = data.EnumTempTreasures().GetEnumerator();
		// Once the enumerator runs out, done stays false, and every remaining cell is hidden.
		// newItems and items are read with the same index as the treasures, so they need at least
		// as many entries as there are treasures.
		for (int i = 0; i < BoxesMax; i++) {
			if (done && ! enumer.MoveNext()) {
				done = false;
			}
			TreasureCells[i].InitProc();
			
			if (done) {
				treasuresCount++;
				int g = enumer.Current.BoxGradeForDisplay;
				TreasureCells [i].Content = g;
				// Grade 2 is red, 1 is gold, 0 is wood, and any other grade shows NoBox.
				TreasureCells [i].CellType = (g == 2 ? TreasureCell.CellDisplay.BoxRed :
					(g == 1 ? TreasureCell.CellDisplay.BoxGold :
						(g == 0 ? TreasureCell.CellDisplay.BoxWood : TreasureCell.CellDisplay.NoBox)));
				TreasureCells[i].SetDirtyFlag();
				TreasureCells [i].ThisItemEntry = newItems[i];
				TreasureCells [i].ThisItemData = items [i];
				TreasureCells [i].IsStronger = false;
				TreasureCells [i].gameObject.SetActive (true);
			}
			else {
				TreasureCells[i].CellType = TreasureCell.CellDisplay.Invisible;
				TreasureCells[i].gameObject.SetActive (false);
			}
		}
	}
	
	public void SetOpeningBoxes (MainGameData data, HSDLocalDocuments doc, List<ItemsMaster.ItemImplEntry> newItems, List<ItemBaseInterface> items) {
		f = 0;
		revealIndex = 0;
		treasuresCount = 0;
		state = LocalState.OpeningBoxes;
		bool done = true;
		var enumer = data.EnumTempTreasures().GetEnumerator();
		for (int i = 0; i < BoxesMax; i++) {
			if (done && ! enumer.MoveNext()) {
				done = false;
			}
			TreasureCells[i].InitProc();
			
			if (done) {
				treasuresCount++;
				int g = enumer.Current.BoxGradeForDisplay;
				TreasureCells [i].Content = g;
				TreasureCells [i].CellType = (g == 2 ? TreasureCell.CellDisplay.BoxRed :
					(g == 1 ? TreasureCell.CellDisplay.BoxGold :
						(g == 0 ? TreasureCell.CellDisplay.BoxWood : TreasureCell.CellDisplay.NoBox)));
				TreasureCells[i].SetDirtyFlag();
				TreasureCells [i].ThisItemEntry = newItems[i];
				TreasureCells [i].ThisItemData = items [i];
				// Marks the item as stronger when its main value is higher than the value
				// currently held for that item type. The failed-stage variant always sets false.
				TreasureCells [i].IsStronger = items [i].MainValue > doc.GetCurrentMainValue (newItems[i].ItemType);
				TreasureCells [i].gameObject.SetActive (true);
			}
			else {
				TreasureCells[i].CellType = TreasureCell.CellDisplay.Invisible;
				TreasureCells[i].gameObject.SetActive (false);
			}
		}
	}
	
	
	/// <summary>
	/// Textures are matched to cells by index, so the array must not be longer than TreasureCells.
	/// </summary>
	public void SetOpeningBoxesTextures (Texture[] texes) {
		for (int i = 0; i < texes.Length; i++) {
			TreasureCells[i].ContentTexture = texes[i];
		}
	}

	/// <summary>
	/// Only the cell being revealed gets its OnFrame. When its animation finishes, the callback
	/// receives its index and the next cell starts. Reveal ends after the last treasure, or at
	/// BoxesMax.
	/// </summary>
	void OnOpeningBoxesFrame () {
		if (revealIndex >= treasuresCount) {
			state = LocalState.Finished;
			return;
		}
		f++;
		
		TreasureCells[revealIndex].OnFrame();
		
		if (TreasureCells[revealIndex].AnimeFinishedFlag) {
			OnTreasureCellOpened(revealIndex);
			revealIndex++;
			if (revealIndex >= BoxesMax) {
				state = LocalState.Finished;
			}
			f = 0;
		}
	}

	/// <summary>
	/// True only for the normal opening state, not for the failed-stage one.
	/// </summary>
	public bool IsProcessing () {
		return state == LocalState.OpeningBoxes;
	}
	
	public bool IsFinishedProcessing () {
		return state == LocalState.Finished;
	}

	/// <summary>
	/// Gives false if the reveal is already finished. Otherwise it reveals every cell, hidden ones
	/// included, and ends processing.
	/// </summary>
	public bool OpenAllImmediate () {
		if (state == LocalState.Finished) {
			return false;
		}
		for (int i = 0; i < TreasureCells.Length; i++) {
			TreasureCells[i].RevealImmideate();
		}
		
		state = LocalState.Finished;
		return true;
	}

	public void OnFrame () {
		switch (state) {
		case LocalState.OpeningBoxes:
		case LocalState.OpeningBoxesFailed:
			OnOpeningBoxesFrame ();
			break;
		}
	}
	
	public int Priority {
		get {
			return -1;
		}
	}

	/// <summary>
	/// The windows and effect layer start hidden until PlayTreasureWindows or ForceOpenWindow shows
	/// them.
	/// </summary>
	protected override void OnStart () {
		base.OnStart ();
		LssProc.SetGameObjectActive (TreasureBaseWindow, false);
		LssProc.SetGameObjectActive (StatusBase, false);
		LssProc.SetGameObjectActive (GetNewItemEffectSprite, false);
		EffectLayer.SetGameObjectActive (false);
	}
	
	/// <summary>
	/// The previous position and active state are saved before moving. Calling this twice before
	/// ResetEquipDetailObj would save the moved position instead.
	/// </summary>
	public void MoveEquipDetailObj (HSDLocalDocuments doc, BCEquipEntry bEnt) {
		SetEquipDetailPrevState ();
		WindowEquipDetailComponent.EditEquipDetail (EquipDetail, ItemName, doc, bEnt);
		WindowEquipRoot.gameObject.transform.localPosition = new Vector3 (0.0f, -210.0f, -450.0f);
		WindowEquipRoot.gameObject.SetActive (true);
	}
	public void ResetEquipDetailObj () {
		WindowEquipRoot.gameObject.transform.localPosition = equipDetailPos;
		WindowEquipRoot.gameObject.SetActive (equipDetailActive);
	}
	
	private void SetEquipDetailPrevState () {
		equipDetailPos = WindowEquipRoot.gameObject.transform.localPosition;
		equipDetailActive = WindowEquipRoot.gameObject.activeSelf;
	}
	
	public void SetSelectingIconForTreasureCell (int tap, bool b) {
		TreasureCells [tap].SelectingIcon.SetActive (b);
	}
	
	
	/// <summary>
	/// A hit is a square reaching 48 units to each side of a cell's world position. For example, a
	/// cell at (100, 50) takes taps with x from 52 to 148 and y from 2 to 98. The first matching
	/// index wins, and -1 means no cell was hit.
	/// </summary>
	public int CheckForItemCells (Vector3 arg) {
		const float sm = 48f;
		for (int i = 0; i < TreasureCells.Length; i++) {
			var c = TreasureCells [i];
			Vector3 kComparable = c.transform.position;
			if (Mathf.Abs (kComparable.x - arg.x) <= sm) {
				if (Mathf.Abs (c.transform.position.y - arg.y) <= sm) {
					return i;
				}
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns true as soon as the "bt_equip" part is hit. OnChangeEquipClicked runs later, from
	/// the blink's finish callback.
	/// </summary>
	public bool CheckForStatusBase (Vector3 arg) {
		if (StatusBase.CheckPointForInput (arg, "bt_equip")) {
			LssProc.BlinkSprite (StatusBase, this, "bt_equip", false, () => {
				OnChangeEquipClicked();
			});
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The weapon, shield and accessory checks only blink their part and report the hit.
	/// </summary>
	public bool CheckPointForWeaponIcon (Vector3 arg) {
		if (StatusBase.CheckPointForInput (arg, "weapon")) {
			LssProc.BlinkSprite (StatusBase, this, "weapon", false, () => {
			});
			return true;
		}
		return false;
	}
	public bool CheckPointForShieldIcon (Vector3 arg) {
		if (StatusBase.CheckPointForInput (arg, "shield")) {
			LssProc.BlinkSprite (StatusBase, this, "shield", false, () => {
			});
			return true;
		}
		return false;
	}
	public bool CheckPointForAccessoryIcon (Vector3 arg) {
		if (StatusBase.CheckPointForInput (arg, "accessory")) {
			LssProc.BlinkSprite (StatusBase, this, "accessory", false, () => {
			});
			return true;
		}
		return false;
	}

	enum LocalState {
		None,
		OpeningBoxes,
		OpeningBoxesFailed,
		Finished,
	}
	
	public void SetInitialDisplay () {
		foreach (var c in TreasureCells) {
			c.gameObject.SetActive (true);
			c.CellType = TreasureCell.CellDisplay.Box01;
			c.SetDirtyFlag ();
		}
	}
	
	/// <summary>
	/// Cells marked Invisible are kept inactive even when b is true.
	/// </summary>
	public void SetTreasuresActive (bool b) {
		foreach (var c in TreasureCells) {
			c.gameObject.SetActive (b);
			if (c.CellType == TreasureCell.CellDisplay.Invisible) {
				c.SetGameObjectActive (false);
			}
		}
	}
	
	/// <summary>
	/// Jumps the window animation straight to its last frame and shows the cells without playing
	/// the opening.
	/// </summary>
	public void ForceOpenWindow () {
		LssProc.ReleaseOnfinished (TreasureBaseWindow);
		TreasureBaseWindow.AnimFrame = TreasureBaseWindow.EndFrame;
		SetTreasuresActive(true);
	}
	
	/// <summary>
	/// onWindowOpened fires when StatusBase finishes playing. The treasure window's own finish does
	/// nothing.
	/// </summary>
	public void PlayTreasureWindows (System.Action onWindowOpened) {
		LssProc.SetGameObjectActive (TreasureBaseWindow, true);
		LssProc.SetGameObjectActive (StatusBase, true);
		LssProc.PlayOnce (TreasureBaseWindow, () => {});
		LssProc.PlayOnce (StatusBase, onWindowOpened);
	}
}

#pragma warning restore 0618, 0649
