/*
 * Shows a shop character's detail screen and runs the hire flow as a state machine. OpenDetail
 * fills stats, skill icons and balloon texts; the return button shows the pre-hire balloon, whose
 * close opens the buy dialog; a purchase goes to the server, then the join effect plays, a tap
 * shows the post-hire balloon, and its close plays the parts out and raises KanyuKanryo and
 * OnDetailPartsExited. MouseProc and BackKeyProcess act only on the current state, which is None
 * while animations run, so input waits until a callback sets the next state.
 */
using System;

public class BuyCharaDetailComponent : LocalMono {
	public SsSprite CharaName;
	public SsSprite CharaStatus;
	public SsSprite CharaMaxLabel;
	public UnityEngine.GameObject DetailCharaName;
	public UnityEngine.TextMesh CharaNameText;
	public SsSprite CharaMain;
	public SsSprite CharaJoinEffect;
	public SsSprite Skill8;
	public SsSprite ReturnButton;
	public SsSprite BackButton;
	public WindowsCharaGetDialogComponent CharaGetDialog;
	public BalloonWindowComponent BalloonWindow;

	public Window02Component CanNotKanyu;

	public PassiveSkillRootComponent PassiveDetail;

	public ShopCharListSetComponent ParentObject;

	/// <summary>
	/// Raised when the post-hire balloon closes, just after the parts start playing out.
	/// </summary>
	public System.Action KanyuKanryo = () => { };
	/// <summary>
	/// Raised after the detail parts finish their reverse animation, from both the back path and
	/// the post-hire path.
	/// </summary>
	public System.Action OnDetailPartsExited = () => { };

	private HSDLocalDocuments doc;
	private CharaPersonalMaster.PersonalEntry charaPersonalEnt;

	/// <summary>
	/// None has no case in MouseProc or BackKeyProcess, so it blocks input while a transition
	/// plays.
	/// </summary>
	enum LocalState {
		None,
		DisplayDetail,
		PassiveSkillDetail,
		PreMessaging,
		BuyDialog,
		CanNotKanyuDialog,
		WaitForJoinEffect,
		PostMessaging
	}

	LocalState state;

	enum CharacterParameterMode {
		None,
		LV1,
		LV40,
	}

	CharacterParameterMode cParaMode;

	CharactorMaster.CharLevelUpTableEntry cdat;

	int charaId;

	BaloonData preText;
	BaloonData postText;

	protected override void OnStart() {
		base.OnStart();
		CommonButtonText01Functions.SetSurfaceInvite(ReturnButton);
		LssProc.SetGameObjectsActive(
	false,
	CharaName,
	CharaStatus,
	CharaMaxLabel,
	CharaMain,
	Skill8,
	ReturnButton,
	CharaJoinEffect);
		DetailCharaName.SetActive(false);
		state = LocalState.None;
	}

