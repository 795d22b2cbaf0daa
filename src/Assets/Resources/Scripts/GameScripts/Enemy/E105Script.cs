using UnityEngine;

/// <summary>
/// E105Script class
/// </summary>
public class E105Script : E100Script
{
}
