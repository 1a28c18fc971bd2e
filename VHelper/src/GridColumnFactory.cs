/*
 * GridColumnFactory: the OD matrix window's text columns and read-only cell template, written
 * from its calls (AddTextColumn, CreateCellTemplate). Partial, so the other windows' column
 * helpers can stand beside these.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

internal static partial class GridColumnFactory
{
    /// <summary>
    /// Adds a text column bound to bindingPath: one-way when read-only, two-way otherwise;
    /// alignment, when it names a HorizontalAlignment, aligns the cell text.
    /// </summary>
    internal static DataGridTextColumn AddTextColumn(DataGrid grid, string header, string bindingPath, double width, bool readOnly, string alignment)
    {
        DataGridTextColumn column = GridColumnFactory2.CreateTextColumn(header, bindingPath, width, null, alignment, DataGridLengthUnitType.Pixel);
        column.IsReadOnly = readOnly;
        if (!readOnly)
        {
            ((Binding)column.Binding).Mode = BindingMode.TwoWay;
        }
        grid.Columns.Add(column);
        return column;
    }

    /// <summary>
    /// The display template of cell column index: a text block showing the binding (with format
    /// as its string format when given), aligned by alignment.
    /// </summary>
    internal static DataTemplate CreateCellTemplate(int index, string alignment, string format, Binding binding)
    {
        if (!string.IsNullOrEmpty(format))
        {
            binding.StringFormat = format;
        }
        FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
        text.SetBinding(TextBlock.TextProperty, binding);
        if (Enum.TryParse(alignment, true, out HorizontalAlignment horizontalAlignment))
        {
            text.SetValue(FrameworkElement.HorizontalAlignmentProperty, horizontalAlignment);
        }
        return new DataTemplate { VisualTree = text };
    }
}
