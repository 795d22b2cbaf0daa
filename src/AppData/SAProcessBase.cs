/*
 * Base class for per-character special attacks, plus the workspace that adjusts their damage
 * calculation. Init must run first, since every helper uses the stage and character it stores.
 * SetOnFinish must run before any cancel, because cancels invoke its callback. WillPlaySA sets
 * isPlaying before beforePlaySA, and OnTerminateSA clears it before cleanupSA. The shared helpers
 * let a subclass's OnFrame take hits, cancel on knockback, then hit enemies, bullets and objects
 * and post-process the damage.
 */
using UnityEngine;

/**
 * 特殊攻撃前にダメージ特性を一時的に変更するためのワークスペース
 **/
public class PreProcessWorkspace
{
	public static PreProcessWorkspace Empty = new PreProcessWorkspace();

	/// <summary>
	/// Multiplier for SA damage; 1.0 unless a subclass sets it from ParametersRatio[0].
	/// </summary>
	public float SADamageRatio = 1.0f;
	public bool SuppressDealBadStatus = false;

	public float CriticalDamageRatioBonus = 0.0f;
	public float PreparedCriticalPercent = 0.0f;
	public float IgnoreGuardPercentBonus = 0.0f;
	public float DealPoisonDamagePerSecBonus = 0.0f;
	/// <summary>
	/// Indexed fire, water, wood, light, dark (0–4) by Set1stAttrPercentBonusForSA.
	/// </summary>
	public float[] AttrPercentBonus = new float[5];
	/// <summary>
	/// Slots 0–3 take the dragon, magical, undead and flying bonuses.
	/// </summary>
	public float[] KillerPercentBonus = new float[5];
	public float[] DealBadStatusPercentBonus = new float[4];

	public void Set1stAttrPercentBonusForSA(HSActiveAttrType attckType, float attrPercentBonus)
	{
		// Adds to the slot, so repeated calls accumulate; types not listed leave both arrays
		// untouched. For example, AttackUndead with 20 raises KillerPercentBonus[2] from 0 to 20.
		switch (attckType) {
		case HSActiveAttrType.AttackFire:
			AttrPercentBonus [0] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackWater:
			AttrPercentBonus [1] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackWood:
			AttrPercentBonus [2] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackLight:
			AttrPercentBonus [3] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackDark:
			AttrPercentBonus [4] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackDragon:
			KillerPercentBonus [0] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackMagical:
			KillerPercentBonus [1] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackUndead:
			KillerPercentBonus [2] += attrPercentBonus;
			break;
		case HSActiveAttrType.AttackFlying:
			KillerPercentBonus [3] += attrPercentBonus;
			break;
		}
	}
}


/***
 * キャラクターに紐づいた（つまりキャラクターごとに専用実装した）特殊攻撃の処理
 * 
 * これは基底クラスで、主人公の入ったキャラクター専用の特殊攻撃シーケンス制御は
 * 一部を除いて全てこのクラスの派生クラスで実装される。
 * 基底クラス固有のメソッド以外でも、シーケンシャルイベント処理のためのコールバック
 * インターフェースとして実装している。
 ***/
public abstract class SAProcessBase
{
	public MovingChara theChara;
	public StageDemoMaster theStage;
	public AwakeSkillMaster.SAInfo SAInfo;
	/** 特殊攻撃時の各種計算を補正するためのワークスペース **/
	protected PreProcessWorkspace ppwSA;
	/// <summary>
	/// Selects which particle set PManager plays and stops; 0 until SetCurrentSANo.
	/// </summary>
	protected int ThisSANumber;

	/// <summary>
	/// True from WillPlaySA until OnTerminateSA or EndPlaying. Subclass coroutines poll it to stop,
	/// and CancelSA does nothing while it is false.
	/// </summary>
	protected bool isPlaying = false;

	/** SAが再生完了した際に、アクションパートを非再生状態にするコールバックを渡す **/
	protected System.Action<SsSprite> OnFinshed;
	/** 再生完了時に再生状態を停止に戻すアニメーションハンドラ (ssplayerを渡す) **/
	protected SsSprite FinishAnimationTarget;




