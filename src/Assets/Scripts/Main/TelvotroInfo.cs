/*
 * Holds token state and the shapes of activation and OAuth replies. AccessToken keeps the access
 * and refresh tokens in memory and copies them to PlayerPrefs under BCPPKeys names. LoadTokens
 * falls back to empty strings when nothing was saved.
 */
using UnityEngine;
using System.Text;
using System.Security.Cryptography;
using UnityEngine.UI;

public class AccessToken{
	public string			accessToken = string.Empty;
	public string			refreshToken = string.Empty;
    
	public void SaveTokens()
	{
        PlayerPrefs.SetString(BCPPKeys.AccessToken, accessToken);
        PlayerPrefs.SetString(BCPPKeys.RefreshToken, refreshToken);
        // Unity's PlayerPrefs.Save writes the changed preferences to disk now, rather than waiting
        // for the application to quit.
        PlayerPrefs.Save();
	}
	
	public void LoadTokens()
	{
        accessToken = PlayerPrefs.GetString(BCPPKeys.AccessToken, string.Empty);
        refreshToken = PlayerPrefs.GetString(BCPPKeys.RefreshToken, string.Empty);
	}
}

public class ActivationResultUser{
    public string uuid;
    public string contact_id;
    public string secret;
}
public class ActivationResult{
    public ActivationResultUser	user;
}

public class OauthResult{
    public string error;
    public string access_token;
    public string token_type;
    public int expires_in;
    public string refresh_token;
    public string scope;
    public int created_at;
    public string extra_area;
}
