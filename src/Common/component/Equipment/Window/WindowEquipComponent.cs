/*
 * Drives an equipment list window: it lays out a grid of item cells per tab and page, preloads the
 * icon asset bundles a page needs, paints each cell's overlays according to the window mode
 * (ChangeEquip, Compo, FakeCompo or Sell), fills a detail panel for the item at
 * WindowState.CurrentSelectedForDetailPos, and routes taps. Item data comes from doc, which is the
 * parent scene's local documents except in FakeCompo, where FakeDocuments supplies it; selection,
 * tab and paging state live in WindowState. A caller sets ParentScene, calls ExplicitInitialize
 * and one of the Set...Mode methods. A tab or page change releases the old page's icon references,
 * moves the tab or page, runs PrepareIcons, and only in its callback calls RedrawPage and
 * SetIcons. The private lstate gates input: taps are handled only while it is DialogPlaying,
 * ShowDetail means the skill popup is open, and None blocks input during transitions.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class WindowEquipComponent : LocalMono
{

	/// <summary>
	/// Assigned to EquipWindowMain.Animation by PrepareIcons when the layout is Line3;
	/// WindowSpriteAnimationSmall is used for Line2.
	/// </summary>
	public SsAnimation WindowSpriteAnimation;
	public SsAnimation WindowSpriteAnimationSmall;
	/// <summary>
	/// Main grid sprite; every per-cell overlay (icon_areaNN, icon_baseNN, marks, grey-outs), the
	/// tab parts and the count digits are parts of it, toggled by name with hide flags or picture
	/// areas.
	/// </summary>
	public SsSprite EquipWindowMain;
	public SsSprite CloseButton;
	public SsSprite SubmitButton;
	public SsSprite BackButton;
	public SsSprite NextPageButton;
	public SsSprite PrevPageButton;

	/// <summary>
	/// Item detail panel; its Y position depends on the layout chosen in OnStart, and it also
	/// carries the lock and skill icon parts that MouseProc hit-tests.
	/// </summary>
	public SsSprite DetailSprite;
	public EqSkillRootComponent SkillDetail;
	/// <summary>
	/// Skill growth preview shown only in Compo and FakeCompo; OnStart tolerates it being null, but
	/// setWillCompoSklActive and SetDetailEstimateGrowth use it without a check in those modes.
	/// </summary>
	public SsSprite WillCompoSkl;
	/// <summary>
	/// Cursor marker; SetSelecting moves it to the centre of a cell's icon_base part and RedrawPage
	/// hides it before deciding where it goes.
	/// </summary>
	public SsSprite SelectingIcon;

	/// <summary>
	/// Shared selection, tab and paging state; ExplicitInitialize replaces the whole object, so
	/// nothing should keep an older reference to it.
	/// </summary>
	public EquipWindowState WindowState = new EquipWindowState();

	private HSDLocalScene scenep;

	/// <summary>
	/// Name colours indexed by icon grade 0 to 3 in SetDetailWindow; they are read from
	/// WindowEquipDetailComponent so both windows match.
	/// </summary>
	private static readonly Color ItemTextColor1 = WindowEquipDetailComponent.ItemTextColor1;
	private static readonly Color ItemTextColor2 = WindowEquipDetailComponent.ItemTextColor2;
	private static readonly Color ItemTextColor3 = WindowEquipDetailComponent.ItemTextColor3;
	private static readonly Color ItemTextColor4 = WindowEquipDetailComponent.ItemTextColor4;

	/// <summary>
	/// Write-only; must be set before doc is read in any mode other than FakeCompo, and before
	/// PrepareIcons or SetIcons in every mode, since those call the scene directly.
	/// </summary>
	public HSDLocalScene ParentScene {
		set {
			scenep = value;
		}
	}

	public Material MatForIIBase;

	/// <summary>
	/// Evaluated on every access: in FakeCompo it calls FakeDocuments.CreateInstance each time,
	/// otherwise it asks the parent scene, so the mode must be set before any doc read that should
	/// hit the fake data.
	/// </summary>
	private HSDLocalDocuments doc {
		get {

			if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo) {
				return FakeDocuments.CreateInstance ();
			}
			return scenep.GetLocalDocuments ();
		}
	}

	public TextMesh ItemName;
	public SsItemStatsEffectLayer StatsEffectLayer;

	public SsSprite WindowEquipCoin;

	public GameObject WindowEquipCoinObject;

	/// <summary>
	/// Receives the page-local cell index (0 up to PageCellNumber - 1), not the index into the
	/// whole item list.
	/// </summary>
	public Action<int> OnCellTapped = (int n) => {};

	public Action<EquipWindowState.TabName> OnTabChanged = (EquipWindowState.TabName t) => {};
		
	/// <summary>
	/// DialogPlaying accepts taps, ShowDetail means the skill popup is open and any press closes
	/// it, None ignores input while an animation or popup transition runs.
	/// </summary>
	private enum LocalState
	{
		None,
		DialogPlaying,
		ShowDetail,

	}

	/// <summary>
	/// Grid layouts: Line3 shows 15 cells per page and Line2 shows 10.
	/// </summary>
	private enum AutoWindowMode
	{
		None,
		Line3,
		Line2
	}



	/// <summary>
	/// Cache for currentWindowMode; None means not yet decided.
	/// </summary>
	AutoWindowMode windowMode=AutoWindowMode.None;
	/// <summary>
	/// Cells per page, used to turn a page-local slot into an item index; with Line2, page 2 covers
	/// items 20 to 29.
	/// </summary>
	public int PageCellNumber {
		get {

			switch (currentWindowMode) {
			case AutoWindowMode.Line3:
				return 15;
			case AutoWindowMode.Line2:
				return 10;

			default:
				return 15;
			}

		}
	}
	/// <summary>
	/// Decided once from the screen aspect ratio and then cached, so later resolution changes do
	/// not switch the layout. A 1080x1920 screen gives 0.5625 and picks Line3; exactly 0.75 also
	/// picks Line3; 2048x1536 gives about 1.33 and picks Line2.
	/// </summary>
	private AutoWindowMode currentWindowMode {
		get {
			if (windowMode == AutoWindowMode.None) {
				float ratio = (float)Screen.width / (float)Screen.height;
				if (ratio > 0.75) {
					windowMode = AutoWindowMode.Line2;
				} else {
					windowMode = AutoWindowMode.Line3;
				}
			}
			return windowMode;
		}
	}

	private LocalState lstate;

	/// <summary>
	/// Fresh state, MaxPage reset to 0, and input enabled; call before choosing a mode.
	/// </summary>
	public void ExplicitInitialize()
	{
		WindowState = new EquipWindowState ();
		WindowState.MaxPage = 0;
		lstate = LocalState.DialogPlaying;
	}

	/// <summary>
	/// The mode is set before SetInitialCursorPos because doc depends on WindowMode.
	/// </summary>
	public void SetChangeEquipMode()
	{
		WindowState.WindowMode = EquipWindowState.EquipWindowMode.ChangeEquip;
		WindowState.SetInitialCursorPos (doc);
	}

	public void SetItemGouseiMode()
	{
		WindowState.WindowMode = EquipWindowState.EquipWindowMode.Compo;
		WindowState.SetInitialCursorPos (doc);
	}

	/// <summary>
	/// Setting FakeCompo first makes SetInitialCursorPos read the FakeDocuments data instead of the
	/// scene's.
	/// </summary>
	public void SetItemFakeGouseiMode()
	{
		WindowState.WindowMode = EquipWindowState.EquipWindowMode.FakeCompo;
		WindowState.SetInitialCursorPos (doc);
	}

	public void SetItemBaikyakuMode()
	{
		WindowState.WindowMode = EquipWindowState.EquipWindowMode.Sell;
		WindowState.SetInitialCursorPos (doc);
	}

	//tutorial main
	private Action onEquipTutorialCellCliecked = () => {;};

	/// <summary>
	/// Step 1: MouseProc then accepts only a tap on the second cell (icon_area02).
	/// </summary>
	public void SetEquipTutorial(Action otcc)
	{
		onEquipTutorialCellCliecked = otcc;
		isEquipTutorial01 = true;
	}

	/// <summary>
	/// Step 2: only the first passive skill icon opens a popup, and closing it fires the callback.
	/// </summary>
	public void SetEquipTutorial02(Action otcc)
	{
		onEquipTutorialCellCliecked = otcc;
		isEquipTutorial01 = false;
		isEquipTutorial02 = true;
	}

	/// <summary>
	/// Step 3: the submit button fires the callback; every other tap is swallowed.
	/// </summary>
	public void SetEquipTutorial03(Action otcc)
	{
		onEquipTutorialCellCliecked = otcc;
		isEquipTutorial01 = false;
		isEquipTutorial02 = false;
		isEquipTutorial03 = true;
	}

	/// <summary>
	/// Restores normal input handling by clearing all tutorial flags and the callback.
	/// </summary>
	public void EndEquipTutorial()
	{
		onEquipTutorialCellCliecked = () => {;};
		isEquipTutorial01 = false;
		isEquipTutorial02 = false;
		isEquipTutorial03 = false;
	}

	private bool isEquipTutorial01 = false;
	private bool isEquipTutorial02 = false;
	private bool isEquipTutorial03 = false;

	/// <summary>
	/// Pins each stats-effect cell to the centre of its icon_baseNN part (cell 0 to icon_base01),
	/// draws the page, then shifts the detail panel, submit button and name for the chosen layout.
	/// </summary>
	protected override void OnStart()
	{
		base.OnStart ();
		lstate = LocalState.DialogPlaying;
		// RedrawPage later indexes Cells by page slot, so the layer needs at least PageCellNumber
		// cells.
		for (int i = 0; i < StatsEffectLayer.Cells.Length; i++) {
			var cell = StatsEffectLayer.Cells [i];
			string centerPart = string.Format ("icon_base{0:D2}", i + 1);
			Vector2 pos = EquipWindowMain.GetCenterOfPart (centerPart);
			cell.SetPosition2D (pos);
			cell.ClearAll ();
		}
		RedrawPage ();
		// Line2 moves the detail panel, submit button and preview up by 48 and the name from -27
		// to 21, the same 48 step.
		switch (currentWindowMode) {
		case AutoWindowMode.Line3:
			DetailSprite.SetLocalPositionY (0f);
			SubmitButton.SetLocalPositionY (0f);
			ItemName.SetLocalPositionY (-27f);
			if (WillCompoSkl != null) {
				WillCompoSkl.SetLocalPositionY (0f);
			}
			break;

		case AutoWindowMode.Line2:
			DetailSprite.SetLocalPositionY (48f);
			SubmitButton.SetLocalPositionY (48f);
			ItemName.SetLocalPositionY (21f);
			if (WillCompoSkl != null) {
				WillCompoSkl.SetLocalPositionY (48f);
			}
			break;
		}
		// The skill popup starts closed; it is opened only from MouseProc.
		SkillDetail.SetWindowActive (false);
	}

	/// <summary>
	/// Part names are one-based and two-digit: n = 0 maps to compo_text01. Passing hide = true
	/// hides the part.
	/// </summary>
	public void SetCompoTextIcon(int n, bool hide)
	{
		string part="compo_text"+(n+1).ToString ("D2");
		EquipWindowMain.SetHideFlagTemporary (
			part,
			0, hide
		);
	}

	public void SetMaterialTextIcon(int n, bool hide)
	{
		string presetteringPart = string.Format ("material_text{0:D2}", n + 1);
		EquipWindowMain.SetHideFlagTemporary (
			presetteringPart,
			0, hide
		);
	}

	/// <summary>
	/// Uses the same material_text parts as SetMaterialTextIcon, so in Sell mode that overlay marks
	/// cells picked for sale.
	/// </summary>
	public void SetBaikyakuTextIcon(int n, bool hide)
	{
		string presetteringPart = string.Format ("material_text{0:D2}", n + 1);
		EquipWindowMain.SetHideFlagTemporary (
			presetteringPart,
			0, hide
		);
	}

	public void SetEquippedIcon(int n, bool hide)
	{
		EquipWindowMain.SetHideFlagTemporary (
			string.Format ("equipmark_{0:D2}", n + 1),
			0, hide
		);
	}

	public void SetEquipIconOff(int n, bool hide)
	{
		string part = string.Format ("equipicon_off_{0:D2}", n + 1);

		EquipWindowMain.SetHideFlagTemporary (
			part,
			0, hide
		);
	}

	public void SetEquipNg(int n, bool hide)
	{
		string part = string.Format ("equip_ng_{0:D2}", n + 1);

		EquipWindowMain.SetHideFlagTemporary (
			part,
			0, hide
		);
	}

	/// <summary>
	/// Only repositions and shows the marker; the caller decides which slot is current.
	/// </summary>
	public void SetSelecting(int n)
	{
		string centerPart = string.Format ("icon_base{0:D2}", n + 1);
		SelectingIcon.SetGameObjectActive (true);
		SelectingIcon.SetPosition2D (EquipWindowMain.GetCenterOfPart (centerPart));
	}

	/// <summary>
	/// Sets the grid animation for the layout, records the item count and last page index, and
	/// loads the icon bundles the current page needs. onComplete runs once every requested bundle
	/// has reported back, or at once when nothing has to be loaded.
	/// </summary>
	public void PrepareIcons(Action onComplete)
	{

		switch (currentWindowMode) {
		case AutoWindowMode.Line2:
			EquipWindowMain.Animation = WindowSpriteAnimationSmall;
			break;
		case AutoWindowMode.Line3:
			EquipWindowMain.Animation = WindowSpriteAnimation;
			break;
		}
		int totalNumber = doc.GetItemAmount (WindowState.CurrentTab);
		int MaxPage = doc.GetPageForEquipWindow (WindowState.CurrentTab, PageCellNumber);
		int prevPage = WindowState.PrevPage;
		int curPage = WindowState.CurrentPage;

		WindowState.MaxIcons = totalNumber;
		// Stored zero-based: if the document reports 3 pages, MaxPage becomes 2.
		WindowState.MaxPage = MaxPage - 1;

		var prevEntries = doc.GetDrawEntries (WindowState.PrevTab, prevPage, PageCellNumber);
		var nextEntries = doc.GetDrawEntries (WindowState.CurrentTab, curPage, PageCellNumber);
		Dictionary<ItemIconEntry, bool> newEntries = new Dictionary<ItemIconEntry, bool> ();

		// ChangeEquip and any other mode pass the previous tab and page entries to Subtract so the
		// request list can leave out icons already shown; Compo, FakeCompo and Sell request every
		// non-null entry of the new page.
		switch (WindowState.WindowMode) {
		case EquipWindowState.EquipWindowMode.ChangeEquip:
			newEntries = getNewIconsForPreload (nextEntries, prevEntries);
			break;
		case EquipWindowState.EquipWindowMode.Compo:
			newEntries = getNewIconsForPreload (nextEntries);
			break;
		case EquipWindowState.EquipWindowMode.FakeCompo:
			newEntries = getNewIconsForPreload (nextEntries);
			break;
		case EquipWindowState.EquipWindowMode.Sell:
			newEntries = getNewIconsForPreload (nextEntries);
			break;
		default:
			newEntries = getNewIconsForPreload(nextEntries, prevEntries);
			break;
		}

		// When the count is zero, onComplete runs synchronously inside this call, before
		// PrepareIcons returns.
		int counter = newEntries.Count;
		if (counter == 0) {
			onComplete.Invoke ();
			return;
		}

		// Both callbacks handed to RequestAssetBundle decrement the shared counter, so completion
		// waits for exactly one callback per requested entry, whichever of the two it is.
		foreach (var newEntry in newEntries) {
			scenep.RequestAssetBundle (
				newEntry.Key.ItemIconAssetBundlePath,
				(A) => {
					counter--;
					if (counter == 0) {
						onComplete.Invoke();
						return;
					}
				},
				(A) => {
					counter--;
					if(counter == 0) {
						onComplete.Invoke();
						return;
					}
				}
			);
		}
	}

	Dictionary<ItemIconEntry, bool> getNewIconsForPreload(List<ItemIconEntry> next, List<ItemIconEntry> current ){
		Dictionary<ItemIconEntry, bool> diff = new  Dictionary<ItemIconEntry, bool>();
		diff = next.Subtract (current);
		return diff;
	}

	/// <summary>
	/// The dictionary removes duplicates, so equal entries on several cells are requested once and
	/// counted once; null (empty) cells are skipped.
	/// </summary>
	Dictionary<ItemIconEntry, bool> getNewIconsForPreload(List<ItemIconEntry> next ){
		Dictionary<ItemIconEntry, bool> diff = new  Dictionary<ItemIconEntry, bool>();
		foreach (ItemIconEntry itemIconEntry in next) {
			if (itemIconEntry == null) {
				continue;
			}
			diff [itemIconEntry] = true;
		}

		return diff;
	}

	/// <summary>
	/// Must run after PrepareIcons has completed, since it reads already downloaded bundles. Every
	/// slot of the page is painted; an empty entry yields a null texture and grade -1, which hides
	/// that cell. drawEntries must hold at least PageCellNumber items.
	/// </summary>
	public void SetIcons()
	{
		var drawEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
		for (int i = 0; i < PageCellNumber; i++) {
			Texture t = null;
			int grade = -1;
			if (drawEntries[i] != null) {
				t = scenep.LoadDownloadedAssetAsTexture (drawEntries [i].ItemIconAssetBundlePath);
				grade = drawEntries [i].ItemIconGrade;
			}
			SetItemIcon (i, t, grade);
		}
		// Lets the scene unload bundles whose reference counts dropped to zero during the
		// preceding DecrEquipRefCount calls.
		scenep.EnsureRelease ();
	}

	/// <summary>
	/// Repaints everything that depends on state: tab highlight, page correction, per-cell marks
	/// for the mode, the count digits, the page buttons and finally the detail panel.
	/// </summary>
	public void RedrawPage()
	{
		// The selected tab hides its tabNNb_off and tabNN_text_off parts and shows tabNN_text_on;
		// the other two tabs get the reverse.
		switch (WindowState.CurrentTab) {
		case EquipWindowState.TabName.Weapon:
			EquipWindowMain.SetHideFlagTemporary ("tab01b_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_on", 0, false);

			EquipWindowMain.SetHideFlagTemporary ("tab02b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_on", 0, true);

			EquipWindowMain.SetHideFlagTemporary ("tab03b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_on", 0, true);
			break;
		case EquipWindowState.TabName.Shield:
			EquipWindowMain.SetHideFlagTemporary ("tab01b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_on", 0, true);

			EquipWindowMain.SetHideFlagTemporary ("tab02b_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_on", 0, false);

			EquipWindowMain.SetHideFlagTemporary ("tab03b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_on", 0, true);
			break;
		case EquipWindowState.TabName.Accessory:
			EquipWindowMain.SetHideFlagTemporary ("tab01b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab01_text_on", 0, true);

			EquipWindowMain.SetHideFlagTemporary ("tab02b_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_off", 0, false);
			EquipWindowMain.SetHideFlagTemporary ("tab02_text_on", 0, true);

			EquipWindowMain.SetHideFlagTemporary ("tab03b_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_off", 0, true);
			EquipWindowMain.SetHideFlagTemporary ("tab03_text_on", 0, false);
			break;
		}

		// Page correction runs only when the tab is unchanged since the last redraw and the
		// previous count was above 0. With 15 cells per page: count 30 with reflesh set moves to
		// page 1 (the last full page) and clears reflesh; a count going from 29 to 31 changes the
		// page from 1 to 2 and jumps there.
		int amountTillNow = doc.GetAmountOfEquipOfEachTab (WindowState.CurrentTab);
		if (WindowState.CurrentTab == prevTab) {
			if (prevRedrawEquipAmount > 0) {
				int newPage = amountTillNow / PageCellNumber;
				int oldPage = prevRedrawEquipAmount / PageCellNumber;
				if (amountTillNow % PageCellNumber == 0 && newPage != 0 && reflesh == true) {
					WindowState.CurrentPage = newPage - 1;
					reflesh = false;
				} else if (newPage != oldPage && newPage >= 0) {
					WindowState.CurrentPage = newPage;
				}
			}
		} else {
			prevRedrawEquipAmount = amountTillNow;
		}
		int page = WindowState.CurrentPage;
		int curSelectedPos = WindowState.CurrentInitCursorPos;
		int curCursoredPos = WindowState.CurrentSelectedCursorPos;
		int currentMainValue = doc.GetCurrentMainValue (WindowState.CurrentTab);

		SelectingIcon.SetGameObjectActive (false);
		// Remembered so the next redraw can tell whether the count crossed a page boundary on the
		// same tab.
		prevRedrawEquipAmount = amountTillNow;
		prevTab = WindowState.CurrentTab;

		// i is the item index over the whole list and j the slot on the page; on page 1 with 15
		// cells, i runs 15 to 29 and j 0 to 14.
		for (int i = page * PageCellNumber; i < (page + 1) * PageCellNumber; i++) {

			// A null skill list marks an empty slot; mainVal then stays -1 and the stats cell is
			// drawn from a null list.
			var attrs = doc.GetActiveSkills (WindowState.CurrentTab, i);
			float mainVal = -1;
			if (attrs != null) {
				mainVal = doc.GetMainValue (WindowState.CurrentTab, i);
			}

			// lj equals i here, since page was read from CurrentPage just above.
			int j = i % PageCellNumber;
			int lj = j + WindowState.CurrentPage * PageCellNumber;
			// Every slot starts with grey-out and NG hidden; the mode branch below reveals them
			// where needed.
			SetEquipIconOff (j, true);
			SetEquipNg (j, true);

			switch (WindowState.WindowMode) {
			// ChangeEquip hides the compo and material labels, shows the cursor on the selected
			// item, and greys out with an NG mark any existing item above the player's level.
			case EquipWindowState.EquipWindowMode.ChangeEquip:
				SetCompoTextIcon (j, true);
				SetMaterialTextIcon (j, true);

				if (i == WindowState.CurrentSelectedCursorPos) {
					SelectingIcon.SetGameObjectActive (true);
					SetSelecting (j);
				}

				if (WindowState.MaxIcons > i) {
					if (!canEquip (i)) {
						SetEquipIconOff (j, false);
						SetEquipNg (j, false);
					}
				}
				break;			
			// Compo greys a cell when the state says it cannot be chosen, at least one mark exists
			// on this tab, and it is not the IsGouseiMoto item. Once GetGouseimotoAttr is set,
			// existing items whose ActiveAttrs it does not contain, and favourites, are greyed
			// too.
			case EquipWindowState.EquipWindowMode.Compo:
				SetEquipIconOff (j, true);
				if (WindowState.GetIsCanSelect (j, PageCellNumber) == false
				    && WindowState.CellStateForMark [WindowState.CurrentTab].Count >= 1
					&& WindowState.IsGouseiMoto (i) == false
				) {
					SetEquipIconOff (j, false);
				}
				if (doc.GetItemAmount (WindowState.CurrentTab) > i
				    && WindowState.IsGouseiMoto (i) == false
				    && WindowState.GetGouseimotoAttr () != null
				) {
					var e = doc.GetCurrentEquip (WindowState.CurrentTab, i);

					if (e != null) {
						if (WindowState.GetGouseimotoAttr ().Contains (e.ActiveAttrs) == false) {
							SetEquipIconOff (j, false);
						}
						if (doc.IsFavorite (WindowState.CurrentTab, lj)) {
							SetEquipIconOff (j, false);
						}
					}
				}
				// The compo label shows only on the IsGouseiMoto item and the material label only
				// on IsGouseiSozai items.
				SetCompoTextIcon (j, !WindowState.IsGouseiMoto (i));
				SetMaterialTextIcon (j, !WindowState.IsGouseiSozai (i));
				break;
			// Same marking rules as Compo, applied to the FakeDocuments data.
			case EquipWindowState.EquipWindowMode.FakeCompo:
				SetEquipIconOff (j, true);
				if (WindowState.GetIsCanSelect (j, PageCellNumber) == false
				    && WindowState.CellStateForMark [WindowState.CurrentTab].Count >= 1
					&& WindowState.IsGouseiMoto (i) == false
				) {
					SetEquipIconOff (j, false);
				}
				if (doc.GetItemAmount (WindowState.CurrentTab) > i
				    && WindowState.IsGouseiMoto (i) == false
				    && WindowState.GetGouseimotoAttr () != null
				) {
					var e = doc.GetCurrentEquip (WindowState.CurrentTab, i);

					if (e != null) {
						if (WindowState.GetGouseimotoAttr ().Contains (e.ActiveAttrs) == false) {
							SetEquipIconOff (j, false);
						}
						if (doc.IsFavorite (WindowState.CurrentTab, lj)) {
							SetEquipIconOff (j, false);
						}
					}
				}
				SetCompoTextIcon (j, !WindowState.IsGouseiMoto (i));
				SetMaterialTextIcon (j, !WindowState.IsGouseiSozai (i));
				break;
			// Sell greys cells the state marks as not selectable and all favourites, and labels
			// cells picked for sale.
			case EquipWindowState.EquipWindowMode.Sell:
				SetEquipIconOff (j, true);
				if (WindowState.GetIsCanSelect (j, PageCellNumber) == false) {
					SetEquipIconOff (j, false);
				}
				if (doc.IsFavorite (WindowState.CurrentTab, lj)) {
					SetEquipIconOff (j, false);
				}
				SetCompoTextIcon (j, true);
				SetBaikyakuTextIcon (j, !WindowState.IsBaikyakuSozai (i));
				break;
			}
			// FakeCompo hides the equipped mark; other modes show it only on the cell whose item
			// index equals CurrentInitCursorPos.
			if(WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo){
				SetEquippedIcon (i, true);
			} else {
				SetEquippedIcon(j, true);
				if (i == curSelectedPos) {
					SetEquippedIcon (j,  false);
				}
			}


			// The second argument flags items whose main value beats the value returned by
			// GetCurrentMainValue for this tab.
			StatsEffectLayer.Cells [j].SetState (attrs, mainVal > currentMainValue);
		}

		int totalNumber, maxEquipNum;
		// FakeCompo shows the total reduced by 2 and a fixed maximum of 2; other modes show the
		// real total and doc.MaxEquips.
		if (WindowState.WindowMode != EquipWindowState.EquipWindowMode.FakeCompo) {
			totalNumber = doc.GetTotalItemAmount ();
			maxEquipNum = doc.MaxEquips;
		} else {
			totalNumber = doc.GetTotalItemAmount () - 2;
			maxEquipNum = 2;
		}

		// Each digit part picks a cell 24 units apart starting at 256. For 345: hundreds 256 +
		// 24*3 = 328, remainder 45 gives tens 352, ones 376. Above 999 the three parts are set to
		// 472, but the ones-digit call after this block runs in every branch and resets that part
		// from totalNumber % 10.
		if (totalNumber > 999) { 
			EquipWindowMain.SetPictAreaTemporary ("page_num_large100", 472, 704);
			EquipWindowMain.SetPictAreaTemporary ("page_num_large10", 472, 704);
			EquipWindowMain.SetPictAreaTemporary ("page_num_large1", 472, 704);
		} else if (totalNumber > 99) {
			EquipWindowMain.SetPictAreaTemporary ("page_num_large100", 256 + 24 * (totalNumber / 100), 704);
			decimal totalNumberRemainder  =  totalNumber  - Math.Floor(totalNumber/(decimal)100) * 100;
			EquipWindowMain.SetPictAreaTemporary ("page_num_large10", 256 + 24 * ((int)totalNumberRemainder / 10), 704);

		} else {
			EquipWindowMain.SetPictAreaTemporary ("page_num_large100", 256, 704);
			EquipWindowMain.SetPictAreaTemporary ("page_num_large10", 256 + 24 * (totalNumber / 10), 704);
		}
		EquipWindowMain.SetPictAreaTemporary ("page_num_large1", 256 + 24 * (totalNumber % 10), 704);

		// Same scheme with a 16-unit step from 0: a maximum of 120 gives 16, 32 and 0.
		if (maxEquipNum > 999) { 
			EquipWindowMain.SetPictAreaTemporary ("page_num_small100", 144, 552);
			EquipWindowMain.SetPictAreaTemporary ("page_num_small10", 144, 552);
			EquipWindowMain.SetPictAreaTemporary ("page_num_small1", 144, 552);
		} else if (maxEquipNum > 99) {
			EquipWindowMain.SetPictAreaTemporary ("page_num_small100", 0 + 16 * (maxEquipNum / 100), 552);
			decimal maxEquipNumRemainder  =  maxEquipNum  - Math.Floor(maxEquipNum/(decimal)100) * 100;
			EquipWindowMain.SetPictAreaTemporary ("page_num_small10", 0 + 16 * ((int)maxEquipNumRemainder / 10), 552);

		} else {
			EquipWindowMain.SetPictAreaTemporary ("page_num_small100", 0, 552);
			EquipWindowMain.SetPictAreaTemporary ("page_num_small10", 0 + 16 * (maxEquipNum / 10), 552);
		}
		EquipWindowMain.SetPictAreaTemporary ("page_num_small1", 0 + 16 * (maxEquipNum % 10), 552);

		// Zero-based last page: 30 items at 15 per page gives 2, which the exact-multiple rule
		// lowers to 1; 16 items gives 1; 0 items gives 0, and the page buttons are hidden then.
		int MaxPage = doc.GetItemAmount (WindowState.CurrentTab) / PageCellNumber;
		if (doc.GetItemAmount (WindowState.CurrentTab) % PageCellNumber == 0 && doc.GetItemAmount (WindowState.CurrentTab) != 0) {
			MaxPage = doc.GetItemAmount (WindowState.CurrentTab) / PageCellNumber - 1;
		}

		if (MaxPage <= 0) {
			PrevPageButton.SetGameObjectActive (false);
			NextPageButton.SetGameObjectActive (false);
		} else {
			PrevPageButton.SetGameObjectActive (true);
			NextPageButton.SetGameObjectActive (true);

		}

		SetDetailWindow ();
	}

	/// <summary>
	/// Clears the grey-out on every slot of the page; the next RedrawPage reapplies the mode's
	/// rules.
	/// </summary>
	public void ReleaseGrayOut()
	{
		for (int j = 0; j < PageCellNumber; j++) {
			SetEquipIconOff (j, true);
		}
	}

	/// <summary>
	/// n is an index into the whole item list. An empty slot counts as not equippable; otherwise
	/// the player's level must reach the item's Equipablelevel from ItemsMaster.
	/// </summary>
	private bool canEquip(int n)
    {
		var target = targetItem (n);
		if (target == null) {
						return false;
				}
		int itemId = target.AbstractItemId;
		var entry = ItemsMaster.GetEntry (itemId);

		bool screeningResult = (doc.CurrentLevel >= entry.Equipablelevel);

		return screeningResult;
    }

	/// <summary>
	/// One flag per tab (0 Weapon, 1 Shield, 2 Accessory), starting true; updated only when a cell
	/// is tapped in ChangeEquip, and read by SetDetailWindow to enable submit.
	/// </summary>
	private bool[] canEquipAllSlectedInTab = new bool[3] { true, true, true };

	private void cacheEquipAllSlectedInTab(int n, EquipWindowState.TabName tab)
	{
		switch (tab) {
		case EquipWindowState.TabName.Weapon:
			canEquipAllSlectedInTab[0] = canEquip (n);
			break;
		case EquipWindowState.TabName.Shield:
			canEquipAllSlectedInTab[1] = canEquip (n);
			break;
		case EquipWindowState.TabName.Accessory:
			canEquipAllSlectedInTab[2] = canEquip (n);
			break;
		}

	}

	/// <summary>
	/// Returns the array itself, so a caller that writes to it changes the cached flags.
	/// </summary>
	public bool[] GetCanEquipAllSlectedInTab()
	{
		return canEquipAllSlectedInTab;
	}

	public string[] parts = new string[] {"part 1", "part 2", "part 3", "text"};

	/// <summary>
	/// Takes an index into the whole item list; returns null for an empty slot or when the equip is
	/// not an ItemBaseInterface.
	/// </summary>
	private ItemBaseInterface targetItem(int n)
	{
		var equip = doc.GetCurrentEquip (WindowState.CurrentTab, n);

		if (equip == null) {
			return null;
		}

		return equip as ItemBaseInterface;
	}

	/// <summary>
	/// A null texture hides both the icon and its base frame; otherwise both are shown, the texture
	/// is set and the frame is styled by grade.
	/// </summary>
	public void SetItemIcon(int i, Texture tex, int grade)
	{
		string iconarea = string.Format ("icon_area{0:D2}", i + 1);
		string iconbase = string.Format ("icon_base{0:D2}", i + 1);

		if (tex == null) {
			EquipWindowMain.SetHideFlagTemporary (iconarea, 0, true);
			EquipWindowMain.SetHideFlagTemporary (iconbase, 0, true);
			return;
		}
		EquipWindowMain.SetHideFlagTemporary (iconarea, 0, false);
		EquipWindowMain.SetHideFlagTemporary (iconbase, 0, false);

		EquipWindowMain.SetNewTexture (iconarea, tex);
		ItemIconBaseManipulator.SetItemIconBase (EquipWindowMain, MatForIIBase, iconbase, grade);
	}

	public void SetItemIconVertexColor(int i, Color col)
	{
		string iconarea = string.Format ("icon_area{0:D2}", i + 1);
		EquipWindowMain.SetPartsVertexColor (iconarea, col);
	}

	/// <summary>
	/// The button checks return false unless lstate is DialogPlaying, so they never fire while the
	/// skill popup or a blink is in progress.
	/// </summary>
	public bool CheckCloseButton(Vector3 v)
	{
		if (lstate != LocalState.DialogPlaying) {
			return false;
		}
		return CloseButton.CheckPointForInput (v);
	}

	public bool CheckBackButton(Vector3 v)
	{
		if (lstate != LocalState.DialogPlaying) {
			return false;
		}
		// Only the part named part 1 of the back button counts; submit uses part 3.
		return BackButton.CheckPointForInput (v, "part 1");
	}

	public bool CheckSubmitButton(Vector3 v)
	{
		if (lstate != LocalState.DialogPlaying) {
			return false;
		}
		return SubmitButton.CheckPointForInput (v, "part 3");
	}

	/// <summary>
	/// Tutorial shortcut that selects cell 0 directly, without the mode-specific checks of
	/// onIconAreaTapped.
	/// </summary>
	public bool MouseProcTutorial1(Vector3 v)
	{
		if (EquipWindowMain.CheckPointForInput (v, "icon_area01")) {
			WindowState.SetTouch (0, doc, PageCellNumber);
			OnCellTapped (0);
			RedrawPage ();
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return true;
		}
		return false;
	}

	public bool MouseProcTutorial2(Vector3 v)
	{
		if (EquipWindowMain.CheckPointForInput (v, "icon_area02")) {
			WindowState.SetTouch (1, doc, PageCellNumber);
			OnCellTapped (1);
			RedrawPage ();
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return true;
		}
		return false;
	}

	public void BackKeyProcess()
	{
		closeSkillDetailProcess ();
	}

	/// <summary>
	/// lstate is None during the closing animation so taps are ignored until the callback restores
	/// DialogPlaying.
	/// </summary>
	private void closeSkillDetailProcess()
	{
		lstate = LocalState.None;
		SkillDetail.CloseWindow (() => {
			SkillDetailOpening = false;
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);	
			lstate = LocalState.DialogPlaying;
		});
	}

	/// <summary>
	/// True once a skill icon blink has finished and the popup is being opened; cleared when
	/// closeSkillDetailProcess finishes.
	/// </summary>
	public bool SkillDetailOpening = false;

	/// <summary>
	/// Returns true when the tap was consumed.
	/// </summary>
	public bool MouseProc(Vector3 v)
	{
		switch (lstate) {
		case LocalState.ShowDetail:
			// In tutorial step 2, closing the popup also fires the tutorial callback after the
			// close animation.
			if (isEquipTutorial02) {
				if (InputExt.InputAnyFirstDown ()) {
					lstate = LocalState.None;
					SkillDetail.CloseWindow (() => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE02);	
						onEquipTutorialCellCliecked ();
						lstate = LocalState.DialogPlaying;
					});
					return true;
				}
				return false;
			}
			if (InputExt.InputAnyFirstDown ()) {
				closeSkillDetailProcess();
				return true;
			}
			return false;
		case LocalState.DialogPlaying:
			// Tutorial step 1 accepts only the second cell and fires the callback only when
			// onIconAreaTapped accepts it.
			if (isEquipTutorial01) {
				if (EquipWindowMain.CheckPointForInput (v, "icon_area02")) {
					bool can = onIconAreaTapped (1);
					if (can) {								
						onEquipTutorialCellCliecked ();
					}
					return can;
				}
				return false;
			}
			// order is used as a one-based position, and only the first passive icon is accepted;
			// it needs five passive entries and a non-negative skill id.
			if (isEquipTutorial02) {
				int order = 0;
				if (DetailSprite.CheckPointForInputPartsOut (out order, v, new string[] { "icon_skl_psv01", "icon_skl_psv02", "icon_skl_psv03", "icon_skl_psv04", "icon_skl_psv05" })) {
					if (order != 1) {
						return false;
					}
					var pskills = doc.GetPassiveSkills (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
					if (pskills == null) {
						return false;
				} else if (pskills.Count < 5) {
						return false;
					} else if (pskills [order - 1].PassiveSkillId < 0) {
						return false;
				}
					lstate = LocalState.None;
					var entry = ItemsMaster.GetEntry (doc.GetItemId (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos));
					SkillDetail.StartWindow (entry.ItemType, pskills [order - 1], () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);	
						lstate = LocalState.ShowDetail;
					});
					return true;
				}
			}
			else if (isEquipTutorial03) {
				if (SubmitButton.CheckPointForInput (v, "part 3")) {
					onEquipTutorialCellCliecked ();
				}
			}
			// While any tutorial flag is set, taps that reach here are swallowed by returning
			// true.
			if (isEquipTutorial01 || isEquipTutorial02 || isEquipTutorial03) {
				return true;
			}

			int result = 0;

			// Tab switch: clear reflesh, release references to the icons on the page being left,
			// reset the old tab's picks in Compo, FakeCompo or Sell, switch tab, reset to page 0,
			// then preload and redraw in the callback.
			if (EquipWindowMain.CheckPointForInput (v, "tab01a")) {
				reflesh = false;
				var prevEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
				DecrEquipRefCount (prevEntries);
				if (
					WindowState.WindowMode == EquipWindowState.EquipWindowMode.Compo
					|| WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo
				) {
					WindowState.ResetGouseiTabChange (WindowState.CurrentTab);
				}
				if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.Sell) {
					WindowState.ResetBaikyakuTabChange (WindowState.CurrentTab);
				}
				WindowState.SetTabPage (EquipWindowState.TabName.Weapon);

				InitPageCount ();
				PrepareIcons (
					()=>{
						OnTabChanged(EquipWindowState.TabName.Weapon);
						AfterPrepareIcon ();
					}
				);
				return true;
			}
			if (EquipWindowMain.CheckPointForInput (v, "tab02a")) {
				reflesh = false;
				var prevEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
				DecrEquipRefCount (prevEntries);
				if (
					WindowState.WindowMode == EquipWindowState.EquipWindowMode.Compo
					|| WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo
				) {
					WindowState.ResetGouseiTabChange (WindowState.CurrentTab);
				}
				if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.Sell) {
					WindowState.ResetBaikyakuTabChange (WindowState.CurrentTab);
				}
				WindowState.SetTabPage (EquipWindowState.TabName.Shield);

				InitPageCount ();
				PrepareIcons (
					()=>{
						OnTabChanged(EquipWindowState.TabName.Shield);
						AfterPrepareIcon ();
					}
				);
				return true;
			}
			// The accessory tab does not respond in Compo or FakeCompo mode.
			if (EquipWindowMain.CheckPointForInput (v, "tab03a") && 
				WindowState.WindowMode != EquipWindowState.EquipWindowMode.Compo && 
				WindowState.WindowMode != EquipWindowState.EquipWindowMode.FakeCompo)
			{
				reflesh = false;
				var prevEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
				DecrEquipRefCount (prevEntries);
				if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.Sell) {
					WindowState.ResetBaikyakuTabChange (WindowState.CurrentTab);
				}
				WindowState.SetTabPage (EquipWindowState.TabName.Accessory);

				InitPageCount ();
				PrepareIcons (
					()=>{
						OnTabChanged(EquipWindowState.TabName.Accessory);
						AfterPrepareIcon ();
					}
				);
				return true;
			}
			// Cell parts are one-based: icon_area01 is slot 0 and icon_area15 slot 14.
			if (EquipWindowMain.CheckPointForInput(v, "icon_area01")) {
				return onIconAreaTapped (0);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area02")) {
				return onIconAreaTapped (1);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area03")) {
				return onIconAreaTapped (2);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area04")) {
				return onIconAreaTapped (3);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area05")) {
				return onIconAreaTapped (4);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area06")) {
				return onIconAreaTapped (5);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area07")) {
				return onIconAreaTapped (6);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area08")) {
				return onIconAreaTapped (7);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area09")) {
				return onIconAreaTapped (8);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area10")) {
				return onIconAreaTapped (9);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area11")) {
				return onIconAreaTapped (10);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area12")) {
				return onIconAreaTapped (11);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area13")) {
				return onIconAreaTapped (12);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area14")) {
				return onIconAreaTapped (13);
			}
			if (EquipWindowMain.CheckPointForInput(v, "icon_area15")) {
				return onIconAreaTapped (14);
			}
			// Toggling favourite works only in ChangeEquip; SetDetailWindow then redraws the lock
			// frame.
			if (DetailSprite.CheckPointForInput(v, "lock")) {
				if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.ChangeEquip) {
					doc.SwitchFavorite (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
					Debug.Log (doc.IsFavorite (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos));
					SetDetailWindow ();
					AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
				}
			} else if (DetailSprite.CheckPointForInputPartsOut (out result, v, new string[] { "icon_skl_atv01", "icon_skl_atv02", "icon_skl_atv03" })) {
				var askills = doc.GetActiveSkills (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
				if (askills==null) {
					return false;
				} else if (askills.Count < 3) {
					return false;
				} else if (askills [result-1].AttrType == HSActiveAttrType.None) {
					return false;
				}
				// Input stays off through the blink and popup opening; StartWindow's callback
				// switches to ShowDetail.
				lstate = LocalState.None;
				LssProc.BlinkSprite (DetailSprite, this, string.Format ("icon_skl_atv{0:D2}", result), false, () => {
					SkillDetailOpening = true;
					var entry = ItemsMaster.GetEntry (doc.GetItemId (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos));
					SkillDetail.StartWindow (entry.ItemType, askills [result-1], () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);	
						lstate = LocalState.ShowDetail;
					});
				});
			} else if (DetailSprite.CheckPointForInputPartsOut (out result, v, new string[] { "icon_skl_psv01", "icon_skl_psv02", "icon_skl_psv03", "icon_skl_psv04", "icon_skl_psv05" })) {
				var pskills = doc.GetPassiveSkills (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
				if (pskills==null) {
					return false;
				} else if (pskills.Count < 5) {
					return false;
				} else if (pskills[result-1].PassiveSkillId < 0) {
					return false;
				}
				lstate = LocalState.None;
				LssProc.BlinkSprite (DetailSprite, this, string.Format ("icon_skl_psv{0:D2}", result), false, () => {
					SkillDetailOpening = true;
					var entry = ItemsMaster.GetEntry (doc.GetItemId (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos));
					SkillDetail.StartWindow (entry.ItemType, pskills [result-1], () => {
						AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);	
						lstate = LocalState.ShowDetail;
					});
				});
			} else {
				// Page buttons are tested only when the tap missed the lock and skill icons. With
				// a single page the tap is consumed without moving.
				if (PrevPageButton.CheckPointForInput (v) && PrevPageButton.IsGameObjectActive()) {
					if (WindowState.MaxPage == 0) {
						return true;
					}
					LssProc.BlinkSpritesForUI (PrevPageButton, this, prevNextBtnParts, () => {
						var prevEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
						DecrEquipRefCount (prevEntries);
						WindowState.MovePage (-1);
						PrepareIcons (
							()=>{
								RedrawPage ();
								SetIcons ();
								AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE03);		
							}
						);
					});

					return true;
				}
				if (NextPageButton.CheckPointForInput (v) && NextPageButton.IsGameObjectActive()) {
					if (WindowState.MaxPage == 0) {
						return true;
					}
					LssProc.BlinkSpritesForUI (NextPageButton, this, prevNextBtnParts, () => {
						var prevEntries = doc.GetDrawEntries (WindowState.CurrentTab, WindowState.CurrentPage, PageCellNumber);
						DecrEquipRefCount (prevEntries);
						WindowState.MovePage (+1);
						PrepareIcons (
							()=>{
								RedrawPage ();
								SetIcons ();
								AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE03);	
							}
						);
					});
					return true;
				}
			}
			// Taps that hit nothing also end here; lock and skill-icon taps fall through to this
			// return as well.
			return false;
		}

		// In None, taps are ignored.
		return false;
	}

	/// <summary>
	/// before indexes the whole list; for page 1 at 15 per page it takes items 15 to 29, skipping
	/// indices past the end, drops one reference per icon path and then lets the scene release
	/// unused bundles.
	/// </summary>
	public void DecrDiffEquipRefCountAndRelease(List<BCEquipEntry> before, int page)
	{
		var prevAbPathes = new List<string>();
		for(
			int i = PageCellNumber * page; i < PageCellNumber + PageCellNumber * page; i++
		)
		{
			if (before.Count <= i) {
				continue;
			}
			prevAbPathes.Add(before[i].ItemIconAssetBundlePath);
		}


		foreach(var abpath in prevAbPathes){
			scenep.DecrRefCountByABPath (abpath);
		}
		scenep.EnsureRelease ();

	}

	/// <summary>
	/// PrevPage is set to -1 for the next PrepareIcons call after a tab change.
	/// </summary>
	private void InitPageCount()
	{
		WindowState.CurrentPage = 0;
		WindowState.PrevPage = -1;
	}

	private int prevRedrawEquipAmount = 0;
	private EquipWindowState.TabName prevTab;
	/// <summary>
	/// Public flag; when it is true and the item count on the same tab is an exact non-zero
	/// multiple of PageCellNumber, the next RedrawPage moves to the last full page and clears it.
	/// Tab taps clear it.
	/// </summary>
	public bool reflesh;

	/// <summary>
	/// Clears Compo and FakeCompo picks before redrawing so marks from the previous tab are not
	/// painted on the new one.
	/// </summary>
	private void AfterPrepareIcon()
	{
		ClearCellStateIFGousei ();
		RedrawPage ();
		SetIcons ();
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE03);
	}

	public void AfterCompo()
	{
		ClearCellStateIFGousei ();
		ReleaseGrayOut ();
	}

	/// <summary>
	/// Drops one reference per non-null entry; unloading is left to the EnsureRelease in SetIcons
	/// or DecrDiffEquipRefCountAndRelease.
	/// </summary>
	public void DecrEquipRefCount(List<ItemIconEntry> items)
	{
		foreach (var item in items) {
			if (item == null) {
				continue;
			}
			scenep.DecrRefCountByABPath (item.ItemIconAssetBundlePath);
		}
	}

	public void DecrEquipRefCount(List<string> itemIconABpathes)
	{
		foreach (var itemIconABpath in itemIconABpathes) {
			if (itemIconABpath == null) {
				continue;
			}
			scenep.DecrRefCountByABPath (itemIconABpath);
		}
	}

	private void ClearCellStateIFGousei()
	{
		if (WindowState.WindowMode != EquipWindowState.EquipWindowMode.Compo && WindowState.WindowMode != EquipWindowState.EquipWindowMode.FakeCompo) {
			return;
		}

		WindowState.ClearSelectedState ();
	}

	/// <summary>
	/// TappedPlace is the page slot. The mode handler stores its verdict in canSubmitLastTapped,
	/// which is also what CanSubmitLastTapped reports.
	/// </summary>
	private bool onIconAreaTapped(int TappedPlace)
	{
		switch (WindowState.WindowMode) {
		case EquipWindowState.EquipWindowMode.Compo:
			procInGousei (TappedPlace);
			break;
		case EquipWindowState.EquipWindowMode.FakeCompo:
			procInGousei (TappedPlace);
			break;
		case EquipWindowState.EquipWindowMode.ChangeEquip:
			procInSoubi (TappedPlace);
			break;
		case EquipWindowState.EquipWindowMode.Sell:
			procInBaikyaku (TappedPlace);
			break;
		default:
			canSubmitLastTapped = true;
			break;
		}

		return canSubmitLastTapped;
	}

	/// <summary>
	/// A cell needs at least one active skill. It is selected when nothing is picked yet, when it
	/// is the IsGouseiMoto cell, or otherwise only if it is not a favourite; the accept sound plays
	/// even when a favourite is refused.
	/// </summary>
	private void procInGousei(int TappedPlace)
	{
		canSubmitLastTapped = CanTapByAmountAttribute (TappedPlace);
		if (canSubmitLastTapped) {									
			if (WindowState.NothingIsSelectedInGousei () || WindowState.IsGouseiMoto (TappedPlace)) {
				WindowState.SetTouch (TappedPlace, doc, PageCellNumber);
				OnCellTapped (TappedPlace);
				RedrawPage ();
				SetSelecting (TappedPlace);
			} else if (CanTapWhetherFavorites (TappedPlace) == false) {
				WindowState.SetTouch (TappedPlace, doc, PageCellNumber);
				OnCellTapped (TappedPlace);
				RedrawPage ();
				SetSelecting (TappedPlace);
			}
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
		} else {
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE24);
		}
	}

	/// <summary>
	/// The per-tab equippable flag is cached before selection. Any existing item is selected even
	/// if not equippable; an empty slot is not selected and cannot be submitted.
	/// </summary>
	private void procInSoubi(int TappedPlace)
	{
		canSubmitLastTapped = CanTapByEquipable (TappedPlace);
		int globalOffsetedTap = TappedPlace + WindowState.CurrentPage * PageCellNumber;
		cacheEquipAllSlectedInTab (globalOffsetedTap, WindowState.CurrentTab);
		if (canSubmitLastTapped) {
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
		} else {
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE24);
		}
		if (targetItem (globalOffsetedTap) != null) {
			WindowState.SetTouch (TappedPlace, doc, PageCellNumber);
			OnCellTapped (TappedPlace);
			RedrawPage ();
			SetSelecting (TappedPlace);
		} else {
			canSubmitLastTapped = false;
		}
	}

	/// <summary>
	/// Only existing, non-favourite items can be selected for sale.
	/// </summary>
	private void procInBaikyaku(int TappedPlace)
	{
		int globalOffsetedTap = TappedPlace + WindowState.CurrentPage * PageCellNumber;
		if (targetItem (globalOffsetedTap) != null) {
			canSubmitLastTapped = CanTapWhetherFavorites (TappedPlace) == false;
		} else {
			canSubmitLastTapped = false;
		}
		if (canSubmitLastTapped) {
			WindowState.SetTouch (TappedPlace, doc, PageCellNumber);
			OnCellTapped (TappedPlace);
			RedrawPage ();
			SetSelecting (TappedPlace);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
		} else {
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE24);
		}	
	}

	public bool CanTapByEquipable(int TappedPlace)
	{
		return canEquip (TappedPlace + WindowState.CurrentPage * PageCellNumber);
	}

	/// <summary>
	/// Counts the active skills whose AttrType is not None; a null list or a count of 0 refuses the
	/// tap.
	/// </summary>
	public bool CanTapByAmountAttribute(int tap)
	{		
		var attrs = doc.GetActiveSkills (WindowState.CurrentTab, tap + WindowState.CurrentPage * PageCellNumber);
		int n = 0;
		if (attrs == null) {
			return false;
		}
		foreach (var attr in attrs) {
			if (attr.AttrType == HSActiveAttrType.None) {
				continue;
			}
			n++;		
		}
		if (n > 0) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// True means the item is a favourite, which callers treat as a refusal; an empty slot gives
	/// false.
	/// </summary>
	public bool CanTapWhetherFavorites(int tap)
	{		
		if (targetItem (tap) == null) {
			return false;
		}
		return doc.IsFavorite (WindowState.CurrentTab, tap + WindowState.CurrentPage * PageCellNumber);
	}

	private bool canSubmitLastTapped = false;

	public bool CanSubmitLastTapped {
		get { 
			return canSubmitLastTapped;
		}
	}

	private void setSubmitButtonActive(bool b)
	{
		SubmitButton.gameObject.SetActive (b);
	}

	private void setWillCompoSklActive(bool b)
	{
		if (WindowState.WindowMode == EquipWindowState.EquipWindowMode.Compo || WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo) {
			WillCompoSkl.gameObject.SetActive (b);
		}
	}

	/// <summary>
	/// Also notifies OnChangeDetailWindowActive so listeners can follow the panel's visibility.
	/// </summary>
	private void setDetailWindowActive(bool b)
	{
		DetailSprite.gameObject.SetActive (b);
		ItemName.gameObject.SetActive (b);
		OnChangeDetailWindowActive (b);
	}

	public Action<bool> OnChangeDetailWindowActive = (bool b) => {};

	/// <summary>
	/// With no master entry for the selected position, the panel, submit button, preview and, in
	/// Compo or FakeCompo, the coin display are hidden.
	/// </summary>
	public void SetDetailWindow()
	{
		var entry = ItemsMaster.GetEntry (doc.GetItemId (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos));
		if (entry == null) {
			setDetailWindowActive (false);
			setSubmitButtonActive (false);
			setWillCompoSklActive (false);
			if (
				WindowState.WindowMode == EquipWindowState.EquipWindowMode.Compo
				|| WindowState.WindowMode == EquipWindowState.EquipWindowMode.FakeCompo
			) {
				WindowEquipCoinObject.SetActive (false);
			}
			return;
		}

		switch (WindowState.WindowMode) {
		case EquipWindowState.EquipWindowMode.ChangeEquip:
			// Submit is enabled when some tab's last tapped item was equippable and that tab's
			// selection differs from its initial one; for example, an equippable new weapon pick
			// enables it even if the other tabs are unchanged.
			bool canSubmit = false;
			for (int i = 0; i < 3; i++) {
				if (canEquipAllSlectedInTab [i] == true) {							
					if (WindowState.SelectedEquipIsInitIndex () [i] == false) {
						canSubmit = true;
						break;
					}
				}
				canSubmit = false;
			}
			setSubmitButtonActive (canSubmit);
			break;
		case EquipWindowState.EquipWindowMode.Compo:
			setSubmitButtonActive (WindowState.CurrentTabContainsGouseiSozai ());
			setWillCompoSklActive (WindowState.CurrentTabContainsGouseiSozai ());
			break;
		case EquipWindowState.EquipWindowMode.FakeCompo:
			setSubmitButtonActive (WindowState.CurrentTabContainsGouseiSozai ());
			setWillCompoSklActive (WindowState.CurrentTabContainsGouseiSozai ());
			break;
		case EquipWindowState.EquipWindowMode.Sell:
			setSubmitButtonActive (WindowState.CurrentTabContainsBaikyakuSozai ());
			break;
		}
		setDetailWindowActive (true);
		ItemName.text = entry.ItemName;

		var grade = doc.GetIconGrade (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
		// Grades 0 to 3 pick the four name colours; any other grade leaves the previous colour.
		switch (grade) {
		case 0: 
			ItemName.color = ItemTextColor1;
			break;
		case 1:
			ItemName.color = ItemTextColor2;
			break;
		case 2:
			ItemName.color = ItemTextColor3;
			break;
		case 3:
			ItemName.color = ItemTextColor4;
			break;
		}
		if (entry.ItemType == "weapon") {
			DetailSprite.SetPictAreaTemporary ("stats_name", 1248, 184);
		} else {
			DetailSprite.SetPictAreaTemporary ("stats_name", 1248, 216);
		}
		// Each known class selects its own row of the item_type part; an unlisted class keeps the
		// previous picture.
		switch (entry.ItemClass) {
		case "sword":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 96);
			break;
		case "knife":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 120);
			break;
		case "lance":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 144);
			break;
		case "hammer":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 168);
			break;
		case "shield":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 192);
			break;
		case "ring":
			DetailSprite.SetPictAreaTemporary ("item_type", 0, 216);
			break;
		}
		// The equip level is split into three digit slots for the hundreds, tens and ones parts.
		int[] tlevelrim = entry.Equipablelevel.SplitToTrimmedDigit (3);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_eq_100", 1024, 440, 16, tlevelrim [0]);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_eq_10", 1024, 440, 16, tlevelrim [1]);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_eq_1", 1024, 440, 16, tlevelrim [2]);

		bool isFavorite = doc.IsFavorite (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
		DetailSprite.SetPictAreaTemporary ("lock", (isFavorite ? 744 : 672), 416);

		int amount = doc.GetMainValue (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
		int[] amirim = amount.SplitToTrimmedDigit (4);
		int _1000 = amirim [0];
		int _100 = amirim [1];
		int _10 = amirim [2];
		int _1 = amirim [3];
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_at_1000", 1024, 0, 32, _1000);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_at_100", 1024, 0, 32, _100);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_at_10", 1024, 0, 32, _10);
		DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_at_1", 1024, 0, 32, _1);

		// Critical rate parts are shown only on the Weapon tab, where the sub value fills them.
		bool flag = !(WindowState.CurrentTab == EquipWindowState.TabName.Weapon);
		DetailSprite.SetHideFlagTemporary ("crit", 0, flag);
		DetailSprite.SetHideFlagTemporary ("num_cr_100", 0, flag);
		DetailSprite.SetHideFlagTemporary ("num_cr_10", 0, flag);
		DetailSprite.SetHideFlagTemporary ("num_cr_1", 0, flag);
		DetailSprite.SetHideFlagTemporary ("percent", 0, flag);
		if (WindowState.CurrentTab == EquipWindowState.TabName.Weapon) {
			int amount2 = doc.GetSubValue (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
			var amirim2 = amount2.SplitToTrimmedDigit (3);
			int _100b = amirim2 [0];
			int _10b = amirim2 [1];
			int _1b = amirim2 [2];
			DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_cr_100", 1024, 416, 16, _100b);
			DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_cr_10", 1024, 416, 16, _10b);
			DetailSprite.SetPictAreaTemporaryForTrimmedDigit ("num_cr_1", 1024, 416, 16, _1b);
		}

		// With fewer than three active skill entries the method returns here, leaving the plus
		// parts, passive icons and lock as they were.
		var askills = doc.GetActiveSkills (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
		if (askills==null) {
			return;
		} else if (askills.Count < 3) {
			return;
		}
		// Parts for a None skill are hidden. Shields take their icon from the Reg icon path. The
		// stats row depends on whether the attribute sorts after Critable (weapons) or RegQuick
		// (others). The value shown is TableValues[level - 1], so level 1 reads the first entry.
		for (int i = 0; i < 3; i++) {
			string item_skl = string.Format ("icon_skl_atv0{0}", i + 1);
			string num_skl_lv100 = string.Format ("num_skl0{0}_lv100", i + 1);
			string num_skl_lv10 = string.Format ("num_skl0{0}_lv10", i + 1);
			string num_skl_lv1 = string.Format ("num_skl0{0}_lv1", i + 1);
			string sub_type = string.Format ("sub_panel0{0}", i + 1);
			string skl_plus = string.Format ("num_skl0{0}_plus", i + 1);
			string skl_parcent = string.Format ("num_skl0{0}_parcent", i + 1);
			string skl_stats = string.Format ("stats_type0{0}", i + 1);

			bool _flag1 = askills [i].AttrType == HSActiveAttrType.None;

			DetailSprite.SetHideFlagTemporary (item_skl, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (num_skl_lv100, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (num_skl_lv10, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (num_skl_lv1, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (sub_type, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (skl_plus, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (skl_parcent, 0, _flag1);
			DetailSprite.SetHideFlagTemporary (skl_stats, 0, _flag1);

			if (_flag1 == false) {
				if (entry.ItemType != "shield") {
					DetailSprite.SetNewTexture (item_skl, Resources.Load<Texture2D> (ItemAttributeIcons.GetItemAttributeIconResoursePath (askills [i].AttrType, 0)));
				} else {
					DetailSprite.SetNewTexture (item_skl, Resources.Load<Texture2D> (ItemAttributeIcons.GetItemRegAttributeIconResoursePath (askills [i].AttrType, 0)));
				}
				if (entry.ItemType == "weapon") {
					if (askills [i].AttrType > HSActiveAttrType.Critable) {
						DetailSprite.SetPictAreaTemporary (skl_stats, 0, 24);
					} else {
						DetailSprite.SetPictAreaTemporary (skl_stats, 0, 0);
					}
				} else {
					if (askills [i].AttrType > HSActiveAttrType.RegQuick) {
						DetailSprite.SetPictAreaTemporary (skl_stats, 0, 72);
					} else {
						DetailSprite.SetPictAreaTemporary (skl_stats, 0, 48);
					}
				}

				int lv = askills [i].AttrLevel;
				var ate = ActiveAttrs.GetActiveAttrEntryByAttr (askills [i].AttrType);
				int val = (int)ate.TableValues [lv - 1];
				int[] valr = val.SplitToTrimmedDigit (3);
				DetailSprite.SetPictAreaTemporaryForTrimmedDigit (num_skl_lv100, 1024, 392, 24, valr [0]);
				DetailSprite.SetPictAreaTemporaryForTrimmedDigit (num_skl_lv10, 1024, 392, 24, valr [1]);
				DetailSprite.SetPictAreaTemporaryForTrimmedDigit (num_skl_lv1, 1024, 392, 24, valr [2]);
			}
		}

		// The growth plus parts always start hidden; SetDetailEstimateGrowth forces them visible
		// when a preview applies.
		bool flagx = true;
		DetailSprite.SetHideFlagTemporary ("+01", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("+02", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("+03", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus01_10", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus01_1", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus02_10", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus02_1", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus03_10", 0, flagx);
		DetailSprite.SetHideFlagTemporary ("num_sklplus03_1", 0, flagx);


		var pskills = doc.GetPassiveSkills (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos);
		if (pskills==null) {
			return;
		} else if (pskills.Count < 5) {
			return;
		}
		// A negative passive skill id hides that icon.
		for (int i = 0; i < 5; i++) {
			string item_skl = string.Format ("icon_skl_psv0{0}", i + 1);

			bool _flag1= pskills [i].PassiveSkillId < 0;
				
			DetailSprite.SetHideFlagTemporary (item_skl, 0, _flag1);
			if (_flag1 == false) {
				DetailSprite.SetNewTexture (item_skl, Resources.Load<Texture2D> (EqSkillRootComponent.GetResourcePathForPassiveIconById (entry.ItemType, pskills [i].PassiveSkillId)));
			}

		}
		if (!doc.IsFavorite (WindowState.CurrentTab, WindowState.CurrentSelectedForDetailPos)) {
			DetailSprite.SetPictAreaTemporary ("lock", 672, 416);
		} else {
			DetailSprite.SetPictAreaTemporary ("lock", 744, 416);
		}
	}

	private string[] prevNextBtnParts = new string[]{"part 1", "part 2"};

	/// <summary>
	/// Compo and FakeCompo only. The shown gain is TableValues[AfterLv1 - 1] minus
	/// TableValues[BeforeLv1 - 1], or minus 0 when BeforeLv1 is 0, and it is computed only when
	/// GrowthLv1 &gt; 0. With values 10, 15, 22, before 1 and after 3, the gain is 22 - 10 = 12.
	/// </summary>
	public void SetDetailEstimateGrowth(GouseiGrowResult estGrowth)
	{
		if (WindowState.WindowMode != EquipWindowState.EquipWindowMode.Compo && WindowState.WindowMode != EquipWindowState.EquipWindowMode.FakeCompo) {
			return;
		}

		DetailSprite.SetForceVisible ("+01", false);
		DetailSprite.SetForceVisible ("+02", false);
		DetailSprite.SetForceVisible ("+03", false);
		DetailSprite.SetForceVisible ("num_sklplus01_10", false);
		DetailSprite.SetForceVisible ("num_sklplus01_1", false);
		DetailSprite.SetForceVisible ("num_sklplus02_10", false);
		DetailSprite.SetForceVisible ("num_sklplus02_1", false);
		DetailSprite.SetForceVisible ("num_sklplus03_10", false);
		DetailSprite.SetForceVisible ("num_sklplus03_1", false);

		if (estGrowth.AttrType1 != HSActiveAttrType.None) {

			var ate = ActiveAttrs.GetActiveAttrEntryByAttr (estGrowth.AttrType1);
			int val_result = 0;
			if (estGrowth.GrowthLv1 > 0) {
				val_result = (int)ate.TableValues [estGrowth.AfterLv1 - 1] - (estGrowth.BeforeLv1 > 0 ? (int)ate.TableValues [estGrowth.BeforeLv1 - 1] : 0);
			}
			int[] vals_r = val_result.SplitToDigit (3);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("add_num_100", 152, 760, 16, vals_r [0]);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("add_num_10", 152, 760, 16, vals_r [1]);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("add_num_1", 152, 760, 16, vals_r [2]);

			SetActivePartsByParam(WillCompoSkl, new string[]{"add_num_100", "add_num_10", "add_num_1", "add_puls"}, val_result);

			int val_before = 0;
			if (estGrowth.BeforeLv1 > 0) {
				val_before = (int)ate.TableValues [estGrowth.BeforeLv1 - 1];
			}
			int[] vals_b = val_before.SplitToDigit (3);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("sk_num_100", 1024, 392, 24, vals_b [0]);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("sk_num_10", 1024, 392, 24, vals_b [1]);
			WillCompoSkl.SetPictAreaTemporaryForDigit ("sk_num_1", 1024, 392, 24, vals_b [2]);

			// Only the fractional part of the gauge is drawn; the last scale call leaves 10 * mod,
			// so 2.25 scales the gauge by 2.5.
			float mod = estGrowth.AfterGauge1 % 1;
			WillCompoSkl.SetScaleXAllFrameTemporary ("gauge01", 8 * mod);

			if (WindowState.CurrentTab == EquipWindowState.TabName.Shield) {
				WillCompoSkl.SetNewTexture ("skill_icon", Resources.Load<Texture2D> (ItemAttributeIcons.GetItemRegAttributeIconResoursePath (estGrowth.AttrType1, 0)));
			} else {
				WillCompoSkl.SetNewTexture ("skill_icon", Resources.Load<Texture2D> (ItemAttributeIcons.GetItemAttributeIconResoursePath (estGrowth.AttrType1, 0)));
			}
			WillCompoSkl.SetScaleXAllFrameTemporary ("gauge01", 10 * mod);
		} else {
			WillCompoSkl.SetScaleXAllFrameTemporary ("gauge01", 0);
		}

		int[] lvs = estGrowth.AfterLv1.SplitToDigit (2);
		WillCompoSkl.SetPictAreaTemporaryForDigit ("skl_lv_10", 1024, 440, 16, lvs [0]);
		WillCompoSkl.SetPictAreaTemporaryForDigit ("skl_lv_1", 1024, 440, 16, lvs [1]);

	}
		
	/// <summary>
	/// param &lt;= 0 hides every listed part and a positive value shows them all, so a gain of 0
	/// hides the plus sign and its digits.
	/// </summary>
	public static void SetActivePartsByParam(SsSprite target,string[] parts, int param)
	{
		foreach (string part in parts) {
			if (param <= 0) {
				target.SetForceVisible (part, false);
			} else {
				target.SetForceVisible (part, true);
			}
		}
	}
}
