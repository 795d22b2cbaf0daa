/*
 * Wraps five object-table endpoints (table list, table records, one record, batch and verify),
 * each in its own class with the same coroutine flow. A Call method resets retryFlag, stores the
 * MonoBehaviour and starts the proc coroutine. The coroutine builds bearer and app headers, posts
 * the request and polls every half second for an error or a timeout. It then maps status checks to
 * EC codes and parses the JSON. Finally it either hands the result and the response headers to the
 * success callback, or refreshes the OAuth token once and restarts itself with the same arguments.
 */
using UnityEngine;
using System.Collections;
using System;

// テーブルリスト
public class HCObjectsTableList
{
	/// <summary>
	/// retryFlag turns true only inside the refresh callback. The rerun coroutine therefore sees it
	/// and stops with EC103 if the new token is also rejected. mono keeps the MonoBehaviour that
	/// runs that rerun.
	/// </summary>
	private bool retryFlag = false;
	private MonoBehaviour mono;

	// オブジェクトテーブル リスト
	public void CallObjectsTableList(MonoBehaviour m, AccessToken token,
                                     string appKey, string ua, string altMode,
                                     string tableName, string order, string noUserTableValue,
                                     int limit, int noUserTable,
                                     Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                     Action<string> onFailureCallback )
	{
		// Resetting here gives each new call one fresh refresh attempt. Calls that overlap on the
		// same instance share and overwrite both fields.
		retryFlag = false;
		mono = m;
		
		m.StartCoroutine(procObjectsTableList(token, appKey, ua, altMode,
                                              tableName, order, noUserTableValue,
                                              limit, noUserTable,
                                              onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procObjectsTableList(AccessToken token,
                                     string appKey, string ua, string altMode,
                                     string tableName, string order, string noUserTableValue,
                                     int limit, int noUserTable,
                                     Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                     Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", appKey);
		headers.Add ("X-Honeycomb-User-Agent", ua);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", altMode);
		// WWW sends a POST because it is given form data, and this header asks the server to
		// handle that POST as GET.
		headers.Add("X-HTTP-Method-Override", "GET");
		
		//HTTP Header UA リプレース
		UA.SetWWWUA("list");
		UA.ReplaceUserAgent(headers);

		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("a", "b");
		// Values are inserted as given, without URL escaping, so callers must pass URL-safe text.
		// For example, tableName "scores", limit 10, order "desc", noUserTable 1 and
		// noUserTableValue "x" give
		// /v1/objects/scores/list.json?limit=10&order=desc&no_user_table=1&no_user_table_value=x.
		string url = HCActivation.GetURL(string.Format("/v1/objects/{0}/list.json?limit={1}&order={2}&no_user_table={3}&no_user_table_value={4}", tableName, limit, order, noUserTable, noUserTableValue));

		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		yield return null;
		// The start time is taken after the first yielded frame, so the timeout counts from the
		// first poll.
		System.DateTime startTime = System.DateTime.UtcNow;
		while (!w3Info.isDone)
		{
			// An error that shows up before isDone ends the coroutine at once and passes the raw
			// error text.
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// This compares the seconds component of the elapsed span, not its total, and checks
			// it once per half-second wait.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// After completion the checks run in a fixed order: auth error, invalid version,
		// maintenance, banned. The first match decides the result. Only the auth case passes the
		// WWW error text; the others pass EC002, EC001 and EC003.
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
		
		// LitJson throws on a body it cannot parse, which ends the coroutine without calling
		// either callback.
		LitJson.JsonData result = LitJson.JsonMapper.ToObject(w3Info.text);
		// The token check looks at both the response headers and the parsed body. Only a positive
		// result leads to a refresh.
		if (HCActivation.CheckIsAccessTokenInvalidForJson(w3Info.responseHeaders, result))
		{
			if (retryFlag)
			{
				onFailureCallback("EC103");
				yield break;
			}
			//リフレッシュ処理
			HCOauthRefresh refresh = new HCOauthRefresh();
			// The refresh uses the stored refresh token. If the refresh itself fails, its error
			// text goes straight to onFailureCallback and no rerun starts.
			refresh.CallOauthRefresh(mono, "refresh_token", "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", token.refreshToken, delegate(OauthResult info, System.Collections.Generic.Dictionary<string, string> header)
			{
				// This is set before the rerun starts, so that rerun cannot trigger another
				// refresh.
				retryFlag = true;
				// The new tokens are written into the token passed in, and the rerun builds its
				// Authorization header from them.
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				// The rerun gets the same table, paging and filter arguments. The wrapping
				// delegates only forward to the original callbacks.
				mono.StartCoroutine(procObjectsTableList (token, appKey, ua,
				                                          altMode, tableName, order, noUserTableValue,
				                                          limit, noUserTable, delegate(LitJson.JsonData i, System.Collections.Generic.Dictionary<string, string> h)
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
			// Success hands back the parsed JSON together with the response headers.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}
}

// テーブルレコード一覧
public class HCObjectsTable
{
	/// <summary>
	/// These fields play the same role as in HCObjectsTableList: one refresh per call, and the
	/// runner of the rerun.
	/// </summary>
	private bool retryFlag = false;
	private MonoBehaviour mono;
	// オブジェクトテーブル レコード情報一覧
	public void CallObjectsTable(MonoBehaviour m, AccessToken token,
                                 string key, string ua, string altMode,
                                 string tableName,
                                 Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback )
	{
		// Each call starts with no refresh tried. Concurrent calls on one instance share this
		// flag.
		retryFlag = false;
		mono = m;
		
		m.StartCoroutine(procObjectsTable(token, key, ua, altMode,
                                          tableName,
                                          onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procObjectsTable(AccessToken token,
                                 string key, string ua, string altMode,
                                 string tableName,
                                 Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", key);
		headers.Add ("X-Honeycomb-User-Agent", ua);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", altMode);
		// As with the list call, the POST carries a dummy form, and the server is asked to treat
		// it as GET.
		headers.Add("X-HTTP-Method-Override", "GET");
		
		//HTTP Header UA リプレース
		UA.SetWWWUA("table");
		UA.ReplaceUserAgent(headers);

		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("a", "b");
		// For tableName "scores" this requests /v1/objects/scores.json. The name is not escaped.
		string url = HCActivation.GetURL(string.Format("/v1/objects/{0}.json", tableName));
		
		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		yield return null;
		System.DateTime startTime = System.DateTime.UtcNow;
		while (!w3Info.isDone)
		{
			// A failure that arrives while the request is still running is reported with its raw
			// error text, and polling stops.
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// The half-second poll gives up with EC100 once the seconds part of the elapsed time
			// exceeds 30.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// Status checks run only after the request completes, in the order auth, version,
		// maintenance, ban. The first match ends the coroutine.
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
		
		// The body must be JSON, or LitJson throws here.
		LitJson.JsonData result = LitJson.JsonMapper.ToObject(w3Info.text);
		if (HCActivation.CheckIsAccessTokenInvalidForJson(w3Info.responseHeaders, result))
		{
			// A rejected token on the rerun ends with EC103 rather than looping into more
			// refreshes.
			if (retryFlag)
			{
				onFailureCallback("EC103");
				yield break;
			}
			//リフレッシュ処理
			HCOauthRefresh refresh = new HCOauthRefresh();
			// A failed refresh passes its own error to the caller unchanged.
			refresh.CallOauthRefresh(mono, "refresh_token", "YOUR_CLIENT_ID", "YOUR_CLIENT_SECRET", token.refreshToken, delegate(OauthResult info, System.Collections.Generic.Dictionary<string, string> header)
			                         {
				retryFlag = true;
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				// The rerun uses the refreshed token and the same table name, and forwards both
				// results unchanged.
				mono.StartCoroutine(procObjectsTable (token, key, ua,
				                                      altMode, tableName, delegate(LitJson.JsonData i, System.Collections.Generic.Dictionary<string, string> h)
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
			// On success the parsed records and the response headers go to the caller.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}
}

// レコード情報取得
public class HCObjectsTableObj
{
	/// <summary>
	/// One refresh attempt per call, tracked on the instance; mono runs the rerun.
	/// </summary>
	private bool retryFlag = false;
	private MonoBehaviour mono;
	// オブジェクトテーブル レコード情報取得
	public void CallObjectsTableObj(MonoBehaviour m, AccessToken token,
                                    string key, string ua, string altMode,
                                    string tableName, string objectId, int noUserTable,
                                    Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback )
	{
		// These fields are reset on each call, so reusing the instance for a new request is
		// allowed once the previous one has finished.
		retryFlag = false;
		mono = m;
		
		m.StartCoroutine(procObjectsTableObj(token, key, ua, altMode, tableName, objectId, noUserTable, onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procObjectsTableObj(AccessToken token,
                                    string key, string ua, string altMode, string tableName, string objectId, int noUserTable,
                                    Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback, Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", key);
		headers.Add ("X-Honeycomb-User-Agent", ua);
		headers.Add ("X-Honeycomb-Alt-Response-Mode", altMode);
		headers.Add("X-HTTP-Method-Override", "GET");
		
		//HTTP Header UA リプレース
		UA.SetWWWUA("table");
		UA.ReplaceUserAgent(headers);

		WWWForm formDataInfo = new WWWForm();
		formDataInfo.AddField("a", "b");
		// For example, tableName "scores", objectId "42" and noUserTable 0 give
		// /v1/objects/scores/42.json?no_user_table=0. The objectId is inserted unescaped.
		string url = HCActivation.GetURL(string.Format("/v1/objects/{0}/{1}.json?no_user_table={2}", tableName, objectId, noUserTable));
		
		WWW w3Info = new WWW(url, formDataInfo.data, headers);
		yield return null;
		System.DateTime startTime = System.DateTime.UtcNow;
		while (!w3Info.isDone)
		{
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// Abandons with EC100 when the seconds part of the elapsed time goes past 30.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// The completed request is tested for auth error, bad version, maintenance and ban in that
		// order, and only the first match is reported.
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
		// The access token counts as invalid by response headers and JSON together. That decides
		// between a refresh and success.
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
				// Marking the retry first means a second rejection during the rerun ends in EC103.
				retryFlag = true;
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				// The rerun repeats the same record lookup with the new token and forwards its
				// results unchanged.
				mono.StartCoroutine(procObjectsTableObj (token, key, ua, altMode, tableName, objectId, noUserTable,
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
			// Returns the record JSON with the response headers.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}
}

// オブジェクトテーブル bacth
public class HCObjectsBatch
{
	private bool retryFlag = false;
	private MonoBehaviour mono;
	// オブジェクトテーブル
	public void CallObjectsBatch(MonoBehaviour m, AccessToken token,
                                 string key, string ua, string altMode,
                                 string req_para,
                                 Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                 Action<string> onFailureCallback )
	{
		// A fresh call clears any retry state left from an earlier call on this instance.
		retryFlag = false;
		mono = m;
		
		m.StartCoroutine(procObjectsBatch(token, key, ua, altMode, req_para, onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procObjectsBatch(AccessToken token,
                                 string key, string ua, string altMode,
                                 string req_para,
                                 Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                 Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", key);
		headers.Add("X-Honeycomb-User-Agent", ua);
		headers.Add("X-Honeycomb-Alt-Response-Mode", altMode);
		// Unlike the three GET-style classes, batch and verify send no method override and no
		// dummy form. The body is the caller's req_para string, sent as UTF-8 with Content-Type
		// text/json.
		headers.Add("Content-Type", "text/json");
		
		//HTTP Header UA リプレース
		UA.SetWWWUA("batch");
		UA.ReplaceUserAgent(headers);
		string url = HCActivation.GetURL("/v1/objects/batch.json");
		// GetBytes throws ArgumentNullException on a null req_para before any request is made.
		WWW w3Info = new WWW(url, System.Text.Encoding.UTF8.GetBytes(req_para), headers);
		yield return null;
		System.DateTime startTime = System.DateTime.UtcNow;
		while (!w3Info.isDone)
		{
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// Gives up with EC100 once the seconds component of the elapsed time is over 30.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// The same ordered checks as the other calls: auth, version, maintenance, ban.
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
		
		// LitJson must be able to parse the batch response, or the coroutine ends with an
		// exception and no callback runs.
		LitJson.JsonData result = LitJson.JsonMapper.ToObject(w3Info.text);
		if (HCActivation.CheckIsAccessTokenInvalidForJson(w3Info.responseHeaders, result))
		{
			// This is reached only after a refresh has already been tried, so the call stops with
			// EC103.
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
				// The rerun resends the same req_para with the refreshed token.
				mono.StartCoroutine(procObjectsBatch(token, key, ua,
				                                     altMode, req_para,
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
			// The parsed batch result and the response headers go to the caller.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}
}

// オブジェクトテーブル
public class HCObjectsVerify
{
	private bool retryFlag = false;
	private MonoBehaviour mono;
	// オブジェクトテーブル
	public void CallObjectsVerify(MonoBehaviour m, AccessToken token,
                                  string key, string ua, string altMode,
                                  string req_para,
                                  Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                  Action<string> onFailureCallback )
	{
		// Allows one token refresh for this call.
		retryFlag = false;
		mono = m;
		
		m.StartCoroutine(procObjectsVerify(token, key, ua, altMode, req_para, onSuccessCallback, onFailureCallback));
	}
	
	IEnumerator procObjectsVerify(AccessToken token,
                                  string key, string ua, string altMode,
                                  string req_para,
                                  Action<LitJson.JsonData, System.Collections.Generic.Dictionary<string, string>> onSuccessCallback,
                                  Action<string> onFailureCallback)
	{
		System.Collections.Generic.Dictionary<string, string> headers =
			new System.Collections.Generic.Dictionary<string, string>();
		headers.Add("Authorization", "Bearer " + token.accessToken);
		headers.Add("X-Honeycomb-App", key);
		headers.Add("X-Honeycomb-User-Agent", ua);
		headers.Add("X-Honeycomb-Alt-Response-Mode", altMode);
		// Verify sends a raw JSON body like batch, so no method override is added.
		headers.Add("Content-Type", "text/json");
		
		//HTTP Header UA リプレース
		UA.SetWWWUA("verify");
		UA.ReplaceUserAgent(headers);
		string url = HCActivation.GetURL("/v1/objects/verify.json");
		// The request body is req_para encoded as UTF-8. A null req_para throws here.
		WWW w3Info = new WWW(url, System.Text.Encoding.UTF8.GetBytes(req_para), headers);
		yield return null;
		System.DateTime startTime = System.DateTime.UtcNow;
		while (!w3Info.isDone)
		{
			if (!String.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			System.DateTime currentTime = System.DateTime.UtcNow;
			TimeSpan spent = currentTime - startTime;
			// A request still running when the seconds part of the elapsed time passes 30 fails
			// with EC100.
			if (spent.Seconds > 30) {
				onFailureCallback("EC100");
				yield break;
			}
			yield return new WaitForSeconds(0.5f);
		}
		// The first status check that matches in the order auth, version, maintenance, ban decides
		// the failure code.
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
		// A token the server rejects leads to one refresh, and a second rejection leads to EC103.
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
				// Set before the rerun so that the rerun's own token check cannot refresh again.
				retryFlag = true;
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				// The same verify payload is resent with the new token.
				mono.StartCoroutine(procObjectsVerify (token, key, ua, altMode, req_para,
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
			// Success passes the parsed verify response and the response headers to the caller.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}
}
