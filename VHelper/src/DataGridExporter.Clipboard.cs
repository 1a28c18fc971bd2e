/*
 * Copies a grid's rows to the clipboard as tab text (ToTabText, the clipboard form of the two text
 * builders): the selected rows in grid order, or every row. The callers read the returned count:
 * negative when the clipboard could not be set, zero when there was nothing to copy, otherwise the
 * number of rows copied.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

internal static partial class DataGridExporter
{
    internal static int CopyToClipboard(DataGrid grid, bool selectedOnly)
    {
        List<object> items = selectedOnly ? CollectSelectedItems<object>(grid) : grid.Items.Cast<object>().ToList();
        // The blank new-row line of an editable grid is no data row.
        items.Remove(CollectionView.NewItemPlaceholder);
        if (items.Count == 0)
        {
            return 0;
        }
        string text = ToTabText(grid, items);
        try
        {
            Clipboard.SetText(text);
        }
        catch (ExternalException)
        {
            // Another program holds the clipboard open.
            return -1;
        }
        return items.Count;
    }
}
