/*
 * Three Unity dialog components driven by SpriteStudio-style sprite animations: an ID/password
 * entry window, a pause window showing quest progress, rewards and treasure counts, and a route
 * window for picking the next floor on a small grid. Each one opens by playing its main sprite
 * forward and reveals its text and controls from the AnimationFinished callback. Each closes by
 * hiding that content, playing the sprite in reverse from EndFrame and deactivating in the finish
 * callback before raising an Action event. A private state enum gates MouseProc, which returns
 * true only when the click hit one of the window's buttons, so the caller can stop routing that
 * input elsewhere.
 */
using System.Collections.Generic;

using UnityEngine;

using UniRx;

/// <summary>
/// Dialog that plays an opening animation, then shows a prompt and a UI canvas holding two
/// InputFields; the owner reads the fields and decides when to call CloseDialog.
/// </summary>
public class WindowIDPassRootComponent : LocalMono
{
	public SsSprite MainSprite;
	public TextMesh DisplayPrompt;
	public GameObject CanvasRoot;
	public UnityEngine.UI.InputField InputID;
	public UnityEngine.UI.InputField InputPass;
	/// <summary>
	/// Set in OnAwake and cleared by OpenDialog, so a dialog opened before Start runs is not hidden
	/// again by OnStart.
	/// </summary>
	bool disableMeOnStart;
	enum LocalState
	{
		None,
		Opening,
		Opened,
	};
	/// <summary>
	/// None means closed, or busy with a button blink, and MouseProc ignores input; Opening still
	/// accepts clicks, because only None is rejected.
	/// </summary>
	LocalState state = LocalState.None;
	//終わり
	public System.Action OnClosePressed = () => { };
	/// <summary>
	/// Neither event closes the window itself; handlers are expected to call CloseDialog once they
	/// have finished.
	/// </summary>
	public System.Action OnOKPressed = () => { };
	protected override void OnAwake()
	{
		base.OnAwake();
		this.disableMeOnStart = true;
		this.state = LocalState.None;
	}
	protected override void OnStart()
	{
		base.OnStart();
		if (disableMeOnStart)
		{
			MainSprite.gameObject.SetActive(false);
			DisplayPrompt.gameObject.SetActive(false);
			CanvasRoot.gameObject.SetActive(false);
		}
	}
	//インタフェース
	public void OpenDialog(string prompt, System.Action OnWindowOpened)
	{
		// A second open request during the opening animation is dropped; when the state is Opened,
		// calling again restarts the animation from StartFrame.
		if (state == LocalState.Opening)
		{
			return;
		}
		state = LocalState.Opening;
		disableMeOnStart = false;
		MainSprite.gameObject.SetActive(true);
		MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		MainSprite.AnimFrame = MainSprite.StartFrame;
		MainSprite.PlayCount = 1;
		MainSprite.Play();
		// The prompt text and the canvas appear only after the sprite animation has finished, and
		// the state becomes Opened last, after OnWindowOpened has run.
		MainSprite.AnimationFinished = (SsSprite sss) =>
		{
			DisplayPrompt.gameObject.SetActive(true);
			DisplayPrompt.text = prompt;
			CanvasRoot.gameObject.SetActive(true);
			OnWindowOpened();
			state = LocalState.Opened;
		};
	}
	//インタフェース
	public void CloseDialog(System.Action OnClosed)
	{
		// Setting None first makes MouseProc ignore clicks while the reverse animation plays; the
		// prompt and canvas are hidden at once rather than at the end.
		state = LocalState.None;

		DisplayPrompt.gameObject.SetActive(false);
		CanvasRoot.gameObject.SetActive(false);
		// Reverse playback starts from EndFrame so the closing animation runs the whole opening
		// sequence backwards.
		MainSprite.AnimFrame = MainSprite.EndFrame;
		MainSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		MainSprite.AnimationFinished = (SsSprite sss) => {
			MainSprite.gameObject.SetActive(false);
			OnClosed();
		};
		MainSprite.Play();
	}
	public bool MouseProc(Vector3 pos)
	{
		if (state == LocalState.None)
		{
			return false;
		}
		if (MainSprite.CheckPointForInput(pos, "bt_close"))
		{
			closeProcess();
			return true;
		}
		else if (MainSprite.CheckPointForInput(pos, "bt_transmit"))
		{
			// Setting None during the blink blocks repeated taps; the state is set back to Opened
			// before OnOKPressed, so a handler that calls CloseDialog leaves it at None.
			state = LocalState.None;
			// Send
			LssProc.BlinkSprite(MainSprite, this, "bt_transmit", false, () => {
				state = LocalState.Opened;
				OnOKPressed();
			});
			return true;
		}
		return false;
	}
	public void BackKeyProcess()
	{
		closeProcess();
	}
	/// <summary>
	/// Shared by the close button and the back key: it plays the close sound, blinks the
	/// pressed-button part, then raises OnClosePressed with the state back at Opened.
	/// </summary>
	public void closeProcess()
	{
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		state = LocalState.None;
			LssProc.BlinkSprite(MainSprite, this, "bt_close_on", false, () => {
				state = LocalState.Opened;
				OnClosePressed();
			});
	}
}
/// <summary>
/// Pause window that lists three quests with progress counts, three reward texts, per-quest check
/// marks and treasure tallies, with an optional retire button.
/// </summary>
public class WindowPauseComponent : LocalMono
{
	public SsSprite MainWindowSprite;
	public TextMesh QuestText1, QuestText2, QuestText3;
	public TextMesh RewardText1, RewardText2, RewardText3;
	public System.Action OnWindowClosed = () => { };
	public System.Action OnRetireButtonPressed = () => { };
	private enum LocalState
	{
		None,
		Opened
	};
	private LocalState state = LocalState.None;
	private bool canRetire = false;
	protected override void OnStart()
	{
		base.OnStart();
	}
	public void SetTreasure(GotTreasureEntries tinfo)
	{
		// The first element returned by SplitToDigit is drawn into the "_10" part and the second
		// into the "_1" part; the part names are used exactly as the sprite defines them.
		int[] tn = SystemExt.SplitToDigit(tinfo.TreasuresNormal, 2);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("num01_10", 0, 552, 16, tn[0]);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("nym01_1", 0, 552, 16, tn[1]);
		int[] tr = SystemExt.SplitToDigit(tinfo.TreasuresRare, 2);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("num02_10", 0, 552, 16, tr[0]);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("nym02_1", 0, 552, 16, tr[1]);
		int[] tv = SystemExt.SplitToDigit(tinfo.TreasuresVeryRare, 2);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("num03_10", 0, 552, 16, tv[0]);
		this.MainWindowSprite.SetPictAreaTemporaryForDigit("nym03_1", 0, 552, 16, tv[1]);
	}
	/// <summary>
	/// quests and rewards are expected to hold three entries each; rewards are indexed without
	/// protection, so a shorter array throws out of this method.
	/// </summary>
	public void SetActiveAndStart(string[] quests, string[] rewards, System.Collections.Generic.List<UniRx.Tuple<int, int>> beatCProgress, bool CanRetire, HSDLocalScene scene)
	{
		this.gameObject.SetActive(true);
		this.canRetire = CanRetire;
		this.MainWindowSprite.gameObject.SetActive(true);
		this.MainWindowSprite.UpdateAlways();
		// "no_movie" is kept hidden during the opening animation and only set by the finish
		// callback below.
		this.MainWindowSprite.SetForceVisible("no_movie", false);

		MainGameData mainGameData = scene.GetMainGameData();
		// Maps a monster ID to the number of that monster beaten in the current session; a missing
		// key counts as zero through SessionBCIfContainsKey.
		var currentBeatCount = mainGameData.SessionBeatCount;

		// Session-only beat counts per quest, passed to CheckQuestState; an entry stays 0 if its
		// quest block throws before assigning it.
		int[] c = new int[3];

		// クエスト１
		int currentC_1, designatedC_1, total_1;
		// Shown count is saved progress plus this session's beats, capped at the target: saved 3,
		// session 4, target 5 gives 7, which is capped to 5, so the format receives (5, 5).
		try
		{
			currentC_1 = beatCProgress[0].Item1;
			designatedC_1 = beatCProgress[0].Item2;
			total_1 = currentC_1 + SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[0]);
			total_1 = total_1 < designatedC_1 ? total_1 : designatedC_1;
			c[0] = SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[0]);

