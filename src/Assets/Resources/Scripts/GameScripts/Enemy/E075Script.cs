using UnityEngine;

/// <summary>
/// E075Script class
/// </summary>
public class E075Script : E072Script
{
}
