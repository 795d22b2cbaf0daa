using System.Collections;
using UnityEngine;

public class MessagingRegisterServer
{
    static string ServerRegisterEntryPointBase
    {
        get
        {
            var host = string.Empty;

            if (Debug.isDebugBuild)
            {
                return string.Empty;
            }
            else
            {
                host = "push-gw.example";
            }

            return string.Format("https://{0}/bc/android/token", host);
        }
    }

    public MessagingRegisterServer()
    {
    }

    IEnumerator ProcessRegister(string token, string version, bool enable, string lang)
    {
        if (string.IsNullOrEmpty(token))
        {
            yield break;
        }

        WWWForm formData = new WWWForm();

        try
        {
            formData.AddField("token", token);
            formData.AddField("ver", version);
            formData.AddField("enable", enable ? "1" : "0");
            formData.AddField("attrs[0]", lang);
        }
        catch
        {
            yield break;
        }

        using (WWW w = new WWW(ServerRegisterEntryPointBase, formData))
        {
            yield return w;

            while (!w.isDone)
            {
                yield return w;
            }
        }
    }

    public static void Register(MonoBehaviour forCoRoutine, bool enable, string token, string version)
    {
        string currentCoutry = "ja";

        var me = new MessagingRegisterServer();
        forCoRoutine.StartCoroutine(me.ProcessRegister(token, version, enable, currentCoutry));
    }
}
