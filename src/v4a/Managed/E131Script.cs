using UnityEngine;

/// <summary>
/// cheerId is static on E130Script, so it is shared with E130 instances.
/// </summary>
public class E131Script : E130Script
{
}
