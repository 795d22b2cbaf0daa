using UnityEngine;

/// <summary>
/// Uses EnemyScript behaviour unchanged.
/// </summary>
public class E300Script : EnemyScript
{
}
