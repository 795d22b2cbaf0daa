using UnityEngine;

/// <summary>
/// E064Script class
/// </summary>
public class E064Script : E061Script
{
}
