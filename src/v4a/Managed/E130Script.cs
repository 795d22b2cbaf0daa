using UnityEngine;

public class E130Script : EnemyScript, SubDEGObjectOwner
{
	E130EffectScript effect;
	public GameObject CheerEffect;
	static int cheerId;

	public SsAnimation Action1Animation;

	readonly Vector3 offsetForEffect = new Vector3(0, 0, 0);

	public GameObject[] GetSubObjects ()
	{
		return new GameObject[] { CheerEffect };
	}

	public void OnRegisterPrefabs (int[] ids)
	{
		cheerId = ids[0];
	}

	protected override void OnStart ()
	{
		base.OnStart ();

		this.CreateEffect<E130EffectScript>(cheerId, offsetForEffect, es =>
		{
			// The reference is kept so that OnRelease and SetPause can reach the effect.
			effect = es;
			es.MainSprite.AnimFrame = 0;
			es.MainSprite.PlayCount = 0;
			es.MainSprite.Play();
		});
	}
	
	public override void OnRelease ()
	{
		base.OnRelease();

		// effect stays null if the creation callback never ran, so both cleanup and pause check it
		// first.
		if(effect != null) {
			theStage.UnregisterActionInFrame(effect);
			effect.ReleaseOnLastUpdate();
		}
	}

	public override void SetPause (bool b)
	{
		base.SetPause (b);

		if(effect == null) {
			return;
		}
		effect.MainSprite.SetPause(b);
	}
}
