/*
 * Snapshot of a dungeon run, written to and read from a binary stream in one fixed field order:
 * three ids, the counters, two 64-bit times, then the cleared-floor list, defeat counts and
 * treasures. Load must read exactly the order and widths Write uses, so a new field needs matching
 * changes in both.
 */
using System.Collections.Generic;
using System.IO;

public class SessionState : LocalSerializable{
		public int Did;
		public int Sid;
		public int Fid;
		public int SessionTotalDamage;
		public int SessionElapsedTime;
		public int SessionReservedExp;
		public long SessionTotalRestoreTime;
		public int LastLiveHP;
		public int LastSavedTime;

		public long LastFloorEnteredServerTime;

		public List<int> SessionStoredClearedFloorId{get;set;}
		public List<TreasureData> SessionTreasures{get;set;}
		public Dictionary<int, int> SessionBeatCount{get;set;}

		public SessionState(){
		
		}

		public void Write(BinaryWriter bw){
				bw.Write (Did);
				bw.Write (Sid);
				bw.Write (Fid);
				bw.Write (SessionTotalDamage);
				bw.Write (SessionElapsedTime);
				bw.Write (SessionReservedExp);
				bw.Write (SessionTotalRestoreTime);
				bw.Write (LastLiveHP);
				bw.Write (LastSavedTime);
				bw.Write (LastFloorEnteredServerTime);
				GListEx.Write (bw, SessionStoredClearedFloorId);
				GListEx.Write (bw, SessionBeatCount);

				GListEx.Write (bw, SessionTreasures);
		}

		/// <summary>
		/// ver is passed on only to the treasure list reader.
		/// </summary>
		public void Load(BinaryReader br, int ver){
				Did = br.ReadInt32 ();
				Sid = br.ReadInt32 ();
				Fid = br.ReadInt32 ();
				SessionTotalDamage = br.ReadInt32 ();
				SessionElapsedTime = br.ReadInt32 ();
				SessionReservedExp = br.ReadInt32 ();
				SessionTotalRestoreTime = br.ReadInt64 ();
				LastLiveHP = br.ReadInt32 ();
				LastSavedTime = br.ReadInt32 ();
				LastFloorEnteredServerTime = br.ReadInt64 ();
				SessionStoredClearedFloorId = GListEx.ReadIntList (br);
				SessionBeatCount = GListEx.ReadDicIntInt (br);
				SessionTreasures = GListEx.ReadLocalObjList<TreasureData> (br, ver);
		}
}
