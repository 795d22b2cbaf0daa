using System.Collections.Generic;

/// <summary>
/// 属性（アクティブ）とパッシブスキルを持つアイテムです。
/// </summary>
public interface ItemSkillsEntry
{
	List<HSDItemActiveAttr> ActiveAttrs { get; }
	List<HSDItemPassiveSkill> PassiveSkills { get; }

	void SetSkills(List<HSDItemActiveAttr> act, List<HSDItemPassiveSkill> psv);

	/// 属性を複製します（合成の試算用）
	List<HSDItemActiveAttr> DuplicateForDryRun();
}
