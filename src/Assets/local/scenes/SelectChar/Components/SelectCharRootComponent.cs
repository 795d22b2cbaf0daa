/*
 * Drives the character-confirmation window shown before departing into a dungeon: it loads
 * equipment and face icons, animates the window in and out, routes taps to its buttons, and
 * manages three boost-item slots with one-hour timers. StartWindow stores the documents and close
 * callback and sets lState to InitLoading, and the next OnPlayerUpdate runs initProc, which
 * requests asset bundles and, once they load, plays the intro animation whose finish switches
 * lState to Playing. The MouseProc methods ignore taps while lState is None, EquipMaxMsg or
 * RemainingAmountHPAlert, and in the two alert states OnPlayerUpdate forwards taps to the open
 * dialog instead. Results leave through the public Action fields and the stored close callback.
 */
using System;
using UnityEngine;

public class SelectCharRootComponent : LocalMono {

	public SsSprite SSWindowsChVerifyIn;
	public SsSprite SSWindowBoostItem;
	public SsSprite SSStatusBase02;
	public SsItemStatsEffectLayer EffectLayer;
	public SsSprite ItemTimer01;
	public SsSprite ItemTimer02;
	public SsSprite ItemTimer03;
	/// <summary>
	/// Filled in OnAwake from the three single timer fields, so boost slot n (1 to 3) uses
	/// ItemTimers[n - 1].
	/// </summary>
	public SsSprite[] ItemTimers;
	public HPGaugeComponent HPGauge;
	public HealWindowComponent HealWindow;
	public CommonFader Fader;
	public Window01Component Win01;
	public Window06Component EquipMaxAlertWindow;
	public Material MaterialForItemIconBase;

	/// <summary>
	/// Set through ParentScene; it must be assigned before StartWindow, because StartWindow already
	/// reads the main game data through it.
	/// </summary>
	HSDLocalScene scene;
	/// <summary>
	/// Equipment icon entries read from doc; indices 0, 1 and 2 feed the weapon, shield and
	/// accessory parts, and a null entry means an empty slot.
	/// </summary>
	ItemIconEntry[] initialEntries;

	/// <summary>
	/// Parts blinked together when the departure button is tapped.
	/// </summary>
	static readonly string[] departureButtonParts = new string[] { "part 1", "part 2", "part 3", "bt_depart" };
	/// <summary>
	/// Hit-test part names for the boost item window; MouseProcForBoostItemWindow walks all 15 and
	/// reports the 1-based position of the first hit.
	/// </summary>
	static readonly string[] icon_base_names = new string[] {
		"icon_base01",
		"icon_base02",
		"icon_base03",
		"icon_base04",
		"icon_base05",
		"icon_base06",
		"icon_base07",
		"icon_base08",
		"icon_base09",
		"icon_base10",
		"icon_base11",
		"icon_base12",
		"icon_base13",
		"icon_base14",
		"icon_base15"
	};

	public HSDLocalScene ParentScene { set { scene = value; } }

	HSDLocalDocuments doc;
	public Window02Component MessageBoxOKOnly;

	public bool OpeningWindow = false;
	/// <summary>
	/// Gates input: None blocks taps, InitLoading triggers loading on the next update, Playing
	/// accepts taps, and the two alert states hand taps to their dialogs.
	/// </summary>
	enum LocalState
	{
		None = 0,
		InitLoading,
		Playing,
		EquipMaxMsg,
		RemainingAmountHPAlert,
	}

	LocalState lState = LocalState.None;

	/// <summary>
	/// Close callback given to StartWindow; it is invoked at most once per open, because both close
	/// paths clear it after calling it.
	/// </summary>
	System.Action owc;
	/// <summary>
	/// Every event starts as an empty lambda, so it can be invoked without a null check even if no
	/// listener is attached.
	/// </summary>
	public System.Action OnChVerifyWindowClosed = () => { };
	public System.Action OnChVerifyWindowDeparted = () => { };
	public System.Action OnChangeCharaButtonClicked = () => { };
	public System.Action OnCharaFaceClicked = () => { };
	public System.Action<int> OnBoostIconClicked = (int n) => { };
	public System.Action<int> OnBoostItemWindowTabIconClicked = (int n) => { };
	public System.Action<int> OnBoostItemWindowItemCellTapped = (int n) => { };

