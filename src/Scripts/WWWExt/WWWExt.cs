/*
 * Extension helpers around WWW and WWWForm: building HTTP Basic authorization headers, releasing a
 * finished request's asset bundle, and converting strings to and from UTF-8 bytes and Base64.
 */
using UnityEngine;
using System.Collections;

public static class WWWExt{

	public static string[] CreateBasicAuthStrings(string login,string password)
	{
		// Encodes login:password as ASCII and then Base64; user a and password b give YTpi,
		// returned as a header name and value pair.
		var encoded = System.Convert.ToBase64String(
			System.Text.Encoding.ASCII.GetBytes(login + ":" + password));
		return new string[]{
			"Authorization", "Basic " + encoded
		};
	}

	/// <summary>
	/// Returns quietly for a null request, one still running, or one with no bundle; otherwise
	/// unloads the bundle and every object loaded from it.
	/// </summary>
	public static void ReleaseAssetBundleSafety(this WWW www)
	{
		if(www == null){
			return;
		}
		if(!www.isDone){
			return;
		}
		if(www.assetBundle == null){
			return;
		}
		www.assetBundle.Unload(true);
	}
	
	public static void AddBasicAuth(this WWWForm form,string user,string pass )
	{
		string[] item = WWWExt.CreateBasicAuthStrings(user,pass);
		form.headers.Add(item[0],item[1]);
	}

	public static void SetMultiPart(this WWWForm form)
	{
		form.headers["Content-Type"]="multipart/form-data";
	}

	public static void AddHashtableEntryAsBinary(this WWWForm form,Hashtable entries)
	{
		foreach(string key in entries.Keys){
			// Values are read with as string, so every value must be a string; any other value
			// becomes null and GetBytes throws.
			form.AddBinaryData(key,System.Text.Encoding.UTF8.GetBytes(entries[key] as string));
		}
	}

	public static byte[] GetUTF8Bytes(this string s)
	{
		return System.Text.Encoding.UTF8.GetBytes(s);
	}

	public static string GetUTF8Base64String(this string s)
	{
		return System.Convert.ToBase64String(s.GetUTF8Bytes());
	}

	public static string DecodeAsUTF8(this byte[] bs)
	{
		return System.Text.Encoding.UTF8.GetString(bs);
	}
}
