/*
 * Requests an OAuth token with the password grant from the same token endpoint that HCOauthRefresh
 * uses. It follows HCActivation's request, polling and error-mapping steps and reuses its URL
 * builder, timeout and EC codes. Unlike activation, a body that parses but carries an error value
 * goes to the failure callback with that value.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using LitJson;

using Object = UnityEngine.Object;

public class HCOauth
{
    public HCOauth()
	{
    }

    public void CallOauth(MonoBehaviour m, string str1, string str2, string str3, string str4, Action<OauthResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
    {
        // str1 becomes the Authorization header, and str2 to str4 become the grant_type, username
        // and password form fields.
        m.StartCoroutine(procOauth(str1, str2, str3, str4, onSuccessCallback, onFailureCallback));
    }

    IEnumerator procOauth(string str1, string str2, string str3, string str4, Action<OauthResult, Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
    {
		Dictionary<string, string> headers = new Dictionary<string, string> ();
		headers.Add ("Authorization", str1);

		UA.SetWWWUA ("token");
		UA.ReplaceUserAgent (headers);

        WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("grant_type", str2);
		formDataInfo.AddField("username", str3);
		formDataInfo.AddField("password", str4);

		string url = HCActivation.GetURL ("/oauth/token.json");

		var w3Info = new WWW (url, formDataInfo.data, headers);
        yield return null;

        var startTime = DateTime.UtcNow;
        // Polling matches HCActivation: half-second steps, an early exit on a WWW error, and
        // TimeOutMessage once the elapsed check passes TimeOutSecond.
        while (!w3Info.isDone)
        {
            if (!string.IsNullOrEmpty(w3Info.error))
            {
                onFailureCallback(w3Info.error);
                yield break;
            }
            var currentTime = DateTime.UtcNow;
            TimeSpan spent = currentTime - startTime;
			if(spent.Seconds > HCActivation.TimeOutSecond)
            {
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

		OauthResult result = JsonMapper.ToObject<OauthResult>(w3Info.text);

		// A non-empty error field means the server refused the grant, so callers get that error
		// text instead of a result.
		if (string.IsNullOrEmpty (result.error)) {
			onSuccessCallback (result, w3Info.responseHeaders);
		} else {
			onFailureCallback (result.error);
		}

        yield break;
    }
}
