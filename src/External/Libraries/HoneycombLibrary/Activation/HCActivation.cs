/*
 * Posts the activation request from a coroutine run on the caller's MonoBehaviour, polls it until
 * it is done, and reports through one of two callbacks: either a parsed ActivationResult with the
 * response headers, or an error string. Conditions detected by the WWW extension checks map to the
 * EC code constants, while transport and auth errors pass on the raw WWW error text. HCOauth and
 * HCOauthRefresh reuse the code constants, TimeOutSecond and GetURL. The two static checks tell
 * whether a response means the access token is invalid.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using Object = UnityEngine.Object;

public class HCActivation
{
	public const string InMaintenanceMessage = "EC001";
	public const string RequireClientUpdateMessage = "EC002";
	public const string BannedUser = "EC003";
	public const string TimeOutMessage = "EC100";
	public const string RefreshFailedMessage = "EC101";
	public const string MigrationFailedMessage = "EC102";
	public const string RetryFailedMessage = "EC103";
	public const string MasterListErrorMessage = "EC104";
	public const string NativeIAPErrorMessage = "EC105";
	public const string UnityIAPErrorMessage = "EC106";
	public const string RequiredDataNotFound = "EC107";

	public const string NoError = "EC200";

	public const int TimeOutSecond = 30;

	/// <summary>
	/// Returns true only when the status header contains 401 and the raw body contains both "error"
	/// and "invalid_token" as substrings. Status is checked before STATUS, and when neither key
	/// exists the status test is skipped. Example: Status "401 Unauthorized" with body
	/// {"error":"invalid_token"} gives true, while Status "403" gives false.
	/// </summary>
	public static bool CheckIsAccessTokenInvalidForString(Dictionary<string, string> header, string rawJsonData)
	{
		if (header.ContainsKey("Status")) {
			if (!header ["Status"].Contains ("401"))
				return false;
		} else if (header.ContainsKey ("STATUS")) {
			if (!header ["STATUS"].Contains ("401"))
				return false;
		}
		if (!rawJsonData.Contains ("error"))
			return false;
		if (!rawJsonData.Contains ("invalid_token"))
			return false;
		return true;
	}

	/// <summary>
	/// Uses the same status rule as the string variant, but the parsed JSON needs an error key
	/// whose text equals invalid_token, so a body that only mentions it elsewhere does not match.
	/// </summary>
	public static bool CheckIsAccessTokenInvalidForJson(Dictionary<string, string> header, JsonData data)
	{
		if (header.ContainsKey("Status")) {
			if (!header ["Status"].Contains ("401"))
				return false;
		} else if (header.ContainsKey ("STATUS")) {
			if (!header ["STATUS"].Contains ("401"))
				return false;
		}
		if (!data.ContainsKey ("error"))
			return false;
		if (data["error"].ToString().CompareTo("invalid_token") != 0)
			return false;
		return true;
	}

	public static string GetURL(string path)
	{
		return string.Format ("https://api.backend.example/{0}", path);
	}

	public void CallActivation(MonoBehaviour m, string str1, string str2, string str3, string str4, Action<ActivationResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
    {
        // The coroutine belongs to m, so if m's GameObject is deactivated or destroyed the
        // coroutine stops and neither callback fires.
        m.StartCoroutine(procActivation(str1, str2, str3, str4, onSuccessCallback, onFailureCallback));
    }

    IEnumerator procActivation(string str1, string str2, string str3, string str4, Action<ActivationResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
    {
		Dictionary<string, string> headers = new Dictionary<string, string> ();
		headers.Add ("Authorization", str1);
		headers.Add ("X-Honeycomb-App", str2);
		headers.Add ("X-Honeycomb-UA", str3);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", str4);

		UA.SetWWWUA ("activation");
		UA.ReplaceUserAgent (headers);

        WWWForm formDataInfo = new WWWForm();
        // The form only supplies a request body; giving WWW body data makes it send a POST.
        formDataInfo.AddField("a", "b");

		string url = GetURL ("/v1/activation.json");

		var w3Info = new WWW (url, formDataInfo.data, headers);
        yield return null;

        var startTime = DateTime.UtcNow;
        // Polls every half second, stopping early on a transport error, or with TimeOutMessage
        // once the elapsed check passes TimeOutSecond.
        while (!w3Info.isDone)
        {
            if (!string.IsNullOrEmpty(w3Info.error))
            {
                onFailureCallback(w3Info.error);
                yield break;
            }
            var currentTime = DateTime.UtcNow;
            TimeSpan spent = currentTime - startTime;
            if(spent.Seconds > TimeOutSecond)
            {
                onFailureCallback(TimeOutMessage);
                yield break;
            }
            yield return new WaitForSeconds(0.5f);
        }

		// The checks run in this order and the first match wins, so an auth error is reported with
		// the raw WWW error text ahead of any version, maintenance or ban code.
		if (w3Info.IsNotAuthError ()) {
			onFailureCallback(w3Info.error);
            yield break;
        }

		if(w3Info.IsInvalidVersion())
		{
			onFailureCallback(RequireClientUpdateMessage);
			yield break;
		}

		if(w3Info.IsInMaintenance())
		{
			onFailureCallback(InMaintenanceMessage);
			yield break;
		}

		if (w3Info.IsBanned ()) {
			onFailureCallback(BannedUser);
			yield break;
		}

        ActivationResult result = JsonMapper.ToObject<ActivationResult>(w3Info.text);

        onSuccessCallback(result, w3Info.responseHeaders);

        yield break;
    }
}
