/*
 * Runs a settings-style menu scene. Awake hides three dialogs and wires the handlers for the
 * global menu bar and for the seven menu buttons. The single state field decides which window gets
 * back-key and mouse input in OnPlayerUpdate. Handlers set it to None while a sprite blinks, to a
 * window's state once that window opens, and back to Playing when it closes. Data migration chains
 * a caution dialog, migrateKey and migrate, then sends the player to the title. The stone-balance
 * request runs only on the first press and is cached through isLatestInfo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

public class OthersMenuScene : HSDLocalScene {

	public SsAnimation Window01OkCancel;
	public SsAnimation Window02OkOnly;

	public CommonFader Fader;
	public LocalAnchorPoints GUIAnchor;
	public OthersMenuRootComponent MenuWindowRoot;
	public SsMainMenu SsGMenu;
	public Window01Component HikitsugiCautionWindow;
	public Window01Component HikitsugiWindow;
	public Window02Component MahousekiKakunin;

	public SsSprite Banner;

	/// <summary>
	/// Passed as the project identifier to each of the three server calls in this class.
	/// </summary>
	private const string HCProjectId = "YOUR_HONEYCOMB_PROJECT_ID";

	/// <summary>
	/// Codes delivered by MenuWindowRoot.OnOtherMenuButtonClicked; the switch matches codes 1
	/// through 7 only, so any other code does nothing.
	/// </summary>
	private const int LinkSettingHelp = 1;
	private const int LinkSettingMedia = 2;
	private const int DataMigrationSetting = 3;
	private const int VolumeSetting = 4;
	private const int PushSetting = 5;
	private const int RulesReadings = 6;
	private const int MahousekiSetting = 7;

	 //btn-07
	private bool isLatestInfo = false;

	/// <summary>
	/// None and FadeIn have no case in OnPlayerUpdate, so while state holds either one no input is
	/// read.
	/// </summary>
	enum LocalState {
		None,
		FadeIn,
		Playing,
		Sound,
		PushSetting,
		HikitsugiCaution,
		Hikitsugi,
		MahousekiKakunin,
	}

	/// <summary>
	/// Starts as None, so input is ignored until the fade-in callback in OnStart sets Playing.
	/// </summary>
	LocalState state;

	protected override SceneNameCode SceneCodeName {
		get {
			return SceneNameCode.OtherMenuScene;
		}
	}

	protected override void OnAwake() {
		base.OnAwake();
		BCGoogleAds.ShowBanner();

        //btn-07
        isLatestInfo = false;

		HikitsugiCautionWindow.gameObject.SetActive(false);
		HikitsugiWindow.gameObject.SetActive(false);
		MahousekiKakunin.gameObject.SetActive(false);

		SsGMenu.SetPartsState(4, false);

		// Codes 1, 2, 3 and 5 each play the same sound, fade out and load a waiting scene for
		// their target; every other code falls through with no effect.
		SsGMenu.OnMenuClicked = delegate(int n) {

			print(n);

			switch(n) {
			case 1: //"街に戻る":
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

				// The fader is re-enabled first because the dialog close handlers deactivate its
				// game object.
				Fader.gameObject.SetActive(true);
				Fader.PlayFadeOut(delegate() {
					
					WaitingScene.LoadWaitSceneForTown();
				});

				break;
			case 2: //"編成":
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

				Fader.gameObject.SetActive(true);
				Fader.PlayFadeOut(delegate() {
					
					WaitingScene.LoadWaitSceneForPrepare();
				});

				break;
			case 3: //"ショップ":
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

				Fader.gameObject.SetActive(true);
				Fader.PlayFadeOut(delegate() {
					
					WaitingScene.LoadWaitSceneForShopMain();
				});
				
				break;
			case 5: //"ダンジョン":
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

				Fader.gameObject.SetActive(true);
				Fader.PlayFadeOut(delegate() {
					
					WaitingScene.LoadWaitSceneForDungeonSelect();
				});
				
				break;
			}
		};

		MenuWindowRoot.OnOtherMenuButtonClicked = delegate(int n) {

			print(n);

			switch(n) {
			case LinkSettingHelp:
				// None blocks input while the button sprite blinks; the blink callback restores
				// Playing after opening the page.
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt01", false, delegate() {

					Application.OpenURL("https://game-studio.example/bravecaravan/app_help/");
					
					state = LocalState.Playing;
				});

				break;
			case LinkSettingMedia:
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt02", false, delegate() {

					Application.OpenURL("https://game-studio.example/bravecaravan/link/");
					
					state = LocalState.Playing;
				});

				break;
			case DataMigrationSetting:
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt03", false, delegate() {

					// The pushed half-black is popped by the cancel handler, or by either button
					// of the final migration window.
					Fader.PushPlayHalfBlack(-550f);
					
					HikitsugiCautionWindow.SetActiveAndStart("これからデータ引き継ぎの\n準備を行います。\n\nOKを押すと引き継ぎに必要な\nIDとPASSが発行されます。\n\n※やめる場合は×ボタンを\n押してください。", delegate() {
					});
					
					state = LocalState.HikitsugiCaution;

					// Handlers are attached after SetActiveAndStart. Submit leaves state at
					// HikitsugiCaution until migrate succeeds and switches it to Hikitsugi.
					HikitsugiCautionWindow.OnSubmitted = delegate() {

						migrateKey();
					};

					HikitsugiCautionWindow.OnCanceled = delegate() {

						Fader.PopPlayHalfBlack();

						Fader.gameObject.SetActive(false);

						state = LocalState.Playing;
					};
				});


				break;
			case VolumeSetting:
				
				// Unlike the other buttons, state is not cleared before this blink, so Playing
				// input stays live until the callback sets None.
				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt04", false, delegate() {

					state = LocalState.None;
			
			
					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);


					MenuWindowRoot.SoundMenu.gameObject.SetActive(true);
				
					Fader.PushPlayHalfBlack(-550f);

					MenuWindowRoot.SoundMenu.StartWindow(delegate() {

						// The close handler is installed only when StartWindow reports the window
						// is ready, together with the switch to Sound.
						MenuWindowRoot.SoundMenu.OnWindowClosed = delegate() {
							
							Fader.PopPlayHalfBlack();

							Fader.gameObject.SetActive(false);

							state = LocalState.Playing;
						};
						
						state = LocalState.Sound;
					});
				});
				
				break;
			case PushSetting:
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt05", false, delegate() {

					state = LocalState.None;

					MenuWindowRoot.PushMenu.gameObject.SetActive(true);

					Fader.PushPlayHalfBlack(-550f);

					MenuWindowRoot.PushMenu.StartWindow(delegate() {
						
						MenuWindowRoot.PushMenu.OnOKButton = delegate() {

							// Registers using the stored push cursor (default 1) and the saved
							// push token, which is empty if none was saved.
							MessagingRegisterServer.Register( PersistentSingleton, BCPPKeys.CheckInt(BCPPKeys.PushCursor, 1), 
                                                              PlayerPrefs.GetString(BCPPKeys.PushToken, string.Empty), "1.2.3");

							Fader.PopPlayHalfBlack();

							Fader.gameObject.SetActive(false);

							state = LocalState.Playing;
						};

						MenuWindowRoot.PushMenu.OnCancelButton = delegate() {

							Fader.PopPlayHalfBlack();

							Fader.gameObject.SetActive(false);

							state = LocalState.Playing;
						};
						
						state = LocalState.PushSetting;
					});
				});
				
				break;
			case RulesReadings:
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt06", false, delegate() {
					
					Application.OpenURL("https://game-studio.example/bravecaravan/rules/");

					 state = LocalState.Playing;
				});
				
				break;
			case MahousekiSetting:
				state = LocalState.None;
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE45);

				LssProc.BlinkSprite(MenuWindowRoot.ThisMainWindowSprite, this, "bt07", false, delegate() {
					state = LocalState.None;

	                //btn-07
	                if (isLatestInfo == false) {

						// On the first press the stock table is fetched, its "item" entry is read
						// into doc and the flag is set before the window shows. Later presses use
						// the cached counts. A failure loads the error scene with sub code 3.
						var cs = new HCObjectsTable();
						cs.CallObjectsTable(this, 
						                    HoneycombEnv.CurrentAccessToken, 
						                    HCProjectId, 
						                    HoneycombEnv.UserAgent, 
						                    HoneycombEnv.AlterMode, 
						                    "BcUserStock",
						                    delegate(JsonData info, Dictionary<string, string> header) {
			
				            doc.ReadUserStockInfo(info["item"]);
							isLatestInfo = true;

							CallStoneInfo();

						}, delegate(string error) {
							
							GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(3), error);
						});



					} else {
                        CallStoneInfo();
                    }
				});
				
				break;

			}
		};
	}

	//btn-07
	private void CallStoneInfo () {

		// The close handler is set before the window starts, so every close restores Playing. This
		// path uses PlayHalfBlack and SetGameObjectActive rather than the push/pop pair.
		MahousekiKakunin.OnWindowClosed = delegate() {
			
			Fader.SetGameObjectActive(false);
			
			MahousekiKakunin.gameObject.SetActive(false);
			
			state = LocalState.Playing;
		};
		
		// The message shows doc.MoneyMahouseki and doc.FreeMahouseki. The start callback darkens
		// the screen, activates the window and routes input to it.
		MahousekiKakunin.SetActiveAndStart(
			"マナストーン（有償）\n" + doc.MoneyMahouseki + "個\n\nマナストーン（無償）\n" + doc.FreeMahouseki + "個", 
			delegate() {
			
			Fader.PlayHalfBlack(-600f);
			
			MahousekiKakunin.gameObject.SetActive(true);
			
			state = LocalState.MahousekiKakunin;
		});
	}

	protected override void OnStart() {
		base.OnStart();

		Fader.PlayFadeIn(delegate() {
			
			state = LocalState.Playing;
		});

		Banner.SetPictAreaTemporary("title", 0, 192);
	}

	protected override void OnPlayerUpdate() {
		base.OnPlayerUpdate();

		// Each branch checks the back key first and skips mouse handling that frame when it fires.
		switch(state) {
		case LocalState.Playing:

			// Back from the main state matches menu code 1: it plays the same sound, fades out and
			// loads the town waiting scene.
			if (InputExt.IfBackKeyProcess()) {
				AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE46);

				Fader.gameObject.SetActive(true);
				SsGMenu.SetPartsState(1, false);
				Fader.PlayFadeOut(delegate() {

					WaitingScene.LoadWaitSceneForTown();
				});
			
				break;
			}

			// Mouse input is offered to the menu window first and then to the global menu bar, in
			// that order.
			InputExt.MouseProcessIfDownChain(Camera.main, MenuWindowRoot.MouseProc, SsGMenu.MouseProc);

			break;

		case LocalState.Sound:

			if (InputExt.IfBackKeyProcess()) {
				MenuWindowRoot.SoundMenu.BackKeyProcess();

				break;
			}

			InputExt.MouseProcessIfDown(Camera.main, MenuWindowRoot.SoundMenu.MouseProc);
			
			break;

		case LocalState.PushSetting:
			
			if (InputExt.IfBackKeyProcess()) {
				MenuWindowRoot.PushMenu.BackKeyProcess();

				break;
			}

			InputExt.MouseProcessIfDown(Camera.main, MenuWindowRoot.PushMenu.MouseProc);
			
			break;
		case LocalState.HikitsugiCaution:

			if (InputExt.IfBackKeyProcess()) {
				HikitsugiCautionWindow.BackKeyProcess();

				break;
			}

			InputExt.MouseProcessIfDown(Camera.main, HikitsugiCautionWindow.MouseProc);
			
			break;
		case LocalState.Hikitsugi:

			if (InputExt.IfBackKeyProcess()) {
				HikitsugiWindow.BackKeyProcess();

				break;
			}

			InputExt.MouseProcessIfDown(Camera.main, HikitsugiWindow.MouseProc);
			
			break;
		case LocalState.MahousekiKakunin:

			if (InputExt.IfBackKeyProcess()) {
				MahousekiKakunin.BackKeyProcess();
				
				break;
			}
			
			InputExt.MouseProcessIfDown(Camera.main, MahousekiKakunin.MouseProc);
			
			break;
		}
	}

	void migrateKey() {
		
		// The same loaded token set is passed on to migrate, so both requests use identical
		// tokens.
		AccessToken tokenSet = new AccessToken();
		tokenSet.LoadTokens();
		
		var cs = new HCMigrateKey();
		cs.CallMigrateKey(this, 
		                  tokenSet,
		                  HCProjectId,
		                  HoneycombEnv.UserAgent, 
		                  HoneycombEnv.AlterMode,
		                  delegate (JsonData info, Dictionary<string, string> header) {
			
			Debug.LogWarning(header["DATE"]);

			// Without a "key" field the callback ends here; state stays HikitsugiCaution and the
			// half-black stays pushed.
			if (info.ContainsKey("key")) {
				
				string us =  PlayerPrefs.GetString(BCPPKeys.Secret, string.Empty);
				
				migrate(tokenSet, info["key"].ToString(), us);
			}
			
		}, delegate(string error) {
			
			GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(1), error);

		});
		
	}
	
	void migrate(AccessToken tokenSet, string key, string us) {
		
		// The code is the SHA-512 hex digest of the SHA-256 hex digest of the stored secret,
		// concatenated with the server key.
		string code = HCMigrate.CalcSHA512HexDigest(HCMigrate.CalcSHA256HexDigest(us) + key);
		
		var cs = new HCMigrate();
		cs.CallMigrate(this, 
		               tokenSet,
		               HCProjectId,
		               HoneycombEnv.UserAgent, 
		               HoneycombEnv.AlterMode,
		               code,
		               delegate (JsonData info, Dictionary<string, string> header) {
			
			Debug.LogWarning(header["DATE"]);
			
			if (info.ContainsKey("migrate_code")) {
				
				string mk = info["migrate_code"].ToString();
				// Saves the returned code and today's date as an eight-digit year-month-day
				// string.
				PlayerPrefs.SetString(BCPPKeys.MigrateCode, mk);
				PlayerPrefs.SetString(BCPPKeys.MigratedFlag, DateTime.Now.ToString("yyyyMMdd"));
				
				
				
				// Hikitsugi routes input to HikitsugiWindow, which shows the stored contact id as
				// ID and the returned code as PASS.
				state = LocalState.Hikitsugi;
				string cid = PlayerPrefs.GetString(BCPPKeys.ContactId, string.Empty);
				HikitsugiWindow.SetActiveAndStartWithSSA(Window02OkOnly, 
				                                         "IDとPASSを発行しました\n(有効期間は14日です)" + "\n\nID: " + 
				                                         cid + "\nPASS: " + mk + 
				                                         "\n\n※IDとPASSをメモして第三者に\n知られないようにしてください。", 
				                                         delegate() {});
				// Both buttons behave the same way: they pop the half-black, hide the fader and
				// leave for the title through the loading scene.
				HikitsugiWindow.OnSubmitted = delegate() {
					
					Fader.PopPlayHalfBlack();
					
					Fader.gameObject.SetActive(false);

					// NextSceneName is set before the loading scene loads, with the title scene
					// name as the target.
					WaitingScene.NextSceneName = ScenesDefinition.SceneTitleName;
					LoadLevel(ScenesDefinition.SceneLoadingName);
				};
				HikitsugiWindow.OnCanceled = delegate() {
					
					Fader.PopPlayHalfBlack();
					
					Fader.gameObject.SetActive(false);

					WaitingScene.NextSceneName = ScenesDefinition.SceneTitleName;
					LoadLevel(ScenesDefinition.SceneLoadingName);
				};
				
			}
			
		}, delegate(string error) {
			
			GlobalErrorScene.LoadErrorScene(CreateSubSceneCode(2), error);
			
		});
	}

	#region Unity Events
	protected override void OnChangeFocus(bool focusStatus) {
		base.OnChangeFocus(focusStatus);
		
		// Set on every focus change, whether focus is gained or lost.
		ForcusComesBack = true;
	}
	#endregion
}
