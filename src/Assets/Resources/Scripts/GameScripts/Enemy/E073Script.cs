using UnityEngine;

/// <summary>
/// E073Script class
/// </summary>
public class E073Script : E070Script
{
}
