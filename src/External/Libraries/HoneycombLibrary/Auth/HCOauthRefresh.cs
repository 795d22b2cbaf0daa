/*
 * Exchanges a refresh token for new tokens. When the server answers with an error key, it falls
 * back to a full password login through HCOauth, using the UUID and secret kept in PlayerPrefs.
 * The refresh request carries the client credentials in the form body rather than in an
 * Authorization header. Only the fallback path writes the new tokens to PlayerPrefs; a successful
 * refresh hands its result to the caller unchanged.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using Object = UnityEngine.Object;

public class HCOauthRefresh
{

	public HCOauthRefresh()
	{
	}


	public void CallOauthRefresh(MonoBehaviour m, string str1, string str2,
		string str3, string str4,
		Action<OauthResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{

		// m is passed on so the fallback login can start its own coroutine on the same
		// MonoBehaviour.
		m.StartCoroutine(procOauthRefresh (m, str1, str2, str3, str4, onSuccessCallback, onFailureCallback));

	}

	IEnumerator procOauthRefresh(MonoBehaviour m, string str1, string str2, 
		string str3, string str4,
		Action<OauthResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		
		Dictionary<string, string> headers = new Dictionary<string, string> ();

		UA.SetWWWUA ("token-refresh");
		UA.ReplaceUserAgent (headers);

		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("grant_type", str1);
		formDataInfo.AddField("client_id", str2);
		formDataInfo.AddField("client_secret", str3);
		formDataInfo.AddField("refresh_token", str4);

		string url = HCActivation.GetURL ("/oauth/token.json");

		// SetWWWUA is reset to empty after ReplaceUserAgent has run on headers and before the
		// request starts.
		UA.SetWWWUA (string.Empty);

		var w3Info = new WWW (url, formDataInfo.data, headers);
		yield return null;

		var startTime = DateTime.UtcNow;
		while (!w3Info.isDone){
			if (!string.IsNullOrEmpty(w3Info.error)){
				onFailureCallback(w3Info.error);
				yield break;
			}
			var currentTime = DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			if(spent.Seconds > HCActivation.TimeOutSecond){
				onFailureCallback(HCActivation.TimeOutMessage);
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}

		if (w3Info.IsNotAuthError ()) {
			onFailureCallback(w3Info.error);
			yield break;
		}

		if(w3Info.IsInvalidVersion())
		{
			onFailureCallback(HCActivation.RequireClientUpdateMessage);
			yield break;
		}

		if(w3Info.IsInMaintenance())
		{
			onFailureCallback(HCActivation.InMaintenanceMessage);
			yield break;
		}

		if (w3Info.IsBanned ()) {
			onFailureCallback(HCActivation.BannedUser);
			yield break;
		}

		JsonData jd = JsonMapper.ToObject (w3Info.text);
		// Any error key triggers the fallback. Its callbacks fire later from the HCOauth
		// coroutine, after this coroutine has already ended.
		if (jd.ContainsKey ("error")) {
			HCOauth newOath = new HCOauth();
			newOath.CallOauth(m, "Basic YOUR_CLIENT_CREDENTIALS", "password",
				PlayerPrefs.GetString(BCPPKeys.UUID), PlayerPrefs.GetString(BCPPKeys.Secret),
				delegate(OauthResult r, Dictionary<string, string> h)
				{
					PlayerPrefs.SetString(BCPPKeys.AccessToken, r.access_token);
					PlayerPrefs.SetString(BCPPKeys.RefreshToken, r.refresh_token);
					// Save flushes the new tokens to disk before the caller is notified.
					PlayerPrefs.Save();

					onSuccessCallback(r, h);
				},
				delegate(string e)
				{
					// The fallback's own error text is dropped, and RefreshFailedMessage is
					// reported instead.
					onFailureCallback(HCActivation.RefreshFailedMessage);
				});

			yield break;
		}

		OauthResult result = JsonMapper.ToObject<OauthResult>(w3Info.text);

		onSuccessCallback(result, w3Info.responseHeaders);		

		yield break;
	}
}
