/*
 * Bullet that waits WaitFrames frames and then flies in a straight line at 35 units per frame, in
 * the direction fixed by SetStatus. It ends when it hits the main character or drops below the
 * stage's sea level. Either ending hides the sprite, stops the tail particle and plays the
 * explosion. The bullet then removes itself once the explosion has finished playing.
 */
using UnityEngine;

public class B021BulletScript : BulletBaseScript
{
	private Vector2 Vel;
	public enum B021BulletState
	{
		None,
		Waiting,
		Shooting,
		ReadyToRemove
	}
	public B021BulletState bState;
	private bool expFlag;

	public int WaitFrames = 0;

	private int shotFrameCount = 0;

	private bool isExpPlaying;
	private bool isTailPlaying;
	public ParticleControllerBase exp;
	private ParticleControllerBase tail;
	protected override void OnStart()
	{
		expFlag = false;
		shotFrameCount = 0;
		bState = B021BulletState.Waiting;
		B021Script p = this.Parent as B021Script;
		// Base start-up and particle setup run only when the parent is a B021Script.
		if(p == null)
		{
			return;
		}
		base.OnStart();

		// The particle controllers are requested only when missing, so a restarted bullet reuses
		// them.
		if(tail == null)
		{
			tail = theStage.ParticleSources.ProvideDarkTailParticle(this.transform);
		}
		if(exp == null)
		{
			exp = theStage.ParticleSources.ProvideDarkExpParticle(this.transform);
		}

		LssProc.SetMeAndRendererEnable(ThisSprite, true);
		tail.PlayMainParticle();
		exp.StopParticle();
	}
	public override void OnFrame()
	{
		base.OnFrame();

		switch (bState)
		{
			case B021BulletState.Waiting:
				// Checked before incrementing, so WaitFrames 0 shoots on the first frame, while
				// WaitFrames 3 switches on the fourth frame.
				if(shotFrameCount >= WaitFrames)
				{
					bState = B021BulletState.Shooting;
				}
				shotFrameCount++;
				break;
			case B021BulletState.Shooting:
				break;
			case B021BulletState.ReadyToRemove:
				// Removal is held back until the explosion stops playing, so the effect is not cut
				// short.
				if(exp.IsPlaying)
				{
					break;
				}
				theStage.UnregisterBullet(this);
				ReleaseOnLastUpdate();
				// Setting None keeps the unregister and release from running again.
				bState = B021BulletState.None;
				break;
		}
	
	}
	public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar(targetChar, state);
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		tail.StopParticle ();
		exp.PlayMainParticle ();

		if(!targetChar.GetIsGuarding())
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
		}
		bState = B021BulletState.ReadyToRemove;
	}
	protected override void OnMainProcess()
	{
		// A waiting bullet skips the base processing and does not move.
		if(bState == B021BulletState.Waiting)
		{
			return;
		}
		base.OnMainProcess();

		var sealvl = Parent.theStage.SeaLevel.transform.position;
		// Once below sea level the bullet explodes instead of moving that frame.
		if(sealvl.y > this.transform.position.y)
		{
			onGrounded();
			return;
		}
		this.transform.Translate(Vel);

	}
	public override void SetStatus(GameObject dst)
	{
		base.SetStatus(dst);
		// The direction is measured once, so the bullet does not home. A target offset of (300,
		// 400) normalizes to (0.6, 0.8) and gives Vel (21, 28); z is dropped because Vel is a
		// Vector2.
		var pos = dst.transform.position - this.transform.position;
		pos.Normalize();

		ThisSprite.transform.localRotation = Quaternion.identity;
		Vel = pos * 35f;
	}
	private void onGrounded()
	{
		// Guards against exploding more than once while the bullet sits below sea level.
		if(expFlag)
		{
			return;
		}
		expFlag = true;

		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		tail.StopParticle ();
		exp.PlayMainParticle ();
		bState = B021BulletState.ReadyToRemove;
	}

	public override void SetParticlePause(bool b)
	{
		base.SetParticlePause(b);
		if(b)
		{
			// Records which particles were playing, so that resuming restarts only those.
			isExpPlaying = exp.IsPlaying;
			isTailPlaying = tail.IsPlaying;

			if(exp.IsPlaying)
			{
				exp.MainParticle.Pause ();
			}
			if(tail.IsPlaying)
			{
				tail.MainParticle.Pause ();
			}
		}
		else
		{
			if(isExpPlaying)
			{
				exp.MainParticle.Play();
			}
			if(isTailPlaying)
			{
				tail.MainParticle.Play ();
			}
		}
	}
}
