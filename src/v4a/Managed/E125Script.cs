using UnityEngine;

public class E125Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject BulletPrefab;
	public GameObject EffectPrefab;
	static int magicId;
	static int effectId;

	public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;
	public SsAnimation Action3Animation;

	public GameObject[] GetSubObjects ()
	{
		return new GameObject[] { BulletPrefab, EffectPrefab };
	}

	public void OnRegisterPrefabs (int[] ids)
	{
		// Reads two ids, taken as bullet then effect, which is the order GetSubObjects returns the
		// prefabs in. The array needs at least two entries.
		magicId = ids[0];
		effectId = ids[1];
	}

	static readonly Vector3 offsetForEffect = new Vector3(-28, 88, 0);

	enum E125State {
		None,
		Standing,
		StartFire,
		WaitingForNextFire
	}

	class E125StateManager : BaseManager <E125Script, E125State>
	{
		protected override void SetupStates ()
		{
			base.SetupStates ();
			RegisterState (E125State.Standing, new StandingState ());
			RegisterState (E125State.StartFire, new StartFiringState ());
			RegisterState (E125State.WaitingForNextFire, new StartWaitingForNextFireState ());
		}
	}

	class StandingState : StateBase<E125Script, E125State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();

			float dis = Target.GetDistanceToChar ();

			if(dis < 320 && Target.IsInScreen()) {
				Next(E125State.StartFire);
			}
		}
	}

	class StartFiringState : StateBase<E125Script, E125State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();

			LssProc.ReleaseOnfinished(Target.ThisSprite);

			LssProc.SetAnimeSafety(Target.ThisSprite, Target.Action1Animation);
			Target.ThisSprite.PlayCount = 1;
			Target.ThisSprite.AnimFrame = 0;			
			// Finishing the single play of Action1 is what moves the enemy to WaitingForNextFire.
			Target.ThisSprite.AnimationFinished = (SsSprite sss) => {
				Next(E125State.WaitingForNextFire);
			};
			Target.ThisSprite.Play();

			// The effect spawns offset by (-28, 88, 0) and plays once.
			Target.CreateEffect<E125EffectScript>(effectId, offsetForEffect, es =>
			{
				es.MainSprite.AnimFrame = 0;
				es.MainSprite.PlayCount = 1;

				// When the effect finishes, it unregisters and releases itself, and a bullet is
				// spawned only if the enemy is still alive. Bullet timing therefore follows the
				// effect rather than the body animation.
				es.MainSprite.AnimationFinished = (SsSprite ss) => {
					LssProc.ReleaseOnfinished(es.MainSprite);
					Target.theStage.UnregisterActionInFrame(es);
					es.ReleaseOnLastUpdate();

					if(Target.IsLive) {
						Target.CreateBullet<E125BulletScript>(magicId, bs => {} );
					}
				};
				es.MainSprite.Play();
			});			

			// Leaving StartFire at once keeps the animation and the effect from being started
			// again every frame.
			Next(E125State.None);
		}
	}

	class StartWaitingForNextFireState : StateBase<E125Script, E125State>
	{
		int wait;
		int waitFrame;

		public override void OnEnter ()
		{
			base.OnEnter ();

			// The wait is 60 to 120 frames, and the stand animation is restarted from frame 0 on
			// each entry.
			wait = (int)(Random.Range(1f, 2f) * 60);

			LssProc.SetAnimeSafety(Target.ThisSprite, Target.StandAnimation);
			Target.ThisSprite.PlayCount = 0;
			Target.ThisSprite.AnimFrame = 0;
			LssProc.ReleaseOnfinished(Target.ThisSprite);
			Target.ThisSprite.Play();
		}

		public override void OnFrame ()
		{
			base.OnFrame ();
			
			if(waitFrame > wait) {
				if(Target.IsInScreen()) {
					Next(E125State.StartFire);
				}
				else {
					Next(E125State.Standing);
				}
				// The counter is reset because the state object is reused on the next visit.
				waitFrame = 0;
			}
			else {
				++waitFrame;
			}
		}
	}

	E125StateManager sMan;

	protected override void OnStart ()
	{
		base.OnStart ();
		
		sMan = new E125StateManager ();
		sMan.Setup (this, E125State.Standing);
	}

	protected override void StandingFrame ()
	{
		sMan.Process ();
	}
}
