/*
 * Multi-binding converter that returns a light yellow brush when its first two values differ. It
 * returns transparent when they are equal, fewer than two, or still UnsetValue. Equality is
 * object.Equals, so a boxed int 3 and a boxed double 3.0 count as different.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

internal sealed class HighlightChangeConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Length < 2 || values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue)
            return Brushes.Transparent;
        return Equals(values[0], values[1]) ? Brushes.Transparent : Brushes.LightYellow;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
