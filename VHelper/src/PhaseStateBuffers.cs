/*
 * Holds per-phase state as two lists of 16-flag rows and three int arrays of eight slots, all
 * created together in the constructor. Callers read and change the buffers in place through the
 * getters, because the setters are internal. ClearFlagRows, an override from ResettableBase,
 * empties only the two row lists and leaves the arrays as they are.
 */
using System.Collections.Generic;
using System.Diagnostics;

public sealed class PhaseStateBuffers : ResettableBase
{
    /// <summary>
    /// The loop runs once per slot of indexesB. Both row lists get eight rows of 16 false flags,
    /// every indexesB entry starts at 1, and indexesA and indexesC stay at 0.
    /// </summary>
    public PhaseStateBuffers()
    {
        this.SetFlagRowsA(new List<bool[]>());
        this.SetFlagRowsB(new List<bool[]>());
        this.SetIndexesA(new int[8]);
        this.SetIndexesB(new int[8]);
        this.SetIndexesC(new int[8]);
        int num = 0;
        // The loop bound is taken from indexesB, so that array must be set before this loop.
        while (num < this.GetIndexesB().Length)
        {
            this.GetFlagRowsA().Add(new bool[16]);
            this.GetFlagRowsB().Add(new bool[16]);
            this.GetIndexesB()[num] = 1;
            num++;
        }
    }

    public List<bool[]> GetFlagRowsA()
    {
        return this.flagRowsA;
    }

    internal void SetFlagRowsA(List<bool[]> value)
    {
        this.flagRowsA = value;
    }

    public List<bool[]> GetFlagRowsB()
    {
        return this.flagRowsB;
    }

    internal void SetFlagRowsB(List<bool[]> value)
    {
        this.flagRowsB = value;
    }

    public int[] GetIndexesA()
    {
        return this.indexesA;
    }

    internal void SetIndexesA(int[] value)
    {
        this.indexesA = value;
    }

    public int[] GetIndexesB()
    {
        return this.indexesB;
    }

    internal void SetIndexesB(int[] value)
    {
        this.indexesB = value;
    }

    public int[] GetIndexesC()
    {
        return this.indexesC;
    }

    internal void SetIndexesC(int[] value)
    {
        this.indexesC = value;
    }

    /// <summary>
    /// Clear removes the rows themselves. Afterwards GetFlagRowsA().Count is 0, and indexing any
    /// row throws until new rows are added.
    /// </summary>
    internal override void ClearFlagRows()
    {
        this.GetFlagRowsA().Clear();
        this.GetFlagRowsB().Clear();
    }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<bool[]> flagRowsA;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private List<bool[]> flagRowsB;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] indexesA;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] indexesB;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int[] indexesC;
}
