/*
 * Arrow fired by E120Script that launches toward negative x on a 15-degree arc, with gravity tuned
 * to the target's distance, and removes itself once it drops below the stage's sea level.
 * OnMainProcess detects the drop and marks the state, and the next OnFrame unregisters and
 * releases it.
 */
using UnityEngine;

public class E120BulletScript : WoodArrowScript {
	private enum LocalState {
		None,
		Shooting,
		Staying,
		Ground,
		ReadyToRemove
	}

	float gra = 0.3f;

	Vector2 Vel;

	enum E120BulletState {
		None,
		ReadyToRemove
	}

	E120BulletState bState;

	/// <summary>
	/// Without an E120Script parent, the base start and the sprite enabling are skipped entirely.
	/// </summary>
	protected override void OnStart ()
	{
		bState = E120BulletState.None;

		var owner = Parent as E120Script;

		if(owner == null) {
			return;
		}

		base.OnStart();
		LssProc.SetMeAndRendererEnable(ThisSprite, true);
	}

	public override void OnFrame ()
	{
		base.OnFrame ();

		var state = bState;
		switch(state) {
			case E120BulletState.None:
			{
				break;
			}
				
			case E120BulletState.ReadyToRemove:
			{
				// Unregister and release run only once, because the state returns to None right
				// after.
				theStage.UnregisterBullet(this);
				ReleaseOnLastUpdate();

				bState = E120BulletState.None;
				break;
			}
		}

	}

	public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState state)
	{
		base.CollidedWithMainChar (targetChar, state);

		LssProc.SetMeAndRendererEnable(ThisSprite, false);
	}

	protected override void OnMainProcess ()
	{
		base.OnMainProcess ();

		Vector3 pos = Parent.theStage.SeaLevel.transform.position;
		if(pos.y > transform.position.y) {
			onGrounded();
			return;
		}

		transform.Translate(Vel);
	}

	protected override float gravityForBullet {
		get {
			return gra;
		}
	}

	protected  override void SetArrowInitialSpeed (GameObject dst, ref Vector3 speed)
	{
		float dis;
		Vector2 vel;

		var dp = dst.transform.position;
		// dis is the horizontal gap to dst, shifted by a random 0 to 128 units toward negative x
		// so that successive arrows aim at slightly different points.
		dis = dp.x - transform.position.x + Random.Range(-128.0f, 0.0f);

		// Rotating (8, 0) by 15 degrees about z gives roughly (7.73, 2.07). x is negated below, so
		// the arrow travels toward negative x.
		vel = Quaternion.AngleAxis(15, Vector3.forward) * Vector2.right * 8;

		// The result is stored in gra, which gravityForBullet returns.
		gra = -CalculateGravity(vel.y, vel.x, theStage.MainChara.Speed, dis);
		SetArrowGravity();
		speed.Set(-vel.x, vel.y, 0);
	}

	void onGrounded ()
	{
		LssProc.SetMeAndRendererEnable(ThisSprite, false);
		bState = E120BulletState.ReadyToRemove;
	}		
}
