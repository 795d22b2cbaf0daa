/*
 * Merges two tuple lists by key. Each element of src is replaced by the first op1 tuple with an
 * equal Item1, and is otherwise kept. The result therefore has src's length and order, and op1
 * entries whose key is not in src are dropped.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class TupleExt
{
    public static List<UniRx.Tuple<X, Y>> Merge<X,Y>(this List<UniRx.Tuple<X , Y>> src, List<UniRx.Tuple<X, Y>> op1)
        where X : System.IComparable
        where Y : System.IComparable
    {
        return  src.Aggregate(new List<UniRx.Tuple<X, Y>>(),
            (res, el) =>
            {
                foreach (var sec in op1)
                {
                    // With src [(1,a),(2,b)] and op1 [(2,c),(3,d)], the result is [(1,a),(2,c)].
                    if (el.Item1.Equals(sec.Item1))
                    {
                        res.Add(sec);
                        return res;
                    }
                }

                res.Add(el);
                return res;
            });
    }
}
