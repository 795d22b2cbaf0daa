using UnityEngine;

/// <summary>
/// E085Script class
/// </summary>
public class E085Script : E082Script
{
}
