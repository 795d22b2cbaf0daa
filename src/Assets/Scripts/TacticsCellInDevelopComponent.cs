/*
 * Drives the detail panel for the tactic now in development: it shows its cost, level and reward
 * and counts down to the finish time stored in the scene's local documents. The player can finish
 * early by paying mana stones, or claim the result once time is up. DisplayTacticsInDevelopment
 * must run first, because it stores the scene and enters the Displaying state that OnFrame, called
 * each frame by the owner, dispatches on. Tapping the complete button or the reward icon blinks
 * that part and opens Win01 or Win02, whose callbacks return lState to Displaying. Confirming
 * sends a finish request whose response updates local data, balloons and the tactics list.
 */
using UnityEngine;
using System;

public class TacticsCellInDevelopComponent : LocalMono
{
	public Window01Component Win01;
	public Window02Component Win02;
	
	public SsSprite MainSprite;
	public TextMesh TitleText;
	public SsSprite RewardIcon;
	public TextMesh DescriptionText;
	public SsSprite BaloonInDevelop;
	public SsSprite BaloonComplete;
	
	public TacticsListSetComponent TacticsSet;
	
	public StatusParamsComponent StatusParameters;
	
	/// <summary>
	/// Selects which input OnFrame listens to; None and Closing ignore all input, which blocks taps
	/// while a part is blinking.
	/// </summary>
	enum LocalState { PushTutorial, None, Closing, Displaying, Comfirm, Win02Playing }
	LocalState        lState = LocalState.None;
	
	HSDLocalScene scene = null;
	
	/// <summary>
	/// Public flag raised in each window's start callback and cleared in its close callbacks.
	/// </summary>
	public bool SomeWindowOpened = false;
	
	public SsSprite BalloonWaitingDevInCaravan;
	public SsSprite BalloonInDevInCaravan;
	public SsSprite BalloonCompDevInCaravan;
	
	/// <summary>
	/// True once the stored finish time has passed; it stops the countdown and decides whether
	/// completing costs stones.
	/// </summary>
	bool completedDevelop = false;
	
	protected override void OnStart ()
	{
		base.OnStart ();
		lState = LocalState.Closing;
	}
	
	/// <summary>
	/// PushTutorial keeps the countdown running behind the dialog, while Comfirm and Win02Playing
	/// only forward the back key and taps to the open window. The back key takes priority and ends
	/// the frame.
	/// </summary>
	public void OnFrame()
	{

		switch(lState)
		{
		case LocalState.Displaying:
			clockTimerWithStoneDisplay();
			
			if(InputExt.MouseProcessIfDown(Camera.main, this.MainSprite.CheckProcForPart("bt_comp")))
			{
				this.processCompleteDevelopment();
			}
			else if(InputExt.MouseProcessIfDown(Camera.main, this.MainSprite.CheckProcForPart("reward_icon")))
			{
				this.processOnRewardButton();
			}
			break;
		case LocalState.PushTutorial:
			this.clockTimerWithStoneDisplay();
			if(InputExt.IfBackKeyProcess())
			{
				this.Win01.BackKeyProcess();
				return;
			}
			InputExt.MouseProcessIfDown(Camera.main, this.Win01.MouseProc);
			break;
		case LocalState.Comfirm:
			if(InputExt.IfBackKeyProcess())
			{
				this.Win01.BackKeyProcess();
				return;
			}
			InputExt.MouseProcessIfDown(Camera.main, this.Win01.MouseProc);
			break;
		case LocalState.Win02Playing:
			if(InputExt.IfBackKeyProcess())
			{
				this.Win02.BackKeyProcess();
				return;
			}
			InputExt.MouseProcessIfDown(Camera.main, this.Win02.MouseProc);
			break;
		}
		
	}
	

	
	/// <summary>
	/// Stones are quoted from the minutes left, rounded up: 125 seconds left gives ceil(125/60) = 3
	/// minutes and so 3 stones. Submitting asks the server to force completion only when the timer
	/// has not already run out.
	/// </summary>
	void processCompleteDevelopment()
	{
		// Blocks further taps until the blink finishes and the dialog is up.
		lState = LocalState.None;
		
		string[] partsName = new string[]{"bt_comp", "ms_num_100", "ms_num_10", "ms_num_1"};
		
		LssProc.BlinkSpritesForUI(this.MainSprite, this, partsName, ()=>
		{
			
			this.Win01.OnCanceled = delegate
			{
				SomeWindowOpened = false;
				lState = LocalState.Displaying;
			};
			
			this.Win01.OnSubmitted = delegate
			{
				processOnOkButton(! completedDevelop);
				SomeWindowOpened = false;
				lState = LocalState.Displaying;
			};
			
			{
				HSDLocalDocuments ld = scene.GetLocalDocuments();
				
				double remainingTimeToSec = UnixEpochTimeLogic.CalcDiffSec(ld.TacticsDevelopFinish, DateTime.UtcNow);
				
				
				int amountOfStone = amountOfStoneForForceComplete(Math.Ceiling(remainingTimeToSec / 60));
				
				string message = null;
				
				if(completedDevelop)
				{
					message = "開発を完了させますか？";
				}
				else
				{
					message = string.Format("{0}マナストーンを支払って\n開発をすぐに完了させますか？", amountOfStone);
				}
				
				this.Win01.SetActiveAndStart(
												 message,
												 ()=>{
														AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
														SomeWindowOpened = true;
														lState = LocalState.Comfirm;
												 }
												);
			}
			
		});
	}
	
