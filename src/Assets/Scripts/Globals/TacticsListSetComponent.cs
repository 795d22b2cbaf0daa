/*
 * Runs the tactics development screen as a small state machine held in lState. OpenTacticsSet
 * shows either the single in-development panel or a scrollable list of entries, ordered with
 * undeveloped entries first. OnFrame must be called from outside each frame, and routes input by
 * state to the list, the confirm window Win01 or the message window Win02. Tapping a cell's
 * "bt_comp" part checks the caravan level and the preceding entry, asks for confirmation, and then
 * sends an exchange request. The server's result code either opens an error message or switches
 * the screen to the in-development panel. Closing blinks the button, hides everything and calls
 * WhenMovePage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TacticsListSetComponent : LocalMono {
	/// <summary>
	/// None ignores all input while a blink animation runs. Closing means hidden, Listing drives
	/// the list, Comfirm routes input to Win01, and Win02Playing routes it to Win02.
	/// </summary>
	private enum LocalState {
		None,
		Closing,
		Listing,
		Comfirm,
		Win02Playing
	}

	public PrefabTableView Root;
	public TacticsCellInDevelopComponent CellInDevelop;
	public Window01Component Win01;
	public Window02Component Win02;
	public TacticsGroupListSetComponent TacticsGroupSet;
	public StatusParamsComponent StatusParameters;
	public SsSprite CloseButon;
	public SsSprite HeaderBanner;
	/// <summary>
	/// These default to empty lambdas, so they can be invoked without null checks.
	/// </summary>
	public System.Action OnClosed = () => {};
	public System.Action WhenMovePage = () => {};
	/// <summary>
	/// Set to true while Win01 or Win02 is shown, and cleared on each frame spent in Listing.
	/// </summary>
	public bool SomeWindowOpened;
	
	public SsSprite CaravanLvForMessageBanner;
	public SsSprite BalloonWaitingDev;
	public SsSprite BalloonInDev;
	public SsSprite BalloonCompDev;
	public StatusParamsComponent CoinStatus;
	
	LocalState lState = LocalState.Closing;
	ImportTacticsDataSource ds;
	/// <summary>
	/// The reordered list whose indices match the cell index n used by the tap handlers and by ds.
	/// </summary>
	List<TacticsEntriesMaster.TacticsEntry> source;
	
	HSDLocalScene sce;
	HSDLocalDocuments doc;

	protected override void OnStart () {
		base.OnStart ();

		HeaderBanner.SetPictAreaTemporary("title",0,0);
		CellInDevelop.SetGameObjectActive(false);
		CaravanScene.SetCaravanLvDisplay(CaravanLvForMessageBanner);
		Root.ResetAll();
		Root.SetMouseRelease();
		// The handler receives the tapped cell index and waits for pointer release. It then
		// hit-tests the sprite under the pointer and dispatches by named part. The two part checks
		// are independent.
		Root.OnCellTapped = (n)=> {
			InputExt.MouseProcessIfUpMultiKeyCallback (Camera.main, (pos) => {
				SsSprite sp = null;
				var pk = Root.TryHitTestAllCell (pos, out sp);
				// A release over no cell is ignored.
				if(sp == null){
					return;
				}
				pk.ToString();


				if(sp.CheckPointForInput(pos,"bt_comp")){
					processOnConfirmButton(n,sp);
				}
				if(sp.CheckPointForInput(pos,"reward_icon")){
					processOnRewardButton(n,sp);
				}
			});
		};

		// 開始時は非表示にする
		this.Root.gameObject.SetActive(false);
		this.CloseButon.gameObject.SetActive(false);
		LssProc.SetGameObjectActive(this.HeaderBanner,false);
		LssProc.SetGameObjectActive(this.CaravanLvForMessageBanner,false);
		lState = LocalState.Closing;
	}
	
	public void OpenTacticsSet(List<TacticsEntriesMaster.TacticsEntry> src,
								HSDLocalScene scene)
	{
		lState = LocalState.Listing;
		this.CloseButon.gameObject.SetActive(true);
		LssProc.SetGameObjectActive(this.HeaderBanner,true);
		LssProc.SetGameObjectActive(this.CaravanLvForMessageBanner,true);
		sce = scene;
		doc = scene.GetLocalDocuments();

		// A non-negative finish time means a development exists. In that case only its panel is
		// shown; there is no list and no coin display.
		bool developFin = doc.TacticsDevelopFinish >= 0;
		if(developFin)
		{
			string t = scene.GetLocalDocuments().InDevelopTacticsName;

			var e = TacticsEntriesMaster.TheInstance.SearchTacticsEntry(t);
			// An unknown name returns with Listing set and the close button shown, but with no
			// panel visible.
			if(e == null){
				return;
			}
			CellInDevelop.DisplayTacticsInDevelopment(e, sce);
			CellInDevelop.SetGameObjectActive(true);
		}
		else {
			// This is a stable split: undeveloped entries come first, then developed ones, each
			// keeping its source order. For example, [A dev, B, C dev] becomes [B, A, C].
			List<TacticsEntriesMaster.TacticsEntry> bb = new List<TacticsEntriesMaster.TacticsEntry>();
			
			foreach(var entry in src){
				if(entry.IsDeveloped == false){
					bb.Add(entry);
				}
			}
			foreach(var entry in src){
				if(entry.IsDeveloped){
					bb.Add(entry);
				}
			}
			source = bb;
			
			int itemsCount = bb.Count;
			
			const float cellHeight = 230;
			float scrollSize = itemsCount * cellHeight;
			
			// Worked example with 10 entries and an orthographic size of 480. The content is 10 ×
			// 230 = 2300, the visible height is 960 − 690 + 80 = 350, and the maximum offset is
			// 1950. With a single entry the result is negative, so it is clamped to 0.
			float scrollHight = Camera.main.orthographicSize*2f - 690f +80f;
			
			Root.SetMaxScrollOffsetY((int)Mathf.Max(0,scrollSize - scrollHight));
			Root.SetMinScrollOffsetY(0);
			
			this.Root.gameObject.SetActive(true);
			
			// Built from the same reordered list, so ds[n] and source[n] describe the same entry.
			this.ds = new ImportTacticsDataSource();
			ds.ImportData(bb, doc.CaravanLevel, doc.Gold);
			this.SetDocuments(ds);
			
			// キャラバンコイン表示
			this.CoinStatus.SetCoin(doc.Gold);
			this.CoinStatus.SetGameObjectActive(true);
		}

	}

	public void OnFrame ()
	{
		switch (lState){
		case LocalState.Listing:
			// Reaching Listing means no window of this component is open.
			this.SomeWindowOpened = false;
			if(CellInDevelop.SomeWindowOpened){
				// 子供が開いてたら反応しない
				return;
			}

			// The close button reacts on press; any other input goes to the swipe and tap
			// processing and then to the table view.
			if(InputExt.MouseProcessIfDown(Camera.main, this.CloseButon.CheckPointForInput) )
			{
				backprocess();
			}
			else {
				// スワイプ処理
				LocalScene.TouchProcess2DOrderedSingleTap(
					"MainTouch",
					new Camera[]{Camera.main});
				Root.OnFrame();
			}
			break;
		case LocalState.Comfirm:
			if(InputExt.IfBackKeyProcess()){
				Win01.BackKeyProcess();
			}
			else {
				InputExt.MouseProcessIfDown (Camera.main, this.Win01.MouseProc);
			}
			break;
		case LocalState.Win02Playing:
			if(InputExt.IfBackKeyProcess()){
				Win02.BackKeyProcess();
			}
			else {
				InputExt.MouseProcessIfDown (Camera.main, this.Win02.MouseProc);
			}
			break;
		}


	}
	public void BackKeyProcess(){
		backprocess();
	}
	/// <summary>
	/// Picks the close path with the same finish-time test that OpenTacticsSet used to choose its
	/// view.
	/// </summary>
	void backprocess(){
		bool developFin = doc.TacticsDevelopFinish >= 0;
		if(!developFin){
			backProcessNotInDevelop();
		}
		else {
			backProcessInDevelop();
		}
	}
	public void backProcessInDevelop(){
		// Setting None blocks OnFrame input until the blink callback has finished hiding
		// everything.
		lState = LocalState.None;
		LssProc.BlinkSprite(CloseButon, this
		                    , "", false, () => {
			lState = LocalState.Closing;
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
			Root.SetSliderInitialPosition();
			this.Root.gameObject.SetActive(false);
			CoinStatus.SetGameObjectActive(false);
			this.CloseButon.gameObject.SetActive(false);
			LssProc.SetGameObjectActive(this.HeaderBanner,false);
			LssProc.SetGameObjectActive(this.CaravanLvForMessageBanner,false);
			CellInDevelop.SetGameObjectActive(false);
			
			WhenMovePage();
		});
	}
	public void backProcessNotInDevelop(){
		lState = LocalState.None;
		LssProc.BlinkSprite(CloseButon, this
		                    , "", false, () => {
			lState = LocalState.Closing;
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
			Root.SetSliderInitialPosition();
			this.Root.gameObject.SetActive(false);
			CoinStatus.SetGameObjectActive(false);
			this.CloseButon.gameObject.SetActive(false);
			LssProc.SetGameObjectActive(this.HeaderBanner,false);
			LssProc.SetGameObjectActive(this.CaravanLvForMessageBanner,false);
			CellInDevelop.SetGameObjectActive(false);
			// With no development under way, closing returns to the tactics group list for all
			// master entries.
			TacticsGroupSet.OpenTacticsGroupSet(TacticsEntriesMaster.TheInstance.TacticsEntries, sce);
			
			WhenMovePage();
		});
	}

	void processOnConfirmButton (int n, SsSprite sprite)
	{
		// Ignores n at or beyond the end of the list.
		if (n+1 > source.Count) {
			return;
		}

		// An insufficient caravan level only plays SE02; no window opens.
		if (doc.CaravanLevel < source [n].CaravanLevel) {
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
			return;
		}

		int idx = -1;
		// Looks at the previous entry in the same group. If the entry's index is 3, entry 2 must
		// be developed. If the index is 0, idx becomes -1 and there is no prerequisite.
		idx = TacticsEntriesMaster.TheInstance.GetTacticsEntryIndex(source[n].Group, source[n].TacticsEntryId) - 1;
		if (idx >= 0 &&
			TacticsEntriesMaster.TheInstance.TacticsEntries [source [n].Group] [idx].IsDeveloped == false)
		{
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
			return;
		}
		
		
		lState = LocalState.None;
		string[] buttons = { "bt_comp", "ms_num_100", "ms_num_10", "ms_num_1" };
		LssProc.BlinkSpritesForUI(sprite, this, buttons, () => {
			// Both callbacks are set before the window opens. Submitting returns to Listing at
			// once, while the exchange request in processOnOkButton is still pending.
			Win01.OnCanceled = ()=>{
				SomeWindowOpened = false;
				lState = LocalState.Listing;
			};
			Win01.OnSubmitted = ()=>{
				processOnOkButton(n);
				SomeWindowOpened = false;
				lState = LocalState.Listing;
			};
			// The start callback switches to Comfirm, so OnFrame passes input to Win01 from then
			// on.
			Win01.SetActiveAndStart(string.Format("{0}コインで開発を開始しますか？",ds[n].CostCoin),()=>{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				SomeWindowOpened = true;
				lState = LocalState.Comfirm;
			});
		});
	}
	
	void processOnOkButton (int n)
	{
		string key = source[n].TacticsEntryId;
		// The entry's minutes are converted to the notification delay; for example, 90 minutes
		// gives 5400 seconds.
		int secs = source[n].Minutes * 60;
		string txt;

		// This local level check runs before any request is sent.
		if (doc.CaravanLevel < source [n].CaravanLevel) {
			txt = "キャラバンレベルが足りません。";
			processSomeErrorOccured(txt);
			return;
		}

		HCObjectsExchange hcxc = new HCObjectsExchange();
		hcxc.ExchangeTactics (this, key, (bo, he) => {
			var r = bo.GetString("info","ri");
			txt = "現在は開発ができません。";

			// The four listed result codes open an error message. Any other value of "ri" takes
			// the success branch.
			if (r == "entry_not_found") {
				txt = "開発IDが不一致です。";
				processSomeErrorOccured(txt);
			}
			else if(r == "not_enough_level")
			{
				txt = "キャラバンレベルが足りません。";
				processSomeErrorOccured(txt);
			}
			else if(r == "not_enough_coin")
			{
				txt = "コインが足りません。";
				processSomeErrorOccured(txt);
			}
			else if(r == "caravan_in_develop")
			{
				txt = "開発が完了していません。";
				processSomeErrorOccured(txt);
			}
			else {
				UA.CustomForFlag("DevelopCaravan","Start",key);
				// Notifications are on by default, since the stored preference falls back to 1
				// when unset.
				if(PlayerPrefs.GetInt(BCPPKeys.LocalNotificationCursor, 1) ==1){
					LocalNotificationBridge.SetLocalNotification(1,"キャラバン開発","開発が完了しました！",secs);
				}

				// The local documents are refreshed from the response's stock entry before the
				// coin display and balloons are redrawn from them.
				doc.ReadUserStockInfo (bo.GetUpdateModels ()
					.GetBCUserStockEntry ());
				
				// キャラバンコイン更新
				CaravanScene.SetUICoinAndStoneAfterSomeAction(this.StatusParameters,this.sce);
				
				Root.gameObject.SetActive(false);
				CoinStatus.SetGameObjectActive(false);
				
				// 開発中バルーンを更新
				setTacticsDevBalloonVisible();
				
				// 開発中パネルを表示する
				CellInDevelop.DisplayTacticsInDevelopment(source[n],this.sce);
				CellInDevelop.SetGameObjectActive(true);
			}
		}, (err) => {
			// A request failure leaves this screen and loads the error scene.
			GlobalErrorScene.LoadErrorScene(SceneNameCode.CaravanScene, err);
		});
	}
	
	private void processSomeErrorOccured (string text)
	{
		// Closing the message returns the screen to Listing.
		Win02.OnWindowClosed = ()=>{
			SomeWindowOpened = false;
			lState = LocalState.Listing;
		};
		Win02.SetActiveAndStart(text,()=>{
			SomeWindowOpened = true;
			lState = LocalState.Win02Playing;
		});
	}
	
	/// <summary>
	/// Exactly one balloon is shown in every case. A negative finish time gives the waiting
	/// balloon, because t also needs a positive finish time. Otherwise t chooses between the
	/// complete balloon and the in-development balloon.
	/// </summary>
	private void setTacticsDevBalloonVisible(){
		
		var lmloc = sce.GetLocalDocuments ();
		bool developFin = lmloc.TacticsDevelopFinish >= 0;
		
		bool t = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow, lmloc.TacticsDevelopFinish) > 0
			&& lmloc.TacticsDevelopFinish > 0;
		
		LssProc.SetGameObjectActive(BalloonWaitingDev,(!developFin) && !t);
		LssProc.SetGameObjectActive(BalloonInDev,developFin && !t);
		LssProc.SetGameObjectActive(BalloonCompDev,(!developFin)?false:t);
	}

	void processOnRewardButton (int n, SsSprite sprite)
	{
		if (n+1 > source.Count) {
			return;
		}

		// Entries without a reward name do not open a window.
		if (ds[n].RewardName == string.Empty) {
			return;
		}

		lState = LocalState.None;
		LssProc.BlinkSprite(sprite, this
		                    ,"reward_icon", false, () => {
			
				// This uses OnWindowCloseClicked, whereas processSomeErrorOccured sets
				// OnWindowClosed.
				Win02.OnWindowCloseClicked = ()=>{
				SomeWindowOpened = false;
				lState = LocalState.Listing;
			};
			Win02.SetActiveAndStart(string.Format("{0}",ds[n].RewardText),()=>{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				SomeWindowOpened = true;
				lState = LocalState.Win02Playing;
			});

		});

	}

	public void SetDocuments(ImportTacticsDataSource list){
		Root.SetData(list);
	}
}