    protected override void OnAwake()
    {
        base.OnAwake();
		// The window object is active after wake; StartWindow hides it again, and it is shown only
		// when initProc's bundles have loaded.
		SSWindowsChVerifyIn.gameObject.SetActive(true);
		OpeningWindow = false;
		ItemTimers = new SsSprite[] { ItemTimer01,ItemTimer02,ItemTimer03 };
    }

    protected override void OnStart()
    {
        base.OnStart();
        SSStatusBase02.gameObject.SetActive(false);
		EffectLayer.SetGameObjectActive(false);
		HPGauge.gameObject.SetActive(false);
		SetActiveAllBoostItemTimer(false);
		EquipMaxAlertWindow.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts one opening of the window; the actual loading is deferred to the next OnPlayerUpdate
    /// through the InitLoading state.
    /// </summary>
    public void StartWindow(HSDLocalDocuments d,System.Action onWindowClosed)
	{
		owc = onWindowClosed;
		doc = d;
		initialEntries = doc.GetEquipItemIconEntries();
		SSWindowsChVerifyIn.gameObject.SetActive(false);
		HPGauge.gameObject.SetActive(false);
		HPGauge.SetRecoverBarSpriteVisible(false);
		HPGauge.SetRecoverButtohSpriteVisible(false);
		// Slot i in use within the last hour: set its flag and show its timer. Flag already set
		// (installing): keep the flag on and leave the timer as it is. Otherwise: hide the timer.
		for (var i = 1; i <= 3; i++) {
			if (useNowBoostItem(i)) {
				scene.GetMainGameData().SetBoostItemFlag(i, true);
				LssProc.SetGameObjectActive(ItemTimers[i - 1], true);
			} else if (installingNowBoostItem(i)) {
				scene.GetMainGameData().SetBoostItemFlag(i, true);
			} else {
				LssProc.SetGameObjectActive(ItemTimers[i - 1], false);
			}
		}
		// Boost icons stay hidden until the intro animation finishes and initBoostItemIcon runs
		// for each slot.
		forceHideBoostItemIcon();
		lState = LocalState.InitLoading;
	}

	/// <summary>
	/// Only re-reads the entries; the textures change when ResetLoadedIcons is called afterwards.
	/// </summary>
	public void RefreshEquipEntries()
	{
		initialEntries = doc.GetEquipItemIconEntries();
	}

	/// <summary>
	/// Requests every equipment icon bundle plus the face bundle, then fills the status panel and
	/// plays the intro animation. It reads initialEntries[0] to [2], so at least three entries are
	/// required.
	/// </summary>
	void initProc()
	{
		SSStatusBase02.gameObject.SetActive(false);
		EffectLayer.SetGameObjectActive(false);
		// Empty slots become null paths, so the request list keeps one position per slot.
		var equipList = initialEntries.Map(e => e == null ? null : e.ItemIconAssetBundlePath);
		var faceAssetBundlePath = CharaImages.GetCharaFaceIconAssetBundlePath(doc.CurrentCharId);
		// The face path is appended as the last element; with three equipment entries the array
		// has four paths and the face sits at index 3.
		var allAssetBundlePaths = new string[equipList.Length + 1];
		Array.Copy(equipList, allAssetBundlePaths, equipList.Length);
		allAssetBundlePaths[equipList.Length] = faceAssetBundlePath;
		// Everything below runs only after the bundles are available; on failure only a log line
		// is written, lState stays None, and the window stays hidden.
		scene.RequestAssetBundles(allAssetBundlePaths, () => {
			EffectLayer.SetAttrInfoForStatus(doc.GetEquipItemAttrs());
			SSStatusBase02.SetNewTextureIfNotNull("weapon", scene.LoadDownloadedAssetAsTexture(initialEntries[0] == null ? null : initialEntries[0].ItemIconAssetBundlePath));
			SSStatusBase02.SetNewTextureIfNotNull("shield", scene.LoadDownloadedAssetAsTexture(initialEntries[1] == null ? null : initialEntries[1].ItemIconAssetBundlePath));
			SSStatusBase02.SetNewTextureIfNotNull("accessory", scene.LoadDownloadedAssetAsTexture(initialEntries[2] == null ? null : initialEntries[2].ItemIconAssetBundlePath));
			// A grade of -1 is passed for an empty slot.
			ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base01", initialEntries[0] == null ? -1 : initialEntries[0].ItemIconGrade);
			ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base02", initialEntries[1] == null ? -1 : initialEntries[1].ItemIconGrade);
			ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base03", initialEntries[2] == null ? -1 : initialEntries[2].ItemIconGrade);
			StatusFieldComponent.SetFaceTexturePart(SSStatusBase02, scene.LoadDownloadedAssetAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(doc.CurrentCharId)));
			SSWindowsChVerifyIn.gameObject.SetActive(true);
			SetSkitSkipButton(SSWindowsChVerifyIn,doc.BattleSkitSkipFlag);
			SSWindowsChVerifyIn.PlayDirection = SsAnimePlayDirection.Forward;
			SSWindowsChVerifyIn.PlayCount = 1;
            SSWindowsChVerifyIn.AnimFrame = SSWindowsChVerifyIn.StartFrame;
            // Status panel, HP gauge and boost icons appear only once the opening animation has
            // finished, and lState becomes Playing only here, so taps are rejected until then.
            SSWindowsChVerifyIn.AnimationFinished = (SsSprite s) =>
			{
				SSWindowsChVerifyIn.Pause();
				SSStatusBase02.gameObject.SetActive(true);
				EffectLayer.SetGameObjectActive(true);
				StatusFieldComponent.SetLevelPart(SSStatusBase02, doc.CurrentLevel);
				SSStatusBase02.UpdateAlways();// キャラのステータスが書き換わっていなくので
				// Cleared so the handler does not fire again on a later play of the same sprite.
				SSWindowsChVerifyIn.AnimationFinished = null;
				var info = CharactorMaster.GetActiveStatus(doc,doc.CurrentChara.CharaId, doc.CurrentLevel);
				HPGaugeComponent.SetHPProc(HPGauge.MainSprite, doc.CurrentChara.CurrentHP, info.TotalMaxHP);
				// The recover button's visibility depends on current HP against the total max HP
				// from the active status.
				HPGaugeComponent.SetRecoverButtonActive(doc.CurrentChara.CurrentHP, info.TotalMaxHP, true, HPGauge.RecoverButtonSprite.gameObject);
				HPGauge.gameObject.SetActive(true);
				HPGauge.SetRecoverBarSpriteVisible(true);
				for (var i = 1; i <= 3; i++) {
					initBoostItemIcon(i);
				}
				lState = LocalState.Playing;
			};
			SSWindowsChVerifyIn.PlayCount = 1;
			SSWindowsChVerifyIn.Play();
		}, () => {
			Debug.Log("Load Error!!");
		});
	}

