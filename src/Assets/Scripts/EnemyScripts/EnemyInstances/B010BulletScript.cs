/*
 * A fire bullet owned by a B010Script flies each frame with a fire-tail particle until it collides
 * with the main character. On collision it hides its sprite and swaps the tail for an explosion
 * particle. It unregisters and releases itself once the explosion stops playing. State moves
 * Playing → Explosion → None. OnStart must run before OnFrame, collisions or pausing, because it
 * fetches the parent and both particle controllers, and later methods use them without null
 * checks.
 */
using UnityEngine;

public class B010BulletScript : BulletBaseScript
{
   B010Script root;
   ParticleControllerBase tail;
   public ParticleControllerBase exp;
   B010BulletScript.LocalState state;

   protected override void OnStart ()
   {
	  base.OnStart ();
	  state = B010BulletScript.LocalState.Playing;
	  LssProc.SetMeAndRendererEnable (ThisSprite, true);
	  ThisSprite.AnimFrame = 0f;
	  ThisSprite.Play ();
	  // The bullet takes its animation from the owning B010Script's Action02, so the parent must
	  // be that type.
	  root = (Parent as B010Script);
	  LssProc.SetAnimeSafety (ThisSprite, root.Action02);
	  // Particle controllers are fetched only while null, so a restarted bullet keeps the same
	  // tail and explosion objects.
	  if (tail == null) {
		 tail = theStage.ParticleSources.ProvideFireTailParticle (base.transform);
	  }
	  if (exp == null) {
		 exp = theStage.ParticleSources.ProvideFireExpParticle (base.transform);
	  }
	  tail.PlayMainParticle ();
	  exp.StopParticle ();
   }

   public override void CollidedWithMainChar (MovingChara targetChar, HSDCharaState s)
   {
	  base.CollidedWithMainChar (targetChar, s);
	  switch (s) {
	  case HSDCharaState.Neutral:
		 targetChar.AddPushedForce (12f);
		 break;
	  case HSDCharaState.Defenced:
		 targetChar.AddPushedForce (6f);
		 targetChar.SetKnockBack ();
		 break;
	  case HSDCharaState.JustDefenced:
		 targetChar.AddPushedForce (6f);
		 targetChar.SetKnockBack ();
		 break;
	  }
	  // The hit sound plays only when the character is not guarding, but the push above and the
	  // explosion below always apply.
	  if (!targetChar.GetIsGuarding ()) {
		 HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav (AudioMaster.SEId.SE16);
	  }
	  PlayExplosion ();
   }

   void PlayExplosion ()
   {
	  // Repeated collisions during the explosion return here instead of restarting the explosion
	  // particle.
	  if (state == B010BulletScript.LocalState.Explosion) {
		 return;
	  }
	  LssProc.SetMeAndRendererEnable (ThisSprite, false);
	  tail.StopParticle ();
	  exp.PlayMainParticle ();
	  state = B010BulletScript.LocalState.Explosion;
   }

   public override void OnFrame ()
   {
	  base.OnFrame ();
	  switch (state) {
	  case B010BulletScript.LocalState.Playing:
		 // Moves the bullet by -8 every frame while it is still flying.
		 MoveThis (-8f);
		 break;
	  case B010BulletScript.LocalState.Explosion:
		 // Removal waits until the explosion particle stops. Setting None afterwards stops this
		 // branch from unregistering the bullet a second time.
		 if (exp.IsPlaying) {
			break;
		 }
		 theStage.UnregisterBullet (this);
		 ReleaseOnLastUpdate ();
		 state = B010BulletScript.LocalState.None;
		 break;
	  }
   }

   public override void SetParticlePause (bool b)
   {
	  base.SetParticlePause (b);
	  tail.SetParticlePause (b);
	  exp.SetParticlePause (b);
   }

   enum LocalState
   {
	  None,
	  Playing,
	  Explosion
   }
}
