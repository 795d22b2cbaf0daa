/*
 * Receives a push token from native code, stores it in PlayerPrefs and registers it with the
 * messaging server. Register resends the stored token with an enable flag.
 */
using UnityEngine;

public class AndroidMessagingRegisterCallback : MonoBehaviour {

    public void OnRegister(string message)
	{
        // The token is stored so Register can resend it later.
        PlayerPrefs.SetString(BCPPKeys.PushToken, message);
        PlayerPrefs.Save();
        MessagingRegisterServer.Register(this, true, message, "1.2.3");
	}

    public void OnRegisteriOS( string message )
    {
        PlayerPrefs.SetString(BCPPKeys.PushToken, message);
        PlayerPrefs.Save();
        MessagingRegisterServer.Register(this, true, message, "1.2.3");        
    }

    public void Register(MonoBehaviour mono, bool enable)
	{
		// Nothing is sent until a token has been stored.
		if( string.IsNullOrEmpty( PlayerPrefs.GetString(BCPPKeys.PushToken, string.Empty) ) ) {
			return;
		}
		
        MessagingRegisterServer.Register(mono, enable, PlayerPrefs.GetString(BCPPKeys.PushToken, string.Empty), "1.2.3");
    }
}
