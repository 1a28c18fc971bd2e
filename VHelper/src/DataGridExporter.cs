/*
 * Turns the visible columns of a WPF DataGrid into delimited text and builds a copy context menu.
 * Column selection, header text and cell text feed two text builders. ToTabText flattens each cell
 * with SanitizeCell. ToTabTextStreamed instead quotes each cell through FormatHelpers.QuoteField
 * and joins the cells with a different separator. CollectSelectedItems supplies rows in grid order
 * for either builder. CreateContextMenu wires the menu's clicks and its opening to a
 * ContextMenuState, which keeps the grid, the copy callback and both menu items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Выгрузка ячеек DataGrid в текст и контекстное меню копирования.
/// </summary>
internal static partial class DataGridExporter
{
    /// <summary>
    /// Видимые колонки DataGrid в порядке отображения.
    /// </summary>
    internal static List<DataGridColumn> GetExportableColumns(DataGrid view)
    {
        // Hidden and collapsed columns are dropped. Sorting by DisplayIndex makes the output
        // follow the on-screen order after the user reorders columns, not the order of the Columns
        // collection.
        return view.Columns.Where((DataGridColumn column) => column.Visibility == Visibility.Visible).OrderBy((DataGridColumn column) => column.DisplayIndex).ToList();
    }

    /// <summary>
    /// Текст заголовка колонки (TextBlock, ContentControl или само значение).
    /// </summary>
    internal static string GetColumnHeaderText(DataGridColumn column)
    {
        // A header may be a plain value or a UI element. A TextBlock gives its Text, a
        // ContentControl gives its Content, and anything else is converted as it is. A null header
        // ends up as an empty string.
        object content = column.Header;
        if (content is TextBlock textBlock)
        {
            content = textBlock.Text;
        }
        else if (content is ContentControl contentControl)
        {
            content = contentControl.Content;
        }

        return Convert.ToString(content, CultureInfo.CurrentCulture) ?? string.Empty;
    }

    /// <summary>
    /// Текст ячейки колонки для строки, как при копировании в буфер обмена.
    /// </summary>
    internal static string GetCellText(DataGridColumn column, object item)
    {
        // OnCopyingCellClipboardContent gives the value the column would put on the clipboard for
        // this item, and it also raises the column's CopyingCellClipboardContent event, so
        // handlers of that event can change the exported text.
        object content = column.OnCopyingCellClipboardContent(item);
        return Convert.ToString(content, CultureInfo.CurrentCulture) ?? string.Empty;
    }

    /// <summary>
    /// Строка заголовка и строки данных, по одной на строку текста.
    /// </summary>
    internal static string FormatRows(IEnumerable<string> header, IEnumerable<IEnumerable<string>> rows)
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The header and every row pass through SanitizeCell before joining, so an embedded tab or
        // newline in a cell cannot add fields or lines. The header and the rows use the same
        // separator.
        stringBuilder.AppendLine(string.Join(RuntimeGuard.Lookup(1924639647), header.Select(SanitizeCell)));
        foreach (IEnumerable<string> row in rows)
        {
            stringBuilder.AppendLine(string.Join(RuntimeGuard.Lookup(1924639647), row.Select(SanitizeCell)));
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Заменяет табуляцию и переводы строк пробелами.
    /// </summary>
    internal static string SanitizeCell(string value)
    {
        // For example, "a\tb\r\nc" becomes "a b  c", because CRLF turns into two spaces. A null
        // value throws.
        return value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ');
    }

    /// <summary>
    /// Выбранные строки в порядке их следования в таблице.
    /// </summary>
    internal static List<T> CollectSelectedItems<T>(DataGrid view)
    {
        // The set gives fast membership tests, and walking Items keeps the grid's row order rather
        // than the order in which rows were selected. Matching uses the items' own equality, and
        // OfType drops any row that is not a T.
        HashSet<object> selected = new HashSet<object>(view.SelectedItems.Cast<object>());
        return (from x in view.Items.Cast<object>()
            where selected.Contains(x)
            select x).OfType<T>().ToList();
    }

    /// <summary>
    /// Текст заголовка и переданных строк по видимым колонкам.
    /// </summary>
    internal static string ToTabText(DataGrid view, IList<object> items)
    {
        List<DataGridColumn> columns = GetExportableColumns(view);
        // The column list is built once, so the header and every row use the same columns in the
        // same order. Row cells are produced lazily, while FormatRows enumerates them.
        return FormatRows(columns.Select(GetColumnHeaderText), items.Select((object item) => columns.Select((DataGridColumn column) => GetCellText(column, item))));
    }

    /// <summary>
    /// Текст заголовка и переданных строк с экранированием ячеек.
    /// </summary>
    internal static string ToTabTextStreamed(DataGrid view, IList<object> items)
    {
        List<DataGridColumn> columns = GetExportableColumns(view);
        StringBuilder stringBuilder = new StringBuilder();
        // Unlike ToTabText, cells are escaped by EscapeCell instead of flattened, and JoinCells
        // uses its own separator lookup rather than the one FormatRows uses.
        stringBuilder.AppendLine(JoinCells(columns.Select(GetColumnHeaderText)));
        foreach (object item in items)
        {
            stringBuilder.AppendLine(JoinCells(columns.Select((DataGridColumn column) => GetCellText(column, item))));
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Соединяет экранированные ячейки в одну строку.
    /// </summary>
    internal static string JoinCells(IEnumerable<string> fields)
    {
        return string.Join(RuntimeGuard.Lookup(1924536965), fields.Select(EscapeCell));
    }

    internal static string EscapeCell(string value)
    {
        return FormatHelpers.QuoteField(value);
    }

    /// <summary>
    /// Контекстное меню таблицы с двумя пунктами.
    /// </summary>
    internal static ContextMenu CreateContextMenu(DataGrid grid, Action<DataGrid, bool> copyAction, string suffix)
    {
        // All handlers are bound to this state object, so the menu keeps the grid and the callback
        // reachable for as long as the menu exists.
        ContextMenuState state = new ContextMenuState();
        state.CopyAction = copyAction;
        state.Grid = grid;
        // The suffix is appended to both item headers. InputGestureText only displays a shortcut
        // next to the item and does not bind any key.
        state.CopyMenuItem = new MenuItem { Header = RuntimeGuard.Lookup(1924400310) + suffix, InputGestureText = RuntimeGuard.Lookup(1924400301) };
        state.CopyMenuItem.Click += state.OnCopyClick;
        state.ClearMenuItem = new MenuItem { Header = RuntimeGuard.Lookup(1924400272) + suffix };
        state.ClearMenuItem.Click += state.OnClearClick;
        ContextMenu menu = new ContextMenu();
        menu.Items.Add(state.CopyMenuItem);
        menu.Items.Add(state.ClearMenuItem);
        menu.Opened += state.OnMenuOpened;
        return menu;
    }

    private sealed partial class ContextMenuState
    {
        public Action<DataGrid, bool> CopyAction;

        public DataGrid Grid;

        public MenuItem CopyMenuItem;

        public MenuItem ClearMenuItem;

        // The first item copies the selected rows, the second every row (as the grids' own
        // "copy" and "copy all" handlers do).
        public void OnCopyClick(object sender, RoutedEventArgs e)
        {
            CopyAction?.Invoke(Grid, true);
        }

        public void OnClearClick(object sender, RoutedEventArgs e)
        {
            CopyAction?.Invoke(Grid, false);
        }

        public void OnMenuOpened(object sender, RoutedEventArgs e)
        {
            CopyMenuItem.IsEnabled = Grid.SelectedItems.Count > 0;
            ClearMenuItem.IsEnabled = Grid.Items.Count > 0;
        }
    }
}
