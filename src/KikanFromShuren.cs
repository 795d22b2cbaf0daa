/*
 * Ends a failed training-ground run. It shows the treasure windows together with a message that
 * the treasures cannot be taken home, then reports the failed result to the server. OnEnter
 * darkens the fader and brings the clear-stage UI in front of it. It plays the treasure windows,
 * and their callback shows the treasures and opens the message window once. Closing that window
 * calls Result. Result sends the stage, the character's HP percentage and the session beat count,
 * with zeros and nulls for the other values. On success it reads back character and stock data,
 * clears the paused, new-item and treasure data, runs the retire handling and ends the state
 * machine. On failure it opens the error scene. OnFrame drives the message window's wait every
 * frame.
 */
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class KikanFromShuren : DungeonResultStateBase
{
	private bool windowOpened;

	public KikanFromShuren()
		: base()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.windowOpened = false;
		// The fader is set at -300 and the UI at -305, and the fader later moves to -450 once the
		// message window has started.
		this.Target.Fader.PlayHalfBlack(-300f);
		Ext.SetLocalPositionZ(this.Target.UIForClearStage, -305f);
		this.Target.UIForClearStage.PlayTreasureWindows(delegate
		{
			LocalMonoExt.SetGameObjectActive(this.Target.UIForClearStage.EffectLayer, true);
			// The callback can run more than once. Only the effect layer is turned on at every
			// call, while the rest runs only on the first call.
			if (this.windowOpened)
			{
				return;
			}
			this.windowOpened = true;
			this.Target.UIForClearStage.SetTreasuresActive(true);
			this.Target.FailedWindowNotHogo.OnWindowCloseClicked = delegate
			{
				this.Result();
			};
			this.Target.FailedWindowHogo.WindowText.alignment = TextAlignment.Left;
			string message = "修練場では、クリアしないと\n宝箱を持ち帰れません。";
			this.Target.FailedWindowNotHogo.SetActiveAndStart(message, delegate
			{
				this.Target.Fader.PlayHalfBlack(-450f);
				this.Target.FailedWindowNotHogoSprite.SetPictAreaTemporary("bt_ok", 0, 0);
			});
		});
	}

	public override void OnFrame()
	{
		base.OnFrame();
		this.Target.FailedWindowNotHogoWait();
	}

	private void Result()
	{
		HSDLocalDocuments local = base.Target.GetLocalDocuments();
		MainGameData mainGameData = base.Target.GetMainGameData();
		HSDCharaEntry currentChara = local.CurrentChara;
		UA.CustomForFlag("DungeonFailed", "Stage", string.Format("stage{0}", local.CurrentTryingStageId));
		HCObjectsExchange hcobjectsExchange = new HCObjectsExchange();
		// The success callback replaces the local character and stock data with the server's
		// updated models before clearing the session data.
		hcobjectsExchange.ApplyDungeonResult(this.Target, null, null, local.CurrentTryingStageId, currentChara.LiveHPPerCent, 0, 0, 0, null, mainGameData.SessionBeatCount, delegate(JsonData dat, Dictionary<string, string> hed)
		{
			BCJsonDataExt.GetBCUserCharEntries(BCJsonDataExt.GetUpdateModels(dat)).ForEach(delegate(JsonData e)
			{
				local.ReadCharInfo(e);
			});
			local.ReadUserStockInfo(BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(dat)));
			PauseData.DeletePausedData();
			WaitingScene.ReserveIntersticial();
			this.Target.GetMainGameData().ClearNewItemData();
			this.Target.GetMainGameData().ClearTreasures();
			this.Target.ProcessOnStartRetire();
			// None is set only after the server confirms, so the scene cannot end before the local
			// data has been updated.
			base.Next(DungeonResultSceneStates.None);
		}, delegate(string err)
		{
			GlobalErrorScene.LoadErrorScene(SceneNameCode.DungeonResultFailedNoHogo, err);
		});
	}
}
