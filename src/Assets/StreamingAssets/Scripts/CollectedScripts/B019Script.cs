/*
 * A flying enemy with the same keep-away cycle as other flyers. It idles until the character is
 * within 160 units, then escapes while the character is closer than 120. From 120 to 170 it
 * targets with a wobble. After a random 120 to 180 frames within 170 units it plays
 * Action1Animation. At frame 85 of that animation it fires three feathers at the character, and
 * when the animation ends it occupies a stage territory slot and returns to IdleFlying. On release
 * it leaves its territory and messages other enemies, and any message it receives sets
 * adjustPositionFlg.
 */
using System;
using UnityEngine;

public class B019Script : EnemyScript , SubDEGObjectOwner {
	public GameObject[] GetSubObjects(){
		return new GameObject[]{PrefabForFeather};
	}

	public void OnRegisterPrefabs(int[] ids){
		// featherId is static, shared by all instances, and taken from ids[0].
		featherId=ids[0];
	}

	static int featherId;
	public GameObject PrefabForFeather;

	private const int returnFrame=30;
	public SsAnimation Action1Animation;
	public SsAnimation Action2Animation;
	private float returnSpeed;
	private float minReturnSpeed;
	B019State eState;
	enum B019State{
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
	private int chargingCount;
	private int posBase;
	private int prevPosBase;
	private bool adjustPositionFlg;

	private int wait;
	private int counter;

	private FuraFuraCounter fc;
	bool isAttacked;

	/// <summary>
	/// This holds the three feathers from the most recent volley. Each volley overwrites the
	/// previous references.
	/// </summary>
	B019BulletScript[] bullet=new B019BulletScript[3];

	protected virtual void OnAttackStart(){
		LssProc.SetAnimeSafety(this.ThisSprite,this.Action1Animation);
		this.ThisSprite.PlayCount=1;
		// SetAdjusting and the later eState writes are overwritten by the final IdleFlying. The
		// lasting effects are chargingCount reset to 0, returnSpeed reset to 0, posBase set from
		// OccupyTerritory, and the stand animation looping again.
		this.ThisSprite.AnimationFinished=delegate(SsSprite s){
			//体の向きを変えて索敵状態に切り替える
			SetAdjusting();
			chargingCount=0;
			posBase=theStage.OccupyTerritory(this);
			this.eState=B019State.Adjusting;
			returnSpeed=0;
			
			LssProc.ReleaseOnfinished(this.ThisSprite);
			LssProc.SetAnimeSafety(this.ThisSprite,this.StandAnimation);
			this.ThisSprite.PlayCount=0;
			this.ThisSprite.Play();
			this.eState=B019State.IdleFlying;
		};
		this.ThisSprite.Play();
	}
	protected virtual void OnAttack(){
		// A dead enemy fires nothing even if the animation reaches the firing frame.
		if(IsLive){
			bullet[0]=CreateBullet<B019BulletScript>(featherId,delegate(B019BulletScript e){
				// Each feather is reparented under the stage's SeaLevel before SetStatus aims it
				// at the character.
				e.transform.parent=theStage.SeaLevel;
				e.Offset=0;
				e.SetStatus(theStage.MainChara.gameObject);
			});
			bullet[1]=CreateBullet<B019BulletScript>(featherId,delegate(B019BulletScript e){
				e.transform.parent=theStage.SeaLevel;
				// The three offsets 0, 50 and -50 aim at the character's x, x + 50 and x - 50.
				e.Offset=50;
				e.SetStatus(theStage.MainChara.gameObject);
			});
			bullet[2]=CreateBullet<B019BulletScript>(featherId,delegate(B019BulletScript e){
				e.transform.parent=theStage.SeaLevel;
				e.Offset=-50;
				e.SetStatus(theStage.MainChara.gameObject);
			});
		}
	}
	protected void SetAdjusting(){
		this.chargingCount=0;
		this.eState=B019State.Adjusting;
		this.returnSpeed=0;
	}

	protected override void OnStart(){
		base.OnStart();
		this.eState=B019State.IdleFlying;
		minReturnSpeed=theStage.MainChara.MaxWalkSpeed*1.25f;
	}
	
	public override void OnRelease(){
		base.OnRelease ();
		// The territory slot is freed before the other enemies are told to rearrange.
		theStage.LeaveTerritory(this);
		theStage.SendEnemyMessage(this,"RearragePosition");
	}
	
	public override void OnReceiveEnemyMessage (DEGameObject caller, string message, params object[] ps)
	{
		base.OnReceiveEnemyMessage (caller, message, ps);
		// The flag is set for any message, regardless of caller or text.
		this.adjustPositionFlg=true;
	}

	protected override void StandingFrame(){
		Vector3 charPos;
		float distance=(Vector2.Distance(theStage.MainChara.transform.position,this.transform.position));
		int escapeBorder=120;
		if(this.eState==B019State.IdleFlying){
			//キャラが一定距離内に入ってきたら退く
			if(distance<=escapeBorder+40){
				this.eState=B019State.Escaping;
				returnSpeed=0;
			}
		}else if(this.eState==B019State.Escaping){
			if(distance<escapeBorder){
				// The escape speed is computed once per escape, when returnSpeed is still 0. For
				// example, with the character at x 100 and the enemy at x 150, the move is 120 +
				// 100 - 150 = 70 and the speed is 70/30 ≈ 2.33 per frame, raised to minReturnSpeed
				// if that is larger.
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
				if(distance>escapeBorder+50){
					base.StandingFrame();
				}else{
					this.eState=B019State.Targetting;
					this.transform.Translate(this.theStage.MainChara.Speed,0,0);
					this.chargingCount=0;
					this.fc=new FuraFuraCounter();
					// 120 to 180 frames, truncated.
					this.wait=(int)(UnityEngine.Random.Range(2f,3f)*60);
				}
			}
		}else if(this.eState==B019State.Targetting){
			this.chargingCount++;
			// An attack needs both the elapsed wait and a distance of at most 170.
			if(this.chargingCount>=this.wait && distance<=escapeBorder+50){
				this.OnAttackStart();
				this.isAttacked=false;
				this.eState=B019State.Attacking;
			}
			// If the distance less the counter's TotalMoved still exceeds 170, the enemy
			// decrements the counter's Current and moves on its own. Otherwise it moves with the
			// character.
			if(distance-this.fc.TotalMoved>escapeBorder+50){
				this.fc.Current-=1;
				this.MoveThis(this.fc.MoveCurrent());
			}else{
				this.MoveWithChara(this.fc.MoveCurrent());
			}
			this.fc.OnFrame();
		}else if(this.eState==B019State.Attacking){
			// isAttacked makes the volley fire once per animation, on the first frame at or past
			// 85.
			if(!isAttacked && ThisSprite.AnimFrame>=85){
				OnAttack();
				isAttacked=true;
			}
			//かみつく処理
			MoveWithChara();
		}
	}
}
