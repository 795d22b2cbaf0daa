using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Analytics;

public class UA {
	private static string userAgent=string.Empty;

	private static void SetUAForWWW(string ua)
	{
		userAgent = ua;
	}

	public static Dictionary<string,string> CreateHeaderForUA(){
		var result = new Dictionary<string,string>();
		result["User-Agent"] = userAgent;
		return result;
	}

	public static void SetWWWUA(string extInfo)
	{
		var version = "1.2.3";
#if UNITY_IPHONE
		var device = "iOS";
#else
		var device = "Android";
#endif	
		SetUAForWWW(
			string.Format("BCClient/{0}/{1}/{2}/{3}",
			              version,
			              device,
			              PlayerPrefs.GetString(BCPPKeys.ContactId,"NotRegistered"),
			              extInfo) );
	}

	public static void ReplaceUserAgent(IDictionary<string,string> h)
	{
        h["User-Agent"] = userAgent;
	}

	public static void Trans(string productId,decimal amount,string currency,string receipt,string sign){
		Analytics.Transaction(productId,amount,currency,receipt,sign);
	}

	public static void Custom(string id,IDictionary<string,object> options){
		Analytics.CustomEvent(id,options);
	}

	public static void CustomForFlag(string id,string key,string val){
		Analytics.CustomEvent(id,new Dictionary<string, object>(){{key, val}});
	}

	public static void CustomForValue(string id,string key,int val){
		Analytics.CustomEvent(id,new Dictionary<string, object>(){{key, val}});
	}

	public static void SetUID(string uid){
		Analytics.SetUserId(uid);
	}

	public static void ReportError(string scene,string ecode)
	{
		Analytics.CustomEvent("ErrorHandled",new Dictionary<string,object>(){{scene,ecode}});
	}
}
