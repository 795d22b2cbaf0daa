/*
 * Keeps five selection cells in a circular linked ring, spaced GRID_SIZE apart from -384 to 384.
 * allOffset shifts every cell. ProcessOverflow moves cells that drift more than 2.5 grids from
 * zero to the opposite end, giving them the next data Index, and OnCellChanged reports refreshed
 * cells. Index is a data position, while GOIndex stays the fixed object slot 0 to 4.
 */
using UnityEngine;

public class DungeonSelectLoopNumbers
{
	private const float GRID_SIZE = 192f;

	public System.Action<LoopEntry> OnCellChanged = (LoopEntry l)=>{};

    private LoopEntry LeftMost;
    private LoopEntry RightMost;
    public LoopEntry[] entries;
	public float allOffset;

	public DungeonSelectLoopNumbers()
    {
        LeftMost = new LoopEntry();
        LeftMost.Index = 0;
        LeftMost.GOIndex = 0;

        var A = LeftMost.CreateNext();
        var B = A.CreateNext();
        var C = B.CreateNext();
        RightMost = C.CreateNext();
        // Closing the ring lets LeftMost and RightMost keep advancing through Prev and Next.
        RightMost.Next = LeftMost;
        LeftMost.Prev = RightMost;

        entries = new LoopEntry[] { LeftMost, A, B, C, RightMost };

        LeftMost.Value = -GRID_SIZE * 2;
        A.Value = -GRID_SIZE * 1;
        B.Value = 0;
        C.Value = GRID_SIZE * 1;
        RightMost.Value = GRID_SIZE * 2;
    }

	public int SearchGOIndexFromId(int did)
	{
		foreach (var e in entries) {
			// Index is zero-based while did is one-based, so did 5 matches Index 4; -1 means no
			// cell holds it.
			if (e.Index == did - 1) {
				return e.GOIndex;
			}
		}
		return -1;
	}

    public LoopEntry GetEntry(int i)
    {
        return entries[i];
    }
    
    public void OnCellInit(LoopEntry le)
    {
        OnCellChanged(le);
    }

	public void SetInitialPosition(int centerId)
	{
		LeftMost.Index = centerId - 2;

		LeftMost.Next.Index = centerId - 1;

		LeftMost.Next.Next.Index = centerId;

		LeftMost.Next.Next.Next.Index = centerId + 1;

		LeftMost.Next.Next.Next.Next.Index = centerId + 2;
	}

    public void CallInitChanged()
    {
        foreach (var e in entries) OnCellInit(e);
    }

    public void SetNumber(int i, float f)
    {
        entries[i].Value = f;
    }

    public float GetNumber(int i)
    {
        return entries[i].Value + allOffset;
    }

    public void ProcessOverflow(bool refresh)
    {
        for (; ; )
        {
            var right = RightMost.Value + allOffset;
            if (right <= 0) break;

            var l = right;
            // Example: allOffset 100 puts the right cell at 484, which is over 480. It moves to
            // LeftMost.Value minus 192 (-576, shown at -476) with an Index one lower, and both
            // ends rotate. The loop repeats until neither end is past the limit.
            if (!(l > GRID_SIZE * 2.5f)) break;

            RightMost.Value = LeftMost.Value - GRID_SIZE * 1;
			RightMost.Index = LeftMost.Index - 1;
            if(refresh) OnCellInit(RightMost);
            
            LeftMost = LeftMost.Prev;
            RightMost = RightMost.Prev;
        }

        for (; ; )
        {
            var left = LeftMost.Value + allOffset;
            if (left >= 0) break;

            var l = -left;
            if (!(l > GRID_SIZE * 2.5f)) break;

            LeftMost.Value = RightMost.Value + GRID_SIZE * 1;
			LeftMost.Index = RightMost.Index + 1;
            if(refresh) OnCellInit(LeftMost);
            
            LeftMost = LeftMost.Next;
            RightMost = RightMost.Next;
        }
    }
}

public class LoopEntry
{
    public int GOIndex;
    public int Index;
    public float Value;
    public LoopEntry Next;
    public LoopEntry Prev;

    public LoopEntry()
    {

    }

    public LoopEntry CreateNext()
    {
        var ret = new LoopEntry();
        this.Next = ret;
        ret.Prev = this;
        ret.Index = this.Index + 1;
        ret.GOIndex = this.GOIndex + 1;
        return ret;
    }
}
