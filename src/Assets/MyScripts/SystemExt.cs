/*
 * Collects extension methods used across the project. They cover lenient string-to-number parsing
 * and digit splitting, and turn comma- and colon-separated definitions into arrays, lists, tuples
 * and weighted random picks. Small null-tolerant helpers for arrays, lists and dictionaries round
 * it out. The definition parsers call SplitToIntArray or SplitToIntList on each comma-separated
 * piece, and the weighted pickers draw through RandomChoose or LocalRandom. Many helpers return a
 * fallback on null or unparsable input, but the plain Parse-based ones throw.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using UniRx;

public static class SystemExt
{
    /// <summary>
    /// Only ASCII '0' to '9' count; other Unicode digits return false.
    /// </summary>
    public static bool IsNumeric(this char c)
    {
        switch(c)
        {
            case '1':case '2':case '3':case '4':case '5':
            case '6':case '7':case '8':case '9':case '0':
                return true;
            default:
                return false;
        }
    }

    public static char CharAtRev(this string s, int rev)
    {
        // Counts from the end: rev 0 is the last character, and a rev outside the string throws.
        return s[s.Length - 1 - rev];
    }

    public static int ToInt32(this string str){
        // Parses as a double and then truncates toward zero, so "3.9" gives 3 and "-3.9" gives -3;
        // unparsable text throws.
        return (int)double.Parse(str);
    }

    /// <summary>
    /// Returns the longest trailing run that int.TryParse accepts, growing one character at a time
    /// from the end, e.g. "ab123" tries "3", "23", "123", then fails on "b123" and returns 123; an
    /// empty string or "abc" gives defVal.
    /// </summary>
    public static int ToInt32ForcedR(this string str, int defVal){
      int pos = str.Length - 1;
      int parsed = 0;
      int result = defVal;
      for(; pos >= 0; --pos){
        if(!int.TryParse(str.Substring(pos), out parsed)){
          return result;
        }
        result = parsed;
      }
      return result;
    }
    
    public static int ToInt32Or(this string str, int defVal){
        int result = 0;
        if(int.TryParse(str, out result)){
            return result;
        }
        return defVal;
    }


    public static long ToLong(this string str)
    {
        return long.Parse(str);
    }

    public static long ToLongOr(this string str, long l)
    {
        long result = 0L;
        if(long.TryParse(str, out result))
        {
            return result;
        }
        return l;
    }

    public static DateTime CreateDateTime(this long unixEpoch)
    {
        return UnixEpochTimeLogic.CreateDateTime(unixEpoch);
    }

    public static float ToFlaotOr(this string str, float defVal)
    {
        float result = 0.0f;
        if (float.TryParse(str, out result))
        {
            return result;
        }
        return defVal;
    }

    /// <summary>
    /// Fills from the right with the lowest digits and pads with zeros; higher digits that do not
    /// fit are dropped, e.g. 1234 with 3 gives [2,3,4] and 5 with 3 gives [0,0,5].
    /// </summary>
    public static int[] SplitToDigit(this int val, int digits)
    {
        int x = val;
        int[] dig = new int[digits];
        for(int i=0; i<digits; ++i)
        {
            dig[digits - i - 1] = x % 10;
            x /= 10;
        }
        return dig;
    }

    /// <summary>
    /// Like SplitToDigit, but it marks positions above the highest digit with -1 instead of 0, e.g.
    /// 42 with 4 gives [-1,-1,4,2]. The lowest digit is always written, so 0 gives [-1,...,-1,0].
    /// </summary>
    public static int[] SplitToTrimmedDigit(this int val, int digits)
    {
        int x = val;
        int[] dig = new int[digits];
        bool trail = false;
        for(int i=0; i<digits; ++i)
        {
            if(trail)
            {
                dig[digits - i - 1] = -1;
            }else{
                dig[digits - i - 1] = x % 10;
            }
            x /= 10;

            if(!trail && x == 0)
            {
                trail = true;
            }
        }
        return dig;
    }

    public static float ToSingle(this string str){
        return float.Parse(str);
    }

    public static float ToSingle(this string str, float ifError){
        float result = 0f;
        if(float.TryParse(str, out result)){
            return result;
        }
        return ifError;
    }

    /// <summary>
    /// Each piece is parsed on its own and a failed piece stays 0, so "1,x,3" gives [1,0,3] and the
    /// length always equals the piece count.
    /// </summary>
    public static int[] SplitToIntArray(this string source, params char[] c) {
      if(string.IsNullOrEmpty(source))
      {
        return new int[0];
      }
      var s = source.Split(c);
      var r = new int[s.Length];
      for(var i=0; i<s.Length; i+=1){
        int.TryParse(s[i].Trim(), out r[i]);
      }
      return r;
    }

    public static float[] SplitToFloatArray(this string source, params char[] c)
    {
        if (string.IsNullOrEmpty(source))
        {
            return new float[0];
        }
        var s = source.Split(c);
        var r = new float[s.Length];
        for (var i = 0; i < s.Length; i += 1)
        {
            float.TryParse(s[i].Trim(), out r[i]);
        }
        return r;
    }

    /// <summary>
    /// Unlike SplitToIntArray, unparsable pieces are left out, so "1,x,3" gives [1,3], and both
    /// null and an empty string give an empty list.
    /// </summary>
    public static List<int> SplitToIntList(this string source, params char[] c) {
      if(source == null){
        return new List<int>();
      }
      var s = source.Split(c);
      var l = new List<int>();
      for(var i=0; i<s.Length; i+=1){
        int val = 0;
        if(int.TryParse(s[i].Trim(), out val)){
          l.Add(val);
        }
      }
      return l;
    }

    /// <summary>
    /// Reads "value:weight" pairs, e.g. "5:1,7:3" picks 5 about a quarter of the time and 7 the
    /// rest. Pieces with fewer than two numbers are skipped, and -1 comes back when nothing could
    /// be registered.
    /// </summary>
    public static int ChooseOneFromWeightedDef(this string source)
    {
        var ary = source.Split(',');
        var rand = new RandomChoose<int>(-1);
        foreach(var a in ary)
        {
            var nums = a.SplitToIntArray(':');
            if(nums.Length < 2)
            {
                continue;
            }
            rand.RegisterChoice(nums[0], nums[1]);
        }
        return rand.Draw();
    }

    /// <summary>
    /// Reads "a:b:chance" triples and keeps the pair (a, b) when LocalRandom's Next(1024) comes out
    /// below chance. Each piece is tested on its own, so any number of pairs, including none, can
    /// come back. Each piece must yield at least three integers, or the indexing throws.
    /// </summary>
    public static List<UniRx.Tuple<int, int>> ChooseAnyFromLeveledWeightedDef(this string source)
    {
        var lst = new List<UniRx.Tuple<int, int>>();
        if (string.IsNullOrEmpty(source))
        {
            return lst;
        }
        var ary = source.Split(',');
        foreach (var a in ary)
        {
            var nums = a.SplitToIntList(':');
            if (LocalRandom.Instance.Next(1024) < nums[2])
            {
                lst.Add(UniRx.Tuple.Create(nums[0], nums[1]));
            }
        }
        return lst;
    }

    /// <summary>
    /// Each piece must yield at least two integers, e.g. "1:2,3:4" gives (1,2) and (3,4).
    /// </summary>
    public static List<UniRx.Tuple<int, int>> SplitToIntTuple(this string source)
    {
        var lst = new List<UniRx.Tuple<int, int>>();
        if (string.IsNullOrEmpty(source))
        {
            return lst;
        }
        var ary = source.Split(',');
        foreach (var a in ary)
        {
            var nums = a.SplitToIntList(':');
            lst.Add(UniRx.Tuple.Create(nums[0], nums[1]));
        }
        return lst;
    }
    
    public static string CharAtSafety(this string source, int pos)
    {
        if(pos < 0 || pos >= source.Length)
        {
            return string.Empty;
        }
        return source[pos].ToString();
    }

    /// <summary>
    /// Reads consecutive digit characters from pos and stops at the first non-digit, e.g. "ab12c"
    /// at 2 gives result 12, parsed 2 and true; it returns false when no digit was read, including
    /// pos at or past the end.
    /// </summary>
    public static bool TryParsePartAsInt(this string source, int pos, out int result, out int parsed )
    {
        result = 0;
        parsed = 0;
        for (int i = pos; i < source.Length; ++i)
        {
            int num = 0;
            if(!int.TryParse(source.CharAtSafety(i), out num))
            {
                return parsed != 0;
            }
            result *= 10;
            result += num;
            ++parsed;
        }
        return parsed != 0;
    }

    public static int ParseSubString(this string source, int pos)
    {
        return source.Substring(pos).ToInt32();
    }

    public static int[] ParseSubStringAsArray(this string source, int pos, params char[] sep)
    {
        return source.Substring(pos).SplitToIntArray(sep);
    }

    /// <summary>
    /// Encodes the string as UTF-8, hashes it with SHA-256 and writes each of the 32 bytes as two
    /// lowercase hex digits, giving 64 characters.
    /// </summary>
    public static string GetSHA256Hash(this string str)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(str);
        var sha256 = new SHA256CryptoServiceProvider();

        var data = sha256.ComputeHash(bytes);

        var result = new StringBuilder();
        for (int i = 0; i < data.Length; i++)
        {
            result.AppendFormat("{0:x2}", data[i]);
        }
        return result.ToString();
    }
    
    /// <summary>
    /// Returns null for a missing key instead of throwing, so a stored null value looks the same as
    /// a missing key.
    /// </summary>
    public static V Get<K, V>(this Dictionary<K, V> dic, K key)
        where V:class
    {
        if(!dic.ContainsKey(key))
        {
            return null;
        }
        return dic[key];
    }
    
    public static bool MatchForAll<K, V>(
        this ICollection<KeyValuePair<K, V>> dic, 
        Func<V, bool> cond
    ){
        return dic.MatchForAll(cond, true);
    }
    
    /// <summary>
    /// Every value must pass cond; an empty collection returns ifEmpty instead, which the
    /// two-argument overload sets to true.
    /// </summary>
    public static bool MatchForAll<K, V>(
        this ICollection<KeyValuePair<K, V>> dic,
        Func<V, bool> cond,
        bool ifEmpty
    ){
        if (dic.Count == 0)
        {
            return ifEmpty;
        }
        foreach (var elm in dic)
        {
            if (!cond(elm.Value))
            {
                return false;
            }
        }
        return true;
    }
    
    public static bool MatchForAllForBoolValues<K>(this ICollection<KeyValuePair<K, bool>> dic)
    {
        return dic.MatchForAll((bool v)=>{ return v;});
    }

    public static bool MatchForAllForBoolValues<K>(this ICollection<KeyValuePair<K, bool>> dic, bool ifEmpty)
    {
        return dic.MatchForAll((bool v) => { return v; }, ifEmpty);
    }
    
    /// <summary>
    /// Uses the dictionary as a set: the key maps to a placeholder 1, and an existing key is simply
    /// overwritten, so duplicates never throw.
    /// </summary>
    public static void Add(this IDictionary<string, object> dic, string key)
    {
        dic[key] = 1;
    }

    /// <summary>
    /// Same effect as Add above, since that already overwrites any existing entry.
    /// </summary>
    public static void AddIfNotExists(this IDictionary<string, object> dic, string key)
    {
        dic.Add(key);
    }

    public static bool Contains(this IDictionary<string, object> dic, string key)
    {
        if(dic == null){
            return false;
        }
        return dic.ContainsKey(key);
    }

    /// <summary>
    /// Elements must be non-null, because Equals is called on each one.
    /// </summary>
    public static bool Contains(this System.Array a, object k)
    {
        foreach(var v in a)
        {
            if(v.Equals(k))
            {
                return true;
            }
        }
        return false;
    }

    public static int CountsSafety<T>(this T[] list)
    {
        if(list == null)
        {
            return 0;
        }
        return list.Length;
    }
    
    public static T ChooseOne<T>(this T[] list)
    {
        if(list == null || list.Length == 0)
        {
            return default(T);
        }
        return list[LocalRandom.Instance.Next(list.Length)];
    }
    
    public static T ChooseOne<T>(this List<T> list)
    {
        if(list == null || list.Count == 0)
        {
            return default(T);
        }
        return list[LocalRandom.Instance.Next(list.Count)];
    }
    
    /// <summary>
    /// Removes the picked element, so repeated calls draw without replacement until the list is
    /// empty; after that they return default(T).
    /// </summary>
    public static T ChooseAndRemoveOne<T>(this List<T> list){
      if(list == null || list.Count == 0)
      {
        return default(T);
      }
      var index = LocalRandom.Instance.Next(list.Count);
      var result = list[index];
      list.RemoveAt(index);
      return result;
    }

    /// <summary>
    /// Returns true only when e was actually added; List.Contains compares with Equals.
    /// </summary>
    public static bool AddIfNotExists<T>(this List<T> list, T e)
    {
        if(list == null)
        {
            return false;
        }
        if(list.Contains(e))
        {
            return false;
        }
        list.Add(e);
        return true;
    }
    
    public static string ToCSVString<T>(this List<T> list)
    {
        if(list == null)
        {
            return string.Empty;
        }
        // e.g. [1,2,3] gives "1,2,3"; with no indexes, Map converts every element.
        return string.Join(",", list.Map(e => e.ToString()));
    }
    
    public static string ToCSVStringEqchDoubleQuoted<T>(this List<T> list)
    {
        if(list == null)
        {
            return string.Empty;
        }
        // e.g. items a and b give "a","b", each wrapped in double quotes.
        return string.Join(",", list.Map(e => string.Format("\"{0}\"", e.ToString())));
    }
    
    public static string ToCSVString<T>(this T[] list)
    {
        if(list == null)
        {
            return string.Empty;
        }
        return string.Join(",", list.Map(e => e.ToString()));
    }
    
    /// <summary>
    /// Only indexes at or past the end fall back to ifNotExists.
    /// </summary>
    public static T GetSafety<T>(this T[] list, int idx, T ifNotExists)
    {
        if(list == null)
        {
            return ifNotExists;
        }
        if(list.Length <= idx)
        {
            return ifNotExists;
        }
        return list[idx];
    }
    
    public static T GetSafety<T>(this List<T> list, int idx, T ifNotExists)
    {
        if(list == null)
        {
            return ifNotExists;
        }
        if(list.Count <= idx)
        {
            return ifNotExists;
        }
        return list[idx];
    }
    
    /// <summary>
    /// With no indexes every element is mapped in order; otherwise only the listed positions are,
    /// in the given order, e.g. indexes 2,0 give [f(list[2]), f(list[0])].
    /// </summary>
    public static T[] Map<T, U>(this U[] list, Func<U, T> mapProc, params int[] indexes) 
    {
        if(indexes == null || indexes.Length == 0)
        {
            var result = new T[list.Length];
            for(int i=0; i<result.Length; ++i)
            {
                result[i] = mapProc(list[i]);
            }
            return result;
        }
        var rsPrt = new T[indexes.Length];
        for(int i=0; i<indexes.Length; ++i)
        {
            rsPrt[i] = mapProc(list[indexes[i]]);
        }
        return rsPrt;
    }
    
    public static T[] Map<T, U>(this List<U> list, Func<U, T> mapProc, params int[] indexes) 
    {
        if(indexes == null || indexes.Length == 0)
        {
            var result = new T[list.Count];
            for(int i=0; i<result.Length; ++i)
            {
                result[i] = mapProc(list[i]);
            }
            return result;
        }
        var rsPrt = new T[indexes.Length];
        for(int i=0; i<indexes.Length; ++i)
        {
            rsPrt[i] = mapProc(list[indexes[i]]);
        }
        return rsPrt;
    }
    
    public static T[] MapExceptNull<T, U>(this U[] list, Func<U, T> mapProc, params int[] indexes)
    {
        if(indexes == null || indexes.Length == 0)
        {
            var result = new T[list.Length];
            for(int i=0; i<result.Length; ++i)
            {
                result[i] = mapProc(list[i]);
            }
            return result;
        }
        var rsPrt = new T[indexes.Length];
        for(int i=0; i<indexes.Length; ++i)
        {
            rsPrt[i] = mapProc(list[indexes[i]]);
        }
        return rsPrt;
    }
    
    public static void ForEach<T>(this T[] array, Action<T> each)
    {
        if (array == null)
        {
            return;
        }
        foreach (var elm in array)
        {
            each(elm);
        }
    }

    /// <summary>
    /// Skips null elements, and does nothing for a null array because ForEach returns early.
    /// </summary>
    public static void ForEachExceptNull<T>(this T[] source, Action<T> act)
    {
        ForEach(source, a => {
            if (a == null)
            {
                return;
            }
            act(a);
        });
    }

    /// <summary>
    /// Returns a new array even when added is null, so the result can be changed without touching
    /// source; a null source gives null.
    /// </summary>
    public static T[] CreateMerged<T>(this T[] source, T[] added)
    {
        if(source == null)
        {
            return null;
        }
        if(added == null)
        {
            var ret = new T[source.Length];
            Array.Copy(source, ret, source.Length);
            return ret;
        }
        int allc = source.Length + added.Length;
        T[] tmp = new T[allc];
        Array.Copy(source, tmp, source.Length);
        Array.Copy(added, 0, tmp, source.Length, added.Length);
        return tmp;
    }
    
    /// <summary>
    /// Copies all but the first element into a new array; null or empty input is returned as the
    /// same reference.
    /// </summary>
    public static T[] ChopTop<T>(this T[] list)
    {
        if(list == null || list.Length == 0)
        {
            return list;
        }
        T[] ret = new T[list.Length - 1];
        Array.Copy(list, 1, ret, 0, ret.Length);
        return ret;
    }
}
