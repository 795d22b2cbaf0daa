/*
 * Holds the static client settings for the backend and builds the user-agent string sent with
 * requests. UserAgent is computed on first read and cached in uaForHeader. LoadCurrentAccessToken
 * replaces CurrentAccessToken with a fresh instance filled by LoadTokens.
 */
using UnityEngine;

public class HoneycombEnv
{
    public static readonly string AlterMode = "1";
    // X-Honeycomb-App / oauth の client_id
    public static readonly string ClientId = "YOUR_CLIENT_ID";
    // X-Honeycomb-App (アプリを識別し署名するキー)
    public static readonly string SignatureKey = ClientId;
    // activation / oauth token の Authorization (Basic client_id:client_secret)
    public static readonly string AuthBasic = "Basic YOUR_CLIENT_CREDENTIALS";
    /// <summary>
    /// Empty means the string is not built yet; UserAgent fills it once and returns the cached
    /// value on later reads.
    /// </summary>
    private static string uaForHeader = string.Empty;
    public static string UserAgent {
        get {

            if (string.IsNullOrEmpty(uaForHeader)) {
                string projectName = "BraveCaravan";
                string version = "1.2.3".Replace(".", "_");
                string lang = Application.systemLanguage.GetTwoLetterLanguageCode();
                string deviceType = "android";
                string model = "AndroidDevice";
                using (AndroidJavaClass buildClass = new AndroidJavaClass("android.os.Build")) {
                    model = buildClass.GetStatic<string>("MODEL");
                }
                // Slashes in the model name are replaced because '/' separates the user-agent
                // fields.
                model = model.Replace("/", "_");
                string os = "AndroidOS";
                using (AndroidJavaClass versionClass = new AndroidJavaClass("android.os.Build$VERSION")) {
                    os = versionClass.GetStatic<string>("RELEASE").ToHCVersionFormat();
                }

                // The whole string is lowercased, so on a Japanese system it starts
                // bravecaravan/1_2_3/ja/android/ followed by the model and OS fields.
                uaForHeader = string.Format("{0}/{1}/{2}/{3}/{4}/{5}", projectName, version, lang, deviceType, model, os).ToLower();
            }

            return uaForHeader;
        }
    }


    public static ActivationResult CurrentActivationResultInfo;
    public static AccessToken CurrentAccessToken;

    public static void LoadCurrentAccessToken()
    {
        CurrentAccessToken = new AccessToken();
        CurrentAccessToken.LoadTokens();
    }


}