			QuestText1.text = string.Format(quests[0], total_1, designatedC_1);
		}
		catch (System.Exception ) {
			// Any failure (too few progress entries, a missing quest monster ID, or a format
			// string that does not fit) falls back to showing the quest text unformatted.
			QuestText1.text = quests[0];
		}

		// クエスト２
		int currentC_2, designatedC_2, total_2;
		try
		{
			currentC_2 = beatCProgress[1].Item1;
			designatedC_2 = beatCProgress[1].Item2;
			total_2 = currentC_2 + SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[1]);
			total_2 = total_2 < designatedC_2 ? total_2 : designatedC_2;
			c[1] = SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[1]);

			QuestText2.text = string.Format(quests[1], total_2, designatedC_2);
		}
		catch (System.Exception ) {
			QuestText2.text = quests[1];
		}

		
		// クエスト３
		int currentC_3, designatedC_3, total_3;
		try
		{
			currentC_3 = beatCProgress[2].Item1;
			designatedC_3 = beatCProgress[2].Item2;
			total_3 = currentC_3 + SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[2]);
			total_3 = total_3 < designatedC_3 ? total_3 : designatedC_3;
			c[2] = SessionBCIfContainsKey(currentBeatCount, QuestMaster.GetQuestMonsterIDs[2]);
			
			QuestText3.text = string.Format(quests[2], total_3, designatedC_3);

		}
		catch (System.Exception) {
			QuestText3.text = quests[2];
		}
		
		RewardText1.text = rewards[0];
		RewardText2.text = rewards[1];
		RewardText3.text = rewards[2];
		
		// チェック欄
		HSDLocalDocuments doc = scene.GetLocalDocuments();
		// CheckQuestState receives only the session counts in c, not the capped totals, and its
		// result decides which check marks are shown.
		bool[] state = QuestMaster.CheckQuestState(doc.CurrentTryingDungeonId, doc, c);
		SetCheckState(state);

		this.MainWindowSprite.PlayDirection = SsAnimePlayDirection.Forward;
		// The quest and reward texts become visible only once the window animation completes;
		// no_movie is then shown exactly when retiring is not allowed.
		this.MainWindowSprite.AnimationFinished = (SsSprite sss) => {
			this.setActiveQuestAndRewardText(true);
			this.MainWindowSprite.SetForceVisible("no_movie", !this.canRetire);
		};
		this.MainWindowSprite.Play();
		// Opened is set right after Play, so MouseProc already handles clicks while the opening
		// animation is still running.
		this.state = LocalState.Opened;
	}

	private int SessionBCIfContainsKey(Dictionary<int, int> sessionB, int mid)
	{
		if(sessionB.ContainsKey(mid))
		{
			return sessionB[mid];
		}
		else
		{
			return 0;
		}
	}
	
	
	/// <summary>
	/// Element i controls the part "check" plus i+1 padded to two digits, e.g. index 0 gives
	/// "check01"; a false entry forces that mark invisible.
	/// </summary>
	public void SetCheckState(bool[] states)
	{
		for(int i = 0; i < states.Length; i++)
		{
			string label = string.Format("check{0:D2}", (i + 1));

			this.MainWindowSprite.SetForceInvisibleState(label, !states[i]);
		}
	}
	
	public void BackKeyProcess()
	{
		closeProcess();
	}

	/// <summary>
	/// Reached directly by the back key and after the close-button blink via MouseProc; the texts
	/// and no_movie are hidden before the reverse animation starts.
	/// </summary>
	private void closeProcess()
	{
		this.state = LocalState.None;
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		this.setActiveQuestAndRewardText(false);
		this.MainWindowSprite.SetForceVisible("no_movie", false);
		this.MainWindowSprite.PlayDirection = SsAnimePlayDirection.Reverse;
		this.MainWindowSprite.PlayCount = 1;
		this.MainWindowSprite.AnimFrame = this.MainWindowSprite.EndFrame;
		this.MainWindowSprite.AnimationFinished = (SsSprite sss) => {
			// Resets the callback to a no-op so a later Play of this sprite does not run the close
			// steps again.
			this.MainWindowSprite.AnimationFinished = (SsSprite s) => { };
			this.gameObject.SetActive(false);
			this.MainWindowSprite.gameObject.SetActive(false);
			this.OnWindowClosed();
		};
		this.MainWindowSprite.Play();
	}
	public bool MouseProc(Vector3 v)
	{
		if (this.state == LocalState.None)
		{
			return false;
		}
		if (this.MainWindowSprite.CheckPointForInput(v, "bt_close"))
		{
			LssProc.BlinkSprite(this.MainWindowSprite, this, "bt_close_on", false, () => {
				this.closeProcess();
			});
			return true;
		}
		// This button plays the confirm sound and consumes the click, but it starts no other
		// action.
		if (this.MainWindowSprite.CheckPointForInput(v, "text_bt01"))
		{
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			return true;
		}
		// Clicks on the retire button while retiring is disallowed fall through and return false;
		// otherwise the listed parts blink together before OnRetireButtonPressed fires.
		if (this.MainWindowSprite.CheckPointForInput(v, "text_bt02") && this.canRetire)
		{
			LssProc.BlinkSpritesForUI(this.MainWindowSprite, this, new string[] { "text_bt02", "part 3 (1) (2)", "part 1 (1) (2)", "part 2 (1) (2)" }, () => {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				this.OnRetireButtonPressed();
			});
			return true;
		}
		return false;
	}
	private void setActiveQuestAndRewardText(bool b)
	{
		this.QuestText1.gameObject.SetActive(b);
		this.QuestText2.gameObject.SetActive(b);
		this.QuestText3.gameObject.SetActive(b);
		this.RewardText1.gameObject.SetActive(b);
		this.RewardText2.gameObject.SetActive(b);
		this.RewardText3.gameObject.SetActive(b);
	}
}
/// <summary>
/// Route selection window that draws a branching floor tree on a 6-by-3 cell grid, marks up to
/// three next floors as clickable cells and reports the chosen floor through ChoosedFloorId.
/// </summary>
public class WindowRouteComponent : LocalMono
{
	public SsSprite MainWindow, RouteWindow;
	/// <summary>
	/// Clickable markers placed over the child nodes of the current floor; slot i pairs with
	/// Nexts[i], so their counts limit how many branches can be shown.
	/// </summary>
	public LocalSinglePolygonColored[] DestinationCells;
	private NextEntry[] Nexts;
	public TextMesh WindowDesc;
	public CharForIconComponent CharIcon;
	private int CurrentSelected;
	/// <summary>
	/// Parts blinked together when the decide button is pressed.
	/// </summary>
	string[] routeKetteiParts =
	{
		"ok_parts_01",
		"ok_parts_02",
		"ok_parts_03",
		"text_bt"
	}; 
	private enum LocalState
	{
		None,
		Opened,
	};
	private LocalState state = LocalState.None;
	/// <summary>
	/// Largest PosX and PosY seen while drawing the tree, used to shift the grid so the used area
	/// lines up with the far corner of the 5-by-2 maximum.
	/// </summary>
	private int maxSizeX, maxSizeY;
	private Vector3 origPos;

