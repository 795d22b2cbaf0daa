using UnityEngine;

/// <summary>
/// magicId and effectId are static on E125Script, so they are shared with E125 instances.
/// </summary>
public class E126Script : E125Script
{
}
