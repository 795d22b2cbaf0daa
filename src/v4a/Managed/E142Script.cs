using UnityEngine;

/// <summary>
/// Always guarding, by inheritance from E141Script.
/// </summary>
public class E142Script : E141Script
{
}
