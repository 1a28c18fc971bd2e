/*
 * Keeps a 16-entry count array, sixteen rows of sixteen flags and a running highest value.
 */
using System.Collections.Generic;

public sealed class SlotTable : ResettableBase
{
    private int highest;
    private int[] counts;
    private List<bool[]> flagRows;

    public SlotTable()
    {
        SetCounts(new int[16]);
        SetFlagRows(new List<bool[]>());
        for (int i = 0; i < 16; i++)
        {
            GetFlagRows().Add(new bool[16]);
        }
        highest = 0;
    }

    /// <summary>
    /// Returns the live array, so callers update the counts in place.
    /// </summary>
    public int[] GetCounts()
    {
        return counts;
    }

    internal void SetCounts(int[] value)
    {
        counts = value;
    }

    public List<bool[]> GetFlagRows()
    {
        return flagRows;
    }

    internal void SetFlagRows(List<bool[]> value)
    {
        flagRows = value;
    }

    /// <summary>
    /// Only ever raises the stored value, so it keeps the maximum seen; because it starts at 0,
    /// negative inputs never register.
    /// </summary>
    public void RaiseHighest(int value)
    {
        if (value > highest)
        {
            highest = value;
        }
    }

    public int GetHighest()
    {
        return highest;
    }

    /// <summary>
    /// Removes the flag rows themselves rather than clearing their flags, leaving an empty list;
    /// the counts and the highest value are not reset.
    /// </summary>
    internal override void Reset()
    {
        GetFlagRows().Clear();
    }
}
