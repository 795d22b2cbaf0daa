/*
 * Runs one enemy's life frame by frame: walking left while standing, reacting to normal, push and
 * special hits, ticking poison, stun and seal timers, and dying with rewards and a lay-down or
 * fly-off motion. Hit methods only set flags and a pending state (Damaged or Pushed). The next
 * OnFrame turns that state into motion (Damaging, BeingPushed, Crashing or LayingDown), driven by
 * crashVector or specialCrashVector. The status counters tick once per OnFrame and report back
 * through delegates. OnAwake must build the counters before OnStart resets them with HP, and
 * NaturalTermination unregisters and releases the enemy when its time runs out or the camera has
 * passed far beyond it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Frame-based poison timer. While IsPoisoned is set, it calls PoisonDamageCallback every
/// PoisonFreq frames and stops after PoisonTotalTime frames. With AddPoison's values (freq 60,
/// total 3600), the callback fires at frames 60, 120 … 3600, which is 60 times, and poisoning ends
/// on frame 3601.
/// </summary>
public class PoisonCounter
{
    public bool IsPoisoned;
    public float BasePoisonDamage;
    public float PoisonDamage;
    public int PoisonFreq;
    public float PoisonTotalTime;
    /// <summary>
    /// Frames since the last damage tick; reset to 0 after each tick and when poisoning ends.
    /// </summary>
    private int currentFrame = 0;
	public ParticleControllerBase ParticleController;
	
    public void Reset()
    {
        IsPoisoned = false;
        currentFrame = 0;
		if( ParticleController != null ) ParticleController.StopParticle();
    }

    public void OnProcess()
    {
        // Nothing advances while not poisoned, so both the tick count and the remaining time
        // freeze.
        if (IsPoisoned == false)	return;
        currentFrame++;
        if( currentFrame >= PoisonFreq )
        {
            PoisonDamageCallback( this );
            currentFrame = 0;
        }
        // PoisonTotalTime counts frames as a float and ends only when it drops below zero, so the
        // status lasts one frame beyond its starting value.
        PoisonTotalTime--;
        if (PoisonTotalTime < 0.0f)
        {
            IsPoisoned = false;
            currentFrame = 0;
			// Relies on ParticleController having been assigned; AddPoison does this before
			// setting IsPoisoned.
			ParticleController.StopParticle();
        }
    }

	/// <summary>
	/// Starts as a no-op so OnProcess can call it without a null check. EnemyScript replaces it in
	/// OnAwake and again in AddPoison.
	/// </summary>
	public System.Action<PoisonCounter> PoisonDamageCallback = delegate( PoisonCounter p ){};
}


/// <summary>
/// Clears IsAcid by itself once 60 processed frames have passed since it was set. It has no
/// duration field and no callback.
/// </summary>
public class AcidCounter
{
    public bool IsAcid;
    private int currentFrame = 0;
	public ParticleControllerBase ParticleController;
    public void Reset()
    {
        currentFrame = 0;
		if( ParticleController != null ) ParticleController.StopParticle();
    }

    public void OnProcess()
    {
        if (IsAcid == false)	return;
        currentFrame++;

		if( currentFrame >= 60 ){
			currentFrame = 0;
			IsAcid = false;
		}
    }
}

/// <summary>
/// Stun timer: after StunCount processed frames it fires StunEndedCallback, clears IsStunning and
/// stops its particle. AddStun uses 5 * 60 = 300 frames.
/// </summary>
public class StunCounter
{
    public bool IsStunning;
    public int StunCount;
    private int currentFrame = 0;
	public ParticleControllerBase ParticleController;
	
    public void Reset()
    {
		currentFrame = 0;
        IsStunning = false;
    }

    public void OnProcess()
    {
        if (IsStunning == false)	return;
        currentFrame++;
        if( currentFrame >= StunCount )
        {
            StunEndedCallback( this );
            currentFrame = 0;
            IsStunning = false;
            // ParticleController must be non-null by now; AddStun assigns it at the same moment it
            // sets IsStunning.
            ParticleController.StopParticle();
        }
    }

	public System.Action<StunCounter> StunEndedCallback = delegate( StunCounter p ){};
}

/// <summary>
/// Same frame-count pattern as StunCounter, without a particle: after SealedCount frames it
/// notifies SealedEndedCallback and clears IsSealed.
/// </summary>
public class SealedCounter
{
    public bool IsSealed;
    public int SealedCount;
    private int currentFrame = 0;
	public System.Action<SealedCounter> SealedEndedCallback = delegate( SealedCounter p ){};
	
    public void Reset()
    {
        IsSealed = false;
		currentFrame = 0;
    }

    public void OnProcess()
    {
        if (IsSealed == false)	return;
        currentFrame++;
        if( currentFrame >= SealedCount )
        {
            SealedEndedCallback( this );
            currentFrame = 0;
            IsSealed = false;
        }
    }
}

/// <summary>
/// Enemy behaviour driven by OnFrame's state machine. Subclasses hook in through the virtual frame,
/// brew-vector and termination methods.
/// </summary>
public class EnemyScript : DEGameObject
{
    /// <summary>
    /// Frame counts handed to stateCounter when a hit lands. Every hit path uses AttackCooldown,
    /// and special hits also use SACooldown, keyed by name or shared.
    /// </summary>
    const int AttackCooldown = 24;
    const int SACooldown = 18;

    public Monsters.MonsterImplEntry RefData;
	public ItemBaseInterface TreasureItem;

    public float EnemyPosHeight;
    public float AttackPower;
    public float PushAttackPower;
    public float MoveSpeed;
    public float Defence;
	/// <summary>
	/// Per-spawn randomized copy of MoveSpeed; StandingFrame moves the enemy by this amount each
	/// frame.
	/// </summary>
	float workMoveSpeed;

    public SsSprite ThisSprite;
	public EnemyStatusScript StatusInfo;
    public Material ThisMaterial;

    protected BadStatusParam    defaultBadStatusParams = null;

    public float PushAttackPowerResult { get; set; }

	/// <summary>
	/// Damaged and Pushed are requests set by the hit methods and consumed by the next OnFrame. The
	/// other states are ongoing motions that OnFrame advances every frame.
	/// </summary>
	protected enum LocalState
	{
        None,
		Standing,
		Pushed,
		BeingPushed,
		Damaged,
		LayingDown,
		Crashing,
		Damaging
	}

    protected LocalState state;

	/// <summary>
	/// Shared by all enemies. A new crash-to-front is only chosen while this is false; the enemy
	/// that claims it clears it again in OnRelease.
	/// </summary>
	static bool isAnyBodyBrewingToFront = false;

	public SsAnimation DownAnimation;
	public SsAnimation StandAnimation;
	
    protected ReboundGravity2DNumber crashVector;
	/// <summary>
	/// With its single entry, the random pick always gives crashingScale = 0.075 * 5 = 0.375 added
	/// per frame.
	/// </summary>
	static readonly int[]	table = new int[]{ 5};
	/// <summary>
	/// Path used only in the Crashing state; DamagedFrame builds a new one for each crash.
	/// </summary>
	protected Bounding2DCeilFloorNumber specialCrashVector;
	protected EnemyStateCounter stateCounter;
	
    public virtual bool IsGuarding()
    {
        return false;
    }

    public override void SetAllSpritesToPause(bool b)
    {
        ThisSprite.SetPause(b);
    }

    public override System.Collections.Generic.IEnumerable<DefencingParts> GetDefenceHitTests()
    {
        // A crashing enemy returns no defence parts, so it can no longer be hit. The one shared
        // workDParts object gets the current sprite and is yielded on each call.
        if( state == LocalState.Crashing )	yield break;
        workDParts.Source = ThisSprite;
        yield return workDParts;
        yield break;
    }

    public override System.Collections.Generic.IEnumerable<AttackingParts> GetAttackHitTests()
    {
        // Same rule for attack parts: a crashing enemy deals no hits.
        if( state == LocalState.Crashing )	yield break;
        workAParts.Source = ThisSprite;
        yield return workAParts;
        yield break;
    }

    protected override bool startOnRestart
    {
        get { return true; }
    }

    public override int Priority
    {
        get { return 4; }
    }

    public bool IsStunning
    {
        get { return stunC.IsStunning; }
    }

    public bool IsStanding
    {
        get { return state == LocalState.Standing; }
    }

    public bool IsBuffProvider
    {
        // True only when the monster entry exists and carries a WorkBuff; OnFrame then shows the
        // buff-source effect while the enemy is near the main character.
        get
        {
            if( RefData == null ) return false;
            return RefData.WorkBuff != null;
        }
    }

    public int EnemyCurrentHP
    {
        get { return CurrentHP; }
    }

    public bool IsLive
    {
        get { return CurrentHP > 0; }
    }

    public float GetDamageRatio()
    {
        return RefData.DamageRatio;
    }

    /// <summary>
    /// Creates the counters once per object; OnStart only resets them. Until AddPoison replaces it,
    /// poison damage goes to the virtual OnPoisonDamaged.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        crashVector = new ReboundGravity2DNumber(0.125f, EnemyPosHeight);
        ThisSprite.ResetAnimationFrames();
		stateCounter = new EnemyStateCounter();

        poisonC = new PoisonCounter();
        stunC = new StunCounter();
        sealC = new SealedCounter();
        poisonC.PoisonDamageCallback = OnPoisonDamaged;
        // Clears the shared front-crash claim whenever any enemy awakes.
        isAnyBodyBrewingToFront = false;
    }

    protected bool IsSealed()
    {
        return sealC.IsSealed;
    }

    protected override void OnStart()
    {
        base.OnStart();
        // The z of this start position later serves as the depth base while crashing.
        onStartPos = transform.position;
        transform.localRotation = Quaternion.identity;
		this.Set2DScale( 1.0f );
        LssProc.SetAnimeSafety(ThisSprite, StandAnimation, ThisMaterial);
        ThisSprite.SetAllPartsVertexColor(Color.black);
        ThisSprite.PlayCount = 0;
        // Drops any finish callback left from an earlier death, which would otherwise unregister
        // and release the enemy once the stand animation ends.
        ThisSprite.AnimationFinished = (SsSprite s) => { };
        ThisSprite.Play();
        state = LocalState.Standing;
        f = 0;

        // 初期化の時移動速度をランダム化する
        if( MoveSpeed != 0.0f )
        {
            workMoveSpeed = MoveSpeed + Random.Range( -2.0f / 64.0f, 16.0f / 64.0f );
        }
        else
        {
            workMoveSpeed = 0.0f;
        }
        // HP, counters and hit flags are all reset here, so a restarted enemy carries nothing over
        // from its previous run.
        CurrentHP = MaxHP;
		stateCounter.Reset();
        poisonC.Reset();
        stunC.Reset();
        sealC.Reset();
        HitByNormalAttack = false;
        HitBySpecialAttack = false;
		isNaturalDeath = false;
        crashVector.IsBound = true;

		if( StatusInfo != null )
		{
			// Full gauge. Outside boss mode it stays hidden until RefreshHPGauge first shows it
			// after damage.
			StatusInfo.SetHP( 1 );
			StatusInfo.gameObject.SetActive( StatusInfo.IsBossMode );
		}

        // 状態異常情報初期化
        if ( RefData != null )
        {
            // Snapshot returned by GetBadStatusParam; it is left unchanged when RefData is null.
            defaultBadStatusParams = RefData.WorkBadStatus;
        }
    }

    public override void OnRelease()
    {
        base.OnRelease();
        // Only the enemy that claimed the front-crash slot releases it, so another enemy can take
        // it later.
        if( isCrashingToFront )
        {
            isCrashingToFront = false;
            isAnyBodyBrewingToFront = false;
        }
        StopAllParticles();
    }

    /// <summary>
    /// Not called in tutorial mode. The coin bonus scales with MaxHP, for example 250 / 100 + 1 =
    /// 3. The sound depends on the treasure's box grade: 1 or 2, 3, or anything else.
    /// </summary>
    protected virtual void CreateRewards(MainGameData g)
    {
        if( theStage.IsTutorialMode() )	return;

        int amount = damagedPower / 8;
        // HPの量を子調整したコインを追加で出す
        int probCoinBonus = MaxHP / 100 + 1;

        theStage.CreateCoin(this, probCoinBonus);
        if( TreasureItem == null )
        {
			AudioMaster.ThisInstance.PlayWav( AudioMaster.SEId.SE12 );
        }
        else
        {
            if (TreasureItem.BoxGradeForDisplay == 1 || TreasureItem.BoxGradeForDisplay == 2) { AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE48); }
            else if (TreasureItem.BoxGradeForDisplay == 3) { AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE49); }
            else { AudioMaster.ThisInstance.PlayWav(AudioMaster.SEId.SE12); }

            theStage.CreateTreasure(this.gameObject, TreasureItem);
            // Cleared after being handed to the stage, so the same treasure can't drop twice.
            TreasureItem = null;
        }
    }

    protected virtual void OnDamagedProcess()
    {
    }

    /// <summary>
    /// Default poison tick. A kill here counts as a natural death, so DamagedFrame lays the enemy
    /// down instead of launching it.
    /// </summary>
    protected virtual void OnPoisonDamaged(PoisonCounter c)
    {
        if (IsLive)
        {
            DecreaseHP((int)c.PoisonDamage);
            RefreshHPGauge();
            if( ! IsLive )
            {
				isNaturalDeath = true;
                DamagedFrame();
            }
        }
    }

    /// <summary>
    /// Enemies with weight 2 that are not stunned ignore the knockback and return to Standing at
    /// once. Everyone else is launched with a vector scaled by damagedBlewRatio, for example ratio
    /// 2 gives (15.5, 13.5).
    /// </summary>
    protected virtual void CalcBrewVector()
    {
        if( RefData.GetMasterData().Weight == 2 && ! IsStunning )
        {
            // ボスは吹き飛ばず。
            HitByNormalAttack = false;
            HitBySpecialAttack = false;
            IsAerial = false;
            state = LocalState.Standing;
            return;
        }
        crashVector.SetParameters(transform.position,
            new Vector3(7.75f * damagedBlewRatio, 6.75f * damagedBlewRatio, 0.0f), new Vector3(0.0f, -1.0f, 0.0f));
        crashVector.SetReboundCo(0.4f);
        crashVector.SetReboundHeight(EnemyPosHeight);
    }

    protected virtual void OnBeated()
    {
    }
    
    /// <summary>
    /// Bounces left for a front crash. The bounce callback counts it down, and at zero OnFrame
    /// starts the final TTL countdown and scaling.
    /// </summary>
    int boundCount;
	float crashingScale;
    
    /// <summary>
    /// Called by OnFrame for a pending Damaged state, and directly when a poison tick or push finds
    /// HP at zero. A live enemy starts a Damaging knockback. A dead one fires its hooks, drops
    /// rewards and picks one of three death motions: natural death, a heavy blow (damagedPower &gt;
    /// 20) or a light blow.
    /// </summary>
    protected virtual void DamagedFrame()
    {
        LssProc.BlinkSpriteForEnemy(ThisSprite, this, "", false, () => { });
        if (IsLive)
        {
            state = LocalState.Damaging;
			OnDamagedProcess();
            CalcBrewVector();
        }
        else
        {
            ReleaseStun();
            OnBeated();
			if( StatusInfo != null ) StatusInfo.gameObject.SetActive(false);
            OnEnemyRemoveHook(this);
            // Each hook is replaced by a no-op after firing, so neither it nor NaturalTermination
            // can call the listener twice.
            OnEnemyRemoveHook = (EnemyScript es) => { };
            OnEnemyBeatedByChar(this);
            OnEnemyBeatedByChar = (EnemyScript es) => { };
            CreateRewards( theStage.GetMainGameData() );
			if( isNaturalDeath )
			{
				state = LocalState.LayingDown;
		        crashVector.SetReboundCo(0.5f);
		        crashVector.SetParameters(transform.position, new Vector3(3.75f, 4.75f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f));
		        crashVector.SetReboundHeight(EnemyPosHeight);
                // Plays the down animation frames 0–23 once. When the motion stops, OnFrame plays
                // frames 24–29, and the 120-frame TTL bounds how long this can take.
                LssProc.SetAnimeSafety(ThisSprite, DownAnimation, ThisMaterial);
                ThisSprite.AnimFrame = 0.0f;
                ThisSprite.EndFrame = 23.0f;
		        ThisSprite.PlayCount = 1;
                LssProc.ReleaseOnfinished(ThisSprite);
		        ThisSprite.Play();
		       	stateCounter.Ttl = 120; 
			}
			else if( damagedPower > 20 )
			{
				state = LocalState.Crashing;
			    // One chance in three, and only while no other enemy holds the shared front-crash
			    // claim.
			    isCrashingToFront = ( ! isAnyBodyBrewingToFront ) && Random.Range( 0, 3 ) == 0;
				theStage.SetSeaLevel( this );
				if( ! isCrashingToFront )
				{
				   	stateCounter.Ttl = 120;							
				   	theStage.CreateCrashSmoke( this );
					// Two random launch arcs toward a ceiling derived from sea level and camera
					// size: a steep one (y 32±8) or a flatter, faster one (x 24±4, y 8±2).
					if( LocalRandom.Instance.Next() % 2 == 0 )
					{
						specialCrashVector = new Bounding2DCeilFloorNumber(
					        	-theStage.SeaLevel.transform.position.y + Camera.main.orthographicSize - 120.0f,
					        	0.0f, transform.localPosition,
					        	new Vector3( (16.0f + Random.Range( -4.0f, 4.0f )), (32.0f + Random.Range( -8.0f, 8.0f )), 0.0f));
					}
					else
					{
						specialCrashVector = new Bounding2DCeilFloorNumber(
					        	-theStage.SeaLevel.transform.position.y + Camera.main.orthographicSize - 120.0f,
					        	0.0f, transform.localPosition,
					        	new Vector3( (24.0f + Random.Range( -4.0f, 4.0f )), (8.0f + Random.Range( -2.0f, 2.0f )), 0.0f));						
					}
				}
				else
				{
					isAnyBodyBrewingToFront = true;
					// Integer Random.Range excludes its upper bound, so this gives 3, 4 or 5
					// bounces.
					boundCount = Random.Range( 3, 6 );
					crashingScale = 0.075f * table[ Random.Range(0, table.Length)];
					specialCrashVector = new Bounding2DCeilFloorNumber(
				        	-theStage.SeaLevel.transform.position.y + Camera.main.orthographicSize - 120.0f,
				        	0.0f, transform.localPosition,
				        	new Vector3( (8.0f + Random.Range( -1.0f, 1.0f )), (32.0f + Random.Range( -8.0f, 8.0f )), 0.0f));
                    System.Action<Bounding2DCeilFloorNumber> act = (Bounding2DCeilFloorNumber s) =>
                    {
                        // Each ceiling or floor bounce counts down. At zero, bouncing is disabled
                        // and a 30-frame TTL starts, during which OnFrame grows the scale.
                        boundCount--;
                        if( boundCount == 0 )
                        {
                            stateCounter.Ttl = 30;
                            s.BoundEnabled = false;
                        }                        
                    };
					specialCrashVector.OnBoundedCeil = act;
					specialCrashVector.OnBoundedFloor = act;
				}
			}
            else
			{
				state = LocalState.LayingDown;
		        crashVector.SetReboundCo(0.5f);
		        crashVector.SetParameters(transform.position, new Vector3(7.75f, 12.75f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f));
		        crashVector.SetReboundHeight(EnemyPosHeight);
                LssProc.SetAnimeSafety(ThisSprite, DownAnimation, ThisMaterial);
                ThisSprite.AnimFrame = 0.0f;
				ThisSprite.EndFrame = 23.0f;
		        ThisSprite.PlayCount = 1;
                LssProc.ReleaseOnfinished(ThisSprite);
		        ThisSprite.Play();
		       	stateCounter.Ttl = 120; 
			}
        }
    }

    /// <summary>
    /// Empty hook for subclasses; its state parameter hides the field of the same name.
    /// </summary>
    public virtual void CollidedWithMainChar(MovingChara targetChar, HSDCharaState state )
    {
    }

    protected virtual void CalcPushBrewVector()
    {
        // For example, pushedPower 9 gives x in [8.5, 9] and y = 9 / 1.75 + 2 ≈ 7.14, minus up to
        // 1.5.
        crashVector.SetParameters(transform.position, new Vector3(pushedPower + Random.Range(-0.5f, 0.0f),
            pushedPower / 1.75f + 2.000f + Random.Range(-1.5f, 0.0f), 0.0f),
            new Vector3(0.0f, -0.4f, 0.0f));
        crashVector.SetReboundCo(0.4f);
        crashVector.SetReboundHeight(EnemyPosHeight);
    }

    /// <summary>
    /// Handles a pending push. If the enemy is already dead it is treated as a natural death and
    /// lays down.
    /// </summary>
    protected virtual void PushedFrame()
    {
        if (IsLive)
        {
	        state = LocalState.BeingPushed;
            CalcPushBrewVector();
        }
        else
        {
			isNaturalDeath = true;
            DamagedFrame();
        }
    }

    protected virtual void StandingFrame()
    {
        // Moves left in the enemy's own space by the randomized speed.
        transform.Translate(-workMoveSpeed, 0.0f, 0.0f);
    }

	/// <summary>
	/// Frame counter advanced only while Crashing.
	/// </summary>
	protected int f;

    /// <summary>
    /// Order per frame: buff effects, the stateCounter tick, conversion of pending hit states, the
    /// status counters, motion for the current state, then the termination check. A kill by a
    /// poison tick switches the state before the motion code below runs in the same frame.
    /// </summary>
    public override void OnFrame()
    {
        if( IsBuffProvider && IsInScreen() )
        {
            theStage.CreateBuffSourceEffect(this);
        }
       
        if ( theStage.CheckBufferProvider( this ) )
        {
            theStage.CreateBufftoEffect(this);
        }
        else
        {
            StopParticle("BuffToParticle");
        }

        stateCounter.ConsumeCount();
        if (state == LocalState.Damaged)
        {
            DamagedFrame();
        }
        else if (state == LocalState.Pushed)
        {
            PushedFrame();
        }
        else if (state == LocalState.Standing)
        {
            // Stun only has an effect while Standing: it freezes the animation and skips walking.
            // Knockback motion continues as usual.
            if( stunC.IsStunning )
            {
                ThisSprite.SetPause( true );
            }
            else
            {
                ThisSprite.SetPause( false );
                StandingFrame();
            }
        }

        poisonC.OnProcess();
        sealC.OnProcess();
        stunC.OnProcess();

        if( state == LocalState.Crashing )
        {
            // Spins 15 degrees per frame. A front crash spends TTL and grows only after its
            // bounces are used up; an ordinary crash spends TTL every frame.
            transform.Rotate2D( -15.0f );
            if( isCrashingToFront )
            {
                if( boundCount == 0 )
                {
					stateCounter.Ttl--;
                    transform.AddLocalScale2D( crashingScale );
                }
            }
            else
            {
				stateCounter.Ttl--;
            }
            transform.SetLocalPosition2D(specialCrashVector.CurrentPos);
            Vector3 wp = transform.position;
            // Depth follows the growing scale, so a larger crashing sprite gets a smaller z than
            // where it started.
            wp.z = onStartPos.z - transform.localScale.x;
            transform.position = wp;
            // The position shown is read before advancing the path, so the sprite is one step
            // behind the path's latest value.
            specialCrashVector.OnFrame();
            f++;
        }
        else if (state == LocalState.BeingPushed)
        {
            transform.position = crashVector.CurrentValue;
            crashVector.OnFrame();
            // When the motion stops, the final position is applied, the hit flags are cleared and
            // the enemy walks again.
            if( judgeEndBeingPushed() )
            {
                transform.position = crashVector.CurrentValue;
                HitByNormalAttack = false;
                HitBySpecialAttack = false;
                state = LocalState.Standing;
            }
        }
        else if (state == LocalState.Damaging)
        {
            transform.position = crashVector.CurrentValue;
            crashVector.OnFrame();
            if( judgeEndDamaging() )
            {
                transform.position = crashVector.CurrentValue;
                HitByNormalAttack = false;
                HitBySpecialAttack = false;
                IsAerial = false;
                state = LocalState.Standing;
            }
        }
        else if (state == LocalState.LayingDown)
        {
            transform.position = crashVector.CurrentValue;
            crashVector.OnFrame();
            stateCounter.Ttl--;
            // Once the fall stops, the last down frames 24–29 play once and their finish callback
            // releases the enemy. State None keeps this block from running again.
            if( ! crashVector.IsMoving )
            {
				WillTerminateLaying();
                ThisSprite.AnimationFinished = (SsSprite ss) => { theStage.UnregisterEnemy(this); ReleaseOnLastUpdate(); };
				ThisSprite.AnimFrame = 24.0f;
				ThisSprite.EndFrame = 29.0f;
		        ThisSprite.PlayCount = 1;
		        ThisSprite.Play();
                state = LocalState.None;
            }
        }
        NaturalTermination();
    }

	protected virtual void WillTerminateLaying()
	{	
	}

    protected virtual void NaturalTermination()
    {
        // Also releases an enemy more than 2000 units left of the camera. For example, camera x
        // 3000 and enemy x 900 is a gap of 2100, so it is released.
        if (stateCounter.Ttl <= 0 || (Camera.main.transform.position.x - transform.position.x) > 2000.0f)
        {
            OnEnemyRemoveHook(this);
            OnEnemyRemoveHook = (EnemyScript es) => { };
            theStage.UnregisterEnemy(this);
            ReleaseOnLastUpdate();
        }
    }

    protected virtual bool judgeEndDamaging()
    {
        return ! crashVector.IsMoving;
    }

    protected virtual bool judgeEndBeingPushed()
    {
        return ! crashVector.IsMoving;
    }
    
    /// <summary>
    /// Records the blow strength that DamagedFrame uses to choose the death motion, and clamps HP
    /// at 0. For example, HP 15 hit for 30 gives HP 0 and damagedPower 30, which leads to Crashing.
    /// </summary>
    public virtual void DecreaseHPWithBlowPower(int damaged)
    {
        damagedPower = damaged;
        CurrentHP -= damaged;
        if (CurrentHP < 0)
            CurrentHP = 0;
    }

    public virtual void DecreaseHP(int damaged)
    {
        CurrentHP -= damaged;
        if (CurrentHP < 0)
            CurrentHP = 0;
    }

    public virtual void RefreshHPGauge()
    {
        if( StatusInfo != null )
        {
			StatusInfo.gameObject.SetActive( true );
            // Gauge ratio, for example 30 / 120 = 0.25.
            StatusInfo.SetHP(((float)CurrentHP) / ((float)MaxHP));
        }
    }

    public bool IsCombatable
    {
        get
        {
            // Normal hits are refused during the attack cooldown and whenever the enemy is not
            // Standing.
            if( stateCounter.AnyAttacked )	return false;
            if (state != LocalState.Standing)
            {
                return false;
            }
            return true;
        }
    }

    public void SetDamagedBlowRatio( float c )
    {
        damagedBlewRatio = c;
    }

    public void SetPushedSpeed( MovingChara c, float ampl )
    {
        // For example, ampl 0.5 and speed 4 give 0.5 * 4 * 4.5 = 9.
        pushedPower = ampl * c.Speed * 4.5f;
    }

    /// <summary>
    /// Only marks the hit and starts the cooldown; the reaction happens in the next OnFrame through
    /// DamagedFrame.
    /// </summary>
    public virtual void SetNormalAttackedFlags()
    {
        PlayHitEffectFlag = true;
        HitByNormalAttack = true;
        state = LocalState.Damaged;
		stateCounter.SetNormalAttackCount(AttackCooldown);
    }

    protected int GetWeight()
    {
        return RefData.GetMasterData().Weight;
    }

    public virtual void SetPushedAttackedFlags()
    {
        // Weight-2 enemies ignore pushes entirely: no flags and no cooldown.
        if( GetWeight() == 2 )
        {
            // ボスは吹き飛ばず。
            return;
        }
        PlayHitEffectFlag = true;
        HitByNormalAttack = true;
        state = LocalState.Pushed;
		stateCounter.SetNormalAttackCount(AttackCooldown);
    }

    public bool IsAerial { get; set; }

    public bool IsSpecialAttackCombatable
    {
        get { return CheckSpecialAttackCombatable( string.Empty ); }
    }

    /// <summary>
    /// Unlike IsCombatable, this does not require Standing. It checks only the special cooldown for
    /// this name and that the enemy is alive.
    /// </summary>
    public bool CheckSpecialAttackCombatable( string name )
    {
        if( stateCounter.CheckSpecialsAttacked( name ) )	return false;
        if( ! IsLive )	return false;
        return true;
    }

    public virtual void SetSpecialAttackedFlags()
    {
        SetSpecialAttackedFlags( null );
    }

    public virtual void SetSpecialAttackedFlags( string name )
    {
        // A special hit during a push knockback marks the enemy as airborne.
        if( state == LocalState.BeingPushed )
        {
            IsAerial = true;
        }
        PlayHitEffectFlag = true;
		stateCounter.SetNormalAttackCount(AttackCooldown);
        // A null name starts the shared special cooldown; any other name starts a cooldown kept
        // for that name only.
        if( name == null )
        {
			stateCounter.SetSpecialAttackCount(SACooldown);
        }
        else
        {
            stateCounter.SetSpecialAttackCounts(name, SACooldown);
        }
        HitBySpecialAttack = true;
        HitByNormalAttack = true;
        state = LocalState.Damaged;
    }
    
    public virtual void OnPostCombat( MovingChara c )
    {
    }

    public virtual void OnPostPush( MovingChara c )
    {
    }

    public float GetDistanceToChar()
    {
        Vector2 pos2d = theStage.MainChara.transform.position;
        return Vector2.Distance(pos2d, this.transform.position);
    }

    /// <summary>
    /// Spawns the bullet at the center of the sprite's "muzzle" part, or at the enemy's position
    /// when there is none. The bullet is parented under sea level, given the main character as
    /// target and this enemy as Parent, and then passed to onCreated.
    /// </summary>
    public T CreateBullet<T>(int poolId, System.Action<T> onCreated = null) where T : BulletBaseScript
    {
        SsPart pt = ThisSprite.GetPart( "muzzle" );
        Vector3 sPos;
        if( pt != null )
        {
            sPos = pt.GetCenterPoint();
        }
        else
        {
        	sPos = transform.position;
        }
        return theStage.CreateBullet<T>(poolId, sPos, t =>
        {
            t.transform.parent = theStage.SeaLevel;
            t.SetStatus(theStage.MainChara.gameObject);
            t.Parent = this;
            if (onCreated != null) onCreated(t);
        });
    }

    public T CreateEffect<T>(int poolId, Vector3 offset, System.Action<T> onCreated) where T : EffectBaseScript
    {
        // Spawns the effect at the enemy's position plus offset and records the enemy and offset
        // on it before calling onCreated.
        return theStage.CreateEffect<T>(poolId, offset + transform.position, t =>
        {
            t.ParentEnemy = this;
            t.PositionFromParentEnemy = offset;
			print( t.transform.position );
            if (onCreated != null) onCreated(t);
        });
    }

    /// <summary>
    /// One shared object for all enemies, overwritten on every call; callers must read it before
    /// another GetBasicAttrRegParameters call.
    /// </summary>
    static BasicFloatAttributes cacheRegAttr = new BasicFloatAttributes();

    public BasicFloatAttributes GetBasicAttrRegParameters()
    {
        cacheRegAttr.FireRatio = RefData.WorkRegFireRatio;
        cacheRegAttr.WaterRatio = RefData.WorkRegWaterRatio;
        cacheRegAttr.WoodRatio = RefData.WorkRegPlantRatio;
        cacheRegAttr.LightRatio = RefData.WorkRegLightRatio;
        cacheRegAttr.DarkRatio = RefData.WorkRegDarkRatio;
        return cacheRegAttr;
    }
    public void SetBossFlag( bool isBoss )
    {
        // Can only turn boss mode on; false leaves it unchanged.
        if( isBoss ) StatusInfo.IsBossMode = true;
    }
    public bool IsBossFlag
    {
        get { return StatusInfo.IsBossMode; }
    }
    
    protected PoisonCounter poisonC;
    protected StunCounter stunC;
    protected SealedCounter sealC;

    /// <summary>
    /// Restarts poison: damage 1 as the base, 3600 frames, a tick every 60 frames. The particle is
    /// created only once, and the callback is replaced with one that also shows damage digits.
    /// PoisonDamage itself comes from SetPoisonDamageRatio.
    /// </summary>
    public void AddPoison()
    {
        poisonC.IsPoisoned = true;
        poisonC.BasePoisonDamage = 1;
        poisonC.PoisonTotalTime = 3600;
        poisonC.PoisonFreq = 60;
        if( poisonC.ParticleController == null ) poisonC.ParticleController = theStage.CreatePoisonEffect(this);
        poisonC.PoisonDamageCallback = (PoisonCounter pc) =>
        {
            if (IsLive)
            {
                DecreaseHP((int)pc.PoisonDamage);
                RefreshHPGauge();
                theStage.CreateEnemyDamageDigitForPoison(this, (int)pc.PoisonDamage);
                if( ! IsLive )
                {
					isNaturalDeath = true;
                    DamagedFrame();
                }
            }
        };
    }

    public void SetPoisonDamageRatio( float mod )
    {
        // Truncated to an integer, for example base 1 with mod 2.5 gives 2.
        poisonC.PoisonDamage = (int)(poisonC.BasePoisonDamage * mod);
    }

    /// <summary>
    /// Starts or restarts a 300-frame stun with a new stun effect.
    /// </summary>
    public void AddStun()
    {
        stunC.IsStunning = true;
        stunC.StunCount = 5 * 60;
        stunC.ParticleController = theStage.CreateStunEffect(this);
    }

    public void ReleaseStun()
    {
        // Ends the stun without firing StunEndedCallback; the frame count resets only through
        // Reset or a natural end.
        stunC.IsStunning = false;
        if( stunC.ParticleController != null ) stunC.ParticleController.StopParticle();
    }

    public void AddSealed()
    {
        // Seal lasts 300 frames; subclasses query it through IsSealed().
        sealC.IsSealed = true;
        sealC.SealedCount = 5 * 60;
    }

    public virtual void OnReceiveEnemyMessage( DEGameObject caller, string message, params object[] ps )
    {
        // "GiveBuff" is the only message handled here; others are ignored unless a subclass
        // overrides this.
        if( message == "GiveBuff" )
        {
            theStage.CreateBufftoEffect(this);
        }
    }

    public bool IsInScreen()
    {
        // Measured from the main character rather than the camera: within 500 units counts as on
        // screen.
        Vector2 pos2d = theStage.MainChara.transform.position;
        float distance = Vector2.Distance(pos2d, this.transform.position);
        if( distance > 500 ) return false;
        return true;
    }
    
    public virtual BadStatusParam GetBadStatusParam()
    {
        return defaultBadStatusParams;
    }
    
    public void StopParticle( string particleName )
    {
        // Ignores unknown names and particles that are not playing.
        if( ParticleList.ContainsKey( particleName ) && ParticleList[ particleName ].IsPlaying )
        {
            ParticleList[ particleName ].StopParticle();
        }
    }

    public virtual void SetPause( bool b )
    {
        // Records the frozen flag and pauses every registered particle; sprites are paused
        // separately through SetAllSpritesToPause.
        isFrozen = b;
        foreach( var pair in ParticleList )
        {
            pair.Value.SetParticlePause( b );
        }
    }
    
    /// <summary>
    /// ポーズ(SetPause)で止められている
    /// </summary>
    protected bool IsFrozen
    {
        get { return isFrozen; }
    }
    bool isFrozen;

    /// <summary>
    /// 種族 (Monsters.MonsterMasterEntry.CheckRaceFlag に渡す番号)
    /// </summary>
    public static class Race
    {
        public const int Dragon = 0;
        public const int Human = 1;
        public const int Undead = 2;
        public const int FlyingFish = 3;
    }

    /// <summary>
    /// 属性 (Monsters.MonsterImplEntry.GetIsWeakAttr に渡す番号)
    /// </summary>
    public static class Attr
    {
        public const int Fire = 0;
        public const int Water = 1;
        public const int Wood = 2;
        public const int Light = 3;
        public const int Dark = 4;
    }

    /// <summary>
    /// Particles keyed by name, such as "BuffToParticle", used by StopParticle and SetPause.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, ParticleControllerBase> ParticleList = new System.Collections.Generic.Dictionary<string, ParticleControllerBase>();
    
    protected int CurrentHP;
	protected bool isNaturalDeath;
	protected bool isCrashingToFront;

    public bool HitByNormalAttack;
    public bool HitBySpecialAttack;

	protected int damagedPower;
    public bool PlayHitEffectFlag;
    
    protected float pushedPower;
	protected float damagedBlewRatio;
	
	public int MaxHP;
    
	Vector3 onStartPos;

    /// <summary>
    /// Fired once on removal or death by the hit path, then reset to a no-op.
    /// </summary>
    public System.Action<EnemyScript> OnEnemyRemoveHook = (EnemyScript es) => { };
    public System.Action<EnemyScript> OnEnemyBeatedByChar = (EnemyScript es) => { };
}
