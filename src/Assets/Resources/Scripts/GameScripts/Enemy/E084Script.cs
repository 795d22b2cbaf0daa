using UnityEngine;

/// <summary>
/// E084Script class
/// </summary>
public class E084Script : E081Script
{
}
