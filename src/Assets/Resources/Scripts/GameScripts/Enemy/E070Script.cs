/*
 * Stationary shooter run by an E070StateManager built in OnStart and stepped from StandingFrame.
 * Standing waits until the main character is under 320 units away and the enemy is on screen.
 * StartFire then fires one E070BulletScript, and WaitingForNextFire counts frames before firing
 * again or going back to Standing. The bullet prefab is registered through SubDEGObjectOwner, and
 * its id is kept in a static field.
 */
using UnityEngine;

/// <summary>
/// E070Script class
/// </summary>
public class E070Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject ArrowBulletPrefab;

	/// <summary>
	/// Static, so every instance and every subclass shares the id set by the last OnRegisterPrefabs
	/// call.
	/// </summary>
	private static int arrowId;

	public SsAnimation Action1Animation;

	enum E070State
	{
		None,
		Standing,
		StartFire,
		WaitingForNextFire,
	}

	E070State eState;

	E070StateManager sMan;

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
		sMan = new E070StateManager();
		sMan.Setup(this, E070State.Standing);
	}

	protected override void StandingFrame()
	{
		sMan.Process ();
	}

	class E070StateManager : BaseManager<E070Script,E070Script.E070State>
	{
		protected override void SetupStates ()
		{
			base.SetupStates ();

			RegisterState(E070Script.E070State.Standing, new StandingState());
			RegisterState(E070Script.E070State.StartFire, new StartFiringState());
			RegisterState(E070Script.E070State.WaitingForNextFire, new StartWaitingForNextFireState());
		}
	}

	class StandingState : StateBase<E070Script,E070State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			var d=Target.GetDistanceToChar();
			if (d<320 && Target.IsInScreen()) {
				Next (E070State.StartFire);
			}
		}
	}

	class StartFiringState : StateBase<E070Script,E070State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			// The state is parked at None first. Only the bullet-created callback moves it on to
			// WaitingForNextFire, so a dead enemy stays in None.
			Next (E070State.None);

			if (Target.IsLive) {
				Target.CreateBullet<E070BulletScript> (arrowId, bullet => {
					Next (E070State.WaitingForNextFire);
				});
			}
		}
	}

	class StartWaitingForNextFireState : StateBase<E070Script,E070State> {
		int waitFrame;
		public override void OnFrame ()
		{
			base.OnFrame ();
			// Waits 181 frames (the counter must exceed 180), then resets the counter. It fires
			// again if still on screen, or otherwise returns to watching for the player.
			if (waitFrame > 3*60) {
				if (Target.IsInScreen()) {
					Next (E070State.StartFire);
				} else {
					Next (E070State.Standing);
				}
				waitFrame = 0;
			} else {
				waitFrame++;
			}
		}
	}
}
