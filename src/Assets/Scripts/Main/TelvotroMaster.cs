/*
 * A MonoBehaviour that calls a remote service through HC request classes. Each method creates one
 * request object, passes this component to it, and logs either the reply with its DATE header or
 * the error. The shared tokenSet is passed to every call except oauth, oauthRefresh and
 * maintenance. Two chains exist: oauth stores new tokens and runs migrateKey, whose key feeds
 * migrate; oauthRefresh stores refreshed tokens and runs objectsExchange, whose reply feeds
 * objectsTableObj. The other methods each make a single call.
 */
using System.Collections.Generic;
using UnityEngine;
using LitJson;


public class TelvotroConnect : MonoBehaviour
{
    /// <summary>
    /// Its secret is read in migrateKey's reply handler and passed to migrate.
    /// </summary>
    private ActivationResultUser	resultUser;
    /// <summary>
    /// Starts with empty token strings and is filled only by the oauth and oauthRefresh reply
    /// handlers.
    /// </summary>
    private AccessToken				tokenSet = new AccessToken();

	/// <summary>
	/// Password-grant login with the activated user's uuid and secret. On success both tokens are
	/// replaced before migrateKey runs, so migrateKey gets the new access token.
	/// </summary>
	private void oauth(ActivationResult i, Dictionary<string,string> h)
	{
		var o = new HCOauth();
		o.CallOauth(
			this,
			"Basic YOUR_BASIC_AUTH_CREDENTIALS",
			"password",
			i.user.uuid,
			i.user.secret,
			(OauthResult info, Dictionary<string,string> header) => {
				tokenSet.accessToken	= info.access_token;
				tokenSet.refreshToken	= info.refresh_token;
                migrateKey ();
			},
			error => {
				Debug.LogError (error);
			});
	}

