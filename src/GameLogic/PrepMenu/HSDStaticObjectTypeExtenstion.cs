/*
 * Converts object code strings to HSDStaticObjectType ignoring case, returning None for null,
 * empty or unrecognised codes, and exposes the enum's underlying integer.
 */
using System;

//______________________________________________________________________________
//______________________________________________________________________________

/// <summary>
/// IntにHSDStaticObjectTypeで値を入れるExt
/// </summary>
public static class HSDStaticObjectTypeExt
{
    public static int ToInt32(this HSDStaticObjectType et)
    {
        return (int)et;
    }
   
    public static HSDStaticObjectType ToHSDStaticObjectType (this string code)
    {
        if (string.IsNullOrEmpty (code))
        {
            return HSDStaticObjectType.None;
        }
        // 全部小文字に
        var codeLower = code.ToLower ();

        // Lowering first lets "TaruS", "TARUS" and "tarus" reach the same case; ToLower without
        // arguments uses the current culture.
        switch (codeLower) 
        {
        case "tarus":
            return HSDStaticObjectType.TaruS;
        case "tarul":
            return HSDStaticObjectType.TaruL;
        case "tarup":
            return HSDStaticObjectType.TaruP;
        case "taruf":
            return HSDStaticObjectType.TaruF;
        case "objsword":
            return HSDStaticObjectType.ObjSword;
        case "objshield":
            return HSDStaticObjectType.ObjShield;
        default:
            break;
        }
        return HSDStaticObjectType.None;
    }
}
