/*
 * A feather projectile. SetStatus aims it at a target shifted along x by Offset, rotates the
 * sprite to match, and fixes a velocity of length 50. Each main-process step moves it by that
 * velocity until it falls below sea level or hits the character. Either event hides the sprite,
 * stops the tail particle, plays the explosion and marks the bullet ReadyToRemove. OnFrame
 * unregisters and releases the bullet only after the explosion has stopped playing.
 */
using System;
using UnityEngine;

public class B019BulletScript : BulletBaseScript {
	public ParticleControllerBase exp;
	ParticleControllerBase tail; 

	enum B019BulletState{
		None=0,
		ReadyToRemove,
	}

	B019BulletState bState;
	bool expFlag;

	Vector2 Vel;
	public float Offset;

	protected override void OnStart(){
		base.OnStart();
		this.expFlag=false;
		this.bState=B019BulletState.None;
		// Both particle controllers are provided once per instance and reused if OnStart runs
		// again. Each start shows the sprite, plays the tail and stops the explosion.
		if( tail==null ){
			tail=theStage.ParticleSources.ProvideLightLineParticle(this.transform);
		}
		if( exp==null ){
			exp=theStage.ParticleSources.ProvideLightExpParticle(this.transform);
		}
		LssProc.SetMeAndRendererEnable(this.ThisSprite,true);
		tail.PlayMainParticle();
		exp.StopParticle();
	}

	public override void OnFrame(){
		base.OnFrame();
		switch(bState){
		case B019BulletState.ReadyToRemove:
			// Removal waits until the explosion finishes, so the effect is not cut off.
			if(exp.IsPlaying){
				break;
			}
			theStage.UnregisterBullet(this);
			ReleaseOnLastUpdate();
			// Going back to None makes the unregister and release run only once.
			this.bState=B019BulletState.None;
			break;
		default:
			break;
		}
	}

	public override void SetStatus(GameObject dst){
		base.SetStatus(dst);

		Vector3 adjust=new Vector3(Offset,0,0);
		// Offset shifts the aim point along x. B019Script uses 0, 50 and -50 to spread three
		// feathers.
		Vector3 arrowVec=dst.transform.position-this.transform.position+adjust;
		arrowVec.Normalize();
		// 135 degrees (3π/4) is added to the direction angle. For example, a target straight to
		// the right (atan2 0) gives a 135 degree sprite rotation.
		float arrowAngle=Mathf.Atan2(arrowVec.y,arrowVec.x)+Mathf.PI*3/4;
		// Rotation is reset first so Rotate2D applies an absolute angle rather than adding to an
		// earlier one.
		ThisSprite.transform.localRotation=Quaternion.identity;
		ThisSprite.Rotate2D(arrowAngle*180/Mathf.PI);
		// The normalised direction times 50 gives a fixed travel of 50 units per step.
		Vel=arrowVec*50;
	}

	protected override void OnMainProcess(){
		base.OnMainProcess();
		Vector3 seaPos=this.Parent.theStage.SeaLevel.transform.position;
		// A bullet below the SeaLevel transform's y counts as having reached the ground.
		if(seaPos.y>this.transform.position.y){
			onGrounded();
		}else{
			this.transform.Translate(Vel);
		}
	}

	void onGrounded(){
		// expFlag makes the ground hit take effect only once.
		if(this.expFlag){
			return;
		}
		expFlag=true;
		LssProc.SetMeAndRendererEnable(this.ThisSprite,false);
		this.tail.StopParticle();
		this.exp.PlayMainParticle();
		this.bState=B019BulletState.ReadyToRemove;
	}

	public override void CollidedWithMainChar(MovingChara targetChar , HSDCharaState state){
		base.CollidedWithMainChar (targetChar,state);
		LssProc.SetMeAndRendererEnable(this.ThisSprite,false);
		this.tail.StopParticle();
		this.exp.PlayMainParticle();
		
		if(!targetChar.GetIsGuarding()){
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE19);
		}
		this.bState=B019BulletState.ReadyToRemove;
	}

	bool isExpPlaying;
	bool isTailPlaying;
	public override void SetParticlePause(bool b){
		base.SetParticlePause(b);
		if(b){
			// The playing flags are saved before pausing, so unpausing resumes only the particles
			// that were actually running.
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
}
