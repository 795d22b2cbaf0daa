/*
 * Plays a cut-in animation once from frame 0 and hides it again when it ends.
 */
using System;
using UnityEngine;

public class CautionCutInComponent : LocalMono {
	public SsSprite MainSprite;

	protected override void OnStart() {
		base.OnStart();
		LssProc.SetGameObjectActive(MainSprite, false);
	}

	public void PlayCutInAndFinishAuto(Action OnCutInFinished) {
		LssProc.SetGameObjectActive(MainSprite, true);
		MainSprite.AnimFrame = 0f;
		MainSprite.PlayDirection = SsAnimePlayDirection.Forward;
		// The caller's callback runs before the sprite is hidden.
		MainSprite.AnimationFinished = (sss) => {
			OnCutInFinished();
			LssProc.SetGameObjectActive(MainSprite, false);
		};
		MainSprite.Play();

	}
}