	/// <summary>
	/// Re-applies icons, grades, face and level without requesting bundles, so every path in
	/// initialEntries must already have been downloaded. Unlike initProc, it calls SetNewTexture
	/// rather than SetNewTextureIfNotNull.
	/// </summary>
	public void ResetLoadedIcons()
	{
		EffectLayer.SetAttrInfoForStatus(doc.GetEquipItemAttrs());
		SSStatusBase02.SetNewTexture("weapon", scene.LoadDownloadedAssetAsTexture(initialEntries[0] == null ? null : initialEntries[0].ItemIconAssetBundlePath));
		SSStatusBase02.SetNewTexture("shield", scene.LoadDownloadedAssetAsTexture(initialEntries[1] == null ? null : initialEntries[1].ItemIconAssetBundlePath));
		SSStatusBase02.SetNewTexture("accessory", scene.LoadDownloadedAssetAsTexture(initialEntries[2] == null ? null : initialEntries[2].ItemIconAssetBundlePath));
		ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base01", initialEntries[0] == null ? -1 : initialEntries[0].ItemIconGrade);
		ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base02", initialEntries[1] == null ? -1 : initialEntries[1].ItemIconGrade);
		ItemIconBaseManipulator.SetItemIconBase(SSStatusBase02, MaterialForItemIconBase, "icon_base03", initialEntries[2] == null ? -1 : initialEntries[2].ItemIconGrade);
		StatusFieldComponent.SetFaceTexturePart(SSStatusBase02, scene.LoadDownloadedAssetAsTexture(CharaImages.GetCharaFaceIconAssetBundlePath(doc.CurrentCharId)));
		StatusFieldComponent.SetLevelPart(SSStatusBase02, doc.CurrentLevel);
		SSStatusBase02.UpdateAlways();
	}