	public void EndPlaying()
	{
		isPlaying = false;
	}

	public void Init(StageDemoMaster s, MovingChara c, AwakeSkillMaster.SAInfo sa)
	{
		theStage = s;
		theChara = c;
		this.SAInfo = sa;
		// A fresh workspace per Init, filled by the virtual PrepareSAWorkspace, so parameters
		// never carry over between inits.
		ppwSA = new PreProcessWorkspace ();
		// SAパラメータからppwSAを更新する
		this.PrepareSAWorkspace (this.ppwSA, this.SAInfo);
	}

	public void SetCurrentSANo(int currentSANo)
	{
		ThisSANumber = currentSANo;
	}

	public void SetOnFinish(System.Action<SsSprite> onFinished, SsSprite target)
	{
		FinishAnimationTarget = target;
		OnFinshed = onFinished;
	}

	protected virtual void PrepareSAWorkspace(PreProcessWorkspace ppw, AwakeSkillMaster.SAInfo info)
	{
	}

	public virtual void Reset() {}
	public virtual void OnFrame() {}
	public virtual void WillPlaySA() {
		// Set before beforePlaySA, so coroutines it starts see the SA as playing on their first
		// step.
		isPlaying = true;
		beforePlaySA ();
	}

	public virtual void beforePlaySA() {}

	public virtual void OnTerminateSA() {
		// isPlaying is cleared before cleanupSA, so running coroutines stop at their next check.
		EndPlaying ();
		cleanupSA ();
	}
	public virtual void cleanupSA() {}

	public virtual void OnBeatByAttack(EnemyScript es) {
		theChara.ForEachEventListeners ((MovingCharEvents e) => {
			e.OnBeatedBySpecialAction(theChara, es);
		});
	}

	public abstract int GetSAOrder {
		get;
	}

	// 特殊攻撃を受けた際に、敵からのダメージ判定をする
	protected virtual void CheckDamagedFromEnemyBeforeSA()
	{
		// Puts the character into its SA hit-test defence mode for this pass; ResetDefMode at the
		// end undoes it.
		theChara.SetSAHitTestDefMode ();

		theStage.ForEachEnemies ((EnemyScript es) => {
			if (LssProc.CombatHitTest(es, theChara))
			{
				CombatJudgement.CombatWorkspace ws = CombatJudgement.ProcessNormalAttack(theStage.GetLocalDocuments(), theChara, es, theStage);
				theStage.CreatePlayerDamageDigit(theChara, (int)ws.ResultDamageToChara);
				// Damage is floored before adding: 12.7 shows as 12 and adds 12. Each touching
				// enemy adds its own damage in the same frame.
				theChara.damaged += Mathf.Floor(ws.ResultDamageToChara);
				theChara.knockbackFlag = true;
				theChara.IsCanceledSpecial = true;
			}
		});

		theChara.ResetDefMode ();
	}

	// 特殊攻撃を受けた際に、弾からのダメージ判定をする
	protected virtual void CheckDamagedFromBulletBeforeSA()
	{
		theChara.SetSAHitTestDefMode ();

		theStage.ForEachBullets ((BulletBaseScript bs) => {
			if (LssProc.CombatHitTest(bs, theChara))
			{
				// Only bullets not breakable by normal attacks hurt the character, but every
				// touching bullet still gets its collision call below.
				if(!bs.IsBreakableByNormal())
				{
					// バリア破壊弾相当（壊せ）の場合のみ被弾とする
					CombatJudgement.CombatWorkspace ws = CombatJudgement.ProcessBulletDamage(theStage.GetLocalDocuments(), theStage, theChara, bs);
					theChara.damaged += Mathf.Floor(ws.ResultDamageToChara);
					theChara.knockbackFlag = true;
					theChara.IsCanceledSpecial = true;
				}
				// バリア破壊弾の場合は破壊処理のみ
				bs.CollidedWithMainChar(theChara, HSDCharaState.Neutral);
			}
			return true;
		});

		theChara.ResetDefMode ();
	}

