/*
 * Plain holder of three treasure counters, with no behaviour.
 */
using UnityEngine;

public class GotTreasureEntries
{
    public int TreasuresNormal;
    public int TreasuresRare;
    public int TreasuresVeryRare;
}
