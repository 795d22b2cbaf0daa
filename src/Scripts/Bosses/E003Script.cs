/*
 * Enemy driven by a state manager. It steps -1 each frame for 60 frames, then, if on screen, plays
 * Action1Animation. When that animation ends, it spawns a water-ball bullet and waits 180 frames.
 * Next it plays Action3Animation once while moving +4 per frame. When that animation ends, it goes
 * back to shooting if on screen, otherwise back to walking. Only Walking, PrepareShot,
 * WaitForEscape, TriggerEscaping and Escaping are registered with the manager.
 */
using UnityEngine;

public class E003Script : EnemyScript, SubDEGObjectOwner
{
	public E003BulletScript Bullet;
	public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;
	public SsAnimation Action3Animation;
	public SsAnimation Action4Animation;

	public UnityEngine.GameObject PrefabForWaterBall;

	static int ballId;
	enum E003State
	{
		None,
		Walking,
		Standing,
		PrepareShot,
		WaitForEscape,
		Shot,
		TriggerEscaping,
		Escaping
	}

	/// <summary>
	/// Binds StateBase to this enemy and its enum, so the states reach the enemy through Target.
	/// </summary>
	class ThisState:StateBase<E003Script, E003State>
	{
	}
	class TriggerEscaping : ThisState
	{
		public override void OnFrame()
		{
			base.OnFrame();
			var ThisSprite = this.Target.ThisSprite;
			LssProc.SetAnimeSafety(ThisSprite, this.Target.Action3Animation);
			ThisSprite.AnimFrame = 0;
			ThisSprite.PlayCount = 1;
			// Next is called from the animation callback, so the escape movement lasts as long as
			// Action3Animation plays.
			ThisSprite.AnimationFinished = s => 
			{
				LssProc.ReleaseOnfinished(ThisSprite);
				if(this.Target.IsInScreen())
				{
					Next(E003State.PrepareShot);
				}
				else
				{
					Next(E003State.Walking);
				}
			};
			ThisSprite.Play();
			// Switches to Escaping in the same frame, so this state's setup runs only once per
			// escape.
			this.Next(E003State.Escaping);
		}
	}
	class Escaping:ThisState
	{
		public override void OnFrame()
		{
			base.OnFrame();
			// Opposite sign to WalkingState's -1 and four times the speed.
			Target.MoveThis(4f);
		}
	}

	class WaitForEscape : ThisState
	{
		int count;
		public override void OnEnter()
		{
			base.OnEnter();
			count = 0;
		}
		public override void OnFrame()
		{
			base.OnFrame();
			count ++;
			// Strictly greater than 180, so the escape begins on the 181st frame.
			if(count > 180)
			{
				Next(E003State.TriggerEscaping);
				return;
			}

		}
	}


	class PrepareShotState : ThisState
	{
		public override void OnFrame()
		{
			base.OnFrame();
			var ThisSprite = this.Target.ThisSprite;
			var theStage = this.Target.theStage;
			var animation = this.Target.Action1Animation;

			LssProc.SetAnimeSafety (ThisSprite, animation);
			ThisSprite.AnimFrame = 0;
			ThisSprite.PlayCount = 1;
			ThisSprite.AnimationFinished = s => 
			{
				LssProc.ReleaseOnfinished(ThisSprite);
				if(Target.IsLive)
				{
					// No bullet is made if the enemy died during the animation, but the state
					// still advances.
					Target.Bullet = Target.CreateBullet<E003BulletScript>(ballId, e => {
					});
				}
				Next(E003State.WaitForEscape);
			};
			ThisSprite.Play();

			// Leaving PrepareShot keeps OnFrame from restarting the animation on the next frame;
			// the finish callback picks the following state.
			Next (E003State.None);
		}
	}
	class WalkingState:ThisState
	{
		int count;
		public override void OnEnter()
		{
			base.OnEnter();
			count = 0;
		}
		public override void OnFrame()
		{
			base.OnFrame();
			count ++;
			// Strictly greater than 60, so the choice happens on the 61st frame, and that frame
			// does not move.
			if(count > 60)
			{
				if(this.Target.IsInScreen())
				{
					Next(E003State.PrepareShot);
				}
				else
				{
					// Off screen it never shoots; it keeps choosing Walking.
					Next(E003State.Walking);
				}
				return;
			}
			Target.MoveThis(-1f);
		}
	}
	class E003StateManager:BaseManager<E003Script, E003State>
	{
		protected override void SetupStates()
		{
			base.SetupStates();
			RegisterState(E003State.Walking, new WalkingState());
			RegisterState(E003State.PrepareShot, new PrepareShotState());
			RegisterState(E003State.WaitForEscape, new WaitForEscape());
			RegisterState(E003State.TriggerEscaping, new TriggerEscaping());
			RegisterState(E003State.Escaping, new Escaping());
		}
	}

	E003StateManager sMan;

	public UnityEngine.GameObject[] GetSubObjects()
	{
		return new GameObject[]{PrefabForWaterBall};
	}
	public void OnRegisterPrefabs(int[] ids)
	{
		// Static, so it is shared by every E003Script and subclass instance.
		ballId = ids[0];
	}

	protected override void OnStart()
	{
		base.OnStart();
		this.sMan = new E003StateManager();
		this.sMan.Setup(this, E003State.Walking);
	}
	protected override void StandingFrame()
	{
		// Each standing frame is handed to whichever state the manager holds.
		sMan.Process();
	}
}
