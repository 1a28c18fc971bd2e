/*
 * The matrix grid's cell columns: a read-only template column that shows the value of the row's
 * cell at one index (Cells[index].Value), as CreateCellTemplate lays it out.
 */
using System.Windows.Controls;
using System.Windows.Data;

internal static partial class GridColumnFactory
{
    internal static DataGridTemplateColumn CreateCellColumn(string header, int index, string alignment, string format)
    {
        string path = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Cells[{0}].Value", index);
        return new DataGridTemplateColumn
        {
            Header = header,
            CellTemplate = CreateCellTemplate(index, alignment, format, new Binding(path) { Mode = BindingMode.OneWay }),
            ClipboardContentBinding = new Binding(path) { Mode = BindingMode.OneWay },
            SortMemberPath = path,
            IsReadOnly = true
        };
    }
}
