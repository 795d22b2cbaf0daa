/*
 * Box record for one picked-up treasure, stored as three 32-bit ints and one float in the order
 * Write and Load share.
 */
using System.IO;

public class TreasureData : LocalSerializable{
		public int TreasureBoxGradeId;
		public float PositionOffsetX;
		public int DroppedFloorId;
		public int ServerIndex;

		public TreasureData(){}

		public void Write(BinaryWriter bw){
				bw.Write (TreasureBoxGradeId);
				bw.Write (PositionOffsetX);
				bw.Write (DroppedFloorId);
				bw.Write (ServerIndex);
		}

		public void Load(BinaryReader br, int ver){
				TreasureBoxGradeId = br.ReadInt32 ();
				PositionOffsetX = br.ReadSingle ();
				DroppedFloorId = br.ReadInt32 ();
				ServerIndex = br.ReadInt32 ();
		}
}
