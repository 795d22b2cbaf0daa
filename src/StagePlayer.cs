/*
 * Drives a stage each frame from the main character's x position. The event queue is advanced with
 * that position and a preload range, and its flag queue is refreshed when flags are pending. Each
 * event it hands back is dispatched by type to a matching creation call on the stage, and the
 * handler's bool goes back to the queue.
 */
using UnityEngine;


public class StagePlayer {
	/// <summary>
	/// Distance in x units, passed to the queue as its lookahead and used again to decide when a
	/// spawner has had its last call.
	/// </summary>
	private const int preloadRange = 320;
	private StageDemoMaster stage;
	// 実際にステージを駆動するとき、ここを切ることでゲームオーバー等のタイミングを制御する
	public bool Enabled;
	/// <summary>
	/// When set, skit events skip their branch and are tested against the remaining branches
	/// instead.
	/// </summary>
	public bool SkitSkip;
	public int stageGroup;
	// Use this for initialization
	public StagePlayer (StageDemoMaster s) {
		stage = s;
		stageGroup = 0;
		Enabled = true;
	}

	public virtual void PlayStage(){
		if(!Enabled) {
			return;
		}
		var pc = stage.MainChara.transform.position.x;
		var queue = stage.EventQueue;
		queue.OnFrame(pc, preloadRange);
		if(queue.HasAnyQueuedFlags) {
			queue.refreshFlagQueue(pc);
		}

		queue.ForEachProcessEvents(transitionEv => {
			// Checked per event as well, so once Enabled is cleared the remaining events in this
			// pass return false with no handler run.
			if(!Enabled) {
				return false;
			}
			// ここ通常ステージと分岐で重複点が多すぎて辛い
			if(transitionEv.IsTypeCrateEnemy) {
				// pos  is an Absolute Pos.
				// PosType should not be as absolute.
				transitionEv.OnEnemyCreated(stage, transitionEv.GetValueForPosition(pc));
				return true;
			// 会話イベント発生
			} else if(transitionEv.IsTypeCallSkitIm && !SkitSkip) {
				stage.CreateSkitEvent(transitionEv.origEnt.ExtParam3);
				return true;
			// SA強制解除
			} else if(transitionEv.IsTypeChangeSAIm) {
				stage.CreateSALock(transitionEv.origEnt.ExtParam3);
				return true;
			} else if(transitionEv.instType == StageEventEntry.StageEventInstType.ImageWindow) {
				stage.CreateImageWindow(transitionEv.origEnt);
				return true;
			} else if(transitionEv.IsTypeTutorialSpawnerG) {
				stage.CreateTutorialSpawnerG(transitionEv);
			} else if(transitionEv.IsTypeTutorialSpawnerSA) {
				stage.CreateTutorialSpawnerSA(transitionEv);
			} else if(transitionEv.instType == StageEventEntry.StageEventInstType.Wait) {
				stage.CreateWait(transitionEv);
			} else if(transitionEv.instType == StageEventEntry.StageEventInstType.SetEndTutorial) {
				stage.CreateEndTutorial(transitionEv);
			} else if(transitionEv.instType == StageEventEntry.StageEventInstType.ShowBossWarning ) {
				stage.CreateShowBossWarning(transitionEv);
			} else if(transitionEv.IsTypeSpawner) {
				// Cutoff is the spawner's execute position plus preloadRange; e.g. a position
				// value of 1000 gives 1320, so at pc 1321 nothing spawns and the event returns
				// true.
				bool isLastCall = pc > transitionEv.GetValueForPosition(transitionEv.ExecutePosX) + preloadRange;
				// spawner
				// we have to check all spawner that IsExecuted is true;
				if(!isLastCall && transitionEv.CheckNextSpawn()) {
					transitionEv.OnFrameForSpawner(
						delegate {
							transitionEv.OnEnemyCreated(stage, transitionEv.GetValueForPosition(pc));
						}
					);
					return false;
				}// ignore it
			} else if(transitionEv.IsTypeJudgement) {
				if(transitionEv.JudgementType == StageEventEntry.StageJudgementType.ClearEnemy) {
					stage.CreateClearEnemyJudge(queue, transitionEv.EventArgs[4]);
				}else if(transitionEv.JudgementType == StageEventEntry.StageJudgementType.EndFloor) {
					stage.CreateEndFloorJudge(transitionEv.ValueForNextFloor);
				}else if(transitionEv.JudgementType == StageEventEntry.StageJudgementType.EndStage) {
					stage.CreateEndStageJudge();
				}else {
					return false;
				}

			} else {
				// An unmatched type in this chain still returns true.
				if(transitionEv.instType == StageEventEntry.StageEventInstType.CallTutorialMeesage) {
					stage.CreateTutorialMessageInEvent(transitionEv.origEnt.ExtParam3);
				} else if(transitionEv.instType == StageEventEntry.StageEventInstType.CallTutorialGuide) {
					stage.CreateTutorialGuideInEvent(transitionEv.origEnt.ExtParam3);
				} else if(transitionEv.instType == StageEventEntry.StageEventInstType.EraseTutorialMessage) {
					stage.CreateTutorialMessageOutEvent();
				} else if(transitionEv.instType == StageEventEntry.StageEventInstType.EraseTutorialGuide) {
					stage.CreateTutorialGuideOutEvent();
				} else if(transitionEv.instType == StageEventEntry.StageEventInstType.SetJustGuardDemo) {
					stage.CreateJustGuardDemoEvent();
				}
				return true;
			}
			return true;
		});
	}
}
