/*
 * A boss waits until the character is within 320 units and it is on screen. It then spawns five
 * magic effects in one frame, each at a random offset around a fixed point. As each effect's
 * one-shot animation ends, the effect is released. If the boss is still alive, a bullet is created
 * beside that effect and given the main character's object. After 300 frames the boss attacks
 * again if it is still on screen; otherwise it returns to waiting for the character.
 * OnRegisterPrefabs must supply the prefab ids before the first attack.
 */
using System;
using UnityEngine;

public class B004Script : EnemyScript, SubDEGObjectOwner
{
   public GameObject BulletEffect;
   public GameObject BulletBody;
   public SsAnimation Action01;
   public SsAnimation Action02;

   B004Script.B004State eState;
   /// <summary>
   /// With these two offsets, t = (24,96) - (-56,96) = (80,0), so each bullet is translated 80
   /// units in x plus its effect's random offset.
   /// </summary>
   readonly Vector3 offsetForEffect = new Vector3(24, 96, 0);
   readonly Vector3 offsetForBullet = new Vector3(-56, 96, 0);
   int counter;
   /// <summary>
   /// Holds the five effects of the latest volley so OnRelease and SetPause can reach them; the
   /// next volley overwrites the slots.
   /// </summary>
   B004EffectScript[] effect = new B004EffectScript[5];

   /// <summary>
   /// Static, so every B004 instance shares the same prefab ids.
   /// </summary>
   static int effectId = 0;
   static int bulletId = 0;

   public GameObject[] GetSubObjects ()
   {
	  // The order matters: OnRegisterPrefabs reads ids[0] as the effect and ids[1] as the bullet.
	  return new[] { BulletEffect, BulletBody };
   }

   public void OnRegisterPrefabs (int[] ids)
   {
	  effectId = ids [0];
	  bulletId = ids [1];
   }

   protected override void OnStart ()
   {
	  base.OnStart ();
	  eState = B004Script.B004State.Standing;
	  for (int i = 0; i < 5; i++) {
		 effect [i] = null;
	  }
   }

