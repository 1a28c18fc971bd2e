/*
 * Converts a bound value to true when its string form equals the string form of the converter
 * parameter, for one-way bindings to a bool target. ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CorridorEditor
{
    [ValueConversion(typeof(String), typeof(bool))]
    public sealed class EqualityToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Any target type other than bool yields null instead of a bool.
            if (targetType != typeof(bool))
                return null;

            if (System.Convert.ToString(value) == System.Convert.ToString(parameter))
                return true;

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }


    
}