	public void OpenDetail(
	HSDLocalDocuments docForJoin,
	CharaPersonalMaster.PersonalEntry dat,
	UnityEngine.Texture tex
	) {
		state = LocalState.DisplayDetail;
		doc = docForJoin;
		charaPersonalEnt = dat;
		// Each opening starts on level 1 stats; the label toggles to level 40 later.
		cParaMode = CharacterParameterMode.LV1;
		charaId = dat.CharaId;
		CharaNameText.text = dat.CharaName;

		// cdat must be reloaded after every mode change, since the stats shown come from it.
		cdat = CharactorMaster.GetEntry(charaId, GetCharacterLevelForDetail());
		CharaMaxLabel.SetPictAreaTemporary("part 1", 664, 352);

		ResultAbilityRoot.SetPlusSignVisibleProc(CharaStatus, false);
		ResultAbilityRoot.SetAttackProc(CharaStatus, cdat.BaseStrength);
		ResultAbilityRoot.SetDefenceProc(CharaStatus, cdat.BaseDefence);
		ResultAbilityRoot.SetMaxHPProc(CharaStatus, cdat.MaxHP);

		CharaGetDialog.SetDialogText(dat);


		// Skill icon i goes to sprite part "part i+1"; with three skills, parts 1 to 3 get icons
		// and parts 4 to 8 are not touched here.
		for (int i = 0; i < doc.GetAllAwakeSkillIds(charaId).Length; i++) {
			string path = PassiveSkillIcons.GetIconPath(doc.GetAllAwakeSkillIds(charaId)[i]);
			var picIdx = i + 1;
			var partName = "part " + picIdx;
			Skill8.SetNewTexture(partName, UnityEngine.Resources.Load<UnityEngine.Texture2D>(path));
		}

		// 吹き出しの文章。

		preText =
		new BaloonData(
		SkitScenarioMaster.GetScenarioForChara(
			dat.CharaId,
			SkitScenarioMaster.CharaScenarioType.OnInivtation));
		postText =
		new BaloonData(
		SkitScenarioMaster.GetScenarioForChara(
			dat.CharaId,
			SkitScenarioMaster.CharaScenarioType.OnInvited));


		LssProc.SetGameObjectsActive(
	true,
	CharaName,
	CharaStatus,
	CharaMaxLabel,
	CharaMain,
	Skill8,
	ReturnButton);
		DetailCharaName.SetActive(true);
		// The texture passed in is used both for the main sprite and for the "ch" part of the join
		// effect played after hiring.
		CharaMain.SetTextureToAllMaterial(tex);
		CharaJoinEffect.SetNewTexture("ch", tex);
		LssProc.PlayForward(CharaName, CharaStatus, CharaMaxLabel, CharaMain, Skill8, ReturnButton);

		// BackButton's Z goes back to -500 here and whenever a fader layer is popped; each overlay
		// moves it to another depth when it pushes one.
		Ext.SetLocalPositionZ(BackButton, -500f);
	}

	/// <summary>
	/// Runs after a successful exchange; the join effect plays once the buy dialog has closed, and
	/// only when the effect ends does state become WaitForJoinEffect, so the next tap can continue.
	/// </summary>
	void procAfterJoin() {
		state = LocalState.None;
		CharaGetDialog.CloseDialog(() => {
			LssProc.SetGameObjectActive(CharaJoinEffect, true);
			CharaJoinEffect.AnimationFinished = sss => {
				LssProc.ReleaseOnfinished(CharaJoinEffect);
				state = LocalState.WaitForJoinEffect;
			};
			LssProc.PlayForward(CharaJoinEffect);
		});



	}

	/// <summary>
	/// States not listed, including the balloon and join states, ignore the back key.
	/// </summary>
	public void BackKeyProcess() {
		switch (state) {
		case LocalState.DisplayDetail:
			backProcess();
			break;
		case LocalState.PassiveSkillDetail:
			closePassiveDetail();
			break;
		case LocalState.CanNotKanyuDialog:
			CanNotKanyu.BackKeyProcess();
			break;
		case LocalState.BuyDialog:
			closeCharGetDialogProcess();
			break;
		}

	}

	/// <summary>
	/// After the button blinks the parts play in reverse; hiding them and raising
	/// OnDetailPartsExited wait for CharaMain's animation to end.
	/// </summary>
	private void backProcess() {
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
		LssProc.BlinkSprite(
	BackButton, this, string.Empty, false, () => {
		CharaMain.AnimationFinished = sss => {
			LssProc.ReleaseOnfinished(CharaMain);
			LssProc.SetGameObjectsActive(
				 false,
				 CharaName,
				 CharaStatus,
				 CharaMaxLabel,
				 CharaMain,
				 Skill8,
				 ReturnButton);
			DetailCharaName.SetActive(false);
			OnDetailPartsExited();
		};
		LssProc.PlayReverse(CharaName, CharaStatus, CharaMaxLabel, CharaMain, Skill8, ReturnButton);
	}
	);

	}

