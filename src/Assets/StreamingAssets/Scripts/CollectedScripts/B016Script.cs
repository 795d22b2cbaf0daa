/*
 * A flying enemy that keeps its distance from the character, driven by a single eState field in
 * StandingFrame. While IdleFlying, it starts Escaping once the character is closer than 195 units.
 * While Escaping, it moves away along x as long as the character is within 140. Beyond 200 it uses
 * the base behaviour, and from 140 to 200 it switches to Targetting. Targetting follows the
 * character with a FuraFuraCounter wobble, and after a random 120 to 180 frames within 200 units
 * it plays Action1Animation. When that animation finishes it returns to IdleFlying.
 */
using System;
using UnityEngine;

public class B016Script : EnemyScript {
	public SsAnimation Action1Animation;


	enum B016State{
		None=0,
		IdleFlying,
		Escaping,
		Targetting,
		StartCharging,
		Charging,
		Charge,
		Attacking,
		Adjusting
	}
	B016State eState;

	int counter;
	private FuraFuraCounter fc;
	int wait;
	private float returnSpeed;
	private float minReturnSpeed;
	const int returnFrame=30;
	int chargingCount;

	protected override void OnAwake(){
		base.OnAwake();
		fc=new FuraFuraCounter();
	}

	protected override void OnStart(){
		base.OnStart();
		this.eState=B016State.IdleFlying;
		fc.Reset();
		// This is the lowest escape speed: 1.25 times the character's maximum walk speed.
		minReturnSpeed=theStage.MainChara.MaxWalkSpeed*1.25f;
	}

	protected virtual void OnAttackStart(){
		// The previous finish callback is released before a new one is installed.
		LssProc.ReleaseOnfinished(this.ThisSprite);
		LssProc.SetAnimeSafety(this.ThisSprite,this.Action1Animation);
		this.ThisSprite.AnimFrame=0;
		this.ThisSprite.PlayCount=1;
		// This callback restarts the cycle by looping the stand animation and going back to
		// IdleFlying.
		this.ThisSprite.AnimationFinished=delegate(SsSprite ss){
			LssProc.SetAnimeSafety(this.ThisSprite,this.StandAnimation);
			this.ThisSprite.AnimFrame=0;
			this.ThisSprite.PlayCount=0;
			this.ThisSprite.Play();
			this.eState=B016State.IdleFlying;
		};
		this.ThisSprite.Play();
		MoveWithChara();
	}

	bool isAttacked;

	protected void SetAdjusting(){
		this.chargingCount=0;
		this.eState=B016State.Adjusting;
		this.returnSpeed=0;
	}

	protected override void StandingFrame(){
		Vector3 charPos;
		// Vector2.Distance uses only the x and y of both positions.
		float distance=(Vector2.Distance(theStage.MainChara.transform.position,this.transform.position));
		int escapeBorder=140;
		if(this.eState==B016State.IdleFlying){
			//キャラが一定距離内に入ってきたら退く
			if(distance<escapeBorder+55){
				this.eState=B016State.Escaping;
				returnSpeed=0;
			}
		}else if(this.eState==B016State.Escaping){
			if(distance<escapeBorder){
				// returnSpeed is reset to 0 on entering Escaping, so the speed is worked out once
				// per escape. It is the x move that puts the enemy 140 ahead of the character,
				// spread over 30 frames. For example, with the character at x 100 and the enemy at
				// 180, the move is 60 and the speed is 2 per frame, raised to minReturnSpeed if
				// that is larger.
				if(returnSpeed==0){
					charPos=this.theStage.MainChara.transform.position;
					float move=escapeBorder+charPos.x-this.transform.position.x;
					this.returnSpeed=move/returnFrame;
					if(this.returnSpeed<this.minReturnSpeed){
						this.returnSpeed=this.minReturnSpeed;
					}
				}
				this.transform.Translate(this.returnSpeed,0,0);
			}else{
				//キャラが一定距離離れたら攻撃を始める
				if(distance>escapeBorder+60){
					base.StandingFrame();
				}else{
					this.eState=B016State.Targetting;
					// For this one frame the enemy moves by the character's speed so it keeps pace
					// while switching state.
					this.transform.Translate(this.theStage.MainChara.Speed,0,0);
					chargingCount=0;
					// A new counter gives every Targetting phase a fresh wobble.
					fc=new FuraFuraCounter();
					// 2 to 3 times 60 gives 120 to 180 frames before an attack may start.
					this.wait=(int)(UnityEngine.Random.Range(2f,3f)*60);
				}
			}
		}else if(this.eState==B016State.Targetting){
			chargingCount++;
			// Both conditions must hold. If the character is farther than 200 when the wait ends,
			// the count keeps rising and the attack starts as soon as it comes back in range.
			if(chargingCount>=this.wait && distance<=escapeBorder+60){
				this.OnAttackStart();
				this.isAttacked=false;
				this.eState=B016State.Attacking;
			}
			// When the distance minus the counter's TotalMoved is still beyond 200, the enemy
			// decrements the counter's Current and moves by itself. Otherwise it moves along with
			// the character.
			if(distance-this.fc.TotalMoved>escapeBorder+60){
				this.fc.Current-=1;
				this.MoveThis(this.fc.MoveCurrent());
			}else{
				this.MoveWithChara(this.fc.MoveCurrent());
			}
			this.fc.OnFrame();
		}else if(this.eState==B016State.Attacking){
			if(!isAttacked && ThisSprite.AnimFrame>=47){
				isAttacked=true;
			}
			//かみつく処理
			MoveWithChara();
		}
	}
}