	private int currentFloorId;
	
	public System.Action OnWindowCanceled = () => { };
	public System.Action OnWindowSubmitted = () => { };

	protected override void OnAwake()
	{
		base.OnAwake();
		// Fixed at three slots; SetNextMarker fills one per child of the current floor, so a floor
		// with more children would index past the end.
		this.Nexts = new NextEntry[3];
	}

	/// <summary>
	/// Shows difNN only when NN is not greater than d: d = 3 shows dif01 to dif03; d of 0 or less
	/// hides all ten, and 10 or more shows all.
	/// </summary>
	private void SetDitticulty(int d)
	{
		this.MainWindow.SetHideFlagAllFrameTemporary("dif01", 1 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif02", 2 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif03", 3 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif04", 4 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif05", 5 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif06", 6 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif07", 7 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif08", 8 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif09", 9 > d);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif10", 10 > d);
	}

	private void hideAllDiffDisplay()
	{
		this.MainWindow.SetHideFlagAllFrameTemporary("dif01", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif02", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif03", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif04", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif05", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif06", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif07", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif08", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif09", true);
		this.MainWindow.SetHideFlagAllFrameTemporary("dif10", true);
	}

	protected override void OnStart()
	{
		base.OnStart();
		this.hideAllDiffDisplay();
		this.WindowDesc.gameObject.SetActive(false);
		LssProc.SetGameObjectActive(this.MainWindow, false);
		LssProc.SetGameObjectActive(this.RouteWindow, false);
		foreach (var e in DestinationCells) { e.SetGameObjectActive(false); }
		// Saved once here so that ApplyRouteData can reset the grid before offsetting it, which
		// stops shifts from adding up across openings.
		this.origPos = this.RouteWindow.transform.position;
	}
	private void SetContentsActive(bool v)
	{
		if (!v)
		{
			hideAllDiffDisplay();
		}
		this.WindowDesc.gameObject.SetActive (v);
		LssProc.SetGameObjectActive(this.RouteWindow, v);
		foreach (var e in DestinationCells) { e.SetGameObjectActive(v); }
		this.CharIcon.SetContentsActive(v);
	}
	//インタフェース
	public void SetActiveAndStart(int stageId, int floorId, System.Action opened)
	{
		// State stays None until the opening animation has finished and the route has been built,
		// so MouseProc ignores clicks until then.
		this.state = WindowRouteComponent.LocalState.None;
		this.gameObject.SetActive (true);
		this.MainWindow.gameObject.SetActive (true);
		this.MainWindow.AnimFrame = 0f; // では表示されていない（けどアクティブになっている）
		this.MainWindow.Pause();
		this.MainWindow.UpdateAlways();
		this.MainWindow.PlayDirection = SsAnimePlayDirection.Forward;
		this.MainWindow.AnimFrame = this.MainWindow.StartFrame;
		this.MainWindow.PlayCount = 1;
		this.MainWindow.AnimationFinished = (SsSprite sss) => {
			this.RouteWindow.gameObject.SetActive(true);
			// The route is built after the window is fully open; SetChoosePoint(0) below needs
			// Nexts[0], so the current floor must be found in the tree with at least one child.
			this.ApplyRouteData(StageFloor.CreateRouteNodes(stageId), floorId);
			this.RouteWindow.UpdateAlways();

			this.WindowDesc.gameObject.SetActive (true);
			this.CharIcon.SetContentsActive(true);
			this.CharIcon.SetCurrentChara (StageDemoMaster.Master.GetLocalDocuments().CurrentCharId, StageDemoMaster.Master);
		
			this.SetChoosePoint (0);
			opened ();
			this.state = WindowRouteComponent.LocalState.Opened;
		};
		this.MainWindow.Play();
	}

