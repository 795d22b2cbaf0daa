/*
 * Plays the treasure-opening sequence of a cleared result and then moves to
 * DisplayTreasuresAndWaitUserInput. OnEnter layers the fader and UI like KikanFromShuren and plays
 * the treasure windows, showing the treasures once. It also registers a handler that runs
 * NewTreasures as a sub-state for each opened cell whose item is new. OnFrame drives the UI until
 * it reports it has finished, or until input or an earlier skip makes the shared skip level 3 or
 * more. OnLeave forces every window and treasure open and shows the next button, so any early exit
 * still leaves the full result on screen.
 */
using UnityEngine;

public class OpeningTreasuresState : DungeonResultStateBase
{
	private bool windowOpened;

	public OpeningTreasuresState()
		: base()
	{
	}

	public override void OnEnter()
	{
		base.OnEnter();
		this.windowOpened = false;
		this.Target.Fader.PlayHalfBlack(-300f);
		Ext.SetLocalPositionZ(this.Target.UIForClearStage, -305f);
		this.Target.UIForClearStage.PlayTreasureWindows(delegate
		{
			LocalMonoExt.SetGameObjectActive(this.Target.UIForClearStage.EffectLayer, true);
			if (this.windowOpened)
			{
				return;
			}
			this.windowOpened = true;
			this.Target.UIForClearStage.SetTreasuresActive(true);
		});
		this.Target.UIForClearStage.OnTreasureCellOpened = delegate(int n)
		{
			// Cells whose NewGetIds flag is false open without the detail sub-state. The cell
			// index n becomes the Arguments value that NewTreasuresState reads.
			if (!this.Target.NewGetIds[n])
			{
				return;
			}
			base.GoSub(DungeonResultSceneStates.NewTreasures, n);
		};
	}

	public override void OnFrame()
	{
		base.OnFrame();
		if (InputExt.InputAnyFirstDown())
		{
			this.Target.ResultStateSkipLevel = 3;
		}
		if (this.Target.ResultStateSkipLevel >= 3)
		{
			base.Next(DungeonResultSceneStates.DisplayTreasuresAndWaitUserInput);
		}
		if (this.Target.UIForClearStage.IsFinishedProcessing())
		{
			base.Next(DungeonResultSceneStates.DisplayTreasuresAndWaitUserInput);
		}
		else
		{
			this.Target.UIForClearStage.OnFrame();
		}
	}

	public override void OnLeave()
	{
		base.OnLeave();
		// A skip can leave before the windows' callback has run, so the windows are opened here
		// instead, and the flag blocks a second opening.
		if (!this.windowOpened)
		{
			this.windowOpened = true;
			this.Target.UIForClearStage.ForceOpenWindow();
		}
		this.Target.UIForClearStage.OpenAllImmediate();
		LssProc.SetGameObjectActive(this.Target.TsugiheButtonSprite, true);
	}
}
