/*
 * Extension methods for LitJson JsonData that read values by key, by nested key path or by array
 * position, with fallbacks instead of exceptions when a key is missing. ContainsKey is the gate
 * for every keyed and path reader. The number readers convert strings and doubles by parsing and
 * then truncating. The array and dictionary helpers copy elements into plain .NET collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public static class JsonDataExt
{
	/// <summary>
	/// Returns false for null or non-object data, so callers can index by string afterwards without
	/// LitJson throwing on arrays or scalars.
	/// </summary>
	public static bool ContainsKey(this JsonData data, string key)
	{
		bool ret = false;
		if (data == null) {
			return ret;
		}

		if (data.IsObject == false) {
			return ret;
		}
		
		IDictionary dic = data;
		if (dic == null) {
			return ret;
		}
		
		if (dic.Contains (key)) {
			ret = true;
		}
		
		return ret;
	}
	
	public static JsonData GetSafety(this JsonData data, string key)
	{
		if (!data.ContainsKey (key)) {
			return null;
		}
		
		// A key can be present with a null value, and then the result is null as well.
		return data[key];
	}
	
	public static string GetString(this JsonData data, string key)
	{
		if (!data.ContainsKey (key)) {
			return string.Empty;
		}
		
		// A present key whose value is JSON null yields an empty string, the same as a missing
		// key.
		if (data [key] == null) {
			return string.Empty;
		}

		return data["" + key].ToString();
	}
	
	public static bool GetBool(this JsonData data)
	{
		return ((IJsonWrapper)data).GetBoolean ();
	}
	
	public static bool GetBool(this JsonData data, string key, bool ifNotExist)
	{
		if (!data.ContainsKey (key)) {
			return ifNotExist;
		}
		
		return data [key].GetBool ();
	}
	
	/// <summary>
	/// Strings are parsed as doubles and then truncated toward zero, so "3.7" gives 3 and -2.9
	/// gives -2.
	/// </summary>
	public static int GetInt(this JsonData data)
	{
		if (data.IsString) {
			return (int)Double.Parse(((IJsonWrapper)data).GetString());
		}
		else if (data.IsDouble) {
			return (int)((IJsonWrapper)data).GetDouble();
		}
		return ((IJsonWrapper)data).GetInt ();
	}
	
	public static int GetInt(this JsonData data,string key, int ifNotExist)
	{
		if (!data.ContainsKey (key)) {
			return ifNotExist;
		}

		if (data[key] == null) {
			return ifNotExist;
		}
		
		return data[key].GetInt ();
	}

	public static long GetLong(this JsonData data)
	{
		// Null data gives -1, which callers cannot tell apart from a real -1.
		if( data == null ) return -1;

		// Each stored type is checked in turn, so ints widen, doubles truncate and strings are
		// parsed.
		if( data.IsInt ) return ((IJsonWrapper)data).GetInt();
		if( data.IsLong ) return ((IJsonWrapper)data).GetLong();
		if( data.IsDouble ) return (long)((IJsonWrapper)data).GetDouble();
		if( data.IsString ) return (long)Double.Parse( ((IJsonWrapper)data).GetString() );
		
		return ((IJsonWrapper)data).GetLong ();
	}

	public static double GetDouble(this JsonData data)
	{
		if (data.IsDouble) {
			return ((IJsonWrapper)data).GetDouble ();
		} else if (data.IsInt) {
			return ((IJsonWrapper)data).GetInt ();
		}
		return ((IJsonWrapper)data).GetLong ();
	}

	/// <summary>
	/// param JsonData
	/// param path [path1, path2, ...]
	/// </summary>
	public static string GetString(this JsonData data, params string[] pathes)
	{
		var nextData = data;

		// Each segment must exist in the current object, so a missing key at any depth gives an
		// empty string. With no segments, data itself is converted.
		foreach (string path in pathes) {
			if (!nextData.ContainsKey (path)) {
				return string.Empty;
			}

			nextData = nextData[path];
		}

		return nextData == null ? string.Empty : nextData.ToString ();
	}

	/// <summary>
	/// param JsonData
	/// param path [path1, path2, ...]
	/// </summary>
	public static int GetInt(this JsonData data, int ifNotExists, params string[] pathes)
	{
		var nextData = data;
		
		foreach (string path in pathes) {
			if (!nextData.ContainsKey (path)) {
				return ifNotExists;
			}
			
			nextData = nextData[path];
		}

		// A path ending on a JSON null falls back to ifNotExists instead of calling GetInt.
		return nextData == null ? ifNotExists : nextData.GetInt ();
	}

	public static void Each(this JsonData data, Action<JsonData> act)
	{
		// Non-array data is skipped silently, so act never runs.
		if (!data.IsArray) {
			return;
		}
		for (int i = 0; i < data.Count; i ++) {
			act.Invoke(data [i]);
		}
	}
	
	public static List<double> GetDoubleArray(this JsonData data)
	{
		var doubleList = new List<double>();
		for (int i = 0; i < data.Count; i++) {
			var d = data [i];
			// String elements are parsed, so a mix such as [1, "2.5"] gives 1.0 and 2.5.
			if( d.IsString){
				doubleList.Add (Double.Parse (((IJsonWrapper)data[i]).GetString ()));
			}
			else {
				doubleList.Add (d.GetDouble ());
			}
		}
		return doubleList;
	}
	
	public static List<string> GetStringArray(this JsonData data)
	{
		var stringList = new List<string>();
		if (data == null) {
			return stringList;
		}
		for (int i = 0; i < data.Count; i++) {
			stringList.Add (((IJsonWrapper)data [i]).GetString ());
		}
		return stringList;
	}
	
	public static List<int> GetIntArray(this JsonData data)
	{
		var intList = new List<int>();
		for (int i = 0; i < data.Count; i++) {
			intList.Add (((IJsonWrapper)data [i]).GetInt ());
		}
		return intList;
	}

	public static Dictionary<string, object> AsDictionary(this JsonData data)
	{
		var dic = new Dictionary<string, object> ();
		if (data == null) {
			return dic;
		}

		foreach (var key in (data as IDictionary).Keys) {
			var strKey = key.ToString ();
			var value = data [strKey];
			// Only string values are unwrapped to .NET strings. Other values stay as JsonData, or
			// null.
			dic [strKey] = (value != null && value.IsString) ? ((IJsonWrapper)value).GetString () : (object)value;
		}

		return dic;
	}
}
