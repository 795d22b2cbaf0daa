/*
 * Fetches the maintenance status. CallMaintenance starts procMaintenance on the given
 * MonoBehaviour, which posts a small form to /v1/maintenance.json with a GET method override and
 * polls until the download is done. Errors, a timeout and four status checks are mapped to
 * onFailureCallback; otherwise the parsed JSON and the headers go to onSuccessCallback. No access
 * token is sent and there is no refresh or retry, so the class keeps no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
///メンテナンスステータスAPI
/// フォーマット(X-HTTP-Method-Override:"GET")
/// </summary>
public class HCMaintenance
{
	public HCMaintenance(){}

	public void CallMaintenance (MonoBehaviour m, Action<JsonData, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		m.StartCoroutine(procMaintenance(onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procMaintenance(Action<JsonData, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		// The form below gives WWW post data, so the request goes out as a POST and this header
		// names the verb the server is to apply.
		headers.Add ("X-HTTP-Method-Override", "GET");
        UA.SetWWWUA("maintenance");
        UA.ReplaceUserAgent(headers);
		
		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("a", "b");
		
        string url = HCActivation.GetURL("/v1/maintenance.json");
		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		
		// One frame passes before timing starts.
		yield return null;
		DateTime startTime = DateTime.UtcNow;
		while(!w3Info.isDone){
			if(!String.IsNullOrEmpty(w3Info.error)){
				onFailureCallback(w3Info.error);
				yield break;
			}
			// タイムアウト判定(30秒)
			DateTime currentTime = DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			if(spent.Seconds > 30){
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}

		// The first of these checks that matches ends the call, so their order decides which code
		// is reported.
		if (w3Info.IsNotAuthError()) {
			onFailureCallback(w3Info.error);
			yield break;
		}

		if (w3Info.IsInvalidVersion()) {
			onFailureCallback("EC002");
			yield break;
		}
		
		if (w3Info.IsInMaintenance()) {
			onFailureCallback("EC001");
			yield break;
		}
		
		if (w3Info.IsBanned()) {
			onFailureCallback("EC003");
			yield break;
		}
		
		JsonData result = JsonMapper.ToObject (w3Info.text);
		onSuccessCallback (result, w3Info.responseHeaders);
	}
}
