/*
 * A boss always reports guarding. Once the character first comes within 320 units, it repeats an
 * attack: Action1Animation plays once, and past frame 50 a hard-attack particle and SE21 play.
 * When the animation ends it returns to its stand animation for 60 to 180 frames. Bad status from
 * EnemyScript applies only when the latest defence hit carried "sp_attack01".
 */
using System;
using UnityEngine;

public class B009Script : EnemyScript
{
   public SsAnimation Action1Animation;

   int waitFrame;
   ParticleControllerBase effect;
   bool isSpecialAttacked;
   B009Script.B009State eState;
   int wait;

   public override void OnDefenceHit (string id)
   {
	  isSpecialAttacked = (id == "sp_attack01");
   }

   public override BadStatusParam GetBadStatusParam ()
   {
	  if (isSpecialAttacked) {
		 return base.GetBadStatusParam ();
	  }
	  return BadStatusParam.Empty;
   }

   protected override void OnStart ()
   {
	  base.OnStart ();
	  eState = B009Script.B009State.Waiting;
   }

   protected override void StandingFrame ()
   {
	  float dist = GetDistanceToChar ();
	  switch (eState) {
	  case B009Script.B009State.Waiting:
		 if (dist < 320f) {
			eState = B009State.StartAttack;
		 }
		 break;
	  case B009Script.B009State.StartAttack:
		 eState = B009State.Attacking;
		 LssProc.SetAnimeSafety (this.ThisSprite, Action1Animation);
		 ThisSprite.AnimFrame = 0f;
		 ThisSprite.PlayCount = 1;
		 ThisSprite.ResetAnimationFrames ();
		 ThisSprite.AnimationFinished = delegate(SsSprite s) {
			waitFrame = 0;
			eState = B009State.WaitingForNextFire;
			wait = (int)(UnityEngine.Random.Range(1f, 3f) * 60f);
			LssProc.ReleaseOnfinished(ThisSprite);
			LssProc.SetAnimeSafety(this.ThisSprite, StandAnimation);
			ThisSprite.PlayCount = 0;
			ThisSprite.AnimFrame = 0f;
			ThisSprite.ResetAnimationFrames();
			ThisSprite.Play();
		 };
		 ThisSprite.Play ();
		 break;
	  case B009Script.B009State.Attacking:
		 // Switching to None on the same frame makes the particle and sound fire once per attack;
		 // the AnimationFinished callback then moves to WaitingForNextFire.
		 if (ThisSprite.AnimFrame > 50f) {
			if (effect == null) {
			   // Created on the first attack at offset (-148,-80) and reused for every later one.
			   effect = theStage.ParticleSources.ProvideHardAttackParticle (this, new Vector3 (-148f, -80f, 0f));
			}
			effect.PlayMainParticle ();
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE21);
			eState = B009State.None;
		 }
		 break;
	  case B009Script.B009State.WaitingForNextFire:
		 // waitFrame counts from 0 until it passes wait, so the pause lasts wait+1 frames.
		 if (waitFrame > wait) {
			eState = B009State.StartAttack;
		 } else {
			waitFrame++;
		 }
		 break;
	  }
   }

   public override bool IsGuarding ()
   {
	  return true;
   }

   enum B009State
   {
	  None,
	  Waiting,
	  StartAttack,
	  WaitingForNextFire,
	  Attacking
   }
}
