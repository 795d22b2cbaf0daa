/*
 * Holds a floor's reserved result data: floor id, exp and gold, a route as an int list, and a list
 * of fixed box entries. It is filled from JSON through SetRouteData, SetFloorInfo and SetFixed,
 * then saved and restored with Write and Load, which stream the same fields in the same order.
 * BCEDFixedEntry follows the same pattern for each entry and nests its attribute and passive-skill
 * lists.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using LitJson;

[System.Serializable]
public class BCEDReservedInfoEntry : LocalSerializable {
	public int FloorID;
	public int Exp;
	public int Gold;
	public List<int> RouteData;
	public List <BCEDFixedEntry> Entries;
	
	public BCEDReservedInfoEntry(){
	}
	
	/// <summary>
	/// Load reads these fields back in exactly this order, so any field added here must be added at
	/// the same position in Load.
	/// </summary>
	public void Write( BinaryWriter bw){
		bw.Write(FloorID);
		bw.Write(Exp);
		bw.Write(Gold);
		
		GListEx.Write(bw, RouteData);
		
		GListEx.Write (bw, Entries);
	}
	
	public void Load( BinaryReader br  ,int ver){
		FloorID = br.ReadInt32();
		Exp = br.ReadInt32();
		Gold = br.ReadInt32();

		RouteData =  GListEx.ReadIntList(br);
		
		// ver is passed through unchanged to each nested entry's Load.
		Entries = GListEx.ReadLocalObjList<BCEDFixedEntry>(br ,ver);
	}
	
	public void SetRouteData(JsonData jsonData){
		RouteData = jsonData.GetIntArray();
	}
	
	/// <summary>
	/// Only exp and gold are read here; none of the JSON setters sets FloorID.
	/// </summary>
	public void SetFloorInfo(JsonData jsonData){
		Exp = jsonData["exp"].GetInt();
		Gold = jsonData["gold"].GetInt();
	}
	
	public void SetFixed(JsonData jsonData){
		// Entries is replaced with an empty list before the array check, so non-array input leaves
		// an empty list rather than null or the previous entries.
		Entries = new List<BCEDFixedEntry>();
		if (false == jsonData.IsArray){
			return;
		}
		
		for (int i = 0; i< jsonData.Count ; ++i){
			BCEDFixedEntry entry = new BCEDFixedEntry();
			JsonData subData = jsonData[i];
			
			// Missing keys fall back to 0 or false instead of failing.
			entry.BoxType = subData.GetInt("box_type", 0);
			entry.BoxIndex = subData.GetInt("bindex", 0);
			
			entry.ItemId = subData.GetInt("item_id", 0);
			entry.Gold  = subData.GetInt("gold", 0);
			entry.BoxSeq = subData.GetInt("box_seq", 0);
			entry.NormalFlag = subData.GetBool("normal_flag", false);
			entry.BoostFlag = subData.GetBool("boost_flag", false);
			
			
			entry.Attrs = HSDItemActiveAttr.ReadEntryFromReserved(subData.GetSafety("attr"));
			
			entry.Passives = HSDItemPassiveSkill.ReadEntryFromReserved(subData.GetSafety("skill"));
			
			Entries.Add(entry);
		}
		
    }
}
	
[System.Serializable]
public class BCEDFixedEntry : LocalSerializable {
	public int BoxType;
	public int BoxIndex;
	
	public int ItemId;
	public int Gold  ;
	public int BoxSeq ;
	public bool NormalFlag;
	public bool BoostFlag;
	
	public List<HSDItemActiveAttr>  Attrs;
	public List<HSDItemPassiveSkill> Passives;

	public BCEDFixedEntry(){
	}
	
	/// <summary>
	/// Load must read these in the same order, the two flags as booleans after the five ints.
	/// </summary>
	public void Write( BinaryWriter bw){
		bw.Write(BoxType);
		bw.Write(BoxIndex);
		bw.Write(ItemId);
		bw.Write(Gold);
		bw.Write(BoxSeq);
		bw.Write(NormalFlag);
		bw.Write(BoostFlag);
		
		GListEx.Write(bw, Attrs);
		GListEx.Write(bw, Passives);
	}
	
	public void Load( BinaryReader br  ,int ver){
		BoxType= br.ReadInt32();
		BoxIndex = br.ReadInt32();
		ItemId= br.ReadInt32();
		Gold = br.ReadInt32();
		BoxSeq = br.ReadInt32();
		NormalFlag = br.ReadBoolean();
		BoostFlag = br.ReadBoolean();
		
		Attrs = GListEx.ReadLocalObjList<HSDItemActiveAttr>(br, ver);
		Passives = GListEx.ReadLocalObjList<HSDItemPassiveSkill>(br, ver);
	}
	
}