	/// <summary>
	/// Places the character icon 48 units left of the chosen marker and shows that floor's name and
	/// difficulty.
	/// </summary>
	private void SetChoosePoint(int cindex)
	{
		this.CurrentSelected = cindex;
		Vector3 arrowOfs = new Vector3 (-48, 0, 0);
		Ext.SetPosition2D(this.CharIcon, this.DestinationCells [cindex].transform.position + arrowOfs);
		this.WindowDesc.text = this.Nexts [cindex].Node.FloorData.fname;
		this.SetDitticulty(this.Nexts[cindex].Node.FloorData.Difficulty);
	}

	/// <summary>
	/// Read by the OnWindowSubmitted handler; it returns the fid of the last selected next floor.
	/// </summary>
	public int ChoosedFloorId { get { return this.Nexts[this.CurrentSelected].Node.FloorData.fid; } }

	//インタフェース
	void	closeProcess()
	{
		// Close する
		LssProc.BlinkSprite(this.MainWindow, this, "bt_close_on", false, () => {
			// The close button blinks first; contents are hidden and input is disabled only after
			// the blink, then the reverse animation ends with OnWindowCanceled.
			this.SetContentsActive(false);
			this.state = WindowRouteComponent.LocalState.None;
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
			this.MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
			this.MainWindow.PlayCount = 1;
			this.MainWindow.AnimFrame = this.MainWindow.EndFrame;
			this.MainWindow.AnimationFinished = (SsSprite sss) => {
				this.MainWindow.AnimationFinished = (SsSprite s) => { };
				this.gameObject.SetActive(false);
				this.MainWindow.gameObject.SetActive (false);
				this.state = WindowRouteComponent.LocalState.None;
				this.OnWindowCanceled();
			};
			this.MainWindow.Play();
		});
	}

