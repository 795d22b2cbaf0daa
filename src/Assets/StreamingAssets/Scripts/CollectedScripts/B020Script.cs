/*
 * A stationary eruption enemy. While Standing, once the character is within 320 units and the
 * enemy is on screen, it plays ReadyAction once. On the 69th frame of that phase it throws eight
 * fire bullets from 100 units above the muzzle height. After the animation it loops the stand
 * animation for 240 frames, then erupts again if still on screen or else goes back to Standing.
 * Dir alternates between bullets and is read by B020BulletScript to choose each bullet's
 * horizontal direction.
 */
using System;
using UnityEngine;

public class B020Script : EnemyScript , SubDEGObjectOwner{
	static int bulletId;
	public GameObject BulletBody;
	public GameObject[] GetSubObjects(){
		return new GameObject[]{BulletBody};
	}

	enum B020State{
		ReadyEruption=0,
		Waiting=1,
		None=2,
		Standing=3,
		Eruption=4
	}
	public enum DirectionOfBullet{
		None=0,
		Plus=1,
		Minus=2
	}

	public SsAnimation ReadyAction;
	public SsAnimation EruptionAction;

	B020State eState;
	public DirectionOfBullet Dir;

	public void OnRegisterPrefabs(int[] ids){
		bulletId=ids[0];
	}

	int counter;
	int eruptionTiming;

	Vector3 muzzle;

	protected override void OnStart(){
		base.OnStart();
		eState=B020State.Standing;
		// The muzzle is taken from part 1 of ReadyAction as absolute x and y. Only its y is used,
		// to lift each bullet's spawn point.
		double mX=Math.Abs(ReadyAction.PartList[1].PosX(ThisSprite));
		double mY=Math.Abs(ReadyAction.PartList[1].PosY(ThisSprite));
		muzzle=new Vector3((float)mX,(float)mY,0);
		Dir=DirectionOfBullet.Minus;
	}
	protected override void StandingFrame(){
		float distance=GetDistanceToChar();
		switch(eState){
		case B020State.Standing:
			//キャラが一定距離近づいてきたら
			if(distance<320 && IsInScreen()){
				eState=B020State.ReadyEruption;
			}
			break;
		case B020State.ReadyEruption:
			//体を伸ばす
			eState=B020State.Eruption;
			LssProc.SetAnimeSafety(ThisSprite,this.ReadyAction);
			this.ThisSprite.AnimFrame=0;
			this.ThisSprite.PlayCount=1;
			// This finish callback resets both counters so the next cycle starts its 240-frame
			// wait and its 69-frame eruption count from 0.
			this.ThisSprite.AnimationFinished=delegate(SsSprite s){
				LssProc.ReleaseOnfinished(this.ThisSprite);
				LssProc.SetAnimeSafety(this.ThisSprite,StandAnimation);
				this.ThisSprite.PlayCount=0;
				this.ThisSprite.AnimFrame=0;
				this.ThisSprite.Play();
				counter=0;
				eruptionTiming=0;
				eState=B020State.Waiting;
			};
			this.ThisSprite.Play();
			break;
		case B020State.Eruption:
			eruptionTiming++;
			//噴火させる処理
			if(eruptionTiming==69 && this.IsLive){
				int loop=8;
				for(int i=0;i<loop;i++){
					CreateBullet<B020BulletScript>(bulletId,delegate(B020BulletScript e){
						e.transform.parent=theStage.SeaLevel;
						e.WaitFrames=0;
						e.gameObject.transform.Translate(0,muzzle.y+100,0);
						e.SetStatus(theStage.MainChara.gameObject);
					});
					// Dir flips after each of the eight bullets, giving them alternating Minus and
					// Plus values.
					if(Dir== DirectionOfBullet.Minus){
						Dir=DirectionOfBullet.Plus;
					}else{
						Dir=DirectionOfBullet.Minus;
					}
				}
			}
			break;
		case B020State.Waiting:
			counter++;
			//一時停止してから最初に戻る
			if(counter>=240){
				if(IsInScreen()){
					eState=B020State.ReadyEruption;
				}else{
					eState=B020State.Standing;
				}
			}
			break;
		default:
			break;
		}
	}
}
