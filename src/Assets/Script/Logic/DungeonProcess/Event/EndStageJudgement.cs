/*
 * Ends a stage in two steps. EndStageJudgement saves a session snapshot when the wave is cleared
 * and registers EndStageProcess, which runs a state machine across frames. Begin stops the time
 * watch and records elapsed frames and the cleared floor. 120 frames later the clear animation
 * starts, and its finish callback settles HP, score, stars and cleared flags, then sends the
 * result to the server. The reply updates items, stock and characters and loads the result scene;
 * a failure loads the error scene. While the animation plays, the clear particle follows the
 * animation's kira part.
 */
using UnityEngine;

public class EndStageJudgement : EventObject
{
	public override void OnFrame()
	{
		if (theStage.IsWaveCleared())
		{
			MainGameData main = theStage.GetMainGameData();
			// Unlike EndFloorJudgement, HP here comes from the current character entry's
			// CurrentHP, and the save does not depend on MoveFromTitleToChukei.
			SessionState data = main.CreateCurrentSessionData(theStage.GetLocalDocuments(),
				theStage.GetLocalDocuments().GetCurrentChara().CurrentHP,
				UnixEpochTimeLogic.GetUnixEpochTime(System.DateTime.UtcNow) - main.CorrectionSec
			);
			PauseData.SaveSessionData(data);
			theStage.UnregisterActionInFrame(this);
			theStage.RegisterEventInFrame(new EndStageProcess());
		}
	}
}

public class EndStageProcess : EventObject
{
	/// <summary>
	/// Frame counter, reset to 0 when Begin ends so the SlowMoving wait counts from that point.
	/// </summary>
	private int f;
	private LocalState state;