	// 特殊攻撃を受けた際に、ノックバックが発生していたら中断する
	protected virtual bool CheckDamagedKnockBack()
	{
		// PostProcessDamageToEnemy also sets this flag when a hit enemy survives, and this class
		// never clears it. So the next frame that reaches this check cancels the SA.
		if(theChara.knockbackFlag)
		{
			CancelSAByDamaged ();
			return true;
		}
		return false;
	}

	protected virtual void CancelSAByDamaged()
	{
		// Needs SetOnFinish first, since a null callback throws here. The callback runs before the
		// attack sprite is paused and hidden.
		OnFinshed.Invoke(FinishAnimationTarget);

		LssProc.ReleaseOnfinished (theChara.AttackSprite);
		theChara.AttackSprite.Pause();
		theChara.AttackSprite.gameObject.SetActive( false );

		LssProc.ReleaseOnfinished( theChara.ThisSprite );
	}

	// 汎用的な強制SAキャンセルプロシージャ。必要に応じて派生クラスでオーバーライドして使用する
	public virtual void CancelSA()
	{
		// Ignored unless playing; unlike OnTerminateSA, it does not clear isPlaying.
		if (!isPlaying)
			return;
		
		OnFinshed.Invoke(FinishAnimationTarget);

		LssProc.ReleaseOnfinished (theChara.AttackSprite);
		theChara.AttackSprite.Pause();
		theChara.AttackSprite.gameObject.SetActive( false );

		LssProc.ReleaseOnfinished( theChara.ThisSprite );
	}

	/// SA固有の処理をするコードを除く、SAごとにほとんど共通した実装をする処理の関数化
	/// 派生クラスから呼び出して使う

	protected virtual void AttackToBullet()
	{
		theStage.ForEachBullets ((BulletBaseScript bs) => {
			if(!bs.IsBreakableBySA())
			{
				return;
			}

			// Here the character is the attacker, the reverse of the argument order in the damage
			// checks.
			if (LssProc.CombatHitTest(theChara, bs))
			{
				bs.OnHitBySpecialAttack ();
			}
		});
	}

	protected virtual void AttackToObjects()
	{
		theStage.ForEachStaticObjects ((StaticObjectScript so) => {
			if (LssProc.CombatHitTest(theChara, so))
			{
				so.OnHitBySpecialAttack();
			}
		});
	}

	protected virtual void PostProcessDamageToEnemy(EnemyScript es, CombatJudgement.CombatWorkspace ws)
	{
		es.RefreshHPGauge ();

		theStage.CreateEnemyDamageDigit (theChara, (int)ws.ResultDamageToEnemy, ws.WeakEffectPercent, ws.ResultIsCritical, ws.ResultIsWeakAttrKiller);

		// Survivors get a small hit effect and set knockbackFlag. Kills notify listeners, get the
		// large effect and kill particle, and add to SpecialBeatCount.
		if (es.IsLive) {
			theStage.CreateSmallHitEffect (es.gameObject);
			theChara.PManager.PlayHitEffect (es.gameObject.transform.position);
			theChara.knockbackFlag = true;
		} else {
			OnBeatByAttack(es);
			theStage.CreateHitEffect (es.gameObject);
			ParticleSystem k = theChara.PManager.PlayKillEffect (es);
			k.SetParent(theStage.SeaLevel);
			theChara.SpecialBeatCount += 1;
			// Once any aerial enemy is beaten, the flag stays true.
			theChara.aerialFlag = theChara.aerialFlag || es.IsAerial;
		}
	}

	protected virtual void PostProcessDamageToEnemyWithAttrEffect(EnemyScript es, CombatJudgement.CombatWorkspace ws)
	{
		this.PostProcessDamageToEnemy (es, ws);
		// Plays after the shared post-processing, at the enemy's position, using the attribute
		// chosen in the workspace.
		theChara.PManager.PlayAttrHitEffect (ws.AttrForEffect, es.gameObject.transform.position);
	}

}
