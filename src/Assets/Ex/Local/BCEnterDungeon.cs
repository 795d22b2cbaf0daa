/*
 * Builds dungeon-entry data from a JSON response and round-trips it through a binary stream. The
 * JSON constructor takes the first model that has reserved_info, looking in create_models, or in
 * update_models only when create_models is empty. From that model it reads sid and one entry per
 * reserved_info key. Write and Load must keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

[Serializable]
public class BCEnterDungeon : LocalSerializable
{
	public BCEnterDungeon()
	{
	}

	public BCEnterDungeon(JsonData source)
	{
		JsonData jsonData;
		// If create_models is non-empty but none of its models has reserved_info, update_models is
		// not checked, and the object keeps StageId 0 and a null Reserved.
		if (source["create_models"].Count > 0)
		{
			jsonData = source["create_models"];
		}
		else
		{
			if (source["update_models"].Count <= 0)
			{
				return;
			}
			jsonData = source["update_models"];
		}
		JsonData jsonData2 = null;
		for (int i = 0; i < jsonData.Count; i++)
		{
			JsonData jsonData3 = jsonData[i];
			if (jsonData3.ContainsKey("reserved_info"))
			{
				jsonData2 = jsonData3;
				break;
			}
		}
		if (jsonData2 == null)
		{
			return;
		}
		this.StageId = jsonData2["sid"].GetInt();
		this.Reserved = new List<BCEDReservedInfoEntry>();
		JsonData jsonData4 = jsonData2["reserved_info"];
		foreach (string text in jsonData4.Keys)
		{
			int floorID = text.ToInt32();
			BCEDReservedInfoEntry bcedreservedInfoEntry = new BCEDReservedInfoEntry();
			bcedreservedInfoEntry.FloorID = floorID;
			bcedreservedInfoEntry.SetFixed(jsonData4[text]["fixed"]);
			bcedreservedInfoEntry.SetFloorInfo(jsonData4[text]["floor"]);
			bcedreservedInfoEntry.SetRouteData(jsonData4[text]["routeData"]);
			this.Reserved.Add(bcedreservedInfoEntry);
		}
	}

	public void Write(BinaryWriter bw)
	{
		bw.Write(this.StageId);
		GListEx.Write<BCEDReservedInfoEntry>(bw, this.Reserved);
	}

	public void Load(BinaryReader br, int ver)
	{
		this.StageId = br.ReadInt32();
		this.Reserved = GListEx.ReadLocalObjList<BCEDReservedInfoEntry>(br, ver);
	}

	public int StageId;

	public List<BCEDReservedInfoEntry> Reserved;
}
