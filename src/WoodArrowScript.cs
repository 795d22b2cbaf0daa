/*
 * An arrow bullet: SetStatus sets gravity and a launch speed toward a target and enters Shooting,
 * where each frame turns the sprite to the flight angle and moves it along the gravity simulation.
 * When the simulation stops, the arrow is snapped to the ground, shows its last frame and counts
 * ttl down until removal. Hit tests exist only while Shooting or Staying.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WoodArrowScript : BulletBaseScript {
	enum LocalState {
		None,
		Shooting,
		Staying,
		Ground,
		ReadyToRemove,
	};
	protected int ttl;
	public override IEnumerable<AttackingParts> GetAttackHitTests()
	{
		if(state != LocalState.Shooting && state != LocalState.Staying)
			yield break;
		if(!HasHitJudge()) {
			yield break;
		}
		workAParts.Source = ThisSprite;
		attack.Radius = Radius;
		yield return workAParts;
	}

	ReboundGravity2DNumber gra;
	LocalState state;
	Vector3 gravity;
	Vector3 speed;
	protected override void OnAwake ()
	{
		base.OnAwake ();
		gra = new ReboundGravity2DNumber(0, 8);
		state = LocalState.None;
	}
	protected override void OnStart ()
	{
		base.OnStart ();
		gra.SetReboundCo(0);
		gra.SetReboundHeight(8);
	}
	
	float finalDeg;

	protected virtual void SetArrowGravity() {
		gravity.Set(0, -gravityForBullet, 0);
	}
	protected virtual void SetArrowInitialSpeed(GameObject dst, ref Vector3 speed) {
		var dpos = dst.transform.position;
		float vx;
		float vy;
		// Aims at a random point up to 128 units left of the target in x, with vertical speed
		// fixed at 16.
		float dx = dpos.x - transform.position.x + Random.Range(-128f, 0f);
		vy = 16;
		vx = -CalculateVxForShooting(-dx, gravityForBullet, theStage.MainChara.CurrentSpeed, vy);
		speed.Set(vx, vy, 0);
	}

	public override void SetStatus(GameObject dst) {
		gravity = Vector3.zero;
		speed = Vector3.zero;
		SetArrowGravity();
		SetArrowInitialSpeed(dst, ref speed);

		// 射出速度を計算する
		gra.SetParameters(transform.localPosition, speed, gravity);
		state = LocalState.Shooting;
	}
	
	public override void OnFrame ()
	{
		if(state == LocalState.None)
			return;
		// Released once, then set to None so later frames return immediately.
		if(state == LocalState.ReadyToRemove) {
			theStage.UnregisterBullet(this);
			ReleaseOnLastUpdate();
			state = LocalState.None;
			return;
		}
		if(state == LocalState.Staying) {
			if(OnJudgeAutoDelete()) {
            theStage.UnregisterBullet(this);
            ReleaseOnLastUpdate();
			}
			return;
		}
		if(gra.IsMoving) {
			// Updated only while moving, so after landing the field keeps the last flight angle.
			finalDeg = gra.CurrentSpeedAngle +90;
		}else {
			gra.SetReboundHeight(0);
			gra.SetHeightToGround();
			state = LocalState.Ground;
			ThisSprite.AnimFrame = ThisSprite.EndFrame;
		}
		
		if(state == LocalState.Shooting) {
			Ext.Set2DAngle(this, finalDeg);
			// Position is read before the step, so the drawn position trails the simulation by one
			// frame.
			transform.localPosition = gra.CurrentValue;
			gra.OnFrame();
		}else if(state == LocalState.Ground) {
			transform.localPosition = gra.CurrentValue;
			OnGrounded();
		}
	}
	protected virtual void OnGrounded() {
		// Decremented once per grounded frame; at its default 0 the first grounded frame already
		// readies removal.
		ttl --;
		if(ttl <=0) {
			SetStateReadyToRemove();
		}
	}
	
	public void SetStateReadyToRemove() {
		state = LocalState.ReadyToRemove;
	}
	protected void SetStateStaying() {
		state = LocalState.Staying;
	}
	protected void SetStateNone() {
		state = LocalState.None;
	}
}
