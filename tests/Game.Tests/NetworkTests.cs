using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using LitJson;
using UnityEngine;
using Xunit;

// The game's server client (Honeycomb calls over WWW) against the server stand-in, driven as the game drives it:
// a MonoBehaviour runs the calls' coroutines frame by frame until their callback comes.
public class NetworkTests : EngineRun
{
    class Host : MonoBehaviour { }

    static Host NewHost() { return new GameObject("host").AddComponent<Host>(); }

    // Steps frames (letting the requests' real time pass) until the condition holds, at most `frames`.
    static void Until(Func<bool> done, int frames = 1500)
    {
        for (int i = 0; i < frames && !done(); i++) { Frames.Step(); Thread.Sleep(1); }
        Assert.True(done(), "no callback within " + frames + " frames");
    }

    static int Count(string log, string pattern) { return Regex.Matches(log, pattern).Count; }

    // Activation, then the password grant, kept as UserNameEntryScene keeps them.
    static AccessToken Login(Host host)
    {
        ActivationResult user = null;
        new HCActivation().CallActivation(host, HoneycombEnv.AuthBasic, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
            (info, h) => user = info, e => Assert.Fail("activation: " + e));
        Until(() => user != null);
        PlayerPrefs.SetString(BCPPKeys.UUID, user.user.uuid);
        PlayerPrefs.SetString(BCPPKeys.Secret, user.user.secret);
        PlayerPrefs.SetString(BCPPKeys.ContactId, user.user.contact_id);

        AccessToken token = null;
        new HCOauth().CallOauth(host, HoneycombEnv.AuthBasic, "password", user.user.uuid, user.user.secret,
            (info, h) => token = new AccessToken { accessToken = info.access_token, refreshToken = info.refresh_token },
            e => Assert.Fail("token: " + e));
        Until(() => token != null);
        token.SaveTokens();
        return token;
    }

    static JsonData Exchange(Host host, AccessToken token, string json)
    {
        JsonData result = null;
        new HCObjectsExchange().CallObjectsExchange(host, token, HoneycombEnv.SignatureKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
            json, "test", (info, h) => result = info, e => Assert.Fail("exchange: " + e));
        Until(() => result != null);
        return result;
    }

    const string CreateUser = "{\"rule_id\":\"C001\",\"bc\": { \"username\": \"Hero\" } }";

    [Fact]
    public void ActivationAndTokenThenAnExchangeAfterTheTokenExpiredRefreshesAndRetries()
    {
        using (var server = new ServerRun("--token-seconds", "1"))
        {
            var host = NewHost();
            var token = Login(host);
            Assert.Matches("^[0-9a-f]{64}$", token.accessToken);
            var first = token.accessToken;

            Thread.Sleep(1200);                              // the access token expires
            var result = Exchange(host, token, CreateUser);

            Assert.NotEqual(first, token.accessToken);       // refreshed ...
            Assert.Contains(BCJsonDataExt.GetCreateModels(result), o => o.ContainsKey("mahouseki"));   // ... and retried
            var log = server.Log;
            Assert.Equal(1, Count(log, @"exchange\.json -> 401"));
            Assert.Equal(1, Count(log, @"token\.json -> 200 \(refreshed"));
            Assert.Equal(1, Count(log, @"exchange\.json -> 200 \(rule C001"));
        }
    }

    [Fact]
    public void AnUnknownRefreshTokenLogsInAgainWithTheStoredSecret()
    {
        using (var server = new ServerRun())
        {
            var host = NewHost();
            var token = Login(host);
            token.accessToken = "stale";
            token.refreshToken = "stale";

            var result = Exchange(host, token, "{ \"rule_id\":\"V\" }");

            Assert.True(result["info"]["ri"].GetLong() > 0);
            Assert.Equal(PlayerPrefs.GetString(BCPPKeys.AccessToken), token.accessToken);
            Assert.Equal(1, Count(server.Log, @"token\.json -> 401 \(invalid_grant"));
        }
    }

