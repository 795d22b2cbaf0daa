/*
 * Builds the equipment master from CSV text, with sections for weapons, shields and accessories,
 * and answers lookups by item id and by drop group. InitInstance must run before any static
 * getter, and each call replaces the previous instance. Each data row becomes an ItemImplEntry,
 * which is stored by id, grouped by DropGroup and has its icon path recorded. An entry can then
 * report its fixed attributes and fixed passive skills, and can build a weapon, shield or
 * accessory object from its own values.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// アイテムマスタです
/// 属性ごとのアイテムIDに注意！
public class ItemsMaster
{
    /// ゴールド
    public const int ItemIdGold = 100;
    public const int ItemIdGoldS = 101;
    public const int ItemIdGoldM = 102;
    public const int ItemIdGoldL = 103;


    /// クリスタル
    public const int ItemIdCriS = 110;
    public const int ItemIdCriM = 111;
    public const int ItemIdCriL = 112;


    /// 結晶武器玉
    public const int ItemIdAttrMatWeapon = 200;
    public const int ItemIdAttrMatWeaponFire = 201;
    public const int ItemIdAttrMatWeaponWater = 202;
    public const int ItemIdAttrMatWeaponWood = 203;
    public const int ItemIdAttrMatWeaponLight = 204;
    public const int ItemIdAttrMatWeaponDark = 205;
    /// 結晶キラー玉
    public const int ItemIdAttrMatWeaponKiller1 = 211;
    public const int ItemIdAttrMatWeaponKiller2 = 212;
    public const int ItemIdAttrMatWeaponKiller3 = 213;
    public const int ItemIdAttrMatWeaponKiller4 = 214;


    /// 結晶防具玉
    public const int ItemIdAttrMatShield = 300;
    public const int ItemIdAttrMatShieldFire = 301;
    public const int ItemIdAttrMatShieldWater = 302;
    public const int ItemIdAttrMatShieldWood = 303;
    public const int ItemIdAttrMatShieldLight = 304;
    public const int ItemIdAttrMatShieldDark = 305;
    /// 結晶キラー玉
    public const int ItemIdAttrMatShieldKiller1 = 311;
    public const int ItemIdAttrMatShieldKiller2 = 312;
    public const int ItemIdAttrMatShieldKiller3 = 313;
    public const int ItemIdAttrMatShieldKiller4 = 314;

    /// 祈願チケット
    public const int ItemIdShurenTicket = 400;




    // itemtable の type は 以下の文字列で決まります。


    /// アイテムタイプ
    public const string ItemTypeStringWeapon    = "weapon";
    public const string ItemTypeStringShield    = "shield";
    public const string ItemTypeStringAccessory = "accessory";

    /// アイテムクラス
    public const string ItemClassStringSword   = "sword";
    public const string ItemClassStringLance   = "lance";
    public const string ItemClassStringKnife   = "knife";
    public const string ItemClassStringHammer  = "hammer";
    public const string ItemClassStringShield  = "shield";
    public const string ItemClassStringAccessory= "ring";


    /// <summary>
    /// This is the section of the CSV being read. None means rows are skipped until a known section
    /// header appears.
    /// </summary>
    public enum ParseMode
    {
        None,
        Weapons,
        Shields ,
        Accessories
    }


    /// ネストクラスです。個別のアイテムのエクセルエントリーを保持するクラスです
    public class ItemImplEntry {
        public ItemBaseInterface WorkExtraInfo;

        public ItemImplEntry ()  {
        }

        /// ItemBaseType Dictionaryのキー 
        public int ItemId;
        /// 武器／防具／アクセサリ のいずれかの文字列
        public string ItemType;
        /// ビューデータ中アセットバンドル名
        public string ItemIcon;
        /// クラス名  (ItemClass***StringWeapon当於)
        public string ItemClass;
        /// ゲーム内での名称
        public string ItemName;
        /// このアイテムを装備できるレベル
        public int Equipablelevel;
        /// アイテムそのもののレベル 武器防具はこっち
        public int ItemLevel;

        /// 宝箱作成時に使うドロップ定義です
        /// DropGroupが同じものが内部で抽選されます
        public int DropGroup;

        /// 宝箱タイプ
        /// 0:基本のやつ下
        /// 1:キラー上
        /// 2:基本のやつ3上
        /// 3:基本のやつ5上
        /// 4:基本のやつ4上
        public int ChestType;

        /// 属性効果に関わるレア度合い
        public int Rarity;
        /// スキル抽選に処理に絡むグループです。
        /// 「攻撃抽選」「物理リンク」「尽くす」「物理リンク攻撃抽選(両方含む)」のスキルグループの可能性があるので
        /// stringになっています。カンマで区切られています
        public string SkillGroups;

        /// 威力の最大値 武器なら攻撃力　防具（盾）なら防御力
        public float MaxValue;
        /// 威力補正の最大値 武器ならクリティカル追加威力 
        public float MaxSubValue;

        /// 保持するパッシブスキルID 0
        public int SkillID1;
        /// 保持するパッシブスキルID 1
        public int SkillID2;
        /// 保持するパッシブスキルID 2
        public int SkillID3;
        /// 保持するパッシブスキルID 3
        public int SkillID4;
        /// 保持するパッシブスキルID 4
        public int SkillID5;
        /// 保持するパッシブスキルの発現確率 0
        public int SkillID1Prob;
        /// 保持するパッシブスキルの発現確率 1
        public int SkillID2Prob;
        /// 保持するパッシブスキルの発現確率 2
        public int SkillID3Prob;
        /// 保持するパッシブスキルの発現確率 3
        public int SkillID4Prob;
        /// 保持するパッシブスキルの発現確率 4
        public int SkillID5Prob;

        /// 固定属性情報文字列
        public string ExtAttrParams;

        /// アイテムの基本売却価格
        public int BasePrice;

        /// <summary>
        /// This is set to the section mode that was current when the row was parsed.
        /// </summary>
        public ItemsMaster.ParseMode WorkParsedType;

        /// 木のアイテムです
        public bool IsWoodItem { get { return ItemId < 1000; } }

        /// ワークエリアにて、文字列を展開して 固定属性列の情報を返します。
        public int [] GetFixedAttrs()
        {
            return this.ExtAttrParams.ToFixedAttrs();
        }

        /// ワークエリアにて、文字列を展開して 固定属性列の情報を返します。
        public List<UniRx.Tuple<int, int>> GetFixedAttrsAndLevels()
        {
            return this.ExtAttrParams.ToFixedAttrAndLevels();
        }


        /// 保持するスキル情報の配列を返します。
        /// 確定スキルはそのID、未確定のスキルは999を格納します。
        public int[] GetFixedPassiveSkills() {
            // Each of the five slots is checked in turn. A probability of 1024 or more adds the
            // skill id itself. A lower probability adds 999, unless the id is 998, which is the
            // value parsing gives a blank id cell; that slot then adds nothing. Example:
            // SkillID1=5 with probability 1024, SkillID2=7 with probability 300, and the rest
            // blank gives [5, 999].
            var list = new List<int>();
            if (SkillID1Prob >= 1024)
            {
                list.Add(SkillID1);
            } else if (SkillID1 != 998){
                list.Add(999);
            }

            if (SkillID2Prob >= 1024)
            {
                list.Add(SkillID2);
            } else if (SkillID2 != 998){
                list.Add(999);
            }

            if (SkillID3Prob >= 1024)
            {
                list.Add(SkillID3);
            } else if (SkillID3 != 998){
                list.Add(999);
            }

            if (SkillID4Prob >= 1024)
            {
                list.Add(SkillID4);
            } else if (SkillID4 != 998){
                list.Add(999);
            }

            if (SkillID5Prob >= 1024)
            {
                list.Add(SkillID5);
            } else if (SkillID5 != 998){
                list.Add(999);
            }
            return list.ToArray();
        }

        /// 武器種別が一致している時のみ、アイテムを一個生成するヘルパーです。
        public ItemBaseInterface Create(int attr, int lv) {
            ItemBaseInterface ret = null;
            // Weapons take Attack and Critical from MaxValue and MaxSubValue. Shields and
            // accessories take only Defence, from MaxValue.
            if (ItemType == ItemTypeStringWeapon)
            {
                var entry = new HSDWeaponEntry();
                entry.WeaponId = ItemId;
                entry.Attack = MaxValue;
                entry.Critical = MaxSubValue;
                entry.Grade = 0;
                entry.activeAttrs[0].AttrType = (HSActiveAttrType) attr;
                entry.activeAttrs[0].AttrLevel = lv;
                ret = entry;
            } else if (ItemType == "shield")
            {
                var entry = new HSDShieldEntry();
                entry.ShieldId = ItemId;
                entry.Defence = MaxValue;
                entry.Grade = 0;
                // The shield attribute type is attr offset by 1000, so attr 3 becomes type 1003.
                // Weapons use attr unchanged.
                entry.activeAttrs[0].AttrType = (HSActiveAttrType) (1000 + attr);
                entry.activeAttrs[0].AttrLevel = lv;
                ret = entry;
            } else if (ItemType == ItemTypeStringAccessory)
            {
                var entry = new HSDAccessoryEntry();
                entry.AccessoryId = ItemId;
                entry.Defence = MaxValue;
                entry.Grade = 0;
                // Accessories ignore attr and set no attribute type, but they still take lv as the
                // attribute level.
                entry.activeAttrs[0].AttrType = HSActiveAttrType.None;
                entry.activeAttrs[0].AttrLevel = lv;
                ret = entry;
            } else {
                // Any other ItemType gives null. This includes the placeholder entries that
                // GetEntry builds for ids below 1000, whose ItemType is never set.
                return null;
            }

            // The object id is generated from the item id's decimal text.
            ret.HoneyCombObjectId = HoneycombObjectLocal.GenerateObjectId(ItemId.ToString());

            return ret;
        }



        /// 武器種別が一致している時固定属性なしアイテムを一個生成するヘルパーです。
        public ItemBaseInterface CreatePlain()
        {
            // This matches Create, but it never touches activeAttrs.
            ItemBaseInterface ret = null;
            if (ItemType == ItemTypeStringWeapon)
            {
                var entry = new HSDWeaponEntry();
                entry.WeaponId = ItemId;
                entry.Attack = MaxValue;
                entry.Critical = MaxSubValue;
                entry.Grade = 0;
                ret = entry;
            } else if (ItemType == "shield")
            {
                var entry = new HSDShieldEntry();
                entry.ShieldId = ItemId;
                entry.Defence = MaxValue;
                entry.Grade = 0;
                ret = entry;
            } else if (ItemType == ItemTypeStringAccessory)
            {
                var entry = new HSDAccessoryEntry();
                entry.AccessoryId = ItemId;
                entry.Defence = MaxValue;
                entry.Grade = 0;
                ret = entry;
            } else {
                return null;
            }
            ret.HoneyCombObjectId = HoneycombObjectLocal.GenerateObjectId(ItemId.ToString());

            return ret;
        }
    }


    /// シングルトン
    static ItemsMaster theInstance;

    /// <summary>
    /// This is the section state while InitInstance reads rows; it has no meaning once parsing is
    /// done.
    /// </summary>
    ItemsMaster.ParseMode mode;


    /// アイテムのエントリー
    Dictionary<int, ItemsMaster.ItemImplEntry> Entries;

    /// <summary>
    /// Rows are grouped by DropGroup. Rows whose drop group cell is blank or not a number fall
    /// under key -1.
    /// </summary>
    Dictionary<int, List<ItemImplEntry>> ByDropGroup;

    /// 全ドロップリスト管理用
    public List<string> AllIconList;

    public ItemsMaster() {
        AllIconList = new List<string>();
        mode        = ItemsMaster.ParseMode.None;
        Entries     = new Dictionary<int, ItemsMaster.ItemImplEntry>();
        ByDropGroup = new Dictionary<int, List<ItemImplEntry>>();
    }




    public static string AssetBundlePath { get {
            return "assets/exportitemroot/tables/equip_master.txt.mobile";
        }
    }

    /// すべてのアイコンを返します。
    public static string[] GetAllIcons() {
        // The list is a copy in CSV row order with one icon per parsed row, so duplicate paths are
        // kept.
        return theInstance.AllIconList.ToArray();
    }

    /// IDからアイテムを取得します。
    public static ItemImplEntry GetEntry(int itemid)
    {
        // Negative ids give null.
        if (itemid < 0) {
            return null;
        }

        // Ids below 1000 are never looked up in the table. They get a new entry that holds only
        // the id, for which IsWoodItem is true; for example, GetEntry(50) works this way.
        if (itemid < 1000)
        {
            var te = new ItemImplEntry();
            te.ItemId = itemid;
            return te;
        }

        // Unknown ids of 1000 or more fall back to the entry with id 1001. If 1001 is also
        // missing, the indexer throws.
        if (!theInstance.Entries.ContainsKey(itemid)) {
            return theInstance.Entries[1001];
        }

        return theInstance.Entries[itemid];
    }


    public static ItemImplEntry[] GetEntries(List<int> iids)
    {
        // Each id is resolved through GetEntry in list order, with the same placeholder and
        // fallback rules.
        return iids.Map((i) => GetEntry(i));
    }


    /// ドロップグループに属するアイテムの一覧を取得します
    public static List<ItemImplEntry> GetRandomItemByGroup(int dropGroup)
    {
        // A group with no rows throws KeyNotFoundException. The list returned is the one stored in
        // the master, so any change a caller makes to it also changes later lookups.
        return theInstance.ByDropGroup[dropGroup];
    }

    public static ItemImplEntry GetRandomItemByGroupWithColor(int[] dropInfo, int col)
    {
        // Candidates are copied into a new list so that RemoveAll below does not alter the stored
        // group lists. A group id given twice in dropInfo adds its rows twice.
        var el = new List<ItemImplEntry>();
        foreach (var i in dropInfo) {
            el.AddRange(GetRandomItemByGroup(i));
        }
        // col counts from 1 while ChestType counts from 0, so col 1 keeps rows with ChestType 0
        // and col 2 keeps ChestType 1.
        el.RemoveAll((e) => (e.ChestType != col -1));

        if (el.Count == 0) {
            return null;
        }

        return el.ChooseOne();
    }


    /// インスタンスを初期化します
    public static void InitInstance(string str)  {
        // Everything is rebuilt from scratch; entries from an earlier call are not kept.
        theInstance = new ItemsMaster();
    
        var itemType = string.Empty;

        // A row with a non-empty first cell is a section header. "weapons", "shields" and
        // "accessories" set the item type and mode, and any other text turns parsing off until the
        // next known header. Data rows have an empty first cell and a numeric id in the second.
        foreach( var l in CSVReader.ParseCSV(str) ) {
            if (!string.IsNullOrEmpty(l[0])) {
                if (l[0] == "weapons") {
                    itemType = ItemTypeStringWeapon;
                    theInstance.mode = ParseMode.Weapons;
                } else if (l[0] =="shields") {
                    itemType = "shield";
                    theInstance.mode = ParseMode.Shields;
                } else if (l[0] =="accessories") {
                    itemType = ItemTypeStringAccessory;
                    theInstance.mode = ParseMode.Accessories;
                } else {
                    itemType = string.Empty;
                    theInstance.mode = ParseMode.None;
                }
                continue;
            }

            // Rows before the first known header, or under an unknown one, are ignored.
            if (theInstance.mode == ParseMode.None) {
                continue;
            }

            int idx;
            // Rows whose id cell is not numeric, such as caption rows inside a section, are
            // skipped.
            if (!l[1].IsNumeric(out idx)) {
                continue;
            }

            var e = new ItemImplEntry();
            e.WorkParsedType = theInstance.mode;
            switch (theInstance.mode)
            {
                case ItemsMaster.ParseMode.Weapons:
                    e.ItemType = itemType;
                    e.ItemId = l[1].ToInt32();
                    e.ItemIcon = l[2];
                    e.ItemClass = l[3];
                    e.ItemName = l[4];
                    e.Equipablelevel = l[5].ToInt32();
                    e.ItemLevel = l[6].ToInt32();

                    // A blank or non-numeric drop group becomes -1, so such rows share one group
                    // in ByDropGroup.
                    e.DropGroup = l[7].ToInt32Or(-1);
                    e.ChestType = l[8].ToInt32(); //通常0 キラー1 精霊宝石2(未対応)
                    e.Rarity = l[9].ToInt32();
                    e.SkillGroups = l[10];

                    // Only weapons read column 12 into MaxSubValue. Shields and accessories leave
                    // it at 0.
                    e.MaxValue = l[11].ToSingle();
                    e.MaxSubValue = l[12].ToSingle();

                    // Skill ids sit every third column from 13, and each probability sits two
                    // columns after its id (15, 18, and so on). The column in between is never
                    // read. Blank id cells give 998, which GetFixedPassiveSkills treats as an
                    // empty slot.
                    e.SkillID1 = l[13].ToInt32Or(998);
                    e.SkillID2 = l[16].ToInt32Or(998);
                    e.SkillID3 = l[19].ToInt32Or(998);
                    e.SkillID4 = l[22].ToInt32Or(998);
                    e.SkillID5 = l[25].ToInt32Or(998);

                    // A blank probability gives 0, so that slot is never fixed.
                    e.SkillID1Prob = l[15].ToInt32Or(0);
                    e.SkillID2Prob = l[18].ToInt32Or(0);
                    e.SkillID3Prob = l[21].ToInt32Or(0);
                    e.SkillID4Prob = l[24].ToInt32Or(0);
                    e.SkillID5Prob = l[27].ToInt32Or(0);
                    e.ExtAttrParams = l[28];

                    e.BasePrice = l[29].ToInt32();
                    break;
                case ItemsMaster.ParseMode.Shields:
                    e.ItemType = itemType;
                    e.ItemId = l[1].ToInt32();
                    e.ItemIcon = l[2];
                    e.ItemClass = l[3];
                    e.ItemName = l[4];
                    e.Equipablelevel = l[5].ToInt32();
                    e.ItemLevel = l[6].ToInt32();

                    e.DropGroup = l[7].ToInt32Or(-1);
                    e.ChestType = l[8].ToInt32(); //通常0 キラー1 精霊宝石2(未対応)
                    e.Rarity = l[9].ToInt32();
                    e.SkillGroups = l[10];
                    e.MaxValue = l[11].ToSingle();

                    e.SkillID1 = l[13].ToInt32Or(998);
                    e.SkillID2 = l[16].ToInt32Or(998);
                    e.SkillID3 = l[19].ToInt32Or(998);
                    e.SkillID4 = l[22].ToInt32Or(998);
                    e.SkillID5 = l[25].ToInt32Or(998);

                    e.SkillID1Prob = l[15].ToInt32Or(0);
                    e.SkillID2Prob = l[18].ToInt32Or(0);
                    e.SkillID3Prob = l[21].ToInt32Or(0);
                    e.SkillID4Prob = l[24].ToInt32Or(0);
                    e.SkillID5Prob = l[27].ToInt32Or(0);
                    e.ExtAttrParams = l[28];

                    e.BasePrice = l[29].ToInt32();
                    break;
                case ItemsMaster.ParseMode.Accessories:
                    e.ItemType = itemType;
                    e.ItemId = l[1].ToInt32();
                    e.ItemIcon = l[2];
                    e.ItemClass = l[3];
                    e.ItemName = l[4];
                    e.Equipablelevel = l[5].ToInt32();
                    e.ItemLevel = l[6].ToInt32();

                    e.DropGroup = l[7].ToInt32Or(-1);
                    e.ChestType = l[8].ToInt32(); //通常0 キラー1 精霊宝石2(未対応)
                    e.Rarity = l[9].ToInt32();
                    e.SkillGroups = l[10];
                    e.MaxValue = l[11].ToSingle();

                    e.SkillID1 = l[13].ToInt32Or(998);
                    e.SkillID2 = l[16].ToInt32Or(998);
                    e.SkillID3 = l[19].ToInt32Or(998);
                    e.SkillID4 = l[22].ToInt32Or(998);
                    e.SkillID5 = l[25].ToInt32Or(998);

                    e.SkillID1Prob = l[15].ToInt32Or(0);
                    e.SkillID2Prob = l[18].ToInt32Or(0);
                    e.SkillID3Prob = l[21].ToInt32Or(0);
                    e.SkillID4Prob = l[24].ToInt32Or(0);
                    e.SkillID5Prob = l[27].ToInt32Or(0);
                    e.ExtAttrParams = l[28];

                    e.BasePrice = l[29].ToInt32();
                    break;
            }

            /// ここでインストール
            theInstance.Entries[e.ItemId] = e;
            /// ドロップローダ用イベントテーブル用にアイコンを登録
            theInstance.AllIconList.Add(ItemIcons.GetItemIconAssetBundlePath(e));

            /// グループ名でも登録
            if (!theInstance.ByDropGroup.ContainsKey(e.DropGroup)) {
                // The list for a drop group is created the first time a row with that group
                // appears.
                theInstance.ByDropGroup[e.DropGroup] = new List<ItemImplEntry>();
            }
            // A later row with an id already seen replaces the earlier one in Entries, but both
            // stay in ByDropGroup and both icons stay in AllIconList.
            theInstance.ByDropGroup[e.DropGroup].Add(e);
        }
    }
}