	/// <summary>
	/// Trades the stored refresh token for a new pair. Both tokens are overwritten before
	/// objectsExchange is called.
	/// </summary>
	private void oauthRefresh()
	{
		var o = new HCOauthRefresh();
		o.CallOauthRefresh(
			this,
            "refresh_token",
			"YOUR_CLIENT_ID",
			"YOUR_CLIENT_SECRET",
			tokenSet.refreshToken,
			(OauthResult info, Dictionary<string,string> header) => {
				tokenSet.accessToken	= info.access_token;
				tokenSet.refreshToken	= info.refresh_token;
				
                Debug.LogWarning(info.token_type);
                Debug.LogWarning(info.expires_in);
                Debug.LogWarning(info.scope);
                Debug.LogWarning(info.created_at);
                // Indexing the header dictionary throws KeyNotFoundException when the reply has no
                // DATE header, and then objectsExchange is never reached; the same lookup appears
                // in every success handler below.
                Debug.LogWarning(header["DATE"]);
                objectsExchange();
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// Sends rule X1 with one create for table Item, item_id 1000. The reply goes to
	/// objectsTableObj, which reads the id of the created object from it.
	/// </summary>
	private void objectsExchange()
	{
		var o = new HCObjectsExchange();
		o.CallObjectsExchange(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			@"{
								""rule_id"":""X1"",
								""creates"":[
								{
									""table"":""Item"",
									""item_id"":""1000""
								}
							]
						  }",
			"DummyTest",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
                objectsTableObj(info);
			},
			error => {
				Debug.LogError (error);
			});
	}

	/// <summary>
	/// Requests a list from the item table with order asc.
	/// </summary>
	private void objectsTableList()
	{
		var o = new HCObjectsTableList();
		o.CallObjectsTableList(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
            "item",
			"asc",
			"0",
			10,
			0,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}

	/// <summary>
	/// Requests the user table.
	/// </summary>
	private void objectsTable()
	{
		var o = new HCObjectsTable();
		o.CallObjectsTable(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"user",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
    /// <summary>
    /// Returns without a request when create_models is absent. Otherwise only the first created
    /// model's obj_id is fetched, so an empty create_models array fails at the [0] index.
    /// </summary>
    private void objectsTableObj(JsonData i)
    {
        if(i.ContainsKey("create_models") == false)
            return;
		
		var o = new HCObjectsTableObj();
		o.CallObjectsTableObj(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"item",
			i["create_models"][0]["obj_id"].ToString(),
			0,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// The batch body holds one item, which names the user table.
	/// </summary>
	private void objectsBatch()
	{
		var o = new HCObjectsBatch();
		o.CallObjectsBatch(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{ \"items\":[{ \"table\":\"user\" }] }",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	private void objectsVerify()
	{
		var o = new HCObjectsVerify();
		o.CallObjectsVerify(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"{ \"rule_id\":\"1\" }",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}

	/// <summary>
	/// Uses only the shared token and settings, with no further arguments.
	/// </summary>
	private void messages()
	{
		var o = new HCMessages();
		o.CallMessages(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// The message id is fixed at message_4.
	/// </summary>
	private void messagesPut()
	{
		var o = new HCMessagesPut();
		o.CallMessagesPut(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"message_4",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// The message id is fixed at message_11.
	/// </summary>
	private void messagesDelete()
	{
		var o = new HCMessagesDelete();
		o.CallMessagesDelete(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"message_11",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// Passes R1 and an empty string as the two request values.
	/// </summary>
	private void achivements()
	{
		var o = new HCAchivements();
		o.CallAchivements(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"R1",
			string.Empty,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// Called without tokenSet or client settings; only this component and the callbacks are
	/// passed.
	/// </summary>
	private void maintenance()
	{
		var o = new HCMaintenance();
		o.CallMaintenance(
			this,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}

	/// <summary>
	/// Sends the fixed string "test" as the receipt value.
	/// </summary>
	private void receiptVerifyIap()
	{
		var o = new HCReceiptVerifyIap();
		o.CallReceiptVerifyIap(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"test",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// Sends "test" for both receipt values.
	/// </summary>
	private void receiptVerifyIab()
	{
		var o = new HCReceiptVerifyIab();
		o.CallReceiptVerifyIab(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			"test",
			"test",
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
	/// <summary>
	/// Takes no request body; the reply is only logged.
	/// </summary>
	private void migrateGet()
	{
		var o = new HCMigrateGet();
		o.CallMigrateGet(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
	}
	
    private void migrate(string key, string us)
    {
        
        // us is hashed with CalcSHA256HexDigest, key is appended to that hex text, and the result
        // is hashed with CalcSHA512HexDigest; putting key before the inner hash would give a
        // different value.
        string hash = HCMigrate.CalcSHA512HexDigest(
            HCMigrate.CalcSHA256HexDigest(us) + key
        );
		
		var o = new HCMigrate();
		o.CallMigrate(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
            hash,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);

				// A returned migrate_code is stored under BCPPKeys.MigrateCode; no
				// PlayerPrefs.Save call follows, unlike SaveTokens.
				if (info.ContainsKey ("migrate_code")) {
					var migrate_code = info["migrate_code"].ToString();
					PlayerPrefs.SetString(BCPPKeys.MigrateCode, migrate_code);
				}
			},
			error => {
				Debug.LogError (error);
			});
    }
	
    /// <summary>
    /// Requests a key. When the reply contains one, migrate is called with that key and
    /// resultUser.secret, so resultUser must be set by then.
    /// </summary>
    private void migrateKey()
    {
		var o = new HCMigrateKey();
		o.CallMigrateKey(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			(JsonData info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);

                if(info.ContainsKey("key")){
                    migrate(info["key"].ToString(), resultUser.secret);
                }
			},
			error => {
				Debug.LogError (error);
			});
    }
	
    /// <summary>
    /// Unlike the other calls, the success callback receives a plain string instead of JsonData.
    /// </summary>
    private void migrateCancel()
    {
		var o = new HCMigrateCancel();
		o.CallMigrateCancel(
			this,
			tokenSet,
			"YOUR_CLIENT_ID",
			HoneycombEnv.UserAgent,
			HoneycombEnv.AlterMode,
			(string info, Dictionary<string,string> header) => {
				Debug.LogWarning(info);
				Debug.LogWarning(header["DATE"]);
			},
			error => {
				Debug.LogError (error);
			});
    }
}
