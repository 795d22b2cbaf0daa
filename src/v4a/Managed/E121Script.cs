using UnityEngine;

/// <summary>
/// Shares E120Script's static arrowId, so whichever registers last sets it.
/// </summary>
public class E121Script : E120Script
{
}
