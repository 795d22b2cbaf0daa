/*
 * An enemy that stands still and waits until the character is within 600 units. It then plays
 * Action01 once and creates one bullet when that animation reaches frame 44. After the animation
 * it loops the stand animation and waits a random 120 to 360 frames before firing again. A nested
 * state manager holds one state object per phase, and StandingFrame advances it once per frame.
 * Touching the character pushes it, and being pushed knocks the character back.
 */
using UnityEngine;

public class B010Script : EnemyScript, SubDEGObjectOwner {
	public GameObject FireBulletPrefab;
	static int fireId;

	public void OnRegisterPrefabs(int[] ids){
		// fireId is static, so every instance shares the last id registered. The ids array must
		// have at least one element.
		fireId=ids[0];
	}

	public GameObject[] GetSubObjects(){
		return new GameObject[]{FireBulletPrefab};
	}

	public SsAnimation Action01, Action02, Action03;
	
	enum B010State{
		None=0,
		Waiting,
		RechargingForFire,
		TriggerFire,
	}
	B010State eState;
	B010StateManager sMan;

	protected override void OnStart(){
		base.OnStart();
		sMan=new B010StateManager();
		sMan.Setup(this,B010State.Waiting);
	}

	protected override void StandingFrame(){
		sMan.Process();
	}

	protected override void CalcPushBrewVector(){
		this.crashVector.SetParameters(transform.position,Vector3.zero,new Vector3(0,-0.4f));
		this.crashVector.SetReboundCo(0.4f);
		this.crashVector.SetReboundHeight(EnemyPosHeight);
	}

	public override void CollidedWithMainChar(MovingChara targetChar , HSDCharaState s){
		base.CollidedWithMainChar(targetChar,s);
		switch(s){
		case HSDCharaState.Neutral:
			// Only a plain, unguarded contact adds a push of 6. Both defence states add nothing.
			targetChar.AddPushedForce(6);
			break;
		case HSDCharaState.Defenced:
			break;
		case HSDCharaState.JustDefenced:
			break;
		default:
			//攻撃を受けている場合
			break;
		}
		// The sound depends only on the guard flag, not on which branch of the switch ran.
		if(!targetChar.GetIsGuarding()){
			HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE16);
		}
	}

	public override void OnPostPush(MovingChara c){
		base.OnPostPush(c);
		// Every push from this enemy adds force 3 and forces a knock-back, whatever state the
		// character is in.
		c.AddPushedForce(3);
		c.SetKnockBack();
	}

	class B010StateManager : BaseManager<B010Script,B010State>{
		protected override void SetupStates(){
			base.SetupStates();
			RegisterState(B010State.Waiting,new WaitingState());
			RegisterState(B010State.RechargingForFire,new RechargingForFireState());
			RegisterState(B010State.TriggerFire,new TriggerFireState());
		}
	}

	class B010BaseState : StateBase<B010Script,B010State>{
	}

	class WaitingState : B010BaseState{
		public override void OnFrame(){
			base.OnFrame();
			float distance=Target.GetDistanceToChar();
			// The first shot goes straight to TriggerFire, skipping the recharge wait.
			if(distance<=600){
				Next(B010State.TriggerFire);
			}
		}
	}

	class RechargingForFireState : B010BaseState{
		int wait,recharge;

		public override void OnEnter(){
			base.OnEnter();
			wait=0;
			// Random.Range(2f,6f) times 60 gives 120.0 to 360.0, and the cast truncates it. For
			// example, 3.71 × 60 = 222.6 becomes 222 frames.
			recharge=(int)(Random.Range(2f,6f)*60);
		}

		public override void OnFrame(){
			base.OnFrame();
			wait++;
			// The test is strictly greater, so a recharge of 222 fires on the 223rd frame.
			if(wait>recharge){
				Next(B010State.TriggerFire);
			}
		}
	}

	class TriggerFireState : B010BaseState{
		public override void OnEnter(){
			base.OnEnter();
			LssProc.SetAnimeSafety(Target.ThisSprite,Target.Action01);
			Target.ThisSprite.PlayCount=1;
			// When the single play of Action01 ends, the callback drops itself, loops the stand
			// animation (PlayCount 0) and moves on to recharging.
			Target.ThisSprite.AnimationFinished=delegate(SsSprite s){
				LssProc.ReleaseOnfinished(Target.ThisSprite);
				LssProc.SetAnimeSafety(Target.ThisSprite,Target.StandAnimation);
				Target.ThisSprite.PlayCount=0;
				Target.ThisSprite.Play();
				Next(B010State.RechargingForFire);
			};
			Target.ThisSprite.Play();
		}

		public override void OnFrame(){
			base.OnFrame();
			// Once frame 44 is reached, the state switches away so the bullet is created only once
			// per animation. A dead enemy still switches states but creates no bullet.
			if(Target.ThisSprite.AnimFrame>=44){
				if(Target.IsLive){
					Target.CreateBullet<B010BulletScript>(fireId);
				}
				Next(B010State.None);
			}
		}
	}
}
