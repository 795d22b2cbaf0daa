/*
 * Keeps string, int and float key-value maps in memory and persists all three as one delimited
 * string under the PlayerPrefs key "main". Load parses that string back into the maps, and Save
 * encodes the maps and writes them out, so changes are kept only once Save runs. The Load helpers
 * fall back to a default and also record that default in the map, so a later Save writes it too.
 * Longs and int lists have no map of their own and are stored as text in the string map.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

public class DocumentStorage {
	public Dictionary<string, string> Str;
	public Dictionary<string, int> Int;
	public Dictionary<string, float> Float;

	public DocumentStorage () {
		Str = new Dictionary<string, string>();
		Int = new Dictionary<string, int>();
		Float = new Dictionary<string, float>();
	}

	public void Load() {
		this.decode();
	}

	public void Save() {
		this.flush();
	}

	/// <summary>
	/// Returns the stored value if present; otherwise it writes def into the map before returning
	/// it, so a missing key is created as a side effect.
	/// </summary>
	public int LoadInt(string key, int def) {
		if (this.Int.ContainsKey(key)) {
			return this.Int[key];
		}

		this.Int[key] = def;
		return def;
	}

	public string LoadString(string key, string def) {
		if (this.Str.ContainsKey(key)) {
			return this.Str[key];
		}

		this.Str[key] = def;
		return def;
	}

	public void SaveLong(string key, long v) {
		Str[key] = v+"";
	}
	/// <summary>
	/// Stored as decimal text in Str. A missing key stores def's text, and text that does not parse
	/// as a long yields def; for example, "abc" returns def.
	/// </summary>
	public long LoadLong(string key, long def) {
		long valueLong=0;
		if(!long.TryParse(LoadString(key,def+""),out valueLong)){
			return def;
		}
		return valueLong;
	}

	public void SaveInts(string key, List<int> v) {
		List<string> tmp = new List<string>();
		v.ForEach( i => {
			tmp.Add(i.ToString());
		});

		// Joined with commas, so [3, 0, 12] is stored as "3,0,12" and an empty list as the empty
		// string.
		this.Str[key] = string.Join(",", tmp.ToArray());
	}

	public List<int> LoadInts(string key) {
		List<int> ret = new List<int>();
		string numbers = this.LoadString(key, string.Empty);
		// Missing or empty text yields an empty list, and LoadString has then stored an empty
		// string under the key.
		if (string.IsNullOrEmpty(numbers)) return ret;
		string[] strs = numbers.Split(',');
		System.Array.ForEach( strs, s => {
			int tmp = 0;
			// An entry that fails to parse is added as 0 rather than skipped, so the list keeps
			// the stored count.
			int.TryParse(s, out tmp);
			ret.Add(tmp);
		});

		return ret;
	}

	/// <summary>
	/// Replaces the separators used by encode (',', ':' and '@') with star sequences, doubling '*'
	/// first so existing stars are not mistaken for the new ones; rescueEscape undoes the steps in
	/// reverse order.
	/// </summary>
	private string escape (string s) {
		return s.Replace("*", "**").Replace(",", "*cm*").Replace(":", "*cl*").Replace("@", "*at*");
	}

	private string rescueEscape (string s) {
		return s.Replace("*at*", "@").Replace("*cl*", ":").Replace("*cm*", ",").Replace("**", "*");
	}

	private string encode() {
		StringBuilder sb = new StringBuilder();
		foreach(string key in this.Str.Keys) {
			sb.Append(escape(key)).Append(":").Append(escape(this.Str[key])).Append(",");
		}

		sb.Append("@");
		foreach(string key in this.Int.Keys) {
			sb.Append(escape(key)).Append(":").Append(this.Int[key]).Append(",");
		}

		sb.Append("@");
		foreach(string key in this.Float.Keys) {
			sb.Append(escape(key)).Append(":").Append(this.Float[key].ToString(CultureInfo.InvariantCulture)).Append(",");
		}

		return sb.ToString();
	}

	private void decode() {
		string jsonString = string.Empty;
		if(PlayerPrefs.HasKey("main")) {
			jsonString = PlayerPrefs.GetString("main");
		}

		if(string.IsNullOrEmpty(jsonString)) {
			return;
		}

		// Reads the three '@' sections in the order encode writes them, skipping empty pieces
		// (such as the one after each trailing comma) and pieces without ':'. Decoded keys
		// overwrite existing entries, but the maps are not cleared first.
		string[] lines = jsonString.Split('@');
		string[] strs = lines[0].Split(',');
		foreach(string s in strs) {
			if(string.IsNullOrEmpty(s)) continue;
			if(!s.Contains(":")) continue;
			string[] tmp = s.Split(':');
			this.Str[this.rescueEscape(tmp[0])] = this.rescueEscape(tmp[1]);
		}

		string[] ints = lines[1].Split(',');
		foreach(string s in ints) {
			if(string.IsNullOrEmpty(s)) continue;
			if(!s.Contains(":")) continue;
			string[] tmp = s.Split(':');
			this.Int[this.rescueEscape(tmp[0])] = System.Convert.ToInt32(tmp[1]);
		}

		string[] floats = lines[2].Split(',');
		foreach(string s in floats) {
			if(string.IsNullOrEmpty(s)) continue;
			if(!s.Contains(":")) continue;
			string[] tmp = s.Split(':');
			this.Float[this.rescueEscape(tmp[0])] = System.Convert.ToSingle(tmp[1], CultureInfo.InvariantCulture);
		}
	}

	private void flush() {
		PlayerPrefs.SetString("main", this.encode());
		PlayerPrefs.Save();
	}

}
