/*
 * Ends a pending row edit or new-row add in a WPF DataGrid, either committing or cancelling it,
 * first at the grid and then at its editable collection view.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;

internal static class DataGridEdits
{
	internal static void CommitEdits(DataGrid dataGrid)
	{
		EndEdit(dataGrid, commit: true);
	}

	internal static void CancelEdits(DataGrid dataGrid)
	{
		EndEdit(dataGrid, commit: false);
	}

	private static void EndEdit(DataGrid dataGrid, bool commit)
	{
		// Does nothing unless the items view supports editing and an edit or add is in progress.
		if (dataGrid?.Items is not IEditableCollectionView editableCollectionView || (!editableCollectionView.IsEditingItem && !editableCollectionView.IsAddingNew))
		{
			return;
		}
		// Makes sure the current cell of the pending item exists before the grid is asked to end
		// the row edit.
		EnsureCellRealized(dataGrid, editableCollectionView.IsAddingNew ? editableCollectionView.CurrentAddItem : editableCollectionView.CurrentEditItem);
		// If the commit fails, the row edit is cancelled instead.
		if (!commit || !dataGrid.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true))
		{
			dataGrid.CancelEdit(DataGridEditingUnit.Row);
		}
		// A new item still pending after the grid step is discarded, even when committing.
		if (editableCollectionView.IsAddingNew)
		{
			editableCollectionView.CancelNew();
		}
		if (!editableCollectionView.IsEditingItem)
		{
			return;
		}
		if (commit)
		{
			editableCollectionView.CommitEdit();
		}
		else
		{
			editableCollectionView.CancelEdit();
		}
	}

	private static void EnsureCellRealized(DataGrid dataGrid, object item)
	{
		DataGridCellInfo currentCell = dataGrid.CurrentCell;
		if (item != null && currentCell.IsValid && object.Equals(currentCell.Item, item) && dataGrid.Columns.Contains(currentCell.Column))
		{
			// Scrolls and forces a layout only when the row container or the cell content has not
			// been generated, for example when the row is virtualized off screen.
			if (dataGrid.ItemContainerGenerator.ContainerFromItem(item) is not DataGridRow dataGridRow || currentCell.Column.GetCellContent(dataGridRow) == null)
			{
				dataGrid.ScrollIntoView(item, currentCell.Column);
				dataGrid.UpdateLayout();
			}
		}
	}
}
