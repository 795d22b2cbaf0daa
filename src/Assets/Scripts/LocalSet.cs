/*
 * Dictionary that hands out increasing int keys from 1 for registered values.
 */
using System.Collections.Generic;

public class LocalSet<V> : Dictionary<int, V>
{
  int currentNo;
  public LocalSet() { currentNo = 1; }
  public int Register(V val)
  {
    int result;
    result = currentNo;
    Add(currentNo, val);
    currentNo++;
    return result;
  }
}
