/*
 * A boss waits until the character is within 320 units, then repeats an attack animation. It plays
 * SE22 once past frame 61 and again past frame 117. It then returns to its stand animation for 60
 * to 180 frames before attacking again. Throughout Attacking, a neutral collision pushes the
 * character by 2. A further push of 2 follows each push unless the character just-guards.
 */
using System;
using UnityEngine;

public class B006Script : EnemyScript
{
   public SsAnimation Action1Animation;

   int waitFrame;
   bool se1Flag;
   bool se2Flag;
   B006Script.B006State eState;
   int wait;

   protected override void OnStart ()
   {
	  base.OnStart ();
	  eState = B006Script.B006State.Waiting;
   }

   protected override void StandingFrame ()
   {
	  float dist = GetDistanceToChar ();
	  switch (eState) {
	  case B006Script.B006State.Waiting:
		 if (dist < 320f) {
			eState = B006State.StartAttack;
		 }
		 break;
	  case B006Script.B006State.StartAttack:
		 eState = B006State.Attacking;
		 LssProc.SetAnimeSafety (this.ThisSprite, Action1Animation);
		 ThisSprite.AnimFrame = 0f;
		 ThisSprite.PlayCount = 1;
		 ThisSprite.AnimationFinished = delegate(SsSprite s) {
			waitFrame = 0;
			eState = B006State.WaitingForNextFire;
			// Range(1f,3f)*60 truncated gives 60..180 frames.
			wait = (int)(UnityEngine.Random.Range(1f, 3f) * 60f);
			LssProc.ReleaseOnfinished(ThisSprite);
			LssProc.SetAnimeSafety(this.ThisSprite, StandAnimation);
			ThisSprite.PlayCount = 0;
			ThisSprite.AnimFrame = 0f;
			ThisSprite.Play();
		 };
		 ThisSprite.Play ();
		 break;
	  case B006Script.B006State.Attacking:
		 // Each sound has its own flag so it plays once per attack. Both flags reset when the next
		 // attack starts.
		 if (!se1Flag && ThisSprite.AnimFrame > 61f) {
			se1Flag = true;
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE22);
		 }
		 if (!se2Flag && ThisSprite.AnimFrame > 117f) {
			se2Flag = true;
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE22);
		 }
		 break;
	  case B006Script.B006State.WaitingForNextFire:
		 if (waitFrame > wait) {
			eState = B006State.StartAttack;
			se1Flag = false;
			se2Flag = false;
		 } else {
			waitFrame++;
		 }
		 break;
	  }
   }

   public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState s)
   {
	  base.CollidedWithMainChar (targetChar, s);
	  // The state stays Attacking until the animation finishes, so pushes apply for the whole
	  // animation.
	  if (eState == B006Script.B006State.Attacking) {
		 switch (s) {
		 case HSDCharaState.Neutral:
			targetChar.AddPushedForce (2f);
			break;
		 case HSDCharaState.Defenced:
		 case HSDCharaState.JustDefenced:
			break;
		 }
	  }
	  // The hit sound depends only on guarding, not on the attack state.
	  if (!targetChar.GetIsGuarding ()) {
		 HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE16);
	  }
   }

   public override void OnPostPush (MovingChara c)
   {
	  base.OnPostPush (c);
	  if (eState == B006Script.B006State.Attacking && !c.IsJustGuarding) {
		 c.AddPushedForce (2f);
	  }
   }

   enum B006State
   {
	  None,
	  Waiting,
	  StartAttack,
	  Attacking,
	  WaitingForNextFire
   }
}
