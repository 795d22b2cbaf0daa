/*
 * Stationary shooter using an E072StateManager set up in OnStart and stepped from StandingFrame.
 * From Standing it moves to StartFire when the main character is under 320 units away and the
 * enemy is on screen. StartFire fires an E072BulletScript, and WaitingForNextFire delays the next
 * shot or falls back to Standing when off screen.
 */
using UnityEngine;

/// <summary>
/// E072Script class
/// </summary>
public class E072Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject ArrowBulletPrefab;

	/// <summary>
	/// A static field, so one registered id serves every instance and subclass, and the last
	/// registration wins.
	/// </summary>
	private static int arrowId;

	public SsAnimation Action1Animation;

	enum E072State
	{
		None,
		Standing,
		StartFire,
		WaitingForNextFire,
	}

	E072State eState;

	E072StateManager sMan;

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
		sMan = new E072StateManager();
		sMan.Setup(this, E072State.Standing);
	}

	protected override void StandingFrame()
	{
		sMan.Process ();
	}

	class E072StateManager : BaseManager<E072Script,E072Script.E072State>
	{
		protected override void SetupStates ()
		{
			base.SetupStates ();

			RegisterState(E072Script.E072State.Standing, new StandingState());
			RegisterState(E072Script.E072State.StartFire, new StartFiringState());
			RegisterState(E072Script.E072State.WaitingForNextFire, new StartWaitingForNextFireState());
		}
	}

	class StandingState : StateBase<E072Script,E072State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			var d=Target.GetDistanceToChar();
			if (d<320 && Target.IsInScreen()) {
				Next (E072State.StartFire);
			}
		}
	}

	class StartFiringState : StateBase<E072Script,E072State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();
			// The state is None until the bullet-created callback chooses WaitingForNextFire.
			// Without a live target enemy, no bullet is created and the cycle stops there.
			Next (E072State.None);

			if (Target.IsLive) {
				Target.CreateBullet<E072BulletScript> (arrowId, bullet => {
					Next (E072State.WaitingForNextFire);
				});
			}
		}
	}

	class StartWaitingForNextFireState : StateBase<E072Script,E072State> {
		int waitFrame;
		public override void OnFrame ()
		{
			base.OnFrame ();
			// A shot follows once the counter exceeds 180, which is 181 frames of waiting. The
			// counter is reset on either transition.
			if (waitFrame > 3*60) {
				if (Target.IsInScreen()) {
					Next (E072State.StartFire);
				} else {
					Next (E072State.Standing);
				}
				waitFrame = 0;
			} else {
				waitFrame++;
			}
		}
	}
}
