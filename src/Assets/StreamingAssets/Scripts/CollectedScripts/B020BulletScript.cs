/*
 * A fire projectile thrown in an arc with gravity 0.8. SetArrowInitialSpeed picks a vertical speed
 * of 12 to 17.4 and a horizontal speed from the x distance to the target, which is jittered by up
 * to 64 either way. A B020Script parent's Dir sets the horizontal sign. Hitting the character or
 * the ground hides the sprite, swaps the tail particle for the explosion, and marks the bullet for
 * removal. OnFrame unregisters and releases it once the explosion has stopped.
 */
using System;
using UnityEngine;

public class B020BulletScript : WoodArrowScript {

	private Vector3 Vel;
	public B020BulletState bState;
	private bool expFlag;
	public int WaitFrames;

	public ParticleControllerBase exp;
	ParticleControllerBase tail; 
	public enum B020BulletState{
		None=0,
		Shooting=1,
		ReadyToRemove,
	}
	float gra=0.8f;

	protected override void OnStart(){
		this.expFlag=false;
		this.bState=B020BulletState.Shooting;
		// Without a B020Script parent, OnStart returns here: base.OnStart is skipped and no
		// particles are provided.
		B020Script s=Parent as B020Script;
		if(s==null){
			return;
		}
		base.OnStart();
		if( tail==null ){
			tail=theStage.ParticleSources.ProvideFireTailParticle(this.transform);
		}
		if( exp==null ){
			exp=theStage.ParticleSources.ProvideFireExpParticle(this.transform);
		}
		LssProc.SetMeAndRendererEnable(this.ThisSprite,true);
		tail.PlayMainParticle();
		exp.StopParticle();
	}

	public override void OnFrame(){
		base.OnFrame();
		switch(bState){
		case B020BulletState.Shooting:
			break;
		case B020BulletState.ReadyToRemove:
			// Removal is held back until the explosion stops playing.
			if(exp.IsPlaying){
				break;
			}
			theStage.UnregisterBullet(this);
			ReleaseOnLastUpdate();
			// Resetting to None keeps the release from running a second time.
			this.bState=B020BulletState.None;
			break;
		default:
			break;
		}
	}

	public override void CollidedWithMainChar(MovingChara targetChar , HSDCharaState state){
		base.CollidedWithMainChar (targetChar,state);
		LssProc.SetMeAndRendererEnable(this.ThisSprite,false);
		this.tail.StopParticle();
		this.exp.PlayMainParticle();

		if(!targetChar.GetIsGuarding()){
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
		}
		this.bState=B020BulletState.ReadyToRemove;
	}

	protected override void OnGrounded(){
		// expFlag makes the ground hit take effect only once.
		if(this.expFlag){
			return;
		}
		expFlag=true;
		LssProc.SetMeAndRendererEnable(this.ThisSprite,false);
		this.tail.StopParticle();
		this.exp.PlayMainParticle();
		this.bState=B020BulletState.ReadyToRemove;
	}

	bool isExpPlaying;
	bool isTailPlaying;
	public override void SetParticlePause(bool b){
		base.SetParticlePause(b);
		if(b){
			// The playing flags are recorded before pausing, so unpausing restarts only the
			// particles that were running.
			isExpPlaying=exp.IsPlaying;
			isTailPlaying=tail.IsPlaying;
			if(exp.IsPlaying){
				exp.MainParticle.Pause();
			}
			if(tail.IsPlaying){
				tail.MainParticle.Pause();
			}
		}else{
			if(isExpPlaying){
				exp.MainParticle.Play();
			}
			if(isTailPlaying){
				tail.MainParticle.Play();
			}
		}
	}
	protected override float gravityForBullet {
		// This gravity value feeds calculateVxForEruption as well as the base arc.
		get{return gra;}
	}
	protected override void SetArrowInitialSpeed(GameObject dst , ref Vector3 speed){
		//いったん水平に着弾する速度になるように計算
		float distance=dst.transform.position.x-this.transform.position.x+UnityEngine.Random.Range(-64f,64f);
		// 12 times 1 to 1.45, so the upward speed is 12 to 17.4.
		float AbsVy=12f*UnityEngine.Random.Range(1f,1.45f);
		B020Script s=Parent as B020Script;
		
		if(s==null){
			// With no B020Script parent, the distance is negated and the character's current speed
			// is subtracted inside the formula, and the result is negated again.
			float speedX=-calculateVxForEruption(-distance,gravityForBullet,theStage.MainChara.CurrentSpeed,AbsVy);
			speed.Set(speedX,AbsVy,0);
		}else{
			//Playerのいる方向に飛ばす
			int minus=-1;
			// Dir Plus gives a positive sign, and any other value gives a negative one. The parent
			// flips Dir between bullets.
			if(s.Dir==B020Script.DirectionOfBullet.Plus){
				minus=1;
			}
			// The target speed is fixed at 1 here.
			float speedX=calculateVxForEruption(-distance,gravityForBullet,1,AbsVy)*minus;
			speed.Set(speedX,AbsVy,0);
		}
	}
	
	private float calculateVxForEruption(float distance ,float gravity , float targetSpeed , float AbsVy){
		// 2·AbsVy/gravity is the frame count needed to come back to launch height, so distance
		// divided by that time gives the horizontal speed for a level landing. That speed is then
		// reduced by targetSpeed and scaled by a random 1 to 2.2. For example, with distance -200,
		// gravity 0.8, AbsVy 12 and targetSpeed 1: -200·0.8/24 - 1 ≈ -7.67, and with a factor of
		// 1.5 the result is ≈ -11.5.
		float val=distance*gravity/(2*AbsVy)-targetSpeed;
		float large=val*UnityEngine.Random.Range(1f,2.2f);
		return large;
	}
}
