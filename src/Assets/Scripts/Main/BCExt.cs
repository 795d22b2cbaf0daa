/*
 * Extension methods that sort JSON entries from a server reply by the key each one carries, and
 * pull entries of one kind out of a list. Every kind check goes through JsonDataExt.ContainsKey,
 * so a null or non-object entry never matches any kind.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;

public static class BCJsonDataExt
{
	public static bool IsBCUserEquipEntry (this JsonData ent) {
		return ent.ContainsKey ("bc_user_equip");
	}

	public static bool IsBCUserCharaEntry (this JsonData ent) {
		return ent.ContainsKey ("chara_id");
	}

	public static bool IsBCUserStockEntry (this JsonData ent) {
		return ent.ContainsKey ("mahouseki");
	}

	public static bool IsBCRootUser (this JsonData ent) {
		return ent.ContainsKey ("last_char_id");
	}

	/// <summary>
	/// List.Find returns the first matching entry, or null when none matches.
	/// </summary>
	public static JsonData GetBCUserStockEntry (this List<JsonData> entries) {
		return entries.Find (e => e.IsBCUserStockEntry ());
	}

	/// <summary>
	/// FindAll returns an empty list, not null, when no entry has chara_id.
	/// </summary>
	public static List<JsonData> GetBCUserCharEntries (this List<JsonData> entries) {
		return entries.FindAll (e => e.IsBCUserCharaEntry ());
	}

	public static JsonData GetBCRootUserEntry (this List<JsonData> entries) {
		return entries.Find (e => e.IsBCRootUser ());
	}


	/// <summary>
	/// Returns an empty list, never null, when create_models is absent, null or empty; Each ignores
	/// non-arrays, so an object under that key also gives an empty list.
	/// </summary>
	public static List<JsonData> GetCreateModels( this JsonData jd ) {

		var ret = new List<JsonData>();
		if (jd.ContainsKey ("create_models") == false) {
			return ret;
		}

		var m = jd ["create_models"];
		if( m == null ){
			return ret;
		}

		if( m.Count == 0 ){
			return ret;
		}
		
		m.Each( c => {
			ret.Add( c );
		});

		return ret;
	}
	
	/// <summary>
	/// Follows the same rules as GetCreateModels, for the update_models key.
	/// </summary>
	public static List<JsonData> GetUpdateModels( this JsonData jd ) {
		
		var ret = new List<JsonData>();
		if (jd.ContainsKey ("update_models") == false) {
			return ret;
		}
		
		var m = jd ["update_models"];
		if( m == null ){
			return ret;
		}
		
		if( m.Count == 0 ){
			return ret;
		}
		
		m.Each( c => {
			ret.Add( c );
		});
		
		return ret;
	}
}
