/*
 * Runs one player character that is driven frame by frame through OnFrame: it walks right with
 * acceleration, guards while input is held, charges special attacks during the guard and releases
 * them, and exchanges damage with enemies, bullets and static objects. UI entry points
 * (UISetInputFrame, UISetPushing, UIPushFrame, UIReleasePushingPower, UIFeedbackUIFocus) only set
 * flags, focusState and state; OnFrame consumes them in the same frame. OnFrame then clears the
 * per-frame inputs (anyInput, damaged, knockbackFlag, pushedForce). The private state picks the
 * movement and collision branch. attackPartsState picks the sprite used for attack hit tests, and
 * defMode picks the body bound used for defence. A knockback or death sends the body along the
 * beingBlewPosition arc, and death ends in the grave stone and stage-failed sequence.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;

public class MovingChara : DEGameObject
{

    /// <summary>
    /// Enemies closer than this only switch the weapon to its attack animation; actual damage still
    /// needs a CombatHitTest contact.
    /// </summary>
    const int AttackingDistance = 72; // 敵の攻撃可能距離
    /// <summary>
    /// MaxWalkSpeed is always rebuilt from this base as base times the product of multipliers plus
    /// the sum of additions, so speed modifiers can be undone exactly.
    /// </summary>
    private const float BaseMaxWalkSpeed = 3.6f;
    public const float StunFrame = 16f;

	/// <summary>
	/// Cleared near the start of every OnFrame and set by SetJustGuard, so it is true only from the
	/// moment of a just guard until that frame ends; later bullet hits in the same frame see it.
	/// </summary>
	public bool IsJustGuarding;

    private int JustGuardJudgeFrame = 10;
	[SerializeField]
	public SsAnimation WalkCharaBody;
	[SerializeField]
	public SsAnimation WalkWeapon;
	[SerializeField]
	public SsAnimation WalkShield;
	[SerializeField]
	public SsAnimation PushCharaBody;
	[SerializeField]
	public SsAnimation PushWeapon;
	[SerializeField]
	public SsAnimation PushShield;
	[SerializeField]
	public SsAnimation FinishCharaBody;
	[SerializeField]
	public SsAnimation FinishWeapon;
	[SerializeField]
	public SsAnimation FinishDashShield;
	[SerializeField]
	public SsAnimation AttackWeapon;

	[SerializeField]
	public SsSprite JustGuardEffectSprite;
	[SerializeField]
	public ParticleSystem JustGuardEffectParticle;

	[SerializeField]
	public SsAnimation DeadCharaBody;
	[SerializeField]
	public SsAnimation DeadWeapon;
	[SerializeField]
	public SsAnimation DeadShield;

	[SerializeField]
	public SsAnimation WaitCharaBody;
	[SerializeField]
	public SsAnimation WaitWeapon;
	[SerializeField]
	public SsAnimation WaitShield;

	[SerializeField]
	public LocalSinglePolygon HPGauge;
	[SerializeField]
	public LocalSinglePolygon SPGauge;
	[SerializeField]
	public LocalSinglePolygon SPCurrentGauge;
	[SerializeField]
	public CharaStatusScript HPGaugeMini;

	[SerializeField]
	public MovingCamera MainCamera;

	[SerializeField]
	public SsAnimation WalkEffectAnimation;
	[SerializeField]
	public SsAnimation PushChargingAnimation01;
	[SerializeField]
	public SsAnimation PushChargingAnimation02;
	[SerializeField]
	public SsAnimation PushChargingAnimation03;
	[SerializeField]
	public SsAnimation PushChargingAnimationEachFinished;
	/// <summary>
	/// Frames spent charging while guarding, compared against each motion's FramesRequired.
	/// UISetInputFrame resets it to zero, SetCharged sets it to a motion's requirement, and
	/// SetSpritesToPushFull sets it to a very large value.
	/// </summary>
	private int ChargingTime;

	[SerializeField]
	public CharBaseTextures BaseTextures;

	[SerializeField]
	public SpecialActionMotions[] SAMotions;
    [SerializeField]
    public CharactorParticleManager PManager;

	[SerializeField]
	public ParticleSystem PSChargingAnimation01;
	[SerializeField]
	public ParticleSystem PSChargingAnimation02;
	[SerializeField]
	public ParticleSystem PSChargingAnimation03;
	[SerializeField]
	public ParticleSystem PSChargingAnimationEachFinished;
	[SerializeField]
	public ParticleSystem PSHealingAnimation;
	[SerializeField]
	public ParticleSystem PSDash;
	[SerializeField]
	public ParticleSystem PSDamage;
	[SerializeField]
	public ParticleSystem PSGuard;

    /// <summary>
    /// A new array is built on each read and may contain unassigned (null) entries, so callers have
    /// to skip nulls.
    /// </summary>
    private ParticleSystem[] workParticles 
    { get { return new ParticleSystem[] { PSChargingAnimation01, PSChargingAnimation02, PSChargingAnimation03, 
                                          PSChargingAnimationEachFinished, PSHealingAnimation, PSDash, PSDamage, PSGuard }; } }

    public override int Priority
    {
        get { return 2; }
    }

	/// <summary>
	/// Horizontal distance moved this frame. It is also reused as the backward step when a
	/// knockback or an enemy overlap pushes the character back.
	/// </summary>
	public float Speed; //!< 現在スプライトがずるスピード。スプライトを動かすために使います
	[NonSerialized]
	public float MaxWalkSpeed = 3.6f;
	[NonSerialized]
	private float PushSpeed = 1.8f;
    [NonSerialized]
    public float InitialSpeed = 0.2f;
    [NonSerialized]
    public float AccelSpeed = 0.1f;

	/* Sprite文章*/
	[SerializeField]
	public global::SsSprite ThisSprite;
	[SerializeField]
	public global::SsSprite WeaponSprite;
	[SerializeField]
	public global::SsSprite ShieldSprite;
	[SerializeField]
	public global::SsSprite GraveStoneSprite;

	[SerializeField]
	public global::SsAnimation SpecialAttackEffectAnimation;
	[SerializeField]
	public global::SsSprite AttackSprite;

	/// <summary>
	/// 攻撃判定を選択するためのステートワーク
	/// </summary>
	private enum LocalState
	{
		/// <summary>
		/// Set by SetWaitForNextStage; no movement or collision branch matches it, so the character
		/// stands still.
		/// </summary>
		None,
		Walking,
		Pushing,
		BeforeChargedBlowAttack, // 溜め攻撃モーションは入ってる。攻撃判定は入ってない
		ChargedBlowAttack,
		Blew, //!< 吹っ飛びモーション時
		/// <summary>
		/// Death animation playing while the body follows the blow arc; the animation's finish
		/// callback moves on to FallingGraveStone.
		/// </summary>
		dying,
		FallingGraveStone,
        /// <summary>
        /// Entered when a knockback arc ends with willStunFlag set. Enemies and bullets can still
        /// hurt the character, but it neither moves nor deals damage.
        /// </summary>
        Stun,
	}
	/// <summary>
	/// Main behaviour state; it picks both the movement step and the collision handling in OnFrame.
	/// </summary>
	private LocalState state;
	/// <summary>
	/// Chooses which sprite GetAttackHitTests reports. OnFrame sets it from state for stun, walk
	/// and guard, and external callers can set it to the special-attack effect.
	/// </summary>
	private LocalState attackPartsState;

	/// <summary>
	/// Set by SetWillStunFlag and read only when a knockback arc finishes, at which point the
	/// character enters Stun for 300 frames.
	/// </summary>
	private bool willStunFlag;
	/// <summary>
	/// True only while a SetSpecialAttacking callback runs, and blocks stun from being applied
	/// during that time.
	/// </summary>
	private bool isSpecialAttackingProcess;
	private enum MainCharaDefMode{
		None,
		HitTest,
		ColTest
	};
	/// <summary>
	/// Chooses which bound part of ThisSprite is used for defence hit tests: collision test during
	/// a special attack, reset otherwise.
	/// </summary>
	private MainCharaDefMode defMode;

	[SerializeField]
	public global::SsSprite EffectSprite;

	/// <summary>
	/// True when at least one special attack is charged; UIReleasePushingPower fires a special
	/// attack only while this is set.
	/// </summary>
	private bool willFinishBlow;
	/// <summary>
	/// True once every motion is charged; it stops ChargingTime from increasing in OnFrame.
	/// </summary>
	private bool completeAllFinishBlow;
	public float CurrentSpeed;
	private float currentMulModifier;
	private float currentAddModifier;

	/// <summary>
	/// Starts at 1 and is raised by GainFrenzy, up to the cap given with each gain.
	/// </summary>
	public float CurrentFrenzyBonusRatio;

	/// <summary>
	/// Hits of at least this much damage count as serious, which always knocks back during walking.
	/// For example, MaxHP 400 gives a threshold of 20.
	/// </summary>
	private float brewDamageThreshold; ///< ブリュー吐露するダメージ閾値


	private float _MaxHP;

	/* HPの値 および 値の上限と下限*/
	public float MaxHP {
        // Setting MaxHP also recomputes the serious-damage threshold as one twentieth of the new
        // value.
        get { return _MaxHP; }
        set { _MaxHP = value;
            brewDamageThreshold = _MaxHP / 20f;
        }
    }
    public float LiveHP;
	public float LiveHPRatio{
		get{
			// Divides by _MaxHP, so MaxHP has to be set to a non-zero value before this is read.
			return LiveHP / _MaxHP;
		}
	}
	public void RecoverHPFull(){
		LiveHP = MaxHP;
		// Passes a ratio of 1, meaning a full gauge.
		HPGaugeMini.SetHP (1);
	}

	/// <summary>
	/// MaxSP, LiveSP and CurrentSP all start at 100 in OnStart; the gauge code at the end of
	/// OnFrame draws the gap between CurrentSP and LiveSP as an extra segment.
	/// </summary>
	private int MaxSP;
	private int LiveSP;
	private int CurrentSP;
	private DelayDisplayNumber dispSP;

	/// <summary>
	/// The UI sets anyInput on each held frame. OnFrame copies it to prevAnyInput and clears it at
	/// the end, so a frame with prevAnyInput true and anyInput false marks the release.
	/// </summary>
	private bool anyInput;
	private bool prevAnyInput;

    /// <summary>
    /// Arc used both for knockback flights and for the death fall; OnFrame moves the character to
    /// its CurrentValue each frame.
    /// </summary>
    private ReboundGravity2DNumber beingBlewPosition;
	private bool isBlew;

    /// <summary>
    /// Counts OnFrame calls until the grave stone sequence starts; all guard-timing values are
    /// measured in these frames.
    /// </summary>
    private int objectFrameCounter;
    /// <summary>
    /// Frame of the last guard press, or -1 once the first guarded contact after that press has
    /// been judged; -1 blocks any further just guard for that press.
    /// </summary>
    private int guardInputFrame;
    private int lastInputFrame;

    /// <summary>
    /// Decided on each guard press. It is true when the previous press was more than 20 frames
    /// earlier, or when a just guard happened since then.
    /// </summary>
    private bool canJustGuardFlag;

    /// <summary>
    /// Set by SetJustGuard so the very next press may just-guard again even within 20 frames; any
    /// press clears it.
    /// </summary>
    private bool canContJustGuardFlag;

    /// <summary>
    /// Stays true from a just guard until a consumer reserves it and the current OnFrame ends.
    /// </summary>
    private bool justGuardFlagForComsume;

    private bool reservedConsumeJustGuardFlag;

    /// <summary>
    /// Skips knockback from bullet hits only; enemy contacts still knock back.
    /// </summary>
    private bool isNotKnockBackForAbility;

    /// <summary>
    /// Returns whether a just guard is available and marks it to be cleared at the end of the
    /// current OnFrame. Every caller in that same frame still gets true, because the flag is only
    /// cleared later.
    /// </summary>
    public bool ReserveConsumeJustGuardFlag()
    {
        if (!justGuardFlagForComsume) return false;

        reservedConsumeJustGuardFlag = true;
        return true;
    }

	/// <summary>
	/// Once set, the UI entry points are ignored and OnFrame calls UIReleasePushingPower on every
	/// frame. Only OnStart clears it.
	/// </summary>
	private bool operationLockFlag;

	public void LockOperation(){
		operationLockFlag = true;
	}

	/// <summary>
	/// Starts a guard. Unless forced, this only works from Walking; otherwise it records that the
	/// setup did not happen, so UIPushFrame can retry, and cancels the pending just-guard press.
	/// StartInput on the special-attack UI runs even when the call is rejected.
	/// </summary>
	public void UISetPushing(bool inputFlag, bool forceFlag = false)
	{
        if (operationLockFlag) return;

		theStage.UIForSpecialAttack.StartInput();

		anyInput = inputFlag;

        if (!forceFlag && state != LocalState.Walking)
        {
			setPushingProcessed = false; 
			guardInputFrame = -1;
			return; 
		}
		state = LocalState.Pushing;
		Speed = PushSpeed;
		
        // Turns the renderer back on in case a knockback's blinking left it off.
        ThisSprite.GetComponent<Renderer>().enabled = true;
		
        SetSpritesToPush();
		
		completeAllFinishBlow = false;
		willFinishBlow = false;
		
		EffectSprite.gameObject.SetActive(true);
		
        // The first charge animation runs from frame 0 to its end. SetChargedSequenceNotCompleted
        // and SetChargedSequenceCompleted replace it later as motions become ready.
        EffectSprite.Animation = PushChargingAnimation01;
		EffectSprite.StartFrame = 0;
		EffectSprite.AnimFrame = 0;
		EffectSprite.EndFrame = PushChargingAnimation01.EndFrame;
		EffectSprite.PlayCount = 0;

		PSChargingAnimation01.SetActive (true);

		EffectSprite.Play();

		// Looping charge sound; SetSpritesToWalk stops it when the guard ends.
		AudioMaster.ThisInstance.PlayWav (AudioMaster.SEId.SE13, true);
		setPushingProcessed = true;
	}
    public void SetIsNotKnockBackForAbility()
    {
        isNotKnockBackForAbility = true;
    }
    /// <summary>
    /// Decides whether this press may just-guard. For example, with the last press at frame 100, a
    /// press at 115 fails (100 + 20 &lt; 115 is false) unless a just guard happened in between,
    /// while a press at 125 passes. Each press also restarts charging from zero.
    /// </summary>
    public void UISetInputFrame()
    {
        if (canContJustGuardFlag || lastInputFrame + 20 < objectFrameCounter)
        {
            canJustGuardFlag = true;
        }
        else
        {
            canJustGuardFlag = false;
        }

        canContJustGuardFlag = false;
        lastInputFrame = objectFrameCounter;
        guardInputFrame = objectFrameCounter;

        ChargingTime = 0;
    }

	/// <summary>
	/// Called while the guard input is held. When an earlier UISetPushing was rejected, it puts
	/// state back to Walking so the retried UISetPushing passes its Walking check and does the full
	/// guard setup.
	/// </summary>
	public void UIPushFrame(bool inputFlag)
	{
        if (operationLockFlag) return;

		anyInput = inputFlag;

		if (state == LocalState.Walking)
        {
			state = LocalState.Pushing;
		}
		if (state == LocalState.Pushing && !setPushingProcessed)
        {
            state = LocalState.Walking;
			UISetPushing(inputFlag, false);
		}
	}

	/// <summary>
	/// Ends a guard, from the UI or from OnFrame when input is released or operation is locked. It
	/// does nothing while stunned or already in a special attack. For example, with focusState 1,
	/// FramesRequired 60 and ChargingTime 45, the character just returns to walking; with
	/// ChargingTime 60 and willFinishBlow set, the special attack fires.
	/// </summary>
	public void UIReleasePushingPower(bool inputFlag)
	{
        if (operationLockFlag) return;
        if (state == LocalState.Stun) return;
		theStage.UIForSpecialAttack.ReleaseInput();
		
        anyInput = inputFlag;
		
        if (state == LocalState.ChargedBlowAttack)
        {
			return;
		}

		// An out-of-range focus is treated as no selection.
		if (SAMotions.Length <= focusState)
        {
			focusState = -1;
		}


		if (focusState >= 0)
        {
			lastSelectedMotion = SAMotions[focusState];
		}
        else
        {
			lastSelectedMotion = null;
		}

		// Fires a special attack only with a charge flag, a valid selection and enough charge
		// frames; every other case falls back to walking at the current speed.
		if (!willFinishBlow || focusState < 0 || lastSelectedMotion == null || ChargingTime < lastSelectedMotion.FramesRequired)
        {
			SetSpritesToWalk();
			state = LocalState.Walking;
			Speed = CurrentSpeed;
			return;
		}
		else
        {
			lastSelectedMotion.SAProcess.Reset();
			processSpecialAttack();
		}
	}

	/// <summary>
	/// Stores the UI's selected special-attack index; a negative value means no selection, which
	/// blocks firing on release.
	/// </summary>
	public void UIFeedbackUIFocus(int isFocusing)
	{
		if (isFocusing < 0)
		{}
		else if (willFinishBlow)
		{}

		focusState = isFocusing;
	}

	/// <summary>
	/// State must become ChargedBlowAttack before the finish animation starts, because its finish
	/// callback sets the state back to Walking.
	/// </summary>
	private void processSpecialAttack()
	{
		state = LocalState.ChargedBlowAttack;
		willFinishBlow = false;
		completeAllFinishBlow = false;
		MainCamera.SetShaking(1.0f);
		AttackSprite.gameObject.SetActive(true);
		SetAndPlaySpritesToFinish();
		theStage.SerifProc.OnSP(focusState);
	}

	/// <summary>
	/// 溜め時間に応じて戦技の準備状態を更新します。1:全部溜まっている 2:今ちょうど溜まった
	/// </summary>
	private int IsChargeReady(int frame)
	{
		var allReady = true;
		var justReady = false;
		foreach (var motion in SAMotions)
		{
			motion.SetReady = false;
			if (motion.FramesRequired == frame)
			{
				justReady = true;
				motion.SetReady = true;
			}
			else if (motion.FramesRequired > frame)
			{
				allReady = false;
			}
		}
		return (allReady ? 1 : 0) + (justReady ? 2 : 0);
	}

	public void ForceSetWalking()
	{
		SetSpritesToWalk();
		focusState = -1;
		state = LocalState.Walking;
		Speed = CurrentSpeed;
	}

	/// <summary>
	/// Removes the body and attack sprites' finish callbacks and cancels the pending press before
	/// applying the just guard, so that press cannot just-guard a second time.
	/// </summary>
	public void ForceSetJustGuard()
	{
		LssProc.ReleaseOnfinished(ThisSprite);
		LssProc.ReleaseOnfinished(AttackSprite);
		guardInputFrame = -1;
		SetJustGuard();
	}


	public bool GetIsGuarding(){
		return state == LocalState.Pushing;
	}

	/// <summary>
	/// OnFrame clears this flag before its collision checks. So only flags raised during those
	/// checks, directly or through combat callbacks, reach the knockback step; one raised between
	/// frames is discarded.
	/// </summary>
	public void SetKnockBack(){
		knockbackFlag = true;
	}

	public bool knockbackFlag;

	public void SetAttackPartsToWalkingAttack(){
		attackPartsState = LocalState.Walking;
	}
	public void SetAttackPartsToSAEffect(){
		attackPartsState = LocalState.ChargedBlowAttack;
	}

	/// <summary>
	/// Summed during a frame and added to the knockback launch speed: a total of 2 gives a
	/// horizontal velocity of -(6 + 2) = -8. It is reset every frame.
	/// </summary>
	protected float pushedForce;
	public void AddPushedForce(float force) {
		pushedForce += force;
	}

    private PoisonCounter poisonCounter;
    private StunCounter stunCounter;
    private AcidCounter acidCounter;
    private WebSpiderCounter webCounter;

    /// <summary>
    /// Reports poison, stun or web; acid is not included.
    /// </summary>
    public bool CheckAnyBadStatus{
        get{ return poisonCounter.IsPoisoned || stunCounter.IsStunning || webCounter.IsWebbed; }
    }
    public bool CheckStun(){
        return stunCounter.IsStunning;
    }

    public bool isPushing()
    {
        if(state == LocalState.Pushing){
			return true;
        }
        return false;
    }
    /// <summary>
    /// Set once the grave stone starts; from then on OnFrame only hides the character sprites and
    /// returns.
    /// </summary>
    bool allCut;
	#region AwakeAndStart

    /// <summary>
    /// Notified through OnCharaGuarded each time an enemy contact is guarded.
    /// </summary>
    private List<MovingCharEvents> listeners;

    private Dictionary<string, float> awakeSkillMemo = new Dictionary<string, float>();

    /// <summary>
    /// Creates the listener list and status counters before OnStart, so status setters and listener
    /// registration work from then on.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();

        listeners = new List<MovingCharEvents>();
        allCut = false;

        isBlew = false;

        poisonCounter = new PoisonCounter();
        stunCounter = new StunCounter();
        webCounter = new WebSpiderCounter();
        acidCounter = new AcidCounter();
    }

    public void SetAwakeSkillParam(string sid, float f)
    {
        awakeSkillMemo[sid] = f;
    }
    /// <summary>
    /// Unknown ids read as 0.
    /// </summary>
    public float GetAwakeSkillParam(string sid)
    {
        if (!awakeSkillMemo.ContainsKey(sid))
        {
            return 0;
        }
        return awakeSkillMemo[sid];
    }

    protected override void OnStart()
    {
        base.OnStart();

        // Null entries from workParticles are skipped before stopping each particle system.
        foreach(var ps in workParticles) 
        {
            if (ps == null) continue;
            ps.Stop (); 
        }

		Speed = InitialSpeed;

		CurrentSpeed = Speed;
		currentMulModifier = 1;
		currentAddModifier = 0;

		state = LocalState.Walking;
		attackPartsState = LocalState.None;

		if (JustGuardEffectParticle != null) {
			JustGuardEffectParticle.Stop ();			
		}

		CurrentFrenzyBonusRatio = 1;

		/* 初期SPをセット*/
		MaxSP = 100;
		CurrentSP = 100;
		LiveSP = 100;
        objectFrameCounter = 0;

		/* SPゲージの表示用クラスを初期化。*/
		dispSP = new DelayDisplayNumber(2);
		dispSP.SetRealNumber(LiveSP);

		anyInput=false;
		prevAnyInput = false;

		operationLockFlag = false;
		isSpecialAttackingProcess = false;

        justGuardFlagForComsume = false;

        isNotKnockBackForAbility = false;

        /* 吹っ飛び移動計算用*/
        beingBlewPosition = new ReboundGravity2DNumber(0.5f, HeightForSeaLevel);

		/* Spriteを歩くモードへ設定。*/
        SetSpritesToWalk();
    }

    /// <summary>
    /// Local y of the ground line. OnFrame lowers the character to it by at most 4 per frame; from
    /// y = 25 it goes to 21, 17 and then 15.
    /// </summary>
    private float HeightForSeaLevel {
        get { return 15; }
    }


	#endregion

	#region StatusSet

	/*-----------------------------グラフィック操作云々------------------------*/
	public override void SetAllSpritesToPause(bool b)
	{
		LssProc.SetPauseSafety(ThisSprite, b);
		LssProc.SetPauseSafety(WeaponSprite, b);
		LssProc.SetPauseSafety(ShieldSprite, b);
		LssProc.SetPauseSafety(EffectSprite, b);
		LssProc.SetPauseSafety(AttackSprite, b);
	}

	/// <summary>
	/// Pauses only body, weapon and shield, so the effect and attack sprites keep animating during
	/// a stun.
	/// </summary>
	public void SetSpritesToPauseForStun(bool b)
	{
		LssProc.SetPauseSafety(ThisSprite, b);
		LssProc.SetPauseSafety(WeaponSprite, b);
		LssProc.SetPauseSafety(ShieldSprite, b);
	}

	public virtual void SetSpritesToWalk()
	{
		// The charge sound, effect callback, effect sprite and charge particles are reset only
		// when EffectSprite is assigned; the body parts always switch to the walk animations.
		if (this.EffectSprite != null)
		{
			AudioMaster.ThisInstance.StopLoopAudio(AudioMaster.SEId.SE13);
            this.EffectSprite.AnimationFinished = delegate (SsSprite s) { };
			this.EffectSprite.gameObject.SetActive(false);
			
			PSDash.SetActive(true);
			PSChargingAnimation01.SetActive (false);
			PSChargingAnimation02.SetActive (false);
			PSChargingAnimation03.SetActive (false);
		}

		LssProc.SetAnimeSafety(ThisSprite, this.WalkCharaBody);
		LssProc.SetAnimeSafety(WeaponSprite, this.WalkWeapon);
		LssProc.SetAnimeSafety(ShieldSprite, this.WalkShield);
		BaseTextures.SetTextureToMovingChara(this);
		LssProc.SetPlayCount(0, ThisSprite, WeaponSprite, ShieldSprite);
	}

    protected virtual void SetSpritesToAttackWeapon()
    {
        // Texture and play count are reapplied only when SetAnimeSafety returns true; OnFrame
        // calls this on every frame while enemies are in range.
        if(LssProc.SetAnimeSafety(WeaponSprite, AttackWeapon)){
            WeaponSprite.SetTextureToAllMaterial(BaseTextures.WeaponImage);
		    LssProc.SetPlayCount(0, WeaponSprite);
        }
    }
    protected virtual void SetSpritesToWalkWeapon()
    {
        if(LssProc.SetAnimeSafety(WeaponSprite, WalkWeapon)){
            WeaponSprite.SetTextureToAllMaterial(BaseTextures.WeaponImage);
		    LssProc.SetPlayCount(0, WeaponSprite);
        }
    }
    protected virtual void SetSpritesToPush()
    {
		PSDash.SetActive (false);

		LssProc.SetAnimeSafety(ThisSprite, PushCharaBody);
		LssProc.SetAnimeSafety(WeaponSprite, PushWeapon);
		LssProc.SetAnimeSafety(ShieldSprite, PushShield);
		BaseTextures.SetTextureToMovingChara(this);
		LssProc.SetPlayCount(0,  ThisSprite, WeaponSprite);
					// The shield plays once, then its finish callback restarts it at frame 11, so
					// the shield repeats only the tail of its push animation while the guard is
					// held.
					ShieldSprite.PlayCount = 1;
					ShieldSprite.AnimationFinished = delegate(SsSprite s) {
						s.PlayCount = 1;
						s.AnimFrame = 11;
						s.Play ();
					};

					ShieldSprite.Play ();
    }

    /// <summary>
    /// Marks every motion as charged at once. ChargingTime is set very high so the FramesRequired
    /// check on release passes. The effect plays the second charge animation once, then loops the
    /// third.
    /// </summary>
    protected virtual void SetSpritesToPushFull()
    {
        willFinishBlow = true;
		completeAllFinishBlow = true;
		ChargingTime = 1073741823;
		theStage.UIForSpecialAttack.SetAllReady();
		MainCamera.SetShaking (1.0f);
		SsSprite argSs = EffectSprite;
		argSs.Animation = this.PushChargingAnimation02;
		argSs.StartFrame = 0;
		argSs.AnimFrame = 0;
		argSs.EndFrame = this.PushChargingAnimation02.EndFrame;
		argSs.PlayCount = 1;
		PSChargingAnimation01.SetActive (false);
		PSChargingAnimation02.SetActive (true);
		argSs.AnimationFinished = delegate(SsSprite ss) {
			ss.Animation = this.PushChargingAnimation03;
			ss.StartFrame = 0;
			ss.AnimFrame = 0;
			ss.EndFrame = this.PushChargingAnimation03.EndFrame;
			ss.PlayCount = 0;
			ss.Play();
			PSChargingAnimation02.SetActive (false);
			PSChargingAnimation03.SetActive (true);
		};
		argSs.Play ();
	}


	private void SetSpritesToDead()
	{
		LssProc.SetAnimeSafety(ThisSprite, this.DeadCharaBody);
		LssProc.SetAnimeSafety(WeaponSprite, this.DeadWeapon);
		LssProc.SetAnimeSafety(ShieldSprite, this.DeadShield);
		BaseTextures.SetTextureToMovingChara(this);
		// Body and shield finish callbacks are replaced with empty ones; OnFrame sets the body's
		// death callback right after this call.
		ThisSprite.AnimationFinished = delegate(SsSprite s) { 
			
		};
					ShieldSprite.AnimationFinished = delegate(SsSprite s) {
						
					};
		LssProc.SetPlayCount(1, ThisSprite, WeaponSprite, ShieldSprite);
	}

	public void ReleaseLastSelectedMotion()
	{
		if (lastSelectedMotion == null)
		{
			return;
		}
		
		if (lastSelectedMotion.SAProcess == null)
		{
			return;
		}
		
		lastSelectedMotion.SAProcess.CancelSA();
	}

	/// <summary>
	/// Clamps focusState to 0 when it is negative or past the end, so SAMotions must have at least
	/// one entry. The finish callback goes to whichever of body and attack sprite has the larger
	/// EndFrame. OnFinished is also handed to the special-attack process, so either the animation
	/// or the process can end the attack.
	/// </summary>
	protected virtual void SetAndPlaySpritesToFinish()
	{
		EffectSprite.gameObject.SetActive(false);
		
		if (focusState < 0)
		{
			focusState = 0;
		}

		if (SAMotions.Length <= focusState)
		{
			focusState = 0;
		}

		lastSelectedMotion = SAMotions[focusState];

        CurrentSANo = focusState;

		lastSelectedMotion.SAProcess.SetCurrentSANo(CurrentSANo);
		lastSelectedMotion.SetAnimeAndTextures(ThisSprite, WeaponSprite, ShieldSprite, BaseTextures);		
		LssProc.SetAnimeSafety(AttackSprite, lastSelectedMotion.FinishEffect);
		
        LssProc.RewindAnime(ThisSprite, WeaponSprite, ShieldSprite, AttackSprite);
		
        LssProc.SetPlayCount(1, ThisSprite, WeaponSprite, ShieldSprite, AttackSprite);


		var argSS = ThisSprite.EndFrame > AttackSprite.EndFrame ? ThisSprite : AttackSprite;
		// Captured so the finish callback terminates this attack's process even if
		// lastSelectedMotion changes before it runs.
		var tmpSAProc = lastSelectedMotion.SAProcess;

		Action<SsSprite> OnFinished =  delegate(SsSprite s){
			LssProc.ReleaseOnfinished(s);
			
			SetSpritesToWalk();
			ThisSprite.UpdateAlways ();
			WeaponSprite.UpdateAlways ();
			ShieldSprite.UpdateAlways ();

			tmpSAProc.OnTerminateSA();

			state = LocalState.Walking;
			Speed = CurrentSpeed;
		};
		argSS.AnimationFinished = delegate(SsSprite s) {
			OnFinished(s);
		};
		lastSelectedMotion.SAProcess.SetOnFinish(OnFinished, argSS);
		lastSelectedMotion.SAProcess.WillPlaySA();
		LssProc.Play(ThisSprite, WeaponSprite, ShieldSprite, AttackSprite);
	}

    /// <summary>
    /// Stops all movement; state None matches no movement or collision branch in OnFrame.
    /// </summary>
    public void SetWaitForNextStage()
    {
        CurrentSpeed = 0;
        Speed = 0;

        LssProc.SetAnimeSafety(ThisSprite, this.WaitCharaBody);
        LssProc.SetAnimeSafety(WeaponSprite, this.WaitWeapon);
        LssProc.SetAnimeSafety(ShieldSprite, this.WaitShield);
        BaseTextures.SetTextureToMovingChara(this);

        if (PSDash != null)
        {
            PSDash.gameObject.SetActive(false);
        }
        state = LocalState.None;

    }

	protected virtual void HideAllEffects()
	{
		EffectSprite.gameObject.SetActive(false);
		AttackSprite.gameObject.SetActive(false);
	}
	#endregion

	#region あたり判定

    private SpecialActionMotions lastSelectedMotion;

	private bool setPushingProcessed;

	/// <summary>
	/// Index into SAMotions chosen by the UI; -1 means none.
	/// </summary>
	private int focusState;

	public int CurrentSANo;

	/// <summary>
	/// Cleared every frame. A knockback during a special attack interrupts it only when this is
	/// set.
	/// </summary>
	public bool IsCanceledSpecial;

	/// <summary>
	/// Damage gathered during one frame; it is applied to LiveHP once, after all collisions.
	/// </summary>
	public float damaged;

	public enum DamageSource{
		None,
		NormalAttack,
		ChargeAttack,
		FinishAttack,
		PushAttack,
	}

	/// <summary>
	/// Reset every frame and checked after the special-attack process runs; 3 or more triggers the
	/// multi-beat line.
	/// </summary>
	public int SpecialBeatCount;

	public bool aerialFlag;

	/// <summary>
	/// Reuses one workAParts object and only changes its Source between yields, so each item must
	/// be used before asking for the next. A guard reports the shield and then the body.
	/// </summary>
	public override IEnumerable<AttackingParts> GetAttackHitTests()
	{
		switch (attackPartsState) {
			case LocalState.Pushing:
				this.workAParts.Source = this.ShieldSprite;
				yield return workAParts;
				this.workAParts.Source = this.ThisSprite;
				yield return workAParts;
				break;
	
			case LocalState.ChargedBlowAttack:
				this.workAParts.Source = this.AttackSprite;
				yield return workAParts;
				break;
			case LocalState.BeforeChargedBlowAttack:			
			default:
				this.workAParts.Source = this.WeaponSprite;
				yield return workAParts;
				break;
		}
	}

	/// <summary>
	/// Keeps isSpecialAttackingProcess true only while process runs, so stun attempts made inside
	/// it are ignored.
	/// </summary>
	public void SetSpecialAttacking(Action process) {
		isSpecialAttackingProcess = true;
		process ();
		isSpecialAttackingProcess = false;
	}
	
	public void SetSAHitTestDefMode() {
		defMode = MainCharaDefMode.HitTest;
	}
	public void SetSAColTestDefMode() {
		defMode = MainCharaDefMode.ColTest;
	}
	public void ResetDefMode() {
		defMode = MainCharaDefMode.None;
	}
	public override IEnumerable<DefencingParts> GetDefenceHitTests() {
		this.workDParts.Source = this.ThisSprite;
		switch (defMode) {
		case MainCharaDefMode.ColTest:
			this.workDParts.Source.SetColTestBoundPart ();
			break;
		case MainCharaDefMode.HitTest:
			this.workDParts.Source.SetHitTestBoundPart ();
			break;
		default:
			this.workDParts.Source.ResetBoundPart ();
			break;
		}
		yield return workDParts;		
	}

	public void UICancelWillFinishBlow()
	{
		willFinishBlow = false;
	}

    private void increaseSpeed()
    {
        CurrentSpeed = Mathf.Min(MaxWalkSpeed, CurrentSpeed + AccelSpeed);
    }

    /// <summary>
    /// Multiplies the running multiplier and rebuilds the cap. For example, ×0.5 gives 3.6 × 0.5 +
    /// 0 = 1.8, and ×2 afterwards restores 3.6. CurrentSpeed is clamped down only by the next
    /// increaseSpeed.
    /// </summary>
    public void ModifyMaxWalkSpeed(float modifier){
        currentMulModifier *= modifier;
        MaxWalkSpeed = (BaseMaxWalkSpeed * currentMulModifier) + currentAddModifier;
    }

    public void ModifyAddMaxWalkSpeed(float addModifier)
    {
        currentAddModifier += addModifier;
        MaxWalkSpeed = (BaseMaxWalkSpeed * currentMulModifier) + currentAddModifier;
    }

	public void SetMaxSpeed()
	{
		CurrentSpeed = MaxWalkSpeed;
	}

	private void GainFrenzy(float gain, float max){
		CurrentFrenzyBonusRatio = Mathf.Min (CurrentFrenzyBonusRatio + gain, max);
	}

	public virtual void UIDisplayHP()
	{
		theStage.HPTextInfo.SetHP((int)LiveHP, (int)MaxHP);
        HPGaugeMini.SetHP(LiveHP/MaxHP);
	}


	#endregion

	/// <summary>
	/// Plays the just-guard effect once, then charges up to the first special attack (and any that
	/// tie with it) through SetCharged(0). It also allows a chained just guard and exposes one for
	/// consumers.
	/// </summary>
	private void SetJustGuard()
    {
        LssProc.SetGameObjectActive (JustGuardEffectSprite, true);
        LssProc.PlayOnce(JustGuardEffectSprite, () => {
			LssProc.SetGameObjectActive (JustGuardEffectSprite, false);
		});
        JustGuardEffectParticle.Play();

        SetCharged(0);

		IsJustGuarding = true;

        justGuardFlagForComsume = true;
        canContJustGuardFlag = true;

	}

	//指定したlevelの必殺技までをチャージ状態にする。
	public void SetCharged(int level)
	{
		var sortmotions = new SpecialActionMotions[SAMotions.Length];

		Array.Copy(SAMotions, sortmotions, SAMotions.Length);

		Array.Sort(sortmotions, delegate(SpecialActionMotions t1, SpecialActionMotions t2)
			{
				var ret = t1.FramesRequired - t2.FramesRequired;
				
				if (ret != 0)
				{
					return ret;
				}

				return (t1.SAId - t2.SAId);
			});

		if (level < 0 || sortmotions.Length <= level)
		{
			level = sortmotions.Length - 1;
		}			

		var currentlevel = level;

		for(int i = currentlevel; i < sortmotions.Length; ++i)
		{
			if (level + 1 >= sortmotions.Length)
			{
				break;
			}

			if (sortmotions[level].FramesRequired == sortmotions[level + 1].FramesRequired)
			{
				level++;
			}
		}

		//完了状態フラグ
		var completeFlag = level == sortmotions.Length - 1;

		ChargingTime = sortmotions[level].FramesRequired;

		//溜まってる状態にする
		for (var i = 0; i <= level; ++i)
		{
			sortmotions[i].SetReady = true;
		}

		if (completeFlag)
		{
			SetChargedSequenceCompleted();
		}
		else
		{
			SetChargedSequenceNotCompleted();
		}
	}

	//エフェクトを出して戦技が溜まってる状態にする
	private void SetChargedSequenceNotCompleted()
	{
		willFinishBlow = true;
		completeAllFinishBlow = false;
		MainCamera.SetShaking(0.5f);
		theStage.UIForSpecialAttack.SetReady(SAMotions);
		
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE14);
		
		SsSprite argSs = EffectSprite;
		argSs.Animation = PushChargingAnimationEachFinished;
		argSs.StartFrame = 0;
		argSs.AnimFrame = 0;
		argSs.EndFrame = PushChargingAnimationEachFinished.EndFrame;
		argSs.PlayCount = 1;

		PSChargingAnimationEachFinished.SetActive (true);

		argSs.AnimationFinished = delegate(SsSprite ss) {
			
			ss.Animation = PushChargingAnimation01;
			ss.StartFrame = 0;
			ss.AnimFrame = 0;
			ss.EndFrame = PushChargingAnimation01.EndFrame;
			ss.PlayCount = 0;
			ss.Play();
			PSChargingAnimationEachFinished.SetActive (false);
			PSChargingAnimation01.SetActive (true);
		};
		argSs.Play();
	}

	//エフェクトを出して戦技が全部溜まる
	private void SetChargedSequenceCompleted()
	{
		willFinishBlow = true;
		completeAllFinishBlow = true;
		MainCamera.SetShaking(1.0f);
		theStage.UIForSpecialAttack.SetReady(SAMotions);
		AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE15);
		SsSprite argSs = EffectSprite;
		argSs.Animation = this.PushChargingAnimation02;
		argSs.StartFrame = 0;
		argSs.AnimFrame = 0;
		argSs.EndFrame = this.PushChargingAnimation02.EndFrame;
		argSs.PlayCount = 1;
		PSChargingAnimation01.SetActive (false);
		PSChargingAnimation02.SetActive (true);
		argSs.AnimationFinished = delegate(SsSprite ss) {
			
			ss.Animation = this.PushChargingAnimation01;
			ss.StartFrame = 0;
			ss.AnimFrame = 0;
			ss.EndFrame = this.PushChargingAnimation01.EndFrame;
			ss.PlayCount = 0;
			ss.Play();
			PSChargingAnimation02.SetActive (false);
			PSChargingAnimation03.SetActive (true);
		};
		argSs.Play();
	}

	public override void OnFrame()
	{
        // The buff check runs even after death.
        theStage.CheckBuff();

        if (allCut) {
			// After death, the character sprites are hidden once the grave stone passes frame 7;
			// nothing else runs.
			if (state == LocalState.FallingGraveStone && GraveStoneSprite.AnimFrame > 7f) {
				if(ThisSprite.gameObject.activeSelf){
					ThisSprite.gameObject.SetActive (false);
					ShieldSprite.gameObject.SetActive (false);
					WeaponSprite.gameObject.SetActive (false);
				}
			}
			return;
		}

        // The stun countdown runs before the frame counter advances; when it ends, the state
        // becomes Walking in this same frame.
        if (state == LocalState.Stun)
        {
            UpdateStun();
        }

        objectFrameCounter++;

		// Releases the guard on the frame after input stops, and on every frame while operation is
		// locked.
		if((prevAnyInput && !anyInput) || operationLockFlag)
		{
			UIReleasePushingPower(false);
		}

        webCounter.OnProcess();

		// Height above the ground line; a positive value means the character is still coming down
		// from an arc.
		var curagePos = transform.localPosition.y - HeightForSeaLevel;
		IsJustGuarding = false;
		

		switch (state) {
            case LocalState.Walking:
            case LocalState.ChargedBlowAttack:
                ThisSprite.GetComponent<Renderer>().enabled = true;
                PSDash.SetActive(true);
                if (curagePos > 0) {
				if (curagePos < 4.0f) {
					transform.Translate(0, -curagePos, 0);
				} else {
					transform.Translate(0, -4.0f, 0);
				}
			}
			// Walking and special attacks both move forward at CurrentSpeed and keep accelerating.
			Speed = CurrentSpeed;

			transform.Translate(Speed, 0, 0);
			increaseSpeed ();
			break;
            case LocalState.Pushing:
                ThisSprite.GetComponent<Renderer>().enabled = true;
                // 傾斜部を下におろす
                if (curagePos > 0) {
					if (curagePos < 4.0f) {
						transform.Translate(0, -curagePos, 0);
					} else {
						transform.Translate(0, -4.0f, 0);
					}
				}
				// A guard moves at no more than PushSpeed but keeps accelerating CurrentSpeed
				// underneath, so releasing returns to the faster speed.
				Speed = Mathf.Min (CurrentSpeed, PushSpeed);
				transform.Translate(Speed, 0, 0); 
				increaseSpeed ();
				break;
            case LocalState.dying:
            case LocalState.FallingGraveStone:
            case LocalState.BeforeChargedBlowAttack:
            case LocalState.Blew:
            default:
                break;
        }

		if (state == LocalState.Pushing)
		{
			// Charging stops counting once every motion is charged. Result 2 means one motion just
			// became ready, and 3 means the last one did.
			if (!completeAllFinishBlow)
			{
				++ChargingTime;
				
				var argAtReady = IsChargeReady(ChargingTime);
				switch (argAtReady)
				{
					case 0:
					case 1:
                        break;

					case 2:
						SetChargedSequenceNotCompleted();
                        break;

					case 3:
						SetChargedSequenceCompleted();
						break;
                    default:
                        break;
				}
			}
		}
		
		// Per-frame combat results are cleared here, before the collision checks that fill them.
		knockbackFlag = false;
		SpecialBeatCount = 0;
		aerialFlag = false;

		damaged = 0;
		pushedForce = 0f;

		var IsAttacking = false;
		IsCanceledSpecial = false;

		var IsGuarded = false;

		Vector3 v = Vector3.zero;
		switch (state)
		{
			// While stunned, enemies in contact only hurt the character and enemies in range only
			// switch the weapon animation; bullets also hurt and knock back.
			case LocalState.Stun:
				attackPartsState = LocalState.Walking;

				theStage.ForEachEnemies(delegate(EnemyScript es)
					{
						if (!IsAttacking && (this.GetDistance(es) < AttackingDistance))
						{
							IsAttacking = true;
						}
						
						if (!LssProc.CombatHitTest(this, es)) { return; }
						
						if (!es.IsCombatable) { return; }
						
						AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE09);

                        var cws = CombatJudgement.ProcessNormalAttack(theStage.GetLocalDocuments(), this, es, theStage);

                        theStage.CreatePlayerDamageDigit(this, (int)cws.ResultDamageToChara);
                        
						/* 実ダメージと表示ダメージを分離する*/
						damaged += Mathf.Floor(cws.ResultDamageToChara);
						
						SetKnockBack();
						if (cws.ResultDamageToChara >= brewDamageThreshold)
						{
							theStage.SerifProc.OnSeriousDamaged();
						}
						else
						{
							theStage.SerifProc.OnDamaged();
						}
					});

				theStage.ForEachBullets(delegate (BulletBaseScript bs) 
				{
					if (LssProc.CombatHitTest(bs, this))
					{
                        var cws = CombatJudgement.ProcessBulletDamage(theStage.GetLocalDocuments(), theStage, this, bs);
                        damaged += cws.ResultDamageToChara;
                
						if (!isNotKnockBackForAbility)
						{
							knockbackFlag = true; 
						}

                        theStage.CreatePlayerDamageDigit(this, (int)cws.ResultDamageToChara);
						bs.CollidedWithMainChar(this, HSDCharaState.Neutral);

						return false;
					}
					
					return true;
				});

				break;
            // Walking contact hurts both sides: the enemy loses HP with blow power and the
            // character takes the returned damage.
            case LocalState.Walking:
                attackPartsState = LocalState.Walking;
                theStage.ForEachEnemies(delegate (EnemyScript es)
                {
                    if (!IsAttacking && (this.GetDistance(es) < AttackingDistance))
					{
						IsAttacking = true;
					}
					
					if (!LssProc.CombatHitTest(this, es)) { return; }
						
					if (!es.IsCombatable) { return; }

					es.SetNormalAttackedFlags();

					AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE09);
					es.SetDamagedBlowRatio(1.5f);
					
					var cws = CombatJudgement.ProcessNormalAttack(theStage.GetLocalDocuments(), this, es, theStage);
                    es.DecreaseHPWithBlowPower ((int)cws.ResultDamageToEnemy);
					es.RefreshHPGauge();

					theStage.CreatePlayerDamageDigit(this, (int)cws.ResultDamageToChara);
					theStage.CreateEnemyDamageDigit(this, (int)cws.ResultDamageToEnemy, cws.WeakEffectPercent, cws.ResultIsCritical, cws.ResultIsWeakAttrKiller);
					
					// The effect position uses the attack field's right x plus 24; the y
					// simplifies to wmlt.y, because wmrb.y - (wmrb.y - wmlt.y) = wmlt.y.
					v.Set(AttackingPartsField.wmrb.x+24, AttackingPartsField.wmrb.y - (AttackingPartsField.wmrb.y - AttackingPartsField.wmlt.y), transform.position.z-50);
					
					if(es.IsLive){
						theStage.CreateSmallHitEffect(v.x, v.y);		
           				PManager.PlayHitEffect(v);	
					}
					else{
						// Frenzy is gained only when this hit left the enemy not live.
						if(cws.GainFrenzyFlag){
							GainFrenzy(cws.FrenzyInfoGain, cws.FrenzyInfoMax);
						}
						theStage.CreateHitEffect(v.x, v.y);
						var prt = PManager.PlayKillEffect(v, es.IsBossFlag);
						Ext.SetParent (prt, theStage.SeaLevel);

					}

					if(cws.ResultIsWeakAttrKiller){
						PManager.PlayAttrHitEffect(cws.AttrForEffect, v);				
					}

					/* 実ダメージと表示ダメージを分離する*/
					damaged += Mathf.Floor(cws.ResultDamageToChara);

					es.CollidedWithMainChar(this, HSDCharaState.Neutral);

                    // Serious damage always knocks back. Otherwise, enemies of weight 2 or 1 knock
                    // back and weight 0 does not; enemies with SsaxName "e999" and stunned enemies
                    // skip both the knockback and the damage line.
                    if (cws.ResultDamageToChara >= brewDamageThreshold)
                    {
                        SetKnockBack();

                        theStage.SerifProc.OnSeriousDamaged();
                    }
                    else
                    {
                        if (es.RefData.GetMasterData().SsaxName == "e999") { } //golem
						else if (es.IsStunning) { } //stunning enemy
						else 
                        {
                            theStage.SerifProc.OnDamaged();
							int weight = es.RefData.GetMasterData().Weight;
							//Very Heavy
							if(weight == 2){
								SetKnockBack();
							}
							//Light
							else if(weight == 1){
								SetKnockBack();
							}
							//VeryLight
							else if(weight == 0){
							}
						}
						
					}
				});

                theStage.ForEachStaticObjects(delegate(StaticObjectScript so)
                {
                    if (LssProc.CombatHitTest(this, so)) { so.OnHitByNormalAttack(); }
                });

                theStage.ForEachBullets(delegate(BulletBaseScript bs)
                {
					if (LssProc.CombatHitTest(bs, this))
					{
						// Bullets breakable by a normal attack do no damage here but are still
						// told about the collision.
						if (!bs.IsBreakableByNormal())
						{
							var cws = CombatJudgement.ProcessBulletDamage(theStage.GetLocalDocuments(), theStage, this, bs);
							damaged += cws.ResultDamageToChara;
						
							if (!isNotKnockBackForAbility)
							{
								knockbackFlag = true; 
							}

							theStage.CreatePlayerDamageDigit(this, (int)cws.ResultDamageToChara);
						}
						bs.CollidedWithMainChar(this, HSDCharaState.Neutral);
					}

                    return true;
                });

                // The weapon shows its attack animation while any enemy is within
                // AttackingDistance.
                if (IsAttacking)
                {
                    SetSpritesToAttackWeapon();
                }
                else
                {
                    SetSpritesToWalkWeapon();
                }
                break;
            case LocalState.Pushing:

				IsGuarded = false;
				attackPartsState = LocalState.Pushing;
				theStage.ForEachEnemies(delegate (EnemyScript es) {

						if(!IsAttacking && (this.GetDistance(es) < AttackingDistance))
						{
							IsAttacking = true;
						}

						if(!LssProc.CombatHitTest(this, es)){
							return;
						}

						if(!es.IsCombatable){
							return;
						}
						
						// The just-guard window is 16 frames from the press: a press at 100 with
						// contact at 115 succeeds (15 < 16), while contact at 116 fails. Either
						// way the press is used up by its first contact.
						if(canJustGuardFlag && guardInputFrame >= 0)
						{
                            if (objectFrameCounter - guardInputFrame < 16)
							{
								SetJustGuard();
							}
							guardInputFrame = -1;
						}

						IsGuarded = true;


						listeners.ForEach(e => e.OnCharaGuarded(this, es));

						es.SetPushedAttackedFlags();
                        var cws = CombatJudgement.ProcessPushAttack(theStage.GetLocalDocuments(), this, es, theStage);

						theStage.CreatePlayerGuardDamageDigit(this, (int)cws.ResultDamageToChara);
						es.SetPushedSpeed(this, cws.PushAmplifier);
						theStage.CreateGuardEffect(gameObject);
						
						// Guard damage is taken only if the enemy is still live after the push.
						if(es.IsLive){
							damaged += cws.ResultDamageToChara;
						}

					// During a guard, only "e999" enemies and weight-2 enemies knock the character
					// back; stunned enemies never do.
					if (es.IsStunning) { } //stunning enemy
					else if (es.RefData.GetMasterData().SsaxName == "e999") { SetKnockBack(); } //ゴーレムなら後退させる
					else {
							int weight = es.RefData.GetMasterData().Weight;
							/* 重いウェイトの敵なら後退する */
							if(weight == 2){
								SetKnockBack();
							}
						}
					es.OnPostPush (this);
				});

                theStage.ForEachBullets(delegate(BulletBaseScript bs)
                {
					if (LssProc.CombatHitTest(bs, this))
					{
						if(canJustGuardFlag && guardInputFrame >= 0)
						{
							if(objectFrameCounter - guardInputFrame < 16)
							{
								// SetJustGuard runs before CollidedWithMainChar, so the bullet
								// already sees JustGuard in this frame.
								SetJustGuard();
							}
							guardInputFrame = -1;
						}

						IsGuarded = true;
						
						bs.CollidedWithMainChar(this, IsJustGuarding ? HSDCharaState.JustGuard : HSDCharaState.Guard);
						var cws = CombatJudgement.ProcessBulletDamageGuarding(theStage.GetLocalDocuments(), this, bs, theStage);
						damaged += cws.ResultDamageToChara;

						theStage.CreatePlayerGuardDamageDigit(this, (int)cws.ResultDamageToChara);
						theStage.CreateGuardEffect(gameObject);
						
                        HSDLocalScene.PersistentSingleton.AudioMasterObject.PlayWav(AudioMaster.SEId.SE11);

						return false;
					}

                    return true;
                });

                if (IsAttacking)
                {
                    SetSpritesToAttackWeapon();
                }
                else
                {
                    SetSpritesToWalkWeapon();
                }
                break;
            case LocalState.ChargedBlowAttack:

				// lastSelectedMotion was set by SetAndPlaySpritesToFinish before this state was
				// entered.
				lastSelectedMotion.SAProcess.OnFrame();
				if (SpecialBeatCount >= 3)
					theStage.SerifProc.OnMultiBeats();
				break;

		}
		
		if (isBlew)
		{
			// The renderer blinks on even frames during a knockback flight; the arc's stop
			// callback turns it back on.
			ThisSprite.GetComponent<Renderer>().enabled = (this.objectFrameCounter % 2) == 0;
			beingBlewPosition.OnFrame();
			transform.localPosition = beingBlewPosition.CurrentValue;
		}

		poisonCounter.OnProcess();
        acidCounter.OnProcess();
		// Damage is truncated to an int before it is subtracted and floored at 0; in tutorial mode
		// LiveHP never goes below 1.
		if (damaged > 0)
		{
            theStage.GetMainGameData().AddTotalDamageAmountInSession((int)damaged);

			LiveHP = Mathf.Max(LiveHP - (int)damaged, 0);
			
			PSDamage.Play();
			
            if (theStage.IsTutorialMode()) LiveHP = Mathf.Max(1, LiveHP);
            
			// At zero HP, effects are hidden, input is locked and the body is launched along the
			// death arc. Game over is marked as pending, and the death animation's finish callback
			// moves the state to FallingGraveStone.
			if (LiveHP == 0)
			{
				HideAllEffects();
				LockOperation();
				beingBlewPosition.SetParameters(transform.localPosition, new Vector3(-8, 8, 0), new Vector3(0, -1, 0));
				beingBlewPosition.OnMoveStoped = delegate()
				{
					ThisSprite.GetComponent<Renderer>().enabled = true;
				};
				
				state = LocalState.dying;
				theStage.SetWaitingGameOver();

				SetSpritesToDead();
				ThisSprite.AnimationFinished = delegate(SsSprite s)
				{
					characterDied();
					state = LocalState.FallingGraveStone;
				};
				LssProc.Play(ThisSprite, WeaponSprite, ShieldSprite);
				Speed = 0;
			}
		}
		
		if (IsGuarded)
		{
			PSGuard.Play();
		}

		if (state == LocalState.dying) //死んだら死ぬ
		{
			beingBlewPosition.OnFrame();
			transform.localPosition = beingBlewPosition.CurrentValue;

            if (AudioMaster.ThisInstance != null) AudioMaster.ThisInstance.ResetLoopAudioDic();

		}
		else if (state == LocalState.FallingGraveStone)
		{

			// Setting allCut makes this block run only once, because later frames return early.
			allCut = true;

			var to3 = transform.localPosition;
			to3.z = 350f;
			transform.localPosition = to3;

			GraveStoneSprite.gameObject.SetActive(true);
			GraveStoneSprite.PlayCount = 1;

			GraveStoneSprite.AnimationFinished = delegate(SsSprite s)
			{
				// The particle appears once the stage-failed animation reaches frame 32. When that
				// animation finishes, the game over is set and the companion escapes.
				LssProc.SetFrameCallback( theStage.StageFailed, this, (ff, isEnd) =>
					{
						if( ff >= 32.0f)
						{
							theStage.StageFailedParticle.gameObject.SetActive(true);
							return true;
						}
						return false;
					});
				theStage.StageFailed.gameObject.SetActive(true);
				theStage.StageFailed.PlayCount = 1;
				theStage.StageFailed.AnimationFinished = delegate(SsSprite ss){
					theStage.SetGameOver();
					theStage.Otomo.SetEscape();
					LssProc.ReleaseOnfinished(theStage.StageFailed);
				};
				theStage.StageFailed.Play();
				LssProc.ReleaseOnfinished(GraveStoneSprite);
			};

			GraveStoneSprite.Play();
		}
		
		if (knockbackFlag)
		{
			switch (state)
			{
				case LocalState.Walking:
				case LocalState.Pushing:
				case LocalState.ChargedBlowAttack:
				
					// Every knockback first steps back by this frame's Speed. A special attack
					// continues unless IsCanceledSpecial is set; otherwise the character flies
					// back and its speed resets.
					transform.Translate(-Speed, 0, 0);

				if (IsCanceledSpecial || state != LocalState.ChargedBlowAttack)
				{
						PSDash.SetActive(false);
					isBlew = true;
					state = LocalState.Blew;
					// The launch speed grows with pushedForce, with a fixed upward speed of 8 and
					// gravity of -1 per frame.
					beingBlewPosition.SetParameters(transform.localPosition, new Vector3(-(6 + pushedForce), 8, 0), new Vector3(0, -1, 0));

					CurrentSpeed = InitialSpeed;
					
					/* ↓ラムダ式です。*/
					beingBlewPosition.OnMoveStoped = delegate()
					{
						ThisSprite.GetComponent<Renderer>().enabled = true;
						isBlew = false;
						state = LocalState.Walking;
						// A pending stun starts only when the flight lands: 300 frames with the
						// body sprites paused.
						if(willStunFlag){
							state = LocalState.Stun;
							stunCounter.IsStunning = true;
							SetSpritesToPauseForStun(true);
							stunCounter.StunCount = 300;	
							willStunFlag = false;
						}
					};
				}
				break;
                // A stunned character can still be knocked back, and lands stunned again.
                case LocalState.Stun:
                    isBlew = true;
                    state = LocalState.Blew;
                    beingBlewPosition.SetParameters(transform.localPosition, new Vector3(-(6 + pushedForce), 8, 0), new Vector3(0, -1, 0));
                    CurrentSpeed = InitialSpeed;
                    /* ↓ラムダ式です。*/
                    beingBlewPosition.OnMoveStoped = delegate()
                    {
                        ThisSprite.GetComponent<Renderer>().enabled = true;
                        isBlew = false;
                        state = LocalState.Stun;
                    };

                    break;
                default:
                    break;
			}
		}

		if (!knockbackFlag)
		{
			// A special attack uses the collision-test bound for defence; every other state uses
			// the reset bound.
			if (state == LocalState.ChargedBlowAttack)
			{
				SetSAColTestDefMode ();
			}
			else
			{
				ResetDefMode ();
			}

			theStage.ForEachEnemies(delegate(EnemyScript es)
				{
					// Overlapping an enemy steps the character back by this frame's Speed, at most
					// once per frame.
					if (LssProc.OverlapHitTest(this, es)) { this.transform.Translate(-Speed, 0, 0); return false; }
					
					return true;
				});
		}

		/* 指定時間分前の値を返すnumber*/
		dispSP.UpdateFrame();
			
		if (HPGauge != null)
		{
			var ratio = (float)(LiveHP / MaxHP);
			HPGauge.RatioRight = ratio;
			HPGauge.SetDirtyFlag();
		}

		if (SPGauge != null)
		{
			var ratio = (float)dispSP.GetCurrentNumber() / (float)MaxSP;
			SPGauge.RatioRight = ratio;
			SPGauge.SetDirtyFlag();
		}
		if (SPCurrentGauge != null)
		{
			// The gap between CurrentSpeed-independent SP values is drawn beyond the SP gauge:
			// CurrentSP 100, LiveSP 80 and MaxSP 100 extend it by 0.2. When there is no gap,
			// CurrentSP catches up to LiveSP.
			float delta = CurrentSP - LiveSP;
			if (delta > 0)
			{
				var ratio = delta / MaxSP;
				SPCurrentGauge.RatioRight = SPGauge.RatioRight + ratio;
				SPCurrentGauge.SetDirtyFlag();

			}
			else
			{
				CurrentSP = LiveSP;
				SPCurrentGauge.RatioRight = SPGauge.RatioRight;
				SPCurrentGauge.SetDirtyFlag();
			}
		}


        // A reserved just guard is cleared only here, after every consumer in this frame has seen
        // it.
        if (reservedConsumeJustGuardFlag)
        {
            justGuardFlagForComsume = false;
            reservedConsumeJustGuardFlag = false;
        }
		
		prevAnyInput = anyInput;
		anyInput = false;
		
		// The HP display is refreshed every frame unless the stage asks to hold it after a floor
		// is cleared.
		if(!theStage.DrawHPAfterFloorClear)
		{
			UIDisplayHP();
		}

        
	}

    
    public void ForEachEventListeners(Action<MovingCharEvents> act)
    {
        listeners.ForEach(act);
    }

    public void RegisterEventListener(MovingCharEvents j)
    {
        listeners.Add(j);
    }

    public void UnregisterEventListener(MovingCharEvents j)
    {
        listeners.Remove(j);
    }

    /// <summary>
    /// Runs when the death animation ends: it stops the loop sounds and particles and starts the
    /// background music fade-out.
    /// </summary>
    void characterDied()
    {
        if (AudioMaster.ThisInstance != null) AudioMaster.ThisInstance.ResetLoopAudioDic();

        PSDamage.Stop();
        PSGuard.Stop();
        
        PSChargingAnimation01.Stop();
        PSChargingAnimation02.Stop();
        PSChargingAnimation03.Stop();
        PSDash.Stop();

        HSDLocalScene.PersistentSingleton.BgmComponent.direction = BGMComponent.FaderDirection.FadeOut;
        HSDLocalScene.PersistentSingleton.BgmComponent.FaderFlag = true;
    }

    /// <summary>
    /// Advances the stun countdown and unpauses the body sprites and returns to Walking once it
    /// reports the stun is over.
    /// </summary>
    public void UpdateStun()
    {
        stunCounter.OnProcess();
        if(!stunCounter.IsStunning){
            SetSpritesToPauseForStun(false);
            state = LocalState.Walking;
        }
    }

    public void ReleaseStun()
    {
        if (stunCounter.IsStunning)
        {
            stunCounter.IsStunning = false;
            SetSpritesToPauseForStun(false);
            stunCounter.ParticleController.StopParticle();
            state = LocalState.Walking;
        }
    }

    /// <summary>
    /// Ignored while guarding or during a special attack. When the stun bonus exceeds the
    /// LocalRandom roll, the stun is resisted, so a larger bonus resists more often. Otherwise the
    /// stun is queued with its effect and a knockback starts.
    /// </summary>
    public void SetWillStunFlag(CombatJudgement.CombatWorkspace cws)
    {
        if (state == LocalState.Pushing) return;
        if (isSpecialAttackingProcess) return;
        if (cws.RegisterBadStatusPercentBonus[2] > LocalRandom.Instance.Next(100)) return;

        willStunFlag = true;
        stunCounter.ParticleController = theStage.CreateStunEffect(this);
        SetKnockBack();
    }

    /// <summary>
    /// Ignored while guarding, and resisted by bonus index 0 the same way stun uses index 2. The
    /// total time shrinks by 60 per bonus unit: a timeBonus of 10 gives 3600 − 600 = 3000. Each
    /// tick adds its damage to damaged.
    /// </summary>
    public void SetPoison(CombatJudgement.CombatWorkspace cws, int damage, float timeBonus)
    {
        if (state == LocalState.Pushing) return;
        if (cws.RegisterBadStatusPercentBonus[0] > LocalRandom.Instance.Next(100)) return;

        poisonCounter.IsPoisoned = true;
        poisonCounter.PoisonFreq = 60;
        poisonCounter.PoisonTotalTime = 3600f - (timeBonus * 60);
        poisonCounter.ParticleController = theStage.CreatePoisonEffect(this);
        poisonCounter.PoisonDamageCallback = delegate(PoisonCounter pc)
        {
            theStage.CreatePlayerDamageDigit(this, damage);
            damaged += damage;
        };
    }
    public bool IsPoison(){
        return poisonCounter.IsPoisoned;
    }
    public void ReleasePoison()
    {
        if (poisonCounter.IsPoisoned)
        {
            poisonCounter.IsPoisoned = false;
            poisonCounter.ParticleController.StopParticle();
        }
    }

    /// <summary>
    /// Ignored while guarding, and resisted by bonus index 1; it sets the acid flag with the stun
    /// effect particle.
    /// </summary>
    public void SetAcid(CombatJudgement.CombatWorkspace cws, int damage)
    {
        if (state == LocalState.Pushing) return;
        if (cws.RegisterBadStatusPercentBonus[1] > LocalRandom.Instance.Next(100)) return;
        acidCounter.IsAcid = true;
        acidCounter.ParticleController = theStage.CreateStunEffect(this);

    }

	public void ReleaseAcid()
	{
		if(acidCounter.IsAcid)
		{
			acidCounter.IsAcid = false;
			acidCounter.ParticleController.StopParticle();
		}
	}

    /// <summary>
    /// Applies only while guarding. A first web multiplies the speed cap by ratio, and its end
    /// callback divides it back out. A repeated web only restarts the count, so the ratio never
    /// stacks.
    /// </summary>
    public void SetSlow(float ratio, int frames)
    {
        if (state != LocalState.Pushing) return;
        if (!webCounter.IsWebbed)
        {
            webCounter.ThisParticle = theStage.CreateSlowEffect(this);
            webCounter.Reset();
            webCounter.WebCount = frames;
            webCounter.SpeedRatio = ratio;
            ModifyMaxWalkSpeed(webCounter.SpeedRatio);
            webCounter.OnEndCallback = delegate(WebSpiderCounter e)
            {
                webCounter.ThisParticle.StopParticle();
                ModifyMaxWalkSpeed(1 / webCounter.SpeedRatio);
            };
        }
        else
        {
            webCounter.Reset();
            webCounter.WebCount = frames;
        }
        webCounter.IsWebbed = true;
    }
    /// <summary>
    /// Restores the speed cap by the inverse ratio and stops the web particle; it does nothing when
    /// not webbed.
    /// </summary>
    public void ReleaseSlow()
    {
        if (webCounter.IsWebbed)
        {
            webCounter.IsWebbed = false;
            ModifyMaxWalkSpeed(1 / webCounter.SpeedRatio);
            webCounter.ThisParticle.StopParticle();
        }
    }
}