	public void BackKeyProcess()
	{
		closeProcess();
	}

	//インタフェース
	public bool MouseProc(Vector3 v)
	{
		// Cells are tested before the buttons, so a marker that overlaps a button takes the click.
		if (this.state != LocalState.Opened)
		{
			return false;
		}

		for (int index=0; index<this.DestinationCells.Length; index++)
		{
			LocalSinglePolygonColored lspc = this.DestinationCells[index];
			// Markers left inactive by SetNextMarker are not real choices and are skipped.
			if (!lspc.gameObject.activeSelf)
			{
				continue;
			}
			if (lspc.GlobalVerticalRect.Contains(v))
			{
				// Blinks the grid cell under the node before moving the selection onto it.
				string prtName = CreateRouteKeyFrame(this.Nexts[index].Node.PosX, this.Nexts[index].Node.PosY);
				LssProc.BlinkSprite(this.RouteWindow, this, prtName, false, () => {
					this.SetChoosePoint(index);
				});
				return true;
			}
		}
		if (this.MainWindow.CheckPointForInput(v, "bt_close"))
		{
			this.closeProcess();
			return true;
		}
		if (this.MainWindow.CheckPointForInput(v, "text_bt"))
		{
			// Submit path: after the decide parts blink, the contents are hidden and the window
			// closes in reverse, and OnWindowSubmitted fires only once the animation has ended.
			LssProc.BlinkSpritesForUI(this.MainWindow, this, this.routeKetteiParts, () => {
					this.SetContentsActive(false);
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
					LssProc.BlinkSprite(this.MainWindow, this, "text_bt", false, () => {});
					// 終わり
					this.state = WindowRouteComponent.LocalState.None;
					this.MainWindow.PlayDirection = SsAnimePlayDirection.Reverse;
					this.MainWindow.PlayCount = 1;
					this.MainWindow.AnimFrame = this.MainWindow.EndFrame;
					this.MainWindow.AnimationFinished = (SsSprite sss) => {
						LssProc.ReleaseOnfinished(this.MainWindow);
						this.gameObject.SetActive(false);
						this.MainWindow.gameObject.SetActive (false);
						this.state = WindowRouteComponent.LocalState.None;
						this.OnWindowSubmitted();
					};
					this.MainWindow.Play();
				});
			return true;
		}

		return false;
	}

