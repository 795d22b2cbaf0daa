/*
 * A stationary enemy. When the character comes within 320 units, it plays Action1Animation once,
 * loops its stand animation for a random 120 to 180 frames, and then plays the action again. A
 * dark particle effect follows the enemy and pauses and resumes with it through SetPause.
 */
using UnityEngine;

public class B018Script : EnemyScript {
	
	public SsAnimation Action1Animation;
	
	enum B018State{
		None=0,
		Waiting,
		StartAttack,
		WaitingForNextFire
	}
	
	B018State eState;
	ParticleControllerBase effect;
	int wait;
	int waitFrame;
	
	protected override void OnStart(){
		base.OnStart();
		this.eState=B018State.Waiting;
		// The effect is created only when none exists yet, so a repeated OnStart reuses it.
		if( effect==null ){
			effect=theStage.ParticleSources.ProvideDarkEffectParticle(this.transform);
		}
	}
	
	protected override void StandingFrame(){
		float distance=GetDistanceToChar();
		switch(this.eState){
		case B018State.Waiting:
			if(distance<320){
				this.eState=B018State.StartAttack;
			}
			break;
		case B018State.StartAttack:
			// None keeps this case from running again while the animation plays. The finish
			// callback later selects WaitingForNextFire.
			this.eState=B018State.None;
			LssProc.SetAnimeSafety(this.ThisSprite  ,this.Action1Animation);
			this.ThisSprite.AnimFrame=0;
			this.ThisSprite.PlayCount=1;
			this.ThisSprite.AnimationFinished=delegate(SsSprite s){
				waitFrame=0;
				this.eState=B018State.WaitingForNextFire;
				// Random.Range(2f,3f)*60 is truncated, giving 120 to 180 frames.
				wait=(int)(Random.Range(2f,3f)*60);
				LssProc.ReleaseOnfinished(this.ThisSprite);
				LssProc.SetAnimeSafety(this.ThisSprite,this.StandAnimation);
				this.ThisSprite.PlayCount=0;
				this.ThisSprite.AnimFrame=0;
				this.ThisSprite.Play();
			};
			this.ThisSprite.Play();
			break;
		case B018State.WaitingForNextFire:
			// A strict comparison, so waiting lasts wait + 1 counted frames.
			if(waitFrame>wait){
				eState=B018State.StartAttack;
			}else{
				waitFrame++;
			}
			break;
		default:
			break;
		}
	}
	
	public override void SetPause(bool b){
		base.SetPause(b);
		// When no effect exists, only the base pause is applied.
		if( effect==null ){
			return ;
		}
		if (b) {
			effect.MainParticle.Pause();
		} else {
			effect.MainParticle.Play();
		}
	}
}
