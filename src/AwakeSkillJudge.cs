/*
 * Checks up to three condition strings against progress: a "C_LV_" condition needs a level at
 * least the number after the prefix, a "BEAT_ENEMY_" condition passes two parsed numbers to an
 * enemy-defeat check, and any other condition passes.
 */
using System;

public class AwakeSkillJudge
{
	private const string CharaLevel = "C_LV_";

	private const string BeatEnemies = "BEAT_ENEMY_";

	public string Cond1;

	public string Cond2;

	public string Cond3;

	/// <summary>
	/// Short-circuits: once one condition fails, the later ones are not checked. Null or empty
	/// conditions count as met.
	/// </summary>
	public bool JudgeAll(HSDLocalDocuments doc)
	{
		return this.Judge(this.Cond1, doc) && this.Judge(this.Cond2, doc) && this.Judge(this.Cond3, doc);
	}

	public bool JudgeAllByCharID(HSDLocalDocuments doc, int charId, int level)
	{
		return this.JudgeByCharID(this.Cond1, doc, charId, level) && this.JudgeByCharID(this.Cond2, doc, charId, level) && this.JudgeByCharID(this.Cond3, doc, charId, level);
	}

	public bool Judge(string c, HSDLocalDocuments doc)
	{
		if (string.IsNullOrEmpty(c))
		{
			return true;
		}
		if (c.StartsWith("C_LV_"))
		{
			int b = c.ParseSubString("C_LV_".Length);
			return doc.CurrentLevel >= b;
		}
		if (!c.StartsWith("BEAT_ENEMY_"))
		{
			return true;
		}
		// The code reads array[0] and array[1], so the text after the prefix must yield at least
		// two numbers.
		int[] array = c.ParseSubStringAsArray("BEAT_ENEMY_".Length, new char[]
		{
			'_'
		});
		return doc.CheckTotalBeatEnemyCountForCurrentChar(array[0], array[1]);
	}

	public bool JudgeByCharID(string c, HSDLocalDocuments doc, int charId, int level)
	{
		if (string.IsNullOrEmpty(c))
		{
			return true;
		}
		if (c.StartsWith("C_LV_"))
		{
			int b = c.ParseSubString("C_LV_".Length);
			return level >= b;
		}
		if (!c.StartsWith("BEAT_ENEMY_"))
		{
			return true;
		}
		int[] array = c.ParseSubStringAsArray("BEAT_ENEMY_".Length, new char[]
		{
			'_'
		});
		return doc.CheckTotalBeatEnemyCount(array[0], array[1], charId);
	}
}
