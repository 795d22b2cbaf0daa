using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UniRx;

public static class TupleExt
{
    public static List<Tuple<X, Y>> Merge<X,Y>(this List<Tuple<X , Y>> src, List<Tuple<X, Y>> op1)
        where X : System.IComparable
        where Y : System.IComparable
    {
        return  src.Aggregate(new List<Tuple<X, Y>>(),
            (res, el) =>
            {
                foreach (var sec in op1)
                {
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
