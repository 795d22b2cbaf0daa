/*
 * Loads the weapon skill table into a static instance, keyed by item type and skill id and also
 * grouped by item type and skill group. Rows are kept only when columns 1 and 4 are numeric.
 * Static helpers build three-slot active attribute lists for weapons and shields and resolve a
 * passive skill seed. The instance method GetSkillEntriesByGroup draws a skill from a group,
 * weighted by rarity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class WeaponSkillMaster
{
    static WeaponSkillMaster theInstance;

    // ItemType,ID
    public Dictionary<UniRx.Tuple<string,int>,WeaponSkillEntry> Entries;

    /// <summary>
    /// Holds, for each item type and skill group pair, its entries in table row order; a repeated
    /// skill id appears here more than once.
    /// </summary>
    public Dictionary<UniRx.Tuple<string,int>,List<WeaponSkillEntry>> EntriesByGroup;

    public WeaponSkillMaster()
    {
        Entries = new Dictionary<UniRx.Tuple<string, int>, WeaponSkillEntry> ();
        EntriesByGroup = new Dictionary<UniRx.Tuple<string, int>, List<WeaponSkillMaster.WeaponSkillEntry>> ();
    }

    static public string AssetBundlePath
    {
        get{ return "assets/exportitemroot/tables/weapon_skill_master.txt.mobile"; }
    }

    /// <summary>
    /// IsSword through IsF hold the integer values of columns 4 to 13.
    /// </summary>
    public class WeaponSkillEntry
    {
        public string ItemType;
        public int SkillTypeId;
        public int SkillID;
        public string SkillName;
        public int IsSword;
        public int IsSpear;
        public int IsShortSword;
        public int IsAxe;
        public int IsA;
        public int IsB;
        public int IsC;
        public int IsD;
        public int IsE;
        public int IsF;
        public int Rarity;
        public int SkillGroup;
        public string Parameters;
        public string Description;
        public int Price;
    }

    public static void InitInstance (string str)
    {
        theInstance = new WeaponSkillMaster ();


        var parse = CSVReader.ParseCSV (str);

        foreach (var e in parse) {
            // not numeric => header =>continue
            int i;
            // A non-numeric skill type id marks a header row.
            if (!e [1].IsNumeric (out i)) {
                continue;
            }
            // cannot use => continue
            if (!e [4].IsNumeric (out i)) {
                continue;
            }

            WeaponSkillEntry ent = new WeaponSkillEntry ();

            // The type is matched without case, and "ring" counts as "accessory". Any other type
            // leaves ItemType null, and the entry is still stored under that null type.
            var etype = e [0].ToLower ();
            if (etype == "weapon") {
                ent.ItemType = "weapon";
            } else if (etype == "shield") {
                ent.ItemType = "shield";
            } else if (etype == "accessory" || etype == "ring") {
                ent.ItemType = "accessory";
            }

            ent.SkillTypeId = e [1].ToInt32 ();
            ent.SkillID = e [2].ToInt32 ();
            ent.SkillName = e [3];
            ent.IsSword = e [4].ToInt32 ();
            ent.IsSpear = e [5].ToInt32 ();
            ent.IsShortSword = e [6].ToInt32 ();
            ent.IsAxe = e [7].ToInt32 ();
            ent.IsA = e [8].ToInt32 ();
            ent.IsB = e [9].ToInt32 ();
            ent.IsC = e [10].ToInt32 ();
            ent.IsD = e [11].ToInt32 ();
            ent.IsE = e [12].ToInt32 ();
            ent.IsF = e [13].ToInt32 ();
            ent.Rarity = e [14].ToInt32 ();
            ent.SkillGroup = e [15].ToInt32 ();
            ent.Parameters = e [16];
            ent.Description = e [17];
            ent.Price = e [18].ToInt32 ();

            // A repeated item type and skill id pair replaces the earlier entry here.
            theInstance.Entries [UniRx.Tuple.Create (ent.ItemType, ent.SkillID)] = ent;

            var etuple = UniRx.Tuple.Create (ent.ItemType, ent.SkillGroup);
            var elis = theInstance.EntriesByGroup.GetOrCreate (etuple, (n) => {
                
            });

            elis.Add (ent);
        }
    }

    public static WeaponSkillEntry GetSkillEntry (string type,int sid)
    {
        var tu = UniRx.Tuple.Create (type, sid);
        if (!theInstance.Entries.ContainsKey (tu)) {
            return null;
        }
        return theInstance.Entries [tu];
    }

    /// <summary>
    /// Merges the attributes chosen from attr with the type and level pairs parsed from exAttr. The
    /// result always has three slots: pairs past the third are dropped, and empty slots get type
    /// None at level 0. Item1 becomes the type and Item2 the level.
    /// </summary>
    public static List<HSDItemActiveAttr> CreateAttrSkillsForWeapon (string attr, string exAttr)
    {
        var isa = attr.ChooseAnyFromLeveledWeightedDef ();
        var exa = exAttr.SplitToIntTuple ();
        isa = isa.Merge (exa);

        var ret = new List<HSDItemActiveAttr> ();
        for (int i = 0; i < 3; i++) {
            var d = new HSDItemActiveAttr ();
            if (isa.Count > i) {
                d.AttrExp = 0;
                d.AttrLevel = isa [i].Item2;
                d.AttrType = (HSActiveAttrType)isa [i].Item1;
            } else {
                d.AttrExp = 0;
                d.AttrLevel = 0;
                d.AttrType = HSActiveAttrType.None;
            }

            ret.Add (d);
        }


        return ret;
    }

    /// <summary>
    /// Works like CreateAttrSkillsForWeapon but adds 1000 to each type; for example, type 3 becomes
    /// (HSActiveAttrType)1003.
    /// </summary>
    public static List<HSDItemActiveAttr> CreateAttrSkillsForShield (string attr, string exAttr)
    {
        var isa = attr.ChooseAnyFromLeveledWeightedDef ();
        var exa = exAttr.SplitToIntTuple ();
        isa = isa.Merge (exa);

        var ret = new List<HSDItemActiveAttr> ();
        for (int i = 0; i < 3; i++) {
            var d = new HSDItemActiveAttr ();
            if (isa.Count > i) {
                d.AttrExp = 0;
                d.AttrLevel = isa [i].Item2;
                d.AttrType = (HSActiveAttrType)(isa [i].Item1 + 1000);
            } else {
                d.AttrExp = 0;
                d.AttrLevel = 0;
                d.AttrType = HSActiveAttrType.None;
            }

            ret.Add (d);
        }


        return ret;
    }

    /// <summary>
    /// Gets the skill.
    /// </summary>
    /// <returns>The skill.</returns>
    /// <param name="seed">998:none,999:random,else 固定</param>
    public static int GetSkill (int seed,List<HSDItemPassiveSkill> Entries)
    {
        
        // A seed of 999 removes the chosen skill from the list passed in, so repeated calls with
        // the same list do not pick the same entry again. An empty list gives -1, and any seed
        // other than 998 or 999 is returned as it is.
        switch (seed) {
        case 998:
            return -1;
        case 999:
            if (Entries.Count == 0) {
                return -1;
            }
            var j = Entries.ChooseOne ();

            Entries.Remove (j);
            return j.PassiveSkillId;
        default:
            return seed;
        }
    }

    /// <summary>
    /// Reads this instance's groups rather than the static instance. Returns null when the group is
    /// missing or when every entry in it is filtered out.
    /// </summary>
    public WeaponSkillEntry GetSkillEntriesByGroup (string itemType, int g,Dictionary<int,int> excepts)
    {
        var key = UniRx.Tuple.Create (itemType, g);

        if (!EntriesByGroup.ContainsKey (key)) {
            return null;
        }

        // Works on a copy so that the filtering does not remove entries from the stored group.
        var lst = new List<WeaponSkillEntry> (EntriesByGroup [key]);

        // Except for using.
        lst.RemoveAll ((en) => {
            if (excepts.ContainsKey(en.SkillTypeId)) {
                return true;
            }

            if (en.Rarity <= 0) {
                return true;
            }
            return false;
        });

        if (lst.Count == 0) {
            
            return null;
        }
        // The weights are rarities; for example, rarities 3 and 1 give a 3:1 chance. The first
        // entry is also passed to RandomChoose.
        var rc = new RandomChoose<WeaponSkillEntry> (lst [0]);
        foreach (var l in lst) {
            rc.RegisterChoice (l, l.Rarity);
        }

        var picked = rc.Draw ();

        return picked;
    }
}
