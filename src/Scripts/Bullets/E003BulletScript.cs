/*
 * Water-ball arrow thrown by E003Script. On start it takes the parent's Action2Animation, attaches
 * a water tail particle and starts a state manager in Moving. Flight comes from WoodArrowScript,
 * using gravity 0.35 and the launch speed set in SetArrowInitialSpeed. Hitting the main character
 * switches off hit detection, moves to Splashing and plays Action4Animation once. When that
 * animation ends, cnm unregisters and releases the bullet. The Moving and Slash states add nothing
 * beyond their base OnFrame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class E003BulletScript : WoodArrowScript
{
	class ThisState:StateBase<E003BulletScript, E003BulletState>
	{
	}

	enum E003BulletState
	{
		None,
		Moving,
		Splashing,
	}

	class Moving : ThisState
	{
		public override void OnFrame()
		{
			base.OnFrame();
		}

	}
	class Slash : ThisState
	{
		public override void OnFrame()
		{
			base.OnFrame();
		}
	}

	class E003BulletStateManager:BaseManager<E003BulletScript, E003BulletState>
	{
		protected override void SetupStates()
		{
			base.SetupStates();
			RegisterState(E003BulletState.Moving, new Moving());
			RegisterState(E003BulletState.Splashing, new Slash());
		}
	}
	ParticleControllerBase tail;
	E003BulletStateManager man;
	/// <summary>
	/// Passed by reference to RegisterParticleIfNew, which can update it.
	/// </summary>
	int pid = -1;

	protected override void OnStart()
	{
		E003Script p = this.Parent as E003Script;
		// Nothing is set up unless the parent is an E003Script, including the manager that OnFrame
		// uses.
		if (p == null)
		{
			return;
		}
		LssProc.SetAnimeSafety (ThisSprite, p.Action2Animation);
		base.OnStart();
		ThisSprite.Play();
		tail = RegisterParticleIfNew(ref pid, theStage.ParticleSources.ProvideWaterTailParticle (this.transform));
		tail.PlayMainParticle();

		man = new E003BulletScript.E003BulletStateManager ();
		man.Setup (this, E003BulletState.Moving);
	}

	public override void OnFrame()
	{
		base.OnFrame();
		man.Process ();
	}

	protected override float gravityForBullet
	{
		get
		{
			return 0.35f;
		}
	}
	protected override void SetArrowInitialSpeed(GameObject dst, ref Vector3 speed)
	{
		float vx;
		float vy;
		float vz;

		var dpos = dst.transform.position;
		var pos = this.transform.position;
		// The random term subtracts up to 128 from the horizontal gap. For a target 300 units to
		// the right, the gap becomes 172–300.
		vx = dpos.x - pos.x + UnityEngine.Random.Range(-128f,0f);
		// The vertical launch speed is fixed at 8. The horizontal speed is then solved from the
		// gap, gravity, the character's current speed and this vertical speed.
		vy = 8;

		vz = -BulletBaseScript.CalculateVxForShooting(-vx, gravityForBullet, theStage.MainChara.CurrentSpeed, vy);
		speed.Set(vz, vy, 0);
	}
	public override void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar(targetChar, state);

		// Hit detection is turned off first, so GetAttackHitTests yields nothing and the splash
		// cannot hit again.
		UnsetHitJudge ();
		man.Next (E003BulletState.Splashing);

		E003Script e = Parent as E003Script;
		// cnm runs when the splash animation ends, removing the bullet.
		LssProc.PlayOnce(ThisSprite, e.Action4Animation, cnm);

		if(!targetChar.GetIsGuarding())
		{
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE17);
		}
	}

	public override System.Collections.Generic.IEnumerable<AttackingParts> GetAttackHitTests()
	{
		// Yields an empty sequence once hit detection is off.
		if (!HasHitJudge()) {
			yield break;
		}
		workAParts.Source = ThisSprite;
		attack.Radius = Radius;
		yield return workAParts;
	}

	public override void SetParticlePause(bool b)
	{
		// The tail is paused or played without recording its prior state, so resuming always plays
		// it.
		if(b)
		{
			tail.MainParticle.Pause ();
		}
		else
		{
			tail.MainParticle.Play();
		}
	}

	void cnm()
	{
		man.Next (E003BulletState.None);
		theStage.UnregisterBullet(this);
		ReleaseOnLastUpdate();
	}
}
