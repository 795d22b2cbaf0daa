/*
 * Scores combat for one character against enemies and bullets. It turns equipment passive
 * abilities, awakening skills, tactics effects and a caller-supplied PreProcessWorkspace into
 * damage dealt, damage taken and status effects. A static constructor fills id-keyed dispatch
 * tables. Each Process* entry point resets the shared CombatWorkspace, applies weapon, shield and
 * accessory abilities, rebuilds the AwakeSkillWorkspace, and then runs the attack, damaged or
 * bullet part. All state lives in static fields (cws, asw, mws, TheTacticsEffect), so every call
 * returns the same workspace object and the next call overwrites the previous result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CombatJudgement
{

    #region 戦法効果用ワークスペース定義
    /// <summary>
    /// Accumulator for tactics effects: each handler registered in TacticsEffectActions adds to one
    /// field, so several effects stack by summing. Units differ by field: the array and reduction
    /// fields are percent points, while the critical-damage and special-attack fields are fractions
    /// added to 1, matching how ProcessAttackPart, ProcessDamagedPart and ProcessSpecialAttack read
    /// them.
    /// </summary>
    public class TacticsEffectWorkSpace
    {
        public float BasicAttackBonus;
        public float BasicDefenseBonus;
        public float BasicCliticalDamageRatioBonus;
        public float BasicCliticalPercentBonus;
        public float SpecialAttackDamageRatio;
        public float SpecialAttackDamageRatioIfLance;
        public float CliticalPerCentRatioIfKnife;
        public float ReducePoisonTime;
        /// <summary>
        /// Five element slots in the order fire, water, wood, light, dark, as CalcAttrPercent reads
        /// them; each is added as percent points before the enemy's ratio for that element is
        /// applied.
        /// </summary>
        public float[] AttrDamagePercentBonus;
        /// <summary>
        /// CalcKillerPercent reads slots 0 to 3 under the enemy's dragon, magic, undead and flying
        /// flags, in that order.
        /// </summary>
        public float[] KillerDamagePercentBonus;
        public float DamageToEnemyIncreaseBonus;
        public float DamageToCharaReduceBonus;
        public float DamageToCharaReduceBonusByJustGuard;
        /// <summary>
        /// Keyed by the same cid values that changeChargeTimeOtherSAs uses. The handlers below
        /// insert fixed keys with Dictionary.Add, which throws if the key is already present. So
        /// each such handler can run only once between Init calls, and it cannot run after
        /// changeChargeTimeOtherSAs has stored the same key.
        /// </summary>
        public Dictionary<int, int> ChangeChargeTimeSecondSA;
        public Dictionary<int, int> ChangeChargeTimeThirdSA;
        public int ExpansionAmountOfEquip;
        /// <summary>
        /// The class has no constructor, so its collections are null until this runs; handlers must
        /// not be applied before it. It allocates new arrays and dictionaries rather than clearing
        /// the old ones, so a reference taken earlier keeps the old contents.
        /// </summary>
        public void Init()
        {
            this.BasicAttackBonus = 0;
            this.BasicCliticalDamageRatioBonus = 0;
            this.BasicDefenseBonus = 0;
            this.DamageToCharaReduceBonus = 0;
            this.DamageToEnemyIncreaseBonus = 0;
            this.SpecialAttackDamageRatio = 0;
            this.ReducePoisonTime = 0;
            this.SpecialAttackDamageRatioIfLance = 0;
            this.BasicCliticalPercentBonus = 0;
            this.CliticalPerCentRatioIfKnife = 0;
            this.DamageToCharaReduceBonusByJustGuard = 0;
            this.AttrDamagePercentBonus = new float[5];
            this.KillerDamagePercentBonus = new float[5];
            this.ChangeChargeTimeSecondSA = new Dictionary<int, int>();
            this.ChangeChargeTimeThirdSA = new Dictionary<int, int>();
            this.ExpansionAmountOfEquip = 0;
        }
    }
    /// <summary>
    /// The combat methods in this class read this field but never assign it:
    /// ProcessBulletDamagePart, CalcAttrPercent, CalcKillerPercent, ProcessAttackPart,
    /// ProcessDamagedPart and ProcessSpecialAttack. It must hold an initialized workspace before
    /// any of them run, or they dereference null.
    /// </summary>
    public static TacticsEffectWorkSpace TheTacticsEffect;
    /// <summary>
    /// Maps tactics id strings to the handler that adds that effect. Several ids share one handler;
    /// for example, bt_red_01_010 and bt_red_01_130 both add 3 to BasicAttackBonus.
    /// </summary>
    public static Dictionary<string, Action<TacticsEffectWorkSpace>> TacticsEffectActions;
    #endregion

    #region アウェイクスキル効果用ワークスペース定義
    /// <summary>
    /// Bundle handed to each awakening-skill handler, built fresh for every dispatched skill. es is
    /// null on the bullet paths, which is why the enemy-dependent handlers return early on null.
    /// </summary>
    public class AwakeSkillArguments
    {
        public AwakeSkillMaster.AwakeSkillLevelEntry skill;
        public MovingChara ch;
        public EnemyScript es;
        public HSDLocalDocuments doc;
        public StageDemoMaster stage;
    }
    /// <summary>
    /// Totals of awakening-skill effects for the current character. Ratio fields start at 1 and are
    /// multiplied or replaced by handlers, and percent fields start at 0 and are summed.
    /// TotalResultAttackRatioBonus starts at 1 but is summed, so two skills contributing 0.1 each
    /// give 1.2.
    /// </summary>
    public class AwakeSkillWorkspace
    {
        public float TotalResultAttackRatioBonus;       //チーム全員の攻撃力変動率
        public float TotalResultCriticalPercentBonus;   //クリ発生率変動
        public float ResultCriticalPercentBonusOnSA;    //SA時のクリ発生率変動
        public float TotalResultCriticalDamageRatioBonus;   //クリダメージ変動
        public float TotalResultDefencePercentBonus;    //チーム全員が被ダメージを軽減

        public float[] AttrPowerUpPercentBonus;       //属性攻撃強化
        public float PoisonRegPercentBonus;         //毒抵抗
        public float PoisonDamageValueBonus;        //毒攻撃実数値補正
        public float[] AttrDefencePercentBonus;       //属性防御強化
        public float PowerUpWithWeaponRatio;        //武器ごとの攻撃強化
        public float DefenceUpToDragonRatio;        //ドラゴン族に対して被ダメージ軽減
        public float DefenceUpToUndeadRatio;        //アンデッドに対して被ダメージ軽減
        public float SPAttackPowerUpInDanger;       //ピンチのときSA強化
        public float ShieldAllAttrDefenceUpPercentBonus;  //盾装備時全属性防御強化

        /// <summary>
        /// The arrays are allocated once here, and Init writes into them in place, so the array
        /// references stay the same for the life of the static instance.
        /// </summary>
        public AwakeSkillWorkspace()
        {
            this.AttrPowerUpPercentBonus = new float[5];
            this.AttrDefencePercentBonus = new float[] { 1, 1, 1, 1, 1 };
            this.PowerUpWithWeaponRatio = 1f;
        }

        /// <summary>
        /// Called at the start of every InitAndUpdateAwakeState. After it, AttrDefencePercentBonus
        /// holds 0 in every slot, and ProcessBulletDamagePart adds it to the resistance points.
        /// </summary>
        public void Init()
        {
            this.AttrPowerUpPercentBonus[0] = 0;
            this.AttrPowerUpPercentBonus[1] = 0;
            this.AttrPowerUpPercentBonus[2] = 0;
            this.AttrPowerUpPercentBonus[3] = 0;
            this.AttrPowerUpPercentBonus[4] = 0;
            this.AttrDefencePercentBonus[0] = 0;
            this.AttrDefencePercentBonus[1] = 0;
            this.AttrDefencePercentBonus[2] = 0;
            this.AttrDefencePercentBonus[3] = 0;
            this.AttrDefencePercentBonus[4] = 0;
            this.PowerUpWithWeaponRatio = 1;
            this.DefenceUpToDragonRatio = 1;
            this.DefenceUpToUndeadRatio = 1;
            this.SPAttackPowerUpInDanger = 1;
            this.ShieldAllAttrDefenceUpPercentBonus = 0;

            this.PoisonRegPercentBonus = 0;
            this.PoisonDamageValueBonus = 0;
            this.TotalResultCriticalPercentBonus = 0;
            this.ResultCriticalPercentBonusOnSA = 0;
            this.TotalResultCriticalDamageRatioBonus = 0;
            this.TotalResultAttackRatioBonus = 1;
            this.TotalResultDefencePercentBonus = 0;
        }
    }
    /// <summary>
    /// Key under which ProcessAwakeSkill32 stores a value on the character and
    /// ProcessAwakeSkillOnAttack23 reads it back with GetAwakeSkillParam, linking the two skills.
    /// </summary>
    const string sid32 = "剣闘士の業";
    /// <summary>
    /// AwakeSkills handlers run when the state is rebuilt. AwakeSkillsOnAttack handlers run later,
    /// inside each ProcessAttackPart, and add on top of that state without a reset.
    /// </summary>
    static Dictionary<int, Action<AwakeSkillArguments>> AwakeSkills;
    static Dictionary<int, Action<AwakeSkillArguments>> AwakeSkillsOnAttack;
    #endregion

    #region 戦闘計算用ワークスペース定義
    /// <summary>
    /// Scratch record for one scoring pass; the single static cws is what every Process* method
    /// fills and returns. Equipment abilities write the bonus fields and the scoring parts write
    /// the Result fields. Callers must read what they need before the next scoring call resets it
    /// through InitCombatWorkspace.
    /// </summary>
    public class CombatWorkspace
    {
        public HSActiveAttrType AttrForEffect;

        /// <summary>
        /// Reset to 0 by Init. ProcessAttackPart adds the element and killer totals, each truncated
        /// to int; for example, 42.7 and 10.2 give 52.
        /// </summary>
        public int WeakEffectPercent;                   //弱点にヒットしたときのエフェクト強度
        /// <summary>
        /// Starts at 1 and is multiplied by shield and accessory abilities; for example, 10 and 20
        /// give 1.1 x 1.2 = 1.32. ProcessDamagedPart passes it to doc.GetCurrentDefence.
        /// </summary>
        public float ShieldDefenceRatio;                //盾所持時の被ダメージ耐性
        public float CalibCriticalPercent;              //クリティカル発生率補正
        public float CriticalDamageRatioBonus;          //クリティカルダメージ%補正
        /// <summary>
        /// Assigned rather than multiplied by ProcessShieldAbility55To59, so if several such shield
        /// skills are present only the last one processed counts.
        /// </summary>
        public float PushAmplifier;                     //プッシュ変動

        /// <summary>
        /// Both this field and WeaponStrengthRatio start at 1 and are multiplied by abilities.
        /// ProcessAttackPart then multiplies them with the frenzy ratio and the awakening attack
        /// ratio to form the argument of doc.GetCurrentAttack.
        /// </summary>
        public float WeaponTypeStrengthModifier;        //武器種別基本攻撃力補正
        public float WeaponStrengthRatio;               //武器攻撃力

        public float[] AttrRegistPercentBonus;          //属性耐性%補正
        /// <summary>
        /// Slot 0 is the poison chance, slot 2 the stun chance and slot 3 the seal chance, in
        /// percent, matching the rolls in ProcessAttackPart. A chance of 30 succeeds when Next(100)
        /// comes out below 30.
        /// </summary>
        public float[] DealBadStatusResultPercent;      //確率毒、確率減退、確率スタンの発生率
        public float DealPoisonTotalDamagePerSec;       //敵に付与する毒攻撃の実数値
        public float[] RegisterBadStatusPercentBonus;   //状態異常付与を抵抗する

        public float[] AttrDamagePercentBonus;          //属性攻撃時ダメージ補正
        public float[] KillerDamagePercentBonus;        //種族キラー補正

        /// <summary>
        /// Subtracted from the enemy's WorkGuard before the result is clamped to 0..100.
        /// </summary>
        public int IgnoreGuardPercentBonus;             //ガード破壊補正
        public float SPDamageModifier;                  //SPダメージ上昇補正
        public bool GainFrenzyFlag;                     //狂戦士の報酬獲得
        public float FrenzyInfoGain;                    //狂戦士の報酬獲得倍率
        public float FrenzyInfoMax;                     //狂戦士の報酬獲得上限

        /// <summary>
        /// ProcessDamagedPart zeroes taken damage at or below this value. That damage has already
        /// been raised to at least 1, so the default of 0 never zeroes anything.
        /// </summary>
        public int DamageThreshold;                     //敵の攻撃が一定以下のとき無効

        /// <summary>
        /// When set, ProcessBulletDamagePart skips all elemental bullet damage, leaving
        /// ResultDamageToChara at the 0 written by Init.
        /// </summary>
        public bool AttrIgnoreFlag;                     //敵の攻撃が防御属性なら無効

        public float ResultDamageToEnemy;                       //敵に与えたダメージ実数値
        public float ResultDamageToChara;                       //自分に与えたダメージ実数値
        public bool ResultIsCritical;                           //クリティカル発生？
        public bool ResultIsWeakAttrKiller;                     //属性特攻発生？
        public float DamageToCharaReduceBonus;                  //自分に与ダメージ発生率補正
        /// <summary>
        /// These three bonuses are percent points: reduce bonuses are subtracted from 100 and
        /// increase bonuses added to 100 before scaling the damage. For example, an increase of 20
        /// turns 100 damage into 120.
        /// </summary>
        public float DamageToEnemyIncreaseBonus;                //敵に与ダメージ発生率補正
        public float DamageToCharaIncreaseBonus;                //自分に与ダメージ発生率補正
        public bool JustGuardedOnceBefore;

        /// <summary>
        /// Set together with a higher DamageToCharaIncreaseBonus by shields 504 and 505. When set,
        /// the stun or poison roll in the damaged and bullet parts is not made at all.
        /// </summary>
        public bool SkipStun;                           //スタン付与しない
        public bool SkipPoison;                         //毒付与しない

        public AwakeSkillWorkspace asw;                 //アウェイクスキルWS

        /// <summary>
        /// The arrays are allocated once here and Init overwrites their slots in place, so their
        /// references stay stable.
        /// </summary>
        public CombatWorkspace()
        {
            this.AttrRegistPercentBonus = new float[5];
            this.AttrDamagePercentBonus = new float[5];
            this.KillerDamagePercentBonus = new float[9];
            this.RegisterBadStatusPercentBonus = new float[3];
            this.DealBadStatusResultPercent = new float[4];
        }

        /// <summary>
        /// Puts the bonuses back to neutral values (1 for multiplied ratios, 0 for summed ones) and
        /// clears the results. It does not touch asw, which InitCombatWorkspace reattaches.
        /// </summary>
        public void Init()
        {
            this.AttrForEffect = HSActiveAttrType.None;
            this.WeakEffectPercent = 0;
            this.CalibCriticalPercent = 0;
            this.CriticalDamageRatioBonus = 0;
            this.PushAmplifier = 1;
            this.WeaponTypeStrengthModifier = 1.0f;
            this.WeaponStrengthRatio = 1.0f;
            this.AttrRegistPercentBonus[0] = 0;
            this.AttrRegistPercentBonus[1] = 0;
            this.AttrRegistPercentBonus[2] = 0;
            this.AttrRegistPercentBonus[3] = 0;
            this.AttrRegistPercentBonus[4] = 0;
            this.AttrDamagePercentBonus[0] = 0;
            this.AttrDamagePercentBonus[1] = 0;
            this.AttrDamagePercentBonus[2] = 0;
            this.AttrDamagePercentBonus[3] = 0;
            this.AttrDamagePercentBonus[4] = 0;
            this.KillerDamagePercentBonus[0] = 0;
            this.KillerDamagePercentBonus[1] = 0;
            this.KillerDamagePercentBonus[2] = 0;
            this.KillerDamagePercentBonus[3] = 0;
            this.KillerDamagePercentBonus[4] = 0;
            this.RegisterBadStatusPercentBonus[0] = 0;
            this.RegisterBadStatusPercentBonus[1] = 0;
            this.RegisterBadStatusPercentBonus[2] = 0;
            this.DealBadStatusResultPercent[0] = 0;
            this.DealBadStatusResultPercent[1] = 0;
            this.DealBadStatusResultPercent[2] = 0;
            this.DealBadStatusResultPercent[3] = 0;
            this.DealPoisonTotalDamagePerSec = 0;
            this.ShieldDefenceRatio = 1.0f;
            this.SPDamageModifier = 1.0f;
            this.IgnoreGuardPercentBonus = 0;
            this.GainFrenzyFlag = false;
            this.DamageThreshold = 0;
            this.AttrIgnoreFlag = false;
            this.FrenzyInfoGain = 0.0f;
            this.FrenzyInfoMax = 1.0f;
            this.ResultDamageToEnemy = 0;
            this.ResultDamageToChara = 0;
            this.ResultIsCritical = false;
            this.ResultIsWeakAttrKiller = false;
            this.DamageToCharaReduceBonus = 0;
            this.DamageToEnemyIncreaseBonus = 0;
            this.DamageToCharaIncreaseBonus = 0;
            this.SkipStun = false;
            this.SkipPoison = false;
        }
    }
    #endregion

    #region 移動量計算用ワークスペース定義
    /// <summary>
    /// Holds the movement multiplier built by CheckMovingPassiveSkills; 1 means unchanged.
    /// </summary>
    public class MovingWorkspace
    {
        public float MovingModifier;

        public void Init()
        {
            this.MovingModifier = 1;
        }
    }
    #endregion

    /// <summary>
    /// Dispatch tables keyed by PassiveSkillId. The process* dispatchers ignore ids that are not
    /// present, so an empty or placeholder skill has no effect.
    /// </summary>
    static Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, EnemyScript, CombatWorkspace>> WeaponAbilities;
    static Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, CombatWorkspace>> ShieldAbilities;
    static Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, EnemyScript, CombatWorkspace>> AccessoryAbilities;
    static Dictionary<int, Action<HSDItemPassiveSkill, MovingWorkspace>> AccessoryAbilitiesForMove;

    /// <summary>
    /// The three shared workspaces. Their single instances are reset and refilled on each scoring
    /// call and returned to callers.
    /// </summary>
    static CombatWorkspace cws;
    static AwakeSkillWorkspace asw;
    static MovingWorkspace mws;
    /// <summary>
    /// Runs once, before the class is first used, and fills every dispatch table. Most equipment
    /// ids come in blocks of five (for example weapon 20 to 24) that share one handler reading its
    /// strength from ParameterF1, so the tiers differ only in data.
    /// </summary>
    static CombatJudgement()
    {
        cws = new CombatWorkspace();
        asw = new AwakeSkillWorkspace();
        mws = new MovingWorkspace();

#region アウェイクスキル登録
        AwakeSkills = new Dictionary<int, Action<AwakeSkillArguments>>();
        AwakeSkills[3] = ProcessAwakeSkill3;
        // Several awakening ids reuse one handler; for example, 5, 67 and 76 all run
        // ProcessAwakeSkill5 and behave identically.
        AwakeSkills[5] = ProcessAwakeSkill5; AwakeSkills[67] = ProcessAwakeSkill5; AwakeSkills[76] = ProcessAwakeSkill5;
        AwakeSkills[7] = ProcessAwakeSkill7; AwakeSkills[28] = ProcessAwakeSkill7;
        AwakeSkills[8] = ProcessAwakeSkill8; AwakeSkills[20] = ProcessAwakeSkill8;
        AwakeSkills[11] = ProcessAwakeSkill11; AwakeSkills[36] = ProcessAwakeSkill11;
        AwakeSkills[12] = ProcessAwakeSkill12;
        AwakeSkills[13] = ProcessAwakeSkill13; AwakeSkills[59] = ProcessAwakeSkill13; AwakeSkills[83] = ProcessAwakeSkill13;
        AwakeSkills[15] = ProcessAwakeSkill15;
        AwakeSkills[16] = ProcessAwakeSkill16;
        AwakeSkills[19] = ProcessAwakeSkill19; AwakeSkills[75] = ProcessAwakeSkill19;
        AwakeSkills[24] = ProcessAwakeSkill24;
        AwakeSkills[27] = ProcessAwakeSkill27; AwakeSkills[69] = ProcessAwakeSkill27;
        AwakeSkills[32] = ProcessAwakeSkill32;
        AwakeSkills[37] = ProcessAwakeSkill37; AwakeSkills[61] = ProcessAwakeSkill37; AwakeSkills[87] = ProcessAwakeSkill37;
        AwakeSkills[39] = ProcessAwakeSkill39;
        AwakeSkills[79] = ProcessAwakeSkill79;
        AwakeSkills[40] = ProcessAwakeSkill40; AwakeSkills[64] = ProcessAwakeSkill40;
        AwakeSkills[47] = ProcessAwakeSkill47;
        AwakeSkills[48] = ProcessAwakeSkill48;
        AwakeSkills[51] = ProcessAwakeSkill51;
        AwakeSkills[52] = ProcessAwakeSkill52; AwakeSkills[77] = ProcessAwakeSkill52;
        AwakeSkills[56] = ProcessAwakeSkill56;
        AwakeSkills[63] = ProcessAwakeSkill63; AwakeSkills[84] = ProcessAwakeSkill63;
        AwakeSkills[72] = ProcessAwakeSkill72;
        AwakeSkills[88] = ProcessAwakeSkill88;
        AwakeSkills[90] = ProcessAwakeSkill90;
        AwakeSkills[95] = ProcessAwakeSkill95;
        AwakeSkills[96] = ProcessAwakeSkill96;

        // Only ids 23 and 80 react at attack time; both depend on the just-guard flag.
        AwakeSkillsOnAttack = new Dictionary<int, Action<AwakeSkillArguments>>();
        AwakeSkillsOnAttack[23] = ProcessAwakeSkillOnAttack23;
        AwakeSkillsOnAttack[80] = ProcessAwakeSkillOnAttack80;
#endregion
#region 武器アビ登録
        WeaponAbilities = new Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, EnemyScript, CombatWorkspace>>();

        // Weapon ids 5 to 19 are not registered, so weapon skills with those ids do nothing here.
        for (int i = 0; i <= 4; ++i) { WeaponAbilities[i] = ProcessWeaponAbility0To4; }
        for (int i = 20; i <= 24; ++i) { WeaponAbilities[i] = ProcessWeaponAbility20To24; }
        for (int i = 25; i <= 29; ++i) { WeaponAbilities[i] = ProcessWeaponAbility25To29; }
        for (int i = 30; i <= 34; ++i) { WeaponAbilities[i] = ProcessWeaponAbility30To34; }
        for (int i = 35; i <= 39; ++i) { WeaponAbilities[i] = ProcessWeaponAbility35To39; }
        for (int i = 40; i <= 44; ++i) { WeaponAbilities[i] = ProcessWeaponAbility40To44; }
        for (int i = 45; i <= 49; ++i) { WeaponAbilities[i] = ProcessWeaponAbility45To49; }
        for (int i = 50; i <= 54; ++i) { WeaponAbilities[i] = ProcessWeaponAbility50To54; }
        for (int i = 55; i <= 59; ++i) { WeaponAbilities[i] = ProcessWeaponAbility55To59; }
        // Ids 60 to 79 form one block of twenty ids that are all handled alike.
        for (int i = 60; i <= 79; ++i) { WeaponAbilities[i] = ProcessWeaponAbility60To79; }

        for (int i = 80; i <= 84; ++i) { WeaponAbilities[i] = ProcessWeaponAbility80To84; }
        for (int i = 85; i <= 89; ++i) { WeaponAbilities[i] = ProcessWeaponAbility85To89; }
        for (int i = 90; i <= 94; ++i) { WeaponAbilities[i] = ProcessWeaponAbility90To94; }
        for (int i = 95; i <= 99; ++i) { WeaponAbilities[i] = ProcessWeaponAbility95To99; }
        for (int i = 100; i <= 104; ++i) { WeaponAbilities[i] = ProcessWeaponAbility100To104; }
        for (int i = 105; i <= 109; ++i) { WeaponAbilities[i] = ProcessWeaponAbility105To109; }
        for (int i = 110; i <= 114; ++i) { WeaponAbilities[i] = ProcessWeaponAbility110To114; }
        for (int i = 115; i <= 119; ++i) { WeaponAbilities[i] = ProcessWeaponAbility115To119; }

        for (int i = 500; i <= 504; ++i) { WeaponAbilities[i] = ProcessWeaponAbility500To504; }
        for (int i = 505; i <= 509; ++i) { WeaponAbilities[i] = ProcessWeaponAbility505To509; }

#endregion
#region 盾アビ登録
        ShieldAbilities = new Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, CombatWorkspace>>();
        // Shield ids start at 15; ids 0 to 14 have no shield handler.
        for (int i = 15; i <= 19; ++i) { ShieldAbilities[i] = ProcessShieldAbility15To19; }
        for (int i = 20; i <= 24; ++i) { ShieldAbilities[i] = ProcessShieldAbility20To24; }
        for (int i = 25; i <= 29; ++i) { ShieldAbilities[i] = ProcessShieldAbility25To29; }
        for (int i = 30; i <= 34; ++i) { ShieldAbilities[i] = ProcessShieldAbility30To34; }
        for (int i = 35; i <= 39; ++i) { ShieldAbilities[i] = ProcessShieldAbility35To39; }
        for (int i = 40; i <= 44; ++i) { ShieldAbilities[i] = ProcessShieldAbility40To44; }
        for (int i = 45; i <= 49; ++i) { ShieldAbilities[i] = ProcessShieldAbility45To49; }
        for (int i = 50; i <= 54; ++i) { ShieldAbilities[i] = ProcessShieldAbility50To54; }
        for (int i = 55; i <= 59; ++i) { ShieldAbilities[i] = ProcessShieldAbility55To59; }
        for (int i = 60; i <= 64; ++i) { ShieldAbilities[i] = ProcessShieldAbility60To64; }

        ShieldAbilities[502] = ProcessShieldAbility502;
        ShieldAbilities[504] = ProcessShieldAbility504;
        ShieldAbilities[505] = ProcessShieldAbility505;
        for (int i = 506; i <= 510; ++i) { ShieldAbilities[i] = ProcessShieldAbility506To510; }
#endregion
#region アクセサリアビ登録
        AccessoryAbilities = new Dictionary<int, Action<HSDItemPassiveSkill, MovingChara, EnemyScript, CombatWorkspace>>();
        for (int i = 0; i <= 4; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility0To4; }
        for (int i = 5; i <= 9; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility5To9; }
        for (int i = 10; i <= 14; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility10To14; }
        for (int i = 15; i <= 19; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility15To19; }
        // Ids 35 to 54 form a twenty-id block sharing one handler.
        for (int i = 35; i <= 54; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility35To54; }
        for (int i = 55; i <= 59; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility55To59; }
        for (int i = 60; i <= 64; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility60To64; }
        for (int i = 65; i <= 69; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility65To69; }
        for (int i = 70; i <= 74; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility70To74; }
        for (int i = 85; i <= 89; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility85To89; }
        for (int i = 90; i <= 94; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility90To94; }
        for (int i = 95; i <= 99; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility95To99; }
        for (int i = 100; i <= 104; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility100To104; }
        for (int i = 105; i <= 109; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility105To109; }
        for (int i = 110; i <= 114; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility110To114; }
        for (int i = 115; i <= 119; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility115To119; }
        for (int i = 120; i <= 124; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility120To124; }
        for (int i = 125; i <= 129; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility125To129; }

        AccessoryAbilities[133] = ProcessAccessoryAbility133;
        AccessoryAbilities[134] = ProcessAccessoryAbility134;
        AccessoryAbilities[135] = ProcessAccessoryAbility135;
        AccessoryAbilities[136] = ProcessAccessoryAbility136;
        AccessoryAbilities[137] = ProcessAccessoryAbility137;

        AccessoryAbilities[506] = ProcessAccessoryAbility506;
        AccessoryAbilities[507] = ProcessAccessoryAbility507;
        AccessoryAbilities[508] = ProcessAccessoryAbility508;
        for (int i = 509; i <= 513; ++i) { AccessoryAbilities[i] = ProcessAccessoryAbility509To513; }
#endregion
#region 移動アクセサリアビ登録
        // Movement abilities have their own table and workspace because CheckMovingPassiveSkills
        // runs separately from combat scoring.
        AccessoryAbilitiesForMove = new Dictionary<int, Action<HSDItemPassiveSkill, MovingWorkspace>>();
        for (int i = 80; i <= 84; ++i) { AccessoryAbilitiesForMove[i] = ProcessAccessoryAbilityForMove80To84; }
#endregion
#region 戦法効果登録
        // The numeric tail of an id and the handler name do not always match; for example,
        // bt_red_01_020 runs red020In010 but bt_red_01_110 runs red040In010. This table is the
        // only place that decides which effect an id gets.
        TacticsEffectActions = new Dictionary<string, Action<TacticsEffectWorkSpace>>();
        TacticsEffectActions["bt_red_00_010"] = red000In010;
        TacticsEffectActions["bt_red_00_020"] = red000In020;
        TacticsEffectActions["bt_red_00_030"] = red000In030;
        TacticsEffectActions["bt_red_01_010"] = red010In010;
        TacticsEffectActions["bt_red_01_130"] = red010In010;
        TacticsEffectActions["bt_red_01_020"] = red020In010;
        TacticsEffectActions["bt_red_01_040"] = red040In010;
        TacticsEffectActions["bt_red_01_110"] = red040In010;
        TacticsEffectActions["bt_red_01_050"] = red050In010;
        TacticsEffectActions["bt_red_01_090"] = red050In010;
        TacticsEffectActions["bt_red_01_070"] = red070In010;
        TacticsEffectActions["bt_red_01_140"] = red070In010;
        TacticsEffectActions["bt_red_01_080"] = red080In010;
        TacticsEffectActions["bt_red_01_120"] = red080In010;
        TacticsEffectActions["bt_red_01_100"] = red100In010;
        TacticsEffectActions["bt_red_01_150"] = red150In010;
        TacticsEffectActions["bt_red_01_060"] = red060In010;

        TacticsEffectActions["bt_yellow_01_010"] = yellow010In010;
        TacticsEffectActions["bt_yellow_01_020"] = yellow020In010;
        TacticsEffectActions["bt_yellow_01_030"] = yellow030In010;
        TacticsEffectActions["bt_yellow_01_040"] = yellow040In010;
        TacticsEffectActions["bt_yellow_01_050"] = yellow050In010;
        TacticsEffectActions["bt_yellow_01_060"] = yellow060In010;
        TacticsEffectActions["bt_yellow_01_090"] = yellow060In010;
        TacticsEffectActions["bt_yellow_01_140"] = yellow060In010;
        TacticsEffectActions["bt_yellow_01_070"] = yellow070In010;
        TacticsEffectActions["bt_yellow_01_080"] = yellow080In010;
        TacticsEffectActions["bt_yellow_01_120"] = yellow120In010;
        TacticsEffectActions["bt_yellow_01_100"] = yellow100In010;
        TacticsEffectActions["bt_yellow_01_150"] = yellow150In010;

        TacticsEffectActions["bt_blue_01_010"] = blue010In010;
        TacticsEffectActions["bt_blue_01_020"] = blue020In010;
        TacticsEffectActions["bt_blue_01_030"] = blue030In010;
        TacticsEffectActions["bt_blue_01_040"] = blue040In010;
        TacticsEffectActions["bt_blue_01_070"] = blue070In010;
        TacticsEffectActions["bt_blue_01_080"] = blue080In010;
        TacticsEffectActions["bt_blue_01_110"] = blue110In010;
        TacticsEffectActions["bt_blue_01_120"] = blue120In010;
        TacticsEffectActions["bt_blue_01_090"] = blue090In010;
        TacticsEffectActions["bt_blue_01_140"] = blue140In010;
        TacticsEffectActions["bt_blue_01_100"] = blue100In010;
        TacticsEffectActions["bt_blue_01_150"] = blue150In010;
        TacticsEffectActions["bt_blue_01_060"] = blue060In010;
#endregion
    }

#region 個別戦法効果実装 赤0
    /// <summary>
    /// Each tactics handler adds a fixed amount to one field of the workspace, so applying the same
    /// handler twice doubles its effect.
    /// </summary>
    private static void red000In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicAttackBonus += 3;
    }
    private static void red000In020(TacticsEffectWorkSpace tews)
    {
        tews.BasicDefenseBonus += 3;
    }
    private static void red000In030(TacticsEffectWorkSpace tews)
    {
        tews.BasicCliticalDamageRatioBonus += 0.02f;
    }
#endregion
#region 個別戦法効果実装 赤1
    private static void red010In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicAttackBonus += 3;
    }
    private static void red020In010(TacticsEffectWorkSpace tews)
    {
        // Adds a quarter of the 0.02 that red000In030 and red050In010 add to the same
        // critical-damage field.
        tews.BasicCliticalDamageRatioBonus += 0.005f;
    }
    private static void red040In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicDefenseBonus += 3;
    }
    private static void red050In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicCliticalDamageRatioBonus += 0.02f;
    }
    private static void red070In010(TacticsEffectWorkSpace tews)
    {
        tews.SpecialAttackDamageRatio += 0.02f;
    }
    private static void red080In010(TacticsEffectWorkSpace tews)
    {
        // The summed total is passed to ch.SetPoison by the damaged and bullet parts.
        tews.ReducePoisonTime += 5;
    }
    private static void red060In010(TacticsEffectWorkSpace tews)
    {
        tews.ExpansionAmountOfEquip += 5;
    }
    private static void red100In010(TacticsEffectWorkSpace tews)
    {
        // Dictionary.Add throws if key 1 is already present. This handler therefore cannot run
        // twice, or after another insert of key 1 into ChangeChargeTimeSecondSA, without an Init
        // in between.
        tews.ChangeChargeTimeSecondSA.Add(1, 30);
    }
    private static void red150In010(TacticsEffectWorkSpace tews)
    {
        tews.ChangeChargeTimeThirdSA.Add(1, 90);
    }
#endregion
#region 個別戦法効果実装 黄1
    private static void yellow010In010(TacticsEffectWorkSpace tews)
    {
        // Slot 0 is the fire slot read by CalcAttrPercent; 3 points raise the fire term by 3 times
        // the enemy's FireRatio.
        tews.AttrDamagePercentBonus[0] += 3;
    }
    private static void yellow020In010(TacticsEffectWorkSpace tews)
    {
        tews.AttrDamagePercentBonus[1] += 3;
    }
    private static void yellow030In010(TacticsEffectWorkSpace tews)
    {
        tews.AttrDamagePercentBonus[2] += 3;
    }
    private static void yellow040In010(TacticsEffectWorkSpace tews)
    {
        tews.AttrDamagePercentBonus[3] += 3;
    }
    private static void yellow050In010(TacticsEffectWorkSpace tews)
    {
        tews.AttrDamagePercentBonus[4] += 3;
    }
    private static void yellow060In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicAttackBonus += 3;
    }
    private static void yellow070In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicDefenseBonus += 3;
    }
    private static void yellow080In010(TacticsEffectWorkSpace tews)
    {
        tews.DamageToCharaReduceBonusByJustGuard += 3;
    }
    private static void yellow120In010(TacticsEffectWorkSpace tews)
    {
        tews.SpecialAttackDamageRatioIfLance += 0.03f;
    }
    private static void yellow100In010(TacticsEffectWorkSpace tews)
    {
        tews.ChangeChargeTimeSecondSA.Add(2, 30);
    }
    private static void yellow150In010(TacticsEffectWorkSpace tews)
    {
        tews.ChangeChargeTimeThirdSA.Add(2, 90);
    }
#endregion
#region 個別戦法効果実装 青
    private static void blue010In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicAttackBonus += 3;
    }
    private static void blue020In010(TacticsEffectWorkSpace tews)
    {
        tews.BasicCliticalDamageRatioBonus += 0.02f;
    }
    private static void blue030In010(TacticsEffectWorkSpace tews)
    {
        tews.SpecialAttackDamageRatio += 0.02f;
    }
    private static void blue040In010(TacticsEffectWorkSpace tews)
    {
        // Half a percent point added directly into the critical-chance sum in ProcessAttackPart.
        tews.BasicCliticalPercentBonus += 0.5f;
    }
    private static void blue070In010(TacticsEffectWorkSpace tews)
    {
        tews.KillerDamagePercentBonus[0] += 3;
    }
    private static void blue080In010(TacticsEffectWorkSpace tews)
    {
        tews.KillerDamagePercentBonus[1] += 3;
    }
    private static void blue110In010(TacticsEffectWorkSpace tews)
    {
        tews.KillerDamagePercentBonus[2] += 3;
    }
    private static void blue120In010(TacticsEffectWorkSpace tews)
    {
        tews.KillerDamagePercentBonus[3] += 3;
    }
    private static void blue090In010(TacticsEffectWorkSpace tews)
    {
        tews.DamageToCharaReduceBonusByJustGuard += 3;
    }
    private static void blue140In010(TacticsEffectWorkSpace tews)
    {
        // Adds one percent point of critical chance, which ProcessAttackPart applies only when the
        // equipped weapon's item class is knife.
        tews.CliticalPerCentRatioIfKnife++;
    }
    private static void blue060In010(TacticsEffectWorkSpace tews)
    {
        tews.ExpansionAmountOfEquip += 5;
    }
    private static void blue100In010(TacticsEffectWorkSpace tews)
    {
        tews.ChangeChargeTimeSecondSA.Add(6, 30);
    }
    private static void blue150In010(TacticsEffectWorkSpace tews)
    {
        tews.ChangeChargeTimeThirdSA.Add(6, 90);
    }
#endregion

    /// <summary>
    /// Reads a character id, a slot number and a charge time from the fourth to sixth
    /// underscore-separated fields of tacticsId and records them through changeChargeTimeOtherSAs.
    /// For example, a value shaped like a_b_c_7_2_45 gives cid 7, slot 2 and time 45. Null ids and
    /// ids with fewer than six fields change nothing; this includes the four-field keys used in
    /// TacticsEffectActions.
    /// </summary>
    public static void AddBuffToTacticsEffectOtherActions(TacticsEffectWorkSpace tews, string tacticsId)
    {
        if (tacticsId == null) return;
        String[] res = tacticsId.Split('_');
        if (res.Length < 6) return;

        int charId = res[3].ToInt32();
        int i = res[4].ToInt32();
        int chargeTime = res[5].ToInt32();

        changeChargeTimeOtherSAs(tews, charId, i, chargeTime);
    }

    /// <summary>
    /// 他キャラとのSA発動時間を書き換える戦法効果
    /// </summary>
    static private void changeChargeTimeOtherSAs(TacticsEffectWorkSpace tews, int cid, int i, int chargeTime)
    {
        // Only slots 2 and 3 are handled; any other slot number is ignored. For a cid already
        // present, the smaller charge time wins: a stored 60 with a new 45 becomes 45, while a new
        // 90 leaves 60.
        if (i == 2)
        {
            if (tews.ChangeChargeTimeSecondSA.ContainsKey(cid))
            {
                int firstValue = tews.ChangeChargeTimeSecondSA[cid];
                if (firstValue > chargeTime)
                    tews.ChangeChargeTimeSecondSA[cid] = chargeTime;
            }
            else
                tews.ChangeChargeTimeSecondSA.Add(cid, chargeTime);
        }
        else if (i == 3)
        {
            if (tews.ChangeChargeTimeThirdSA.ContainsKey(cid))
            {
                int firstValue = tews.ChangeChargeTimeThirdSA[cid];
                if (firstValue > chargeTime)
                    tews.ChangeChargeTimeThirdSA[cid] = chargeTime;
            }
            else
                tews.ChangeChargeTimeThirdSA.Add(cid, chargeTime);
        }
    }

    #region アウェイクスキル計算
    /// <summary>
    /// アウェイクスキルの効果を審査する
    /// </summary>
    public static AwakeSkillWorkspace InitAndUpdateAwakeState(
        HSDLocalDocuments doc,
        MovingChara ch,
        EnemyScript es,
        StageDemoMaster stage)
    {
        // Fetches the awakening skills unlocked for the current character id and level from doc.
        // Null entries and skills with no registered handler are skipped.
        AwakeSkillMaster.AwakeSkillLevelEntries skills = doc.GetAvailableAwakeEntires(doc.CurrentCharId, doc.CurrentLevel);

        // Clearing asw here is what keeps bonuses from stacking across hits. cws is not cleared
        // here, which is why the entry points call InitCombatWorkspace separately.
        asw.Init();
        foreach (var skill in skills.Entries)
        {
            if (skill != null)
                ProcessAwakeSkillParameter(skill, ch, es, doc, stage);
        }
        return asw;
    }

    public static AwakeSkillWorkspace UpdateAwakeStateOnAttack(
        HSDLocalDocuments doc,
        MovingChara ch,
        EnemyScript es,
        StageDemoMaster stage)
    {
        // Runs only the attack-time handlers and does not clear asw, so their bonuses stack on the
        // state InitAndUpdateAwakeState built for the same hit. Calling this twice for one hit
        // would add them twice.
        AwakeSkillMaster.AwakeSkillLevelEntries skills = doc.GetAvailableAwakeEntires(doc.CurrentCharId, doc.CurrentLevel);

        foreach (var skill in skills.Entries)
        {
            if (skill != null)
                processAwakeSkillParametersOnAttack(skill, ch, es, doc, stage);
        }
        return asw;
    }

    private static void ProcessAwakeSkillParameter(AwakeSkillMaster.AwakeSkillLevelEntry skill, MovingChara ch, EnemyScript es, HSDLocalDocuments doc, StageDemoMaster stage)
    {
        // Ids without a handler return before anything is allocated; otherwise a fresh argument
        // object carries the context to the handler.
        int aid = skill.AwakeSkillId;

        if (!AwakeSkills.ContainsKey(aid)) return;

        AwakeSkillArguments args = new AwakeSkillArguments();
        args.skill = skill;
        args.ch = ch;
        args.es = es;
        args.doc = doc;
        args.stage = stage;

        AwakeSkills[aid](args);
    }

    private static void ProcessAwakeSkill3(AwakeSkillArguments args)
    {
        // Slot 3 is light: the first parameter raises light attack percent and the second adds
        // light resistance points used in ProcessBulletDamagePart.
        asw.AttrPowerUpPercentBonus[3] += args.skill.PreparedParametersFMinus100[0];
        asw.AttrDefencePercentBonus[3] += args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill5(AwakeSkillArguments args)
    {
        // Looks up the item class of Equips[0] through BCEquipCache and ItemsMaster. A sword
        // multiplies the weapon ratio, so several such skills compound; for example, 1.1 and 1.2
        // give 1.32.
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "sword")
            asw.PowerUpWithWeaponRatio *= args.skill.PreparedParametersFRatio[0];
    }
    private static void ProcessAwakeSkill7(AwakeSkillArguments args)
    {
        // Counts the enemies on screen at the moment the state is rebuilt. Five or more add
        // damage-reduction points that ProcessDamagedPart and ProcessBulletDamagePart apply.
        if (args.stage.GetEnemiesInScreen() >= 5)
            asw.TotalResultDefencePercentBonus += args.skill.PreparedParametersFMinus100[0];
    }
    private static void ProcessAwakeSkill8(AwakeSkillArguments args)
    {
        // es is null on the bullet paths, so race-based skills never apply to bullet hits.
        if (args.es == null) return;
        if (args.es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Human))
        {
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
            asw.TotalResultCriticalPercentBonus += args.skill.PreparedParametersFMinus100[1];
        }
    }
    private static void ProcessAwakeSkill11(AwakeSkillArguments args)
    {
        asw.AttrPowerUpPercentBonus[0] += args.skill.PreparedParametersFMinus100[0];
        asw.AttrDefencePercentBonus[0] += args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill12(AwakeSkillArguments args)
    {
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "lance")
            asw.PowerUpWithWeaponRatio *= args.skill.PreparedParametersFRatio[0];
    }
    private static void ProcessAwakeSkill13(AwakeSkillArguments args)
    {
        // Checked at rebuild time, so the reduction reflects whether the character is guarding
        // when the hit is scored.
        if (args.ch.GetIsGuarding())
            asw.TotalResultDefencePercentBonus += args.skill.PreparedParametersFMinus100[0];
    }
    private static void ProcessAwakeSkill15(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Undead))
            asw.TotalResultDefencePercentBonus += args.skill.PreparedParametersFMinus100[0];
    }
    private static void ProcessAwakeSkill16(AwakeSkillArguments args)
    {
        // Reads only the first active attribute of the weapon; fire in that slot raises the summed
        // attack ratio.
        if (args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].ActiveAttrs[0].AttrType == HSActiveAttrType.AttackFire)
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill19(AwakeSkillArguments args)
    {
        asw.AttrPowerUpPercentBonus[4] += args.skill.PreparedParametersFMinus100[0];
        asw.AttrDefencePercentBonus[4] += args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill24(AwakeSkillArguments args)
    {
        // Compares elapsed stage time in seconds with the first parameter, inclusive. For example,
        // a limit of 60 keeps the bonus through the first 60 seconds.
        if (args.stage.TimeWatch.ElapsedTimeInSec <= args.skill.PreparedParametersF[0])
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[1];
    }
    private static void ProcessAwakeSkill27(AwakeSkillArguments args)
    {
        asw.AttrPowerUpPercentBonus[1] += args.skill.PreparedParametersFMinus100[0];
        asw.AttrDefencePercentBonus[1] += args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill32(AwakeSkillArguments args)
    {
        // Stores 0 on the character whenever a condition fails, so no earlier value stays behind.
        // ProcessAwakeSkillOnAttack23 adds whatever value is stored here to its attack bonus.
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass != "sword")
        {
            args.ch.SetAwakeSkillParam(sid32, 0);
            return;
        }
        // HP percent is truncated to an integer: 299 of 1000 HP gives 29. The stored bonus applies
        // only at or below the first parameter.
        int liveHPRatio = (int)(args.ch.LiveHP * 100.0f / args.ch.MaxHP);
        if (liveHPRatio > args.skill.PreparedParametersF[0])
        {
            args.ch.SetAwakeSkillParam(sid32, 0);
            return;
        }
        args.ch.SetAwakeSkillParam(sid32, args.skill.PreparedParametersFMinus100Ratio[1]);
    }
    private static void ProcessAwakeSkill37(AwakeSkillArguments args)
    {
        // The opposite test to skill 32: the bonus applies at or above the threshold, so a
        // threshold of 80 is met at exactly 80%.
        int liveHPRatio = (int)(args.ch.LiveHP * 100.0f / args.ch.MaxHP);
        if (liveHPRatio >= args.skill.PreparedParametersF[0])
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[1];
    }
    private static void ProcessAwakeSkill39(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].ActiveAttrs[0].AttrType == HSActiveAttrType.AttackFire &&
            args.es.RefData.GetIsWeakAttr(EnemyScript.Attr.Fire))
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill79(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].ActiveAttrs[0].AttrType == HSActiveAttrType.AttackDark &&
            args.es.RefData.GetIsWeakAttr(EnemyScript.Attr.Dark))
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill40(AwakeSkillArguments args)
    {
        int count = 0;
        // Counts the passive skills of Equips[1] whose id is not -1. At least three are needed
        // before the all-element shield bonus applies.
        List<HSDItemPassiveSkill> list = args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[1]].PassiveSkills;
        for (int i = 0; i < list.Count; ++i)
        {
            if (list[i].PassiveSkillId != -1) ++count;
        }
        if (count < 3) return;
        asw.ShieldAllAttrDefenceUpPercentBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill47(AwakeSkillArguments args)
    {
        // Assigned rather than added, so if several entries map here the last one processed wins.
        asw.PoisonDamageValueBonus = args.skill.PreparedParametersF[0];
        asw.PoisonRegPercentBonus = args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill48(AwakeSkillArguments args)
    {
        // Checks only the weapon's first passive skill. Ids 50 to 54 are the ones
        // ProcessWeaponAbility50To54 turns into poison chance and poison damage.
        int sid = args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].PassiveSkills[0].PassiveSkillId;
        if (50 <= sid && sid <= 54)
        {
            asw.TotalResultCriticalPercentBonus += args.skill.PreparedParametersFMinus100[0];
            asw.TotalResultCriticalDamageRatioBonus += args.skill.PreparedParametersFMinus100Ratio[1];
        }
    }
    private static void ProcessAwakeSkill51(AwakeSkillArguments args)
    {
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "knife")
            asw.PowerUpWithWeaponRatio *= args.skill.PreparedParametersFRatio[0];
    }
    private static void ProcessAwakeSkill52(AwakeSkillArguments args)
    {
        int liveHPRatio = (int)(args.ch.LiveHP * 100.0f / args.ch.MaxHP);
        // When HP is at or below the threshold, this replaces SPAttackPowerUpInDanger, which Init
        // resets to 1. ProcessSpecialAttack multiplies it into special-attack damage.
        if (liveHPRatio <= args.skill.PreparedParametersF[0])
            asw.SPAttackPowerUpInDanger = args.skill.PreparedParametersFRatio[1];
    }

    private static void ProcessAwakeSkill56(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        // Requires exact HP equality, so any damage at all to the enemy removes the bonus.
        if (args.es.EnemyCurrentHP == args.es.MaxHP)
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill63(AwakeSkillArguments args)
    {
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "hammer")
            asw.PowerUpWithWeaponRatio *= args.skill.PreparedParametersFRatio[0];
    }
    private static void ProcessAwakeSkill72(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Dragon))
        {
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
            asw.TotalResultDefencePercentBonus += args.skill.PreparedParametersFMinus100[1];
        }
    }
    private static void ProcessAwakeSkill88(AwakeSkillArguments args)
    {
        // Writes a separate field that only ProcessSpecialAttack adds to the critical chance.
        if (ItemsMaster.GetEntry(args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass  == "hammer")
            asw.ResultCriticalPercentBonusOnSA += args.skill.PreparedParametersFMinus100[0];
    }
    private static void ProcessAwakeSkill90(AwakeSkillArguments args)
    {
        asw.AttrPowerUpPercentBonus[2] += args.skill.PreparedParametersFMinus100[0];
        asw.AttrDefencePercentBonus[2] += args.skill.PreparedParametersFMinus100[1];
    }
    private static void ProcessAwakeSkill95(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.doc.BCEquipCache[args.doc.GetCurrentChara().Equips[0]].ActiveAttrs[0].AttrType == HSActiveAttrType.AttackWood &&
            args.es.RefData.GetIsWeakAttr(EnemyScript.Attr.Wood))
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
    }
    private static void ProcessAwakeSkill96(AwakeSkillArguments args)
    {
        if (args.es == null) return;
        if (args.es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Undead))
        {
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0];
            asw.TotalResultDefencePercentBonus += args.skill.PreparedParametersFMinus100[1];
        }
    }
    #region 攻撃時のアウェイク効果
    private static void processAwakeSkillParametersOnAttack(
        AwakeSkillMaster.AwakeSkillLevelEntry skill,
        MovingChara ch,
        EnemyScript es,
        HSDLocalDocuments doc,
        StageDemoMaster stage)
    {
        // Same dispatch as ProcessAwakeSkillParameter, but against the attack-time table.
        int aid = skill.AwakeSkillId;

        if (!AwakeSkillsOnAttack.ContainsKey(aid)) return;

        AwakeSkillArguments args = new AwakeSkillArguments();
        args.skill = skill;
        args.ch = ch;
        args.es = es;
        args.doc = doc;
        args.stage = stage;
        AwakeSkillsOnAttack[aid](args);
    }

    private static void ProcessAwakeSkillOnAttack23(AwakeSkillArguments args)
    {
        // Skipped for push actions. Otherwise the bonus needs ReserveConsumeJustGuardFlag to
        // return true, and it adds both this skill's ratio and the value ProcessAwakeSkill32
        // stored under sid32.
        if (args.ch.isPushing()) return;
        if (args.ch.ReserveConsumeJustGuardFlag())
            asw.TotalResultAttackRatioBonus += args.skill.PreparedParametersFMinus100Ratio[0] + args.ch.GetAwakeSkillParam(sid32);
    }
    private static void ProcessAwakeSkillOnAttack80(AwakeSkillArguments args)
    {
        // Same gate as skill 23, but the bonus goes to critical chance in percent points.
        if (args.ch.isPushing()) return;
        if (args.ch.ReserveConsumeJustGuardFlag())
            asw.TotalResultCriticalPercentBonus += args.skill.PreparedParametersFMinus100[0];
    }

    #endregion
    #endregion
    
    // 基礎攻撃力%変換
    private static float stringParamToAtkRatio(string p)
    {
        // Converts a percent string to a multiplier: "25" gives 1.25 and "-10" gives 0.9.
        // int.Parse throws on non-integer text.
        return 1.0f + (int.Parse(p) / 100.0f);
    }
    // 基礎防御力%変換
    private static float stringParamToDefRatio(string p)
    {
        // "25" gives 0.75; a value of 100 or more gives 0 or less.
        return 1.0f - (int.Parse(p) / 100.0f);
    }

    private static void processWeaponAbilities(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Unregistered ids return silently.
        int pid = p.PassiveSkillId;
        if (!WeaponAbilities.ContainsKey(pid)) return;
        WeaponAbilities[pid](p, ch, es, work);
    }

    private static void ProcessWeaponAbility0To4(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // ParameterF1 is in percent: 20 adds 0.2, so a critical hit multiplies by 1.5 x 1.2 = 1.8
        // when nothing else contributes.
        work.CriticalDamageRatioBonus += p.ParameterF1 / 100.0f;
    }
    private static void ProcessWeaponAbility20To24(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Fire slot; CalcAttrPercent sums it with the other sources before multiplying by the
        // enemy's fire ratio.
        work.AttrDamagePercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility25To29(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        work.AttrDamagePercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility30To34(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        work.AttrDamagePercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility35To39(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        work.AttrDamagePercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility40To44(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        work.AttrDamagePercentBonus[4] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility45To49(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Slot 3 is the seal chance rolled in ProcessAttackPart.
        work.DealBadStatusResultPercent[3] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility50To54(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Slot 0 is the poison chance. ParameterF2 adds to the per-second poison damage passed to
        // es.SetPoisonDamageRatio.
        work.DealBadStatusResultPercent[0] += p.ParameterF1;
        work.DealPoisonTotalDamagePerSec += p.ParameterF2;
    }
    private static void ProcessWeaponAbility55To59(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Slot 2 is the stun chance.
        work.DealBadStatusResultPercent[2] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility60To79(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Multiplicative: abilities of 10 and 20 compound to 1.1 x 1.2 = 1.32 rather than 1.3.
        work.WeaponTypeStrengthModifier *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessWeaponAbility80To84(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        if (es == null) return;
        // Adds to killer slot 1, which CalcKillerPercent sums under the enemy's FlagMagic.
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Human))
            work.KillerDamagePercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility85To89(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        if (es == null) return;
        // Adds to killer slot 0, which CalcKillerPercent sums under FlagDragon.
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Dragon))
            work.KillerDamagePercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility90To94(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Undead))
            work.KillerDamagePercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility95To99(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.FlyingFish))
            work.KillerDamagePercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessWeaponAbility100To104(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        work.DealPoisonTotalDamagePerSec += p.ParameterF1;
    }
    private static void ProcessWeaponAbility105To109(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Truncated toward zero, so 12.7 becomes 12 guard points ignored.
        int guardBreak = (int)p.ParameterF1;
        work.IgnoreGuardPercentBonus += guardBreak;
    }
    private static void ProcessWeaponAbility110To114(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Compounds like the strength modifier; only ProcessSpecialAttack applies
        // SPDamageModifier.
        work.SPDamageModifier *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessWeaponAbility115To119(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Assigned, so only the last frenzy ability processed counts; a ParameterF2 of 50 gives a
        // cap of 1.5.
        work.GainFrenzyFlag = true;
        work.FrenzyInfoGain = p.ParameterF1 / 100.0f;
        work.FrenzyInfoMax = 1.0f + (p.ParameterF2 / 100.0f);
    }
    private static void ProcessWeaponAbility500To504(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        
    }
    private static void ProcessWeaponAbility505To509(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace work)
    {
        // Requires an untouched enemy, with current HP equal to max. It writes the static cws,
        // which is the same object UpdateEquipAbilities passes as work, and it assigns rather than
        // adds.
        if (es == null) return;
        if (es.EnemyCurrentHP != es.MaxHP) return;
        cws.DamageToEnemyIncreaseBonus = p.ParameterF1;
    }

    private static void processShieldAbilities(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Shield handlers get no enemy, so shield abilities can depend only on the character and
        // the workspace.
        int pid = p.PassiveSkillId;
        if (!ShieldAbilities.ContainsKey(pid)) return;
        ShieldAbilities[pid](p, ch, ws);
    }

    private static void ProcessShieldAbility15To19(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Truncated to int; see DamageThreshold for how it zeroes small hits.
        ws.DamageThreshold = (int)p.ParameterF1;
    }
    private static void ProcessShieldAbility20To24(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Applies only while guarding. A rate of 30 sets the flag when Next(100) returns a value
        // below 30.
        if (!ch.GetIsGuarding()) return;
        float rate = p.ParameterF1;
        if (rate > LocalRandom.Instance.Next(100)) ws.AttrIgnoreFlag = true;
    }
    private static void ProcessShieldAbility25To29(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Fire resistance points, which ProcessBulletDamagePart subtracts from 100 together with
        // the other resistances.
        ws.AttrRegistPercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessShieldAbility30To34(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        ws.AttrRegistPercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessShieldAbility35To39(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        ws.AttrRegistPercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessShieldAbility40To44(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        ws.AttrRegistPercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessShieldAbility45To49(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        ws.AttrRegistPercentBonus[4] += p.ParameterF1;
    }
    private static void ProcessShieldAbility50To54(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // LiveHPRatio is compared with 0.3; above that the ratio is left unchanged.
        if (ch.LiveHPRatio > 0.3f) return;
        cws.ShieldDefenceRatio *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessShieldAbility55To59(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Assigned from the tier value: a ParameterF1 of 2 gives 1 + 0.05 x 3 = 1.15.
        ws.PushAmplifier = 1.0f + (0.05f * (p.ParameterF1 + 1));
    }
    private static void ProcessShieldAbility60To64(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Applies only while the character has some bad status.
        if (!ch.CheckAnyBadStatus) return;
        cws.ShieldDefenceRatio *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessShieldAbility502(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Applies only during a just guard. It assigns a reduction in percent points that
        // ProcessDamagedPart subtracts; the bullet part does not read this field.
        if (!ch.IsJustGuarding) return;
        cws.DamageToCharaReduceBonus = p.ParameterF1;
    }
    private static void ProcessShieldAbility504(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Trades stun immunity for more damage taken. If both 504 and 505 are present, the
        // increase is whichever was processed last, not the sum.
        cws.SkipStun = true;
        cws.DamageToCharaIncreaseBonus = p.ParameterF1;
    }
    private static void ProcessShieldAbility505(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        cws.SkipPoison = true;
        cws.DamageToCharaIncreaseBonus = p.ParameterF1;
    }
    private static void ProcessShieldAbility506To510(HSDItemPassiveSkill p, MovingChara ch, CombatWorkspace ws)
    {
        // Skipped during pushes. Otherwise the damage-to-enemy increase needs
        // ReserveConsumeJustGuardFlag to return true, and it is assigned rather than added.
        if (ch.isPushing()) return;
        if (ch.ReserveConsumeJustGuardFlag())
            cws.DamageToEnemyIncreaseBonus = p.ParameterF1;
    }

    private static void processAccessoryAbilities(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // The parameter is named cws like the static field and hides it. UpdateEquipAbilities
        // passes the static instance, so both names reach the same object.
        int pid = p.PassiveSkillId;
        if (!AccessoryAbilities.ContainsKey(pid)) return;
        AccessoryAbilities[pid](p, ch, es, cws);
    }
    private static void ProcessAccessoryAbility0To4(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Multiplied into the attack multiplier given to GetCurrentAttack.
        cws.WeaponStrengthRatio *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessAccessoryAbility5To9(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Percent points added directly to the critical-chance sum.
        cws.CalibCriticalPercent += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility10To14(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.CriticalDamageRatioBonus += p.ParameterF1 / 100.0f;
    }
    private static void ProcessAccessoryAbility15To19(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Raises the ratio passed to GetCurrentDefence; for example, 10 gives x1.1.
        cws.ShieldDefenceRatio *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessAccessoryAbility35To54(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.WeaponTypeStrengthModifier *= 1.0f + (p.ParameterF1 / 100.0f);
    }
    private static void ProcessAccessoryAbility55To59(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Human))
            cws.KillerDamagePercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility60To64(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Dragon))
            cws.KillerDamagePercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility65To69(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.Undead))
            cws.KillerDamagePercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility70To74(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        if (es == null) return;
        if (es.RefData.GetMasterData().CheckRaceFlag(EnemyScript.Race.FlyingFish))
            cws.KillerDamagePercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility85To89(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Adds the same resistance points to all five element slots.
        for (int i = 0; i < 5; ++i)
            cws.AttrRegistPercentBonus[i] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility90To94(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrRegistPercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility95To99(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrRegistPercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility100To104(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrRegistPercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility105To109(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrRegistPercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility110To114(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrRegistPercentBonus[4] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility115To119(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.RegisterBadStatusPercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility120To124(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.RegisterBadStatusPercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility125To129(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.RegisterBadStatusPercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility133(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrDamagePercentBonus[0] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility134(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrDamagePercentBonus[1] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility135(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrDamagePercentBonus[2] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility136(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrDamagePercentBonus[3] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility137(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        cws.AttrDamagePercentBonus[4] += p.ParameterF1;
    }
    private static void ProcessAccessoryAbility506(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Applies only during a just guard; 506 passes 1 and 507 passes 2 to SetCharged.
        if (!ch.IsJustGuarding) return;
        ch.SetCharged(1);
    }
    private static void ProcessAccessoryAbility507(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        if (!ch.IsJustGuarding) return;
        ch.SetCharged(2);
    }
    private static void ProcessAccessoryAbility508(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Applies unconditionally whenever equipment abilities are processed, which happens on
        // every scoring call.
        ch.SetIsNotKnockBackForAbility();
    }
    private static void ProcessAccessoryAbility509To513(HSDItemPassiveSkill p, MovingChara ch, EnemyScript es, CombatWorkspace cws)
    {
        // Applies only while the character is poisoned. The value is assigned, and accessories are
        // processed after weapons and shields, so it replaces any value set by weapon 505-509 or
        // shield 506-510.
        if (!ch.IsPoison()) return;
        cws.DamageToEnemyIncreaseBonus = p.ParameterF1;
    }

    private static void ProcessAccessoryPassiveSkillForMoving(HSDItemPassiveSkill p, MovingWorkspace mw)
    {
        // Same dispatch pattern as the combat tables, but over the movement table only.
        int pid = p.PassiveSkillId;
        if (!AccessoryAbilitiesForMove.ContainsKey(pid)) return;
        AccessoryAbilitiesForMove[pid](p, mw);
    }
    private static void ProcessAccessoryAbilityForMove80To84(HSDItemPassiveSkill p, MovingWorkspace mw)
    {
        // A ParameterF1 of 0 gives 1.05 and of 4 gives 1.25; the value is assigned, so the last
        // matching accessory wins.
        mw.MovingModifier = 1.0f + (0.05f * (p.ParameterF1 + 1));
    }


    /// <summary>
    /// 戦闘採点ワークスペースを初期化する
    /// </summary>
    private static void InitCombatWorkspace()
    {
        // The reset must come before UpdateEquipAbilities, because most ability handlers add to or
        // multiply the current values. Attaching asw lets code holding only the returned workspace
        // reach the awakening totals, as ProcessSpecialAttack does.
        cws.Init();
        cws.asw = asw;
    }
    public static CombatWorkspace ProcessBulletDamagePart(
       HSDLocalDocuments doc,
       StageDemoMaster stage,
       MovingChara ch,
       BulletBaseScript bs)
    {
        // Bullet damage comes from the firing enemy's elemental attack values, not from
        // AttackPower as in ProcessDamagedPart. Each element contributes attack x max(0, 100 -
        // resistance). Resistance sums the slot-1 equipment value, the shield-wide bonus, and the
        // awakening and ability bonuses; fire attack 50 against 30 points gives 3500.
        float damage = 0;

        // Set by shield abilities 20 to 24 while guarding. When it is set, no elemental damage is
        // computed and ResultDamageToChara stays at 0, but the status rolls below still run.
        if (cws.AttrIgnoreFlag)
        {
        }
        else
        {
            // Slot 1 of the current equipment supplies the base resistances. Mathf.Max keeps a
            // resistance of 100 or more from producing negative damage.
            BCEquipEntry eq = doc.CurrentEquipItem(1);
            damage += bs.Parent.RefData.WorkAttackFire * Mathf.Max(0, 100 - (eq.GetAttrValue(HSActiveAttrType.RegFire) + asw.ShieldAllAttrDefenceUpPercentBonus + asw.AttrDefencePercentBonus[0] + cws.AttrRegistPercentBonus[0]));
            damage += bs.Parent.RefData.WorkAttackWater * Mathf.Max(0, 100 - (eq.GetAttrValue(HSActiveAttrType.RegWater) + asw.ShieldAllAttrDefenceUpPercentBonus + asw.AttrDefencePercentBonus[1] + cws.AttrRegistPercentBonus[1]));
            damage += bs.Parent.RefData.WorkAttackWood * Mathf.Max(0, 100 - (eq.GetAttrValue(HSActiveAttrType.RegWood) + asw.ShieldAllAttrDefenceUpPercentBonus + asw.AttrDefencePercentBonus[2] + cws.AttrRegistPercentBonus[2]));
            damage += bs.Parent.RefData.WorkAttackLight * Mathf.Max(0, 100 - (eq.GetAttrValue(HSActiveAttrType.RegLight) + asw.ShieldAllAttrDefenceUpPercentBonus + asw.AttrDefencePercentBonus[3] + cws.AttrRegistPercentBonus[3]));
            damage += bs.Parent.RefData.WorkAttackDark * Mathf.Max(0, 100 - (eq.GetAttrValue(HSActiveAttrType.RegDark) + asw.ShieldAllAttrDefenceUpPercentBonus + asw.AttrDefencePercentBonus[4] + cws.AttrRegistPercentBonus[4]));
            // The sum is in attack x percent units, so dividing by 100 returns to damage points
            // before the 0.9 to 1.1 random factor; 3500 becomes 35.
            cws.ResultDamageToChara = (damage / 100.0f) * UnityEngine.Random.Range(0.90f, 1.10f);
            // Awakening reduction, then ability increase, both in percent points: 10 and 20 turn
            // 35 into 35 x 0.9 x 1.2 = 37.8.
            cws.ResultDamageToChara *= (100.0f - asw.TotalResultDefencePercentBonus) / 100.0f;
            cws.ResultDamageToChara *= ((100.0f + cws.DamageToCharaIncreaseBonus) / 100.0f);
        }

        // Status effects come from the bullet owner's data and are rolled even when elemental
        // damage was skipped.
        BadStatusParam bsp = bs.Parent.RefData.WorkBadStatus;

        // A larger Stun value passes more rolls of Next(99) + 1. A value of 0 skips the roll
        // entirely, as does SkipStun from shield 504.
        if (bsp.Stun > 0 && cws.SkipStun == false)
        {
            int rstun = LocalRandom.Instance.Next(99) + 1;
            if (rstun <= bsp.Stun)
                ch.SetWillStunFlag(cws);
        }

        // The tactics ReducePoisonTime total is passed along with the poison; SkipPoison from
        // shield 505 prevents it.
        if (bsp.Poison > 0 && cws.SkipPoison == false)
        {
            int rpoi = LocalRandom.Instance.Next(99) + 1;
            if (rpoi <= bsp.Poison)
                ch.SetPoison(cws, bsp.PoisonDamage, TheTacticsEffect.ReducePoisonTime);
        }

        // Acid has no skip flag, so none of the shield abilities in this class prevent it.
        if (bsp.Acid > 0)
        {
            int rpoi = LocalRandom.Instance.Next(99) + 1;
            if (rpoi <= bsp.Acid)
                ch.SetAcid(cws, bsp.AcidDamage);
        }

        // Returns the shared cws; the bullet entry points floor and clamp ResultDamageToChara
        // afterwards.
        return cws;
    }

    public static MovingWorkspace CheckMovingPassiveSkills(HSDLocalDocuments doc)
    {
        // Resets the shared movement workspace to 1 before applying accessories, so each call
        // reflects only the current equipment.
        mws.Init();

        List<HSDItemPassiveSkill> list = doc.GetCurrentPassiveSkills(EquipWindowState.TabName.Accessory);
        foreach (HSDItemPassiveSkill p in list)
        {
            ProcessAccessoryPassiveSkillForMoving(p, mws);
        }

        return mws;
    }

    public static void UpdateEquipAbilities(
        HSDLocalDocuments doc,
        MovingChara ch,
        EnemyScript es)
    {
        // Does not reset cws, so callers run InitCombatWorkspace first; otherwise the previous
        // hit's additive bonuses would be added again. Weapon, shield and accessory lists are
        // processed in that order, so when several handlers assign the same field, such as
        // DamageToEnemyIncreaseBonus, the accessory value wins.
        List<HSDItemPassiveSkill> list = doc.GetCurrentPassiveSkills(EquipWindowState.TabName.Weapon);
        foreach (HSDItemPassiveSkill p in list)
        {
            processWeaponAbilities(p, ch, es, cws);
        }

        // 盾とアクセは自動設定される無しを含むのでスキップ処理
        List<HSDItemPassiveSkill> list2 = doc.GetCurrentPassiveSkills(EquipWindowState.TabName.Shield);
        foreach (HSDItemPassiveSkill p2 in list2)
        {
            processShieldAbilities(p2, ch, cws);
        }

        List<HSDItemPassiveSkill> list3 = doc.GetCurrentPassiveSkills(EquipWindowState.TabName.Accessory);
        foreach (HSDItemPassiveSkill p3 in list3)
        {
            processAccessoryAbilities(p3, ch, es, cws);
        }
    }

    public static float CalcAttrPercent(BasicIntAttributes attacks,
            BasicFloatAttributes regs, CombatWorkspace cws, AwakeSkillWorkspace asw, PreProcessWorkspace ppw)
    {
        // Each element term is (weapon value + ability, awakening, pre-process and tactics
        // bonuses) x the enemy's ratio for that element. Only positive terms are summed, so a
        // resisted element subtracts nothing. For example, fire (20 + 0) x 1.5 = 30 and dark (10 +
        // 2) x 1.0 = 12 give 42.
        float pAccum = 0.0f;
        // Ends as the last element with a positive term, in the order fire, water, wood, light,
        // dark; in the example above that is AttackDark. None means no element term was positive.
        cws.AttrForEffect = HSActiveAttrType.None;


        // Bonuses are added even when the base value is 0, so a bonus alone can make a term
        // positive if the enemy's ratio is positive.
        float pFire = (attacks.FireValue + cws.AttrDamagePercentBonus[0] + asw.AttrPowerUpPercentBonus[0] + ppw.AttrPercentBonus[0] + TheTacticsEffect.AttrDamagePercentBonus[0]) * regs.FireRatio;
        if (pFire > 0)
        {
            cws.AttrForEffect = HSActiveAttrType.AttackFire;
            pAccum += pFire;
        }

        float pWater = (attacks.WaterValue + cws.AttrDamagePercentBonus[1] + asw.AttrPowerUpPercentBonus[1] + ppw.AttrPercentBonus[1] + TheTacticsEffect.AttrDamagePercentBonus[1]) * regs.WaterRatio;
        if (pWater > 0)
        {
            cws.AttrForEffect = HSActiveAttrType.AttackWater;
            pAccum += pWater;
        }

        float pWood = (attacks.WoodValue + cws.AttrDamagePercentBonus[2] + asw.AttrPowerUpPercentBonus[2] + ppw.AttrPercentBonus[2] + TheTacticsEffect.AttrDamagePercentBonus[2]) * regs.WoodRatio;
        if (pWood > 0)
        {
            cws.AttrForEffect = HSActiveAttrType.AttackWood;
            pAccum += pWood;
        }

        float pLight = (attacks.LightValue + cws.AttrDamagePercentBonus[3] + asw.AttrPowerUpPercentBonus[3] + ppw.AttrPercentBonus[3] + TheTacticsEffect.AttrDamagePercentBonus[3]) * regs.LightRatio;
        if (pLight > 0)
        {
            cws.AttrForEffect = HSActiveAttrType.AttackLight;
            pAccum += pLight;
        }

        float pDark = (attacks.DarkValue + cws.AttrDamagePercentBonus[4] + asw.AttrPowerUpPercentBonus[4] + ppw.AttrPercentBonus[4] + TheTacticsEffect.AttrDamagePercentBonus[4]) * regs.DarkRatio;
        if (pDark > 0)
        {
            cws.AttrForEffect = HSActiveAttrType.AttackDark;
            pAccum += pDark;
        }
        return pAccum;
    }

    public static float CalcKillerPercent(BasicIntAttributes attacks,
            Monsters.MonsterMasterEntry mme, CombatWorkspace cws, AwakeSkillWorkspace asw, PreProcessWorkspace ppw)
    {
        // Adds one term for each race flag set on the enemy's master entry, so an enemy with two
        // flags takes both. Each term is the weapon's race value plus ability, pre-process and
        // tactics bonuses for slots 0 to 3, with no enemy-ratio scaling as used for elements.
        float pAccum = 0;
        
        // 種族キラー
        if (mme.FlagDragon)
        {
            pAccum += attacks.DragonValue + cws.KillerDamagePercentBonus[0] + ppw.KillerPercentBonus[0] + TheTacticsEffect.KillerDamagePercentBonus[0];
        }
        if (mme.FlagMagic)
        {
            pAccum += attacks.MagicalValue + cws.KillerDamagePercentBonus[1] + ppw.KillerPercentBonus[1] + TheTacticsEffect.KillerDamagePercentBonus[1];
        }
        if (mme.FlagUndead)
        {
            pAccum += attacks.UndeadValue + cws.KillerDamagePercentBonus[2] + ppw.KillerPercentBonus[2] + TheTacticsEffect.KillerDamagePercentBonus[2];
        }
        if (mme.FlagFlying)
        {
            pAccum += attacks.FlyingValue + cws.KillerDamagePercentBonus[3] + ppw.KillerPercentBonus[3] + TheTacticsEffect.KillerDamagePercentBonus[3];
        }
        return pAccum;
    }

    /// <summary>
    /// 通常攻撃を採点する
    /// </summary>
    public static CombatWorkspace ProcessAttackPart(
       HSDLocalDocuments doc,
       MovingChara ch,
       EnemyScript es,
       StageDemoMaster theStage,
       PreProcessWorkspace ppw
       )
    {
        //アウェイクスキル対象のアビを反映しておく
        UpdateAwakeStateOnAttack(doc, ch, es, theStage);

        //攻撃力=キャラ攻撃力アビ x 衝撃属性補正 x 大剣の業補正
        float atkPoint = doc.GetCurrentAttack(ch.CurrentFrenzyBonusRatio * cws.WeaponTypeStrengthModifier *
            cws.WeaponStrengthRatio * asw.TotalResultAttackRatioBonus, theStage);
        // The attack-time awakening handlers have just run, so their bonus is already in
        // TotalResultAttackRatioBonus. Attack comes from doc.GetCurrentAttack, with a multiplier
        // built from the frenzy, weapon-type, weapon-strength and awakening attack ratios.
        float masterRate = es.GetDamageRatio();

        // The enemy damage ratio is in percent: attack 200 with ratio 100 and a random factor of
        // 1.0 gives 200.
        float dcalib = atkPoint * masterRate / 100.0f * UnityEngine.Random.Range(0.90f, 1.10f);

        // 属性攻撃-属性防御
        BasicIntAttributes baseInt = doc.GetBasicAttrAttackParameters();
        BasicFloatAttributes enemyFloat = es.GetBasicAttrRegParameters();
        // Element and killer totals are percent points added to 100: 30 and 10 turn 200 into 200 x
        // 1.4 = 280 when PowerUpWithWeaponRatio is 1.
        float pAccum = CalcAttrPercent(baseInt, enemyFloat, cws, asw, ppw);

        float pKill = CalcKillerPercent(baseInt, es.RefData.GetMasterData(), cws, asw, ppw);
        float dFinal = dcalib * asw.PowerUpWithWeaponRatio * (pAccum + pKill + 100.0f) / 100.0f;


        // 特攻
        cws.ResultIsWeakAttrKiller = (cws.AttrForEffect != HSActiveAttrType.None);
        // The weak-hit flag is set by any positive element term or a positive killer total;
        // WeakEffectPercent adds both totals truncated to int.
        if (cws.ResultIsWeakAttrKiller)
            cws.WeakEffectPercent += (int)pAccum;

        if (pKill > 0)
        {
            cws.ResultIsWeakAttrKiller = true;
            cws.WeakEffectPercent += (int)pKill;
        }

        //クリティカルを荷重補正付きで判定、クリティカルなら1.5倍
        float pCliticalByTacticsRatio = 0;
        // The knife tactics critical chance applies only when the current weapon's item class is
        // knife.
        if (ItemsMaster.GetEntry(doc.BCEquipCache[doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "knife")
            pCliticalByTacticsRatio += TheTacticsEffect.CliticalPerCentRatioIfKnife;

        float pClitical = doc.GetCurrentCritical + ppw.PreparedCriticalPercent + cws.CalibCriticalPercent + asw.TotalResultCriticalPercentBonus + TheTacticsEffect.BasicCliticalPercentBonus + pCliticalByTacticsRatio;
        // Random.value x 100 is compared with the summed chance in percent points, so a chance of
        // 100 or more always crits. A crit multiplies damage by 1.5 x (1 + summed critical-damage
        // fractions); a total of 0.2 turns 280 into 504.
        if (UnityEngine.Random.value * 100 <= pClitical)
        {
            dFinal *= 1.5f * (1.0f + cws.CriticalDamageRatioBonus + ppw.CriticalDamageRatioBonus + asw.TotalResultCriticalDamageRatioBonus + TheTacticsEffect.BasicCliticalDamageRatioBonus);
            cws.ResultIsCritical = true;
        }
        // Raised to at least 1 before defence, so the later percent reductions start from at least
        // 1.
        cws.ResultDamageToEnemy = Mathf.Max(dFinal, 1.0f);

        //防御力を減算する
        float defEnemy = es.RefData.WorkGuard - ppw.IgnoreGuardPercentBonus - cws.IgnoreGuardPercentBonus;
        // Guard is a percent clamped to 0..100 after the guard-ignore bonuses are subtracted.
        // Guard 40 minus 10 gives 30, so 504 becomes 352.8, and a DamageToEnemyIncreaseBonus of 20
        // then gives 423.36. A guard of 100 or more drives the damage to 0, which the final Max
        // raises back to 1.
        defEnemy = Mathf.Min(Mathf.Max(defEnemy, 0), 100);

        cws.ResultDamageToEnemy *= (100.0f - defEnemy) / 100.0f;
        cws.ResultDamageToEnemy *= ((100.0f + cws.DamageToEnemyIncreaseBonus) / 100.0f);
        cws.ResultDamageToEnemy = Mathf.Max(cws.ResultDamageToEnemy, 1);

        // ステータス異常付加

        if (ch.CheckStun() == false && ch.isPushing() == false && ppw.SuppressDealBadStatus == false)
        {
            // The whole status block is skipped while the character is stunned, during pushes, or
            // when the pre-process workspace sets SuppressDealBadStatus. Each status needs the
            // enemy's master resistance below 100 and a summed chance greater than Next(100).
            if (es.RefData.GetMasterData().RegPoison < 100 && (cws.DealBadStatusResultPercent[0] + ppw.DealBadStatusPercentBonus[0]) > LocalRandom.Instance.Next(100))
            {
                es.AddPoison();
                // Poison damage per second sums weapon abilities, the pre-process bonus and
                // awakening skill 47.
                es.SetPoisonDamageRatio(cws.DealPoisonTotalDamagePerSec + ppw.DealPoisonDamagePerSecBonus + asw.PoisonDamageValueBonus);
            }

            if (es.RefData.GetMasterData().RegStun < 100 && (cws.DealBadStatusResultPercent[2] + ppw.DealBadStatusPercentBonus[2]) > LocalRandom.Instance.Next(100))
            {
                es.AddStun();
            }

            if (es.RefData.GetMasterData().RegSealed < 100 && (cws.DealBadStatusResultPercent[3] + ppw.DealBadStatusPercentBonus[3]) > LocalRandom.Instance.Next(100))
            {
                es.AddSealed();
            }
        }
        // Returns the shared cws; ProcessNormalAttack relies on ResultDamageToEnemy set here
        // staying intact through ProcessDamagedPart.
        return cws;
    }
    /// <summary>
    /// 被ダメージに関する採点を行う
    /// </summary>
    public static CombatWorkspace ProcessDamagedPart(
       HSDLocalDocuments doc,
       MovingChara ch,
       EnemyScript es,
       StageDemoMaster theStage)
    {
        // Defence comes from doc.GetCurrentDefence scaled by the shield ratio, then by the stage's
        // BuffDefRatio. Damage is a subtractive part that can reach 0 plus a divisive part of at
        // least 1: attack 100 against defence 60 gives 40 + 100 / 31, about 43.2, before the 0.9
        // to 1.1 random factor.
        float dEquipAll = doc.GetCurrentDefence(cws.ShieldDefenceRatio);

        cws.ResultDamageToChara =
            (Mathf.Max(es.AttackPower - dEquipAll * theStage.BuffDefRatio, 0) +
             Mathf.Max(es.AttackPower / ((dEquipAll * theStage.BuffDefRatio / 2) + 1), 1)) *
             UnityEngine.Random.Range(0.90f, 1.10f);

        float pRedTacG1 = 0;
        // The tactics just-guard reduction applies only when ReserveConsumeJustGuardFlag returns
        // true. In ProcessNormalAttack this call comes after any made by shield 506-510 during
        // UpdateEquipAbilities and by awakening skills 23 and 80 inside ProcessAttackPart.
        if (ch.ReserveConsumeJustGuardFlag())     //個別戦法適用
            pRedTacG1 += TheTacticsEffect.DamageToCharaReduceBonusByJustGuard;
        // All reductions are percent points subtracted from 100: awakening 10, ability 5 and
        // just-guard tactics 3 leave 82%, so 43.2 becomes about 35.4. If the reductions reach 100
        // or more, the product is 0 or negative and the clamp below raises it to 1.
        cws.ResultDamageToChara *= (100.0f - asw.TotalResultDefencePercentBonus - cws.DamageToCharaReduceBonus - TheTacticsEffect.DamageToCharaReduceBonus - pRedTacG1) / 100.0f;
        cws.ResultDamageToChara *= ((100.0f + cws.DamageToCharaIncreaseBonus) / 100.0f);
        if (cws.ResultDamageToChara < 1.0f) cws.ResultDamageToChara = 1.0f;

        // ダメージを受けないアビ
        if (es.RefData.GetMasterData().SsaxName == "e999")
        {
            // Enemies whose master SsaxName equals e999 deal no damage. This runs after the clamp
            // to 1, so it can still bring the result to 0.
            cws.ResultDamageToChara = 0;
        }

        // 盾0 小ダメージ無効
        if (cws.ResultDamageToChara <= cws.DamageThreshold)
        {
            // Compared after the clamp to 1, so a threshold of 3 zeroes hits up to 3 and the
            // default of 0 zeroes none.
            cws.ResultDamageToChara = 0;
        }

        // Stun and poison are rolled the same way as on the bullet path, but from the enemy's own
        // status parameters; acid is not rolled for direct hits.
        BadStatusParam bsp = es.GetBadStatusParam();

        if (bsp.Stun > 0 && cws.SkipStun == false)
        {
            int rstun = LocalRandom.Instance.Next(99) + 1;
            if (rstun <= bsp.Stun)
                ch.SetWillStunFlag(cws);
        }

        if (bsp.Poison > 0 && cws.SkipPoison == false)
        {
            int rpoi = LocalRandom.Instance.Next(99) + 1;
            if (rpoi <= bsp.Poison)
                ch.SetPoison(cws, bsp.PoisonDamage, TheTacticsEffect.ReducePoisonTime);
        }

        return cws;
    }

    /// <summary>
    /// 通常攻撃を採点する
    /// </summary>
    public static CombatWorkspace ProcessNormalAttack(
       HSDLocalDocuments doc,
       MovingChara ch,
       EnemyScript es,
       StageDemoMaster theStage)
    {
        // このタイミングで装備アビリティ情報を反映しておく。
        InitCombatWorkspace();
        // The order matters: the reset, equipment abilities and awakening rebuild must come before
        // ProcessAttackPart, which adds the attack-time awakening bonuses on top.
        // ProcessAttackPart returns the same object that ProcessDamagedPart returns, so the result
        // carries both ResultDamageToEnemy and ResultDamageToChara.
        UpdateEquipAbilities(doc, ch, es);
        InitAndUpdateAwakeState(doc, ch, es, theStage);

        ProcessAttackPart(doc, ch, es, theStage, PreProcessWorkspace.Empty);
        CombatWorkspace result = ProcessDamagedPart(doc, ch, es, theStage);

        return result;
    }

    /// <summary>
    /// 通常攻撃を採点する
    /// </summary>
    public static CombatWorkspace ProcessPushAttack(
       HSDLocalDocuments doc,
       MovingChara ch,
       EnemyScript es,
       StageDemoMaster theStage)
    {
        // このタイミングで装備アビリティ情報を反映しておく。
        InitCombatWorkspace();
        UpdateEquipAbilities(doc, ch, es);
        InitAndUpdateAwakeState(doc, ch, es, theStage);

        // No attack part runs, so ResultDamageToEnemy is forced to 0. Taken damage is halved,
        // raised to at least 1 and floored: 7.6 gives 3 and 1.2 gives 1.
        CombatWorkspace result = ProcessDamagedPart(doc, ch, es, theStage);
        result.ResultDamageToEnemy = 0;
        result.ResultDamageToChara = Mathf.Floor(Mathf.Max(1f, result.ResultDamageToChara / 2.0f));

        return result;
    }
    public static CombatWorkspace ProcessBulletDamage(
       HSDLocalDocuments doc,
       StageDemoMaster stage,
       MovingChara ch,
       BulletBaseScript bs)
    {
        // このタイミングで装備アビリティ情報を反映しておく。
        InitCombatWorkspace();
        // The enemy is passed as null, so every enemy-dependent ability and awakening handler
        // returns early; only character and equipment conditions apply.
        UpdateEquipAbilities(doc, ch, null);
        InitAndUpdateAwakeState(doc, ch, null, stage);

        CombatWorkspace result = ProcessBulletDamagePart(doc, stage, ch, bs);
        // Floored and raised to at least 1, so even a hit whose attribute damage was skipped (0)
        // costs 1.
        result.ResultDamageToChara = Mathf.Floor(Mathf.Max(1f, result.ResultDamageToChara));

        return result;
    }
    public static CombatWorkspace ProcessBulletDamageGuarding(
       HSDLocalDocuments doc,
       MovingChara ch,
       BulletBaseScript bs,
        StageDemoMaster theStage)
    {
        // このタイミングで装備アビリティ情報を反映しておく。
        InitCombatWorkspace();
        UpdateEquipAbilities(doc, ch, null);
        InitAndUpdateAwakeState(doc, ch, null, theStage);

        CombatWorkspace result = ProcessBulletDamagePart(doc, theStage, ch, bs);
        // Guarding halves the damage before the clamp: 9.8 gives 4.9, which floors to 4.
        result.ResultDamageToChara = Mathf.Floor(Mathf.Max(1f, result.ResultDamageToChara / 2.0f));

        return result;
    }
    /// <summary>
    /// 必殺技攻撃を採点する
    /// </summary>
    public static CombatWorkspace ProcessSpecialAttack(
        HSDLocalDocuments doc,
        MovingChara ch,
        EnemyScript es,
        StageDemoMaster theStage,
        PreProcessWorkspace saw)
    {
        // Same preparation as the other entry points. The special-attack adjustments come after it
        // so that Init does not wipe them.
        InitCombatWorkspace();
        UpdateEquipAbilities(doc, ch, es);
        InitAndUpdateAwakeState(doc, ch, es, theStage);
        // Added before ProcessAttackPart because that method reads CalibCriticalPercent into the
        // critical chance. Only the special-attack path includes this awakening bonus.
        cws.CalibCriticalPercent += asw.ResultCriticalPercentBonusOnSA;

        CombatWorkspace result = ProcessAttackPart(doc, ch, es, theStage, saw);
        // Tactics multiplier: 1 plus the general special-attack ratio, plus the lance ratio when
        // the weapon class is lance; for example, 1 + 0.02 + 0.03 = 1.05.
        float pIncrease = 1;
        pIncrease += TheTacticsEffect.SpecialAttackDamageRatio;
        if (ItemsMaster.GetEntry(doc.BCEquipCache[doc.GetCurrentChara().Equips[0]].AbstractItemId).ItemClass == "lance")
            pIncrease += TheTacticsEffect.SpecialAttackDamageRatioIfLance;
        // Scales the attack result by the ability SP modifier, the pre-process SA ratio, the
        // low-HP awakening factor and the tactics multiplier, clamped to at least 1: 400 x 1.1 x 2
        // x 1.2 x 1.05 = 1108.8.
        cws.ResultDamageToEnemy =
            Mathf.Max(cws.ResultDamageToEnemy * result.SPDamageModifier * saw.SADamageRatio * cws.asw.SPAttackPowerUpInDanger * pIncrease, 1);
        // A special attack deals no damage to the character.
        cws.ResultDamageToChara = 0;

        return result;
    }
}
