/*
 * Arcing fire projectile. SetStatus builds a downward gravity and an initial velocity aimed near
 * the target's x, and loads them into a ReboundGravity2DNumber. While Shooting, OnFrame follows
 * that curve and turns the sprite to its travel angle. When the curve stops, OnFrame snaps it to
 * the ground and calls OnGrounded, which hides the sprite and swaps the tail particle for the
 * explosion. Removal waits in ReadyToRemove until the explosion stops. Hit tests are produced only
 * while Shooting or Staying.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// E071BulletScript class
/// </summary>
public class E071BulletScript : BulletBaseScript
{
	public ParticleControllerBase exp;
	ParticleControllerBase tail;

	bool isExpPlaying;
	bool isTailPlaying;

	enum LocalState
	{
		None,
		Shooting,
		Staying,
		Ground,
		ReadyToRemove,
	}

	bool expFlag;

	protected int ttl;
	LocalState state;

	ReboundGravity2DNumber gra;
	float finalDeg;

	Vector3 gravity;
	Vector3 speed;

	#region implemented abstract members of AttackObject

	public override System.Collections.Generic.IEnumerable<AttackingParts> GetAttackHitTests ()
	{
		// Yields the single reused workAParts only in flight or while staying, so a grounded or
		// exploding bullet deals no damage.
		if (state == LocalState.Shooting || state == LocalState.Staying) {
			workAParts.Source = ThisSprite;
			attack.Radius = this.Radius;
			yield return workAParts;
		} else {
			yield break;
		}
	}

	#endregion

	protected override void OnAwake()
	{
		base.OnAwake();
		gra = new ReboundGravity2DNumber(0,8);
		state = LocalState.None;
	}

	protected override void OnStart ()
	{
		base.OnStart ();
		gra.SetReboundCo(0);
		gra.SetReboundHeight(8);
		expFlag = false;
		// Particle controllers are fetched only when still null, so a reused object keeps its
		// existing ones.
		if (tail == null) {
			tail = theStage.ParticleSources.ProvideFireTailParticle(this.transform);
		}
		if (exp == null) {
			exp = theStage.ParticleSources.ProvideFireExpParticle(this.transform);
		}
		LssProc.SetMeAndRendererEnable(ThisSprite, true);
		tail.PlayMainParticle();
		exp.StopParticle();
	}

	protected virtual void SetArrowGravity(ref Vector3 gravity)
	{
		gravity.Set(0,-gravityForBullet,0);
	}

	protected virtual void SetArrowInitialSpeed(GameObject dst, ref Vector3 speed)
	{
		// The target is randomly undershot by 0 to 128 units. Example: target x 400, own x 100 and
		// a random -50 give toX 250.
		float toX = dst.transform.position.x - this.transform.position.x + UnityEngine.Random.Range(-128f, 0f);
		float vy = 16f;
		// vy is fixed at 16. The distance passed in and the result are both negated, and the main
		// character's current speed is included in the horizontal speed calculation.
		var vx = -CalculateVxForShooting (-toX, gravityForBullet,theStage.MainChara.CurrentSpeed, vy);
		speed.Set(vx,vy,0);
	}

	public override void SetStatus (GameObject dst)
	{
		gravity = Vector3.zero;
		speed = Vector3.zero;

		SetArrowGravity (ref gravity);
		SetArrowInitialSpeed (dst, ref speed);

		// The curve starts from the local position, and OnFrame writes its values back to
		// localPosition.
		gra.SetParameters(this.transform.localPosition, speed, gravity);
		state = LocalState.Shooting;
	}

	public override void OnFrame()
	{
		if (state == LocalState.None) {
		} else if (state == LocalState.ReadyToRemove) {
			if (!exp.IsPlaying) {
				theStage.UnregisterBullet(this);
				ReleaseOnLastUpdate();
				state = LocalState.None;
			}
		} else if (state == LocalState.Staying) {
			if (OnJudgeAutoDelete()) {
				theStage.UnregisterBullet (this);
				ReleaseOnLastUpdate ();
			}
		} else {

			if (gra.IsMoving) {
				// 暫定 + 90度。スプライトのつくりが上向きだから。
				finalDeg = gra.CurrentSpeedAngle + 90;
			} else {
				// The arc has ended: rebound height is zeroed, the value is pinned to the ground,
				// and the sprite is held on its last frame. The Ground branch below runs in this
				// same frame.
				gra.SetReboundHeight(0);
				gra.SetHeightToGround();
				state = LocalState.Ground;
				ThisSprite.AnimFrame = ThisSprite.EndFrame;
			}

			if (state == LocalState.Shooting) {
				this.Set2DAngle (finalDeg);
				this.transform.localPosition = gra.CurrentValue;
				gra.OnFrame ();
			} else if (state == LocalState.Ground) {
				this.transform.localPosition = gra.CurrentValue;

				OnGrounded ();
			}
		}
	}

	protected virtual void OnGrounded()
	{
		// expFlag limits this to once per OnStart. ttl is not assigned in this class, so from its
		// default 0 the first landing makes it -1 and marks the bullet for removal.
		if (expFlag == false)
		{
			expFlag = true;
			ttl--;
			if (ttl <= 0)
			{
				SetStateReadyToRemove();
			}
			LssProc.SetMeAndRendererEnable(ThisSprite, false);
			tail.StopParticle();
			exp.PlayMainParticle();
		}
	}

	public void SetStateReadyToRemove()
	{
		state = LocalState.ReadyToRemove;
	}

	protected void SetStateStaying()
	{
		state = LocalState.Staying;
	}

	protected void SetStateNone()
	{
		state = LocalState.None;
	}

	public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState state)
	{
		// On contact the sprite is hidden and the explosion played, but the state is not changed
		// here. The hit sound plays only when the character is not guarding.
		base.CollidedWithMainChar (targetChar, state);
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		tail.StopParticle();
		exp.PlayMainParticle();
		if (!targetChar.GetIsGuarding())
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
		}
	}

	public override void SetParticlePause(bool b)
	{
		base.SetParticlePause(b);
		if (b)
		{
			// Records which particles were playing when paused, so that unpausing resumes only
			// those.
			isExpPlaying = exp.IsPlaying;
			isTailPlaying = tail.IsPlaying;
			if (exp.IsPlaying)
			{
				exp.MainParticle.Pause();
			}
			if (tail.IsPlaying)
			{
				tail.MainParticle.Pause();
			}
		}
		else
		{
			if (isExpPlaying)
			{
				exp.MainParticle.Play();
			}
			if (isTailPlaying)
			{
				tail.MainParticle.Play();
			}
		}
	}
}
