/*
 * Holds a list of change records with a column index, a row index, a title and a subtitle, all
 * fixed at construction.
 */
using System.Collections.Generic;

public sealed class ReportSection2
{
    private readonly List<NetworkChangeRecord> items;
    private readonly int columnIndex;
    private readonly int rowIndex;
    private readonly string title;
    private readonly string subtitle;

    public ReportSection2(List<NetworkChangeRecord> items, int columnIndex, int rowIndex, string title, string subtitle)
    {
        // The list is stored by reference, so later changes the caller makes show through
        // GetItems, and the list may be null.
        this.items = items;
        this.columnIndex = columnIndex;
        this.rowIndex = rowIndex;
        // A null title or subtitle becomes an empty string, so those getters never return null.
        this.title = title ?? string.Empty;
        this.subtitle = subtitle ?? string.Empty;
    }

    public List<NetworkChangeRecord> GetItems()
    {
        return items;
    }

    public int GetColumnIndex()
    {
        return columnIndex;
    }

    public int GetRowIndex()
    {
        return rowIndex;
    }

    public string GetTitle()
    {
        return title;
    }

    public string GetSubtitle()
    {
        return subtitle;
    }
}
