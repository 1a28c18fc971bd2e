/*
 * DataGridExporter.CopyToClipboard, written from its caller (the results panel's copy commands):
 * the selected rows, or every row, as tab text with their header, put on the clipboard through
 * ClipboardHelper. Returns the number of rows copied, 0 when there was nothing to copy and -1
 * when the clipboard could not be set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Data;

internal static partial class DataGridExporter
{
    internal static int CopyToClipboard(DataGrid grid, bool selectedOnly)
    {
        List<object> rows = selectedOnly
            ? CollectSelectedItems<object>(grid)
            : grid.Items.Cast<object>().Where(row => row != CollectionView.NewItemPlaceholder).ToList();
        rows.Remove(CollectionView.NewItemPlaceholder);
        if (rows.Count == 0)
        {
            return 0;
        }
        return ClipboardHelper.TrySetClipboardText(ToTabTextStreamed(grid, rows)) ? rows.Count : -1;
    }
}
