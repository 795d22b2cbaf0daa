/*
 * Loads the awake-skill table from CSV text into one static instance and answers lookups by skill
 * ID. Each level row carries a skill code, comma-separated parameters and up to three unlock
 * conditions. AwakeSkillEntry feeds those conditions, one level at a time, to an AwakeSkillJudge
 * to find the highest unlocked level. Fixed static tables map character IDs to awake-skill IDs and
 * awake-skill IDs to SA IDs, and these are used to build SAInfo lists. InitInstance must run
 * before GetSAName, GetSkillEntry, GetSkillEntries or GetAvailableSAIDs, which all read the
 * instance.
 */
using System;
using System.Collections.Generic;

public class AwakeSkillMaster
{
	public class SAInfo
	{
		public int AwakeID;
		public int SAID;
		public float[] Parameters;
		public float[] ParametersRatio;
		public float[] ParametersMinus100;
		public float[] ParametersMinus100Ratio;

		/// <summary>
		/// Derives three views from Parameters. For example, 120 gives a ratio of 1.2, a minus-100
		/// value of 20 and a minus-100 ratio of 0.2. Parameters must be set first.
		/// </summary>
		public void CalcPercent()
		{
			this.ParametersRatio = this.Parameters.Map((float f) => f / 100f);
			this.ParametersMinus100 = this.Parameters.Map((float f) => f - 100f);
			this.ParametersMinus100Ratio = this.ParametersMinus100.Map((float f) => f / 100f);
		}
	}

	public class AwakeSkillEntry
	{
		public int AwakeSkillId;

		public string AwakeSkillName;

		public Dictionary<int, AwakeSkillMaster.AwakeSkillLevelEntry> Entries;

		public AwakeSkillEntry()
		{
			this.Entries = new Dictionary<int, AwakeSkillMaster.AwakeSkillLevelEntry>();
		}

		/// <summary>
		/// Walks levels 1, 2, 3 and so on, loading each level's conditions into one reused judge.
		/// It returns the last level whose conditions all passed. With entries 1 to 3, where levels
		/// 1 and 2 pass and level 3 fails, the result is 2. It stops at the first missing level
		/// number, so a gap ends the walk, and a skill with no level 1 returns 0.
		/// </summary>
		public int JudgeCurrentLevel(HSDLocalDocuments doc)
		{
			AwakeSkillJudge awakeSkillJudge = new AwakeSkillJudge();
			int num = 0;
			do
			{
				num++;
				if (!this.Entries.ContainsKey(num))
				{
					return num - 1;
				}
				this.Entries[num].SetCond(awakeSkillJudge);
			}
			while (awakeSkillJudge.JudgeAll(doc));
			return num - 1;
		}

		/// <summary>
		/// Same walk as JudgeCurrentLevel, but the conditions are judged against the given
		/// character and level instead of the document's current character.
		/// </summary>
		public int JudgeCurrentLevelByCharID(HSDLocalDocuments doc, int charId, int level)
		{
			AwakeSkillJudge awakeSkillJudge = new AwakeSkillJudge();
			int num = 0;
			do
			{
				num++;
				if (!this.Entries.ContainsKey(num))
				{
					return num - 1;
				}
				this.Entries[num].SetCond(awakeSkillJudge);
			}
			while (awakeSkillJudge.JudgeAllByCharID(doc, charId, level));
			return num - 1;
		}
	}

	public class AwakeSkillLevelEntry
	{
		public int AwakeSkillId;

		public int Level;

		public string Description;

		public string Cond1;

		public string Cond2;

		public string Cond3;

		public string SkillCode;

		private string _params;

		public string[] PreparedParameters;

		public float[] PreparedParametersF;

		public float[] PreparedParametersFMinus100;

		public float[] PreparedParametersFMinus100Ratio;

		public float[] PreparedParametersFRatio;

