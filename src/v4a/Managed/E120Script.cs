/*
 * Enemy that stands until the main character is within 500 units and on screen, then repeatedly
 * plays an attack animation, spawns an arrow when the animation ends, and waits 60 to 120 frames
 * before firing again. StandingFrame drives an E120StateManager whose three registered states hand
 * control to each other through Next. The arrow prefab id arrives through OnRegisterPrefabs into a
 * static field shared by all instances.
 */
using UnityEngine;

public class E120Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject ArrowBulletPrefab;
	static int arrowId;

	public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;

	public GameObject[] GetSubObjects ()
	{
		return new GameObject[] {ArrowBulletPrefab};
	}

	/// <summary>
	/// Expects at least one id and takes ids[0] as the arrow's.
	/// </summary>
	public void OnRegisterPrefabs (int[] ids)
	{
		arrowId = ids[0];
	}

	enum E120State {
		None,
		Standing,
		StartFire,
		WaitingForNextFire
	}

	E120State eState;

	class E120StateManager : BaseManager <E120Script, E120State>
	{
		protected override void SetupStates ()
		{
			base.SetupStates ();
			RegisterState (E120State.Standing, new StandingState ());
			RegisterState (E120State.StartFire, new StartFiringState ());
			RegisterState (E120State.WaitingForNextFire, new StartWaitingForNextFireState ());
		}
	}

	class StandingState : StateBase<E120Script, E120State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();

			float dis = Target.GetDistanceToChar ();

			if(dis < 500 && Target.IsInScreen()) {
				Next(E120State.StartFire);
			}
		}
	}

	class StartFiringState : StateBase<E120Script, E120State>
	{
		public override void OnFrame ()
		{
			base.OnFrame ();			

			var s = Target.ThisSprite;
			
			LssProc.PlayOnce (s, Target.Action1Animation, () => {
				// A bullet is spawned only if the enemy is still alive when the animation ends.
				if(Target.IsLive) {
					Target.CreateBullet<E120BulletScript>(arrowId, b => {} );
				}
				LssProc.PlayLoop(s, Target.StandAnimation);
				Next(E120State.WaitingForNextFire);
			});

			// Leaving StartFire at once keeps the animation from being restarted every frame. The
			// finish callback later moves the enemy on to WaitingForNextFire.
			Next(E120State.None);
		}
	}

	class StartWaitingForNextFireState : StateBase<E120Script, E120State>
	{
		int wait;
		int waitFrame;

		public override void OnEnter ()
		{
			// The wait is 60 to 120 frames. For example, Random.Range returning 1.5 gives 90, and
			// because the test is waitFrame > wait, the switch comes on the 92nd frame in this
			// state.
			wait = (int)(60 * Random.Range(1f, 2f));
		}

		public override void OnFrame ()
		{
			base.OnFrame ();

			if(waitFrame > wait) {
				if(Target.IsInScreen()) {
					Next(E120State.StartFire);
				}
				else {
					Next(E120State.Standing);
				}
				// The counter is reset because the same state object is reused on the next visit.
				waitFrame = 0;
			}
			else {
				++waitFrame;
			}

		}
	}

	E120StateManager sMan;

	protected override void OnStart ()
	{
		base.OnStart ();

		sMan = new E120StateManager ();
		sMan.Setup (this, E120State.Standing);
	}

	protected override void StandingFrame ()
	{
		sMan.Process ();
	}
}
