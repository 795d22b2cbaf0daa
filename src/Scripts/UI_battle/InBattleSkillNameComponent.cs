/// <summary>
/// バトル中に発動したスキルの名前を出す表示 (StageDemoMaster.CurrentSkillName, SpecialAttackUI.SkillName).
/// この版では名前を出す呼び出しは無く、シーンに置かれるだけ.
/// </summary>
public class InBattleSkillNameComponent : LocalMono
{
}
