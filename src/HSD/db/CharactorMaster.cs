/*
 * Holds per-character level tables loaded from CSV into a shared instance, indexed as
 * table[charaId][level]. InitInstance must run first; it stores the rows and then writes each
 * level's cumulative experience into TotalExpWork. GetEntry and GetMaxEntry throw on missing keys,
 * while GetAttack and GetDefence return zero, and GetActiveStatus applies the player's awake-skill
 * adjustments on top of the base row.
 */
using System.Collections.Generic;

using UnityEngine;

public class CharactorMaster {
  public class CharLevelUpTableEntry {
    public int CharId;
    public int Level;
    public int MaxHP;
    public int BaseStrength;
    public int BaseDefence;
    public int RequiredExp;
    public int RequiredCrystalS;
    public int RequiredCrystalM;
    public int RequiredCrystalL;

    public int TotalExpWork;

    public CharLevelUpTableEntry() { }

    /// <summary>
    /// Copies base stats only; RestCorbal starts at 1 and GetActiveStatus replaces it.
    /// </summary>
    public CharStatusEntry CreateStatusEntry() {
      var e = new CharStatusEntry();
      e.CharId = this.CharId;
      e.Level = this.Level;
      e.TotalMaxHP = this.MaxHP;
      e.TotalStrength = this.BaseStrength;
      e.TotalDefence = this.BaseDefence;
      e.RestCorbal = 1;
      return e;
    }

    public bool IsCapped() {
      return this.Level >= 40;
    }

  }
  private static CharactorMaster theInstance;

  public Dictionary<int, Dictionary<int, CharLevelUpTableEntry>> table;

  public static string AssetBundlePath { 
    get {
      return "assets/exportitemroot/tables/char_tables.txt.mobile";
    }
  }

  public CharactorMaster() {
    table = new Dictionary<int, Dictionary<int, CharLevelUpTableEntry>>();
  }

  /// <summary>
  /// A level below 1 or a negative id yields a blank entry with only CharId set and all stats zero;
  /// otherwise a missing id or level throws KeyNotFoundException.
  /// </summary>
  public static CharLevelUpTableEntry GetEntry(int i, int currentLevel) {
    if (currentLevel < 1 || i < 0) {
      var entry = new CharLevelUpTableEntry();
      entry.CharId = i;
      return entry;
    }

    return theInstance.table[i][currentLevel];
  }

  /// <summary>
  /// Spends totalExp level by level and returns the first level whose RequiredExp exceeds what is
  /// left. With requirements 100, 200, 300 and totalExp 250, level 1 leaves 150, which is under
  /// 200, so level 2 is returned. Levels must be keyed 1..Count without gaps, and exp covering
  /// every level returns the last one.
  /// </summary>
  public static CharLevelUpTableEntry GetMaxEntry(int charaId, int totalExp) {
    var targetLevelcapTable = theInstance.table[charaId];
    var curExp = totalExp;
    for (int i = 1; i <= targetLevelcapTable.Count; ++i) {
      if (curExp < targetLevelcapTable[i].RequiredExp) {
        return targetLevelcapTable[i];
      }
      curExp -= targetLevelcapTable[i].RequiredExp;
    }

    return targetLevelcapTable[targetLevelcapTable.Count];
  }

  public class CharStatusEntry {
    public int CharId;
    public int Level;
    public int TotalMaxHP;
    public int TotalStrength;
    public int TotalDefence;
    public double RestCorbal;
  }

  public static CharStatusEntry GetActiveStatus(HSDLocalDocuments doc, int i, int currentLevel) {
    var entry = CharactorMaster.GetEntry(i, currentLevel).CreateStatusEntry();
    var aws = doc.GetAvailableAwakeEntires(i, currentLevel);
    
    entry.TotalMaxHP = aws.CalcMaxHP(entry.TotalMaxHP);
    entry.RestCorbal = aws.CalcRecoverCorbal();

    return entry;
  }

  /// <summary>
  /// An unknown id or level gives 0 instead of throwing, unlike GetEntry.
  /// </summary>
  public static float GetAttack(int id, int level) {
    if (!theInstance.table.ContainsKey(id)) { return 0f; }
    if (!theInstance.table[id].ContainsKey(level)) { return 0f; }

    return theInstance.table[id][level].BaseStrength;
  }

  public static float GetDefence(int id, int level) {
    if (!theInstance.table.ContainsKey(id)) { return 0f; }
    if (!theInstance.table[id].ContainsKey(level)) { return 0f; }

    return theInstance.table[id][level].BaseDefence;
  }

  public static void InitInstance(string str) {
    theInstance = new CharactorMaster();
    var li = CSVReader.ParseCSV(str);
    foreach(var col in li) {
      if (string.IsNullOrEmpty(col[0])) { continue; }

      var e = new CharLevelUpTableEntry();
      e.CharId = col[0].ToInt32();
      e.Level = col[1].ToInt32();
      e.MaxHP = col[2].ToInt32();
      e.BaseStrength = col[3].ToInt32();
      e.BaseDefence = col[4].ToInt32();
      e.RequiredExp = col[5].ToInt32();
      e.RequiredCrystalS = col[6].ToInt32();
      e.RequiredCrystalM = col[7].ToInt32();
      e.RequiredCrystalL = col[8].ToInt32();

      if (!theInstance.table.ContainsKey(e.CharId)) {
        var charSource = new Dictionary<int, CharLevelUpTableEntry>();
        theInstance.table[e.CharId] = charSource;
      }

      var charTable = theInstance.table[e.CharId];
      // A repeated (id, level) row overwrites the earlier one.
      charTable[e.Level] = e;
    }

    // Only nested entries change here, so enumerating the outer dictionary stays valid.
    // TotalExpWork includes the level's own requirement, so 100 then 200 gives 100 and 300;
    // counting stops at the first missing level.
    foreach(var kv in theInstance.table) {
      var charaId = kv.Key;
      var curLevel = 1;
      var totalExp = 0;
      while(theInstance.table[charaId].ContainsKey(curLevel)) {
        totalExp += theInstance.table[charaId][curLevel].RequiredExp;
        theInstance.table[charaId][curLevel].TotalExpWork = totalExp;
        ++curLevel;
      }
    }
  }
}
