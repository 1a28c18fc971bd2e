/*
 * Turns a grid item and its DataGrid into a one-based row number for display, one way only.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

#nullable disable
namespace Views;

public sealed class RowNumberConverter : IMultiValueConverter
{
    public object Convert(
      object[] values,
      Type targetType,
      object parameter,
      CultureInfo culture)
    {
        // Returns an empty string for fewer than two values, a null item, a non-grid second value
        // or an item missing from Items. Index 0 shows as "1".
        return values != null && values.Length >= 2 && values[0] != null && values[1] is DataGrid dataGrid && dataGrid.Items.IndexOf(values[0]) >= 0 ? (dataGrid.Items.IndexOf(values[0]) + 1).ToString(culture) : string.Empty;
    }

    public object[] ConvertBack(
      object value,
      Type[] targetTypes,
      object parameter,
      CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
