using System.Collections.Generic;

public static class HCQuestNoExt
{
	/// <summary>
	/// QuestMaster.CheckQuestState の結果 (添字 i がクエスト番号 i+1) から
	/// 達成したクエスト番号を "1,3" の形にする (D002 の cleared_quest_no)
	/// </summary>
	public static string ToQuestNoCSV(this bool[] quests)
	{
		if (quests == null)
		{
			return string.Empty;
		}
		var nos = new List<string>();
		for (int i = 0; i < quests.Length; i++)
		{
			if (quests[i])
			{
				nos.Add((i + 1).ToString());
			}
		}
		return string.Join(",", nos.ToArray());
	}
}