	public EndStageProcess()
	{
		this.f = 0;
		this.state = LocalState.Begin;
	}
	public override void OnFrame()
	{
		base.OnFrame();
		++this.f;
		if (this.state == LocalState.Begin)
		{
			theStage.SetStageEndFlag(true);
			this.state = LocalState.SlowMoving;

			// The watch is stopped and unregistered before MeasuredFrames is read, so the elapsed
			// time added is final.
			theStage.TimeWatch.Measure = false;
			theStage.UnregisterActionInFrame(theStage.TimeWatch);

			theStage.GetMainGameData().AddElapsedTime(theStage.TimeWatch.MeasuredFrames);
			theStage.GetMainGameData().StoreClearedFloodId(theStage.GetLocalDocuments().CurrentTryingFloorId);

			if (AudioMaster.ThisInstance != null)
			{
				AudioMaster.ThisInstance.ResetLoopAudioDic();
			}

			this.f = 0;
		}
		else if (this.state == LocalState.SlowMoving)
		{
			// Because f restarts at 0 after Begin, the clear animation starts on the 120th frame
			// after Begin; switching to ClearingAnime keeps this block from running twice.
			if (this.f == 120)
			{
				theStage.debugLayer.speedDen = 1;//ゲームスピード修正
				theStage.ClearStage.gameObject.SetActive(true);
				theStage.ClearStage.AnimFrame = 0;
				theStage.ClearStage.PlayCount = 1;
				// All result work waits until the clear animation has finished its single pass.
				theStage.ClearStage.AnimationFinished = (s) =>
				{
					theStage.SerifProc.OnEndStage();

					ParticleExt.SetActive(theStage.ClearParticle,false);
					theStage.MainChara.ReleasePoison();
					theStage.MainChara.ReleaseSlow();
					theStage.MainChara.ReleaseStun();
					MainGameData main = theStage.GetMainGameData();
					HSDLocalDocuments doc = theStage.GetLocalDocuments();
					MainGameData mgd = theStage.GetMainGameData();
					mgd.StoreClearResult();
					mgd.ChuukeiKikanFlag = false;

					HSDCharaEntry cur = doc.GetCurrentChara();
					// LiveHPRatio is a fraction, so 0.5 becomes 50; the same percentage is later
					// sent to the server.
					cur.LiveHPPerCent = theStage.MainChara.LiveHPRatio * 100;
					cur.SetCurrentRatio(doc, mgd);

					PlayGrowExpResult beatResult = new PlayGrowExpResult();
					doc.ApplyBeatCountInSession(mgd.SessionBeatCount);

					// ミッションのアップデート
					doc.ApplyCurrentTotalScore(beatResult, mgd);

					doc.SetScoreInStage(doc.CurrentTryingStageId, beatResult.ScoreForTotal);
					doc.CurrentStars = beatResult.ScoreStars;

					bool[] results = null;
					// SetStageCleared returns 2 to reveal a dungeon or 1 to reveal a stage. On the
					// non-shuren path, quest states are checked. On the shuren path, results are
					// three false values and only the dungeon reveal can be set.
					if(!DungeonStage.IsShurenDungeon(doc.CurrentTryingDungeonId)){
						results = QuestMaster.CheckQuestState(doc.CurrentTryingDungeonId, doc, new int[3]);
						int aCleared = doc.SetStageCleared();
						if (aCleared == 2)
						{
							mgd.SetsRevealDungeon = true;
						}
						else if (aCleared == 1)
						{
							mgd.SetsRevealStage = true;
						}
					}
					else{
						results = new bool[3];
						int justSetCleared = doc.SetStageCleared();
						if (justSetCleared == 2)
						{
							mgd.SetsRevealDungeon = true;
						}
					}
					

					mgd.SetModifyStarsAnimation(doc);

					// The timeout timer and the waiting state are set before the request is sent.
					DungeonTimeoutTimer timer = new DungeonTimeoutTimer();
					theStage.SetDungeonTimeoutTimer(timer);
					theStage.SetWaitingSendResultState();

					new HCObjectsExchange().ApplyDungeonResult(theStage,
						mgd.SessionStoredClearedFloorId, mgd.ServerIds,
						doc.CurrentTryingStageId, cur.LiveHPPerCent, 0, 1, beatResult.ScoreForTotal,
						results, mgd.SessionBeatCount,
						(dat, hed) =>
					{
						PauseData.DeletePausedData();

						UA.CustomForFlag("DungeonClear", "Stage", string.Format("stage{0}", doc.CurrentTryingStageId));
						var es = dat["create_models"];
						var ids = dat["info"]["ri"].GetIntArray();
						// create_models and info.ri are read as parallel arrays: entry i's
						// equipment pairs with server id ids[i]. When no new item matches that id,
						// an error is logged and the entry is skipped.
						for (int i = 0; i < es.Count; i++)
						{
							var equip = doc.ReadEquipInfo(es[i]);
							main.ApplyTempInfo(equip, ids[i]);
							var item = mgd.NewItemsValues.Find(e => e.ServerItemIndex == ids[i]);
							if (item == null)
							{
								Debug.LogErrorFormat("ServerItemId NOT FOUND: {0}/{1}", i, ids[i]);
								continue;
							}

							item.SetSkills(equip.ActiveAttrs, equip.PassiveSkills);
							item.SetValues(equip.MainValue, equip.SubValue);
						}

						BCGameLogic.ProcessNewGetFlag(main, doc);

						// Gold is captured before the stock update so ApplyPlayCoinExpScoreResult
						// receives the pre-update amount.
						int goldBeforeStore = doc.Gold;
						doc.ReadUserStockInfo( dat.GetUpdateModels().GetBCUserStockEntry() );
						theStage.GetMainGameData().GrowForResult = doc.ApplyPlayCoinExpScoreResult(mgd, goldBeforeStore);

						dat.GetUpdateModels().GetBCUserCharEntries().ForEach(e => doc.ReadCharInfo(e));

						doc.ApplyWorkValues();

						doc.CalclateAvailableEntries();
						theStage.GetMainGameData().GrowForResult.afterAwakeLevel = doc.workCurrentAwakeLevel;
						// Fixed floor and stage ids here update tutorial progress and stored
						// preferences.
						if (doc.CurrentTryingFloorId == 9){
							TutorialSession.SetTutorialMedalProgress(-1);
						}
						if (doc.CurrentTryingFloorId == 12 && !doc.CheckFlag("TutorialGousei")){
							HSDLocalScene.SetGameSessionStore(TutorialSession.GetTutorialGouseiSessionKey(-1));
							PlayerPrefs.SetInt(BCPPKeys.GouseiTutorial, 1);
						}
						if (doc.CurrentTryingFloorId == 28){
							TutorialSession.SetTutorialDungeonCategory(-1);
						}
						
						if(doc.CurrentTryingStageId == 74) {
							PlayerPrefs.SetInt(BCPPKeys.LastScenarioEvent, 1);
							PlayerPrefs.Save();
						}

						int stageId = doc.CurrentTryingStageId;
						// The dialog preference is set only the first time a given final
						// main-scenario stage is cleared, because the stored stage id is compared
						// first.
						if(DungeonStage.IsFinalStageOnMainScenario(stageId) &&
						PlayerPrefs.GetInt(BCPPKeys.LastScenarioStageId,-1) != stageId) {
							PlayerPrefs.SetInt(BCPPKeys.LastScenarioDialog, 1);
							PlayerPrefs.SetInt(BCPPKeys.LastScenarioStageId, stageId);
							PlayerPrefs.Save();
						}

						WaitingScene.LoadNextWaitingSceneWithInit(ScenesDefinition.SceneDungeonResultName,
						mgd.NewItemAssetBundlePathes);
					},
					e =>
					{
						GlobalErrorScene.LoadErrorScene(SceneNameCode.EndStageProcess,e);
					});
				};
				theStage.ClearStage.Play();
                JingleMaster.GetInstance().PlayJ1ToJ2(HSDLocalScene.PersistentSingleton);

				theStage.MainChara.LockOperation();

				ParticleExt.SetActive(theStage.ClearParticle,true);

				this.state = LocalState.ClearingAnime;
			}
		}
		else if (this.state == LocalState.ClearingAnime)
		{
			// Runs every frame in this state, moving the particle's x and y to the kira part while
			// keeping its z.
			var kira = theStage.ClearStage.GetCenterOfPart("kira");
			var clearParticlePos = theStage.ClearParticle.transform.position;
			clearParticlePos.x = kira.x;
			clearParticlePos.y = kira.y;
			theStage.ClearParticle.transform.position = clearParticlePos;
		}
	}

	private enum LocalState
	{
		None,
		Begin,
		SlowMoving,
		OpeningResults,
		MoveToNextDoor,
		WaitSelectDoor,
		ToNextStage,
		ClearingAnime,
	}
}
