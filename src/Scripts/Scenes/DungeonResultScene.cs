/*
 * Drives the result screen shown after a failed dungeon run as a state machine.
 * DungeonResultFailedStateManager registers one state object per DungeonResultSceneFailedStates
 * value, and each state moves on with Next, or with GoSub and ReturnSub for the NewTreasures and
 * QuestFailedReward pop-ups. Following the Next calls, the chain runs money and score, stars,
 * quest check, level and exp, status, awakened skills and treasures, then reaches the protect
 * dialog. That dialog either sends the protected result to the server and opens the treasures, or
 * sends a plain failure and ends in None. All states share Target.ResultStateSkipLevel: a tap
 * stores the current state's level, and a later state whose threshold is at or below the stored
 * level leaves on its next frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

public class DungeonResultFailedStateManager : BaseManager<DungeonResultScene, DungeonResultSceneFailedStates> {
    public DungeonResultFailedStateManager(DungeonResultScene t, DungeonResultSceneFailedStates s) : base(t, s) { }

    protected override void SetupStates() {
        base.SetupStates();

        RegisterState(DungeonResultSceneFailedStates.ShowTreasures, new ShowTreasuresFailedState());
        RegisterState(DungeonResultSceneFailedStates.OpeningTreasures, new OpeningTreasuresFailedState());
        RegisterState(DungeonResultSceneFailedStates.NewTreasures, new NewTreasuresFailedState());
        RegisterState(DungeonResultSceneFailedStates.WaitUserInputBeforeProtectDialog, new WaitUserInputBeforeProtectDialogFailedState());
        RegisterState(DungeonResultSceneFailedStates.WaitUserInputAfterProtectDialog, new WaitUserInputAfterProtectDialogFailedState());
        RegisterState(DungeonResultSceneFailedStates.WaitForConfirmDialogInput, new WaitForConfirmDialogInputState());
        RegisterState(DungeonResultSceneFailedStates.DisplayTreasuresAndWaitUserInput, new WaitUserInputFailedState());
        RegisterState(DungeonResultSceneFailedStates.ApplyExp, new ApplyExpFailedState());
        RegisterState(DungeonResultSceneFailedStates.EnterStatus, new EnterStatusFailedState());
        // Wait states take the state to go to and a skip threshold. Neither ApplyExp nor
        // EnterStatus resets the level, so a level of 2 stored in QuestFailedCheck or Wait2 still
        // passes Wait3 at once.
        RegisterState(DungeonResultSceneFailedStates.Wait3, new WaitFailedState(DungeonResultSceneFailedStates.AwakeSkill, 2));
        RegisterState(DungeonResultSceneFailedStates.AwakeSkill, new AwakeSkillStatusFailedState());
        RegisterState(DungeonResultSceneFailedStates.ApplyingMoneyAndScore, new ApplyingMoneyAndScoreFailedState());
        RegisterState(DungeonResultSceneFailedStates.SetStar, new SetStarFailedState());
        // Wait1 has threshold 1, so a tap stored during money and score or stars skips it too.
        RegisterState(DungeonResultSceneFailedStates.Wait1, new WaitFailedState(DungeonResultSceneFailedStates.QuestFailedCheck, 1));
        RegisterState(DungeonResultSceneFailedStates.QuestFailedCheck, new QuestFailedCheck());
        RegisterState(DungeonResultSceneFailedStates.QuestFailedReward, new QuestFailedReward());
        RegisterState(DungeonResultSceneFailedStates.Wait2, new WaitFailedState(DungeonResultSceneFailedStates.ApplyExp, 2));
    }
}

public class DungeonResultFailedStateBase : StateBase<DungeonResultScene, DungeonResultSceneFailedStates> {
}

/// <summary>
/// Shows one effect per powered-up awakened skill, waiting for a tap after each effect, then waits
/// for a final tap before the treasures.
/// </summary>
public class AwakeSkillStatusFailedState : DungeonResultFailedStateBase {
    private const int TotalFrames = 60;

    private int CurrentFrame;
    private Dictionary<int, int> p;
    /// <summary>
    /// Dictionary's key enumerator is a struct. Keeping it in a non-readonly field lets MoveNext
    /// advance this stored copy across frames.
    /// </summary>
    private Dictionary<int, int>.KeyCollection.Enumerator poweruppedKey;

    private enum LocalState {
        None,
        Start,
        WaitForUserInput,
        Terminated,
    }
    private LocalState lState;

    public override void OnEnter() {
        base.OnEnter();

        var g4r = Target.GetMainGameData().GrowForResult;
        p = g4r.GetPoweruppedAwakeEntries();
        poweruppedKey = p.Keys.GetEnumerator();

        CurrentFrame = 0;
        lState = LocalState.Start;
    }

    public override void OnFrame() {
        base.OnFrame();

        // Start shows the next key's effect and parks in None, which OnFrame ignores, until the
        // effect callback switches to WaitForUserInput. A tap there returns to Start for the next
        // key. Even with no entries, Terminated still needs one tap before ShowTreasures.
        switch (lState) {
            case LocalState.Start:
                if (!poweruppedKey.MoveNext()) {
                    lState = LocalState.Terminated;
                }
                else {
                    var word = p[poweruppedKey.Current];
                    // The dictionary value is the index into that skill's Entries that supplies
                    // the description text.
                    var entry = AwakeSkillMaster.GetSkillEntry(poweruppedKey.Current).Entries[word];
                    var path = PassiveSkillIcons.GetIconPath(poweruppedKey.Current);
                    var resource = Resources.Load<Texture2D>(path);

                    Target.CallAwakeSkillEffect(
                        AwakeSkillMaster.GetSkillEntry(poweruppedKey.Current).AwakeSkillName,
                        entry.Description,
                        resource,
                        () => {
                            lState = LocalState.WaitForUserInput;
                        }
                    );
                    lState = LocalState.None;
                }
                break;
            case LocalState.WaitForUserInput:
                if (InputExt.InputAnyFirstDown()) {
                    lState = LocalState.Start;
                }
                break;
            case LocalState.Terminated:
                if (InputExt.InputAnyFirstDown()) {
                    Next(DungeonResultSceneFailedStates.ShowTreasures);
                }
                break;
        }
    }
}

public class EnterStatusFailedState : DungeonResultFailedStateBase {
    private const int TotalFrames = 60;

    private int CurrentFrame;

    public override void OnEnter() {
        base.OnEnter();

        // The add display is made visible only when the status component reports completion.
        Target.CallStatusComponent(() => {
            Target.WindowResultAbility.SetAddVisible();
        });
        CurrentFrame = 0;
    }

    public override void OnFrame() {
        base.OnFrame();

        // The check fails for CurrentFrame 0 through 60, so Next fires on the 62nd OnFrame call.
        // No tap shortens this state.
        if (CurrentFrame > TotalFrames) {
            Next(DungeonResultSceneFailedStates.Wait3);
        }
        else {
            ++CurrentFrame;
        }
    }
}

public class ApplyExpFailedState : DungeonResultFailedStateBase {
    private bool isFinished;

    public override void OnEnter() {
        base.OnEnter();

        isFinished = false;
        // Nothing here waits for the fader. Leaving is gated only by the LvExp component's
        // completion callback.
        Target.Fader.PlayHalfBlack(-100.0f);
        Target.CallLvExpComponent(() => {
            isFinished = true;
        });
    }
    public override void OnFrame() {
        base.OnFrame();

        if (isFinished) {
            // The particle is switched on only if the level-up effect has reached frame 12 by the
            // time the exp animation ends.
            if (Target.EffectLvUp.AnimFrame >= 12.0f) Target.LvUpParticleEffect.gameObject.SetActive(true);
            Next(DungeonResultSceneFailedStates.EnterStatus);
        }
    }

    /// <summary>
    /// Whichever way the state is left, the exp display is brought to its end value and the
    /// level-up particle is hidden again.
    /// </summary>
    public override void OnLeave() {
        base.OnLeave();
        Target.LvExp.FinishImmediate();
        Target.LvUpParticleEffect.gameObject.SetActive(false);
    }
}

/// <summary>
/// Shows one of three failure dialogs and polls the open one every frame. windowMode stays None
/// until the dialog's start callback runs, so nothing is polled while it opens.
/// </summary>
public class WaitForConfirmDialogInputState : DungeonResultFailedStateBase {
    private enum FailedWindowMode {
        None,
        HogoTakara,
        NotHogoTakara,
        ShurenMessage
    }
    private FailedWindowMode windowMode;

    public override void OnEnter() {
        base.OnEnter();

        Target.Fader.PushPlayHalfBlack(-460.0f);
        windowMode = FailedWindowMode.None;

        // In a Shuren dungeon treasure is never kept. Closing the message sends the plain failure
        // result, whose success callback moves to None.
        if (DungeonStage.IsShurenDungeon(Target.GetLocalDocuments().CurrentTryingDungeonId)) {
            Target.FailedWindowNotHogo.OnWindowCloseClicked = () => {
                NotHogoTakara();
            };

            Target.FailedWindowHogo.WindowText.alignment = TextAlignment.Left;

            var message = "修練場では、クリアしないと\n宝箱を持ち帰れません。";
            Target.FailedWindowNotHogo.SetActiveAndStart(message, () => {
                Target.FailedWindowNotHogoSprite.SetPictAreaTemporary("bt_ok", 0, 0);
                windowMode = FailedWindowMode.ShurenMessage;
            });
        }
        else if (Target.GetLocalDocuments().FreeReserveRemain > 0 && Target.NewItems.Count > 0) {
            // Protection is offered only with a free protect count left and at least one new item.
            // Cancelling sends the plain failure and also requests None straight away, without
            // waiting for the server reply.
            Target.FailedWindowHogo.OnSubmitted = () => {
                HogoTakara();
            };
            Target.FailedWindowHogo.OnCanceled = () => {
                NotHogoTakara();
                Next(DungeonResultSceneFailedStates.None);
            };

            // Moves the text position for the two-line prompt, whose {0} receives the remaining
            // protect count.
            var pos = new Vector2(154, -140);
            Target.FailedWindowHogo.WindowText.SetLocalPosition2D(pos);
            Target.FailedWindowHogo.WindowText.alignment = TextAlignment.Left;

            Target.FailedWindowHogo.SetActiveAndStart(
                string.Format("ステージの攻略に失敗しました。\n本日の宝箱保護回数（あと{0}回）\n宝箱を保護して持ち帰りますか？", Target.GetLocalDocuments().FreeReserveRemain),
                () => {
                    Target.FailedWindowHogoSprite.SetPictAreaTemporary("text_bt01", 0, 640);
                    windowMode = FailedWindowMode.HogoTakara;
                }
            );
        }
        else {
            // No protect count left, or nothing won: the message depends on NewItems.Count, and
            // closing behaves like cancel.
            Target.FailedWindowNotHogo.OnWindowCloseClicked = () => {
                NotHogoTakara();
                Next(DungeonResultSceneFailedStates.None);
            };
            Target.FailedWindowHogo.WindowText.alignment = TextAlignment.Left;

            string message;
            if (Target.NewItems.Count > 0) {
                message = "アイテム保護回数が\n残っていません。";
            }
            else {
                message = "獲得できる戦利品は\nありません。";
            }

            Target.FailedWindowNotHogo.SetActiveAndStart(message, () => {
                Target.FailedWindowNotHogoSprite.SetPictAreaTemporary("bt_ok", 0, 0);
                windowMode = FailedWindowMode.NotHogoTakara;
            });
        }
    }

    public override void OnFrame() {
        base.OnFrame();

        switch (windowMode) {
            case FailedWindowMode.HogoTakara:
                Target.FailedWindowHogoWait();
                break;
            case FailedWindowMode.NotHogoTakara:
            case FailedWindowMode.ShurenMessage:
                Target.FailedWindowNotHogoWait();
                break;
        }
    }

    /// <summary>
    /// Sends the result with protection and rebuilds the new items from the server reply before the
    /// treasures are opened.
    /// </summary>
    private void HogoTakara() {
        var doc = Target.GetLocalDocuments();
        var mgd = Target.GetMainGameData();
        var hse = doc.GetCurrentChara();

        // The remaining count is lowered locally before the request is sent, not inside the
        // success callback.
        doc.FreeReserveRemain--;
        mgd.StoreClearedFloodId(doc.CurrentTryingFloorId);

        var hoj = new HCObjectsExchange();
        // Compared with NotHogoTakara, this call passes the stored cleared floor id, the server
        // ids and 1 instead of null, null and 0.
        hoj.ApplyDungeonResult(Target, mgd.SessionStoredClearedFloorId, mgd.ServerIds, doc.CurrentTryingStageId, hse.LiveHPPerCent, 1, 0, 0, null, mgd.SessionBeatCount, (litDat, headers) => {
            PauseData.DeletePausedData();
            UA.CustomForFlag("DungeonFailedProtect", "Stage", String.Format("stage{0}", doc.CurrentTryingStageId));

            // createModels frome server
            var llc = litDat["create_models"];
            // create_models and info.ri are read in step by index, so ri needs at least as many
            // entries as create_models. For example, with ri [5, 9] the first model updates the
            // new item whose ServerItemIndex is 5.
            var riList = litDat["info"]["ri"].GetIntArray();

            for (var i = 0; i < llc.Count; i++) {
                var equipInfo = doc.ReadEquipInfo(llc[i]);
                mgd.ApplyTempInfo(equipInfo, riList[i]);

                // A model with no matching new item is only logged, and the loop carries on.
                var targetEntry = mgd.NewItemsValues.Find(e => e.ServerItemIndex == riList[i]);
                if (targetEntry != null) {
                    targetEntry.SetSkills(equipInfo.ActiveAttrs, equipInfo.PassiveSkills);
                    targetEntry.SetValues(equipInfo.MainValue, equipInfo.SubValue);
                }
                else {
                    Debug.LogErrorFormat("ServerItemId NOT FOUND: {0}/{1}", i, riList[i]);
                }
            }
            // Stock and character data from the reply are applied, and the work values are
            // recomputed before the treasure-opening state starts.
            BCGameLogic.ProcessNewGetFlag(mgd, doc);
            doc.ReadUserStockInfo(litDat.GetUpdateModels().GetBCUserStockEntry());
            litDat.GetUpdateModels().GetBCUserCharEntries().ForEach(e => doc.ReadCharInfo(e));
            doc.ApplyWorkValues();

            Next(DungeonResultSceneFailedStates.OpeningTreasures);
        }, e => {
            // A failed request leaves this scene for the error scene and never reaches
            // OpeningTreasures.
            GlobalErrorScene.LoadErrorScene(SceneNameCode.DungeonResultFailedHogo, e);
        });
    }

    private void NotHogoTakara() {
        var doc = Target.GetLocalDocuments();
        var mgd = Target.GetMainGameData();
        var hse = doc.CurrentChara;

        UA.CustomForFlag("DungeonFailed", "Stage", String.Format("stage{0}", doc.CurrentTryingStageId));

        var hoj = new HCObjectsExchange();
        // On success the pause data, new items and treasures are cleared, an interstitial is
        // reserved, and retirement starts before the move to None.
        hoj.ApplyDungeonResult(Target, null, null, doc.CurrentTryingStageId, hse.LiveHPPerCent, 0, 0, 0, null, mgd.SessionBeatCount, (litDat, headers) => {
            litDat.GetUpdateModels().GetBCUserCharEntries().ForEach(e => doc.ReadCharInfo(e));
            doc.ReadUserStockInfo(litDat.GetUpdateModels().GetBCUserStockEntry());

            PauseData.DeletePausedData();
            WaitingScene.ReserveIntersticial();

            Target.GetMainGameData().ClearNewItemData();
            Target.GetMainGameData().ClearTreasures();

            Target.ProcessOnStartRetire();
            Next(DungeonResultSceneFailedStates.None);
        }, err => {
            GlobalErrorScene.LoadErrorScene(SceneNameCode.DungeonResultFailedNoHogo, err);
        });
    }
}

/// <summary>
/// Waits on the opened treasures: touches handled by TreasureOpenedStateTouchProcess use up the
/// frame, and any other tap clears the new-item data and moves on.
/// </summary>
public class WaitUserInputAfterProtectDialogFailedState : DungeonResultFailedStateBase {
    public override void OnEnter() {
        base.OnEnter();

        // The equip button reopens the equip window with its selection cleared. Icons are set only
        // after PrepareIcons reports it is ready.
        Target.UIForClearStage.OnChangeEquipClicked = () => {
            Target.WindowEquip.WindowState.ClearSelectedState();
            Target.WindowEquip.gameObject.SetActive(true);
            LssProc.SetGameObjectActive(Target.WindowEquip.CloseButton, true);
            Target.WindowEquip.RedrawPage();
            Target.WindowEquip.PrepareIcons(() => {
                Target.WindowEquip.SetIcons();
            });
        };
    }

    public override void OnFrame() {
        base.OnFrame();

        if (Target.TreasureOpenedStateTouchProcess())
            return;

        if (InputExt.InputAnyFirstDown()) {
            Target.GetMainGameData().ClearNewItemData();
            Next(DungeonResultSceneFailedStates.DisplayTreasuresAndWaitUserInput);
        }
    }
}

public class WaitUserInputBeforeProtectDialogFailedState : DungeonResultFailedStateBase {
    public override void OnEnter() {
        base.OnEnter();
    }

    public override void OnFrame() {
        base.OnFrame();

        // The protect dialog is prepared on the same tap that moves to the state which polls it.
        if (InputExt.InputAnyFirstDown()) {
            Target.StartConfirmSaveTreasures();
            Next(DungeonResultSceneFailedStates.WaitForConfirmDialogInput);
        }
    }
}

/// <summary>
/// Sub-state pushed with the opened cell index as Arguments. It shows that item's detail and plays
/// the new-item effect forward, then reverses it on a tap.
/// </summary>
public class NewTreasuresFailedState : DungeonResultFailedStateBase {
    private int n;

    public override void OnEnter() {
        base.OnEnter();

        n = (int)Arguments;

        IsPlaying = false;
        Target.WindwEquipItemDetail.gameObject.SetActive(true);
        // The same index reads NewItems and NewItemsValues, so both lists must line up for every
        // opened cell.
        Target.WindwEquipItemDetail.SetTreasureData(Target.NewItems[n], Target.NewItemsValues[n]);

        LssProc.SetGameObjectActive(Target.UIForClearStage.GetNewItemEffectSprite, true);
        Target.UIForClearStage.GetNewItemEffectSprite.PlayDirection = SsAnimePlayDirection.Forward;
        LssProc.PlayOnce(Target.UIForClearStage.GetNewItemEffectSprite, () => {
            IsPlaying = true;
        });
    }

    public override void OnFrame() {
        base.OnFrame();

        if (InputExt.InputAnyFirstDown()) {
            IsPlaying = false;
            Target.WindwEquipItemDetail.gameObject.SetActive(false);
            Target.UIForClearStage.GetNewItemEffectSprite.PlayDirection = SsAnimePlayDirection.Reverse;
            // ReturnSub runs only after the reversed effect finishes, which hands control back to
            // the state that called GoSub.
            Target.UIForClearStage.GetNewItemEffectSprite.AnimationFinished = sss => {
                ReturnSub();
            };
            Target.UIForClearStage.GetNewItemEffectSprite.Play();
        }
    }
}

public class OpeningTreasuresFailedState : DungeonResultFailedStateBase {
    private bool windowOpened;

    /// <summary>
    /// Plays the treasure windows again after protection and lets UIForClearStage run the opening
    /// frame by frame.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();

        windowOpened = true;
        Target.Fader.PlayHalfBlack(-300.0f);
        Target.UIForClearStage.SetLocalPositionZ(-305.0f);
        Target.UIForClearStage.PlayTreasureWindows(() => {
            if (windowOpened)
                return;

            windowOpened = true;
            Target.UIForClearStage.SetTreasuresActive(true);
        });

        // Only cells flagged in NewGetIds push NewTreasures. The index n becomes that state's
        // Arguments.
        Target.UIForClearStage.OnTreasureCellOpened = new Action<int>((n) => {
            if (Target.NewGetIds[n]) {
                GoSub(DungeonResultSceneFailedStates.NewTreasures, n);
            }
        });
    }

    public override void OnFrame() {
        base.OnFrame();

        // A tap stores level 4 and jumps straight to the final treasure display.
        if (InputExt.InputAnyFirstDown())
            Target.ResultStateSkipLevel = 4;

        if (Target.ResultStateSkipLevel >= 4) {
            Next(DungeonResultSceneFailedStates.DisplayTreasuresAndWaitUserInput);
        }

        // When UIForClearStage reports it has finished, control moves to the tap-wait state. Until
        // then, its OnFrame is driven from here.
        if (Target.UIForClearStage.IsFinishedProcessing()) {
            Next(DungeonResultSceneFailedStates.WaitUserInputAfterProtectDialog);
        }
        else {
            Target.UIForClearStage.OnFrame();
        }
    }

    public override void OnLeave() {
        base.OnLeave();

        if (!windowOpened) {
            windowOpened = true;
            Target.UIForClearStage.ForceOpenWindow();
        }

        // Every cell is opened immediately on leave, so skipping still shows all the treasures.
        Target.UIForClearStage.OpenAllImmediate();
    }
}

public class ShowTreasuresFailedState : DungeonResultFailedStateBase {
    private bool windowOpened;

    /// <summary>
    /// Starts the treasure windows and registers the new-item handler before the protect dialog is
    /// asked.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();

        windowOpened = false;
        Target.Fader.PlayHalfBlack(-300.0f);
        Target.UIForClearStage.SetLocalPositionZ(-305.0f);
        // The guard makes the activation run once, even if the callback fires again.
        Target.UIForClearStage.PlayTreasureWindows(() => {
            if (windowOpened)
                return;

            windowOpened = true;
            Target.UIForClearStage.SetTreasuresActive(true);
        });

        Target.UIForClearStage.OnTreasureCellOpened = new Action<int>((n) => {
            if (Target.NewGetIds[n]) {
                GoSub(DungeonResultSceneFailedStates.NewTreasures, n);
            }
        });
    }

    public override void OnFrame() {
        base.OnFrame();

        // This state does not wait for the animation. It moves on at its first frame, and
        // WaitUserInputBeforeProtectDialog then waits for a tap.
        Next(DungeonResultSceneFailedStates.WaitUserInputBeforeProtectDialog);
    }

    public override void OnLeave() { }
}

/// <summary>
/// Sub-state pushed by QuestFailedCheck. A click on the reward window or the back key blinks the
/// close button, closes the window, hides the fader, and returns.
/// </summary>
public class QuestFailedReward : DungeonResultFailedStateBase {

    public override void OnEnter() {
        base.OnEnter();
    }

    public override void OnFrame() {
        if (InputExt.MouseProcessIfDown(Camera.main, Target.RewardDetail.MouseProc) || InputExt.IfBackKeyProcess()) {
            IsPlaying = false;
            LssProc.BlinkSprite(Target.RewardDetail.MainWindowSprite, Target, "bt_close_on", false, () => {
                Target.RewardDetail.CloseWindow(() => {
                    Target.Fader.SetGameObjectActive(false);
                    ReturnSub();


                    IsPlaying = true;
                });
            });
        }
    }
}

/// <summary>
/// Shows each queued reward entry in its own dialog, then waits 60 frames or a level-2 skip before
/// Wait2.
/// </summary>
public class QuestFailedCheck : DungeonResultFailedStateBase {
    private const int TotalFrames = 60;
    private int CurrentFrame;
    private List<ComsumableItemMaster.RewardResultEntry> cleared;

    public override void OnEnter() {
        base.OnEnter();

        // The queue is rebuilt empty on every entry into the state.
        cleared = new List<ComsumableItemMaster.RewardResultEntry>();
        CurrentFrame = 0;
    }

    public override void OnFrame() {
        base.OnFrame();

        // Each pass opens the first entry and removes it, then returns early. The next entry waits
        // until QuestFailedReward returns here.
        if (cleared.Count > 0) {
            IsPlaying = false;
            Target.RewardDetail.OpenDialog(cleared[0], () => {
                Target.Fader.PlayHalfBlack(-10);
                GoSub(DungeonResultSceneFailedStates.QuestFailedReward);

                IsPlaying = true;
            });
            cleared.RemoveAt(0);
            return;
        }

        if (InputExt.InputAnyFirstDown())
            Target.ResultStateSkipLevel = 2;

        if (Target.ResultStateSkipLevel >= 2) {
            Next(DungeonResultSceneFailedStates.Wait2);
        }

        ++CurrentFrame;
        // Without a tap, CurrentFrame reaches 60 on the 60th OnFrame call.
        if (CurrentFrame >= TotalFrames) {
            Next(DungeonResultSceneFailedStates.Wait2);
        }
    }

    public override void OnLeave() {
        base.OnLeave();
    }
}

/// <summary>
/// Pauses for up to 60 frames before moving to the state given at construction, or leaves at once
/// once the shared skip level meets its threshold.
/// </summary>
public class WaitFailedState : DungeonResultFailedStateBase {
    private const int TotalFrames = 60;
    private DungeonResultSceneFailedStates next;
    private int skipLevel;

    private int CurrentFrame;

    /// <summary>
    /// With this constructor a tap stores Int32.MaxValue, which meets every threshold in the later
    /// states.
    /// </summary>
    public WaitFailedState(DungeonResultSceneFailedStates n) : this(n, Int32.MaxValue) { }

    public WaitFailedState(DungeonResultSceneFailedStates n, int skipQuestLevel) {
        this.next = n;
        this.skipLevel = skipQuestLevel;
    }

    public override void OnEnter() {
        base.OnEnter();

        CurrentFrame = 0;
    }

    public override void OnFrame() {
        base.OnFrame();

        // A tap stores this state's own threshold rather than raising the current level.
        if (InputExt.InputAnyFirstDown())
            Target.ResultStateSkipLevel = this.skipLevel;

        if (Target.ResultStateSkipLevel >= this.skipLevel) {
            Next(this.next);
        }

        CurrentFrame++;
        if (CurrentFrame >= TotalFrames) {
            Next(this.next);
        }
    }

    public override void OnLeave() {
        base.OnLeave();
    }
}

/// <summary>
/// Runs the star display for up to 120 frames. Leaving by time or by tap both finish it immediately
/// in OnLeave.
/// </summary>
public class SetStarFailedState : DungeonResultFailedStateBase {
    private int CurrentFrame;

    public override void OnEnter() {
        base.OnEnter();

        CurrentFrame = 0;
        Target.WindowResultValue.SetStarResultData();
    }

    public override void OnFrame() {
        base.OnFrame();

        if (InputExt.InputAnyFirstDown())
            Target.ResultStateSkipLevel = 1;

        if (Target.ResultStateSkipLevel >= 1) {
            Next(DungeonResultSceneFailedStates.Wait1);
        }

        ++CurrentFrame;
        // The int frame counter is compared with 120.0f, so the state ends on the 120th OnFrame
        // call.
        if (CurrentFrame >= 120.0f) {
            Next(DungeonResultSceneFailedStates.Wait1);
        }
    }

    public override void OnLeave() {
        base.OnLeave();
        Target.WindowResultValue.SetStarResultDataImmeidate();
    }
}

public class ApplyingMoneyAndScoreFailedState : DungeonResultFailedStateBase {
    private int CurrentFrame;

    /// <summary>
    /// Resets the shared skip level to -1, so no skip stored before this state carries into the
    /// ones that follow.
    /// </summary>
    public override void OnEnter() {
        base.OnEnter();

        Target.ResultStateSkipLevel = -1;
        CurrentFrame = 0;
    }

    public override void OnFrame() {
        base.OnFrame();

        if (InputExt.InputAnyFirstDown())
            Target.ResultStateSkipLevel = 1;

        if (Target.ResultStateSkipLevel >= 1) {
            Next(DungeonResultSceneFailedStates.SetStar);
        }

        ++CurrentFrame;
        // Only the timed path calls the effect callbacks 3 and 4. For frames 1 to 119, the display
        // is drawn for the current frame count.
        if (CurrentFrame >= 120.0f) {
            Target.WindowResultValue.CallbackForEffect(3);
            Target.WindowResultValue.CallbackForEffect(4);
            Next(DungeonResultSceneFailedStates.SetStar);
        }
        else {
            Target.WindowResultValue.SetDataInFrame(CurrentFrame);
        }
    }

    public override void OnLeave() {
        base.OnLeave();

        // Final score values are set on leave, which covers both a tap skip and the timeout.
        Target.WindowResultValue.SetScoreResultData();
    }
}

/// <summary>
/// Final screen: it shows the next button, allows equip changes, and plays the tutorial skit when
/// CallTutorial is set.
/// </summary>
public class WaitUserInputFailedState : DungeonResultFailedStateBase {
    public override void OnEnter() {
        base.OnEnter();

        Target.TsugiheButton.SetGameObjectActive(true);

        Target.UIForClearStage.OnChangeEquipClicked = () => {
            Target.WindowEquip.WindowState.ClearSelectedState();
            Target.WindowEquip.gameObject.SetActive(true);
            LssProc.SetGameObjectActive(Target.WindowEquip.CloseButton, true);
            Target.WindowEquip.RedrawPage();
            Target.WindowEquip.PrepareIcons(() => {
                Target.WindowEquip.SetIcons();
            });
        };

        if (Target.CallTutorial) {
            Target.SetStartPlaySkit("skit916", () => {
                // The TutorialResult flag is added only when the skit's callback runs, and
                // AddIfNotExists keeps it from being stored twice.
                Target.GetLocalDocuments().OtherFlags.AddIfNotExists("TutorialResult");
            });
        }
    }

    public override void OnFrame() {
        base.OnFrame();

        if (Target.TreasureOpenedStateTouchProcess())
            return;

        // Either the button's text part or the back key plays the sound and blinks the button. New
        // items and treasures are cleared before the exit is set and the state moves to None.
        if (InputExt.MouseProcessIfDown(Camera.main, Target.TsugiheButtonSprite.CheckProcForPart("text")) || InputExt.IfBackKeyProcess()) {
            AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE01);
            LssProc.BlinkSpritesForUI(Target.TsugiheButtonSprite, Target, Target.tsugiheButtonParts, () => {
                Target.GetMainGameData().ClearNewItemData();
                Target.GetMainGameData().ClearTreasures();
                Target.SetTouchToExit();
                Next(DungeonResultSceneFailedStates.None);
            });
        }
    }
}
