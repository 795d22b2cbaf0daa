/*
 * A boss waits until the character is within 320 units, then repeats an attack animation. It plays
 * SE22 once past frame 61 and again past frame 117. It then returns to its stand animation for 60
 * to 180 frames before the next attack. Collision and push handling are left to EnemyScript.
 */
using System;
using UnityEngine;

public class B008Script : EnemyScript
{
   public SsAnimation Action1Animation;

   int waitFrame;
   bool se1Flag;
   bool se2Flag;
   int wait;
   B008Script.B008State eState;

   protected override void OnStart ()
   {
	  base.OnStart ();
	  eState = B008Script.B008State.Waiting;
   }

   protected override void StandingFrame ()
   {
	  float dist = GetDistanceToChar ();
	  switch (eState) {
	  case B008Script.B008State.Waiting:
		 if (dist < 320f) {
			eState = B008State.StartAttack;
		 }
		 break;
	  case B008Script.B008State.StartAttack:
		 eState = B008State.Attacking;
		 LssProc.SetAnimeSafety (this.ThisSprite, Action1Animation);
		 ThisSprite.AnimFrame = 0f;
		 ThisSprite.PlayCount = 1;
		 ThisSprite.AnimationFinished = delegate(SsSprite s) {
			waitFrame = 0;
			eState = B008State.WaitingForNextFire;
			// Range(1f,3f)*60 truncated gives 60..180. waitFrame must exceed it, so the pause
			// lasts one extra frame.
			wait = (int)(UnityEngine.Random.Range(1f, 3f) * 60f);
			LssProc.ReleaseOnfinished(ThisSprite);
			LssProc.SetAnimeSafety(this.ThisSprite, StandAnimation);
			ThisSprite.PlayCount = 0;
			ThisSprite.AnimFrame = 0f;
			ThisSprite.Play();
		 };
		 ThisSprite.Play ();
		 break;
	  case B008Script.B008State.Attacking:
		 // The flags keep each sound to one play per attack and are cleared when the next attack
		 // begins.
		 if (!se1Flag && ThisSprite.AnimFrame > 61f) {
			se1Flag = true;
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE22);
		 }
		 if (!se2Flag && ThisSprite.AnimFrame > 117f) {
			se2Flag = true;
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE22);
		 }
		 break;
	  case B008Script.B008State.WaitingForNextFire:
		 if (waitFrame > wait) {
			eState = B008State.StartAttack;
			se1Flag = false;
			se2Flag = false;
		 } else {
			waitFrame++;
		 }
		 break;
	  }
   }

   enum B008State
   {
	  None,
	  Waiting,
	  StartAttack,
	  Attacking,
	  WaitingForNextFire
   }
}
