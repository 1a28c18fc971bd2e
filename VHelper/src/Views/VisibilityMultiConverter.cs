/*
 * Multi-binding converter that yields Visible only when the first value is the boolean true and
 * the second value's string form equals the parameter's, e.g. {true, "Fixed"} with parameter
 * "Fixed". Any other input collapses. It returns null for targets other than Visibility, and
 * ConvertBack throws, so bindings must be one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    /// <summary>
    /// Visible when the first value is <c>true</c> and the second value equals
    /// the converter parameter; collapsed otherwise.
    /// </summary>
    public sealed class VisibilityMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
            {
                return null;
            }

            bool active = false;
            if (value != null && value.Length >= 2 && value[0] is bool isActive)
            {
                active = isActive;
                return active && System.Convert.ToString(value[1]) == System.Convert.ToString(parameter) ? Visibility.Visible : Visibility.Collapsed;
            }
            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