		public string Params
		{
			get
			{
				return this._params;
			}
			// Recomputes every prepared array on each assignment. Entries that do not parse become
			// 0, and the minus-100 ratio is built from the minus-100 values, so "150" gives 1.5,
			// 50 and 0.5.
			set
			{
				this._params = value;
				this.PreparedParameters = this._params.Split(new char[]
				{
					','
				});
				this.PreparedParametersF = this.PreparedParameters.Map((string e) => e.ToFlaotOr(0f));
				this.PreparedParametersFMinus100 = this.PreparedParametersF.Map((float e) => e - 100f);
				this.PreparedParametersFRatio = this.PreparedParametersF.Map((float e) => e / 100f);
				this.PreparedParametersFMinus100Ratio = this.PreparedParametersFMinus100.Map((float e) => e / 100f);
			}
		}

		/// <summary>
		/// Copies all three conditions, including null or empty ones, so nothing from a previously
		/// loaded level remains in the judge.
		/// </summary>
		public void SetCond(AwakeSkillJudge asj)
		{
			asj.Cond1 = this.Cond1;
			asj.Cond2 = this.Cond2;
			asj.Cond3 = this.Cond3;
		}

		public bool IsRelatedToMaxHP()
		{
			return CSExt.ContainsSafety(this.SkillCode, "max_hp_up");
		}

		public bool IsRestWell()
		{
			return CSExt.ContainsSafety(this.SkillCode, "rest_well");
		}
	}

	public class AwakeSkillLevelEntries
	{
		public AwakeSkillMaster.AwakeSkillLevelEntry[] Entries;

		/// <summary>
		/// Null slots are skipped. Each max_hp_up entry scales the running value by its whole
		/// Params string read as one integer percent, so several such entries compound.
		/// </summary>
		public int CalcMaxHP(int sourceMaxHP)
		{
			int num = sourceMaxHP;
			foreach (AwakeSkillMaster.AwakeSkillLevelEntry awakeSkillLevelEntry in this.Entries)
			{
				if (awakeSkillLevelEntry != null && awakeSkillLevelEntry.IsRelatedToMaxHP())
				{
					// Integer arithmetic multiplies before dividing and truncates the result: 999
					// with "115" gives 114885 / 100 = 1148.
					num = num * awakeSkillLevelEntry.Params.ToInt32Or(0) / 100;
				}
			}
			return num;
		}

		/// <summary>
		/// Each rest_well entry overwrites the result rather than combining with it, so the last
		/// such entry wins. With none, the result is 1.0.
		/// </summary>
		public double CalcRecoverCorbal()
		{
			double result = 1.0;
			foreach (AwakeSkillMaster.AwakeSkillLevelEntry awakeSkillLevelEntry in this.Entries)
			{
				if (awakeSkillLevelEntry != null && awakeSkillLevelEntry.IsRestWell())
				{
					// "200" gives 0.5. Params that parse to 0 give positive infinity, because this
					// is a double division.
					result = 100.0 / (double)awakeSkillLevelEntry.Params.ToInt32Or(0);
				}
			}
			return result;
		}
	}

	/// <summary>
	/// Maps a character ID to its three awake-skill IDs. GetAvailableSAIDs uses it to filter out
	/// other characters' skills.
	/// </summary>
	private static readonly Dictionary<int, List<int>> SAAwakeIds;

	public static readonly Dictionary<int, int> AwakeIdToSAId;

	public static readonly Dictionary<int, int> SAIdToAwakeId;

	private static AwakeSkillMaster theInstance;

	/// <summary>
	/// Skill entries keyed by awake-skill ID, filled only by InitInstance.
	/// </summary>
	private Dictionary<int, AwakeSkillMaster.AwakeSkillEntry> SkillEntries;

	public AwakeSkillMaster()
	{
		this.SkillEntries = new Dictionary<int, AwakeSkillMaster.AwakeSkillEntry>();
	}