	/// <summary>
	/// Pops the fader layer pushed by OpenPassiveSkillDetail and restores the back button depth
	/// before input returns to DisplayDetail.
	/// </summary>
	private void closePassiveDetail() {
		PassiveDetail.CloseWindow(
			   () => {
				   AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				   PassiveDetail.gameObject.SetActive(false);
				   ParentObject.Fader.PopPlayHalfBlack();
				   Ext.SetLocalPositionZ(BackButton, -500f);
				   state = LocalState.DisplayDetail;
			   });
	}

	/// <summary>
	/// State is None during the blink and close animations, then back to DisplayDetail; the fader
	/// pop pairs with the push made when the balloon opened the dialog.
	/// </summary>
	void closeCharGetDialogProcess() {
		var window = CharaGetDialog.MainWindow;
		state = LocalState.None;
		LssProc.BlinkSprite(window, this, "bt_close_on", false, () => {
			CharaGetDialog.CloseDialog(() => {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE02);
				ParentObject.Fader.PopPlayHalfBlack();
				Ext.SetLocalPositionZ(BackButton, -500f);
				state = LocalState.DisplayDetail;
			});
		});
	}

	/// <summary>
	/// Takes a pointer position and returns true only from the branches that return explicitly; the
	/// BuyDialog, CanNotKanyuDialog and WaitForJoinEffect cases always end in false.
	/// </summary>
	public bool MouseProc(UnityEngine.Vector3 pos) {
		switch (state) {
		case LocalState.DisplayDetail:
			// キャラ戻るボタンがクリックされた
			if (BackButton.CheckPointForInput(pos)) {
				backProcess();
				return true;
			}

			if (ReturnButton.CheckPointForInput(pos)) {
				// Input stays blocked until the balloon has opened and set PreMessaging.
				state = LocalState.None;
				LssProc.BlinkSprite(
				ReturnButton, this, string.Empty, false, () => {
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

					// Set before opening, since the balloon's close handler is shared with the
					// post-hire path.
					BalloonWindow.OnBalloonClosed = () => {
						state = LocalState.BuyDialog;
						Ext.SetLocalPositionZ(BackButton, -80f);
						// This fader layer is popped when the dialog is closed or when the join
						// effect is tapped.
						ParentObject.Fader.PushPlayHalfBlack(-115f);
						CharaGetDialog.OpenDialog();
					};

					BalloonWindow.OpenDialog(preText, () => {
						state = LocalState.PreMessaging;
					});

				}
				);
				return true;
			}

			if (CharaMaxLabel.CheckPointForInput(pos)) {

				// The label toggles between level 1 and level 40; each switch changes the label's
				// picture area and reloads cdat for the new level before redrawing the stats.
				if (cParaMode == CharacterParameterMode.LV1) {
					LssProc.BlinkSprite(CharaMaxLabel, this, null, false, () => {
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						// LV40表記へ
						cParaMode = CharacterParameterMode.LV40;
						CharaMaxLabel.SetPictAreaTemporary("part 1", 664, 384);
						cdat = CharactorMaster.GetEntry(charaId, GetCharacterLevelForDetail());
						ResultAbilityRoot.SetPlusSignVisibleProc(CharaStatus, false);
						ResultAbilityRoot.SetAttackProc(CharaStatus, cdat.BaseStrength);
						ResultAbilityRoot.SetDefenceProc(CharaStatus, cdat.BaseDefence);
						ResultAbilityRoot.SetMaxHPProc(CharaStatus, cdat.MaxHP);

					});


				} else if (cParaMode == CharacterParameterMode.LV40) {
					LssProc.BlinkSprite(CharaMaxLabel, this, null, false, () => {
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						// LV1表記へ
						cParaMode = CharacterParameterMode.LV1;
						CharaMaxLabel.SetPictAreaTemporary("part 1", 664, 352);
						cdat = CharactorMaster.GetEntry(charaId, GetCharacterLevelForDetail());
						ResultAbilityRoot.SetPlusSignVisibleProc(CharaStatus, false);
						ResultAbilityRoot.SetAttackProc(CharaStatus, cdat.BaseStrength);
						ResultAbilityRoot.SetDefenceProc(CharaStatus, cdat.BaseDefence);
						ResultAbilityRoot.SetMaxHPProc(CharaStatus, cdat.MaxHP);

					});
				}
				return true;
			}

			// Parts 1 to 8 map to skill indexes 0 to 7, matching the icon order set in OpenDetail.
			if (Skill8.CheckPointForInput(pos, "part 1")) {
				state = LocalState.None;
				selectedPassiveSkill(0);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 2")) {
				state = LocalState.None;
				selectedPassiveSkill(1);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 3")) {
				state = LocalState.None;
				selectedPassiveSkill(2);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 4")) {
				state = LocalState.None;
				selectedPassiveSkill(3);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 5")) {
				state = LocalState.None;
				selectedPassiveSkill(4);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 6")) {
				state = LocalState.None;
				selectedPassiveSkill(5);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 7")) {
				state = LocalState.None;
				selectedPassiveSkill(6);
				return true;
			}
			if (Skill8.CheckPointForInput(pos, "part 8")) {
				state = LocalState.None;
				selectedPassiveSkill(7);
				return true;
			}
			break;
		case LocalState.PassiveSkillDetail:
			if (InputExt.InputAnyFirstDown()) {
				closePassiveDetail();
				return true;
			}
			break;
		// Both balloon states pass any first press to the balloon, which pages or closes it.
		case LocalState.PreMessaging:
			if (InputExt.InputAnyFirstDown()) {

				BalloonWindow.OnClick();
				return true;
			}
			break;

		case LocalState.PostMessaging:
			if (InputExt.InputAnyFirstDown()) {
				BalloonWindow.OnClick();
				return true;
			}
			break;


		case LocalState.BuyDialog:
			var dc = CharaGetDialog.MainWindow;
			// "bt_buy_r" sends an "items" exchange after the special cost check; "bt_buy_l" sends
			// a "stone" exchange after comparing Mahouseki with the stone price.
			if (dc.CheckPointForInput(pos, "bt_buy_r")) {

				state = LocalState.None;
				LssProc.BlinkSprite(dc, this, "bt_buy_r", false, () => {
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
				});

				// On success the server result is added to the documents before the join effect
				// starts; a failure loads the error scene with a code naming the path.
				if (ComsumableItemMaster.CanUseSpecialsCost(charaPersonalEnt.RelatedShopData.SpecialInfo, doc)) {
					var h = new HCObjectsExchange();
					h.ExchangeChara(this, ShopEntriesMaster.GetCharaShopId(charaId), "items", (res, txt) => {

						UA.CustomForFlag("CharaShop", "ExchangeCharaByMedal", charaId.ToString());

						doc.AddOnJoin(res);
						procAfterJoin();

					}, e => {
						GlobalErrorScene.LoadErrorScene(
							SceneNameCode.BuyCharaDetailComponentMedal, e);
					});


				} else {

					LssProc.BlinkSprite(dc, this, "bt_buy_r", false, () => {
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
					});
					// Closing the shortage window pops the fader pushed at -180 and returns to
					// BuyDialog.
					CanNotKanyu.OnWindowCloseClicked = () => {
						ParentObject.Fader.PopPlayHalfBlack();
						state = LocalState.BuyDialog;
					};
					CanNotKanyu.SetActiveAndStart("メダルが足りません", () => {
						ParentObject.Fader.PushPlayHalfBlack(-180);
						state = LocalState.CanNotKanyuDialog;
					});
				}


			} else
				if (dc.CheckPointForInput(pos, "bt_buy_l")) {
					state = LocalState.None;

					// Equality counts as enough: with 300 stones and a price of 300 the exchange
					// is sent.
					if (doc.Mahouseki >= charaPersonalEnt.RelatedShopData.StonePrice) {
						LssProc.BlinkSprite(dc, this, "bt_buy_l", false, () => {
							AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						});

						var h = new HCObjectsExchange();
						h.ExchangeChara(this, ShopEntriesMaster.GetCharaShopId(charaId), "stone", (res, txt) => {
							UA.CustomForFlag("CharaShop", "ExchangeCharaByStone", charaId.ToString());

							doc.AddOnJoin(res);
							procAfterJoin();
						}, e => {

							GlobalErrorScene.LoadErrorScene(
								SceneNameCode.BuyCharaDetailComponentStone, e);
						});

					} else {

						LssProc.BlinkSprite(dc, this, "bt_buy_l", false, () => {
							AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
						});
						CanNotKanyu.OnWindowCloseClicked = () => {
							ParentObject.Fader.PopPlayHalfBlack();
							state = LocalState.BuyDialog;
						};
						CanNotKanyu.SetActiveAndStart("マナストーンが不足しています", () => {
							ParentObject.Fader.PushPlayHalfBlack(-180);
							state = LocalState.CanNotKanyuDialog;
						});
					}
				} else
					if (dc.CheckPointForInput(pos, "bt_close")) {
						closeCharGetDialogProcess();
					}


			break;



		case LocalState.CanNotKanyuDialog:
			// The shortage window handles its own clicks while it is up.
			InputExt.MouseProcessIfDown(UnityEngine.Camera.main, CanNotKanyu.MouseProc);
			break;

		case LocalState.WaitForJoinEffect:
			state = LocalState.None;
			if (InputExt.InputAnyFirstDown()) {
				LssProc.SetGameObjectActive(CharaJoinEffect, false);
				ParentObject.Fader.PopPlayHalfBlack();

				// The fader pushed for the buy dialog is popped first; the post-hire balloon then
				// opens, and its close plays the parts out, raising KanyuKanryo at once and
				// OnDetailPartsExited when CharaMain's animation ends.
				BalloonWindow.OpenDialog(postText, () => {

					BalloonWindow.OnBalloonClosed = () => {

						CharaMain.AnimationFinished = (ss) => {
							LssProc.ReleaseOnfinished(CharaMain);
							LssProc.SetGameObjectsActive(
					false,
					CharaName,
					CharaStatus,
					CharaMaxLabel,
					CharaMain,
					Skill8,
					ReturnButton);
							OnDetailPartsExited();
						};

						LssProc.PlayReverse(CharaName, CharaStatus, CharaMaxLabel, CharaMain, Skill8, ReturnButton);
						KanyuKanryo();
						DetailCharaName.SetActive(false);
					};

					state = LocalState.PostMessaging;
				});

			}
			break;
		}
		return false;
	}

	/// <summary>
	/// i indexes the awake skill ids; the detail window opens after that icon's blink.
	/// </summary>
	private void selectedPassiveSkill(int i) {
		PassiveDetail.SelectedPassiveSkill = doc.GetAllAwakeSkillIds(charaId)[i];
		LssProc.BlinkSprite(
			Skill8, this, "part " + (i + 1), false, () => {
				OpenPassiveSkillDetail();
			});
	}

	/// <summary>
	/// Pushes a fader layer at -350 and moves the back button to -330; closePassiveDetail undoes
	/// both.
	/// </summary>
	private void OpenPassiveSkillDetail() {
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);

		Ext.SetLocalPositionZ(BackButton, -330f);
		ParentObject.Fader.PushPlayHalfBlack(-350f);

		state = LocalState.None;
		PassiveDetail.gameObject.SetActive(true);
		PassiveDetail.StartWindow(() => {
			state = LocalState.PassiveSkillDetail;
		});
	}

	/// <summary>
	/// 画面に表示する能力値のレベルを表す、
	/// レベル1 かレベル40 かを取得する
	/// </summary>
	/// <returns></returns>
	private int GetCharacterLevelForDetail() {
		// Any other mode falls back to level 1.
		switch (cParaMode) {
		case CharacterParameterMode.LV1:
			return 1;
		case CharacterParameterMode.LV40:
			return 40;
		default:
			return 1;
		}
	}
}
