/*
 * Builds JSON requests for game actions and posts them to the objects-exchange endpoint from a
 * Unity coroutine, returning parsed JSON and response headers through callbacks. Each public
 * action formats a body holding a rule_id, and usually a bc object, with string.Format. It also
 * builds a short comma-joined uainfo label and hands both to CallObjectsExchange, along with the
 * access token, app id, user agent and alter mode from HoneycombEnv. The full CallObjectsExchange
 * overload starts procObjectsExchange on the given MonoBehaviour, which waits an optional delay,
 * sends the POST, polls until done and maps error states to failure codes. On an invalid access
 * token it refreshes once and reruns itself. The delay, cancel flag, retry flag and stored
 * MonoBehaviour live on the instance, so overlapping calls on one instance share them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Every request method returns at once; the outcome arrives later through the success or failure
/// callback, from the coroutine that the given MonoBehaviour runs.
/// </summary>
public class HCObjectsExchange
{
	/// <summary>
	/// Seconds procObjectsExchange waits before sending; a cancel only takes effect during this
	/// wait.
	/// </summary>
	private float delay;
	/// <summary>
	/// True only while procObjectsExchange sits in its initial delay.
	/// </summary>
	private bool waiting;
	/// <summary>
	/// Checked once, right after the delay. Only the constructor (false) and CancelProcessIfWaiting
	/// (true) write it, so once set, every later request from this instance ends after its delay
	/// without calling either callback.
	/// </summary>
	private bool canceled;
	/// <summary>
	/// Limits token refresh to one attempt per CallObjectsExchange call: cleared when a call starts
	/// and set just before the refreshed request reruns, so a second invalid-token response fails
	/// with EC103.
	/// </summary>
	private bool retryFlag;
	/// <summary>
	/// MonoBehaviour of the latest call; the refresh path uses it to run HCOauthRefresh and restart
	/// the request, so a later call on the same instance replaces it.
	/// </summary>
	private MonoBehaviour mono;

	/// <summary>
	/// Zero delay: requests go out right after the WaitForSeconds yield, which is still the one
	/// point where a cancel is seen.
	/// </summary>
	public HCObjectsExchange() : this(0.0f)
	{
	}

	/// <summary>
	/// delayForCancel becomes the wait before each request; both flags start false.
	/// </summary>
	public HCObjectsExchange(float delayForCancel)
	{
		delay = delayForCancel;
		canceled = false;
		waiting = false;
	}

	/// <summary>
	/// Affects only requests whose coroutine has not yet finished its delay, including ones started
	/// later; it does not abort a WWW already running.
	/// </summary>
	public void CancelProcessIfWaiting()
	{
		this.canceled = true;
	}


	/// <summary>
	/// Sends a fixed DUMMY rule with t set to 1 through the normal request path, labelled
	/// DummyCallAPI.
	/// </summary>
	public void DummyCallAPI(
		MonoBehaviour m, 
		object[] param,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{\"rule_id\":\"DUMMY\", \"t\": 1 }",
			"DummyCallAPI",
			onSuccessCallback, 
			onFailureCallback);
	}
	/// <summary>
	/// Locals the dummy proc.
	/// </summary>
	/// <returns>The dummy proc.</returns>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	private IEnumerator localDummyProc(
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Waits NextDouble()*2 plus 1 seconds; for example 0.25 gives 1.5 seconds.
		yield return new WaitForSeconds((float)(LocalRandom.Instance.NextDouble()*2.0) + 1.0f);
		// When Challenge(1, 10000) returns true, only the failure callback runs, with "time out".
		if (LocalRandom.Challenge(1, 10000))
		{
			onFailureCallback("time out");
			yield break;
		}

		// Success carries a JsonData string value "dummy" and an empty header dictionary rather
		// than a server response.
		LitJson.JsonData jd = new LitJson.JsonData("dummy");
		Dictionary<string, string> he = new Dictionary<string, string>();

		onSuccessCallback(jd, he);
	}
	
	/// <summary>
	/// キャラクリエイトアイテムを入手
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="charShopId">Char shop identifier.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ExchangeItem(
		MonoBehaviour m, 
		string charShopId,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback
	)
	{
		// Adjacent literals join into rule EXITEM, and doubled braces become literal braces, so
		// charShopId "A1" gives a bc of {"exchange": "A1"} and the label "ExchangeItem,A1". The id
		// is inserted unescaped, so it must not contain quotes or backslashes.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"EX" +
		              "ITEM\",\n  \"bc\": {{\n    " +
		              "\"exchange\": \"{0}\"\n}}\n}} ", charShopId),
		                      string.Format("ExchangeItem,{0}", charShopId),
		              onSuccessCallback,
		              onFailureCallback
		);
	}
	/// <summary>
	/// AppRate処理 
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ProcessReview(
		MonoBehaviour m                                                 
	    , Action<LitJson.JsonData, Dictionary<string, string>> onSuccessCallback
		, Action<string> onFailureCallback
    )
	{
		// string.Format with no arguments only turns the doubled braces into single ones, giving a
		// body with rule_id ProcessReview and no bc.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n\t\"rule_id\":\"ProcessReview\"\n}} "
			)
			,string.Format("ProcessReview"),
			onSuccessCallback,
			onFailureCallback				
		);
	}
	
	/// <summary>
	/// キャラクリエイトキャラを入手
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="charShopId">Char shop identifier.</param>
	/// <param name="paymentMethod">Payment method.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ExchangeChara(
			MonoBehaviour m, 
			string charShopId, 
			string paymentMethod, 
			Action<LitJson.JsonData, Dictionary<string, string>> onSuccessCallback, 
			Action<string> onFailureCallback
	)
	{
		// Both values are placed unescaped inside quotes: shop id "C9" with method "stone" gives
		// bc {"exchange": "C9", "method": "stone"} and the label "ExchangeChar,C9,stone".
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"EXCHAR\",\n  \"bc\": " + 
		              	  "{{\n    \"exchange\": \"{0}\",\n    " + 
		                  "\"method\": \"{1}\"\n}}\n}} ", charShopId, paymentMethod),
		                      string.Format("ExchangeChar,{0},{1}", charShopId, paymentMethod),
		              onSuccessCallback,
		              onFailureCallback
		);
	}
	
	public void UpdateFavState(
		MonoBehaviour m, 
		List<string> favs,
		List<string> unfavs,
		Action<LitJson.JsonData, Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// ToCSVStringEqchDoubleQuoted renders each list between the brackets of fav and unfav; the
		// label is just ChangeFav, without the ids.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"FAV\",\n  \"bc\": " + 
			              "{{\n    \"fav\": [{0}],\n    " +
			              "\"unfav\": [{1}]\n}}\n}} ", favs.ToCSVStringEqchDoubleQuoted(), unfavs.ToCSVStringEqchDoubleQuoted()),
			              	"ChangeFav",
			              onSuccessCallback,
			              onFailureCallback
		);
	}

	public void UpdateCurrencyCode(
		MonoBehaviour m,
		string currencyCode,
		Action<LitJson.JsonData, Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// A null or empty code fails at once, synchronously on the caller's stack, and no
		// coroutine or request is started.
		if (string.IsNullOrEmpty(currencyCode)) 
		{
			onFailureCallback("Currency Code is Empty");
			return;
		}

		// A code such as "JPY" gives bc {"cc": "JPY"} and the label "CurrencyCode,JPY".
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"UPDATE_CURRENCY\",\n  \"bc\": " +
				"{{\n    \"cc\": \"{0}\"\n}}\n}} ", currencyCode),
			string.Format("CurrencyCode,{0}", currencyCode),
			onSuccessCallback,
			onFailureCallback
		);
	}
	/// <summary>
	/// アイテム使用
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="cindex">Cindex.</param>
	/// <param name="target">Target.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UseConsumable(
		MonoBehaviour m, 
		int cindex,
		string target,
		Action<LitJson.JsonData, Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// cidx is written as a bare number and target as a quoted string: cindex 3 and target "c1"
		// give {"cidx": 3, "target": "c1"}.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"USE_CON" + 
			              "SUMABLE\",\n  \"bc\": {{\n  " +
			              "  \"cidx\": {0},\n    " + 
			              "\"target\": \"{1}\"\n}}\n}} ", cindex, target),
						      string.Format("UseConsumable,{0},{1}",
			                  	cindex, target),
			              onSuccessCallback,
			              onFailureCallback
		);
	}

	/// <summary>
	/// 全回復回復
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="target">Target.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UseManaStoneForRecover(
		MonoBehaviour m, 
		string target,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Rule EXRECOVER carrying only the quoted target; the label is ManaRecover followed by the
		// target.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"EXRE" +
		              "COVER\",\n  \"bc\": {{\n   " +
		              " \"target\": \"{0}\"\n}}\n}} ", target),
		                  string.Format("ManaRecover,{0}", target),		                  
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// 回復アイテム使用
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="kaiid">Itemid.</param>
	/// <param name="target">Target.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UseLimiedRecoverItem(
		MonoBehaviour m, 
		string kaiid,
		string target,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// kaiid is sent under the key source and target under target with rule USE_NORMAL_ITEM;
		// the label is UseLimitedRecover with both values.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"US" +
		              "E_NORMAL_ITEM\",\n  \"bc\": {{\n   " +
		              " \"source\": \"{0}\",\n   " +
		              " \"target\": \"{1}\"\n}}\n}} ", kaiid, target),
		                  string.Format("UseLimitedRecover,{0},{1}", kaiid, target),		                  
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// 動画再生して回復
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="target">Target.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UseMovie(
		MonoBehaviour m, 
		string target,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Same body shape as UseManaStoneForRecover and UseFreeRecover, differing only in rule
		// USE_MOVIE and the label MovieRecover.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"US" +
		              "E_MOVIE\",\n  \"bc\": {{\n  " +
		              "  \"target\": \"{0}\"\n}}\n}} ", target),
		                  string.Format("MovieRecover,{0}", target),		                  
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// 店で回復する
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="target">Target.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UseFreeRecover(
		MonoBehaviour m, 
		string target,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Rule USE_FREE with the quoted target; the label is FreeRecover followed by the target.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"US" +
		              "E_FREE\",\n  \"bc\": {{\n   " +
		              " \"target\": \"{0}\"\n}}\n}} ", target),
		                  string.Format("FreeRecover,{0}", target),		                  
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	public void RefreshCharas(
		MonoBehaviour m, 
		HSDCharaEntry c,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// With no entry the changes array is sent empty.
		var s = string.Empty;
		if (c != null)
		{
			// InvariantCulture keeps a dot as the decimal separator for LiveHPPerCent whatever the
			// device locale; id "x" with 50.5 gives ["x",50.5], which becomes the single element
			// of changes.
			s = string.Format(System.Globalization.CultureInfo.InvariantCulture, "[\"{0}\",{1}]", c.CharObjId, c.LiveHPPerCent);
		}

		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"REF" +
		              "RESH_CHARAS\",\n  \"bc\": {{\n   " +
		              " \"changes\": [{0}]\n}}\n}} ", s),
					  "RefreshChara",
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// 時刻知得
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	public void GetTime(
		MonoBehaviour m, 
		Action<long> onSuccessCallback
	)
	{
		// Rule V asks for the server time, which is read from info.ri as a long.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{ \"rule_id\":\"V\" }",
			"GetTime",
			(bo, he) =>
			{
				// Only info.ri reaches the caller; the response headers are dropped.
				onSuccessCallback(bo["info"]["ri"].GetLong());
			},
			(err) =>
			{
				// Failures also go to the success callback, carrying long.MinValue, so callers
				// must treat that value as "no time" rather than as a timestamp.
				onSuccessCallback(long.MinValue);
			}
		);
	}

	/// <summary>
	/// 合成
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="targetId">Target identifier.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void GouseiEquips(
		MonoBehaviour m, 
		string targetId,
		List<string> sourcesIds,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// dst is the quoted targetId and src the sources, each quoted and comma-joined: target "t"
		// with sources a and b gives "dst": "t" and "src": ["a","b"]. The label instead uses the
		// unquoted ToCSVString of the sources.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
			"{{\n  \"rule_id\":\"S002\",\n  \"bc\": {{\n   " +
		              " \"dst\": {0}" +
		              ",\n   " +	
		              " \"src\": [{1}]\n}}\n}} ", 		              
			string.Format("\"{0}\"", targetId),
			string.Join(",", sourcesIds.Map((e) => { return string.Format("\"{0}\"", e);}))),
		 string.Format("GouseiEquip,[{0},{1}]", targetId, sourcesIds.ToCSVString()),
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// 売却
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="objIds">Object identifiers.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void SellEquips(
		MonoBehaviour m, 
		string[] objIds,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// The lambda wraps each id in double quotes before the comma join into targets; the label
		// uses the unquoted ToCSVString form.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				"{{\n  \"rule_id\":\"S001\",\n  \"bc\": {{\n   " +
				" \"targets\": [{0}]\n}}\n}} ",
				string.Join(",", objIds.Map((e) => { return string.Format("\"{0}\"", e);}))),
			string.Format("SellEquips,[{0}]", objIds.ToCSVString()),
			onSuccessCallback,
			onFailureCallback
		);
	}


	/// <summary>
	/// ダンジョン突入
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="sid">Fid.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void EnterDungeon(
		MonoBehaviour m,
		int sid,
		string charId, 
		List<int> cindexes,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// sid goes out as a number, charId quoted, and cindexes as a bare number list from
		// ToCSVString; the label repeats all three.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\n  \"rule_id\":\"D001\",\n  \"bc\": {{\n   " +
		              " \"sid\": {0},\n   " +
					  " \"cid\": \"{1}\",\n" +
					  "\t\"items\": [{2}]\n" +
		              "}}\n}} ", sid, charId, cindexes.ToCSVString()),
		 string.Format("EnterDungeon,{0},{1},[{2}]", sid, charId, cindexes.ToCSVString()),
		              onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// Hashs to beat count.
	/// </summary>
	/// <returns>The to beat count.</returns>
	/// <param name="beatCount">Beats count.</param>
	private static string hashToBeatCount(IDictionary<int, int> beatCount)
	{
		// A null dictionary yields an empty string, which leaves mbc as an empty array in
		// ApplyDungeonResult.
		if (beatCount==null) return string.Empty;
		// The array is sized to the count so each pair fills one slot, in enumeration order.
		var s = new String[beatCount.Count];
		int i=0;
		foreach(var e in beatCount)
		{
			// Each pair becomes [key,value], so {3:5, 7:1} ends as "[3,5],[7,1]".
			s[i] = string.Format("[{0},{1}]", e.Key, e.Value);
			++i;
		}
		return string.Join(",", s);
	}

	/// <summary>
	/// ダンジョン完了
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="fids">Fids.</param>
	/// <param name="iids">Iids.</param>
	/// <param name="hpratio">Hpratio.</param>
	/// <param name="protectMode">Protect mode.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ApplyDungeonResult(
		MonoBehaviour m, 
		List<int> fids,
		List<int> iids,
		int sid,
		double hpratio,
		int protectMode,
		int allCleared,						
		int score,
		bool[] quests,
		IDictionary<int, int> beatCount,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// In this verbatim string doubled quotes are literal quotes and doubled braces literal
		// braces. Placeholders 0 to 8 are cleared (fids), found (iids), progress (sid), chp
		// (hpratio), protect, allcleared, score, cleared_quest_no (from quests) and mbc (from
		// hashToBeatCount). InvariantCulture writes hpratio 0.75 as 0.75, never 0,75. The label
		// keeps only protectMode and iids.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken, 
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
		string.Format(
		@"
{{
""rule_id"":""D002"",
""bc"": {{
""cleared"": [{0}],""found"": [{1}], ""progress"": [{2}], 
""chp"": {3}, ""protect"" : {4}, ""allcleared"": {5}, ""score"": {6}, ""cleared_quest_no"": [{7}], 
  ""counter"": {{
      ""mbc"" : [{8}]
    }}
  }}
}} 
",
              fids.ToCSVString(), iids.ToCSVString(), sid, hpratio.ToString(System.Globalization.CultureInfo.InvariantCulture), protectMode, allCleared, score, quests.ToQuestNoCSV(), hashToBeatCount(beatCount)), 
		 string.Format("ApplyResult,[{0},{1}]", protectMode, iids.ToCSVString()), 
		              	onSuccessCallback,
		              onFailureCallback
		);
	}

	/// <summary>
	/// キャラクター装備変更
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="ent">Ent.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ChangeUserStateEquip(
		MonoBehaviour m, 
		HSDCharaEntry ent,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
			// Mode change_equip of UPDATE_USER_STATE; ToEquipString fills the equips array as JSON
			// text, while ToEquipStringForLog builds the separate label text.
			this.CallObjectsExchange(
				m,
				HoneycombEnv.CurrentAccessToken,
				"YOUR_APP_CLIENT_ID",
				HoneycombEnv.UserAgent,
				HoneycombEnv.AlterMode,
				string.Format(
		@"
{{""rule_id"":""UPDATE_USER_STATE"",""bc"": {{  
""mode"": ""change_equip"",
""equips"": [ {0} ]
}}}} 
", ent.ToEquipString()),
		 		string.Format("ChangeEquip,[{0}]", ent.ToEquipStringForLog()),
				onSuccessCallback,
				onFailureCallback
		);
	}

	/// <summary>
	/// 終了時指定キャラを保存する
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="cid">Cid.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ChangeUserLastSelectedChar(
		MonoBehaviour m, 
		string cid,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Same rule UPDATE_USER_STATE with mode change_char and the quoted character id; the label
		// is only ChangeChara.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"
{{""rule_id"":""UPDATE_USER_STATE"",""bc"": {{  
""mode"": ""change_char"",
""char_id"": ""{0}""
}}}} 
", cid),
		 		string.Format("ChangeChara"),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	/// <summary>
	/// ダンジョン解放
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="did">Did.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UnlockDungeon(
		MonoBehaviour m, 
		int did,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// did is inserted as a bare integer, so 12 gives {"rule_id":"UNLOCK_DUNGEON","bc": {
		// "did": 12 } }.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""UNLOCK_DUNGEON"",""bc"": {{ ""did"": {0} }} }}",
				did),
		 		string.Format("UnlockDungeon,{0}", did),
				onSuccessCallback,
				onFailureCallback
		);
	}

	/// <summary>
	/// 巡礼ダンジョン解放
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="did">Fid.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void UnlockShuren(
		MonoBehaviour m, 
		int did,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Same body as UnlockDungeon except for rule UNLOCK_SHUREN.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""UNLOCK_SHUREN"",""bc"": {{ ""did"": {0} }} }}",
				did),
		 		string.Format("UnlockShuren,{0}", did),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	
	/// <summary>
	/// 戦術巡回リセット経由
	/// </summary>
	/// <param name="m"></param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ReplayShuren(		
		MonoBehaviour m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// No bc object; Format with no arguments only collapses the doubled braces.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""ReplayShuren"" }}"),
		 		string.Format("ReplayShuren"),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	/// <summary>
	/// 戦略モードに入る
	/// </summary>
	/// <param name="m"></param>
	/// <param name="tacticsId">Tactics identifier.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void ExchangeTactics(
		MonoBehaviour m, 
		string tacticsId,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// tacticsId is quoted and unescaped under the key exchange.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""ExchangeTactics"",""bc"": {{ ""exchange"": ""{0}"" }} }}",
				tacticsId),
		 		string.Format("ExchangeTactics,{0}", tacticsId),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	/// <summary>
	/// 戦略モードから出る
	/// </summary>
	/// <param name="m"></param>
	/// <param name="forceflag">Force flag.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void FinishTactics(
		MonoBehaviour m, 
		bool forceflag,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Lowercase true or false is chosen here because bool.ToString would give True or False,
		// which is not valid JSON.
		var str = "false";
		if (forceflag)
			str = "true";
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""FinishTactics"",""bc"": {{ ""force"": {0} }} }}",
				str),
		 		string.Format("FinishTactics,{0}", str),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	/// <summary>
	/// フラグ追加要求送信
	/// </summary>
	/// <param name="m"></param>
	/// <param name="flag">Flag.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void AddFlag(
		MonoBehaviour m, 
		string flag,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// The flag string is sent as fid, quoted and unescaped; the label is AddFlag followed by
		// the flag.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format(
				@"{{""rule_id"":""ADD_FLAG"",""bc"": {{ ""fid"": ""{0}"" }} }}",
				flag),
		 		string.Format("AddFlag,{0}", flag),
				onSuccessCallback,
				onFailureCallback
		);
	}	

	/// <summary>
	/// サービス処理
	/// </summary>
	/// <param name="m">M.</param>
	/// <param name="json">Json.</param>
	/// <param name="forua">Forua.</param>
	/// <param name="onSuccessCallback">On success callback.</param>
	/// <param name="onFailureCallback">On failure callback.</param>
	public void CallObjectsExchange(
		MonoBehaviour m, 
		string json, 
		string forua,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Fills token, app id, user agent and alter mode from HoneycombEnv at call time, the same
		// values the action methods pass themselves.
		this.CallObjectsExchange(
			m,
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode, 
			json,
			forua, 
			onSuccessCallback, 
			onFailureCallback
			);
	}

	/// <summary>
	/// サービス処理
	/// </summary>
	/// <param name="m">MonoBehaviour</param>
	/// <param name="token">Honeycomb:access Token</param>
	/// <param name="appKey">Honeycomb:X-Honeycomb-App</param>
	/// <param name="ua">Honeycomb:X-Honeycomb-User-Agent</param>
	/// <param name="alterMode">Honeycomb:Alternative Mode</param>
	/// <param name="json">JsonParameters</param>
	/// <param name="uainfo">User Agent String</param>
	/// <param name="onSuccessCallback">Successed Callback</param>
	/// <param name="onFailureCallback">Failed Callback</param>
	public void CallObjectsExchange(
		MonoBehaviour m, 
		AccessToken token, 
		string appKey,
		string ua,
		string alterMode,
		string json,
		string uainfo, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		// Cleared so this call gets its own single refresh attempt; the refresh path sets it again
		// after a successful refresh.
		this.retryFlag = false;
		// Stored for the refresh path, which restarts the request on this same MonoBehaviour.
		this.mono = m;
		// The coroutine belongs to m, so destroying m or deactivating its GameObject stops the
		// request before either callback runs.
		m.StartCoroutine(
				this.procObjectsExchange(
					token, 
					appKey, 
					ua, 
					alterMode,
					json, 
					uainfo, 
					onSuccessCallback, 
					onFailureCallback
				)
			);
	}

	/// <summary>
	/// Parameter order matches CallObjectsExchange: str2 is the app key, str3 the user agent, str4
	/// the alter mode and str5 the JSON body.
	/// </summary>
	private IEnumerator procObjectsExchange(
		AccessToken token, 
		string str2,
		string str3, 
		string str4,
		string str5,
		string uainfo,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback, 
		Action<string> onFailureCallback)
	{
		var headers = new Dictionary<string, string>();

		// waiting marks the window in which a cancel still takes effect.
		this.waiting = true;
		yield return new WaitForSeconds(this.delay);
		// A canceled request ends without calling either callback.
		if (this.canceled)
		{
			this.waiting = false;
			yield break;
		}
		this.waiting = false;
		// Headers are read from token at this point, so a rerun after a refresh sends the new
		// access token.
		headers.Add("Authorization", "Bearer " + token.accessToken);		
		headers.Add("X-Honeycomb-App", str2);
		headers.Add("X-Honeycomb-User-Agent", str3);
		headers.Add("X-Honeycomb-Alt-Response-Mode", str4);
		headers.Add("Content-Type", "text/json");		
		
		// The uainfo label is handed to UA before ReplaceUserAgent adjusts the headers.
		UA.SetWWWUA(uainfo);
		UA.ReplaceUserAgent(headers);

		var url = HCActivation.GetURL("/v1/objects/exchange.json");
		// Passing a body makes WWW send a POST; the JSON is encoded as UTF-8 bytes.
		var w3Info = new WWW(url, System.Text.Encoding.UTF8.GetBytes(str5),headers);
		var startTime = System.DateTime.UtcNow;
		// One frame passes before polling starts.
		yield return null;
		while (!w3Info.isDone)
		{
			// An error reported while the download is still running fails at once with the WWW
			// error text.
			if (!string.IsNullOrEmpty(w3Info.error))
			{
				onFailureCallback(w3Info.error);
				yield break;
			}
			var currentTime = System.DateTime.UtcNow;
			var spent = currentTime - startTime;
			// Compares the Seconds component of the elapsed TimeSpan with 30 and fails with EC100
			// when it is larger; polling otherwise repeats every half second.
			if (spent.Seconds > 30)
			{
				onFailureCallback("EC100");
				yield break;				
			}
			yield return new WaitForSeconds(0.5f);
		}
		// After completion the checks run in this order, and the first match decides the failure:
		// IsNotAuthError passes the WWW error, then an invalid version gives EC002, maintenance
		// EC001 and a ban EC003.
		if (w3Info.IsNotAuthError())
		{
			onFailureCallback(w3Info.error);
			yield break;			
		}
		if (w3Info.IsInvalidVersion ())
		{
			onFailureCallback("EC002");
			yield break;
		}
		if (w3Info.IsInMaintenance ())
		{
			onFailureCallback("EC001");
			yield break;
		}
		if (w3Info.IsBanned ())
		{
			onFailureCallback("EC003");
			yield break;
		}
		// Only responses that pass those checks are parsed; HCActivation then decides from the
		// headers and body whether the token was rejected.
		var result = LitJson.JsonMapper.ToObject(w3Info.text);
		if (HCActivation.CheckIsAccessTokenInvalidForJson(w3Info.responseHeaders, result))
		{
			// A second rejection after a refresh ends with EC103 instead of refreshing again, so
			// one call refreshes at most once.
			if (this.retryFlag)
			{
				onFailureCallback("EC103");
				yield break;
			}
			// The refresh uses the stored refresh token; on success both new tokens are written
			// back into token before the rerun.
			var refresh = new HCOauthRefresh();
			refresh.CallOauthRefresh(
				this.mono, 
				"refresh_token",
				"YOUR_APP_CLIENT_ID",
				"YOUR_APP_CLIENT_SECRET",
				token.refreshToken, 
				(info, header) =>
			{
				// Set before restarting so that a further invalid-token result goes to EC103.
				this.retryFlag = true;
				token.accessToken = info.access_token;
				token.refreshToken = info.refresh_token;
				// The rerun starts a new coroutine with the same body and label; its callbacks
				// only forward to the caller's, so the caller receives the rerun's result.
				this.mono.StartCoroutine(
					this.procObjectsExchange(
						token,
						str2,
						str3,
						str4,
						str5,
						uainfo,
						(i,h) =>
						{
							onSuccessCallback(i, h);
						},
						(e) =>
						{
							onFailureCallback(e);
						}
					)
				);
			},
			(e) =>
			{
				// A failed refresh reports its own error to the caller.
				onFailureCallback(e);
			}
			);
		}
		else
		{
			// Success passes the parsed JSON together with the raw response headers.
			onSuccessCallback(result, w3Info.responseHeaders);
		}
	}

	/// <summary>
	/// DEBUG: MAX STONE
	/// </summary>
	public void DebugMaxStone(
		MonoBehaviour m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// Debug rule DEBUG_FULL_STONE, sent with no bc.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{\"rule_id\":\"DEBUG_FULL_STONE\" }",
			"DEBUG_FULL_STONE",
			onSuccessCallback, 
			onFailureCallback);
	}

	/// <summary>
	/// DEBUG: MAX cticket
	/// </summary>
	public void DebugMaxTicket(
		DebugScene m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// m is a DebugScene, which must derive from MonoBehaviour to be passed on here.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{\"rule_id\":\"DEBUG_FULL_TICKET\" }",
			"DEBUG_FULL_TICKET",
			onSuccessCallback, 
			onFailureCallback);
	}


	/// <summary>
	/// DEBUG: MAX key
	/// </summary>
	public void DebugMaxKey(
		DebugScene m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{\"rule_id\":\"DEBUG_FULL_KEY\" }",
			"DEBUG_FULL_KEY",
			onSuccessCallback, 
			onFailureCallback);
	}

	/// <summary>
	/// DEBUG: MAX gold
	/// </summary>
	public void DebugMaxGold(
		DebugScene m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{\"rule_id\":\"DEBUG_FULL_GOLD\" }",
			"DEBUG_FULL_GOLD",
			onSuccessCallback, 
			onFailureCallback);
	}

	// 装備品作成
	public void DebugCreateEquip(
		MonoBehaviour m, 
		string json,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// json is inserted as the raw bc value, so it must already be a JSON object; the adjacent
		// literals join into the label DEBUG_CREATE_EQUIP.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\"rule_id\":\"DEBUG_CREATE_EQUIP\",\"bc\":{0} }}", json),
			"DEBUG_CREATE_EQ" +
			"UIP",
			onSuccessCallback, 
			onFailureCallback);
	}

	// ダンジョンクリアーにする
	public void DebugStageClear(
		MonoBehaviour m, 
		int sid,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// sid is a bare number inside bc.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\"rule_id\":\"DEBUG_STAGE_CLEAR\",\"bc\": {{ \"sid\":{0} }} }}", sid),
			"DEBUG_STAGE_CLEAR",
			onSuccessCallback, 
			onFailureCallback);
	}

	// アイテム持ち数変更
	public void DebugChangeCItemAmount(
		MonoBehaviour m, 
		int ciid,
		int amount,
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// ciid and amount are bare numbers, so 4 and 10 give {"ciid":4, "amount":10}.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\"rule_id\":\"DEBUG_CITEM_AMOUNT\",\"bc\": {{ \"ciid\":{0}, \"amount\":{1} }} }}", ciid, amount),
			"DEBUG_CITEM_AMOUNT",
			onSuccessCallback, 
			onFailureCallback);
	}

	// ログボリセット
	public void DebugRewindLoginBonus(
		MonoBehaviour m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// Format only collapses the doubled braces, leaving a body with just the rule id.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\"rule_id\":\"DEBUG_REWIND_LOGIN\" }}"),
			"DEBUG_REWIND_LOGIN",
			onSuccessCallback,
			onFailureCallback);
	}

	// 戦術巡回リセット
	public void DebugResetShuren(
		MonoBehaviour m, 
		Action<LitJson.JsonData, 
		Dictionary<string, string>> onSuccessCallback,
		Action<string> onFailureCallback)
	{
		// Like DebugRewindLoginBonus, the body holds only the rule id DEBUG_RESET_SHUREN.
		this.CallObjectsExchange(
			m, 
			HoneycombEnv.CurrentAccessToken,
			"YOUR_APP_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			string.Format("{{\"rule_id\":\"DEBUG_RESET_SHUREN\" }}"),
			"DEBUG_RESET_SHUREN",
			onSuccessCallback,
			onFailureCallback);
	}
}
