using UnityEngine;

/// <summary>
/// E063Script class
/// </summary>
public class E063Script : E060Script
{
}
