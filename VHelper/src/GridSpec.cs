/// <summary>
/// Immutable grid description: a column count, a row count and a cell width and height, all fixed
/// at construction and read back through getters.
/// </summary>
internal sealed class GridSpec
{
    private readonly int columns;

    private readonly int rows;

    private readonly double cellWidth;

    private readonly double cellHeight;

    /// <summary>
    /// Values are stored as given, so zero or negative counts and sizes are accepted.
    /// </summary>
    public GridSpec(int columns, int rows, double cellWidth, double cellHeight)
    {
        this.columns = columns;
        this.rows = rows;
        this.cellWidth = cellWidth;
        this.cellHeight = cellHeight;
    }

    public int GetColumns()
    {
        return columns;
    }

    public int GetRows()
    {
        return rows;
    }

    public double GetCellWidth()
    {
        return cellWidth;
    }

    public double GetCellHeight()
    {
        return cellHeight;
    }
}
