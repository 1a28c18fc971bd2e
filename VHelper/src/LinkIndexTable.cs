/// <summary>
/// LinkIndexTable holds four integer arrays: row offsets, column offsets, slots and Index. The
/// constructor creates each with 16 elements. The getters return the arrays themselves, only code
/// in the same assembly can replace them, and the class derives from ResettableBase.
/// </summary>
public sealed class LinkIndexTable : ResettableBase
{
    private int[] rowOffsets;

    private int[] columnOffsets;

    private int[] slots;

    public LinkIndexTable()
    {
        SetRowOffsets(new int[16]);
        SetColumnOffsets(new int[16]);
        SetSlots(new int[16]);
        Index = new int[16];
    }

    public int[] GetRowOffsets()
    {
        return rowOffsets;
    }

    internal void SetRowOffsets(int[] value)
    {
        rowOffsets = value;
    }

    public int[] GetColumnOffsets()
    {
        return columnOffsets;
    }

    internal void SetColumnOffsets(int[] value)
    {
        columnOffsets = value;
    }

    public int[] GetSlots()
    {
        return slots;
    }

    internal void SetSlots(int[] value)
    {
        slots = value;
    }

    public int[] Index { get; internal set; }
}
