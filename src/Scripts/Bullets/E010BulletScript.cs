/*
 * Bullet that flies straight toward the target at 25 units per frame, with its sprite turned
 * toward its flight. Below the stage's sea level it stops moving. Hitting the main character hides
 * it, and it is removed on the following frame.
 */
using UnityEngine;

public class E010BulletScript : BulletBaseScript
{
	private Vector2 Vel;
	private enum E010BulletState
	{
		None,
		ReadyToRemove
	}
	private E010BulletState bState = E010BulletState.None;
	private bool expFlag;

	private bool isExpPlaying;
	private bool isTailPlaying;
	protected override void OnStart()
	{
		expFlag = false;
		bState = E010BulletState.None;
		E010Script p = this.Parent as E010Script;
		// Base start-up runs only when the parent is an E010Script.
		if(p == null)
		{
            return;
		}
		base.OnStart();

		LssProc.SetMeAndRendererEnable(ThisSprite, true);
	}
	public override void OnFrame()
	{
		base.OnFrame();

		switch (bState)
		{
		
			// Only ReadyToRemove acts, so removal happens on the OnFrame after a hit.
			case E010BulletState.ReadyToRemove:
			theStage.UnregisterBullet(this);
			ReleaseOnLastUpdate();
			bState = E010BulletState.None;
			break;
		}
	
	}
	public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar(targetChar, state);

		if(!targetChar.GetIsGuarding())
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE17);
		}
		hitted ();
	}
	void hitted()
	{
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		bState = E010BulletState.ReadyToRemove;
	}
	public override void SetStatus(GameObject dst)
	{
		base.SetStatus(dst);

		var pos = dst.transform.position - this.transform.position;
		pos.Normalize();

		// Adds 3π/4 (135°) to the travel angle before converting to degrees. A target straight to
		// the right gives atan2 = 0, so the sprite turns 135°.
		float ang = Mathf.Atan2(pos.y, pos.x) + Mathf.PI * 3/4;
		ThisSprite.transform.localRotation = Quaternion.identity;
		Ext.Rotate2D (ThisSprite, ang * 180 / Mathf.PI);
		// 25 units per frame, fixed at aim time, so the bullet does not home.
		Vel = pos * 25f;
	}
	protected override void OnMainProcess()
	{
		base.OnMainProcess();

		var sealvl = Parent.theStage.SeaLevel.transform.position;
		// Below sea level it simply stops moving; no explosion or removal follows from this.
		if(sealvl.y > this.transform.position.y)
		{
			return;
		}
		this.transform.Translate(Vel);
	}
}
