using System.Collections.Generic;

public static class ListExt
{
    /// <summary>
    /// list にあって other に無い要素（null を除く）を、値 true の辞書にして返す。
    /// 例: 次のページのアイコンのうち、今のページで読んでいないもの。
    /// </summary>
    public static Dictionary<T, bool> Subtract<T>(this List<T> list, List<T> other)
    {
        var diff = new Dictionary<T, bool>();
        if (list == null)
        {
            return diff;
        }
        foreach (var e in list)
        {
            if (e == null)
            {
                continue;
            }
            if (other != null && other.Contains(e))
            {
                continue;
            }
            diff[e] = true;
        }
        return diff;
    }
}
