/*
 * Turns true into a highlight brush taken from the application's resources, falling back to a
 * fixed blue when the resource is missing, and anything else into black.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Views;

[ValueConversion(typeof(bool), typeof(SolidColorBrush))]
public sealed class BoolToHighlightBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        value is bool v && v
            ? Application.Current?.TryFindResource(LocalizedStrings.GetString(1924539974)) ?? new SolidColorBrush(Color.FromRgb(18, 102, 179))
            : Brushes.Black;

    /// <summary>
    /// The converter works one way only.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
