/*
 * Enemy that casts five delayed shots at the main character. It waits in Standing until the
 * character is closer than 320 units and the enemy is on screen. It then spends one frame in
 * PlayMagic, spawning five one-shot effect animations at random spots around a fixed anchor. When
 * each animation ends, the effect is released and, if the enemy still lives, a bullet aimed at the
 * character is spawned from that same spot. After 300 frames of Waiting it casts again if still on
 * screen, otherwise it returns to Standing. The five effects sit in an array so that release and
 * pause can reach them.
 */
using System;
using UnityEngine;
public class B021Script : EnemyScript, SubDEGObjectOwner
{
	enum B021State
	{
		None,
		Standing,
		PlayMagic,
		Waiting
	}

	public GameObject BulletEffect; 
	public GameObject BulletBody;

	public SsAnimation Action01;
	public SsAnimation Action02;

	/// <summary>
	/// Anchor for the effects; the bullet callbacks subtract offsetForBullet from it, giving (80,
	/// 0, 0) as the extra shift applied to each bullet.
	/// </summary>
	private readonly Vector3 offsetForEffect = new Vector3(24f, 96f, 0f);
	private readonly Vector3 offsetForBullet = new Vector3(-56f, 96f, 0f);
	/// <summary>
	/// One slot per effect. Slot i is overwritten by the i-th effect of every cast, inside that
	/// effect's creation callback.
	/// </summary>
	private B021EffectScript[] effect = new B021EffectScript[5];
	/// <summary>
	/// Static, so every B021Script instance shares these ids, which OnRegisterPrefabs sets.
	/// </summary>
	private static int effectId;
	private static int bulletId;
	private B021State eState;

	private int counter;
	public GameObject[] GetSubObjects()
	{
		return new GameObject[]{BulletEffect, BulletBody};
	}
	public void OnRegisterPrefabs(int[] ids)
	{
		effectId = ids[0];
		bulletId = ids[1];
	}

