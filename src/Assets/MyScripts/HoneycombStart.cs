/*
 * Runs a chain of four HTTP POSTs as one coroutine started from OnStart. An activation request
 * returns JSON with a user uuid and secret, and a password grant turns those into a token. A
 * refresh-token grant then sends that token's refresh_token, and an exchange request is authorized
 * with the refreshed access token. Each step builds a fresh form or body and a fresh
 * HoneycombHeader, waits for its WWW, logs the response headers and body, then parses the body
 * with LitJson. The order is fixed because each request reads fields parsed from the reply before
 * it.
 */
using UnityEngine;
using System.Collections;

public class Honeycomb : LocalMono
{
    protected override void OnStart()
    {
        base.OnStart();
        // The requests run inside a coroutine, so each yield on a WWW waits without blocking the
        // frame loop.
        this.StartCoroutine(hoge());
    }

    public IEnumerator hoge()
    {
        var globalHeader = new HoneycombHeader();
        var globalData = new WWWForm();
        globalData.AddField("a", "b");
        globalHeader.SetHeaderForActivation();
        // The header object is cast to a dictionary so WWW sends its entries as request headers;
        // passing post data makes this a POST.
        var actWw = new WWW("https://api.backend.example//v1/activation.json", globalData.data, (System.Collections.Generic.Dictionary<string, string>)globalHeader);
        yield return actWw;
        while (!actWw.isDone)
        {
            yield return null;
        }
        // Errors are only logged here; execution continues into the parse below either way.
        if (!string.IsNullOrEmpty(actWw.error))
        {
            Debug.Log(actWw.error);
        }
        foreach (var en in actWw.responseHeaders)
        {
            Debug.LogFormat("{0}: {1}", en.Key, en.Value);
        }
        Debug.Log(actWw.text);
        // The reply must map to HoneycombUserInfo with a user object, because its uuid and secret
        // become the username and password of the next request.
        var userinfo = LitJson.JsonMapper.ToObject<HoneycombUserInfo>(actWw.text);

        globalData = new WWWForm();
        globalData.AddField("grant_type", "password");
        globalData.AddField("username", userinfo.user.uuid);
        globalData.AddField("password", userinfo.user.secret);
        globalHeader = new HoneycombHeader();
        globalHeader.SetHeaderForNewToken();
        var newtokenw = new WWW("https://api.backend.example//oauth/token.json", globalData.data, (System.Collections.Generic.Dictionary<string, string>)globalHeader);
        yield return newtokenw;
        ///response
        foreach (var en in newtokenw.responseHeaders)
        {
            Debug.LogFormat("{0}: {1}", en.Key, en.Value);
        }
        Debug.Log(newtokenw.text);
        // The refresh_token from this reply feeds the refresh grant below.
        var newtoken = LitJson.JsonMapper.ToObject<HoneycombUserNewToken>(newtokenw.text);

        globalData = new WWWForm();
        globalData.AddField("grant_type", "refresh_token");
        globalData.AddField("client_id", "YOUR_CLIENT_ID");
        globalData.AddField("client_secret", "YOUR_CLIENT_SECRET");
        globalData.AddField("refresh_token", newtoken.refresh_token);        globalHeader = new HoneycombHeader();
        globalHeader.SetHeaderForRefreshToken();
        var reftokenw = new WWW("https://api.backend.example//oauth/token.json", globalData.data, (System.Collections.Generic.Dictionary<string, string>)globalHeader);
        yield return reftokenw;
        foreach (var en in reftokenw.responseHeaders)
        {
            Debug.LogFormat("{0}: {1}", en.Key, en.Value);
        }
        Debug.Log(reftokenw.text);
        // Only this refreshed token is used from here on; its AccessHeader authorizes the
        // exchange.
        HoneycombUserNewToken refrnewtoken = LitJson.JsonMapper.ToObject<HoneycombUserNewToken>(reftokenw.text);

        ///objects/exchange.json
        {
            globalData = new WWWForm();
            string postJson = "{\n  \"rule_id\":\"X1\",\n  \"creates\":[\n    {\n      \"table\":\"Item\",\n      \"item_id\":\"1000\"\n    }\n  ]\n}";
            globalHeader = new HoneycombHeader();
            globalHeader.SetHeaderForExchange(refrnewtoken.AccessHeader);
            // The JSON body is sent as raw UTF-8 bytes rather than as form fields.
            var exctokenw = new WWW("https://api.backend.example//v1/objects/exchange.json", WWWExt.GetUTF8Bytes(postJson), (System.Collections.Generic.Dictionary<string, string>)globalHeader);
            yield return exctokenw;
            foreach (var en in exctokenw.responseHeaders)
            {
                Debug.LogFormat("{0}: {1}", en.Key, en.Value);
            }
            Debug.Log(exctokenw.text);
        }
    }

}
