using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// 引き継ぎ用キーを取得する (応答の "key" を HCMigrate / HCMigrateAccept のハッシュに使う)
/// フォーマット(X-HTTP-Method-Override:"GET")
/// </summary>
public class HCMigrateKey
{
	bool retryFlag;
	MonoBehaviour mono;

    public HCMigrateKey(){}

	public void CallMigrateKey (MonoBehaviour m, AccessToken token, string str2, string str3, string str4, Action<JsonData, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		retryFlag = false;
		mono = m;
		m.StartCoroutine(procMigrateKey(token, str2, str3, str4, onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procMigrateKey(AccessToken token, string str2, string str3, string str4, Action<JsonData, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		Dictionary<string, string> headers = new Dictionary<string, string>();
		headers.Add ("Authorization", "Bearer " + token.accessToken);
		headers.Add ("X-Honeycomb-App", str2);
		headers.Add ("X-Honeycomb-User-Agent", str3);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", str4);
		headers.Add ("X-HTTP-Method-Override", "GET");
        UA.SetWWWUA("migrate");
        UA.ReplaceUserAgent(headers);
		
		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("a", "b");
		
        string url = HCActivation.GetURL("/v1/migrate/key.json");
		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		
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
		
		// アクセストークン無効判定
		if (HCActivation.CheckIsAccessTokenInvalidForJson (w3Info.responseHeaders, result)) {
			if (retryFlag) {
				onFailureCallback("EC103");
				yield break;
			}

			HCOauthRefresh refresh = new HCOauthRefresh ();
			refresh.CallOauthRefresh (
				mono, 
				"refresh_token",
				"YOUR_CLIENT_ID",
				"YOUR_CLIENT_SECRET",
				token.refreshToken,
				(info, header) => {
					retryFlag = true;
					token.accessToken = info.access_token;
					token.refreshToken = info.refresh_token;
					mono.StartCoroutine (procMigrateKey (
						token, 
						str2, 
						str3, 
						str4,
						(i, h) => onSuccessCallback (i, h), 
						(e) => onFailureCallback (e)
					));
				},
				(e) => onFailureCallback (e)
			);
		} else {
			onSuccessCallback (result, w3Info.responseHeaders);
		}
	}
}