	static AwakeSkillMaster()
	{
		AwakeSkillMaster.SAAwakeIds = new Dictionary<int, List<int>>();
		List<int> value = new List<int>
		{
			1,
			2,
			6
		};
		AwakeSkillMaster.SAAwakeIds[1] = value;
		List<int> value2 = new List<int>
		{
			9,
			10,
			14
		};
		AwakeSkillMaster.SAAwakeIds[2] = value2;
		List<int> value3 = new List<int>
		{
			17,
			18,
			22
		};
		AwakeSkillMaster.SAAwakeIds[3] = value3;
		List<int> value4 = new List<int>
		{
			25,
			26,
			30
		};
		AwakeSkillMaster.SAAwakeIds[4] = value4;
		List<int> value5 = new List<int>
		{
			33,
			34,
			38
		};
		AwakeSkillMaster.SAAwakeIds[5] = value5;
		List<int> value6 = new List<int>
		{
			41,
			42,
			46
		};
		AwakeSkillMaster.SAAwakeIds[6] = value6;
		List<int> value7 = new List<int>
		{
			49,
			50,
			54
		};
		AwakeSkillMaster.SAAwakeIds[7] = value7;
		List<int> value8 = new List<int>
		{
			57,
			58,
			62
		};
		AwakeSkillMaster.SAAwakeIds[8] = value8;
		List<int> value9 = new List<int>
		{
			65,
			66,
			70
		};
		AwakeSkillMaster.SAAwakeIds[9] = value9;
		List<int> value10 = new List<int>
		{
			73,
			74,
			78
		};
		AwakeSkillMaster.SAAwakeIds[10] = value10;
		// Character 11 uses the same three awake IDs as character 4.
		List<int> value11 = new List<int>
		{
			25,
			26,
			30
		};
		AwakeSkillMaster.SAAwakeIds[11] = value11;
		List<int> value12 = new List<int>
		{
			81,
			82,
			86
		};
		AwakeSkillMaster.SAAwakeIds[12] = value12;
		List<int> value13 = new List<int>
		{
			89,
			90,
			94
		};
		AwakeSkillMaster.SAAwakeIds[13] = value13;
		AwakeSkillMaster.AwakeIdToSAId = new Dictionary<int, int>();
		AwakeSkillMaster.AwakeIdToSAId[1] = 3;
		AwakeSkillMaster.AwakeIdToSAId[2] = 5;
		AwakeSkillMaster.AwakeIdToSAId[6] = 21;
		AwakeSkillMaster.AwakeIdToSAId[9] = 11;
		AwakeSkillMaster.AwakeIdToSAId[10] = 2;
		AwakeSkillMaster.AwakeIdToSAId[14] = 10;
		AwakeSkillMaster.AwakeIdToSAId[17] = 3;
		AwakeSkillMaster.AwakeIdToSAId[18] = 12;
		AwakeSkillMaster.AwakeIdToSAId[22] = 14;
		AwakeSkillMaster.AwakeIdToSAId[25] = 11;
		AwakeSkillMaster.AwakeIdToSAId[26] = 8;
		AwakeSkillMaster.AwakeIdToSAId[30] = 7;
		AwakeSkillMaster.AwakeIdToSAId[33] = 6;
		AwakeSkillMaster.AwakeIdToSAId[34] = 5;
		AwakeSkillMaster.AwakeIdToSAId[38] = 1;
		AwakeSkillMaster.AwakeIdToSAId[41] = 3;
		AwakeSkillMaster.AwakeIdToSAId[42] = 12;
		AwakeSkillMaster.AwakeIdToSAId[46] = 9;
		AwakeSkillMaster.AwakeIdToSAId[49] = 3;
		AwakeSkillMaster.AwakeIdToSAId[50] = 8;
		AwakeSkillMaster.AwakeIdToSAId[54] = 17;
		AwakeSkillMaster.AwakeIdToSAId[57] = 18;
		AwakeSkillMaster.AwakeIdToSAId[58] = 20;
		AwakeSkillMaster.AwakeIdToSAId[62] = 15;
		AwakeSkillMaster.AwakeIdToSAId[65] = 6;
		AwakeSkillMaster.AwakeIdToSAId[66] = 13;
		AwakeSkillMaster.AwakeIdToSAId[70] = 16;
		AwakeSkillMaster.AwakeIdToSAId[73] = 22;
		AwakeSkillMaster.AwakeIdToSAId[74] = 12;
		AwakeSkillMaster.AwakeIdToSAId[78] = 23;
		AwakeSkillMaster.AwakeIdToSAId[81] = 24;
		AwakeSkillMaster.AwakeIdToSAId[82] = 5;
		AwakeSkillMaster.AwakeIdToSAId[86] = 25;
		AwakeSkillMaster.AwakeIdToSAId[89] = 26;
		AwakeSkillMaster.AwakeIdToSAId[90] = 20;
		AwakeSkillMaster.AwakeIdToSAId[94] = 27;
		// Inverts AwakeIdToSAId. Several awake IDs share an SA ID, for example 3, and only the
		// pair enumerated last survives for such a value.
		AwakeSkillMaster.SAIdToAwakeId = new Dictionary<int, int>();
		foreach (KeyValuePair<int, int> keyValuePair in AwakeSkillMaster.AwakeIdToSAId)
		{
			AwakeSkillMaster.SAIdToAwakeId[keyValuePair.Value] = keyValuePair.Key;
		}
	}

