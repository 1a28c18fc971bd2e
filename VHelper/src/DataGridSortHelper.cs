/*
 * Runs an action that reloads a DataGrid while keeping its sort order. It records the sorted
 * columns and the view's sort descriptions before the action and reapplies both afterwards.
 * Restoring is skipped when nothing was sorted, or when any previously sorted column can no longer
 * be found by its sort member path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

internal static partial class DataGridSortHelper
{
    internal static void PreserveSortOrder(DataGrid grid, Action action)
    {
        List<KeyValuePair<string, ListSortDirection>> sortEntries = grid.Columns
            .Where(IsSortedColumn)
            .Select(ToSortEntry)
            .ToList();
        // The descriptions are captured only when at least one column is sorted; otherwise null
        // signals that there is nothing to restore.
        List<SortDescription> sortDescriptions = sortEntries.Count == 0 ? null : grid.Items.SortDescriptions.ToList();

        action();

        if (sortDescriptions == null || sortDescriptions.Count == 0)
        {
            return;
        }

        var columnsByPath = new Dictionary<string, DataGridColumn>();
        foreach (DataGridColumn column in grid.Columns)
        {
            // Columns without a sort member path cannot be matched and are left out; when two
            // columns share a path, the first one wins.
            if (!string.IsNullOrEmpty(column.SortMemberPath) && !columnsByPath.ContainsKey(column.SortMemberPath))
            {
                columnsByPath.Add(column.SortMemberPath, column);
            }
        }

        if (sortEntries.Any(entry => IsColumnMissing(columnsByPath, entry)))
        {
            return;
        }

        try
        {
            // DeferRefresh batches the clear and re-adds, so the view sorts once when the block is
            // disposed instead of after every change.
            using (grid.Items.DeferRefresh())
            {
                grid.Items.SortDescriptions.Clear();
                foreach (SortDescription description in sortDescriptions)
                {
                    grid.Items.SortDescriptions.Add(description);
                }
            }

            // Column SortDirection drives the header arrows and is separate from the view's sort
            // descriptions, so both are restored.
            foreach (KeyValuePair<string, ListSortDirection> entry in sortEntries)
            {
                columnsByPath[entry.Key].SortDirection = entry.Value;
            }
        }
        catch (InvalidOperationException)
        {
        }
    }

    private static bool IsSortedColumn(DataGridColumn column)
    {
        return column.SortDirection.HasValue && !string.IsNullOrEmpty(column.SortMemberPath);
    }

    private static KeyValuePair<string, ListSortDirection> ToSortEntry(DataGridColumn column)
    {
        return new KeyValuePair<string, ListSortDirection>(column.SortMemberPath, column.SortDirection.Value);
    }

    private static bool IsColumnMissing(Dictionary<string, DataGridColumn> columnsByPath, KeyValuePair<string, ListSortDirection> entry)
    {
        return !columnsByPath.ContainsKey(entry.Key);
    }
}
