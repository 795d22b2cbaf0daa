/*
 * Holds a token reply parsed from JSON and formats its access token as a Bearer authorization
 * value.
 */
using System;
using UnityEngine;

[Serializable]
public class HoneycombUserNewToken
{
    public string access_token;
    public string token_type;
    public int expires_in;
    public string refresh_token;
    public string scope;
    public int created_at;

    public string AccessHeader
    {
        get { return string.Format("Bearer {0}", this.access_token);}
    }
}
