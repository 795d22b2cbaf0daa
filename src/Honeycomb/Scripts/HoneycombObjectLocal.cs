/*
 * Builds object ids from baseId, the UTC tick count and a four-digit random number joined by
 * underscores, and assigns one to a HoneycombObjectBase.
 */
using System;
using UnityEngine;

public static class HoneycombObjectLocal
{
    public static string GenerateObjectId(string baseId)
    {
        if (baseId == null)
        {
            baseId = string.Empty;
        }

        long time = System.DateTime.UtcNow.Ticks;
        // D4 zero-pads, e.g. 42 becomes "0042", and Range excludes 10000, so the value always
        // stays four digits.
        string rand = string.Format("{0:D4}", UnityEngine.Random.Range(0, 10000));
        return string.Format("{0}_{1}_{2}", baseId, time, rand);
    }

    public static void ApplyObjectId(this HoneycombObjectBase ho, object baseid)
    {
        ho.HoneyCombObjectId = GenerateObjectId(baseid.ToString());
    }
}
