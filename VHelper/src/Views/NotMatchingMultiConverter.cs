/*
 * Returns false only when the first bound value is the boolean true and the second value's text
 * equals the parameter's text; any other input gives true. For example, [true, "3"] with the
 * parameter "3" gives false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Views
{
    public sealed class NotMatchingMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !((value != null && value.Length >= 2 && value[0] is bool HasStrokeColor && System.Convert.ToString(value[1]) == System.Convert.ToString(parameter)) && HasStrokeColor);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
