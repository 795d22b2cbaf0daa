/*
 * Stationary shooter with the same three-state cycle, driven by an E071StateManager created in
 * OnStart and processed each StandingFrame. It fires an E071BulletScript when the main character
 * is under 320 units away and the enemy is on screen. After each shot it waits before firing again
 * or, when off screen, returning to Standing.
 */
using UnityEngine;

/// <summary>
/// E071Script class
/// </summary>
public class E071Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject ArrowBulletPrefab;

	/// <summary>
	/// Shared by all instances and subclasses because it is static. Each OnRegisterPrefabs call
	/// overwrites it.
	/// </summary>
	private static int arrowId;

	public SsAnimation Action1Animation;

	enum E071State
	{
		None,
		Standing,
		StartFire,
		WaitingForNextFire,
	}

	E071State eState;

	E071StateManager sMan;

	public GameObject[] GetSubObjects ()
	{
		return new GameObject[]
		{
			ArrowBulletPrefab,
		};
	}

	public void OnRegisterPrefabs (int[] ids)
	{
		arrowId = ids [0];
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		sMan = new E071StateManager();
		sMan.Setup(this, E071State.Standing);
	}

	protected override void StandingFrame()
	{
		sMan.Process ();
	}

	class E071StateManager : BaseManager<E071Script,E071Script.E071State>
	{
		protected override void SetupStates ()
		{
			base.SetupStates ();

			RegisterState(E071Script.E071State.Standing, new StandingState());
			RegisterState(E071Script.E071State.StartFire, new StartFiringState());
			RegisterState(E071Script.E071State.WaitingForNextFire, new StartWaitingForNextFireState());
		}
	}

	class StandingState : StateBase<E071Script,E071State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			var d=Target.GetDistanceToChar();
			if (d<320 && Target.IsInScreen()) {
				Next (E071State.StartFire);
			}
		}
	}

	class StartFiringState : StateBase<E071Script,E071State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			// Moving to None before creating the bullet means WaitingForNextFire is reached only
			// from the creation callback. If the enemy is not live, it stays in None.
			Next (E071State.None);

			if (Target.IsLive) {
				Target.CreateBullet<E071BulletScript> (arrowId, bullet => {
					Next (E071State.WaitingForNextFire);
				});
			}
		}
	}

	class StartWaitingForNextFireState : StateBase<E071Script,E071State> {
		int waitFrame;
		public override void OnFrame ()
		{
			base.OnFrame ();
			// The counter must pass 180, so the pause lasts 181 frames. It is reset to 0 whichever
			// state comes next.
			if (waitFrame > 3*60) {
				if (Target.IsInScreen()) {
					Next (E071State.StartFire);
				} else {
					Next (E071State.Standing);
				}
				waitFrame = 0;
			} else {
				waitFrame++;
			}
		}
	}
}
