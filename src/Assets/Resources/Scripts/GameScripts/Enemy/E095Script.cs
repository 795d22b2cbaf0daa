/*
 * Splits like E090 but replaces the damage step, so it spawns an E095 copy carrying only the
 * current HP, without calling the base damage step or copying MaxHP.
 */
using UnityEngine;

/// <summary>
/// E095Script class
/// </summary>
public class E095Script : E090Script
{
	protected override void OnDamagedProcess()
	{
		if (!DuplicatedFlag)
		{
			E095Script t = theStage.CreateEnemy<E095Script>(this.RefData, this.transform.position.x);
			t.duplicateHP = this.CurrentHP;
			t.SetDuplicating();
			DuplicatedFlag = true;
		}
	}
}