	/// <summary>
	/// Closes immediately, with no sound or button blink, and does not fire OnChVerifyWindowClosed;
	/// closeProcess is the variant for a user-initiated close.
	/// </summary>
	public void CloseWindow()
	{
		lState = LocalState.None;
		SSWindowsChVerifyIn.Pause();
		SetActiveAllBoostItemTimer(false);
		LssProc.SetGameObjectActive(SSWindowBoostItem, false);
		SSStatusBase02.gameObject.SetActive(false);
		EffectLayer.SetGameObjectActive(false);
		SSWindowsChVerifyIn.PlayCount = 1;
		// Playing in reverse from EndFrame runs the opening animation backwards as the closing
		// animation.
		SSWindowsChVerifyIn.AnimFrame = SSWindowsChVerifyIn.EndFrame;
		SSWindowsChVerifyIn.PlayDirection = SsAnimePlayDirection.Reverse;
		SSWindowsChVerifyIn.AnimationFinished = (SsSprite s) =>
		{
			SSWindowsChVerifyIn.AnimationFinished = null;
			if (owc != null) {
				owc();
				owc = null;
			}
			SSWindowsChVerifyIn.gameObject.SetActive(false);
		};
		SSWindowsChVerifyIn.Play();
		HPGauge.gameObject.SetActive(false);
		HPGauge.SetRecoverBarSpriteVisible(false);
		HPGauge.SetRecoverButtohSpriteVisible(false);
		forceHideBoostItemIcon();
	}

	/// <summary>
	/// User close: plays SE02, blinks the close button, then runs the same reverse animation as
	/// CloseWindow and also fires OnChVerifyWindowClosed when it finishes. Setting lState to None
	/// first blocks further taps during the blink.
	/// </summary>
	void closeProcess()
	{
		lState = LocalState.None;
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		LssProc.BlinkSprite(SSWindowsChVerifyIn, this, "bt_close_on", false, () =>
		{
			SSWindowsChVerifyIn.Pause();
			SetActiveAllBoostItemTimer(false);
			LssProc.SetGameObjectActive(SSWindowBoostItem, false);
			SSStatusBase02.gameObject.SetActive(false);
			EffectLayer.SetGameObjectActive(false);
			SSWindowsChVerifyIn.PlayCount = 1;
			SSWindowsChVerifyIn.AnimFrame = SSWindowsChVerifyIn.EndFrame;
			SSWindowsChVerifyIn.PlayDirection = SsAnimePlayDirection.Reverse;
			SSWindowsChVerifyIn.AnimationFinished = (SsSprite s) =>
			{
				if (owc != null) {
					owc();
					owc = null;
				}
				SSWindowsChVerifyIn.AnimationFinished = null;
				SSWindowsChVerifyIn.gameObject.SetActive(false);
				OnChVerifyWindowClosed();
			};
			SSWindowsChVerifyIn.Play();
			HPGauge.gameObject.SetActive(false);
			HPGauge.SetRecoverBarSpriteVisible(false);
			HPGauge.SetRecoverButtohSpriteVisible(false);
			forceHideBoostItemIcon();
		});
	}

	public void BackKeyProcess()
	{
		closeProcess();
	}

