/*
 * Converts a bound value into visibility: the element is visible only when the value's text equals
 * the converter parameter's text, so several elements bound to the same value can be shown one at
 * a time. The conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public sealed class VisibilityMatchConverter : IValueConverter
    {
        public VisibilityMatchConverter()
        {
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only Visibility targets are handled. Any other target type gets null.
            bool wrongTarget = targetType != typeof(Visibility);
            object result;
            if (wrongTarget)
            {
                result = null;
            }
            else
            {
                // Both sides are compared as strings, ordinally and case-sensitively, so "Lanes"
                // matches "Lanes" but not "lanes". A null value becomes an empty string, so it
                // matches a null or empty parameter.
                bool matches = System.Convert.ToString(value) == System.Convert.ToString(parameter);
                if (matches)
                {
                    result = Visibility.Visible;
                }
                else
                {
                    result = Visibility.Collapsed;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any binding that tries to write back through this converter throws.
            throw new NotSupportedException();
        }
    }
}
