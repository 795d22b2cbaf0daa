/*
 * Stores a table of string cells as a serializable asset. Read rebuilds SourceLines, turning each
 * inner list into one SOLine.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class SOTable : ScriptableObject
{
    public List<SOLine> SourceLines;

    public void Read(List<List<string>> list)
    {
        // Replaces any earlier lines rather than appending to them.
        SourceLines = new List<SOLine>();
        foreach (var line in list)
        {
            var add = new SOLine();
            // The inner list is stored by reference, so later changes to it show through.
            add.SourceCells = line;
            SourceLines.Add(add);
        }
    }
}

[Serializable]
public class SOLine
{
    public List<string> SourceCells;
}
