/*
 * Parses two CSV tables into one static instance. The first table gives per-enemy stats keyed by
 * EnemyId, and the second gives per-monster master data keyed by MonsterId. While parsing, the
 * loader derives ready-to-use values from stat and text columns: resistance ratios, elemental
 * attack bonuses, bad-status chances, guard and buff. The impl entries reach their master data
 * through a static dictionary, which InitInstance sets only after both tables are read, so
 * GetEnemyType and GetMasterData work only after that call.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;

using UniRx;

public class Monsters {
	
	public static Monsters theInstance;
	public Dictionary<int, MonsterImplEntry> MonstersList;
	public Dictionary<int, MonsterMasterEntry> MonsterMastersList;
	
	/// <summary>
	/// モンスターリストのデータのCSVのパス
	/// </summary>
	public static string AssetBundlePath {
		get {
			return  "assets/exportitemroot/tables/monster_impl_data.txt.mobile";
		}
	}
	
	public static string AssetBundlePath2 {
		get {
			return  "assets/exportitemroot/tables/monster_master.txt.mobile";
		}
	}
	
	public Monsters() {
		this.MonstersList = new Dictionary<int, MonsterImplEntry>();
		this.MonsterMastersList = new Dictionary<int, MonsterMasterEntry>();
	}
	
	public static Monsters GetInstance() {
		return theInstance;
	}
	
	/// <summary>
	/// Uses the dictionary indexer, so an EnemyId missing from the table throws
	/// KeyNotFoundException instead of returning null.
	/// </summary>
	public static Monsters.MonsterImplEntry GetImplementedMonsterDataByEID(int eid) {
		return theInstance.MonstersList[eid];
	}
	
	public static void InitInstance( string str, string str2) {
		theInstance = new Monsters();
		var lines = CSVReader.ParseCSV(str);
		foreach (var line in lines) {
			// Rows with an empty monster id column are skipped. The other numeric columns go
			// through int.Parse or float.Parse, so a non-numeric cell throws and stops the load.
			if (String.IsNullOrEmpty( line[1])) continue;
			MonsterImplEntry data = new MonsterImplEntry();
			
			data.EnemyId = int.Parse(line[0]);
			data.MonsterId = int.Parse(line[1]);
			data.Lv = int.Parse(line[3]);
			data.HP = int.Parse(line[4]);
			data.Attack = float.Parse(line[5]);
			data.DamageRatio = float.Parse(line[6]);
			data.ExP = int.Parse(line[7]);
			data.Gold = int.Parse(line[8]);
			// The large, medium and small crystal fields are all read from column 9, so they hold
			// the same value.
			data.CrystalLg = int.Parse(line[9]);
			data.CrystalMd = int.Parse(line[9]);
			data.CrystalSm = int.Parse(line[9]);
			data.RegFire = int.Parse(line[10]);
			data.RegWater = int.Parse(line[11]);
			data.RegPlant = int.Parse(line[12]);
			data.RegLight = int.Parse(line[13]);
			data.RegDark = int.Parse(line[14]);
			
			// Each resistance is turned into a ratio with its sign flipped, for example RegFire 30
			// gives -0.3 and RegFire -50 gives 0.5.
			data.WorkRegFireRatio	= calcPercentRatio( (int)data.RegFire);
			data.WorkRegWaterRatio 	= calcPercentRatio( (int)data.RegWater);
			data.WorkRegPlantRatio	= calcPercentRatio( (int)data.RegPlant);
			data.WorkRegLightRatio	= calcPercentRatio( (int)data.RegLight);
			data.WorkRegDarkRatio	= calcPercentRatio( (int)data.RegDark);
			
						
			data.SpecialParams = line[15];
			data.EtcParams = line[16];
			// The special columns go up to index 48, so they are read only when the row has at
			// least 49 cells. Shorter rows keep these fields null and the derived values at their
			// defaults.
			if (line.Count >= 49) {
				data.SpecialInfo	 		= line[45];
				data.SpecialAttackInfo 		= line[46];
				data.SpecialDefenceInfo 	= line[47];
				data.SpecialEffect			= line[48];
				
				// The special attack text has the form "kind:value[:value]", for example "火:20"
				// sets WorkAttackFire to 20. Kinds that match no branch change nothing.
				var work1 = data.SpecialAttackInfo.Split(new []{':'});
				if (work1.Length > 1) {
					if( work1[0].CompareTo("火") == 0) {
						data.WorkAttackFire = work1[1].ToInt32();
					}
					if( work1[0].CompareTo("水") == 0) {
						data.WorkAttackWater = work1[1].ToInt32();
					}
					// Both "樹" and "木" map to the wood attack.
					if( work1[0].CompareTo("樹") == 0 || work1[0].CompareTo("木") == 0) {
						data.WorkAttackWood = work1[1].ToInt32();
					}
					if( work1[0].CompareTo("光") == 0) {
						data.WorkAttackLight = work1[1].ToInt32();
					}
					if( work1[0].CompareTo("闇") == 0) {
						data.WorkAttackDark = work1[1].ToInt32();
					}
					if( work1[0].CompareTo("無") == 0) {
						data.WorkAttackNormal = work1[1].ToInt32();
					}
					
					// Poison and acid need a third part for the damage, as in "毒:30%:5", which
					// gives Poison 30 and PoisonDamage 5. Stun reads only the percentage.
					if( work1[0].CompareTo("毒") == 0) {
						var w2 = work1[1].Replace("%", string.Empty);
						data.WorkBadStatus.Poison 		= w2.ToInt32();
						data.WorkBadStatus.PoisonDamage	= work1[2].ToInt32();
					}
					if( work1[0].CompareTo("気絶") == 0) {
						var w2 = work1[1].Replace("%", string.Empty);
						data.WorkBadStatus.Stun			= w2.ToInt32();
					}
					if( work1[0].CompareTo("酸") == 0) {
						var w2 = work1[1].Replace("%", string.Empty);
						data.WorkBadStatus.Acid 		= w2.ToInt32();
						data.WorkBadStatus.AcidDamage	= work1[2].ToInt32();
					}
				}
				var work2 = data.SpecialDefenceInfo.Split(new []{':'});
				if (work2.Length > 1) {
					if( work2[0].CompareTo("ガード") == 0) {
						var w2 = work2[1].Replace("%", string.Empty);
						data.WorkGuard = w2.ToInt32();
					} else {
						// ガード以外はここでは扱わない。味方の場合だけ。
						data.WorkGuard = 0;
					}
				}
				// The effect text "a:b" becomes WorkBuff (a, b) with "%" removed, for example
				// "10%:20" gives (10, 20). Text without a colon leaves WorkBuff null.
				var work3 = data.SpecialEffect.Split( ':');
				if (work3.Length > 1) {
					var effectStr1 = work3[0].Replace("%", String.Empty);
					var effectStr2 = work3[1].Replace("%", String.Empty);
					data.WorkBuff = UniRx.Tuple.Create( effectStr1.ToInt32(), effectStr2.ToInt32());
				}
			}
			
			theInstance.MonstersList[ data.EnemyId] = data;
		}
		
		// Receives the instance before the master table is read. Its MonsterMastersList is the
		// same dictionary that is filled below, so it sees the master rows once loading finishes.
		FloorWaves.WaveEventEntry.RelatedEntry = theInstance;
		
		lines = CSVReader.ParseCSV( str2);
		foreach (var line in lines) {
			// In the master table, each race flag is true for any cell other than "0", an empty
			// cell included. The resistance and speed columns fall back to 0 when they cannot be
			// parsed.
			if (String.IsNullOrEmpty( line[0])) continue;
			MonsterMasterEntry mmEntry = new MonsterMasterEntry();

			mmEntry.MonsterId 	= int.Parse(line[0]);
			mmEntry.SsaxName	= line[1];
			mmEntry.Size		= line[2];
			mmEntry.Weight = line[4].ToInt32();
			mmEntry.FlagDragon = line[23] != "0";
			mmEntry.FlagMagic  = line[24] != "0";
			mmEntry.FlagUndead = line[25] != "0";
			mmEntry.FlagFlying = line[26] != "0";
			mmEntry.FlagNature = line[27] != "0";
			mmEntry.FlagDemon  = line[28] != "0";
			mmEntry.FlagHard   = line[29] != "0";
			mmEntry.FlagSmall  = line[30] != "0";
			mmEntry.FlagLarge  = line[31] != "0";
			mmEntry.RegPoison 			= line[32].ToInt32Or( 0);
			mmEntry.RegStun 			= line[33].ToInt32Or( 0);
			mmEntry.RegSealed 			= line[34].ToInt32Or( 0);
			mmEntry.RegFreeze 			= line[35].ToInt32Or( 0);
			mmEntry.RegAttrWeakness		= line[36].ToInt32Or( 0);
			mmEntry.BasicMoveSpeed		= line[37].ToFlaotOr( 0);
			mmEntry.AttackInfo			= line[38];
			mmEntry.OtherInfo			= line[39];
			mmEntry.SpecialInfo			= line[40];

			theInstance.MonsterMastersList[ mmEntry.MonsterId] = mmEntry;
		}
		
		// This must follow the master parse, because every impl entry reads master data through
		// this static dictionary.
		MonsterImplEntry.RelatedMonsters = theInstance.MonsterMastersList;
	}
	
	/// <summary>
	/// Does a linear scan of the master table and returns the first match. When no name matches it
	/// returns 1.
	/// </summary>
	public static int GetMonsterIdBySSAXName(string str) {
		foreach( var pair in theInstance.MonsterMastersList) {
			if( pair.Value.SsaxName == str) {
				return pair.Value.MonsterId;
			}
		}
		return 1;
	}

	/// <summary>
	/// HP/AP表記を割合(-1.0~1.0)に変換する
	/// </summary>
	/// <returns>The percent ratio.</returns>
	/// <param name="percent">Percent. param is minus value</param>
	static private float calcPercentRatio( int percent) {
		// For example, percent 25 gives -0.25 and percent -40 gives 0.4.
		return ( -percent /100f);
	}
	
	public class MonsterMasterEntry {
		public 	int MonsterId;
		public	string SsaxName;
		public 	string Size;
		public	int 	Weight;
		public	float BasicMoveSpeed;
		public	string AttackInfo;
		public	string OtherInfo;
		public	string SpecialInfo;
		
		/// <summary>
		/// 竜
		/// </summary>
		public	bool FlagDragon;
		/// <summary>
		/// 魔
		/// </summary>
		public 	bool FlagMagic;
		/// <summary>
		/// 不
		/// </summary>
		public 	bool FlagUndead;
		/// <summary>
		/// 飛
		/// </summary>
		public 	bool FlagFlying;
		/// <summary>
		/// 自
		/// </summary>
		public 	bool FlagNature;
		/// <summary>
		/// 悪
		/// </summary>
		public 	bool FlagDemon;
		/// <summary>
		/// 硬
		/// </summary>
		public 	bool FlagHard;
		/// <summary>
		/// 小
		/// </summary>
		public 	bool FlagSmall;
		/// <summary>
		/// 大
		/// </summary>
		public 	bool FlagLarge;

		public	float RegPoison;
		public	float RegStun;
		public	float RegSealed;
		public	float RegFreeze;
		public	float RegAttrWeakness;
		
		/// <summary>
		/// Only indexes 0 to 3 are mapped, to dragon, magic, undead and flying. Any other index
		/// returns false even though more flags exist.
		/// </summary>
		public bool CheckRaceFlag( int swi) {
		    switch (swi) {
		      case 0 : return FlagDragon;
		      case 1 : return FlagMagic;
		      case 2 : return FlagUndead;
		      case 3 : return FlagFlying;
		      default : return false;
		    }
		}
	}

    public class MonsterImplEntry
    {
		public MonsterImplEntry() {
			
		}
		
		/// <summary>
		/// Throws if MonsterId has no master row or if InitInstance has not run.
		/// </summary>
		public virtual HSDEnemyType GetEnemyType() {
			return RelatedMonsters[ MonsterId].SsaxName.ToHSDEnemyType();
		}
		
		public static Dictionary<int, MonsterMasterEntry> RelatedMonsters;
	    public int EnemyId;
	    public int MonsterId;
	    public int Lv;
	    public float Attack;
	    public int HP;
	    public float DamageRatio;
	    public int ExP;
	    public int Gold;
	    public int CrystalLg;
	    public int CrystalMd;
	    public int CrystalSm;
	    public int RegFire;
	    public int RegWater;
	    public int RegPlant;
	    public int RegLight;
	    public int RegDark;
	    public string SpecialParams;
	    public string EtcParams;
		public string SpecialInfo;
		public string SpecialAttackInfo;
		public string SpecialDefenceInfo;
		public string SpecialEffect;

		public int WorkAttackFire;
		public int WorkAttackWater;
		public int WorkAttackWood;
		public int WorkAttackLight;
		public int WorkAttackDark;
		public int WorkAttackNormal;
		public float WorkRegFireRatio;
		public float WorkRegWaterRatio;
		public float WorkRegPlantRatio;
		public float WorkRegLightRatio;
		public float WorkRegDarkRatio;
		public int WorkGuard;
		public UniRx.Tuple<int, int> WorkBuff;
		
		public BadStatusParam WorkBadStatus = new BadStatusParam();
		
		public MonsterMasterEntry GetMasterData() {
			return RelatedMonsters[ MonsterId];
		}

		/// <summary>
		/// The attribute index runs 0 to 4 for fire, water, plant, light and dark. A negative
		/// resistance means weak, so RegWater -20 gives true for attr 1.
		/// </summary>
		public bool GetIsWeakAttr(int attr) {
			switch (attr) {
				case 0: return RegFire <0;
				case 1: return RegWater < 0;
				case 2: return RegPlant < 0;
				case 3: return RegLight < 0;
				case 4: return RegDark < 0;
			}
			return false;
		}
    }
}