   protected override void StandingFrame ()
   {
	  float dist = GetDistanceToChar ();
	  switch (eState) {
	  case B004Script.B004State.Standing:
		 if (dist < 320f && IsInScreen ()) {
			eState = B004State.PlayMagic;
		 }
		 break;
	  case B004Script.B004State.PlayMagic:
		 // Next(100) gives 0..99, so each offset is -50..49 units. The closures capture these
		 // values so each bullet later lands next to its own effect.
		 float randX1 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randY1 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randX2 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randY2 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randX3 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randY3 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randX4 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randY4 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randX5 = (float)(LocalRandom.Instance.Next (100) - 50);
		 float randY5 = (float)(LocalRandom.Instance.Next (100) - 50);
		 this.CreateEffect<B004EffectScript> (B004Script.effectId, offsetForEffect + new Vector3 (randX1, randY1, 0f), delegate(B004EffectScript es) {
			effect [0] = es;
			es.MainSprite.AnimFrame = 0f;
			es.MainSprite.PlayCount = 1;
			es.MainSprite.AnimationFinished = delegate(SsSprite ss) {
			   LssProc.ReleaseOnfinished (es.MainSprite);
			   this.theStage.UnregisterActionInFrame (es);
			   es.ReleaseOnLastUpdate ();
			   // The effect is cleaned up even after the boss has died, but no bullet is fired
			   // then.
			   if (!IsLive) {
				  return;
			   }
			   CreateBullet<B004BulletScript> (B004Script.bulletId, delegate(B004BulletScript e) {
				  e.transform.parent = theStage.SeaLevel;
				  // Integer Range excludes the max, so this bullet waits 0..18 frames. Later
				  // effects start at 12, 18, 24 and 30, which staggers the volley.
				  e.WaitFrames = UnityEngine.Random.Range (0, 19);
				  Vector3 t = offsetForEffect - offsetForBullet;
				  e.gameObject.transform.Translate (randX1 + t.x, randY1 + t.y, 0f);
				  e.SetStatus (theStage.MainChara.gameObject);
			   });
			};
			es.MainSprite.Play ();
		 });
		 this.CreateEffect<B004EffectScript> (B004Script.effectId, offsetForEffect + new Vector3 (randX2, randY2, 0f), delegate(B004EffectScript es) {
			effect [1] = es;
			es.MainSprite.AnimFrame = 0f;
			es.MainSprite.PlayCount = 1;
			es.MainSprite.AnimationFinished = delegate(SsSprite ss) {
			   LssProc.ReleaseOnfinished (es.MainSprite);
			   this.theStage.UnregisterActionInFrame (es);
			   es.ReleaseOnLastUpdate ();
			   if (!IsLive) {
				  return;
			   }
			   CreateBullet<B004BulletScript> (B004Script.bulletId, delegate(B004BulletScript e) {
				  e.transform.parent = theStage.SeaLevel;
				  e.WaitFrames = UnityEngine.Random.Range (12, 31);
				  Vector3 t = offsetForEffect - offsetForBullet;
				  e.gameObject.transform.Translate (randX2 + t.x, randY2 + t.y, 0f);
				  e.SetStatus (theStage.MainChara.gameObject);
			   });
			};
			es.MainSprite.Play ();
		 });
		 this.CreateEffect<B004EffectScript> (B004Script.effectId, offsetForEffect + new Vector3 (randX3, randY3, 0f), delegate(B004EffectScript es) {
			effect [2] = es;
			es.MainSprite.AnimFrame = 0f;
			es.MainSprite.PlayCount = 1;
			es.MainSprite.AnimationFinished = delegate(SsSprite ss) {
			   LssProc.ReleaseOnfinished (es.MainSprite);
			   this.theStage.UnregisterActionInFrame (es);
			   es.ReleaseOnLastUpdate ();
			   if (!IsLive) {
				  return;
			   }
			   CreateBullet<B004BulletScript> (B004Script.bulletId, delegate(B004BulletScript e) {
				  e.transform.parent = theStage.SeaLevel;
				  e.WaitFrames = UnityEngine.Random.Range (18, 37);
				  Vector3 t = offsetForEffect - offsetForBullet;
				  e.gameObject.transform.Translate (randX3 + t.x, randY3 + t.y, 0f);
				  e.SetStatus (theStage.MainChara.gameObject);
			   });
			};
			es.MainSprite.Play ();
		 });
		 this.CreateEffect<B004EffectScript> (B004Script.effectId, offsetForEffect + new Vector3 (randX4, randY4, 0f), delegate(B004EffectScript es) {
			effect [3] = es;
			es.MainSprite.AnimFrame = 0f;
			es.MainSprite.PlayCount = 1;
			es.MainSprite.AnimationFinished = delegate(SsSprite ss) {
			   LssProc.ReleaseOnfinished (es.MainSprite);
			   this.theStage.UnregisterActionInFrame (es);
			   es.ReleaseOnLastUpdate ();
			   if (!IsLive) {
				  return;
			   }
			   CreateBullet<B004BulletScript> (B004Script.bulletId, delegate(B004BulletScript e) {
				  e.transform.parent = theStage.SeaLevel;
				  e.WaitFrames = UnityEngine.Random.Range (24, 43);
				  Vector3 t = offsetForEffect - offsetForBullet;
				  e.gameObject.transform.Translate (randX4 + t.x, randY4 + t.y, 0f);
				  e.SetStatus (theStage.MainChara.gameObject);
			   });
			};
			es.MainSprite.Play ();
		 });
		 this.CreateEffect<B004EffectScript> (B004Script.effectId, offsetForEffect + new Vector3 (randX5, randY5, 0f), delegate(B004EffectScript es) {
			effect [4] = es;
			es.MainSprite.AnimFrame = 0f;
			es.MainSprite.PlayCount = 1;
			es.MainSprite.AnimationFinished = delegate(SsSprite ss) {
			   LssProc.ReleaseOnfinished (es.MainSprite);
			   this.theStage.UnregisterActionInFrame (es);
			   es.ReleaseOnLastUpdate ();
			   if (!IsLive) {
				  return;
			   }
			   CreateBullet<B004BulletScript> (B004Script.bulletId, delegate(B004BulletScript e) {
				  e.transform.parent = theStage.SeaLevel;
				  e.WaitFrames = UnityEngine.Random.Range (30, 61);
				  Vector3 t = offsetForEffect - offsetForBullet;
				  e.gameObject.transform.Translate (randX5 + t.x, randY5 + t.y, 0f);
				  e.SetStatus (theStage.MainChara.gameObject);
			   });
			};
			es.MainSprite.Play ();
		 });
		 // Counting starts when the volley is spawned, not when its bullets fire.
		 counter = 0;
		 eState = B004State.Waiting;
		 break;
	  case B004Script.B004State.Waiting:
		 counter++;
		 // At 300 frames the boss fires again only if on screen. Otherwise it returns to Standing
		 // and needs the character within 320 units again.
		 if (counter >= 300) {
			if (IsInScreen ()) {
			   eState = B004State.PlayMagic;
			   return;
			}
			eState = B004State.Standing;
		 }
		 break;
	  }
   }

   public override void OnRelease ()
   {
	  base.OnRelease ();
	  for (int i = 0; i < 5; i++) {
		 if (effect [i] == null) {
			continue;
		 }
		 // Effects still held from the latest volley are released along with the boss.
		 effect [i].ReleaseOnLastUpdate ();
	  }
   }

   public override void SetPause (bool b)
   {
	  base.SetPause (b);
	  if (effect == null) {
		 return;
	  }
	  for (int i = 0; i < effect.Length; i++) {
		 if (effect [i] == null) {
			continue;
		 }
		 // Pausing the boss also freezes each held effect's sprite.
		 effect [i].MainSprite.SetPause (b);
	  }
   }

   enum B004State
   {
	  None,
	  Standing,
	  PlayMagic,
	  Waiting
   }
}