	/// <summary>
	/// Variant of MouseProc that reacts only to the departure button; it returns true when that
	/// button was hit. Unlike MouseProc, it also sets OpeningWindow while the low-HP dialog is
	/// open.
	/// </summary>
	public bool MouseProcForDepartureTutorial(Vector3 v)
	{
		if (lState == LocalState.None) {
			return false;
		}
		if (lState == LocalState.EquipMaxMsg) {
			return false;
		}
		if (lState == LocalState.RemainingAmountHPAlert) {
			return false;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "bt_depart")) {
			// Setting lState to None before the blink stops a second tap from starting another
			// departure.
			lState = LocalState.None;
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			// The status is read before the blink, so the HP check uses max HP as it was at tap
			// time.
			var info = CharactorMaster.GetActiveStatus(doc,doc.CurrentCharId, doc.CurrentLevel);
			LssProc.BlinkSpritesForUI(SSWindowsChVerifyIn, this, departureButtonParts, () =>
			{
                if (doc.GetIsEquipMax())
                {
                    procEquipMaxAlert();
                }
                else
                {
                    // Low-HP warning fires at or below 30% of total max HP, for example 60 of 200
                    // warns, but 61 of 200 departs directly.
                    if (doc.CurrentChara.CurrentHP <= info.TotalMaxHP * 0.3f) {
                        Win01.OnSubmitted = () =>
                        {
                            OnChVerifyWindowDeparted();
                        };
                        Win01.OnCanceled = () =>
                        {
                            OpeningWindow = false;
                            Fader.PopPlayHalfBlack();
                            lState = LocalState.Playing;
                        };
                        // The start callback switches to RemainingAmountHPAlert, so OnPlayerUpdate
                        // routes taps to Win01 until it is cancelled or submitted.
                        Win01.SetActiveAndStart("【警告】\nHPが30%以下です。\n\nこのままダンジョンに\n入ってよろしいですか？", () =>
                        {
                            OpeningWindow = true;
                            Fader.PushPlayHalfBlack(-0.35f * 300.0f);
                            lState = LocalState.RemainingAmountHPAlert;
                        });
                    } else {
                        OnChVerifyWindowDeparted();
                    }
                }
			});
			return true;
		}
		return false;
	}

	/// <summary>
	/// Hit-tests the window's buttons in a fixed order and acts on the first hit; it returns true
	/// when a tap was consumed and does nothing outside the Playing state.
	/// </summary>
	public bool MouseProc(Vector3 v)
	{
		if (lState == LocalState.None) {
			return false;
		}
		if (lState == LocalState.EquipMaxMsg) {
			return false;
		}
		if (lState == LocalState.RemainingAmountHPAlert) {
			return false;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "bt_close")) {
			closeProcess();
			return true;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "bt_depart")) {
			lState = LocalState.None;
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			var info = CharactorMaster.GetActiveStatus(doc,doc.CurrentCharId, doc.CurrentLevel);
			LssProc.BlinkSpritesForUI(SSWindowsChVerifyIn, this, departureButtonParts, () =>
			{
                if (doc.GetIsEquipMax())
                {
                    procEquipMaxAlert();
                }
                else
                {
                    if (doc.CurrentChara.CurrentHP <= info.TotalMaxHP * 0.3f) {
                        Win01.OnSubmitted = () =>
                        {
                            OnChVerifyWindowDeparted();
                        };
                        Win01.OnCanceled = () =>
                        {
                            Fader.PopPlayHalfBlack();
                            lState = LocalState.Playing;
                        };
                        Win01.SetActiveAndStart("【警告】\nHPが30%以下です。\n\nこのままダンジョンに\n入ってよろしいですか？", () =>
                        {
                            Fader.PushPlayHalfBlack(-0.35f * 300.0f);
                            lState = LocalState.RemainingAmountHPAlert;
                        });
                    } else {
                        OnChVerifyWindowDeparted();
                    }
                }
			});
			return true;
		}
		// The hit part is on the window sprite, but the blinked part is on the status panel.
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "bt_ch_change")) {
			LssProc.BlinkSpriteForSpecialParts(SSStatusBase02, this, new string[] { "bt_chara_change" }, false, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				OnChangeCharaButtonClicked();
			});
			return true;
		}
		// Slot numbers for the boost icons: xp is 1, coin is 2 and crystal is 3, as in
		// boostIconName.
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "icon_boost_coin")) {
			LssProc.BlinkSpriteForSpecialParts(SSWindowsChVerifyIn, this, new string[] { "bt_boost_item02_on" }, false, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, true);
				OnBoostIconClicked(2);
				print("icon_boost_coin");
			});
			return true;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "icon_boost_crystal")) {
			LssProc.BlinkSpriteForSpecialParts(SSWindowsChVerifyIn, this, new string[] { "bt_boost_item03_on" }, false, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, true);
				OnBoostIconClicked(3);
				print("icon_boost_crystal");
			});
			return true;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "icon_boost_xp")) {
			LssProc.BlinkSpriteForSpecialParts(SSWindowsChVerifyIn, this, new string[] { "bt_boost_item01_on" }, false, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, true);
				OnBoostIconClicked(1);
				print("icon_boost_xp");
			});
			return true;
		}
		if (SSWindowsChVerifyIn.CheckPointForInput(v, "bt_event")) {
			print("bt_event");
			LssProc.BlinkSpritesForUI(SSWindowsChVerifyIn, this, new string[] { "bt_event" ,"bt_ev_txt"}, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				// Flips the stored skit-skip flag and redraws the toggle from the new value.
				doc.BattleSkitSkipFlag = !doc.BattleSkitSkipFlag;
				SetSkitSkipButton(SSWindowsChVerifyIn, doc.BattleSkitSkipFlag);

			});
			
			// This branch returns false even though it handled the tap.
			return false;
		}
		if (SSStatusBase02.CheckPointForInput(v, "ch_face")) {
			print("ch_face");
			AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
			OnCharaFaceClicked();
			return true;
		}
		if (SSStatusBase02.CheckPointForInput(v, "shield")) {
			print("shield");
			return true;
		}
		if (SSStatusBase02.CheckPointForInput(v, "weapon")) {
			print("weapon");
			return true;
		}
		if (SSStatusBase02.CheckPointForInput(v, "accessory")) {
			print("accessory");
			return true;
		}
		return false;
	}

	/// <summary>
	/// Maps slot 1, 2 and 3 to the suffixes a, b and c used in the use-frame part names; any other
	/// value gives null.
	/// </summary>
	string boostItemUseWakuName(int i)
	{
		switch (i) {
			case 1:
				return "a";
			case 2:
				return "b";
			case 3:
				return "c";
			default:
				return null;
		}
	}
	/// <summary>
	/// Fills the boost item window for slots 1 to 3: the item texture, the use overlay and frame
	/// shown only when the slot's use flag is set, and a two-digit count taken from
	/// doc.Consumables[i].
	/// </summary>
	public void SetBoostItemTextureAndNum()
	{
		for (var i = 1; i <= 3; i++) {
			var itemImagePath = PossesionRootComponent.GetItemImagePath(string.Format("expen_item_icon_{0:D3}",i));
			SSWindowBoostItem.SetNewTexture(string.Format("icon_base{0:D2}", i), Resources.Load<Texture2D>(itemImagePath));
			string boostItemUseName = string.Format("icon_base{0:D2}_use", i);
			string boostItemUseWaku = string.Format("icon_base_use_{0}", boostItemUseWakuName(i));
			Debug.Log(string.Format("boostItemFlag[{0}] = {1}",i,scene.GetMainGameData().GetUseBoostItemFlag(i)));
			if (scene.GetMainGameData().GetUseBoostItemFlag(i)) {
				SSWindowBoostItem.SetNewTexture(boostItemUseName, Resources.Load<Texture2D>(itemImagePath));
				SSWindowBoostItem.SetForceVisible(boostItemUseName, true);
				SSWindowBoostItem.SetForceVisible(boostItemUseWaku, true);
			} else {
				SSWindowBoostItem.SetForceVisible(boostItemUseName, false);
				SSWindowBoostItem.SetForceVisible(boostItemUseWaku, false);
			}
			// The first digit goes to the m_numNN_10 part and the second to m_numNN_1.
			var t = doc.Consumables[i].SplitToDigit(2);
			SSWindowBoostItem.SetPictAreaTemporaryForTrimmedDigit(string.Format("m_num{0:D2}_10",i),0, 23 * 24, 16, t[0]);
			SSWindowBoostItem.SetPictAreaTemporaryForTrimmedDigit(string.Format("m_num{0:D2}_1",i),0, 23 * 24, 16, t[1]);
		}
	}

	void SetActiveAllBoostItemTimer(bool b)
	{
		for (var i = 1; i <= 3; i++) {
			LssProc.SetGameObjectActive(ItemTimers[i - 1], b);
		}
	}

	/// <summary>
	/// Shows the equipment-limit dialog. While it is open, lState is EquipMaxMsg and OpeningWindow
	/// is true; closing it pops the half-black fade and returns to Playing.
	/// </summary>
	void procEquipMaxAlert()
	{
		EquipMaxAlertWindow.OnWindowClosed =  () => {
			OpeningWindow = false;
			Fader.PopPlayHalfBlack();
			lState = LocalState.Playing;
		};
		EquipMaxAlertWindow.SetActiveAndStart("装備品が所持上限を超えています。\n所持数を拡張するか、\n合成・売却を行い、所持数を\n上限以下にしてください。",() => {
			OpeningWindow = true;
			Fader.PushPlayHalfBlack(-0.35f * 300.0f);
			lState = LocalState.EquipMaxMsg;
		});
	}

	/// <summary>
	/// Maps slot 1 to xp, 2 to coin and 3 to crystal; any other value gives null.
	/// </summary>
	string boostIconName(int i)
	{
		switch (i) {
			case 1:
				return "icon_boost_xp";
			case 2:
				return "icon_boost_coin";
			case 3:
				return "icon_boost_crystal";
			default:
				return null;
		}
	}
	/// <summary>
	/// If the slot's use flag is clear, one consumable is added and the slot's icon is hidden. If
	/// it is set, one is removed and the item texture is shown.
	/// </summary>
	public void SetBoostItemIconDecided(int touchPos)
	{
		string bi = string.Format("icon_base{0:D2}", touchPos);
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
		if (!scene.GetMainGameData().GetUseBoostItemFlag(touchPos)) {
			doc.AddConsmubles(touchPos, 1);
			SSWindowsChVerifyIn.SetForceVisible(bi, false);
			SSWindowsChVerifyIn.SetForceVisible(boostIconName(touchPos), false);
		} else {
			doc.AddConsmubles(touchPos, -1);
			var itemImagePath = PossesionRootComponent.GetItemImagePath(string.Format("expen_item_icon_{0:D3}",touchPos));
			SSWindowsChVerifyIn.SetNewTexture(boostIconName(touchPos), Resources.Load<Texture2D>(itemImagePath));
			SSWindowsChVerifyIn.SetForceVisible(bi, true);
			SSWindowsChVerifyIn.SetForceVisible(boostIconName(touchPos), true);
		}
	}

	/// <summary>
	/// Shows slot touchPos's frame and icon with the item texture when its use flag is set, and
	/// hides both otherwise.
	/// </summary>
	void initBoostItemIcon(int touchPos)
	{
		string bi = string.Format("icon_base{0:D2}", touchPos);
		if (!scene.GetMainGameData().GetUseBoostItemFlag(touchPos)) {
			SSWindowsChVerifyIn.SetForceVisible(bi, false);
			SSWindowsChVerifyIn.SetForceVisible(boostIconName(touchPos), false);
		} else {
			var itemImagePath = PossesionRootComponent.GetItemImagePath(string.Format("expen_item_icon_{0:D3}",touchPos));
			SSWindowsChVerifyIn.SetNewTexture(boostIconName(touchPos), Resources.Load<Texture2D>(itemImagePath));
			SSWindowsChVerifyIn.SetForceVisible(bi, true);
			SSWindowsChVerifyIn.SetForceVisible(boostIconName(touchPos), true);
		}
	}

	void forceHideBoostItemIcon()
	{
		for (var i = 1; i <= 3; i++) {
			string bi = string.Format("icon_base{0:D2}", i);
			SSWindowsChVerifyIn.SetForceVisible(bi, false);
			SSWindowsChVerifyIn.SetForceVisible(boostIconName(i), false);
		}
	}

	/// <summary>
	/// True only when slot n has at least one consumable, at least one stored use time exists, and
	/// the time stored for n is at most one hour old; for example, 0.5 hours gives true.
	/// </summary>
	bool useNowBoostItem(int n)
	{
		if (doc.Consumables[n] <= 0)
			return false;		//ブーストアイテムが１つもなかったらfalse
		if ((doc.BoostItemTime.Count > 0) && boostItemTotalHours(n) <= 1)
		{
			return true;        // ブーストアイテムを使用してから１時間以内だったらtrue
		}
		else
		{
			return false;
		}
	}

	bool installingNowBoostItem(int n)
	{
		return scene.GetMainGameData().GetUseBoostItemFlag(n);
	}

	/// <summary>
	/// Hours elapsed from the Unix time stored for this slot up to now in UTC; doc.BoostItemTime
	/// must have an entry at index.
	/// </summary>
	double boostItemTotalHours(int index)
	{
		var now = DateTime.UtcNow;
		var elapsed = now - UnixEpochTimeLogic.CreateDateTime(doc.BoostItemTime[index]);
		return elapsed.TotalHours;
	}
			
	/// <summary>
	/// Per-update tick for an active slot timer. It does nothing while the timer is hidden. Once an
	/// hour has passed, it ends the boost by hiding the timer, clearing the flag and refreshing the
	/// icon; otherwise it shows the remaining time.
	/// </summary>
	public void ClockBoostItemHours(int index)
	{
		if (!Ext.IsGameObjectActive(ItemTimers[index - 1])) {
			return;
		}
		if (boostItemTotalHours(index) >= 1) {
			LssProc.SetGameObjectActive(ItemTimers[index - 1], false);
			scene.GetMainGameData().SetBoostItemFlag(index, false);
			initBoostItemIcon(index);
			return;
		}
		var ts = System.TimeSpan.FromHours(boostItemTotalHours(index));
		// Remaining time as 60 minutes minus elapsed; for example, 15 min 20 s elapsed gives
		// minute 44 and second 40, that is 44:40 left.
		var minute = 60 - ts.Minutes - 1;
		var second = 60 - ts.Seconds;
		// The completion callback repeats the expiry steps above for when the limit is reached
		// inside ClockTimeLimit.
		HSDLocalScene.ClockTimeLimit(ItemTimers[index - 1], minute, second, boostItemTotalHours(index), 1.0, () =>
		{
			LssProc.SetGameObjectActive(ItemTimers[index - 1], false);
			scene.GetMainGameData().SetBoostItemFlag(index, false);
			initBoostItemIcon(index);
		 });
	}

	/// <summary>
	/// Hit-tests the boost item window: the 15 item cells report their 1-based cell number, and the
	/// three tabs report 1, 2 or 3. Each hit closes the window after its blink.
	/// </summary>
	public bool MouseProcForBoostItemWindow(Vector3 v)
	{
		for (var i = 0; i < 15; i++) {
			if (SSWindowBoostItem.CheckPointForInput(v, icon_base_names[i])) {
				string[] blinkSprites = new string[] { string.Format("icon_base{0:D2}", i + 1), string.Format("icon_base_{0}", boostItemUseWakuName(i + 1)) };
				LssProc.BlinkSpritesForUI(SSWindowBoostItem, this, blinkSprites, () =>
				{
					LssProc.SetGameObjectActive(SSWindowBoostItem, false);
					OnBoostItemWindowItemCellTapped(i + 1);
				});
				return true;
			}
		}
		if (SSWindowBoostItem.CheckPointForInput(v, "icon_boost_xp")) {
			string[] blinkSprites = new string[] { "icon_base_use_a", "icon_boost_xp", "icon_base01_use", "tab01_parts03" };
			LssProc.BlinkSpritesForUI(SSWindowBoostItem, this, blinkSprites, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, false);
				OnBoostItemWindowTabIconClicked(1);
			});
			return true;
		}
		if (SSWindowBoostItem.CheckPointForInput(v, "icon_boost_coin")) {
			string[] blinkSprites = new string[] { "icon_base_use_b", "icon_boost_coin", "icon_base02_use", "tab02_parts03" };
			LssProc.BlinkSpritesForUI(SSWindowBoostItem, this, blinkSprites, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, false);
				OnBoostItemWindowTabIconClicked(2);
			});
			return true;
		}
		if (SSWindowBoostItem.CheckPointForInput(v, "icon_boost_tresure")) {
			string[] blinkSprites = new string[] { "icon_base_use_c", "icon_boost_tresure", "icon_base03_use", "tab03_parts03" };
			LssProc.BlinkSpritesForUI(SSWindowBoostItem, this, blinkSprites, () =>
			{
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE04);
				LssProc.SetGameObjectActive(SSWindowBoostItem, false);
				OnBoostItemWindowTabIconClicked(3);
			});
			return true;
		}
		return false;
	}

    /// <summary>
    /// InitLoading runs initProc once and drops to None, so loading cannot start twice. The alert
    /// states feed taps to their dialogs, and Playing polls nothing here, so taps reach the window
    /// only through the public MouseProc methods.
    /// </summary>
    protected override void OnPlayerUpdate()
    {
		base.OnPlayerUpdate();
		switch (lState) {
			case LocalState.InitLoading:
				initProc();
				lState = LocalState.None;
				break;
			case LocalState.EquipMaxMsg:
				InputExt.MouseProcessIfDown(Camera.main, EquipMaxAlertWindow.MouseProc);
				break;
			case LocalState.RemainingAmountHPAlert:
				InputExt.MouseProcessIfDown(Camera.main, Win01.MouseProc);
				break;
			case LocalState.Playing:
				break;
		}
    }


	/// <summary>
	/// Shifts two parts' picture areas by the flag: false uses 312 and 0, true uses 248 and 32 for
	/// bt_event and bt_ev_txt respectively.
	/// </summary>
	public static void SetSkitSkipButton(SsSprite Target, bool state)
	{
		Target.SetPictAreaTemporary("bt_event", 1816, 312 + ((state == false) ? 0 : -64));
		Target.SetPictAreaTemporary("bt_ev_txt", 224, 0 + ((state == false) ? 0 : 32));
	}

}
