using UnityEngine;

/// <summary>
/// E062Script class
/// </summary>
public class E062Script : E060Script
{
    //--- methods ---
    protected override void OnStart()
    {
        // This only defers to the base start. E065 derives from this class.
        base.OnStart();
    }
}