	public void ApplyRouteData(StageFloor.RouteNode root, int floorId)
	{
		this.currentFloorId = floorId;

		// セルをいったん全部消す
		for (int y = 0; y <= 2; ++y)
		{
			// Clears every cell and line in the 6-column by 3-row grid so parts left over from an
			// earlier route do not remain.
			for (int x = 0; x <= 5; ++x)
			{
				SetCellState (x, y, -1);
				SetLineState (x, y, -1);
			}
		}
		this.maxSizeX = this.maxSizeY = 0;
		this.RouteWindow.transform.position = this.origPos;
		this.ConfirmRouteCellColor(root, 1);
		this.ApplyRouteDataCore(root);
		// Shifts the grid by the unused columns and rows: maxSizeX 3 and maxSizeY 1 give a move of
		// (96, -44). Markers were positioned from part centres before this, so the same shift
		// keeps them over their cells.
		this.RouteWindow.transform.Translate ((5 - this.maxSizeX) * 48, (2 - this.maxSizeY) * -44, 0);
		foreach (var e in DestinationCells)
		{
			e.transform.Translate ((5 - this.maxSizeX) * 48, (2 - this.maxSizeY) * -44, 0);
		}
	}
	
	// WorkCellColorを確定させる
	private void ConfirmRouteCellColor(StageFloor.RouteNode root, int currentColor)
	{
		// Preorder colouring: the current floor and its ancestors get 0, with the walk stopping at
		// the node that is its own Parent, which keeps its colour. Everything below the current
		// floor gets 2, and other nodes get the colour passed in, which is 1 from ApplyRouteData.
		if (root.FloorData.fid == this.currentFloorId)
		{
			StageFloor.RouteNode sn = root;
			// Depends on the Parent chain ending at a node whose Parent is itself; that
			// self-parented node is where the walk stops.
			while (true)
			{
				sn.WorkCellColor = 0; // 灰色で塗る
				sn = sn.Parent;
				if (sn.Parent == sn)
				{
					break;
				}
			}
			
			currentColor = 2; // これ以下のルートは実際にはどこまで到着しているか分からないので、無色で決め打ちする
		}
		else {
			root.WorkCellColor = currentColor;
		}
		foreach (var child in root.Children)
		{
			this.ConfirmRouteCellColor(child, currentColor);
		}
	}
	public void ApplyRouteDataCore(StageFloor.RouteNode root)
	{
		// Grid extents are taken over every node, so the shift in ApplyRouteData covers the whole
		// tree.
		this.maxSizeX = Mathf.Max (this.maxSizeX, root.PosX);
		this.maxSizeY = Mathf.Max (this.maxSizeY, root.PosY);
		if (root.FloorData.fid == this.currentFloorId)
		{
			this.SetNextMarker(root);
		}
		SetCellState (root.PosX, root.PosY, root.WorkCellColor);
		// One child draws line variant 1 at the node's own cell. With n children, rows y+1 to
		// y+n-1 also get variant 2: three children at (2,0) set (2,0)=1, (2,1)=2 and (2,2)=2.
		if (root.Children.Count == 1)
		{
			SetLineState(root.PosX, root.PosY, 1);
		}
		else if (root.Children.Count > 1)
		{
			SetLineState(root.PosX, root.PosY, 1);
			for (int i=1; i<root.Children.Count; i++)
			{
				SetLineState(root.PosX, root.PosY+i, 2);
			}
		}
		foreach (var child in root.Children)
		{
			this.ApplyRouteDataCore(child);
		}
	}