    [Fact]
    public void MessagesAreListedOpenedIntoTheStockAndDeleted()
    {
        using (var server = new ServerRun())
        {
            var host = NewHost();
            var token = Login(host);
            var created = Exchange(host, token, CreateUser); // the new user's first message goes to the mailbox
            int stones = BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetCreateModels(created))["mahouseki"].GetInt();

            Func<List<HCMessagesEntry>> list = () =>
            {
                JsonData data = null;
                new HCMessages().CallMessages(host, token, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
                    (d, h) => data = d, e => Assert.Fail("messages: " + e));
                Until(() => data != null);
                return Enumerable.Range(0, data["messages"].Count).Select(i => new HCMessagesEntry(data["messages"][i])).ToList();
            };
            var mail = Assert.Single(list());
            Assert.Equal(",×,50", mail.Header);
            Assert.Equal("False", mail.IsOpened);

            JsonData opened = null;
            new HCMessagesPut().CallMessagesPut(host, token, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, mail.MessageId,
                (d, h) => opened = d, e => Assert.Fail("put: " + e));
            Until(() => opened != null);
            var stock = BCJsonDataExt.GetBCUserStockEntry(BCJsonDataExt.GetUpdateModels(opened));
            Assert.Equal(stones + 50, stock["mahouseki"].GetInt());

            JsonData deleted = null;
            new HCMessagesDelete().CallMessagesDelete(host, token, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, mail.MessageId,
                (d, h) => deleted = d, e => Assert.Fail("delete: " + e));
            Until(() => deleted != null);
            Assert.Empty(list());
        }
    }

    [Fact]
    public void ReceiptChecksAreAnsweredUnpaid()
    {
        using (var server = new ServerRun())
        {
            var host = NewHost();
            var token = Login(host);
            string iab = null, iap = null;
            bool verified = false;
            new HCReceiptVerifyIab().CallReceiptVerifyIab(host, token, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
                "{\"orderId\":\"1\"}", "sig", (d, h) => verified = true, e => iab = e);
            new HCReceiptVerifyIap().CallReceiptVerifyIap(host, token, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
                "receipt", (d, h) => verified = true, e => iap = e);
            Until(() => iab != null && iap != null);
            Assert.False(verified);
            Assert.StartsWith("402", iab);
            Assert.StartsWith("402", iap);
        }
    }

    // A key for the next migration call, then that call with the hash of this device's secret and the key.
    static void WithHash(Host host, AccessToken token, Action<string> call)
    {
        new HCMigrateKey().CallMigrateKey(host, token, HoneycombEnv.SignatureKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
            (k, h) => call(HCMigrate.CalcSHA512HexDigest(HCMigrate.CalcSHA256HexDigest(PlayerPrefs.GetString(BCPPKeys.Secret)) + k["key"])),
            e => Assert.Fail("key: " + e));
    }

    [Fact]
    public void AnAccountMovedToAnotherDeviceIsRefusedOnTheOldOneAsEC101()
    {
        using (var server = new ServerRun())
        {
            var host = NewHost();
            var a = Login(host);                                          // device A issues its ID and PASS
            string id = PlayerPrefs.GetString(BCPPKeys.ContactId), uuid = PlayerPrefs.GetString(BCPPKeys.UUID), secret = PlayerPrefs.GetString(BCPPKeys.Secret), pass = null;
            WithHash(host, a, hash => new HCMigrate().CallMigrate(host, a, HoneycombEnv.SignatureKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode, hash,
                (d, h) => pass = d["migrate_code"].ToString(), e => Assert.Fail("migrate: " + e)));
            Until(() => pass != null);

            var b = Login(host);                                          // device B takes the account over with them
            JsonData accepted = null;
            WithHash(host, b, hash => new HCMigrateAccept().CallMigrateAccept(host, b, HoneycombEnv.SignatureKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
                hash, id, pass, (d, h) => accepted = d, e => Assert.Fail("accept: " + e)));
            Until(() => accepted != null);
            Assert.Equal(id, accepted["contact_id"].ToString());

            // A's next call: its token, its refresh and its password login are refused
            PlayerPrefs.SetString(BCPPKeys.UUID, uuid);
            PlayerPrefs.SetString(BCPPKeys.Secret, secret);
            string error = null;
            new HCObjectsExchange().CallObjectsExchange(host, a, HoneycombEnv.SignatureKey, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
                "{ \"rule_id\":\"V\" }", "test", (d, h) => Assert.Fail("the old device still plays"), e => error = e);
            Until(() => error != null);
            Assert.Equal(HCActivation.RefreshFailedMessage, error);
            Assert.Equal(2, Count(server.Log, @"token\.json -> 401 \(invalid_grant"));    // the refresh, then the password login
        }
    }

    [Fact]
    public void WithoutAServerACallReachesItsErrorCallback()
    {
        Environment.SetEnvironmentVariable("HSD_SERVER", null);
        string error = null;
        new HCActivation().CallActivation(NewHost(), HoneycombEnv.AuthBasic, HoneycombEnv.ClientId, HoneycombEnv.UserAgent, HoneycombEnv.AlterMode,
            (info, h) => Assert.Fail("activated offline"), e => error = e);
        Until(() => error != null, 60);
        Assert.Equal("Cannot resolve destination host", error);
    }
}
