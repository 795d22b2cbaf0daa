using UnityEngine;

/// <summary>
/// E060Script class
/// </summary>
public class E060Script : EnemyScript
{
    //--- methods ---
    protected override void OnStart()
    {
        // This only defers to the base start. E061, E062 and E063 derive from this class.
        base.OnStart();
    }
}
