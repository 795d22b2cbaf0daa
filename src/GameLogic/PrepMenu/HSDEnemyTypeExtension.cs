/*
 * Maps enemy code strings to HSDEnemyType values and each value to a prefab path, using two
 * dictionaries filled once in the static constructor. The string table is written by hand; the
 * path table is derived from it, so every listed code gets a path of the form
 * PrefabsInDungeon/code. Both lookups fall back to e001 for unknown input rather than throwing,
 * and ToInt32 exposes the enum's underlying integer.
 */
using System;
using System.Collections.Generic;

//______________________________________________________________________________
//______________________________________________________________________________

/// <summary>
/// IntにHSDEnemyTypeで値を入れるExt
/// </summary>
public static class HSDEnemyTypeExt
{
    /// <summary>
    /// Keys are exact, case-sensitive codes such as "e001" or "b024"; a code missing here cannot be
    /// resolved and falls back to e001.
    /// </summary>
    private static Dictionary<string, HSDEnemyType> strToET;
    /// <summary>
    /// Filled only from strToET, so a type has a path here only if some code maps to it.
    /// </summary>
    private static Dictionary<HSDEnemyType, string> etToPath;

    // 静的コンストラクタで辞書を構築
    static HSDEnemyTypeExt()
    {
        strToET = new Dictionary<string, HSDEnemyType>();
        etToPath = new Dictionary<HSDEnemyType, string>();
        // ------非常にお手軽
        strToET["e001"] = HSDEnemyType.e001;
        strToET["e002"] = HSDEnemyType.e002;
        strToET["e003"] = HSDEnemyType.e003;
        strToET["e004"] = HSDEnemyType.e004;
        strToET["e005"] = HSDEnemyType.e005;
        strToET["e006"] = HSDEnemyType.e006;
        strToET["e007"] = HSDEnemyType.e007;
        strToET["e008"] = HSDEnemyType.e008;
        strToET["e009"] = HSDEnemyType.e009;
        strToET["e010"] = HSDEnemyType.e010;

        strToET["e015"] = HSDEnemyType.e015;
        strToET["e016"] = HSDEnemyType.e016;

        strToET["e030"] = HSDEnemyType.e030;
        strToET["e031"] = HSDEnemyType.e031;
        strToET["e032"] = HSDEnemyType.e032;
        strToET["e033"] = HSDEnemyType.e033;
        strToET["e034"] = HSDEnemyType.e034;
        strToET["e035"] = HSDEnemyType.e035;
        strToET["e040"] = HSDEnemyType.e040;
        strToET["e045"] = HSDEnemyType.e045;
        strToET["e047"] = HSDEnemyType.e047;

        strToET["e050"] = HSDEnemyType.e050;
        strToET["e055"] = HSDEnemyType.e055;

        strToET["e060"] = HSDEnemyType.e060;
        strToET["e061"] = HSDEnemyType.e061;
        strToET["e062"] = HSDEnemyType.e062;
        strToET["e063"] = HSDEnemyType.e063;
        strToET["e064"] = HSDEnemyType.e064;
        strToET["e065"] = HSDEnemyType.e065;

        strToET["e070"] = HSDEnemyType.e070;
        strToET["e071"] = HSDEnemyType.e071;
        strToET["e072"] = HSDEnemyType.e072;
        strToET["e073"] = HSDEnemyType.e073;
        strToET["e074"] = HSDEnemyType.e074;
        strToET["e075"] = HSDEnemyType.e075;

        strToET["e080"] = HSDEnemyType.e080;
        strToET["e081"] = HSDEnemyType.e081;
        strToET["e082"] = HSDEnemyType.e082;
        strToET["e083"] = HSDEnemyType.e083;
        strToET["e084"] = HSDEnemyType.e084;
        strToET["e085"] = HSDEnemyType.e085;

        strToET["e090"] = HSDEnemyType.e090;
        strToET["e095"] = HSDEnemyType.e095;

        strToET["e100"] = HSDEnemyType.e100;
        strToET["e101"] = HSDEnemyType.e101;
        strToET["e105"] = HSDEnemyType.e105;

        strToET["e110"] = HSDEnemyType.e110;
        strToET["e111"] = HSDEnemyType.e111;
        strToET["e115"] = HSDEnemyType.e115;
        strToET["e116"] = HSDEnemyType.e116;

        strToET["e120"] = HSDEnemyType.e120;
        strToET["e121"] = HSDEnemyType.e121;
        strToET["e125"] = HSDEnemyType.e125;
        strToET["e126"] = HSDEnemyType.e126;

        strToET["e130"] = HSDEnemyType.e130;
        strToET["e131"] = HSDEnemyType.e131;

        strToET["e140"] = HSDEnemyType.e140;
        strToET["e141"] = HSDEnemyType.e141;
        strToET["e142"] = HSDEnemyType.e142;
        strToET["e143"] = HSDEnemyType.e143;
        strToET["e144"] = HSDEnemyType.e144;
        strToET["e145"] = HSDEnemyType.e145;

        strToET["e200"] = HSDEnemyType.e200;
        strToET["e230"] = HSDEnemyType.e230;
        strToET["e240"] = HSDEnemyType.e240;

        strToET["e300"] = HSDEnemyType.e300;
        strToET["e310"] = HSDEnemyType.e310;
        strToET["e320"] = HSDEnemyType.e320;
        strToET["e330"] = HSDEnemyType.e330;
        strToET["e400"] = HSDEnemyType.e400;
        strToET["e410"] = HSDEnemyType.e410;
        strToET["e420"] = HSDEnemyType.e420;

        strToET["e999"] = HSDEnemyType.e999;



        // マネキン
        strToET["b001"] = HSDEnemyType.b001;
        strToET["b002"] = HSDEnemyType.b002;
        strToET["b003"] = HSDEnemyType.b003;
        strToET["b004"] = HSDEnemyType.b004;
        strToET["b005"] = HSDEnemyType.b005;

        strToET["b006"] = HSDEnemyType.b006;
        strToET["b007"] = HSDEnemyType.b007;
        strToET["b008"] = HSDEnemyType.b008;
        strToET["b009"] = HSDEnemyType.b009;
        strToET["b010"] = HSDEnemyType.b010;

        strToET["b011"] = HSDEnemyType.b011;
        strToET["b012"] = HSDEnemyType.b012;
        strToET["b013"] = HSDEnemyType.b013;
        strToET["b014"] = HSDEnemyType.b014;
        strToET["b015"] = HSDEnemyType.b015;

        strToET["b016"] = HSDEnemyType.b016;
        strToET["b017"] = HSDEnemyType.b017;
        strToET["b018"] = HSDEnemyType.b018;
        strToET["b019"] = HSDEnemyType.b019;
        strToET["b020"] = HSDEnemyType.b020;

        strToET["b021"] = HSDEnemyType.b021;
        strToET["b022"] = HSDEnemyType.b022;
        strToET["b023"] = HSDEnemyType.b023;
        strToET["b024"] = HSDEnemyType.b024;


        // -------------
        foreach (var kv in strToET)
        {
            // The path is built from the code string itself, for example key "e030" gives
            // PrefabsInDungeon/e030.
            etToPath[kv.Value] = String.Format("PrefabsInDungeon/{0}", kv.Key);
        }
    }

    public static int ToInt32(this HSDEnemyType et)
    {
        // Returns the enum's underlying integer, whatever numbers HSDEnemyType assigns.
        return (int)et;
    }

    public static HSDEnemyType ToHSDEnemyType(this String ssax) 
    {
        // Unknown codes, including other casing such as "E001", return e001 instead of failing; a
        // null argument makes ContainsKey throw ArgumentNullException.
        if (!strToET.ContainsKey (ssax))
        {
            return HSDEnemyType.e001;
        }
        return strToET [ssax];
    }

    public static string ToPrefabPathString (this HSDEnemyType et)
    {
        // Types with no code entry fall back to the e001 prefab path, in line with the fallback of
        // ToHSDEnemyType.
        if (!etToPath.ContainsKey (et))
        {
            return "PrefabsInDungeon/e001";
        }
        return etToPath [et];
    }
}
