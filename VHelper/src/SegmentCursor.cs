/// <summary>
/// Holds four independent integer indexes for row, column, layer and slot. They start at 0, and the
/// setters store any value, including negative ones, without checks or links to the other indexes.
/// </summary>
public sealed class SegmentCursor
{
    private int rowIndex;
    private int columnIndex;
    private int layerIndex;
    private int slotIndex;

    public int GetRowIndex()
    {
        return rowIndex;
    }

    public void SetRowIndex(int value)
    {
        rowIndex = value;
    }

    public int GetColumnIndex()
    {
        return columnIndex;
    }

    public void SetColumnIndex(int value)
    {
        columnIndex = value;
    }

    public int GetLayerIndex()
    {
        return layerIndex;
    }

    public void SetLayerIndex(int value)
    {
        layerIndex = value;
    }

    public int GetSlotIndex()
    {
        return slotIndex;
    }

    public void SetSlotIndex(int value)
    {
        slotIndex = value;
    }
}
