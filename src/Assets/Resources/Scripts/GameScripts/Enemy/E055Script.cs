using UnityEngine;

/// <summary>
/// E055Script class
/// </summary>
public class E055Script : E050Script
{
}