	/// <summary>
	/// Looks up the character's awake IDs, which throws for an unlisted charId. It then keeps each
	/// awake ID in workCurrentAwakeLevel whose level is above 0 and that belongs to that character.
	/// It reads that level's parsed parameters and computes the percent views. The level must exist
	/// in the skill's Entries, or the indexer throws.
	/// </summary>
	public static List<AwakeSkillMaster.SAInfo> GetAvailableSAIDs(int charId, Dictionary<int, int> workCurrentAwakeLevel)
	{
		List<AwakeSkillMaster.SAInfo> list = new List<AwakeSkillMaster.SAInfo>();
		List<int> list2 = AwakeSkillMaster.SAAwakeIds[charId];
		foreach (KeyValuePair<int, int> keyValuePair in workCurrentAwakeLevel)
		{
			if (keyValuePair.Value > 0)
			{
				if (list2.Contains(keyValuePair.Key))
				{
					AwakeSkillMaster.SAInfo saInfo = new AwakeSkillMaster.SAInfo();
					saInfo.AwakeID = keyValuePair.Key;
					saInfo.Parameters = AwakeSkillMaster.GetSkillEntry(saInfo.AwakeID).Entries[keyValuePair.Value].PreparedParametersF;
					saInfo.CalcPercent();
					// Every awake ID listed in SAAwakeIds has a mapping here, so the fallback of 3
					// applies only if the tables diverge.
					if (!AwakeSkillMaster.AwakeIdToSAId.ContainsKey(keyValuePair.Key))
					{
						saInfo.SAID = 3;
					}
					else
					{
						saInfo.SAID = AwakeSkillMaster.AwakeIdToSAId[keyValuePair.Key];
					}
					list.Add(saInfo);
				}
			}
		}
		return list;
	}

	/// <summary>
	/// Returns an empty string when the SA ID has no awake ID or that awake ID was not loaded from
	/// the table.
	/// </summary>
	public static string GetSAName(int SAId)
	{
		if (!AwakeSkillMaster.SAIdToAwakeId.ContainsKey(SAId))
		{
			return string.Empty;
		}
		int key = AwakeSkillMaster.SAIdToAwakeId[SAId];
		if (!AwakeSkillMaster.theInstance.SkillEntries.ContainsKey(key))
		{
			return string.Empty;
		}
		return AwakeSkillMaster.theInstance.SkillEntries[key].AwakeSkillName;
	}

	public static string AssetBundlePath
	{
		get
		{
			return "assets/exportitemroot/tables/awake_skill_master.txt.mobile";
		}
	}

	/// <summary>
	/// Returns null for an ID not present in the loaded table.
	/// </summary>
	public static AwakeSkillMaster.AwakeSkillEntry GetSkillEntry(int asid)
	{
		if (!AwakeSkillMaster.theInstance.SkillEntries.ContainsKey(asid))
		{
			return null;
		}
		return AwakeSkillMaster.theInstance.SkillEntries[asid];
	}

