/*
 * Fetches the message list from the server inside a Unity coroutine, and HCMessagesEntry builds
 * one message from its JSON, splitting a leading ((header)) marker out of the body.
 * HCMessages.CallMessages resets the retry state and starts procMessages. That coroutine posts to
 * /v1/messages.json, polls until the request is done and maps failures to error codes. When the
 * token is reported invalid it refreshes the token once and reruns itself with the new one.
 * Results go back through the success or failure callback.
 */
using UnityEngine;
using System.Collections;
using System;

public class HCMessagesEntry {
	public string MessageId;
	public string Title;
	public string Header;
	public string Body;
	public string IsOpened;
	public string IsDeleted;
	public string CreatedAt;
	public string UpdateAt;
	public string PeriodBegin;
	public string PeriodEnd;

	/// <summary>
	/// Header is never read from the JSON. It comes only from a ((...)) marker in body and stays
	/// null when there is none. If body is null, Regex.Match throws ArgumentNullException.
	/// </summary>
	public HCMessagesEntry(LitJson.JsonData info) {
		MessageId = info.GetString("id");
		Title = info.GetString("title");
		Body = info.GetString("body");
		IsOpened = info.GetString("is_opened");
		IsDeleted = info.GetString("is_deleted");
		CreatedAt = info.GetString("created_at");
		UpdateAt = info.GetString("updated_at");
		PeriodBegin = info.GetString("started_at");
		PeriodEnd = info.GetString("ended_at");

		System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"\(\((?<header>.*?)\)\)(?<body>.*?)",
		                                                          System.Text.RegularExpressions.RegexOptions.Singleline | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

		System.Text.RegularExpressions.Match match = regex.Match(Body);
		// The break makes this loop run at most once, so only the first marker is used.
		while (match.Success) {
			Header = match.Groups["header"].Value;
			// The cut assumes the marker opens the body, and 4 covers its two opening and two
			// closing parentheses. For example, "((News))Hello" gives Header "News" and drops 8
			// characters, leaving Body "Hello".
			Body = Body.Substring(match.Groups["header"].Value.Length + 4);
			break;
		}
	}
}

// お知らせ
public class HCMessages
{
	/// <summary>
	/// Turns true once a refresh has been tried, so a second invalid-token answer fails with EC103
	/// instead of refreshing again. Every call on this instance shares it.
	/// </summary>
	private bool retryFlag = false;
	private MonoBehaviour mono;

	// お知らせ情報取得
	public void CallMessages(MonoBehaviour m, AccessToken token,
                             string key, string ua, string altMode,
                             Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		retryFlag = false;
		mono = m;

		m.StartCoroutine(procMessages(token, key, ua, altMode, onSuccessCallback, onFailureCallback));
	}

	IEnumerator procMessages(AccessToken token,
                             string key, string ua, string altMode,
                             Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", key);
		headers.Add ("X-Honeycomb-User-Agent", ua);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", altMode);

		//HTTP Header UA リプレース
		UA.SetWWWUA("messages");
		UA.ReplaceUserAgent(headers);

		WWWForm formDataInfo = new WWWForm();
		// The dummy field gives WWW a post body, so the request goes out as POST.
		formDataInfo.AddField("a", "b");
		string url = HCActivation.GetURL("/v1/messages.json");

		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		System.DateTime startTime = System.DateTime.UtcNow;
		yield return null;

		while (!w3Info.isDone)
		{
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// Seconds is only the seconds part of the elapsed time, checked about every half
			// second. Once it passes 30, the request is abandoned with EC100.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		if (w3Info.IsNotAuthError()) 
		{
			onFailureCallback(w3Info.error);
			yield break;
		}
		if (w3Info.IsInvalidVersion()) 
		{
			onFailureCallback("EC002");
			yield break;
		}
		if (w3Info.IsInMaintenance()) 
		{
			onFailureCallback("EC001");
			yield break;
		}
		if (w3Info.IsBanned()) 
		{
			onFailureCallback("EC003");
			yield break;
		}
		
		LitJson.JsonData result = LitJson.JsonMapper.ToObject(w3Info.text);
		if (HCActivation.CheckIsAccessTokenInvalidForJson(w3Info.responseHeaders, result))
		{
			if (retryFlag)
			{
				onFailureCallback("EC103");
				yield break;
			}
			//リフレッシュ処理
			HCOauthRefresh refresh = new HCOauthRefresh();
			refresh.CallOauthRefresh(mono, "refresh_token", "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", token.refreshToken, delegate(OauthResult info, System.Collections.Generic.Dictionary<string, string> header)
			                         {
				retryFlag = true;
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				mono.StartCoroutine(procMessages(token, key, ua, altMode,
				delegate(LitJson.JsonData i, System.Collections.Generic.Dictionary<string, string> h)
				{
					onSuccessCallback(i,h);
				},
				delegate(string e)
				{
					onFailureCallback(e);
				}
				));
			}, delegate(string e)
			                         {
				onFailureCallback(e);
			});
		}	
		else
		{
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}

}
