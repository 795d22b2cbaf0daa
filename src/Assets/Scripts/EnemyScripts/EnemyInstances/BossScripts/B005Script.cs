/*
 * A boss always reports guarding. Once the character first comes within 320 units, it repeats an
 * attack: Action1Animation plays once, and past frame 44 a hard-attack particle fires. The boss
 * then returns to its stand animation and waits 120 to 180 frames. Distance is checked only to
 * begin; the cycle never returns to Waiting. The push on the character and whether bad status
 * applies both depend on whether the latest defence hit carried "sp_attack01".
 */
using System;
using UnityEngine;

public class B005Script : EnemyScript
{
   public SsAnimation Action1Animation;

   int waitFrame;
   ParticleControllerBase effect;
   bool seFlag;
   bool isSpecialAttacked;
   B005Script.B005State eState;
   int wait;

   public override void OnDefenceHit (string id)
   {
	  // Recomputed on every defence hit, so only the most recent hit decides.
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
	  eState = B005Script.B005State.Waiting;
   }

   protected override void StandingFrame ()
   {
	  float dist = GetDistanceToChar ();
	  switch (eState) {
	  case B005Script.B005State.Waiting:
		 if (dist < 320f) {
			eState = B005State.StartAttack;
		 }
		 break;
	  case B005Script.B005State.StartAttack:
		 eState = B005State.Attacking;
		 LssProc.SetAnimeSafety (this.ThisSprite, Action1Animation);
		 ThisSprite.AnimFrame = 0f;
		 ThisSprite.PlayCount = 1;
		 ThisSprite.AnimationFinished = delegate(SsSprite s) {
			waitFrame = 0;
			// Range(2f,3f)*60 truncated gives 120..180. The attack restarts once waitFrame exceeds
			// this, so the wait is one frame longer.
			wait = (int)(UnityEngine.Random.Range(2f, 3f) * 60f);
			eState = B005State.WaitingForNextFire;
			LssProc.ReleaseOnfinished(ThisSprite);
			LssProc.SetAnimeSafety(this.ThisSprite, StandAnimation);
			ThisSprite.PlayCount = 0;
			ThisSprite.AnimFrame = 0f;
			ThisSprite.Play();
		 };
		 ThisSprite.Play ();
		 break;
	  case B005Script.B005State.Attacking:
		 if (ThisSprite.AnimFrame > 44f) {
			if (effect == null) {
			   effect = theStage.ParticleSources.ProvideHardAttackParticle (this, new Vector3 (-148f, -80f, 0f));
			}
			effect.PlayMainParticle ();
			// Leaving Attacking right away fires the particle only once, and it also ends the
			// window in which collisions push. The AnimationFinished callback then moves to
			// WaitingForNextFire.
			eState = B005State.None;
		 }
		 // The sound threshold (43) sits just below the particle's (44). seFlag keeps the sound
		 // from repeating and is cleared when the next attack starts.
		 if (!seFlag && ThisSprite.AnimFrame > 43f) {
			seFlag = true;
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE21);
		 }
		 break;
	  case B005Script.B005State.WaitingForNextFire:
		 if (waitFrame > wait) {
			eState = B005State.StartAttack;
			seFlag = false;
		 } else {
			waitFrame++;
		 }
		 break;
	  }
   }

   public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState s)
   {
	  base.CollidedWithMainChar (targetChar, s);
	  // Pushes apply only while Attacking, which ends on the frame the particle fires.
	  if (eState == B005Script.B005State.Attacking) {
		 switch (s) {
		 case HSDCharaState.Neutral:
			if (isSpecialAttacked) {
			   targetChar.AddPushedForce (12f);
			} else {
			   targetChar.AddPushedForce (6f);
			}
			break;
		 case HSDCharaState.Defenced:
		 case HSDCharaState.JustDefenced:
			break;
		 }
	  }
	  if (!targetChar.GetIsGuarding ()) {
		 HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE16);
	  }
   }

   public override void OnPostPush (MovingChara c)
   {
	  base.OnPostPush (c);
	  // An extra push after the base push, only after a special hit and not when the character
	  // just-guards.
	  if (eState == B005Script.B005State.Attacking && !c.IsJustGuarding && isSpecialAttacked) {
		 c.AddPushedForce (6f);
	  }
   }

   public override bool IsGuarding ()
   {
	  return true;
   }

   enum B005State
   {
	  None,
	  Waiting,
	  StartAttack,
	  WaitingForNextFire,
	  Attacking
   }
}