	protected override void OnStart()
	{
		base.OnStart();
		this.eState = B021State.Standing;
		for(int i=0;i<5;i++)
		{
			effect[i] = null;
		}
	}
	protected override void StandingFrame()
	{
		float dis = GetDistanceToChar();

		switch (this.eState)
		{
			case B021State.Standing:
				if (dis < 320f && IsInScreen())
				{
					eState = B021State.PlayMagic;
				}
				break;
			case B021State.PlayMagic:
				// All ten offsets are drawn before any effect is created, so each bullet callback
				// below can capture the jitter its own effect used.
				var randX1 = LocalRandom.Instance.Next(100)-50;
				var randY1 = LocalRandom.Instance.Next(100)-50;
				var randX2 = LocalRandom.Instance.Next(100)-50;
				var randY2 = LocalRandom.Instance.Next(100)-50;
				var randX3 = LocalRandom.Instance.Next(100)-50;
				var randY3 = LocalRandom.Instance.Next(100)-50;
				var randX4 = LocalRandom.Instance.Next(100)-50;
				var randY4 = LocalRandom.Instance.Next(100)-50;
				var randX5 = LocalRandom.Instance.Next(100)-50;
				var randY5 = LocalRandom.Instance.Next(100)-50;
				CreateEffect<B021EffectScript >(effectId, offsetForEffect + new Vector3(randX1, randY1, 0f), es => 
				{
					effect[0] = es;
					es.MainSprite.AnimFrame = 0;
					es.MainSprite.PlayCount = 1;
					// Fires once, because PlayCount is 1. The effect is torn down first, so it is
					// released even when the enemy has died and no bullet is fired.
					es.MainSprite.AnimationFinished = (SsSprite ss) => 
					{
						LssProc.ReleaseOnfinished(es.MainSprite);
						this.theStage.UnregisterActionInFrame(es);
						es.ReleaseOnLastUpdate();
						if (!IsLive)
						{
							return;
						}
						CreateBullet<B021BulletScript>(bulletId, e => 
						{
							e.transform.parent = theStage.SeaLevel;
							// Unity's integer Random.Range excludes its upper bound, so this
							// bullet waits 0–18 frames. The later effects wait 12–30, 18–36, 24–42
							// and 30–60 frames, so their shots tend to come later but can overlap.
							e.WaitFrames = UnityEngine.Random.Range(0, 19);
							var dif = offsetForEffect - offsetForBullet;
							// Shifts the bullet by this effect's jitter plus (80, 0). With randX1
							// = -10 and randY1 = 20, it moves by (70, 20) from where CreateBullet
							// placed it.
							e.gameObject.transform.Translate(randX1 + dif.x, randY1 + dif.y, 0);
							// Called after the Translate, so the aim direction is taken from the
							// shifted position.
							e.SetStatus(theStage.MainChara.gameObject);
						});
					};
					es.MainSprite.Play();
				});

				
				CreateEffect<B021EffectScript >(effectId, offsetForEffect + new Vector3(randX2, randY2, 0f), es => 
				{
					effect[1] = es;
					es.MainSprite.AnimFrame = 0;
					es.MainSprite.PlayCount = 1;
					es.MainSprite.AnimationFinished = (SsSprite ss) => 
					{
						LssProc.ReleaseOnfinished(es.MainSprite);
						this.theStage.UnregisterActionInFrame(es);
						es.ReleaseOnLastUpdate();
						if (!IsLive)
						{
							return;
						}
						CreateBullet<B021BulletScript>(bulletId, e => 
						{
							e.transform.parent = theStage.SeaLevel;
							e.WaitFrames = UnityEngine.Random.Range(12, 31);
							var dif = offsetForEffect - offsetForBullet;
							e.gameObject.transform.Translate(randX2 + dif.x, randY2 + dif.y, 0);
							e.SetStatus(theStage.MainChara.gameObject);
						});
					};
					es.MainSprite.Play();
				});

				CreateEffect<B021EffectScript >(effectId, offsetForEffect + new Vector3(randX3, randY3, 0f), es => 
				{
					effect[2] = es;
					es.MainSprite.AnimFrame = 0;
					es.MainSprite.PlayCount = 1;
					es.MainSprite.AnimationFinished = (SsSprite ss) => 
					{
						LssProc.ReleaseOnfinished(es.MainSprite);
						this.theStage.UnregisterActionInFrame(es);
						es.ReleaseOnLastUpdate();
						if (!IsLive)
						{
							return;
						}
						CreateBullet<B021BulletScript>(bulletId, e => 
						{
							e.transform.parent = theStage.SeaLevel;
							e.WaitFrames = UnityEngine.Random.Range(18, 37);
							var dif = offsetForEffect - offsetForBullet;
							e.gameObject.transform.Translate(randX3 + dif.x, randY3 + dif.y, 0);
							e.SetStatus(theStage.MainChara.gameObject);
						});
					};
					es.MainSprite.Play();
				});

				CreateEffect<B021EffectScript >(effectId, offsetForEffect + new Vector3(randX4, randY4, 0f), es => 
				{
					effect[3] = es;
					es.MainSprite.AnimFrame = 0;
					es.MainSprite.PlayCount = 1;
					es.MainSprite.AnimationFinished = (SsSprite ss) => 
					{
						LssProc.ReleaseOnfinished(es.MainSprite);
						this.theStage.UnregisterActionInFrame(es);
						es.ReleaseOnLastUpdate();
						if (!IsLive)
						{
							return;
						}
						CreateBullet<B021BulletScript>(bulletId, e => 
						{
							e.transform.parent = theStage.SeaLevel;
							e.WaitFrames = UnityEngine.Random.Range(24, 43);
							var dif = offsetForEffect - offsetForBullet;
							e.gameObject.transform.Translate(randX4 + dif.x, randY4 + dif.y, 0);
							e.SetStatus(theStage.MainChara.gameObject);
						});
					};
					es.MainSprite.Play();
				});
				CreateEffect<B021EffectScript >(effectId, offsetForEffect + new Vector3(randX5, randY5, 0f), es => 
				{
					effect[4] = es;
					es.MainSprite.AnimFrame = 0;
					es.MainSprite.PlayCount = 1;
					es.MainSprite.AnimationFinished = (SsSprite ss) => 
					{
						LssProc.ReleaseOnfinished(es.MainSprite);
						this.theStage.UnregisterActionInFrame(es);
						es.ReleaseOnLastUpdate();
						if (!IsLive)
						{
							return;
						}
						CreateBullet<B021BulletScript>(bulletId, e => 
						{
							e.transform.parent = theStage.SeaLevel;
							e.WaitFrames = UnityEngine.Random.Range(30, 61);
							var dif = offsetForEffect - offsetForBullet;
							e.gameObject.transform.Translate(randX5 + dif.x, randY5 + dif.y, 0);
							e.SetStatus(theStage.MainChara.gameObject);
						});
					};
					es.MainSprite.Play();
				});


				// PlayMagic lasts exactly one frame; the counter restarts here for the wait.
				counter = 0;
				eState = B021State.Waiting;
				break;
			case B021State.Waiting:
				counter++;
				// 60 * 5 = 300 frames between casts.
				if (counter >= 60 * 5)
				{
					// Staying on screen repeats the cast without rechecking distance. Leaving the
					// screen returns to Standing, which needs the 320-unit check again.
					if (IsInScreen())
					{
						eState = B021State.PlayMagic;
					}
					else
					{
						eState = B021State.Standing;
					}
				}
				break;
		}
	}
	public override void OnRelease()
	{
		base.OnRelease();
		// Releases whichever effects are still referenced when the enemy itself is released.
		for(int i=0;i<5;i++)
		{
			if(effect[i] == null)
			{
				continue;
			}
			effect[i].ReleaseOnLastUpdate();
		}
	}
	public override void SetPause(bool b)
	{
		base.SetPause(b);
		if(effect == null)
		{
			return;
		}

		for(int i=0;i<effect.Length;i++)
		{
			if(effect[i] == null)
			{
				continue;
			}

			// Pausing forwards to each stored effect's sprite, so the spell animations freeze
			// along with the enemy.
			effect[i].MainSprite.SetPause(b);
		}

	}


}
/// <summary>
/// Declares no members, so it behaves exactly as B010BulletScript.
/// </summary>
public class B022BulletScript:B010BulletScript
{

}
