/*
 * Small helpers on collections and strings. One replaces an element at one end of a Queue or
 * Stack. The string tests return false instead of throwing when either string is null.
 */
using System.Collections.Generic;

public static class CSExt
{
    /// <summary>
    /// For a queue this drops the oldest element and adds ent at the back: [a, b] becomes [b, ent].
    /// An empty queue just gets ent.
    /// </summary>
    public static void ReplaceTop<T>(this Queue<T> q, T ent)
    {
        if(q.Count > 0)
        {
            q.Dequeue();
        }
        q.Enqueue(ent);
    }

    public static void ReplaceTop<T>(this Stack<T> q, T ent)
    {
        if(q.Count > 0)
        {
            q.Pop();
        }
        q.Push(ent);
    }

    public static bool ContainsSafety(this string s1, string s2)
    {
        if(s1 == null) return false;
        if(s2 == null) return false;

        return s1.Contains(s2);
    }

    public static bool StartWithSafety(this string s1, string s2)
    {
        if(s1 == null) return false;
        if(s2 == null) return false;

        return s1.StartsWith(s2);
    }

    /// <summary>
    /// r is 0 whenever this returns false, including for null.
    /// </summary>
    public static bool IsNumeric(this string s, out int r)
    {
        r = 0;

        if(s == null) return false;

        return int.TryParse(s, out r);
    }
}
