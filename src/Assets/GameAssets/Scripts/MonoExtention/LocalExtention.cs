/*
 * String helpers: join values by their ToString text, and append one string to an array.
 */
using UnityEngine;
using System;
using System.Linq;

#region 2차 확장 : System.String
public static class StringExt
{
    public static string Join(string sep, params object[] vals)
    {
        return string.Join(sep, vals.Map(e=>e.ToString()));
    }

    /// <summary>
    /// Returns a new array and leaves the input unchanged: ["a","b"] with "c" gives ["a","b","c"].
    /// </summary>
    public static string[] JoinToArray(this string[] array, string str)
    {
        var res = new string[array.Length + 1];
        Array.Copy(array, res, array.Length);
        res[res.Length - 1] = str;

        return res;
    }
}
#endregion