	/// <summary>
	/// Looks up the reward by the name of the tactic in development; with an empty reward name the
	/// tap does nothing and the state stays Displaying.
	/// </summary>
	void processOnRewardButton()
	{
		string cName = scene.GetLocalDocuments().InDevelopTacticsName;
		TacticsEntriesMaster.TacticsEntry cEnt = TacticsEntriesMaster.TheInstance.SearchTacticsEntry(cName);
		
		if(cEnt.RewardName == string.Empty)
		{
			return;
		}
		
		lState = LocalState.None;
		
		LssProc.BlinkSprite(this.MainSprite, this, "reward_icon", false, ()=>
		{
			this.Win02.OnWindowCloseClicked = delegate
			{
				SomeWindowOpened = false;
				lState = LocalState.Displaying;
			};
			
			{
				this.Win02.SetActiveAndStart(
												 string.Format("{0}", cEnt.RewardText),
												 ()=>{
														AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
														SomeWindowOpened = true;
														lState = LocalState.Win02Playing;
												 }
												);
			}
			
		});
	}
	
	/// <summary>
	/// Any info.ri other than not_enough_stone or developing is handled as success. On success it
	/// logs analytics, cancels local notification 1, hides the panel, flags the tactic developed
	/// and loads stock from the response. It then refreshes the coin and stone UI, the caravan
	/// balloons and the list. A failed request leaves this scene for the error scene.
	/// </summary>
	void processOnOkButton(bool forceComplete)
	{
		HCObjectsExchange objsEx = new HCObjectsExchange();
		
		objsEx.FinishTactics(this,forceComplete,
		                     (bo, he)=>
		                     {
									var ri = JsonDataExt.GetString(bo, "info", "ri");
									string message = "現在は開発ができません。";
									
									if(ri == "not_enough_stone")
									{
										message = "マナストーンが足りません。";
										this.processSomeErrorOccured(message);
									}
									else if(ri == "developing")
									{
										message = "開発が完了していません。";
										this.processSomeErrorOccured(message);
									}
									else
									{
										string devId = JsonDataExt.GetString(bo, "info", "devid");
										// A missing id is logged as an empty string rather than
										// null.
										if(devId == null)
										{
											devId = string.Empty;
										}
										
										int consumed = JsonDataExt.GetInt(bo, 0, "info", "consumed");
										if(forceComplete)
										{
											UA.CustomForValue("DevelopCaravanFinishForce", devId, consumed);
										}
										else
										{
											UA.CustomForFlag("DevelopCaravanFinishTime", "FinishTime", devId);
										}
										
										LocalNotificationBridge.CancelNotification(1);
										this.SetGameObjectActive(false);
										
										HSDLocalDocuments lDoc = scene.GetLocalDocuments();
										
										TacticsEntriesMaster.TheInstance.ChangeIsDevelopFlagToTrue(lDoc.InDevelopTacticsName);
										
										lDoc.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(bo)));
										
										CaravanScene.SetUICoinAndStoneAfterSomeAction(this.StatusParameters, this.scene);
										
										setTacticsDevBalloonVisible();
									
										TacticsSet.backProcessNotInDevelop();
									}
		                     }, (err)=>
		                     {
									GlobalErrorScene.LoadErrorScene(SceneNameCode.CaravanScene, err);
		                     });
	}
	
	/// <summary>
	/// Shows a server refusal in Win02 and returns to Displaying once the window is closed.
	/// </summary>
	void processSomeErrorOccured(string text)
	{
		Win02.OnWindowClosed = delegate
		{
			SomeWindowOpened = false;
			lState = LocalState.Displaying;
		};
		
		this.Win02.SetActiveAndStart(
										 text,
										 ()=>{
												SomeWindowOpened = true;
												lState = LocalState.Win02Playing;
										 }
										);
	}
	
	/// <summary>
	/// The finish has passed when the seconds from now to the stored finish time are negative. A
	/// completed tactic shows zero time and zero stones at once; otherwise the next OnFrame
	/// countdown fills in the numbers. The push-notification question is asked only while its
	/// PlayerPrefs flag is still 0.
	/// </summary>
	public void DisplayTacticsInDevelopment(TacticsEntriesMaster.TacticsEntry ent, HSDLocalScene sce)
	{
		scene = sce;
		
		lState = LocalState.Displaying;
		
		HSDLocalDocuments localDocs = sce.GetLocalDocuments();
		
		completedDevelop = UnixEpochTimeLogic.CalcDiffSec(localDocs.TacticsDevelopFinish, System.DateTime.UtcNow) < 0;
		switchBaloonDisplay(completedDevelop);
		
		TitleText.text = ent.TacticsName;
		DescriptionText.text = ent.Description;
		
		setCoin(ent.CostCoin);
		setCaravanLevel(ent.CaravanLevel);
		
		MainSprite.SetForceVisible("reward_icon", ent.RewardId != string.Empty);
		
		RewardIcon.SetGameObjectActive(ent.RewardId != string.Empty && ! ent.IsDeveloped);
		
		// Here the complete button always uses this picture area and the stone digits are shown,
		// unlike undeveloped list rows.
		MainSprite.SetPictAreaTemporary("bt_comp",  168, 792);
		setMahousekiVisible(true);
		
		//残り何分に反映
		if(completedDevelop)
		{
			setTimeDisplayForRemainingTime(0);
			setMahousekiForRemainingTime(0);
		}
		
		setTouchGuide();
		
		if(PlayerPrefs.GetInt(BCPPKeys.CaravanDevelopPushTutorial,0) == 0)
		{
			this.processForCaravanDevelopPushTutorial();
		}
	}
	
	/// <summary>
	/// Either answer sets the tutorial flag so the question is not asked again. Declining also
	/// stores cursor 0 and cancels local notification 1; accepting stores cursor 1.
	/// </summary>
	void processForCaravanDevelopPushTutorial()
	{
		this.lState = LocalState.None;
	                                         
		this.Win01.OnCanceled = delegate
		{
			PlayerPrefs.SetInt(BCPPKeys.LocalNotificationCursor, 0);
			PlayerPrefs.SetInt(BCPPKeys.CaravanDevelopPushTutorial, 1);
			PlayerPrefs.Save();
			LocalNotificationBridge.CancelNotification(1);
			
			this.SomeWindowOpened = false;
			this.lState = LocalState.Displaying;
			
		};
		
		this.Win01.OnSubmitted = delegate
		{
			PlayerPrefs.SetInt(BCPPKeys.LocalNotificationCursor, 1);
			PlayerPrefs.SetInt(BCPPKeys.CaravanDevelopPushTutorial, 1);
			PlayerPrefs.Save();
			
			this.SomeWindowOpened = false;
			this.lState = LocalState.Displaying;
			
		};
		
		string message = "キャラバン開発の\n完了を通知しますか？\n（「その他」の「通知設定」で\nいつでも変更が可能です）";
		Win01.SetActiveAndStart(
			                    message,
			                    ()=>{
										this.SomeWindowOpened = true;
			                    		this.lState = LocalState.PushTutorial;
			                    });
		
	}
	
	GameObject tutorialGuideObj;
	
	/// <summary>
	/// The guide prefab is created the first time development is complete, parented to MainSprite
	/// at the centre of the bt_comp part and pushed to local z -50. Later calls only show or hide
	/// that same instance.
	/// </summary>
	void setTouchGuide()
	{
		if(! completedDevelop)
		{
			if(tutorialGuideObj != null)
			{
				tutorialGuideObj.SetActive(false);
			}
			return;
		}
		
		//開発終了時
		if(tutorialGuideObj != null)
		{
			tutorialGuideObj.SetActive(true);
			return;
		}
		
		tutorialGuideObj = Instantiate(Resources.Load ("Prefabs/Tutorial/TutorialTouchGuide")) as GameObject;
		
		tutorialGuideObj.transform.SetParent(MainSprite.gameObject.transform, false);
		tutorialGuideObj.Set2DPosition(MainSprite.GetCenterOfPart("bt_comp"));
		tutorialGuideObj.SetLocalPosition(
				                    tutorialGuideObj.transform.localPosition.x,
		                            tutorialGuideObj.transform.localPosition.y,
		                            -50.0f);
		tutorialGuideObj.GetComponent<SsSprite>().Play();
	}
	
	void switchBaloonDisplay(bool isCompleted)
	{
		BaloonInDevelop.SetGameObjectActive(! isCompleted);
		BaloonComplete.SetGameObjectActive(  isCompleted);
	}
	
	/// <summary>
	/// Covers only three stone digits; setMahouseki draws the thousands slot, but this method does
	/// not toggle its visibility.
	/// </summary>
	void setMahousekiVisible(bool b)
	{
		MainSprite.SetForceVisible("ms_num_100", b);
		MainSprite.SetForceVisible("ms_num_10", b);
		MainSprite.SetForceVisible("ms_num_1", b);
	}
	
	
	void setMahouseki(double minutes)
	{
		int amountOfStone = amountOfStoneForForceComplete(minutes);
		int[] hex_digit = SystemExt.SplitToTrimmedDigit(amountOfStone, 4);
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("ms_num_1000", 1024, 440, 16, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("ms_num_100",  1024, 440, 16, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("ms_num_10",   1024, 440, 16, hex_digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("ms_num_1",    1024, 440, 16, hex_digit[3]);
	}
	
	/// <summary>
	/// Converts seconds to whole minutes, rounded up, before pricing: 61 seconds gives 2 minutes
	/// and 2 stones. Zero or negative gives 0.
	/// </summary>
	void setMahousekiForRemainingTime(double sec)
	{
		if(sec <= 0)
		{
			setMahouseki(0);
			return;
		}
		
		double min = Math.Ceiling(sec / 60.0);
		
		setMahouseki(min);
	}
	
	/// <summary>
	/// From 60 minutes up, the hours go in the hundreds slot and any leftover minutes overwrite the
	/// last two slots as a zero-padded pair: 125 gives 200, then 05 replaces the tens and ones.
	/// Below 60 the value is split plainly with the thousands slot set to -1. Any negative
	/// thousands slot is hidden after the minute parts are made visible.
	/// </summary>
	void setTimeDisplayForHourMinutes(int min)
	{
		int minutes = min;
		
		int[] hex_digit;
		
		if(min >= 60)
		{
			minutes = ((int)min / 60) * 100;
			hex_digit = SystemExt.SplitToTrimmedDigit(minutes, 4);
			
			if((min % 60) != 0)
			{
				int _mi = (min % 60);
				
				int[] mi = SystemExt.SplitToDigit(_mi, 2);
				hex_digit[2] = mi[0];
				hex_digit[3] = mi[1];
			}
		}
		else
		{
			hex_digit = SystemExt.SplitToDigit(minutes, 4);
			hex_digit[0] = -1;
		}
		
		int xx = 256;
		int yy = 704;
		int cell = 24;
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_1000", xx, yy, cell, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_100",  xx, yy, cell, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_10",   xx, yy, cell, hex_digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_num_1",    xx, yy, cell, hex_digit[3]);
		
		setTimerPartsVisible(false);
		
		if(hex_digit[0] < 0)
		{
			MainSprite.SetForceVisible("bt_num_1000", false);
		}
	}
	
	/// <summary>
	/// Seconds mode shows two digits and hides the minute digits and the time part.
	/// </summary>
	void setTimeDisplayForSeconds(int sec)
	{
		int[] hex_digit = SystemExt.SplitToDigit(sec, 2);
		
		int xx = 256;
		int yy = 704;
		int cell = 24;
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_sec_num_10", xx, yy, cell, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("bt_sec_num_1",  xx, yy, cell, hex_digit[1]);
		
		setTimerPartsVisible(true);
	}
	
	void setTimerPartsVisible(bool isSeconds)
	{
		MainSprite.SetForceVisible("bt_num_1000", !isSeconds);
		MainSprite.SetForceVisible("bt_num_100", !isSeconds);
		MainSprite.SetForceVisible("bt_num_10", !isSeconds);
		MainSprite.SetForceVisible("bt_num_1", !isSeconds);
		
		MainSprite.SetForceVisible("time", !isSeconds);
		
		MainSprite.SetForceVisible("bt_sec_num_10", isSeconds);
		MainSprite.SetForceVisible("bt_sec_num_1", isSeconds);
	}
	
	/// <summary>
	/// Under a minute the seconds are truncated, so 59.7 shows 59. A minute or more is rounded up
	/// to whole minutes, so 3661 seconds shows 62 minutes, as 1 hour 02.
	/// </summary>
	void setTimeDisplayForRemainingTime(double sec)
	{
		if(sec <= 0)
		{
			setTimeDisplayForSeconds(0);
			return;
		}
		
		if(sec >= 60)
		{
			int min = (int)Math.Ceiling(sec / 60);
			setTimeDisplayForHourMinutes(min);
		}
		else
		{
			setTimeDisplayForSeconds((int)sec);
		}
	}
	
	void setCoin(int c)
	{
		int[] hex_digit = SystemExt.SplitToTrimmedDigit(c, 6);
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_100000", 0, 552, 16, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_10000",  0, 552, 16, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_1000",   0, 552, 16, hex_digit[2]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_100",    0, 552, 16, hex_digit[3]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_10",     0, 552, 16, hex_digit[4]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("coin_num_1",      0, 552, 16, hex_digit[5]);
		
	}
	
	void setCaravanLevel(int lv)
	{
		int[] hex_digit = SystemExt.SplitToTrimmedDigit(lv, 3);
		
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_100", 1024, 440, 16, hex_digit[0]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_10",  1024, 440, 16, hex_digit[1]);
		MainSprite.SetPictAreaTemporaryForTrimmedDigit("lv_num_1",   1024, 440, 16, hex_digit[2]);
	}
	
	/// <summary>
	/// Shows exactly one caravan balloon. It is waiting when the stored finish time is negative,
	/// complete when the finish time is positive and already past, and in development otherwise.
	/// </summary>
	void setTacticsDevBalloonVisible()
	{
		HSDLocalDocuments localDocs = scene.GetLocalDocuments();
		
		bool tacticsSectionExist = localDocs.TacticsDevelopFinish >= 0;
		bool tacticsCompSectionExist = UnixEpochTimeLogic.CalcDiffSec(DateTime.UtcNow, localDocs.TacticsDevelopFinish) > 0  &&  localDocs.TacticsDevelopFinish > 0;
		
		
		BalloonWaitingDevInCaravan.SetGameObjectActive(  ! tacticsSectionExist && ! tacticsCompSectionExist);
		BalloonInDevInCaravan.SetGameObjectActive      (    tacticsSectionExist && ! tacticsCompSectionExist);
		BalloonCompDevInCaravan.SetGameObjectActive    (    tacticsSectionExist && tacticsCompSectionExist );
	}
	
	/// <summary>
	/// Runs only while MainSprite is active and the timer has not finished. The first time the
	/// remaining seconds reach zero it switches the panel to its completed look; later frames
	/// return early.
	/// </summary>
	void clockTimerWithStoneDisplay()
	{
		if(! Ext.IsGameObjectActive(this.MainSprite))
		{
			return;
		}
		
		if(completedDevelop)
		{
			return;
		}
		
		HSDLocalDocuments localDocs = scene.GetLocalDocuments();
		
		double devRemainingTime = UnixEpochTimeLogic.CalcDiffSec(localDocs.TacticsDevelopFinish, DateTime.UtcNow);
		
		if(devRemainingTime <= 0)
		{
			setTimeDisplayForRemainingTime(0);
			setMahousekiForRemainingTime(0);
			completedDevelop = true;
			switchBaloonDisplay(completedDevelop);
			setTouchGuide();
		}
		else
		{
			setTimeDisplayForRemainingTime(devRemainingTime);
			setMahousekiForRemainingTime(devRemainingTime);
		}
	}

	/// <summary>
	/// With a divisor of 1 the price is the input rounded up, so 2.3 gives 3. Any non-positive
	/// input gives 0.
	/// </summary>
	int amountOfStoneForForceComplete(double remainingTime)
	{
		int result = 0;
		
		int consumedPerHour = 1;
		
		result = (int)Math.Ceiling(remainingTime / consumedPerHour);
		if(remainingTime <= 0)
		{
			result = 0;
		}
		
		return result;
	}
	
}
