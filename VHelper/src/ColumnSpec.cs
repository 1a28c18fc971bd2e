/*
 * Holds the settings of one data-grid column as public fields, with an optional factory that
 * builds the column and an optional handler called when a cell edit ends.
 */
using System;
using System.Collections;
using System.Windows.Controls;

/// <summary>
/// Describes one data-grid column.
/// </summary>
internal sealed class ColumnSpec
{
    public Binding2 Binding;

    public string Header;

    public string Path;

    public double Width;

    public string Format;

    public string Alignment;

    public string StringFormat;

    public string Tooltip;

    public IEnumerable ItemsSource;

    public string Style;

    public string CellTemplate;

    public string EditTemplate;

    public bool IsReadOnly;

    public Func<DataGridColumn> ColumnFactory;

    public Action<DataGridCellEditEndingEventArgs> CellEditEnding;

    /// <summary>
    /// Indicates whether a cell edit handler is attached.
    /// </summary>
    public bool HasCellEditEnding()
    {
        // True only when a CellEditEnding handler is set, so callers can check before invoking it.
        return CellEditEnding != null;
    }
}
