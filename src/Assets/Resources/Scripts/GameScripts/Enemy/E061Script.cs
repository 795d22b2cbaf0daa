using UnityEngine;

/// <summary>
/// E061Script class
/// </summary>
public class E061Script : E060Script
{
    //--- methods ---
    protected override void OnStart()
    {
        // This only defers to the base start. E064 derives from this class.
        base.OnStart();
    }
}
