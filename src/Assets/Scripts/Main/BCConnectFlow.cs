/*
 * Adds flags in two places: the local document and the server. AddServerFlag records the flag in
 * the given HSDLocalDocuments first and then sends it through a new HCObjectsExchange, handing the
 * reply and headers to onSuc or an error string to onFail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;


public static class BCConnectFlow
{
	public static void AddServerFlag (
			MonoBehaviour fc, HSDLocalDocuments doc, string flag, Action<JsonData,Dictionary<string,string>> onSuc, Action<string> onFail)
	{
		// The flag is added locally before the request, so CheckServerFlag reports it even when
		// the server call then fails.
		doc.AddFlag (flag);

		//フラグ登録
		var objectsExchange = new HCObjectsExchange ();
		objectsExchange.AddFlag (
				fc, flag, (JsonData info, Dictionary<string, string> header) => {
					onSuc (info, header);
				}, onFail);	
	}


	/// <summary>
	/// Reads only the local document and makes no server call.
	/// </summary>
	public static bool CheckServerFlag (HSDLocalDocuments doc, string flag)
	{
		return doc.CheckFlag (flag);
	}

	//この時のrule_idは、gmts_tutorial_ruleのADD_FLAG_TUT_Gを指定
	public static void AddServerGouseiTutorialFlag (
			MonoBehaviour fc, HSDLocalDocuments doc, Action<JsonData,Dictionary<string,string>> onSuc, Action<string> onFail)
	{
		var objectsExchange = new HCObjectsExchange ();
		// Unlike AddServerFlag, nothing is written to doc here, so CheckServerFlag does not see
		// this flag.
		objectsExchange.CallObjectsExchange (
				fc, "{\"rule_id\":\"ADD_FLAG_TUT_G\" }", "AddFlagTutorialGousei", onSuc, onFail);	
	}
}
