/*
 * Loads the floor table into a static instance. It holds the floors by id, and for each stage its
 * first floor, its floors in row order, its drop item ids and the index of its boss drop. Floors
 * chain to one another through the ids in nextDoor, and after loading SetDeepLevel walks those
 * chains from each first floor to number the floors by depth. Static queries then work out drop
 * counts per depth, random box and drop choices and background paths. CreateRouteNodesCore builds
 * a RouteNode tree laid out on a grid of at most 6 columns and 3 rows. InitInstance must run
 * before any query, and DrawStageWave writes a chosen wave sequence for each floor into a
 * documents object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;

public class StageFloor
{
    static StageFloor theInstance;

    // from fid to entry
    public Dictionary<int,FloorEntry> floors;

    // detected from stage
    public Dictionary<int,FloorEntry> stageIdToFirstFloor;
    /// <summary>
    /// Holds each stage's floors in table row order. The first row seen for a stage also becomes
    /// its entry in stageIdToFirstFloor.
    /// </summary>
    public Dictionary<int,List<FloorEntry>> stageIdToFloorEntries;

    // from stageId to list of drop iids
    public Dictionary<int,List<int>> stageIdToFloorDrops;
    // from stageId to boss entry position
    public Dictionary<int,int> bossDropPosition;

    public StageFloor()
    {
        floors = new  Dictionary<int, FloorEntry> ();
        stageIdToFirstFloor = new Dictionary<int, FloorEntry> ();
        stageIdToFloorEntries = new Dictionary<int, List<FloorEntry>> ();
        stageIdToFloorDrops = new Dictionary<int, List<int>> ();
        bossDropPosition = new Dictionary<int, int> ();

    }

    static public string AssetBundlePath
    {
        get{ return "assets/exportitemroot/tables/stage_floor_master.txt.mobile"; }
    }

    /// <summary>
    /// Holds one row of the floor table; the work fields are parsed from raw columns while loading.
    /// </summary>
    public class FloorEntry
    {
        public int fid;
        public string fname;
        public int parentStageId;
        public int parentDungeonId;
        public string bgid;
        /// <summary>
        /// Drop item from dropTable | item no
        /// </summary>
        public int[] dropInfo;
        /// <summary>
        /// Drop item from dropTable, hide TGTxxx at last, B for boss, [-]chest item without TG, none means E
        /// </summary>
        public string[] dropDisplay;

        public string doorCond;
        public string nextDoor;
        /// <summary>
        /// after spliting nextDoor
        /// </summary>
        public int[] workNextDoors;
        /// <summary>
        /// 0=>call GetDeepLevel(), or deep level
        /// </summary>
        public int workDeepLevel;

        public string taruCond;
        public string trapCond;
        public string SekizouCond;
        /// <summary>
        /// workBoxRatio =>after spliting boxRatio 
        /// </summary>
        public int[] workBoxRatio;

        public string attr;
        public string killer;

        public string attrereg;
        public string reg;

        public int Difficulty;

        public string FloorText;

        /// <summary>
        /// InitInstance fills these from pairs of columns, and ChooseWoodBoxId treats a MaxValue
        /// above 0 as meaning the reward is available on this floor.
        /// </summary>
        public MinMaxNumber Gold=new MinMaxNumber();
        public MinMaxNumber CryS=new MinMaxNumber();
        public MinMaxNumber CryM=new MinMaxNumber();
        public MinMaxNumber CryL=new MinMaxNumber();

        /// <summary>
        /// A floor is terminal when nextDoor is empty, parses to no numbers, or starts with 0. For
        /// example, "0" is terminal and "12,0,0" is not. The property parses the raw string again
        /// rather than reading workNextDoors.
        /// </summary>
        public bool IsTerminalFloor{
            get{
                if (string.IsNullOrEmpty (nextDoor)) {
                    return true;
                }
                var nums = nextDoor.SplitToIntArray (',');

                if (nums.Length == 0) {
                    return true;
                }


                if (nums [0] == 0) {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The property is write-only and parses colon-separated weights. For example, "5:3:2"
        /// becomes [5,3,2].
        /// </summary>
        public string boxRatio{
            set{
                string br=value;
                workBoxRatio = br.SplitToIntArray (':');
            }
        }

        /// <summary>
        /// Registers colour i+1 with weight workBoxRatio[i], so "5:3:2" gives colours 1, 2 and 3
        /// with weights 5, 3 and 2. The value 1 is passed to RandomChoose alongside them.
        /// </summary>
        public int ChooseBoxColor()
        {
            var rc = new RandomChoose<int> (1);
            for (int i = 0; i < workBoxRatio.Length; i++) {
                rc.RegisterChoice (i + 1, workBoxRatio [i]);
            }

            return rc.Draw ();
        }

        /// <summary>
        /// Uses the same weights as ChooseBoxColor, with 0 passed to RandomChoose. It draws with a
        /// random value from LocalRandom.Next(1024) and reports a drop only when the result is not
        /// 0.
        /// </summary>
        public bool JudgeDrop ()
        {
            var rc = new RandomChoose<int> (0);
            for (int i = 0; i < workBoxRatio.Length; i++) {
                rc.RegisterChoice (i + 1, workBoxRatio [i]);
            }

            return rc.Draw ( LocalRandom.Instance.Next(1024)) != 0;

        }

        /// <summary>
        /// Joins the non-empty parts with a comma. For example, attr "a" with killer "k" gives
        /// "a,k", attr "a" alone gives "a", and both empty gives an empty string.
        /// </summary>
        public string AttrsForWeapon{
            get{
                bool isa=string.IsNullOrEmpty (attr);
                bool isk=string.IsNullOrEmpty (killer);
                if (isa) {
                    if (isk) {
                        return string.Empty;
                    }
                }

                if (isa) {
                    return killer;
                }

                if (isk) {
                    return attr;
                }

                return string.Join (",", attr, killer);
            }
        }

        /// <summary>
        /// Follows the same rule as AttrsForWeapon, using attrereg first and reg second.
        /// </summary>
        public string RegsForShield{
            get{
                bool isa=string.IsNullOrEmpty (attrereg);
                bool isk=string.IsNullOrEmpty (reg);
                if (isa) {
                    if (isk) {
                        return string.Empty;
                    }
                }

                if (isa) {
                    return reg;
                }

                if (isk) {
                    return attrereg;
                }

                return string.Join (",",  attrereg,reg);
            }

        }

        /// <summary>
        /// Tries three categories in the order that LocalRandom.CreateRandomSet returns. Category 0
        /// gives box 100 when Gold can be above 0. Category 1 tries the crystal sizes in random
        /// order and gives 110, 111 or 112 for CryS, CryM or CryL. Category 2 gives 200 for weapon
        /// attributes or 300 for shield resistances when that string is not empty. The first match
        /// wins, and the method falls back to 100 when nothing qualifies.
        /// </summary>
        public int ChooseWoodBoxId ()
        {
            var picks = LocalRandom.CreateRandomSet (0, 2);
            foreach (var p in picks) {
                switch (p) {
                case 0:
                    if (Gold.MaxValue > 0f) {
                        return 100;
                    }
                    continue;
                case 1:
                    var picks1 = LocalRandom.CreateRandomSet (0, 2);
                    var ids = new int[]{ 110, 111, 112 };
                    var cs = new MinMaxNumber[]{ CryS, CryM, CryL };
                    foreach (var p1 in picks1) {
                        if (cs [p1].MaxValue > 0f) {
                            return ids [p1];
                        }
                    }
                    continue;
                case 2:
                    var picks2 = LocalRandom.CreateRandomSet (0, 1);
                    var ids1 = new int[]{ 200, 300 };
                    var attrres = new string[]{ AttrsForWeapon, RegsForShield };
                    foreach (var p2 in picks2) {
                        if (!string.IsNullOrEmpty (attrres [p2])) {
                            return ids1 [p2];
                        }
                    }

                    continue;
                }

            }

            return 100;
        }
    }


    /// <summary>
    /// A node of the route tree that CreateRouteNodesCore builds. PosX is the column and PosY the
    /// row, and the root's Parent points to the root itself.
    /// </summary>
    public class RouteNode{
        public RouteNode Parent;
        public List<RouteNode> Children;
        public int PosX;
        public int PosY;
        public FloorEntry FloorData;

        public int WorkCellColor;

        public RouteNode(){
            Children = new List<RouteNode> ();   
        }
    }
  
    /// <summary>
    /// Looks up the floor through the Dictionary indexer, so an unknown floor id throws.
    /// </summary>
    public static bool JudgeDrop(int dropFloor)
    {
        return theInstance.floors [dropFloor].JudgeDrop ();
    }



    /// <summary>
    /// Returns the cap on drops for each floor slot at the stage's depth, with unused slots left at
    /// 0. Every case listed adds up to 10; for example, depth 3 gives [3,4,3,0,0,0].
    /// </summary>
    public static int[] GetMaximumDrops (int stageId)
    {
        var dp=GetDeepLevel (stageId);
        var ans=new int[6];

        switch (dp) {
        case 1:
            ans [0] = 10;
            return ans;
        case 2:
            ans [0] = 5;
            ans [1] = 5;
            return ans;
        case 3:
            ans [0] = 3;
            ans [1] = 4;
            ans [2] = 3;
            return ans;
        case 4:
            ans [0] = 2;
            ans [1] = 3;
            ans [2] = 3;
            ans [3] = 2;
            return ans;
        case 5:
            ans [0] = 2;
            ans [1] = 2;
            ans [2] = 2;
            ans [3] = 2;
            ans [4] = 2;
            return ans;
        case 6:
            ans [0] = 2;
            ans [1] = 2;
            ans [2] = 2;
            ans [3] = 1;
            ans [4] = 1;
            ans [5] = 2;
            return ans;
        }

        return ans;
    }

    /// <summary>
    /// Hands out boostCount drops one at a time to random slots among the first dp, skipping slots
    /// that already hold their cap. For example, at depth 2 a boost of 3 gives [2,1,...] or
    /// [1,2,...] or a similar split. A count of 10 or more returns the full caps, a count of 0 or
    /// below returns all zeros, and the loop stops after 10000 tries and returns a partial result.
    /// </summary>
    public static int[] GetDropsForBoost(int stageId,int boostCount)
    {
        if (boostCount >= 10) {
            return GetMaximumDrops (stageId);
        }
        var dp=GetDeepLevel (stageId);
        var max=GetMaximumDrops(stageId);


        var ans=new int[6];
        int loopcount = 10000;
        int v = 0;
        while (v < boostCount) {
            loopcount--;
            if (loopcount < 0) {
                return ans;
            }
            int idx = LocalRandom.Instance.Next (dp);
            if (max [idx] == ans [idx]) {
                continue;
            }

            ans [idx]++;
            v++;
        }

        return ans;
    }

    /// <summary>
    /// Follows the first next door from the stage's first floor and counts each floor passed. It
    /// stops at an empty door list, an id of 0 or below, or an unknown id, and it stops at 6 at
    /// most. For example, a chain 10 → 11 → 0 gives 2. An unknown stage throws.
    /// </summary>
    public static int GetDeepLevel (int stageId)
    {
        
        var w = theInstance.stageIdToFirstFloor [stageId];
        int lv = 1;
        for (;;) {
            if (w.workNextDoors.Length == 0) {
                return lv;
            }
            if (w.workNextDoors [0] <= 0) {
                return lv;
            }
            if (!theInstance.floors.ContainsKey (w.workNextDoors [0])) {
                return lv;
            }
            w = theInstance.floors [w.workNextDoors [0]];
            lv++;
            if (lv >= 6) {
                return lv;
            }
        }


    }

    /// <summary>
    /// Returns the stored list itself, so changes a caller makes also change the table. An unknown
    /// stage gets a new empty list.
    /// </summary>
    public static List<int> GetDropItems (int sid)
    {
        if (!theInstance.stageIdToFloorDrops.ContainsKey (sid)) {
            return new List<int> ();
        }
        return theInstance.stageIdToFloorDrops [sid];
    }

    /// <summary>
    /// Returns -1 both for an unknown stage and for a stage whose drops mark no boss.
    /// </summary>
    public static int GetBossPosition (int sid)
    {

        if (!theInstance.bossDropPosition.ContainsKey (sid)) {
            return -1;
        }
        return theInstance.bossDropPosition [sid];
    }

    /// <summary>
    /// Returns only the first id. For example, "12,13" gives [12] and "0,0,0" gives [0], because
    /// only empty pieces are removed. An empty nextDoor gives an empty array.
    /// </summary>
    public static int[] GetNextFloorIDs (int i)
    {
        var ret=theInstance.floors [i].nextDoor.Split (new char[]{ ',' }, StringSplitOptions.RemoveEmptyEntries);

        if (ret.Length == 0) {
            return new int[]{};
        }

        return new int[]{ int.Parse (ret [0]) };

    }

    /// <summary>
    /// A bgid that does not parse falls back to 1, and a bgid of 7 gives ".../bg_d07.png.mobile".
    /// </summary>
    public static string GetBGIDPath (int floorID)
    {
        int bgid = theInstance.floors [floorID].bgid.ToInt32Or (1);
        string ret = string.Format ("assets/exportitemroot/dungeonimages/bg/bg_d{0:D2}.png.mobile", bgid);
        return ret;
    }

    public static int GetFirstFloorId (int stageId)
    {
        if (!theInstance.stageIdToFirstFloor.ContainsKey (stageId)) {
            return -1;
        }
        return theInstance.stageIdToFirstFloor [stageId].fid;
    }

    /// <summary>
    /// An unknown stage throws at the Dictionary indexer.
    /// </summary>
    public static List<int> GetRelatedFloorIds (int stageId)
    {
        var ret = new List<int> ();

        foreach (var e in theInstance.stageIdToFloorEntries[stageId]) {
            ret.Add (e.fid);
        }

        return ret;
    }

    /// <summary>
    /// Any id of 0 or below is read as floor 1.
    /// </summary>
    public static FloorEntry GetFloorEntry (int floorId)
    {
        if (floorId <= 0) {
            floorId = 1;
        }
        return theInstance.floors [floorId];
    }

    public static void InitInstance (string str)
    {
        theInstance = new StageFloor ();

        var parse = CSVReader.ParseCSV (str);

        // Every row is read as a floor and no header is skipped, so int.Parse throws if columns 0,
        // 1 or 3 are not numeric.
        foreach (var e in parse) {
            FloorEntry ent = new FloorEntry ();

            ent.fid = int.Parse (e [0]);
            ent.fname = e [5];
            ent.parentStageId = int.Parse (e [3]);
            ent.parentDungeonId = int.Parse (e [1]);
            ent.bgid = e [6];
            ent.dropInfo = e [7].SplitToIntArray(',');
            ent.dropDisplay = e [8].Split (',');

            // The raw nextDoor string feeds IsTerminalFloor and GetNextFloorIDs, while the parsed
            // array feeds the depth and route walks.
            ent.nextDoor = e [10];
            ent.workNextDoors = e [10].SplitToIntArray (',');
            // Stays -1 until SetDeepLevel reaches this floor from a first floor.
            ent.workDeepLevel = -1;

            ent.doorCond = e [11];
            ent.taruCond = e [12];
            ent.trapCond = e [13];
            ent.SekizouCond = e [14];

            ent.boxRatio = e [15];

            ent.attr = e [16];
            ent.killer = e [17];
            ent.attrereg = e [18];
            ent.reg = e [19];

            ent.Difficulty = e [20].ToInt32Or (1);
            ent.FloorText = e [21];


            // Each pair reads the higher column first; for example, Gold takes column 23 and then
            // column 22. Missing or non-numeric values become 0.
            ent.Gold.Set( e [23].ToInt32Or (0),e [22].ToInt32Or (0));
            ent.CryS.Set( e [25].ToInt32Or (0),e [24].ToInt32Or (0));
            ent.CryM.Set( e [27].ToInt32Or (0),e [26].ToInt32Or (0));
            ent.CryL.Set( e [29].ToInt32Or (0),e [28].ToInt32Or (0));

            // A repeated fid replaces the earlier entry in floors, but both rows stay in the
            // stage's floor list.
            theInstance.floors [ent.fid] = ent;

            // The first row of a stage sets up all four per-stage maps, so the first floor is the
            // first row for that stage in the table.
            if (!theInstance.stageIdToFirstFloor.ContainsKey (ent.parentStageId)) {
                theInstance.stageIdToFirstFloor [ent.parentStageId] = ent;
                theInstance.stageIdToFloorEntries [ent.parentStageId] = new List<FloorEntry> ();
                theInstance.stageIdToFloorDrops [ent.parentStageId] = new List<int> ();
                theInstance.bossDropPosition [ent.parentStageId] = -1;
            }
            theInstance.stageIdToFloorEntries [ent.parentStageId].Add (ent);

            // Drop entries take three forms. A leading non-digit, as in "T123", marks a boss drop
            // with id 123. A trailing non-digit, as in "45B", marks a boss drop with id 45. A
            // plain number is a normal drop. For a boss drop, bossDropPosition stores its index in
            // the stage's drop list; for example, "5,7B" gives the list [5,7] and position 1. A
            // later boss entry overwrites that position.
            foreach (var dd in ent.dropDisplay) {
                if (string.IsNullOrEmpty (dd)) {
                    continue;
                }

                // if IsNumeric => normal
                if (!dd [0].IsNumeric ()) {
                    // may be boss entry with T 
                    theInstance.bossDropPosition [ent.parentStageId] = theInstance.stageIdToFloorDrops [ent.parentStageId].Count;
                    theInstance.stageIdToFloorDrops [ent.parentStageId].Add (dd.Substring (1).ToInt32 ());
                    continue;
                }

                // if CharAtRef is not Numeric, boss entry
                if (!dd [dd.Length - 1].IsNumeric ()) {
                    // b entry, get without boss position
                    theInstance.bossDropPosition [ent.parentStageId] = theInstance.stageIdToFloorDrops [ent.parentStageId].Count;
                    theInstance.stageIdToFloorDrops [ent.parentStageId].Add (dd.Substring (0, dd.Length - 1).ToInt32 ());
                    continue;
                }

                // otherwise normal entry
                theInstance.stageIdToFloorDrops [ent.parentStageId].Add (dd.ToInt32 ());


            }
        }

        // Depths are set only after every row is loaded, because a floor's next floors can appear
        // later in the table.
        foreach (var kv in theInstance.stageIdToFirstFloor) {
            var fe = kv.Value;

            SetDeepLevel (fe, 1);
        }
    }

    /// <summary>
    /// Gives each floor reached the depth of the path it came from, stopping past depth 6. A door
    /// id of 0 ends the whole loop, including any doors after it. A floor reached by several paths
    /// keeps the depth of the last visit.
    /// </summary>
    static void SetDeepLevel  (FloorEntry e,int level)
    {
        if (level > 6) {
            return;
        }

        e.workDeepLevel = level;

        foreach (var i in e.workNextDoors) {
            if (i == 0) {
                return;
            }

            var fe = GetFloorEntry (i);


            SetDeepLevel (fe, level + 1);

           
        }

    }

    public static RouteNode CreateRouteNodes (int stageId)
    {
        // Starts at the stage's first floor in column 0, row 0.
        return CreateRouteNodesCore (theInstance.floors[GetFirstFloorId (stageId)],0,0);
    }

    /// <summary>
    /// Creates the route nodes core.
    /// </summary>
    /// <returns>The route nodes core.</returns>
    /// <param name="fe">FloorEntry</param>
    /// <param name="x">0~ at first</param>
    /// <param name="y">0~2 at first</param>
    public static RouteNode CreateRouteNodesCore (FloorEntry fe,int x,int y)
    {
        RouteNode ret = new RouteNode ();
        var stack = new Stack<UniRx.Tuple<FloorEntry, int, int, RouteNode>> ();
        var cfe = fe;
        var cx = x;
        var cy = y;
        // Pointing the root's Parent at itself marks the root, since every other node's Parent is
        // a different node.
        ret.Parent = ret;


        var cur = ret;
        for (;;) {
            if (cx > 5 || cy > 2) {
                return ret;
            }
            cur.FloorData = cfe;
            cur.PosX = cx;
            cur.PosY = cy;

            if (cfe.IsTerminalFloor) {
                if (stack.Count == 0) {
                    return ret;
                }
                var w = stack.Pop ();
                cfe = w.Item1;
                cx = w.Item2;
                cy = w.Item3;
                cur = w.Item4;
                continue;
            }
            // so have at least one child
            // nextDoor:"1,0,0"
            if (cfe.workNextDoors.Length == 1) {
                cfe = theInstance.floors [cfe.workNextDoors [0]];
                cx++;

                var ccur = new RouteNode ();
                cur.Children.Add (ccur);
                ccur.Parent = cur;

                cur = ccur;
                continue;
            }

            // nextDoor:"1,2,5"...
            var pnode = new RouteNode ();
            cur.Children.Add (pnode);
            pnode.Parent = cur;
            for (int i = 1; i < cfe.workNextDoors.Length; i++) {
                var cur1 = new RouteNode ();
                cur.Children.Add (cur1);
                cur1.Parent = cur;
                stack.Push (UniRx.Tuple.Create (theInstance.floors [cfe.workNextDoors [i]], cx + 1, cy + i, cur1));
            }


            cfe = theInstance.floors [cfe.workNextDoors [0]];
            cx++;
            cur = pnode;


        }

    }

    /// <summary>
    /// Old reserved items and wave info are cleared first. Each floor of the stage, in table row
    /// order, then gets a newly chosen wave sequence. An unknown stage throws in
    /// GetRelatedFloorIds.
    /// </summary>
    public static void DrawStageWave(HSDLocalDocuments doc,int stageId)
    {
        var fes=GetRelatedFloorIds(stageId);

        doc.ReleaseReservedItems ();
        doc.ClearReserveWaveInfo ();
        foreach (var e in fes) {
            var waves = FloorWaves.ChooseWaveEventSequence (e);
            doc.SetReserveWaveInfo (e, waves);
        }

    }

    /// <summary>
    /// Returns the index of the first entry that is a boost or normal entry, or -1 when there is
    /// none.
    /// </summary>
    static int getPreferTarget (List<ItemBaseInterface> ent)
    {
        for (int i = 0; i < ent.Count; i++) {
            if (ent [i].IsBoostEntry || ent[i].IsNormalEntry) {
                return i;
            }
        }
        return -1;
    }
}

public class StageFloorWave
{
	public StageFloorWave ()
	{
	}
}
