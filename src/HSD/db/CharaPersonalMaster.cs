/*
 * Parses the character master table into one shared instance and answers static queries over it.
 * InitInstance must run before any query. It fills Entries in row order and puts each entry into
 * exactly one of four groups, chosen by its expiry and availability fields. It then strips the
 * caravan-excluded ids from those groups and assigns fixed SAIds by position. The availability
 * queries walk Entries against the player's HSDLocalDocuments, dropping owned and current
 * characters and applying the stage-clear condition, while the ChooseRandom methods filter groups
 * by an exclude list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using UnityEngine;

using UniRx;


public class CharaPersonalMaster {
  private static CharaPersonalMaster theInstance;

  /// <summary>
  /// Shop price row: a stone price plus per-index special item counts, with SpecialInfo keeping
  /// only the nonzero counts as (index, count) pairs.
  /// </summary>
  public class CharShopPriceEntry {
    public string Name;
    public int StonePrice;
    public int[] Specials;
    public List<UniRx.Tuple<int, int>> SpecialInfo;

    public CharShopPriceEntry(string n, int sp, params int[] ss) {
      this.Name = n;
      this.StonePrice = sp;
      this.Specials = ss;
      this.SpecialInfo = new List<UniRx.Tuple<int, int>>();

      // Item1 is the position in Specials, which ComsumableItemMaster maps to item id 100 + index;
      // for example counts (10, 5, 0, 0, 3, ...) give pairs (0,10), (1,5), (4,3).
      for (int i = 0; i < this.Specials.Length; ++i) {
        var spNum = this.Specials[i];

        if (spNum == 0) {
          continue;
        }

        this.SpecialInfo.Add(UniRx.Tuple.Create(i, spNum));
      }

      while(this.SpecialInfo.Count < 3) { // 最大3個なので、足りなかったら [0,0] で補完
        // A (0,0) pad asks for zero of index 0, so CanUseSpecialsCost does not reject it while
        // that stock is non-negative.
        this.SpecialInfo.Add(UniRx.Tuple.Create(0, 0));
      }
    }

    /// <summary>
    /// Arguments after the price fill Specials; every row here has exactly three nonzero counts, so
    /// none of them gets padding.
    /// </summary>
    public static CharShopPriceEntry[] MasterEntry = {
      new CharShopPriceEntry("ユーリ",      500, 10,  5,   0, 0,3, 0,0, 0,0),
      new CharShopPriceEntry("ラカノフ",    500, 10,  5,   3, 0,0, 0,0, 0,0),
      new CharShopPriceEntry("メリル",      500, 10,  5,   0, 0,3, 0,0, 0,0),
      new CharShopPriceEntry("アザリス",    800, 10, 0, 5,   0,3, 0,0, 0,0),
      new CharShopPriceEntry("ローゼリッテ",  800, 0, 10,  0,  5,3, 0,0, 0,0),
      new CharShopPriceEntry("ドノヴァン",    800, 0, 10,  5, 0,0, 3,0, 0,0),
      new CharShopPriceEntry("ルフィア",      800, 0, 10,  0,  0,5, 0,3, 0,0),
      new CharShopPriceEntry("シグルド",    1000, 0, 15, 10, 0,0, 0,0, 5,0),
      new CharShopPriceEntry("マリエッタ",  1000, 0, 15,  0,  0,10, 5,0, 0,0)
    };

    public static readonly int[] CaravanExcludeCharIds = {
      4,
      5,
      7,
      8
    };

    /// <summary>
    /// Exact name match; Array.Find returns null when no row matches.
    /// </summary>
    public static CharShopPriceEntry FindShopEntryByName(string name) {
      return Array.Find(MasterEntry, e => e.Name == name);
    }
  }

  public class PersonalEntry {
    public int CharaId;
    public string CharaName;
    public string CharaDescription;
    public string CharaJobName;
    public string EquipTypes;
    public int[] AwakeSkillIds;
    public string SpecialActionAwakeSkillIds;
    public string AvailableConditionString;
    public string ExpiredString;

    public CharShopPriceEntry RelatedShopData;

    public PersonalEntry() {
    }

    /// <summary>
    /// Loads shop data on the first call; once set, later calls keep the cached value.
    /// </summary>
    public void FetchRelatedData() {
      if (this.RelatedShopData == null) {
        this.RelatedShopData = ShopEntriesMaster.CreateEntry(this.CharaId);
      }
    }

    /// <summary>
    /// Set by position at the end of InitInstance, and only for the first ten entries.
    /// </summary>
    public int[] SAIds;
  }

  public static readonly int[] DisableTargets = new int[] {
    1,
    4,
    5,
    7,
    8,
    11
  };

  public static string AssetBundlePath { 
    get {
      return "assets/exportitemroot/tables/char_master.txt.mobile";
    }
  }

  public CharaPersonalMaster() {
    Entries = new List<PersonalEntry>();
    GroupA = new List<PersonalEntry>();
    GroupB = new List<PersonalEntry>();
    GroupC = new List<PersonalEntry>();
    GroupD = new List<PersonalEntry>();
  }

  public List<PersonalEntry> Entries;
  private List<PersonalEntry> GroupA;
  private List<PersonalEntry> GroupB;
  private List<PersonalEntry> GroupC;
  private List<PersonalEntry> GroupD;

  /// <summary>
  /// Caravan candidates must be unowned, not the current character, not id 4, 5, 8 or 11, and have
  /// a condition other than "0", so unconditioned characters are left out here, unlike in
  /// GetCurrentAvailableList.
  /// </summary>
  public static List<PersonalEntry> GetCaravanExtraChara(HSDLocalDocuments doc) {
    var result = new List<PersonalEntry>();
    foreach(var e in theInstance.Entries) {
      var db = doc.GetCharaDataById(e.CharaId);
      if (db != null) {
        continue;
      }

      var currentCharaId = doc.CurrentChara.CharaId;
      var paramCharaId = e.CharaId;

      if (currentCharaId == e.CharaId ||
          paramCharaId == 5 || paramCharaId == 8 || paramCharaId == 4 || paramCharaId == 11) {
        continue;
      }

      var cond = e.AvailableConditionString;
      if (cond == "0") {
        continue;
      }
      // Condition format is "kind,stage": kind 0 needs nothing more, kind 1 needs the stage
      // cleared, and any other kind is rejected. For example, "1,12" passes only once stage 12 is
      // cleared, "0,12" passes at once, and a lone "1" fails the length check.
      var condList = cond.SplitToIntArray(',');
      if (condList.Length < 2) {
        continue;
      }
      if (condList[0] >= 2 || condList[0] < 0) {
        continue;
      }
      if (condList[0] == 1) {
        if (!doc.IsStageCleared(condList[1])) {
          continue; // まだ開放されていない
        }
      }

      result.Add(e);
      Debug.Log(string.Format("CaravanExtraChara = {0} : {1}", e.CharaId, e.CharaName));
    }

    return result;
  }

  public static List<PersonalEntry> GetAllChara() {
    return theInstance.Entries;
  }

  /// <summary>
  /// Characters obtainable now: unowned, not current, not id 4, and either condition "0" or a
  /// satisfied kind,stage condition as in GetCaravanExtraChara.
  /// </summary>
  public static List<PersonalEntry> GetCurrentAvailableList(HSDLocalDocuments doc) {
    var result = new List<PersonalEntry>();

    foreach(var e in theInstance.Entries) {
      var db = doc.GetCharaDataById(e.CharaId);
      if (db != null) {
        continue; // 既に所有している
      }

      var currentCharaId = doc.CurrentChara.CharaId;
      var paramCharaId = e.CharaId;

      if (currentCharaId == e.CharaId || paramCharaId == 4) {
        continue;
      }

      var cond = e.AvailableConditionString;
      if (cond == "0") {
        result.Add(e);
        continue;
      }
      var condList = cond.SplitToIntArray(',');
      if (condList.Length < 2) {
        continue;
      }
      if (condList[0] >= 2 || condList[0] < 0) {
        continue;
      }
      if (condList[0] == 1) {
        if (!doc.IsStageCleared(condList[1])) {
          continue; // まだ開放されていない
        }
      }

      result.Add(e);
    }

    return result;
  }

  /// <summary>
  /// Indexes by position, so it relies on CharaId n being the n-th kept row; an id outside
  /// 1..Entries.Count throws.
  /// </summary>
  public static PersonalEntry GetEntryById(int id) {
    return theInstance.Entries[id - 1];
  }

  /// <summary>
  /// Each ChooseRandom method filters its pool by CharaId against exclude, which must not be null,
  /// then picks from what remains via ChooseOne.
  /// </summary>
  public static PersonalEntry ChooseRandomGroupA(int[] exclude) {
    var group = theInstance.GroupA.FindAll(e => !exclude.Contains(e.CharaId));
    return group.ChooseOne();
  }

  public static PersonalEntry ChooseRandomGroupB(int[] exclude) {
    var group = theInstance.GroupB.FindAll(e => !exclude.Contains(e.CharaId));
    return group.ChooseOne();
  }

  /// <summary>
  /// The groups are disjoint, so concatenating them lists each entry at most once.
  /// </summary>
  public static PersonalEntry ChooseRandomGroupCorD(int[] exclude) {
    var group = new List<PersonalEntry>();
    group.AddRange(theInstance.GroupC);
    group.AddRange(theInstance.GroupD);
    group = group.FindAll(e => !exclude.Contains(e.CharaId));
    return group.ChooseOne();
  }

  public static PersonalEntry ChooseRandomGroupAorBorCorD(int[] exclude) {
    var group = new List<PersonalEntry>();
    group.AddRange(theInstance.GroupA);
    group.AddRange(theInstance.GroupB);
    group.AddRange(theInstance.GroupC);
    group.AddRange(theInstance.GroupD);

    group = group.FindAll(e => !exclude.Contains(e.CharaId));
    return group.ChooseOne();
  }

  private static bool TmpExcludePredicate(PersonalEntry ent) {
    return CharShopPriceEntry.CaravanExcludeCharIds.Contains(ent.CharaId);
  }

  /// <summary>
  /// Expects CSV columns id, name, description, job, equip types, awake skill ids, special action
  /// awake skill ids, availability condition and expiry; replaces any earlier instance.
  /// </summary>
  public static void InitInstance(string str) {
    theInstance = new CharaPersonalMaster();
    var li = CSVReader.ParseCSV(str);
    foreach(var col in li) {
      // Rows with an empty id or a name containing the marker text never reach Entries.
      if (string.IsNullOrEmpty(col[0])) { continue; }
      if (col[1].ContainsSafety("ダミー")) { continue; }

      var e = new PersonalEntry();
      e.CharaId = col[0].ToInt32();
      e.CharaName = col[1];
      e.CharaDescription = col[2];
      e.CharaJobName = col[3];
      e.EquipTypes = col[4];
      e.AwakeSkillIds = col[5].SplitToIntArray(',');
      e.SpecialActionAwakeSkillIds = col[6];
      e.AvailableConditionString = col[7];
      e.ExpiredString = col[8].Trim();
      e.RelatedShopData = null;

      theInstance.Entries.Add(e);

      // No expiry with condition "0" goes to D, no expiry with a condition to C, an expiry with
      // condition "0" to B, and an expiry with a condition to A.
      if (string.IsNullOrEmpty(e.ExpiredString) || e.ExpiredString == "0") {
        if (e.AvailableConditionString == "0") {
          theInstance.GroupD.Add(e);
        } else {
          theInstance.GroupC.Add(e);
        }
      } else {
        if (e.AvailableConditionString == "0") {
          theInstance.GroupB.Add(e);
        } else {
          theInstance.GroupA.Add(e);
        }
      }
    }

    // Removal happens after grouping, so excluded ids stay in Entries and remain reachable through
    // GetEntryById and the availability queries.
    theInstance.GroupA.RemoveAll(ent => TmpExcludePredicate(ent));
    theInstance.GroupB.RemoveAll(ent => TmpExcludePredicate(ent));
    theInstance.GroupC.RemoveAll(ent => TmpExcludePredicate(ent));
    theInstance.GroupD.RemoveAll(ent => TmpExcludePredicate(ent));

    // Assigned by list position, not CharaId, so at least ten rows must be kept or the indexer
    // throws.
    theInstance.Entries[0].SAIds = new int[] { 5, 3, 21 };
    theInstance.Entries[1].SAIds = new int[] { 11, 2, 10 };
    theInstance.Entries[2].SAIds = new int[] { 3, 12, 14 };
    theInstance.Entries[3].SAIds = new int[] { 11, 8, 7 };
    theInstance.Entries[4].SAIds = new int[] { 6, 5, 1 };
    theInstance.Entries[5].SAIds = new int[] { 3, 2, 9 };
    theInstance.Entries[6].SAIds = new int[] { 3, 8, 17 };
    theInstance.Entries[7].SAIds = new int[] { 18, 20, 15 };
    theInstance.Entries[8].SAIds = new int[] { 6, 13, 16 };
    theInstance.Entries[9].SAIds = new int[] { 18, 2, 1 };
  }
}
