/*
 * A stationary enemy. Once the character is within 320 units, it plays Action1Animation once, then
 * loops the stand animation for a random 120 to 180 frames and plays the action again. A dark
 * particle effect is attached at start, and SetPause pauses or resumes it along with the enemy.
 */
using System;
using UnityEngine;

public class B017Script : EnemyScript {

	public SsAnimation Action1Animation;

	enum B017State{
		None=0,
		Waiting,
		StartAttack,
		WaitingForNextFire
	}

	B017State eState;
	ParticleControllerBase effect;
	int wait;
	int waitFrame;

	protected override void OnStart(){
		base.OnStart();
		this.eState=B017State.Waiting;
		// The effect is provided once per instance and is kept if OnStart runs again.
		if( effect==null ){
			effect=theStage.ParticleSources.ProvideDarkEffectParticle(this.transform);
		}
	}

	protected override void StandingFrame(){
		float distance=GetDistanceToChar();
		switch(this.eState){
		case B017State.Waiting:
			if(distance<320){
				this.eState=B017State.StartAttack;
			}
			break;
		case B017State.StartAttack:
			// Switching to None right away makes this setup run on one frame only. The finish
			// callback then moves to WaitingForNextFire.
			this.eState=B017State.None;
			LssProc.SetAnimeSafety(this.ThisSprite  ,this.Action1Animation);
			this.ThisSprite.AnimFrame=0;
			this.ThisSprite.PlayCount=1;
			this.ThisSprite.AnimationFinished=delegate(SsSprite s){
				waitFrame=0;
				this.eState=B017State.WaitingForNextFire;
				// The cast truncates 120.0 to 180.0 to a whole frame count.
				wait=(int)(UnityEngine.Random.Range(2f,3f)*60);
				LssProc.ReleaseOnfinished(this.ThisSprite);
				LssProc.SetAnimeSafety(this.ThisSprite,this.StandAnimation);
				this.ThisSprite.PlayCount=0;
				this.ThisSprite.AnimFrame=0;
				this.ThisSprite.Play();
			};
			this.ThisSprite.Play();
			break;
		case B017State.WaitingForNextFire:
			// The test is strictly greater, so a wait of 150 repeats the attack after 151 counted
			// frames.
			if(waitFrame>wait){
				eState=B017State.StartAttack;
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
		// With no effect provided, only the base pause is applied.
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