	/// <summary>
	/// Builds an array parallel to asid. A slot is null when no current level is recorded for that
	/// ID or the skill has no entry for that level. CalcMaxHP and CalcRecoverCorbal skip those
	/// nulls. An ID that has a level but is absent from the table makes GetSkillEntry return null,
	/// and the Entries access throws.
	/// </summary>
	public static AwakeSkillMaster.AwakeSkillLevelEntries GetSkillEntries(int[] asid, Dictionary<int, int> currentLevel)
	{
		AwakeSkillMaster.AwakeSkillLevelEntry[] array = new AwakeSkillMaster.AwakeSkillLevelEntry[asid.Length];
		for (int i = 0; i < asid.Length; i++)
		{
			if (!currentLevel.ContainsKey(asid[i]))
			{
				array[i] = null;
			}
			else
			{
				Dictionary<int, AwakeSkillMaster.AwakeSkillLevelEntry> entries = AwakeSkillMaster.GetSkillEntry(asid[i]).Entries;
				if (!entries.ContainsKey(currentLevel[asid[i]]))
				{
					array[i] = null;
				}
				else
				{
					array[i] = entries[currentLevel[asid[i]]];
				}
			}
		}
		return new AwakeSkillMaster.AwakeSkillLevelEntries
		{
			Entries = array
		};
	}

	/// <summary>
	/// Replaces any earlier instance. Rows whose first column is not numeric are ignored.
	/// </summary>
	public static void InitInstance(string str)
	{
		AwakeSkillMaster.theInstance = new AwakeSkillMaster();
		List<List<string>> list = CSVReader.ParseCSV(str);
		int num = 0;
		AwakeSkillMaster.AwakeSkillEntry awakeSkillEntry = null;
		foreach (List<string> list2 in list)
		{
			if (list2[0].IsNumeric(out num))
			{
				// A numbered row with empty code, parameter and first-condition columns starts a
				// new skill. The skill being built is stored before it is replaced. A later skill
				// with the same ID overwrites an earlier one.
				if (string.IsNullOrEmpty(list2[2]) && string.IsNullOrEmpty(list2[3]) && string.IsNullOrEmpty(list2[4]))
				{
					if (awakeSkillEntry != null)
					{
						AwakeSkillMaster.theInstance.SkillEntries[awakeSkillEntry.AwakeSkillId] = awakeSkillEntry;
					}
					awakeSkillEntry = new AwakeSkillMaster.AwakeSkillEntry();
					awakeSkillEntry.AwakeSkillId = list2[0].ToInt32Or(0);
					awakeSkillEntry.AwakeSkillName = list2[1];
				}
				else if (awakeSkillEntry != null)
				{
					// A level row needs at least seven columns. Level rows before the first skill
					// row are dropped, because no skill is being built yet.
					AwakeSkillMaster.AwakeSkillLevelEntry awakeSkillLevelEntry = new AwakeSkillMaster.AwakeSkillLevelEntry();
					awakeSkillLevelEntry.AwakeSkillId = awakeSkillEntry.AwakeSkillId;
					awakeSkillLevelEntry.Level = list2[0].ToInt32Or(0);
					awakeSkillLevelEntry.Description = list2[1];
					awakeSkillLevelEntry.SkillCode = list2[2];
					awakeSkillLevelEntry.Params = list2[3];
					awakeSkillLevelEntry.Cond1 = list2[4];
					awakeSkillLevelEntry.Cond2 = list2[5];
					awakeSkillLevelEntry.Cond3 = list2[6];
					awakeSkillEntry.Entries[awakeSkillLevelEntry.Level] = awakeSkillLevelEntry;
				}
			}
		}
		// The last skill has no following header row to trigger its storage, so it is stored here.
		if (awakeSkillEntry != null)
		{
			AwakeSkillMaster.theInstance.SkillEntries[awakeSkillEntry.AwakeSkillId] = awakeSkillEntry;
		}
	}
}
