using System.Collections.Generic;

// Honeycomb API の HTTP ヘッダ (HCActivation / HCOauth / HCOauthRefresh / HCObjectsExchange と同じ内容)
public class HoneycombHeader : Dictionary<string, string>
{
    private const string ClientCredentials = "Basic YOUR_CLIENT_CREDENTIALS";
    private const string AppKey = "YOUR_CLIENT_ID";

    public void SetHeaderForActivation()
    {
        this["Authorization"] = ClientCredentials;
        this["X-Honeycomb-App"] = AppKey;
        this["X-Honeycomb-UA"] = HoneycombEnv.UserAgent;
        this["X-Honeycomb-Alt-Response-Mode"] = HoneycombEnv.AlterMode;
        SetUserAgent("activation");
    }

    public void SetHeaderForNewToken()
    {
        this["Authorization"] = ClientCredentials;
        SetUserAgent("token");
    }

    public void SetHeaderForRefreshToken()
    {
        SetUserAgent("token-refresh");
    }

    public void SetHeaderForExchange(string accessHeader)
    {
        this["Authorization"] = accessHeader;
        this["X-Honeycomb-App"] = AppKey;
        this["X-Honeycomb-User-Agent"] = HoneycombEnv.UserAgent;
        this["X-Honeycomb-Alt-Response-Mode"] = HoneycombEnv.AlterMode;
        this["Content-Type"] = "text/json";
        SetUserAgent("exchange");
    }

    private void SetUserAgent(string extInfo)
    {
        UA.SetWWWUA(extInfo);
        foreach (var h in UA.CreateHeaderForUA())
        {
            this[h.Key] = h.Value;
        }
    }
}
