/*
 * Attack-side and defence-side hit-test parts, each wrapping an SsSprite, where an attack part's
 * Judge tests itself against a defence part by switching on the defence type. The base attack part
 * never hits. The field variant overlaps bounding parts by AABB while ignoring Z. The point
 * variant asks whether the defence sprite contains its own sprite's object within Radius. A
 * defence part of any other type is never hit.
 */
using UnityEngine;


public class AttackingParts
{
  public SsSprite Source;
  public virtual AttackingType atype { get { return AttackingType.None; } }
  public virtual bool Judge(DefencingParts dp)
  {
    return false;
  }
}


public class AttackingPartsField : AttackingParts
{
  public static Vector3 wmlt;
  public static Vector3 wmrb;
  public static Vector3 wolt;
  public static Vector3 worb;

  /// <summary>
  /// These statics are shared by every instance and overwritten by each Field-against-Field Judge
  /// call, so they only hold the corners and part names from the most recent test.
  /// </summary>
  public static string SourceName, DstName;


  public override AttackingType atype { get { return AttackingType.Field; } }
  public override bool Judge(DefencingParts dp)
  {
    switch (dp.dtype)
    {
      case DefencingType.Field:
        return Source.IntersectsByBoundingPartsIgnoreZByAABB(dp.Source,out wmlt,out wmrb,out wolt,out worb,out SourceName,out DstName);

      default:
        break;
    }
    return false;
  }
}
public class AttackingPartsPoint : AttackingParts
{
  public float Radius;
  public override AttackingType atype { get { return AttackingType.Point; } }
  public override bool Judge(DefencingParts dp)
  {
    switch (dp.dtype)
    {
      case DefencingType.Field:
        return dp.Source.ContainsPointIgnoreZ(Source.gameObject, Radius);
      default:
        break;
    }
    return false;
  }
}

public class DefencingParts
{
  public SsSprite Source;
  public virtual DefencingType dtype { get { return DefencingType.Field; } }

  public virtual bool TestOverlap(DefencingParts d)
  {
    return Source.IntersectsByBoundingPartsIgnoreZByAABB(d.Source);
    
  }
}
