/*
 * Picks one entry at random, with probability proportional to its integer weight. Entries and
 * weights sit in parallel lists alongside a running total. A draw takes a number in [0, total) and
 * walks the lists, subtracting each weight until the number falls inside one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomChoose<T>
{
    private List<T> entries;
    private List<int> weights;
    private T defaultEntry;
    public int currentMax;

    public RandomChoose(T def)
    {
        entries = new List<T>();
        weights = new List<int>();
        defaultEntry = def;
        currentMax = 0;
    }

    public static int Draw(List<int> weights)
    {
        return Draw(weights.ToArray());
    }
    public static int Draw(params int[] weights)
    {
        var rC = new RandomChoose<int>(0);
        int max = 0;
        for(int i=0; i<weights.Length; ++i)
        {
            var w = weights[i];
            rC.RegisterChoice(i, w);
            max += w;
        }
        // e.g. weights 2,0,3 give max 5 and index 1 is never registered; a roll of 2 passes index
        // 0 (2-2=0) and lands on index 2.
        return rC.Draw(UnityEngine.Random.Range(0, max));
    }

    public void RegisterChoice(T entry, int weight)
    {
        // Zero or negative weights are dropped, so they are never picked and do not change
        // currentMax.
        if(weight <= 0) return;
        entries.Add(entry);
        weights.Add(weight);
        currentMax += weight;
    }

    public T Draw()
    {
        return this.Draw(UnityEngine.Random.Range(0, currentMax));
    }

    public T Draw(int num)
    {
        for(int i=0; i<entries.Count; ++i)
        {
            if(num < weights[i])
            {
                return entries[i];
            }else{
                num -= weights[i];
            }
        }
        // Reached when num is at or past the total, e.g. when nothing was registered.
        return defaultEntry;
    }
}
