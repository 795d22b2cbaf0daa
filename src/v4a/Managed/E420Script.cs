using UnityEngine;

/// <summary>
/// Reuses B001Script unchanged.
/// </summary>
public class E420Script : B001Script
{
}
