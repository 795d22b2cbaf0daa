/*
 * Converts the attribute enum to integers and icon indexes, and picks a random attack attribute.
 * Values below 999 map directly. Others are shifted down by 1000 for the common icon set or by 991
 * for the reg icon set.
 */
using UnityEngine;

public static class HSActiveAttrTypeExt
{
    public static int ToInt(this HSActiveAttrType attr)
    {
        return (int)attr;
    }

    /// <summary>
    /// Example: value 1003 gives 3. None gives 0 whatever its numeric value.
    /// </summary>
    public static int ToIndexForCommonIcon(this HSActiveAttrType attr)
    {
        if (attr == HSActiveAttrType.None)
        {
            return 0;
        }
        if ((int)attr < 999)
        {
            return (int)attr;
        }
        return (int)attr - 1000;
    }

    /// <summary>
    /// Same as the common mapping but shifted by 991, so value 1003 gives 12.
    /// </summary>
    public static int ToIndexForRegIcon(this HSActiveAttrType attr)
    {
        if (attr == HSActiveAttrType.None)
        {
            return 0;
        }
        if ((int)attr < 999)
        {
            return (int)attr;
        }
        return (int)attr - 991;
    }

    public static HSActiveAttrType GetRandomWeaponActiveAttr()
    {
        HSActiveAttrType[] candidates = new HSActiveAttrType[]
        {
            HSActiveAttrType.AttackFire,
            HSActiveAttrType.AttackWater,
            HSActiveAttrType.AttackWood,
            HSActiveAttrType.AttackDark,
            HSActiveAttrType.AttackLight
        };
        // Picks from the five attack attributes using an index from LocalRandom.
        return candidates[LocalRandom.Instance.Next(candidates.Length)];
    }
}
