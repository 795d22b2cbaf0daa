/*
 * Parses the floor wave table into one FloorData per "FloorID:" row. Each floor keeps its event
 * ids in first-seen order, and each event keeps its weighted candidate waves.
 * ChooseWaveEventSequence draws one candidate index per event. GetWaves and GetFloorEventEntries
 * turn that index list back into waves, so the same list reproduces the same pattern elsewhere.
 * Every wave holds the entries read from its rows, and entries with drop info get a BlackDrop
 * numbered within the wave and within the floor. InitInstance must run before the static getters.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;

/// マップの波データです。
/// Floorテーブルに記載されているデータをテキストファイルから読み込みます。
public class FloorWaves {
    /// ネストクラスです
    /// WaveEventDataのエントリーを表わすクラスです。
    /// IsSpawnEventが立っている場合に関連Monsters.MonstersListのキーが
    /// 実際に必要モンスター情報ということになるらしいです
    public class WaveEventEntry
    {
        /// スポーンポイント
        public int SpawnPoint;

        /// 追加効果情報
        public string WaveEventType;
        /// 関連情報。現在Monsterテーブルのモンスターのインデックス
        public int EventId;

        /// 追加項目1
        public int ExtParam1;
        /// 追加項目2
        public int ExtParam2;
        /// 追加項目3
        public string ExtParam3; 
        /// 追加項目4
        public string ExtFlag;
        /// 出現ブラックドロップ情報
        public string BlackDropInfo;

        /// ブラックドロップ処理情報。
        /// 解析済みブラックドロップ情報です
        public BlackDrop WorkBlackDrop;

        /// 現在のWaveEntryでスポーンするキャラクター情報をもつかを判定します
        public bool IsSpawnEvent
        {
            get
            {
                // Only these three type strings count as spawn events. IsSafetyWave depends on
                // this list.
                if (WaveEventType == "モンスター")
                {
                    return true;
                }
                if (WaveEventType == "TutorialSpawnerG")
                {
                    return true;
                }
                if (WaveEventType == "TutorialSpawnerSA")
                {
                    return true;
                }
                return false;
            }
				}


				/// スキット起動イベントを生成します
				public static WaveEventEntry CreateSkitEntry()
				{
						// The entry is built in code, not read from the table. EventId, the
						// numeric params and the drop info keep their defaults.
						var r = new WaveEventEntry();
						r.SpawnPoint = 0;
						r.WaveEventType = "CallSkit";
						r.ExtParam3 = "skit001";

						return r;
				}



				/// アクションスキル制限のエントリーを生成します
				public static WaveEventEntry CreateLockEntry(bool auto)
				{
						var r = new WaveEventEntry();
						r.SpawnPoint = 0;
						r.WaveEventType = "LockSA";
						// The flag is carried as the text "true" or "false" in ExtParam3.
						r.ExtParam3 = auto ? "true" : "false";

						return r;
				}


				/// EventId番目の関連モンスター情報を返します
        public Monsters.MonsterImplEntry GetRelatedMonsterData()
        {
            // EventId is used as an index into MonstersList, so the static RelatedEntry must be
            // assigned before this is called.
            return RelatedEntry.MonstersList[EventId];
        }


        public static Monsters RelatedEntry;



    }
    /// ネストクラスです
    /// BlackDropEntry
    public class BlackDropEntry
    {
        public int ItemId;

        /// <summary>
        /// This weight is registered with RandomChoose for the item in DrawItemId.
        /// </summary>
        public int Numerator;


    }
    /// ネストクラスです。ブラックドロップ情報を表わすクラスです。
    /// RandomChoose でアイテム選択できるようにしてます
    public class BlackDrop
    {
        public WaveEventData WorkParent;
        /// このエントリーがParent内部で何番目にあるか
        public int BlackSeqInWave;
        /// FloorDataで何番目のブラックドロップにあたるか
        public int BlackSeqInFloor;
        public List<BlackDropEntry> Entries;
        /// 出現確率付きのリストの文字列を記述します
        /// - ['出現アイテムID':'確率'] を [,]区切りで記述しています。
        /// どちらも10進数値です。 指定したID欄に入るアイテムと確率の
        /// 配列になります
        public void AddEntry(string blackDropInfo)
        {
            // For example, "1201:100,1305:24" gives two entries. A piece without a colon makes
            // vs[1] throw, and a non-numeric part fails ToInt32.
            var vals = blackDropInfo.Split(',');

            foreach (var v in vals)
            {
                var e = new BlackDropEntry();
                var vs = v.Split(':');

                e.ItemId = vs[0].ToInt32();
                e.Numerator = vs[1].ToInt32();

                Entries.Add(e);
            }
        }
        public BlackDrop() {
            Entries = new List<BlackDropEntry>();
        }

        /// ブラックドロップアイテムのドロップ処理を実行し、
        /// 実際にドロップしたアイテムID を返します
        /// エントリーがない場合、または何も選ばれなかった場合は
        /// -1 を返します。
        public int DrawItemId()
        {
            if (this.Entries.Count == 0) {
                return -1;
            }
            
            // The chooser is built with null as its default value, and DrawItemId checks for that
            // null below.
            var chs = new RandomChoose<BlackDropEntry>(null);

            foreach (var e in this.Entries)
            {
                chs.RegisterChoice(e, e.Numerator);
            }

            // Next(1024) gives a roll from 0 to 1023, which is handed to Draw.
            var drawn = chs.Draw(LocalRandom.Instance.Next(1024));
            if (drawn == null)
            {
                return -1;
            }
            return drawn.ItemId;
        }
    }

    /// ネストクラスです。波データ
    public class WaveEventData
    {
        /// 出現状況の説明文字列
        public string EventId;
        /// 発生確率
        public int Weight;
        /// 推定経験値
        public int EstimatedExp;

        /// ダンジョン内出現順
        /// FloorData.AddWedで設定
        public int WaveOrderInFloor;

        /// WaveEventEntryのブラックドロップを連番で
        /// 格納するリスト
        public List<BlackDrop> DropEntries;

        /// 親のフロアデータ
        public FloorData ParentFloorData;
        public List<WaveEventEntry> Entries;

        /// このWaveにスポーンイベントが一つもない場合に
        /// Trueになります。
        public bool IsSafetyWave
        {
            get {
                // A wave with no entries at all also counts as safe.
                foreach (var ent in this.Entries) {
                    if (ent.IsSpawnEvent) {
                        return false;
                    }
                }
                return true;
            }
        }

        /// 波データエントリーを追加します。
        public void AddEntry(List<string> l)
        {
            var entry = new WaveEventEntry();
            // A non-numeric spawn point cell throws here. The other numeric cells fall back to 0,
            // and column 9 is not read.
            entry.SpawnPoint = int.Parse(l[7]);
            entry.WaveEventType = l[8];
            entry.EventId = l[10].ToInt32Or(0);
            entry.ExtParam1 = l[11].ToInt32Or(0);
            entry.ExtParam2 = l[12].ToInt32Or(0);
            entry.ExtParam3 = l[13];
            entry.ExtFlag = l[14];
            entry.BlackDropInfo = l[15];

            if (!string.IsNullOrEmpty(entry.BlackDropInfo)) {
                // Only drop info that contains a colon builds a BlackDrop.
                if (entry.BlackDropInfo.Contains(":"))
                {
                    var bd = new BlackDrop();
                    bd.WorkParent = this;
                    bd.BlackSeqInWave = DropEntries.Count;
                    // The floor counter runs across every wave, including rival candidates of the
                    // same event. Two waves with one drop each therefore get floor sequence
                    // numbers 0 and 1, while each has a wave sequence of 0. ParentFloorData must
                    // be set before AddEntry.
                    bd.BlackSeqInFloor = ParentFloorData.AddTotalBlackDropCount();
                    bd.AddEntry(entry.BlackDropInfo);
                    this.DropEntries.Add(bd);
                    entry.WorkBlackDrop = bd;
                }
            }
            Entries.Add(entry);
        }
        public WaveEventData() {
            Entries = new List<WaveEventEntry>();
            DropEntries = new List<BlackDrop>();
        }
    }

    /// ネストクラスです。フロアデータ
    public class FloorData {
        public string FloorID;

        /// 異なるEvent(wave)のデータ
        /// 各Eventには候補となるWaveが格納されています。
        public Dictionary<string, List<WaveEventData>> EvData;

        /// フロア中のイベントの順番です
        public List<string> EventOrder;

        /// フロア中のブラックドロップの延べ数。
        /// 全Eventのドロップを連番で管理します。
        /// 連番を0から始めて、ブラックドロップの個別IDを付与します
        public int TotalBlackDropCount;

        public int AddTotalBlackDropCount() {
            // The value is returned before the increment, so the first call gives 0 and the next
            // gives 1.
            var id = this.TotalBlackDropCount;
            this.TotalBlackDropCount++;
            return id;
        }


        /// AddWedは FloorWaves.InitInstance から
        /// WaveEventData 一つ一つに対して呼び出されます。
        /// EventID別に配列を用意し、それぞれのWave定義を保存します。
        public void AddWed(WaveEventData latestWed)
        {
            if (!EvData.ContainsKey(latestWed.EventId))
            {
                EvData[latestWed.EventId] = new List<WaveEventData>();
            }
            // This is read after a new key may have been added, so it equals the number of
            // distinct event ids registered so far. All candidates of the first event get 1, and
            // those of the second get 2.
            latestWed.WaveOrderInFloor = EvData.Count;
            EvData[latestWed.EventId].Add(latestWed);
        }
        public FloorData() {
            this.EvData   = new Dictionary<string, List<WaveEventData>>();
            this.EventOrder= new List<string>();
            this.TotalBlackDropCount = 0;
        }
    }

    /// フロアデータ AllFloorIDそれぞれに入るデータを Dictionaryにしてあります
    public Dictionary<string, FloorData> AllData;

    /// シングルトン
    static FloorWaves theInstance;



    public static string AssetBundlePath { get {
            return "assets/exportitemroot/tables/floor_wave_1.txt.asset.mobile";
        }
    }

    /// Waveデータを取得します
    public static List<WaveEventData> GetWaves(int floorId, List<int> seq) {
        var r = new List<WaveEventData>();
        Debug.LogFormat("Loading: FloorID:{0:D3}", floorId);
        // The floor key is "FloorID:" plus a three-digit zero-padded number, so 7 becomes
        // "FloorID:007". An unknown floor throws.
        var fd = theInstance.AllData[string.Format("FloorID:{0:D3}", floorId)];
        var count = 0;
        foreach (var evs in fd.EventOrder) {
            var tmp = fd.EvData[evs];
            // seq must hold one valid candidate index per event, in EventOrder order.
            var sel = tmp[seq[count]];

            r.Add(sel);
            count ++;
        }

        return r;
    }


    /// ひとつのフロアエントリーの全イベントに固有にひもづけた出現パターンを決定します
    public static List<int> ChooseWaveEventSequence(int floorId)
    {
        Debug.LogFormat("Loading: FloorID:{0:D3}", floorId);
        var fd = theInstance.AllData[string.Format("FloorID:{0:D3}", floorId)];
        var ret = new List<int>();
        foreach (var evs in fd.EventOrder) {
            var tmp = fd.EvData[evs];
            // An event with a single candidate is given index 0 without a draw.
            if (tmp.Count == 1)
            {
                ret.Add(0);
                continue;
            }
            var lw = new List<int>();
            foreach (var w in tmp)
            {
                lw.Add(w.Weight);
            }
            ret.Add(RandomChoose<int>.Draw(lw)); //実際に使うWaveのインデックス。このインデックスを他の人に渡して、
                                                 //同じ出現パターンを再現させる
        }
        return ret;
    }


    /// Waveデータを取得します
    public List<WaveEventData> GetSelectedFloorData(int floorId, List<int> seq) {
        var r    = new List<WaveEventData>();
        Debug.LogFormat("Loading: FloorID:{0:D3}", floorId);
        var fd = AllData[string.Format("FloorID:{0:D3}", floorId)];
        var count = 0;

        foreach (var evs in fd.EventOrder) {
            var tmp = fd.EvData[evs];
            // An empty seq picks the first candidate for every event. Otherwise seq must be at
            // least as long as EventOrder.
            if (seq.Count == 0)
            {
                r.Add(tmp[0]);
            } else
            {
                r.Add(tmp[seq[count]]);
            }

            count ++;
        }

        return r;
    }


    public FloorWaves() {
        AllData = new Dictionary<string, FloorData>();
    }



    public static List<WaveEventData> GetFloorEventEntries(int fid, List<int> seq) {
        return theInstance.GetSelectedFloorData(fid, seq);
    }

    /// Init FloorWaves Instance
    public static void InitInstance(HSDLocalScene scene )  {

        // データをつくりだす
        var parsedArray = LocalAsset.GetLLString(scene, AssetBundlePath);

        theInstance = new FloorWaves();
        FloorData temp_fd   = null;
        WaveEventData latestWed   = null;

        // Each new "FloorID:" row stores the previous floor, and the last floor is stored after
        // the loop, so the table needs at least one such row. It must also come before any event
        // row, because temp_fd is used directly. A later floor with the same id replaces the
        // earlier one.
        foreach( var l in parsedArray ) {
            var id = 0;
            if (l[0].StartWithSafety("FloorID:")) {
                if (null != temp_fd) {
                    theInstance.AllData[temp_fd.FloorID] = temp_fd;
                }
                temp_fd    = new FloorData();
                temp_fd.FloorID = l[0];

                continue;
            }
            if (l[0].StartWithSafety("event_start")) {
                latestWed  = new WaveEventData();
                latestWed.ParentFloorData = temp_fd;
                latestWed.EventId = l[0];
                // A non-numeric weight cell throws. A blank expected-exp cell gives 0.
                latestWed.Weight  = int.Parse(l[1]);
                latestWed.EstimatedExp = l[2].ToInt32Or(0);

                temp_fd.AddWed(latestWed);

                // EventOrder keeps the first-seen order. Further candidates of the same event do
                // not add it again.
                if (!temp_fd.EventOrder.Contains(l[0])) {
                    temp_fd.EventOrder.Add(l[0]);
                }
                latestWed.AddEntry(l);
                continue;
            }

            /// 波データ本体
            if ( string.IsNullOrEmpty(l[0]) && l[7].IsNumeric(out id)) {
                // Continuation rows add to the most recent wave, so they must come after an
                // event_start row. Rows matching none of the three forms are ignored.
                latestWed.AddEntry(l);
                continue;
            }
        }

        /// 最後のフロアを登録します。
        theInstance.AllData[temp_fd.FloorID] = temp_fd;
    }
}