	/// <summary>
	/// Rebuilds the choice list from scratch: all markers are hidden and Nexts is cleared, then
	/// child k is bound to slot k and its marker is moved to the centre of that child's grid part.
	/// </summary>
	private void SetNextMarker(StageFloor.RouteNode current)
	{
		foreach (var e in DestinationCells)
		{
			LocalMonoExt.SetGameObjectActive(e, false);
		}
		for (int i=0; i<this.Nexts.Length; ++i)
		{
			this.Nexts [i] = null;
		}
		int cc = 0;
		foreach (var child in current.Children)
		{
			NextEntry newEntry = new NextEntry ();
			newEntry.Cell = this.DestinationCells [cc];
			newEntry.Node = child;
			this.Nexts[cc] = newEntry;
			string partName = CreateRouteKeyFrame (child.PosX, child.PosY);
			Vector2 pos = /*2D*/RouteWindow.GetCenterOfPart (partName);
			Ext.SetPosition2D(this.DestinationCells [cc], pos);
			LocalMonoExt.SetGameObjectActive(this.DestinationCells [cc], true);
			++cc;
		}
	}
	
	
	private string CreateRouteKeyFrame(int x, int y)
	{
		// The row comes first in the part name: x=4, y=1 gives "route_parts_1_4".
		return string.Format("route_parts_{0}_{1}", y, x);
	}

	public void SetCellState(int x, int y, int state)
	{
		string partName = this.CreateRouteKeyFrame(x, y);
		// A negative state hides the cell; otherwise the state (0, 1 or 2 from
		// ConfirmRouteCellColor) selects which fill variation is drawn.
		if (state < 0)
		{
			this.RouteWindow.SetForceInvisibleState(partName, true);
		}
		else {
			this.RouteWindow.SetForceInvisibleState(partName, false);
			this.RouteWindow.SetPictAreaTemporaryForDigit(partName, 1928, 120, 40, state); // Cell_area には、一カット内に塗り方のバリエーションが3つ存在している前提なので固定値を埋め込んでいる。
		}
	}
	public void SetLineState(int x, int y, int state)
	{
		string partName = string.Format("route_line_{0}_{1}", y, x);
		if (state < 0)
		{
			this.RouteWindow.SetForceInvisibleState(partName, true);
		}
		else {
			this.RouteWindow.SetForceInvisibleState(partName, false);
			// Line states are 1-based here, so 1 selects variation 0 and 2 selects variation 1; a
			// negative state hides the line.
			this.RouteWindow.SetPictAreaTemporaryForDigit(partName, 1936, 160, 56, state-1);
		}
	}
	
	/// <summary>
	/// Pairs a marker with the route node it stands for; SetChoosePoint and ChoosedFloorId read the
	/// node's floor data.
	/// </summary>
	public class NextEntry
	{
		public LocalSinglePolygonColored Cell;
		public StageFloor.RouteNode Node;
	}
}
