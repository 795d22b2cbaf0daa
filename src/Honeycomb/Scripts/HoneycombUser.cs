/*
 * Shapes of the activation JSON reply: a user holding a uuid and a secret.
 */
using System;
using UnityEngine;

[Serializable]
public class HoneycombUserInfo
{
    public HoneycombUser user;
}

[Serializable]
public class HoneycombUser
{
    public string uuid;
    public string secret;
}
