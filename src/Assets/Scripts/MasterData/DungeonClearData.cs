/*
 * Reads and initialises clear state for dungeons and stages, stored as lists of dictionaries under
 * fixed keys in a document. The query methods read from the document given to the constructor,
 * while InitData writes to the document passed in. It writes 15 dungeon entries, 100 stage entries
 * and 600 floor entries, all not cleared.
 */
using System;
using System.Collections.Generic;

public class DungeonClearData
{
	private IDocumentInterface d;

	public DungeonClearData(IDocumentInterface id)
	{
		d = id;
	}

	public bool IsDungeonClear(int no)
	{
		// A missing or differently typed value returns false; an index outside the list throws,
		// and so does a "dungeon_clear" value that is not a bool.
		List<Dictionary<string, object>> list = d.GetValue("gamedata.dungeons_id_arr_dungeon_clear_type_ent") as List<Dictionary<string, object>>;
		if (list == null)
		{
			return false;
		}
		return (bool)list[no]["dungeon_clear"];
	}

	public bool IsClearStage(int stageId)
	{
		object val = d.GetValue("gamedata.stages_id_arr_stage_clear_type_ent");
		// Returns true only if the value is a List<object>, the entry at stageId is a
		// Dictionary<string, object>, and its "stage_clear" is true. A list of any other element
		// type fails the test.
		return val is List<object> && (val as List<object>)[stageId] is Dictionary<string, object> && (bool)((Dictionary<string, object>)((List<object>)val)[stageId])["stage_clear"];
	}

	public int GetStars(int sid)
	{
		List<object> val = d.GetValue("gamedata.stages_id_arr_stage_clear_type_ent") as List<object>;
		if (val == null)
		{
			return 0;
		}
		Dictionary<string, object> obj = val[sid] as Dictionary<string, object>;
		if (obj == null)
		{
			return 0;
		}
		// Convert.ToInt32 accepts any numeric boxed type, such as int or long. A missing
		// "stage_stars" key throws.
		return Convert.ToInt32(obj["stage_stars"]);
	}

	/// <summary>
	/// Each stage entry begins with stage_clear false, 0 stars and all three star flags false.
	/// </summary>
	public void InitData(IDocumentInterface data)
	{
		List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
		for (int i = 0; i < 15; i++)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["dungeon_clear"] = false;
			list.Add(dictionary);
		}
		data.SetValue("gamedata.dungeons_id_arr_dungeon_clear_type_ent", list);
		list = new List<Dictionary<string, object>>();
		for (int i = 0; i < 100; i++)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["stage_clear"] = false;
			dictionary["stage_stars"] = 0;
			dictionary["stage_star1"] = false;
			dictionary["stage_star2"] = false;
			dictionary["stage_star3"] = false;
			list.Add(dictionary);
		}
		data.SetValue("gamedata.stages_id_arr_stage_clear_type_ent", list);
		list = new List<Dictionary<string, object>>();
		for (int i = 0; i < 600; i++)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			dictionary["floor_clear"] = false;
			list.Add(dictionary);
		}
		data.SetValue("gamedata.floor_id_arr_floor_clear_type_ent", list);
	}
}
