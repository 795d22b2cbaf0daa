/*
 * Spore effect that plays its animation once from the start frame. When the animation finishes,
 * cof unregisters the effect from the stage and releases it, and contact with the main character
 * uses only the base handling.
 */
using UnityEngine;

/// <summary>
/// E100BulletScript class
/// </summary>
public class E100BulletScript : BulletBaseScript
{
	protected override void OnStart()
	{
		base.OnStart();
		ThisSprite.AnimFrame = ThisSprite.StartFrame;
		ThisSprite.PlayCount = 1;
		ThisSprite.AnimationFinished = this.cof;
		ThisSprite.Play();
	}

	public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar (targetChar, state);
	}

	void cof(SsSprite sss)
	{
		theStage.UnregisterBullet(this);
		ReleaseOnLastUpdate();
	}
}
