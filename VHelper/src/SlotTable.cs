/*
 * Keeps (beside the slot arrays of SlotTable.SlotArrays.cs) sixteen rows of sixteen flags and a running highest value.
 */
using System.Collections.Generic;

public sealed partial class SlotTable : ResettableBase
{
    private int highest;
    private List<bool[]> flagRows;

    /// <summary>
    /// Called from the constructor: sixteen rows of sixteen flags.
    /// </summary>
    private void InitFlagRows()
    {
        SetFlagRows(new List<bool[]>());
        for (int i = 0; i < 16; i++)
        {
            GetFlagRows().Add(new bool[16]);
        }
        highest = 0;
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
