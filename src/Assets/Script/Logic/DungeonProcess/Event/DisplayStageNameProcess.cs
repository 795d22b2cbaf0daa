/*
 * Waits 30 counted frames once a stage-name texture exists, then plays the stage-name animation
 * once. From animation frame 22 it shows the name particle, and when the animation ends it hides
 * both and calls OnStageNameDisplayFinished.
 */
using System;
using UnityEngine;

public class DisplayStageNameProcess : EventObject
{
	private int f;
	public System.Action OnStageNameDisplayFinished = ()=>{};
	public override void OnFrame()
	{
		base.OnFrame();
		if (!theStage.IsPlaying()) return;
		if (theStage.StageNameTexture == null) return;

		// The counter only advances while the stage is playing and the texture is set, so pauses
		// delay the display.
		f++;
		if (f == 30)
		{
			theStage.DungeonStageName.gameObject.SetActive(true);
			theStage.DungeonStageName.SetNewTexture("name", theStage.StageNameTexture);
			theStage.DungeonStageName.PlayCount = 1;
			theStage.DungeonStageName.AnimationFinished = s =>
			{
				theStage.DungeonNameParticle.gameObject.SetActive(false);
				theStage.DungeonStageName.gameObject.SetActive(false);
				OnStageNameDisplayFinished();
			};
			LssProc.SetFrameCallback(theStage.DungeonStageName, theStage, (sf, isEnd) =>
			{
				if (sf >= 22)
				{
					theStage.DungeonNameParticle.gameObject.SetActive(true);
					return true;
				}
				return false;
			});
			theStage.DungeonStageName.Play();
			theStage.UnregisterActionInFrame(this);
		}
	}
}
