/*
 * Drives a dungeon-and-stage selection screen built on one SsSprite layout. The layout has a
 * horizontally scrolled strip of five reused dungeon slots, six stage cells for the chosen
 * dungeon, and a drop-item row. Touch drags feed a SimpleSlider, and each player update pushes its
 * offset into DungeonSelectLoopNumbers, which places the five slots. Through the OnCellChanged
 * callback set in DungeonCellUpdate, a slot is refilled with its dungeon's name, lock effect,
 * timers and an icon loaded as an asset bundle. Tapping an unlocked dungeon runs SetDungeonInfo,
 * which rebuilds the stage cells and selects a stage, which in turn loads the drop-item icons. The
 * scene must be assigned through ParentScene before updates or touches reach this component.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Two indexes run through this class: the slot index (GOIndex, 0–4) names one of the five reused
/// sprite sets, and the list index (Index) is a position in the loaded dungeon list. The mapping
/// between them is held in numbers.entries and is reassigned as cells change.
/// </summary>
public class DugeonSelectBaseController : LocalMono
{

	/// <summary>
	/// Set through ParentScene; nearly every method reads documents or requests assets through it,
	/// so it must be assigned before the first update or touch.
	/// </summary>
	DungeonSelectScene scene;

	/// <summary>
	/// Single layout sprite whose named parts (dg_icon, dg_title, bt_stage, stage_num, boss, star,
	/// crown, next) are addressed by string below; part numbers are the slot or stage-cell index
	/// plus one.
	/// </summary>
	public SsSprite Main;
	/// <summary>
	/// Name texts for slots 0–4; OnAwake gathers these and the following numbered fields into
	/// arrays in order, so each field's number minus one is its slot index.
	/// </summary>
	public TextMesh DungeonName1;
	public TextMesh DungeonName2;
	public TextMesh DungeonName3;
	public TextMesh DungeonName4;
	public TextMesh DungeonName5;
	public SsSprite DungeonName1Base;
	public SsSprite DungeonName2Base;
	public SsSprite DungeonName3Base;
	public SsSprite DungeonName4Base;
	public SsSprite DungeonName5Base;
	public SsSprite IconEffect01;
	public SsSprite IconEffect02;
	public SsSprite IconEffect03;
	public SsSprite IconEffect04;
	public SsSprite IconEffect05;
	public SsSprite DungeonTimer01;
	public SsSprite DungeonTimer02;
	public SsSprite DungeonTimer03;
	public SsSprite DungeonTimer04;
	public SsSprite DungeonTimer05;
	public SsSprite DayOfWeek01;
	public SsSprite DayOfWeek02;
	public SsSprite DayOfWeek03;
	public SsSprite DayOfWeek04;
	public SsSprite DayOfWeek05;
	public SsSprite EventRemainDays01;
	public SsSprite EventRemainDays02;
	public SsSprite EventRemainDays03;
	public SsSprite EventRemainDays04;
	public SsSprite EventRemainDays05;
	public SsSprite EventRemainHours01;
	public SsSprite EventRemainHours02;
	public SsSprite EventRemainHours03;
	public SsSprite EventRemainHours04;
	public SsSprite EventRemainHours05;
	/// <summary>
	/// Overlay sprites for the star and crown gain animation; SetReadyStageValueStarAndCrown moves
	/// them over one stage cell and PlayStageValueStarAndCrown chains them.
	/// </summary>
	public SsSprite ClearedStar01;
	public SsSprite ClearedStar02;
	public SsSprite ClearedStar03;
	public SsSprite ClearedCrown;
	/// <summary>
	/// Hidden in OnStart, positioned and rewound by SetReadyRevealNextStage, and played once by
	/// PlayRevealNextStage.
	/// </summary>
	public SsSprite RevealedStageSprite;

	public SsAnimation SsDungeonLockedAnime;	// 鍵かかってるもの
	public SsAnimation SsDungeonUnlockAnime;	// 鍵解除時のもの

	public SsAnimation SsaSpriteMain;
	/// <summary>
	/// Applied to Main in OnAwake as its starting animation.
	/// </summary>
	public SsAnimation SsaSpriteMainSmall;

	public SsAnimation SsKeyLockedAnime;	// 鍵状態

	/// <summary>
	/// Effect animations for the Shuren dungeon states; the locked one is played, while the others
	/// are paused on frame 0 to show a still image, and SsShurenUnlockAnime is prepared by
	/// RequireStageIcons.
	/// </summary>
	public SsAnimation SsShurenLockedAnime;
	public SsAnimation SsShurenUnlockAnime;
	public SsAnimation SsShurenKeyUnlockAnime;
	public SsAnimation SsShurenCaptureAnime;

	/// <summary>
	/// Shown instead of the drop-item cells when the current dungeon type is Shuren, and hidden
	/// again once normal drop icons finish loading.
	/// </summary>
	public TextMesh ShurenDropText;

	//--------------------
	// subcontrollers
	//--------------------
	SimpleSlider slider = new SimpleSlider();
	/// <summary>
	/// Per-slot arrays built in OnAwake, each of length five and indexed by slot index.
	/// </summary>
	TextMesh[] dnames;
	SsSprite[] dnamebases;
	SsSprite[] spriteEffects;
	SsSprite[] spriteTimers;
	SsSprite[] spriteDayOfWeek;
	SsSprite[] spriteEventRemainDays;
	SsSprite[] spriteEventRemainHours;


	//-------------------------------
	// 内部管理用
	//-------------------------------
	/// <summary>
	/// 裏面で保持してるアイコンイメージファイルのキャッシュたち
	/// idx->ABResult
	/// </summary>
	ABResult[] cacheForDungeonIcons;
	/// <summary>
	/// Per-slot flag, true from the moment OnCellChanged requests a slot's icon bundle until that
	/// load succeeds or fails; RequireStageIcons stops waiting once it drops while the cache entry
	/// is still null.
	/// </summary>
	bool[] isLoadingForDungeonIcons;

	//-------------------------
	// 表示用テキストの操作オプション
	//-------------------------
	public TextMesh DisplayDungeonName;
	public TextMesh DisplayStageName;

	/// <summary>
	/// Last icon bundle applied to each slot, keyed by slot index; when a slot receives a new
	/// bundle the previous one loses a reference and is force-unloaded once its count reaches zero.
	/// </summary>
	private Dictionary<int, ABResult> dungeonIconCache;

	//------------------------------
	// デバッグ用表示
	//------------------------------
	// 選択中のダンジョンに設定されたキャラを表示するUI
	public CharForIconComponent CharaForSelectedDungeon;

	//----------------
	// 「ステージを選択してください」のところの矢印
	//----------------
	public SsSprite SelectingStage;

	//--------------
	// 表示モード
	//--------------
	AutoWindowMode windowMode;

	//--------------
	// Dungeon選択循環の為の宣言
	//--------------
	public Action<int, int> OnDungeonCellTappedHook = (int did, int sid) =>
	{
		/* do nothing */
	};
	/// <summary>
	/// Raised for the temporarily locked states, normal and Shuren, while OnPromptLockedCellTapped
	/// below is raised for the prompt-locked states; both receive the loop entry and the dungeon
	/// id.
	/// </summary>
	public Action<LoopEntry, int> OnLockedCellTapped = (LoopEntry e, int did) =>
	{
	};
	public Action<LoopEntry, int> OnPromptLockedCellTapped = (LoopEntry e, int did) =>
	{
	};

	/// <summary>
	/// Turns the scroll offset into x positions for the five slots and decides which list entry
	/// each slot shows; SetDungeonsArea feeds it the offset and DungeonCellUpdate installs its
	/// change callback.
	/// </summary>
	DungeonSelectLoopNumbers numbers = new DungeonSelectLoopNumbers();

	//---------------------
	// 選択中のダンジョン
	//---------------------
	public int selectedDungeonId = 1;
	/// <summary>
	/// Dungeon icon part name and touch point recorded on touch-down by TouchProcForSS;
	/// TouchProcForSSUp reads and clears both to decide whether the release counts as a tap.
	/// </summary>
	string currentTouchSelected;
	Vector3 touchPoint;

	/// <summary>
	/// Raised after the bt_agree part finishes blinking, from either touch handler.
	/// </summary>
	public Action OnKetteiTapped = () =>
	{
	};

	//-------------
	// 選択中のステージ
	//-------------
	int selectedStageId;
	/// <summary>
	/// Set by SetStageStatus from the dungeon's last stage; read through AllStageClearedInDungeon.
	/// </summary>
	bool allStageClearedInDungeon;

	/// <summary>
	/// Per stage cell (index is cell number minus one), rebuilt by every SetStageStatus call:
	/// whether a stage exists in that cell and whether it is open; IsClickeable requires both to be
	/// true.
	/// </summary>
	bool[] workCanStageVisible = new bool[6];
	bool[] workCanStageOpened = new bool[6];

	/// <summary>
	/// Called from OnStageCellTapped with selectedDungeonId, the stage id and that stage's first
	/// floor id.
	/// </summary>
	public Action<int /*=indexOfDungeon*/, int /*=stageId*/, int /*=floorId*/> OnStageCellTappedHook = (int did, int stageId, int floorId) =>
	{
		/* do nothing */
	};

	//-------------------------
	// ドロップアイテム表示
	//-------------------------
	public ItemsMaster.ItemImplEntry[] CurrentDisplayedDropItems = null;
	/// <summary>
	/// Raised by procDropCellTapped with the zero-based cell, the stage id, the item id and the
	/// drop group.
	/// </summary>
	public Action<int /*=zeroBasedIndex*/, int /*=stageId*/, int /*=itemId*/, int /*=droppedGroup*/> OnDropCellTapped = (int zbidx, int sid, int iid, int dgid) =>
	{
		/* do nothing */
	};




	//---------------------------------------
	// 星とクラウンアイコンの管理
	//---------------------------------------
	int preparedStarPosNo;
	/// <summary>
	/// Together with preparedStarPosNo, holds the pre-clear star count for one stage cell; both are
	/// -1 when nothing is pending, are set by SetReadyStageValueStarAndCrown and are consumed once
	/// by SetStageStatus.
	/// </summary>
	int BeforeStars;

	#region Accessors

	/// <summary>
	/// Write-only link to the owning scene; must be set before updates run, because OnPlayerUpdate
	/// already reads documents through it.
	/// </summary>
	public DungeonSelectScene ParentScene {
		set {
			this.scene = value;
		}
	}

	/// <summary>
	/// Returns the lock or unlock effect sprite of slot n (0–4); only valid after OnAwake has built
	/// the array.
	/// </summary>
	public SsSprite GetEffectSprite(int n)
	{
		return this.spriteEffects [n];
	}

	#endregion


	/// <summary>
	/// Picks a layout mode from the screen aspect ratio on first read and caches it: width divided
	/// by height above 0.75 gives Line2, otherwise Line3. For 1080×1920 the ratio is 0.5625, giving
	/// Line3; exactly 0.75 (1536×2048) also gives Line3.
	/// </summary>
	AutoWindowMode currentWindowMode {
		get {
			if (windowMode == AutoWindowMode.None) {
				float w = (float)Screen.width;
				float h = (float)Screen.height;
				float aspect = w / h;
				if (aspect > 0.75f) {
					windowMode = AutoWindowMode.Line2;
				} else {
					windowMode = AutoWindowMode.Line3;
				}
			}
			return windowMode;
		}
	}

	/// <summary>
	/// Scrolls so list index idx sits where offset 384 puts the first dungeon, at 192 units per
	/// dungeon: idx 0 gives 384, the max limit set in OnAwake, and idx 3 gives -192. The min limit
	/// lets the last dungeon reach that same spot: with 8 dungeons len is 7×192 = 1344 and the
	/// limit is -(1344-384) = -960, which is exactly idx 7's offset. The stage id is kept for
	/// SetAndDrawInitialContents to consume.
	/// </summary>
	public void SetInitialPosition(int idx, int sid) {

		// 位置を初期設定する。
		slider.CurrentOffsetX = 384 - idx * 192;

		// minLimitの設定は、カタログの要素数に応じて変えておく[要再考]
		int len = (scene.GetLocalDocuments().LoadedCurrentDungeons.Count - 1) * 192;
		slider.SetMinLimitOffsetX( -(len - 384) );

		// 選択中のステージを設定
		this.selectedStageId = sid;
	}


	/// <summary>
	/// Coroutine that finds the slot currently showing list index dix and hands its effect sprite
	/// to OnAnimeSet, or null when the index is in no slot or its icon load ended without a result.
	/// It yields one frame at a time while the slot's bundle is still loading. With setUnlockAnime,
	/// the sprite is shown with the unlock animation for the current dungeon type, its dungeon_icon
	/// texture is replaced by the cached icon, and it is paused on frame 0 for the caller to play.
	/// </summary>
	public System.Collections.IEnumerator RequireStageIcons(int dix, bool setUnlockAnime, Action<SsSprite> OnAnimeSet) {
		
		int target = -1;
		// If several entries carry the same index, the last match wins.
		foreach (var g in numbers.entries) {
			if (g.Index == dix) {
				target = g.GOIndex;
			}
		}
		if (target < 0) {
			OnAnimeSet(null);
			yield break;
		}
		// The wait ends once a bundle is cached; if loading stops first, through a load error or
		// the slot's flag being reset when it is refilled, the caller receives null instead of
		// waiting forever.
		while (cacheForDungeonIcons [target] == null) {
			if (!isLoadingForDungeonIcons [target]) {
				OnAnimeSet(null);
				yield break;
			}
			yield return null;
		}

		var sss = this.spriteEffects [target];
		if (setUnlockAnime) {
			LssProc.SetGameObjectActive (sss, true);
			if (scene.GetLocalDocuments ().CurrentDungeonType == DungeonStage.DungeonType.Shuren) {
				sss.Animation = this.SsShurenUnlockAnime;
			} else {
				sss.Animation = this.SsDungeonUnlockAnime;
			}

			sss.SetNewTexture ("dungeon_icon", cacheForDungeonIcons [target].GetAssetTexture ());
			sss.AnimFrame = 0.00f;
			sss.Pause ();
		}

		OnAnimeSet (sss);
	}

	public void ForceVisibleAllDungeon(bool b) {
		// Applies the same visibility to every part of all five slots; passing true also shows the
		// day-of-week sprite with area value 0 and both remaining-time sprites, whatever each
		// dungeon's state.
		for (int dix = 0; dix < 5; ++dix) {
			SetVisibleDungeonParts (dix, b);
			SetVisibleDungeonTimerParts (dix, b);
			SetDayOfWeekForEvDungeon (dix, b, 0);
			SetVisibleEventRemainDays (dix, b);
			SetVisibleEventRemainHours (dix, b);
		}
	}

	/// <summary>
	/// Builds the per-slot arrays and resets state before any cell callback can fire;
	/// DungeonCellUpdate must come after the arrays exist, because its callback indexes them.
	/// </summary>
	protected override void OnAwake() {
		base.OnAwake ();

		Main.Animation = this.SsaSpriteMainSmall;

		this.dungeonIconCache = new Dictionary<int, ABResult>();

		// -1 marks that no pending star count exists for SetStageStatus.
		this.BeforeStars = -1;
		this.preparedStarPosNo = -1;

		this.slider = new SimpleSlider ();
		// 384 is the offset that SetInitialPosition gives list index 0.
		slider.SetMaxLimitOffsetX (384);

		// ライン全体の動きを受け取ります。
		RegisterPointTouchProc("MainTouch", (tpe, n, pt) => {
			slider.RecordEvent(tpe, pt);
		});

		dnames = new TextMesh[] { 
			DungeonName1, DungeonName2, DungeonName3, DungeonName4, DungeonName5
		};
		dnamebases = new SsSprite[] {
			DungeonName1Base, DungeonName2Base, DungeonName3Base, DungeonName4Base, DungeonName5Base
		};
		spriteEffects = new SsSprite[] {
			IconEffect01, IconEffect02, IconEffect03, IconEffect04, IconEffect05
		};
		spriteTimers = new SsSprite[] {
			DungeonTimer01, DungeonTimer02, DungeonTimer03, DungeonTimer04, DungeonTimer05
		};
		spriteDayOfWeek = new SsSprite[] {
			DayOfWeek01, DayOfWeek02, DayOfWeek03, DayOfWeek04, DayOfWeek05
		};
		spriteEventRemainDays = new SsSprite[] {
			EventRemainDays01, EventRemainDays02, EventRemainDays03, EventRemainDays04, EventRemainDays05
		};
		spriteEventRemainHours = new SsSprite[] {
			EventRemainHours01, EventRemainHours02, EventRemainHours03, EventRemainHours04, EventRemainHours05
		};

		// Five entries, one per slot, in step with the arrays above.
		cacheForDungeonIcons = new ABResult[5];
		isLoadingForDungeonIcons = new bool[5];

		DungeonCellUpdate ();

	}

	//--------------------------------------
	// ダンジョンセルのローテーディスパッチ
	// ・絵が表示非表示切替をする仕様なので、適用側で.activeで扱えないことに注意
	//--------------------------------------
	public void DungeonCellUpdate() {
		// Only installs the callback; the loop numbers invoke it with an entry whenever a slot
		// must show a possibly different list entry. For an unused slot it hides every part.
		// Otherwise it shows the parts, sets event day and time sprites by dungeon type and the
		// timer by lock state, starts an icon bundle load for the slot, and sets the name and
		// effect animation from the dungeon state.
		this.numbers.OnCellChanged = (le) => {

			//
			// flag reset
			//
			isLoadingForDungeonIcons[le.GOIndex] = false;

			//
			// 末端表示を非表示にすることが明らかなケースの処理
			//
			if (le.Index < 0) {
				// A negative list index means the slot lies beyond the list; all its parts are
				// hidden and no load is started.
				SetVisibleDungeonParts(le.GOIndex, false);
				SetVisibleDungeonTimerParts(le.GOIndex, false);
				SetDayOfWeekForEvDungeon(le.GOIndex, false, 0);
				SetVisibleEventRemainDays(le.GOIndex, false);
				SetVisibleEventRemainHours(le.GOIndex, false);
				return;
			}

			var docs = scene.GetLocalDocuments();
			// The index is compared with what GetAvailableDungeonStages returns for it; an index
			// at or beyond that value empties the slot the same way.
			int candidateNum = DungeonStage.GetAvailableDungeonStages(le.Index, docs.LoadedCurrentDungeons);
			if (le.Index >= candidateNum) {
				SetVisibleDungeonParts(le.GOIndex, false);
				SetVisibleDungeonTimerParts(le.GOIndex, false);
				SetDayOfWeekForEvDungeon(le.GOIndex, false, 0);
				SetVisibleEventRemainDays(le.GOIndex, false);
				SetVisibleEventRemainHours(le.GOIndex, false);
				return;
			}
			//
			// テクスチャ切替処理のロック(isLoadingForDungeonIcons[le.GOIndex])はここから契約されます。
			//
			isLoadingForDungeonIcons[le.GOIndex] = true;

			SetVisibleDungeonParts(le.GOIndex, true);
			// Maps the list position to a dungeon id and its state code; the state drives both
			// icon visibility after loading and the effect animation below.
			int did = DungeonStage.IndexToAvailableDungeonId(le.Index, docs.LoadedCurrentDungeons);
			int dstate = DungeonStage.GetDungeonState(docs, did);


			//
			// イベントダンジョンでは曜日と残り時間を表示
			//
			if (docs.CurrentDungeonType == DungeonStage.DungeonType.EventDungeon) {
				// A non-negative result shows the day-of-week sprite using that value for its
				// picture area; a negative one hides it.
				int daysLeft = DungeonStage.LeftForDayOfWeek(did);
				if (daysLeft >= 0) {
					SetDayOfWeekForEvDungeon(le.GOIndex, true, daysLeft);
				} else {
					SetDayOfWeekForEvDungeon(le.GOIndex, false, 0);
				}
				// Element 0 of the time limit selects the days sprite and elements 1 or 2 the
				// hours sprite; a null result hides both (see SetVisibleEventRemainByTimeLimit).
				int[] timelimit = DungeonStage.GetDungeonEntry (did).GetTimeLimit (System.DateTime.UtcNow);
				SetVisibleEventRemainByTimeLimit (le.GOIndex, timelimit);
			} else {
				SetDayOfWeekForEvDungeon(le.GOIndex, false, 0);
				SetVisibleEventRemainDays(le.GOIndex, false);
				SetVisibleEventRemainHours(le.GOIndex, false);
			}


			// The timer overlay is shown only when the limited-dungeon lock state is 1;
			// ClockDungeonTimer then counts it down on each update.
			if (docs.GetLockedDungeonStateForLimitedDungeon (did) == 1) {
				SetVisibleDungeonTimerParts (le.GOIndex, true);
			} else {
				SetVisibleDungeonTimerParts (le.GOIndex, false);
			}



			//
			// このダンジョン要素以外のキャンセルは、契約手動で行います。
			// ABロード契約もらいます。
			//
			scene.RequestAssetBundle(
				DungeonIconImage.AssetBundlePath(did),
				(res) => {

					// The callback writes through the slot index captured in le, so the result
					// lands in the slot that made the request.
					cacheForDungeonIcons [le.GOIndex] = res;
					isLoadingForDungeonIcons [le.GOIndex] = false;

					// Icons of dungeons in NotUnlockedWithoutPrompt stay hidden even after
					// loading, leaving only the locked effect animation visible.
					if (dstate != DungeonStage.DungeonState.NotUnlockedWithoutPrompt) {
						SetDungeonIconVisible (le.GOIndex, true);
					} else {
						SetDungeonIconVisible (le.GOIndex,false);
					}

					// The new bundle gains a reference before the slot's previous bundle is
					// released, so loading the same bundle into a slot again does not bring its
					// count to zero here.
					res.AddRef ();

					SetDungeonIconTexture (le.GOIndex, res.GetAssetTexture());

					// キャッシュしてるアイコンに関するデータの作成
					if (dungeonIconCache.ContainsKey (le.GOIndex)) {
						// RelRef returns the remaining count; at zero or below, the old bundle's
						// entry is cleared and it is force-unloaded before the new bundle takes
						// its place.
						int rcount = dungeonIconCache [le.GOIndex].RelRef ();
						if (rcount <= 0) {
							ABResult maybeNull = dungeonIconCache [le.GOIndex];
							dungeonIconCache [le.GOIndex] = null;
							scene.ForceUnload (maybeNull);
						}
					}
					dungeonIconCache [le.GOIndex] = res;

				},
				(error) => {
					// On failure only the loading flag drops, which lets a waiting
					// RequireStageIcons return null.
					isLoadingForDungeonIcons [le.GOIndex] = false;
				}
			);

			// Name and effect per state: the two WithoutPrompt locked states hide the name behind
			// question marks and play their locked animation, the prompt and temporarily locked
			// states show the real name with an animation paused on frame 0, and unlocked hides
			// the effect. Any other state value leaves the name and effect unchanged.
			switch (dstate) 
			{
			case DungeonStage.DungeonState.NotUnlockedWithoutPrompt:
				dnames [le.GOIndex].text = "？？？？";
				spriteEffects [le.GOIndex].gameObject.SetActive (true);
				spriteEffects [le.GOIndex].Animation = SsDungeonLockedAnime;
				spriteEffects [le.GOIndex].Play ();
				break;
			case DungeonStage.DungeonState.UnlockedWithoutPrompt:
				dnames [le.GOIndex].text = DungeonStage.GetDungeonName (did);
				spriteEffects [le.GOIndex].gameObject.SetActive (false);
				break;
			case DungeonStage.DungeonState.NotUnlockedWithPrompt:
				dnames [le.GOIndex].text = DungeonStage.GetDungeonName (did);
				spriteEffects [le.GOIndex].gameObject.SetActive (true);
				spriteEffects [le.GOIndex].Animation = SsKeyLockedAnime;
				spriteEffects [le.GOIndex].AnimFrame = 0.00f;
				spriteEffects [le.GOIndex].Pause ();
				break;
			case DungeonStage.DungeonState.TemporarilyNotUnlockedWithPrompt:
				dnames [le.GOIndex].text = DungeonStage.GetDungeonName (did);
				spriteEffects [le.GOIndex].gameObject.SetActive (true);
				spriteEffects [le.GOIndex].Animation = SsKeyLockedAnime;
				spriteEffects [le.GOIndex].AnimFrame = 0.00f;
				spriteEffects [le.GOIndex].Pause ();
				break;
			case DungeonStage.DungeonState.ShurenNotUnlockedWithoutPrompt:
				dnames [le.GOIndex].text = "？？？？";
				spriteEffects[le.GOIndex].Animation = SsShurenLockedAnime;
				spriteEffects[le.GOIndex].Play();
				break;
			case DungeonStage.DungeonState.ShurenNotUnlockedWithPrompt:
				dnames [le.GOIndex].text = DungeonStage.GetDungeonName (did);
				spriteEffects [le.GOIndex].gameObject.SetActive (true);
				spriteEffects [le.GOIndex].Animation = SsShurenKeyUnlockAnime;
				spriteEffects [le.GOIndex].AnimFrame = 0.00f;
				spriteEffects [le.GOIndex].Pause ();
				break;
			case DungeonStage.DungeonState.ShurenTemporarilyNotUnlockedWithPrompt:
				dnames [le.GOIndex].text = DungeonStage.GetDungeonName (did);
				spriteEffects [le.GOIndex].gameObject.SetActive (true);
				spriteEffects [le.GOIndex].Animation = SsShurenCaptureAnime;
				spriteEffects [le.GOIndex].AnimFrame = 0.00f;
				spriteEffects [le.GOIndex].Pause ();
				break;
			}
		};
	}

	//--------------------------------
	// ボス解禁時などで、スキャンを待たずにすぐに処理する必要が出た時などに、表示を更新するメソッド
	// 当然、表示中のセルでない場合は無視してもらう。
	//--------------------------------

	public void AnyDungeonCellUpdate(int dstate, int dix, int dungeonId) {
		// Applies the same name and effect rules as the cell callback to the slot showing list
		// index dix, without touching icon loading or timers. It returns without change when that
		// index is in no slot, so it is only useful for dungeons currently on screen.
		int goIndex = -1;
		foreach (var g in numbers.entries) {
			if (g.Index == dix) {
				goIndex = g.GOIndex;
			}
		}
		if (goIndex < 0) {
			return;
		}
		switch (dstate) 
		{
		case DungeonStage.DungeonState.NotUnlockedWithoutPrompt:
			dnames [goIndex].text = "？？？？";
			spriteEffects [goIndex].gameObject.SetActive (true);
			spriteEffects [goIndex].Animation = SsDungeonLockedAnime;
			spriteEffects [goIndex].Play ();
			break;
		case DungeonStage.DungeonState.UnlockedWithoutPrompt:
			dnames [goIndex].text = DungeonStage.GetDungeonName (dungeonId);
			spriteEffects [goIndex].gameObject.SetActive (false);
			break;
		case DungeonStage.DungeonState.NotUnlockedWithPrompt:
			dnames [goIndex].text = DungeonStage.GetDungeonName (dungeonId);
			spriteEffects [goIndex].gameObject.SetActive (true);
			spriteEffects [goIndex].Animation = SsKeyLockedAnime;
			spriteEffects [goIndex].AnimFrame = 0.00f;
			spriteEffects [goIndex].Pause ();
			break;
		case DungeonStage.DungeonState.TemporarilyNotUnlockedWithPrompt:
			dnames [goIndex].text = DungeonStage.GetDungeonName (dungeonId);
			spriteEffects [goIndex].gameObject.SetActive (true);
			spriteEffects [goIndex].Animation = SsKeyLockedAnime;
			spriteEffects [goIndex].AnimFrame = 0.00f;
			spriteEffects [goIndex].Pause ();
			break;
		case DungeonStage.DungeonState.ShurenNotUnlockedWithoutPrompt:
			dnames [goIndex].text = "？？？？";
			spriteEffects[goIndex].Animation = SsShurenLockedAnime;
			spriteEffects[goIndex].Play();
			break;
		case DungeonStage.DungeonState.ShurenNotUnlockedWithPrompt:
			dnames [goIndex].text = DungeonStage.GetDungeonName (dungeonId);
			spriteEffects [goIndex].gameObject.SetActive (true);
			spriteEffects [goIndex].Animation = SsShurenKeyUnlockAnime;
			spriteEffects [goIndex].AnimFrame = 0.00f;
			spriteEffects [goIndex].Pause ();
			break;
		case DungeonStage.DungeonState.ShurenTemporarilyNotUnlockedWithPrompt:
			dnames [goIndex].text = DungeonStage.GetDungeonName (dungeonId);
			spriteEffects [goIndex].gameObject.SetActive (true);
			spriteEffects [goIndex].Animation = SsShurenCaptureAnime;
			spriteEffects [goIndex].AnimFrame = 0.00f;
			spriteEffects [goIndex].Pause ();
			break;
		}

	}

	protected override void OnStart() {
		base.OnStart ();

		// The reveal sprite starts hidden until SetReadyRevealNextStage and PlayRevealNextStage
		// use it.
		LssProc.SetGameObjectActive (RevealedStageSprite, false);

	}



	/// <summary>
	/// Shows the selected-dungeon character marker with the documents' current character;
	/// OnLateUpdate positions it each frame.
	/// </summary>
	public void SetCharaTexture() {
		CharaForSelectedDungeon.SetContentsActive (true);
		CharaForSelectedDungeon.SetCurrentChara (scene.GetLocalDocuments().CurrentCharId, scene);
	}


	/// <summary>
	/// Per frame: resolves the recorded touches into a slider offset, lays out and recycles the
	/// slots from it, then ticks the unlock timer, the day counter and the 24-hour counter of each
	/// of the five slots.
	/// </summary>
	protected override void OnPlayerUpdate () {
		base.OnPlayerUpdate ();

		slider.HitProcess ();

		SetDungeonsArea (slider.CurrentOffsetX, true);


		//
		// ダンジョンの解放状態に応じて、残り時間等を更新
		//
		ClockDungeonTimer (0);
		ClockDungeonTimer (1);
		ClockDungeonTimer (2);
		ClockDungeonTimer (3);
		ClockDungeonTimer (4);

		// The days pass runs before the 24-hour pass, so a slot whose day count reaches zero is
		// switched to the hours sprite and counted in that same frame.
		ClockDungeonTimerDays (0);
		ClockDungeonTimerDays (1);
		ClockDungeonTimerDays (2);
		ClockDungeonTimerDays (3);
		ClockDungeonTimerDays (4);

		ClockDungeonTimer24H (0);
		ClockDungeonTimer24H (1);
		ClockDungeonTimer24H (2);
		ClockDungeonTimer24H (3);
		ClockDungeonTimer24H (4);


	}

	/// <summary>
	/// Runs after the slot parts have moved, so the separate TextMesh and overlay sprites follow
	/// their parts' current centers.
	/// </summary>
	protected override void OnLateUpdate ()
	{
		base.OnLateUpdate ();


		//
		// ダンジョンアイコンの位置設定
		//

		Vector2 tweak = new Vector2 (0f, 4f);
		Vector2 tweak2 = new Vector2 (0f, -4f);

		Ext.SetPosition2D (DungeonName1, Main.GetCenterOfPart ("dg_title01") + tweak2 + tweak);
		Ext.SetPosition2D (DungeonName2, Main.GetCenterOfPart ("dg_title02") + tweak2 + tweak);
		Ext.SetPosition2D (DungeonName3, Main.GetCenterOfPart ("dg_title03") + tweak2 + tweak);
		Ext.SetPosition2D (DungeonName4, Main.GetCenterOfPart ("dg_title04") + tweak2 + tweak);
		Ext.SetPosition2D (DungeonName5, Main.GetCenterOfPart ("dg_title05") + tweak2 + tweak);

		Ext.SetPosition2D (DungeonName1Base, Main.GetCenterOfPart ("dg_title01") + tweak2);
		Ext.SetPosition2D (DungeonName2Base, Main.GetCenterOfPart ("dg_title02") + tweak2);
		Ext.SetPosition2D (DungeonName3Base, Main.GetCenterOfPart ("dg_title03") + tweak2);
		Ext.SetPosition2D (DungeonName4Base, Main.GetCenterOfPart ("dg_title04") + tweak2);
		Ext.SetPosition2D (DungeonName5Base, Main.GetCenterOfPart ("dg_title05") + tweak2);

		Ext.SetPosition2D (IconEffect01, Main.GetCenterOfPart ("dg_icon01"));
		Ext.SetPosition2D (IconEffect02, Main.GetCenterOfPart ("dg_icon02"));
		Ext.SetPosition2D (IconEffect03, Main.GetCenterOfPart ("dg_icon03"));
		Ext.SetPosition2D (IconEffect04, Main.GetCenterOfPart ("dg_icon04"));
		Ext.SetPosition2D (IconEffect05, Main.GetCenterOfPart ("dg_icon05"));

		Ext.SetPosition2D (DungeonTimer01, Main.GetCenterOfPart ("dg_icon01"));
		Ext.SetPosition2D (DungeonTimer02, Main.GetCenterOfPart ("dg_icon02"));
		Ext.SetPosition2D (DungeonTimer03, Main.GetCenterOfPart ("dg_icon03"));
		Ext.SetPosition2D (DungeonTimer04, Main.GetCenterOfPart ("dg_icon04"));
		Ext.SetPosition2D (DungeonTimer05, Main.GetCenterOfPart ("dg_icon05"));


		// Day-of-week sprites sit 300 units below the title center; days and hours sprites share
		// one spot 225 units below the icon center.
		Vector2 tweak3 = new Vector2 (0f, -300f);
		Ext.SetPosition2D (DayOfWeek01, Main.GetCenterOfPart ("dg_title01") + tweak3);
		Ext.SetPosition2D (DayOfWeek02, Main.GetCenterOfPart ("dg_title02") + tweak3);
		Ext.SetPosition2D (DayOfWeek03, Main.GetCenterOfPart ("dg_title03") + tweak3);
		Ext.SetPosition2D (DayOfWeek04, Main.GetCenterOfPart ("dg_title04") + tweak3);
		Ext.SetPosition2D (DayOfWeek05, Main.GetCenterOfPart ("dg_title05") + tweak3);

		Vector2 tweak4 = new Vector2 (0f, -225f);
		Ext.SetPosition2D (EventRemainDays01, Main.GetCenterOfPart ("dg_icon01") + tweak4);
		Ext.SetPosition2D (EventRemainDays02, Main.GetCenterOfPart ("dg_icon02") + tweak4);
		Ext.SetPosition2D (EventRemainDays03, Main.GetCenterOfPart ("dg_icon03") + tweak4);
		Ext.SetPosition2D (EventRemainDays04, Main.GetCenterOfPart ("dg_icon04") + tweak4);
		Ext.SetPosition2D (EventRemainDays05, Main.GetCenterOfPart ("dg_icon05") + tweak4);

		Ext.SetPosition2D (EventRemainHours01, Main.GetCenterOfPart ("dg_icon01") + tweak4);
		Ext.SetPosition2D (EventRemainHours02, Main.GetCenterOfPart ("dg_icon02") + tweak4);
		Ext.SetPosition2D (EventRemainHours03, Main.GetCenterOfPart ("dg_icon03") + tweak4);
		Ext.SetPosition2D (EventRemainHours04, Main.GetCenterOfPart ("dg_icon04") + tweak4);
		Ext.SetPosition2D (EventRemainHours05, Main.GetCenterOfPart ("dg_icon05") + tweak4);

			var docs = scene.GetLocalDocuments();
			// FindIndex gives -1 when the selected dungeon is not in the list, so the search below
			// receives 0. The loop numbers are searched with list position plus one; a negative
			// result hides the character marker, otherwise it is placed 60 units below the
			// matching icon part.
			int index = docs.LoadedCurrentDungeons.FindIndex(
				e => e.did == this.selectedDungeonId
			);
			int locationGo = numbers.SearchGOIndexFromId(index+1);
			// 期待動作：非表示に設定するケースではちゃんと非表示になる。
			// 期待動作：選択済みを表示するケースではちゃんと選ばれたほうを表示する箇所に表示する
		if (locationGo < 0) {
			LocalMonoExt.SetGameObjectActive(CharaForSelectedDungeon, false);
		} else {
			LocalMonoExt.SetGameObjectActive(CharaForSelectedDungeon, true);
			string iconPartName = string.Format ("dg_icon{0:D2}", locationGo + 1);
			// 世界座標指定で表示位置を決める
			Vector2 w = Main.GetCenterOfPart (iconPartName);
			Ext.SetPosition2D (CharaForSelectedDungeon, w.x, w.y - 60f);
		}
	}
		



	/// <summary>
	/// Counts down slot index's unlock timer, but only while its timer sprite is active and the
	/// slot's dungeon has an unlock time in DungeonUnlocked, which is keyed by the dungeon id as
	/// text.
	/// </summary>
	public void ClockDungeonTimer(int index) {

		var docs = scene.GetLocalDocuments ();
		if (docs.DungeonUnlocked == null) {
			return;
		}
		string did = DungeonStage.IndexToAvailableDungeonId (SlotToListIndex (index), docs.LoadedCurrentDungeons).ToString ();
		if (!docs.DungeonUnlocked.ContainsKey (did)) {
			return;
		}

		//
		// 解除後の有効時間を絶対時刻指定で持ってるのでそれに基づいて算出する
		//
		if (!Ext.IsGameObjectActive(this.spriteTimers[index])) {
			return;
		}

		// The elapsed time since unlock is used only through its minute and second components.
		// After 10 min 20 s, initMinute is 30-10-1 = 19 and initSecond is 60-20 = 40, which reads
		// 19:40 of a 30-minute window; TimeSpan.Minutes ranges 0–59, so whole hours do not enter
		// it.
		var ts = TimeSpan.FromHours (timeSpanDungeonTimer (index));

		int initMinute = 30 - ts.Minutes - 1;
		int initSecond = 60 - ts.Seconds;
		double countRate = 0.5;
		// On timeout the timer is hidden and the effect returns to the still key-locked image;
		// this is skipped only when the timer is already hidden and the effect is already active
		// with that animation.
		HSDLocalScene.ClockTimeLimit(this.spriteTimers[index], initMinute, initSecond, timeSpanDungeonTimer (index), countRate, () => {
			// timeout
			if (Ext.IsGameObjectActive(this.spriteTimers[index])
				|| !Ext.IsGameObjectActive(this.spriteEffects[index])
				|| this.spriteEffects[index].Animation != SsKeyLockedAnime)
			{
				LssProc.SetGameObjectActive(this.spriteTimers[index], false);

				spriteEffects[index].gameObject.SetActive(true);
				spriteEffects[index].Animation = SsKeyLockedAnime;
				spriteEffects[index].AnimFrame = 0.00f;
				spriteEffects[index].Pause();
			}
		});
	}

	/// <summary>
	/// Hours between now (UTC) and the unlock time stored as a Unix epoch value for the slot's
	/// dungeon; the caller has already checked that the key exists.
	/// </summary>
	private double timeSpanDungeonTimer(int index) {
		var docs = scene.GetLocalDocuments ();
		DateTime timestamp = DateTime.UtcNow;
		string did = DungeonStage.IndexToAvailableDungeonId (SlotToListIndex (index), docs.LoadedCurrentDungeons).ToString ();
		DateTime unlocked = UnixEpochTimeLogic.CreateDateTime (JsonDataExt.GetLong (docs.DungeonUnlocked [did]));
		return (timestamp - unlocked).TotalHours;
	}

	/// <summary>
	/// Reverse of the slot searches above: returns the list index a slot currently shows, or -1
	/// when no entry uses that slot.
	/// </summary>
	private int SlotToListIndex(int goIndex) {
		foreach (var g in numbers.entries) {
			if (g.GOIndex == goIndex) {
				return g.Index;
			}
		}
		return -1;
	}

	/// <summary>
	/// Ticks the hours sprite only while it is active and the dungeon is unlocked; elements 1 and 2
	/// of the time limit drive the countdown, and the sprite is hidden when the countdown reports
	/// it has finished.
	/// </summary>
	public void ClockDungeonTimer24H(int index) {

		if (!Ext.IsGameObjectActive (this.spriteEventRemainHours [index])) {
			return;
		}
		var docs = scene.GetLocalDocuments ();
		int dungeonId = DungeonStage.IndexToAvailableDungeonId (SlotToListIndex (index), docs.LoadedCurrentDungeons);
		if (DungeonStage.GetDungeonState (docs, dungeonId) != DungeonStage.DungeonState.UnlockedWithoutPrompt) {
			return;
		}
		int[] timelimit = DungeonStage.GetDungeonEntry (dungeonId).GetTimeLimit (System.DateTime.UtcNow);
		if (timelimit == null) {
			return;
		}
		if (timelimit [1] > 0 || timelimit [2] > 0) {
			LssProc.SetGameObjectActive (this.spriteEventRemainHours [index], true);
		} 
		HSDLocalScene.ClockTimeLimit24H (this.spriteEventRemainHours [index], timelimit [1], timelimit [2], () => {
			// finish
			LssProc.SetGameObjectActive (this.spriteEventRemainHours [index], false);
		});
	}

	/// <summary>
	/// Ticks the days sprite; once element 0 of the time limit is zero or less, it hands over to
	/// the hours sprite and stops.
	/// </summary>
	public void ClockDungeonTimerDays(int index) {

		if (!Ext.IsGameObjectActive (this.spriteEventRemainDays [index])) {
			return;
		}
		var docs = scene.GetLocalDocuments ();
		int dungeonId = DungeonStage.IndexToAvailableDungeonId (SlotToListIndex (index), docs.LoadedCurrentDungeons);
		if (DungeonStage.GetDungeonState (docs, dungeonId) != DungeonStage.DungeonState.UnlockedWithoutPrompt) {
			return;
		}
		int[] timelimit = DungeonStage.GetDungeonEntry (dungeonId).GetTimeLimit (System.DateTime.UtcNow);
		if (timelimit == null) {
			return;
		}
		if (timelimit [0] <= 0) {
			LssProc.SetGameObjectActive (this.spriteEventRemainDays [index], false);
			LssProc.SetGameObjectActive (this.spriteEventRemainHours [index], true);
			return;
		} else {
			LssProc.SetGameObjectActive (this.spriteEventRemainDays [index], true);
			LssProc.SetGameObjectActive (this.spriteEventRemainHours [index], false);
		}
		HSDLocalScene.ClockTimeLimitDays (this.spriteEventRemainDays [index], timelimit [0]);
	}

	/// <summary>
	/// Lays out the slots with refresh off, calls CallInitChanged on the loop numbers, hides all
	/// six stage cells and bosses 2–6, then selects the dungeon and stage. It is meant to follow
	/// SetInitialPosition, whose stage id it consumes; a negative id falls back to the dungeon's
	/// latest opened stage.
	/// </summary>
	public void SetAndDrawInitialContents() {

		SetDungeonsArea (this.slider.CurrentOffsetX, false);

		numbers.CallInitChanged ();

		SetStageParts (1, true);
		SetStageParts (2, true);
		SetStageParts (3, true);
		SetStageParts (4, true);
		SetStageParts (5, true);
		SetStageParts (6, true);
		HideStageBoss ();

		// 選択を初期化
		if (this.selectedStageId < 0) {
			this.SetDungeonInfo (selectedDungeonId, scene.GetLocalDocuments().GetLatestOpenedStageIdInDungeon(selectedDungeonId));
		} else {
			this.SetDungeonInfo (selectedDungeonId, selectedStageId);
		}
		// もう一回やると、別の値が入る事がある模様なので対策
		// （リストが更新された瞬間に、、、とかかもしれないが（汗）
		this.selectedStageId = -1;
	}

	/// <summary>
	/// The slot index maps to a part name by adding one and padding to two digits: slot 0 gives
	/// dg_icon01 and slot 4 gives dg_icon05.
	/// </summary>
	public void SetDungeonIconVisible(int goIndex, bool b) {
		Main.SetForceInvisibleState (String.Format("dg_icon{0:D2}", goIndex + 1), !b);
	}

	public void SetDungeonIconTexture(int goIndex, Texture tex) {
		var p = Main.GetPart (String.Format("dg_icon{0:D2}", goIndex + 1));
		p.SetNewTexture (tex);
	}




	/// <summary>
	/// Only the agree button responds: it returns the bt_stage category and raises OnKetteiTapped
	/// after the blink, while any other point returns an empty string.
	/// </summary>
	public string TouchProcForDepartureTutorial(Vector3 v) {
		if (Main.CheckPointForInput (v, "bt_agree")) {
			LssProc.BlinkSprite (Main, this, "bt_agree", false, () => {
				OnKetteiTapped();
			});
			return "bt_stage";
		}
		return String.Empty;
	}
	/// <summary>
	/// Touch-down handler that checks parts in a fixed order and returns a category for the first
	/// hit. Hint and quest only play a sound, dungeon icons only remember the part and point for
	/// TouchProcForSSUp, stage buttons select the stage when its cell is clickable, and agree
	/// raises OnKetteiTapped after blinking. If nothing on Main matched, the drop-item row is
	/// checked; drop hits act only when enough items are displayed, and always return an empty
	/// string.
	/// </summary>
	public string TouchProcForSS(Vector3 v, out SsSprite sprite) {
		currentTouchSelected = String.Empty;
		touchPoint = Vector3.zero;
		sprite = Main;
		if (Main.CheckPointForInput (v, "bt_hint")) {
			print ("bt_hint");
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
			return "bt_hint";
		} else if (Main.CheckPointForInput (v, "bt_quest")) {
			print ("bt_quest");
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE01);
			return "bt_quest";
		} else if (Main.CheckPointForInput (v, "dg_icon01")) {
			currentTouchSelected = "dg_icon01";
			touchPoint = v;
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon02")) {
			currentTouchSelected = "dg_icon02";
			touchPoint = v;
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon03")) {
			currentTouchSelected = "dg_icon03";
			touchPoint = v;
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon04")) {
			currentTouchSelected = "dg_icon04";
			touchPoint = v;
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon05")) {
			currentTouchSelected = "dg_icon05";
			touchPoint = v;
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "bt_stage01")) {
			// A cell with no stage or an unopened stage swallows the tap and returns an empty
			// result.
			if (!IsClickeable (0)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage01", false, null);
			OnStageCellTapped(0);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_stage02")) {
			if (!IsClickeable (1)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage02", false, null);
			OnStageCellTapped(1);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_stage03")) {
			if (!IsClickeable (2)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage03", false, null);
			OnStageCellTapped (2);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_stage04")) {
			if (!IsClickeable (3)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage04", false, null);
			OnStageCellTapped(3);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_stage05")) {
			if (!IsClickeable (4)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage05", false, null);
			OnStageCellTapped(4);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_stage06")) {
			if (!IsClickeable (5)) {
				return String.Empty;
			}
			LssProc.BlinkSprite (Main, this, "bt_stage06", false, null);
			OnStageCellTapped(5);
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);

			return "bt_stage";
		} else if (Main.CheckPointForInput (v, "bt_agree")) {
			LssProc.BlinkSprite (Main, this, "bt_agree", false, () => {
				OnKetteiTapped();
			});
			return "bt_stage";
		} 


		SsSprite ss = scene.DropItemsLine.DropItemsBase;
		// Cell N of the drop row is tappable only when at least N items are displayed; with 3
		// items, a tap on tr_icon04 returns empty and does nothing.
		int numOfDropItems = CurrentDisplayedDropItems.CountsSafety ();
		if (ss.CheckPointForInput(v, "tr_icon01")) {
			if (numOfDropItems < 1) {
				return String.Empty;
			}
			// The cell's base, icon and question parts are hidden briefly while it blinks, and the
			// tap is reported once the blink ends.
			string[] onTempHides = new string[] { "tr_base01", "tr_icon01", "tr_question01" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(0);
			});
		} else if (ss.CheckPointForInput(v, "tr_icon02")) {
			if (numOfDropItems < 2) {
				return String.Empty;
			}
			string[] onTempHides = new string[] { "tr_base02", "tr_icon02", "tr_question02" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(1);
			});
		} else if (ss.CheckPointForInput(v, "tr_icon03")) {
			if (numOfDropItems < 3) {
				return String.Empty;
			}
			string[] onTempHides = new string[] { "tr_base03", "tr_icon03", "tr_question03" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(2);
			});
		} else if (ss.CheckPointForInput(v, "tr_icon04")) {
			if (numOfDropItems < 4) {
				return String.Empty;
			}
			string[] onTempHides = new string[] { "tr_base04", "tr_icon04", "tr_question04" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(3);
			});
		} else if (ss.CheckPointForInput(v, "tr_icon05")) {
			if (numOfDropItems < 5) {
				return String.Empty;
			}
			string[] onTempHides = new string[] { "tr_base05", "tr_icon05", "tr_question05" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(4);
			});
		} else if (ss.CheckPointForInput(v, "tr_icon06")) {
			if (numOfDropItems < 6) {
				return String.Empty;
			}
			string[] onTempHides = new string[] { "tr_base06", "tr_icon06", "tr_question06" };
			LssProc.BlinkSpritesForUI(ss, this, onTempHides, () => {
				procDropCellTapped(5);
			});
		}
		return String.Empty;
	}

	/// <summary>
	/// Release handler: a dungeon tap counts only if it is released on the same icon part that was
	/// pressed, within 25 units of the press. A press at (100,200) and a release at (110,215) are
	/// about 18 apart, so it selects; a 40-unit drag returns empty. The stored part and point are
	/// cleared first, so each press yields at most one tap.
	/// </summary>
	public string TouchProcForSSUp(Vector3 v) {

		string currentT = currentTouchSelected;
		currentTouchSelected = String.Empty;

		Vector3 currentP = touchPoint;
		touchPoint = Vector3.zero;

		// 移動量が大きい場合は
		// Dungeon系のボタン処理には何も渡さない。
		var distance = Vector3.Distance (currentP, v);
		if (distance > 25f) {
			return String.Empty;
		}

		//
		// ダンジョン選択ボタンのタッチ処理
		//
		if (Main.CheckPointForInput (v, "dg_icon01") && currentT == "dg_icon01") {
			// The slot's loop entry is read at release time, so the tap resolves to whatever
			// dungeon the slot shows then.
			OnDungeonCellTapped (numbers.GetEntry (0));
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon02") && currentT == "dg_icon02") {
			OnDungeonCellTapped (numbers.GetEntry (1));
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon03") && currentT == "dg_icon03") {
			OnDungeonCellTapped (numbers.GetEntry (2));
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon04") && currentT == "dg_icon04") {
			OnDungeonCellTapped (numbers.GetEntry (3));
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "dg_icon";
		} else if (Main.CheckPointForInput (v, "dg_icon05") && currentT == "dg_icon05") {
			OnDungeonCellTapped (numbers.GetEntry (4));
			AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE04);
			return "dg_icon";
		}

		return String.Empty;
	}

	/// <summary>
	/// ダンジョンアイコンタッチ時に呼ばれるダンジョン選択時の振る舞い。結果はコールバック経由
	/// </summary>
	/// <param name="le">Le.</param>
	private void OnDungeonCellTapped(LoopEntry le) {

		// Unmapped entries and hidden locked dungeons are ignored. Prompt-locked states go to
		// OnPromptLockedCellTapped and temporarily locked ones to OnLockedCellTapped, each after a
		// blink; only an unlocked dungeon changes the selection, and
		// ShurenNotUnlockedWithoutPrompt matches no branch.
		var docs = scene.GetLocalDocuments();

		int did = DungeonStage.IndexToAvailableDungeonId (le.Index, docs.LoadedCurrentDungeons);
		if (did < 0) {
			return;
		}

		int dstate = DungeonStage.GetDungeonState (docs, did);
		if (dstate == DungeonStage.DungeonState.NotUnlockedWithoutPrompt) {
			return;
		}
		string dungeonPartName = String.Format ("dg_icon{0:D2}", le.GOIndex + 1);
		if (dstate == DungeonStage.DungeonState.NotUnlockedWithPrompt) {
			LssProc.BlinkSprite (Main, this, dungeonPartName, false, null);
			OnPromptLockedCellTapped (le, did);
			return;
		}
		if (dstate == DungeonStage.DungeonState.TemporarilyNotUnlockedWithPrompt) {
			LssProc.BlinkSprite (Main, this, dungeonPartName, false, null);
			OnLockedCellTapped(le, did);
			return;
		}
		if (dstate == DungeonStage.DungeonState.ShurenNotUnlockedWithPrompt) {
			LssProc.BlinkSprite (Main, this, dungeonPartName, false, null);
			OnPromptLockedCellTapped (le, did);
			return;
		}
		if (dstate == DungeonStage.DungeonState.ShurenTemporarilyNotUnlockedWithPrompt) {
			LssProc.BlinkSprite (Main, this, dungeonPartName, false, null);
			OnLockedCellTapped (le, did);
			return;
		}
		if (dstate == DungeonStage.DungeonState.UnlockedWithoutPrompt) {

			// 設定されたBITが無いタイミングでは、そもそも値がわからず、描画時にこの処理が動いて正確な色を指定出来ないので、スターとクラウンをいったん非表示で覆う
			ClearAllStageNewStarsAndCrown ();

			LssProc.BlinkSprite (Main, this, dungeonPartName, false, null);
			// -1 as the stage id is handed on to GetStageIndex and to the hook, which decide what
			// it resolves to.
			SetDungeonInfo (did, -1);
		}


	}

	/// <summary>
	/// ダンジョンのステージ一覧表示（更新）
	/// </summary>
	/// <param name="did">Did.</param>
	public void SetDungeonInfo(int did, int latstSid) {
        // Stage status must be rebuilt before OnStageCellTapped, because the selection styling
        // reads the open flags it fills. The hook receives the raw stage id, while the selection
        // uses that stage's position in the dungeon from GetStageIndex.
        selectedDungeonId = did;
		DisplayDungeonName.text = DungeonStage.GetDungeonName (did);

		SetStageStatus (DungeonStage.GetStagesInDungeon (did));

        int latestAvailableStageSeqId = DungeonStage.GetStageIndex (did, latstSid);
		OnDungeonCellTappedHook(did, latstSid);

        OnStageCellTapped(latestAvailableStageSeqId);
	}

	/// <summary>
	/// ゲーム開始時点での「ステージ挑戦可否」ステータスを返します。
	/// </summary>
	/// <returns><c>true</c>, if available stage was checked, <c>false</c> otherwise.</returns>
	/// <param name="i">I.</param>
	private bool IsClickeable(int i) {
		// Index is zero-based (cell number minus one); reflects the last SetStageStatus call.
		return this.workCanStageVisible [i] && this.workCanStageOpened [i];
	}

	/// <summary>
	/// ダンジョンが持つステージリストを元に、各ステージセルの表示設定を行う
	/// ・挑戦可能
	/// ・挑戦可能（未クリア）
	/// ・クリア済み
	/// 等
	/// </summary>
	///	<param name="list">List.</param>
	protected void SetStageStatus(List<DungeonStage.StageEntry> list) {

		// A null list leaves every cell, flag and boss part as it was.
		if (list == null) {
			return;
		}
		var docs = scene.GetLocalDocuments();

		int latestStagePosition = -1;


		//s 枠を非表示に戻したり、未挑戦に戻したりしつつ、あったものだけ更新していく感じ。
		for (int no = 1; no <= 6; ++no) {

			// Cells past the list end, such as cells 5 and 6 of a four-stage dungeon, are marked
			// absent and have their base, boss, stars and crown hidden, along with the next marker
			// numbered one lower (next04 for cell 5).
			bool empty = (list.Count < no);

			workCanStageOpened [no-1] = false;

			//必須情報：枠の表示可否
			// ・ステージが存在しないことが確定していれば、SEOの右端まで全部非表示で終了、次から無視。
			workCanStageVisible[no-1] = !empty;
			if (empty) {
				DisplayStageBase(no, true);

				Main.SetHideFlagTemporary(String.Format ("boss{0:D2}", no), 0, true);

				DisplayNextIcon(no - 1 , true);

				ForceHideStarsAndCrownVisible(no);
				continue;
			}

			// 要求してきたステーすが範囲内の場合は、SSO特定の要素に関する順序や値関係を処理
			latestStagePosition = no;

			//
			// 値によって、挑戦可能ステージの数値の表示を切り替える仕様、、、
			//
			if (list[no-1].CheckIsStageOpened(docs)) {
				this.SetStageCellSelectable(no, true);
				workCanStageOpened [no-1] = true;
			} else {
				this.SetStageCellSelectable(no, false);
			}

			// Each filled cell first shows its number and hides its boss part; only the last one
			// is switched to boss after the loop.
			SetStageCellToBoss (latestStagePosition, false);

			DisplayStageBase (no, empty);

			// The next marker is hidden while a stage is uncleared and shown once it is cleared.
			DisplayNextIcon (no, !scene.GetLocalDocuments ().IsStageCleared (list [no - 1].sid));


			var docsi = scene.GetLocalDocuments ();
			// A pending pre-clear star count replaces the stored value for its cell once, so the
			// static stars show the old count while the gain animation plays over them; the
			// pending state is then cleared.
			if (no == this.preparedStarPosNo) {
				DisplayStarsAndCrown (no, BeforeStars);
				this.preparedStarPosNo = -1;
				this.BeforeStars = -1;
			} else {
				DisplayStarsAndCrown (no, docsi.GetStarValueByStage (list [no - 1].sid));
			}

			if (IsClickeable (no - 1)) {
				// Clickable cells take their digit from the y 272 band and others from the y 312
				// band, with digit index no-1, so cell 1 draws digit 0.
				Main.SetPictAreaTemporaryForDigit (String.Format ("stage_num{0:D2}", no), 32, 272, 32, no - 1);
			} else {
				Main.SetPictAreaTemporaryForDigit (String.Format ("stage_num{0:D2}", no), 32, 312, 32, no - 1);
			}
		}
		// With no stages, latestStagePosition stays -1, so the boss setup is skipped and
		// allStageClearedInDungeon keeps its previous value. Otherwise allStageClearedInDungeon
		// becomes true only when the last stage is both clickable and cleared.
		if (latestStagePosition > 0) {
			string bossName = String.Format ("boss{0:D2}", latestStagePosition);
			var p = Main.GetPart (bossName);
			if (p == null) {
				return;
			}

			SetStageCellToBoss (latestStagePosition, true);
			if (IsClickeable(latestStagePosition - 1)) {
				// The boss picture switches between the 272–312 and 312–352 bands, the same split
				// as the stage digits.
				p.SetPictAreaTemporary (Main, 320, 272, 392, 312);
				if (scene.GetLocalDocuments ().IsStageCleared (list [latestStagePosition - 1].sid)) {
					this.allStageClearedInDungeon = true;
				} else {
					this.allStageClearedInDungeon = false;
				}
			} else {
				p.SetPictAreaTemporary (Main, 320, 312, 392, 352);
				this.allStageClearedInDungeon = false;
			}
		}

	}
	public bool AllStageClearedInDungeon() {
		return this.allStageClearedInDungeon;
	}


	/// <summary>
	/// ステージセルが選択されたときに呼ばれるメソッド
	/// </summary>
	/// <param name="no">No.</param>
	public void OnStageCellTapped(int no)
	{
		// no is a zero-based cell: the dg_num area x is 648 + (no+1)*32, so cell 0 gives 680 and
		// cell 2 gives 744.
		Main.SetPictAreaTemporary ("dg_num", 648 + (no + 1) * 32, 200);

		DisplayStageName.text = DungeonStage.GetStageName (selectedDungeonId, no);

		SetStageCellSelected (no);

		// The hook gets the selected dungeon id, the stage id and its first floor id; the drop
		// list below is read for that same stage id.
		OnStageCellTappedHook(selectedDungeonId, DungeonStage.GetStageId(selectedDungeonId, no), DungeonStage.GetFirstFloorIdAtStage(selectedDungeonId, no));
        int sid = DungeonStage.GetStageId(selectedDungeonId, no);
        var ls = StageFloor.GetDropItems(sid);


		CurrentDisplayedDropItems = ItemsMaster.GetEntries (ls);
		ItemsMaster.ItemImplEntry[] dropItems = CurrentDisplayedDropItems;


        // 個数とマスクサイズ情報を渡します。

		scene.DropItemsLine.AdjustAll(ls.Count, StageFloor.GetBossPosition(sid));

		// 修練場周りのドロップ表示分岐処理
		if (scene.GetLocalDocuments ().CurrentDungeonType == DungeonStage.DungeonType.Shuren) {
			ShurenDropText.text = "修練場では修練の証や合成用の高LV属性武具\nレアな武具などが入手できる可能性があります。\n※修練場は毎週月曜日AM4:00にリセットされます。";
			Ext.SetGameObjectActive (ShurenDropText, true);

			// 通常のドロップは全て描画で非表示に。
			for (int iv = 0; iv < 6; ++iv) {
				scene.DropItemsLine.SetCellVisible (iv, false);
			}
			// The Shuren branch returns before any icon bundles are requested and before the
			// stored drop paths change.
			return;
		}

		var pathes = ItemIcons.GetItemIconsAssetBundlePathById (ls);

		// The previous drop paths lose a reference before the new set is stored and requested, so
		// each displayed set is counted once.
		string[] prevPathes = scene.DropItemsLine.CurrentDropItemPathes;
		scene.DecrRefCountByABPathes (prevPathes);
		scene.DropItemsLine.CurrentDropItemPathes = pathes;

		// When all bundles are ready, each of the six cells is filled and shown for an existing
		// path, or hidden beyond the path count. Items whose drop group has no drops recorded in
		// this stage get the unknown look instead of the plain item texture.
		scene.RequestAssetBundles (pathes, 
			() => {

			Ext.SetGameObjectActive(this.ShurenDropText, false);

			for (int i = 0; i < 6; ++i) {
				if (pathes.Length <= i) {
					scene.DropItemsLine.SetCellVisible (i, false);
				} else {
					scene.DropItemsLine.SetCellVisible (i, true);
					scene.DropItemsLine.SetItemStrongerIcon (i, dropItems[i], scene.GetLocalDocuments());
					scene.DropItemsLine.SetItemBoxIcon (i, dropItems[i]);
					scene.DropItemsLine.SetItemFrameBase (i, dropItems[i]);

                    if (scene.GetLocalDocuments().GetDropInStage(sid, dropItems[i].DropGroup) <= 0) {
                        scene.DropItemsLine.SetItemStrongIconActiveFalse(i);
                        scene.DropItemsLine.SetItemUnknown(i, scene.LoadDownloadedAssetAsTexture(pathes[i]));
                    }
                    else { 
						scene.DropItemsLine.SetItemTexture (i, scene.LoadDownloadedAssetAsTexture (pathes [i]));
                    }

				}
			}

			// これで本当に解放するかは、利用側の解放状態で決まる
			scene.EnsureRelease ();
		}, () => {
		}
		);


	}
	/// <summary>
	/// Three button styles by x in the layout image: 736 for the selected cell, which also shows
	/// its bt_on highlight and moves the arrow to its number, 648 for open cells, and 824 for the
	/// rest.
	/// </summary>
	private void SetStageCellSelected(int no)
	{
		for (int i = 0; i < 6; ++i)
		{
			bool isSelected = i == no;

			if (isSelected) {
				Main.SetPictAreaTemporary (String.Format ("bt_stage{0:D2}", i + 1), 736, 96);
				Main.SetHideFlagTemporary (String.Format ("bt_on{0:D2}", i + 1), 0, false);

				Ext.SetPosition2D (SelectingStage, Main.GetCenterOfPart (String.Format ("stage_num{0:D2}", i + 1)));
			} else if (workCanStageOpened [i]) {
				Main.SetPictAreaTemporary (String.Format ("bt_stage{0:D2}", i + 1), 648, 96);
				Main.SetHideFlagTemporary (String.Format ("bt_on{0:D2}", i + 1), 0, true);
			} else {
				// not selected, not opened.
				Main.SetPictAreaTemporary (String.Format ("bt_stage{0:D2}", i + 1), 824, 96);
				Main.SetHideFlagTemporary (String.Format ("bt_on{0:D2}", i + 1), 0, true);
			}
		}
	}

	//
	// ドロップアイテムタッチ時のボタン押下イベント発生
	//
	public void procDropCellTapped(int zbIndex) {

		// Resolves the item at the zero-based index in the drop list of the documents'
		// CurrentTryingStageId; the index must be below that list's length.
		var sid = scene.GetLocalDocuments ().CurrentTryingStageId;

		var itemId = ItemsMaster.GetEntries(StageFloor.GetDropItems(sid))[zbIndex].ItemId;
		var dropGroup = ItemsMaster.GetEntries(StageFloor.GetDropItems(sid))[zbIndex].DropGroup;

		this.OnDropCellTapped (zbIndex, sid, itemId, dropGroup);

	}

	/// <summary>
	/// Takes a one-based cell number; open cells use x 648 and closed ones 648+176 = 824, the same
	/// styles SetStageCellSelected uses.
	/// </summary>
	private void SetStageCellSelectable(int no, bool selectable)
	{
		int textOffset = selectable ? 0 : 176;
		Main.SetPictAreaTemporary(String.Format("bt_stage{0:D2}", no), 648 + textOffset, 96);
	}
	/// <summary>
	/// Hides or shows a slot's icon and title parts through the force-invisible state, and toggles
	/// its name, name base and effect objects to match.
	/// </summary>
	private void SetVisibleDungeonParts (int gOIndex, bool b) {
		string did_parts_name = "dg_icon" + string.Format ("{0:D2}", gOIndex + 1);
		string did_title_name = "dg_title" + string.Format ("{0:D2}", gOIndex + 1);

		Main.SetForceInvisibleState (did_parts_name, !b);
		Main.SetForceInvisibleState (did_title_name, !b);

		dnames [gOIndex].gameObject.SetActive (b);
		LssProc.SetGameObjectActive (dnamebases[gOIndex], b);
		LssProc.SetGameObjectActive (spriteEffects [gOIndex], b);
	}

	public void SetVisibleDungeonTimerParts(int gOIndex, bool b) {
		LssProc.SetGameObjectActive (this.spriteTimers[gOIndex], b);
	}

	/// <summary>
	/// left becomes the x of the dayofweek picture area at y 528, and it is applied only when the
	/// sprite is visible.
	/// </summary>
	public void SetDayOfWeekForEvDungeon(int gOIndex, bool visible, int left) {
		LssProc.SetGameObjectActive (this.spriteDayOfWeek[gOIndex], visible);
		if (visible) {
			this.spriteDayOfWeek [gOIndex].SetPictAreaTemporary ("dayofweek", left, 528);
		}
	}

	public void SetVisibleEventRemainDays(int gOIndex, bool b) {
		LssProc.SetGameObjectActive (this.spriteEventRemainDays[gOIndex], b);
	}
	public void SetVisibleEventRemainHours(int gOIndex, bool b) {
		LssProc.SetGameObjectActive (this.spriteEventRemainHours[gOIndex], b);
	}
	/// <summary>
	/// Shows at most one of the two sprites: days when element 0 is positive, otherwise hours when
	/// element 1 or 2 is positive, otherwise neither.
	/// </summary>
	public void SetVisibleEventRemainByTimeLimit(int gOIndex, int[] timelimit) {
		if (timelimit == null) {
			SetVisibleEventRemainDays (gOIndex, false);
			SetVisibleEventRemainHours (gOIndex, false);
			return;
		}

		if (timelimit [0] > 0) {
			SetVisibleEventRemainDays (gOIndex, true);
			SetVisibleEventRemainHours (gOIndex, false);
		} else if (timelimit [1] > 0 || timelimit [2] > 0) {
			SetVisibleEventRemainDays (gOIndex, false);
			SetVisibleEventRemainHours (gOIndex, true);
		} else {
			SetVisibleEventRemainDays (gOIndex, false);
			SetVisibleEventRemainHours (gOIndex, false);
		}
	}

	/// <summary>
	/// Hides boss parts 02–06; boss01 is left as it is.
	/// </summary>
	public void HideStageBoss() {
        for (int no = 2; no <= 6; ++no) {
			Main.SetHideFlagTemporary(String.Format("boss{0:D2}", no), 0, true);
		}
	}

	private void DisplayStageBase(int no, bool hideFlag)
	{
		Main.SetHideFlagTemporary (String.Format ("bt_stage{0:D2}", no), 0, hideFlag);
		Main.SetHideFlagTemporary (String.Format ("stage_num{0:D2}", no), 0, hideFlag);
	}

	/// <summary>
	/// b is a hide flag, so true hides the marker.
	/// </summary>
	private void DisplayNextIcon(int i, bool b) {
		Main.SetHideFlagTemporary(String.Format("next{0:D2}", i), 0, b);
	}

	/// <summary>
	/// Star N is shown when stars ≥ N and the crown only at 3: a value of 2 shows star01 and star02
	/// and hides star03 and the crown, while 0 or a negative value hides all of them.
	/// </summary>
	private void DisplayStarsAndCrown(int no, int stars)
	{
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star01", no), 0, stars < 1);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star02", no), 0, stars < 2);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star03", no), 0, stars < 3);
		Main.SetHideFlagTemporary(String.Format("crown{0:D2}", no), 0, stars < 3);
	}

	/// <summary>
	/// Hides all star and crown parts of cell no, whatever its value.
	/// </summary>
	private void ForceHideStarsAndCrownVisible(int no)
	{
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star01", no), 0, true);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star02", no), 0, true);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star03", no), 0, true);
		Main.SetHideFlagTemporary(String.Format("crown{0:D2}", no), 0, true);
	}

	/// <summary>
	/// Switches one cell between showing its number and showing its boss picture; the two parts
	/// always take opposite states.
	/// </summary>
	private void SetStageCellToBoss(int latestStagePosition, bool isBoss)
	{
		// 消す、
		Main.SetHideFlagTemporary(String.Format("stage_num{0:D2}", latestStagePosition), 0, isBoss);
		// 又は残す。
		Main.SetHideFlagTemporary(String.Format("boss{0:D2}", latestStagePosition), 0, !isBoss);
	}

	/// <summary>
	/// hideFlag sets the crown, next, button, number and star parts of cell no together; the boss
	/// part is handled separately.
	/// </summary>
	public void SetStageParts(int no, bool hideFlag)
	{
		Main.SetHideFlagTemporary(String.Format("crown{0:D2}", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("next{0:D2}", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("bt_stage{0:D2}", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("stage_num{0:D2}", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star01", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star02", no), 0, hideFlag);
		Main.SetHideFlagTemporary(String.Format("stage{0:D2}_star03", no), 0, hideFlag);
	}

	//
	// ステージ進行表示の各パーツを初期状態に戻す
	//
	public void SetStageData() {
		// Hides the crowns, next markers 01–05, numbers and stars of all six cells, and sets boss
		// parts 02–06 to shown.
		Main.SetHideFlagTemporary("crown01", 0, true);
		Main.SetHideFlagTemporary("crown02", 0, true);
		Main.SetHideFlagTemporary("crown03", 0, true);
		Main.SetHideFlagTemporary("crown04", 0, true);
		Main.SetHideFlagTemporary("crown05", 0, true);
		Main.SetHideFlagTemporary("crown06", 0, true);

		Main.SetHideFlagTemporary("next01", 0, true);
		Main.SetHideFlagTemporary("next02", 0, true);
		Main.SetHideFlagTemporary("next03", 0, true);
		Main.SetHideFlagTemporary("next04", 0, true);
		Main.SetHideFlagTemporary("next05", 0, true);

		Main.SetHideFlagTemporary("stage_num01", 0, true);
		Main.SetHideFlagTemporary("stage_num02", 0, true);
		Main.SetHideFlagTemporary("stage_num03", 0, true);
		Main.SetHideFlagTemporary("stage_num04", 0, true);
		Main.SetHideFlagTemporary("stage_num05", 0, true);
		Main.SetHideFlagTemporary("stage_num06", 0, true);

		Main.SetHideFlagTemporary("boss02", 0, false);
		Main.SetHideFlagTemporary("boss03", 0, false);
		Main.SetHideFlagTemporary("boss04", 0, false);
		Main.SetHideFlagTemporary("boss05", 0, false);
		Main.SetHideFlagTemporary("boss06", 0, false);

		Main.SetHideFlagTemporary("stage01_star01", 0, true);
		Main.SetHideFlagTemporary("stage01_star02", 0, true);
		Main.SetHideFlagTemporary("stage01_star03", 0, true);
		Main.SetHideFlagTemporary("stage02_star01", 0, true);
		Main.SetHideFlagTemporary("stage02_star02", 0, true);
		Main.SetHideFlagTemporary("stage02_star03", 0, true);
		Main.SetHideFlagTemporary("stage03_star01", 0, true);
		Main.SetHideFlagTemporary("stage03_star02", 0, true);
		Main.SetHideFlagTemporary("stage03_star03", 0, true);
		Main.SetHideFlagTemporary("stage04_star01", 0, true);
		Main.SetHideFlagTemporary("stage04_star02", 0, true);
		Main.SetHideFlagTemporary("stage04_star03", 0, true);
		Main.SetHideFlagTemporary("stage05_star01", 0, true);
		Main.SetHideFlagTemporary("stage05_star02", 0, true);
		Main.SetHideFlagTemporary("stage05_star03", 0, true);
		Main.SetHideFlagTemporary("stage06_star01", 0, true);
		Main.SetHideFlagTemporary("stage06_star02", 0, true);
		Main.SetHideFlagTemporary("stage06_star03", 0, true);
	}

	/// <summary>
	/// Prepares the star gain for cell no: records the old count for the next SetStageStatus, moves
	/// the four overlay sprites onto that cell's star and crown parts, and hides them until
	/// PlayStageValueStarAndCrown.
	/// </summary>
	public void SetReadyStageValueStarAndCrown(int beforeStars, int no)
	{
		this.BeforeStars = beforeStars;
		this.preparedStarPosNo = no;

		Vector2 fixtmp = new Vector2 (0f, 0f);

		Vector2 st1 = Main.GetCenterOfPart (String.Format ("stage{0:D2}_star01", no));
		Ext.SetPosition2D (ClearedStar01, st1.x + fixtmp.x, st1.y + fixtmp.y);

		Vector2 st2 = Main.GetCenterOfPart (String.Format ("stage{0:D2}_star02", no));
		Ext.SetPosition2D (ClearedStar02, st2.x + fixtmp.x, st2.y + fixtmp.y);

		Vector2 st3 = Main.GetCenterOfPart (String.Format ("stage{0:D2}_star03", no));
		Ext.SetPosition2D (ClearedStar03, st3.x + fixtmp.x, st3.y + fixtmp.y);

		
		Vector2 c = Main.GetCenterOfPart (String.Format ("crown{0:D2}", no));
		Ext.SetPosition2D (ClearedCrown, c.x + fixtmp.x, c.y + fixtmp.y);

		ClearAllStageNewStarsAndCrown ();
	}

	/// <summary>
	/// Moves the reveal sprite onto bt_stage sno and rewinds it for a single forward play while
	/// keeping it hidden, then calls afterStageOpened right away.
	/// </summary>
	public void SetReadyRevealNextStage(int sno, Action afterStageOpened) {

		Ext.SetPosition2D(RevealedStageSprite, Main.GetCenterOfPart(String.Format("bt_stage{0:D2}", sno)));
		RevealedStageSprite.AnimFrame = 0.00f;
		RevealedStageSprite.PlayCount = 1;
		RevealedStageSprite.PlayDirection = SsAnimePlayDirection.Forward;
		LssProc.SetGameObjectActive(RevealedStageSprite, false);

		afterStageOpened();

	}

	public void ClearAllStageNewStarsAndCrown() {

		LssProc.SetGameObjectActive(ClearedStar01, false);
		LssProc.SetGameObjectActive(ClearedStar02, false);
		LssProc.SetGameObjectActive(ClearedStar03, false);
		LssProc.SetGameObjectActive(ClearedCrown, false);

	}

	/// <summary>
	/// Plays the overlays as a chain, each finish starting the next, from star initStars+1 up to
	/// star stars, then calls onPlayFinished; reaching three continues to the crown before
	/// finishing. With initStars 1 and stars 3 the order is star02, star03, crown, then the
	/// callback. An initStars of 3 or more starts nothing, so the callback is not called from here.
	/// </summary>
	public void PlayStageValueStarAndCrown(int initStars, int stars, Action onPlayFinished)
	{
		LssProc.SetGameObjectActive(ClearedStar01, true);
		LssProc.SetGameObjectActive(ClearedStar02, true);
		LssProc.SetGameObjectActive(ClearedStar03, true);
		LssProc.SetGameObjectActive(ClearedCrown, true);

		// 一旦停止
		ClearedStar01.Pause();

		ClearedStar01.AnimFrame = 0.00f;
		ClearedStar01.PlayCount = 1;
		// リードスルー形式で打っていく。
		ClearedStar01.AnimationFinished = (SsSprite sss) => {
			LssProc.ReleaseOnfinished(sss);
			if (stars == 1) {
				onPlayFinished();
			} else {
				ClearedStar02.Play();
			}
		};

		ClearedStar02.AnimFrame = 0.00f;
		ClearedStar02.PlayCount = 1;
		// リードスルー形式で打っていく。
		ClearedStar02.AnimationFinished = (sss) => {
			LssProc.ReleaseOnfinished(sss);
			if (stars == 2) {
				onPlayFinished();
			} else {
				ClearedStar03.Play();
			}
		};

		ClearedStar03.AnimFrame = 0.00f;
		ClearedStar03.PlayCount = 1;
		// リードスルー形式で打っていく。
		ClearedStar03.AnimationFinished = (sss) => {
			LssProc.ReleaseOnfinished(sss);
			ClearedCrown.Play();
		};
		ClearedCrown.AnimFrame = 0.00f;
		ClearedCrown.PlayCount = 1;
		// リードスルー形式で打っていく。
		ClearedCrown.AnimationFinished = (sss) => {
			LssProc.ReleaseOnfinished(sss);
			onPlayFinished();
		};

		// 一度全部止める。
		ClearedStar01.Pause();
		ClearedStar02.Pause();
		ClearedStar03.Pause();
		ClearedCrown.Pause();

		int offset = initStars;

		switch (offset) {
		case 0:
			ClearedStar01.Play();
			break;
		case 1:
			ClearedStar02.Play();
			break;
		case 2:
			ClearedStar03.Play();
			break;
		default:
			break;
		}

	}

	public void PlayRevealNextStage(Action onFinished) {
		LssProc.SetGameObjectActive(RevealedStageSprite, true);
		LssProc.PlayOnce(RevealedStageSprite, onFinished);
	}

	/// <summary>
	/// Stores the scroll offset in the loop numbers and lets them process wrap-around with the
	/// refresh flag. It then moves each icon part to its slot's x and each title to the same x at y
	/// -300.
	/// </summary>
	public void SetDungeonsArea(float x, bool refresh)
	{
		this.numbers.allOffset = x;
		this.numbers.ProcessOverflow (refresh);
		Main.SetPosXTemporary ("dg_icon01", 0, numbers.GetNumber (0));
		Main.SetPosXTemporary ("dg_icon02", 0, numbers.GetNumber(1));
		Main.SetPosXTemporary ("dg_icon03", 0, numbers.GetNumber(2));
		Main.SetPosXTemporary ("dg_icon04", 0, numbers.GetNumber(3));
		Main.SetPosXTemporary ("dg_icon05", 0, numbers.GetNumber(4));

		Main.SetPosTemporary ("dg_title01", 0, numbers.GetNumber (0), -300f);
		Main.SetPosTemporary ("dg_title02", 0, numbers.GetNumber (1), -300f);
		Main.SetPosTemporary ("dg_title03", 0, numbers.GetNumber (2), -300f);
		Main.SetPosTemporary ("dg_title04", 0, numbers.GetNumber (3), -300f);
		Main.SetPosTemporary ("dg_title05", 0, numbers.GetNumber (4), -300f);
	}

    /// <summary>
    /// Re-selects the scene's latest dungeon and stage: negative ids become 0, a dungeon missing
    /// from the list falls back to list index 0, and the strip is repositioned and redrawn. The
    /// list must not be empty, because entry idx is read directly.
    /// </summary>
    public void ChangeList()
    {
		
		// 選択を確定して、次にリストの初期化が必要なので、呼び出しになった。
		var docs = scene.GetLocalDocuments ();
		int latestDid = scene.getLatestDid ();
		int latestSid = scene.getLatestSid ();

		if (latestDid < 0) {
			latestDid = 0;
		}
		if (latestSid < 0) {
			latestSid = 0;
		}
		// 一覧に存在しない場合は先頭のダンジョンを設定する。
		int idx = DungeonStage.DungeonIdToListIndex (latestDid, docs.LoadedCurrentDungeons);
		if (idx < 0) {
			idx = 0;
		}


        SetInitialPosition(idx, latestSid);
        selectedDungeonId = docs.LoadedCurrentDungeons[idx].did;
        SetAndDrawInitialContents();


    }

	/// <summary>
	/// None means the mode has not been computed yet (see currentWindowMode).
	/// </summary>
	enum AutoWindowMode {
		None = 0,
		Line3,
		Line2,
	}
}
