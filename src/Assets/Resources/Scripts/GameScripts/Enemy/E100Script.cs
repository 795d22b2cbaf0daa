/*
 * Walking enemy that releases spores when hit. Damage taken while Walking switches it to
 * StartSporing. The next frame moves it to None and plays Action1Animation once. When that
 * finishes and the enemy is still live, an E100BulletScript is created and the looping stand
 * animation is restored, and the state returns to Walking. When laying terminates, it spawns 3 or
 * 4 new E100 enemies nearby.
 */
using UnityEngine;

/// <summary>
/// E100Script class
/// </summary>
public class E100Script : EnemyScript, SubDEGObjectOwner
{
	public GameObject SporePrefab;

	private static int sporeId;

	public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;

	enum E100State
	{
		None,
		Walking,
		StartSporing,
	}

	E100State eState;

	public GameObject[] GetSubObjects ()
	{
		return new GameObject[]
		{
			SporePrefab,
		};
	}

	public void OnRegisterPrefabs (int[] ids)
	{
		sporeId = ids [0];
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		eState = E100State.Walking;
	}

	protected override void StandingFrame()
	{
		switch (eState) {
		case E100State.Walking:
			base.StandingFrame ();
			break;
		case E100State.StartSporing:
			// None blocks further triggers and base walking while the spore animation plays.
			eState = E100State.None;
			LssProc.SetAnimeSafety(ThisSprite, Action1Animation);
			ThisSprite.AnimFrame = ThisSprite.StartFrame;
			ThisSprite.PlayCount = 1;
			ThisSprite.AnimationFinished = delegate(SsSprite s) {
				LssProc.ReleaseOnfinished(ThisSprite);
				if (IsLive)
				{
					// The stand animation is restored only in the bullet-created callback, so no
					// spore means the sprite is not restored here.
					this.CreateBullet<E100BulletScript>(sporeId,sp => {
						LssProc.SetAnimeSafety(ThisSprite, StandAnimation, ThisMaterial);
						ThisSprite.PlayCount = 0;
						ThisSprite.Play();
					});
				}
				eState = E100State.Walking;
			};
			ThisSprite.Play ();
			break;
		}
	}

	protected override void WillTerminateLaying()
	{
		base.WillTerminateLaying();
		// The integer Random.Range upper bound is exclusive, so this gives 3 or 4 children, each
		// placed 0 to 127 units to the right.
		var nextChildren = UnityEngine.Random.Range(3, 5);
		for (int i = 0; i < nextChildren; i++)
		{
			var pos = this.transform.position;
			theStage.CreateEnemy<E100Script>(this.RefData, pos.x + UnityEngine.Random.Range(0, 128));
		}
	}

	protected override void OnDamagedProcess()
	{
		base.OnDamagedProcess();
		if (eState == E100State.Walking) {
			eState = E100State.StartSporing;
		}
	}
}
