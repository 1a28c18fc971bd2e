/*
 * Turns a bound meter value into text by converting it to feet, formatting it with 2, and wrapping
 * it and the binding parameter between three strings from RuntimeGuard.Lookup.
 */
using System;
using System.Windows.Data;

namespace Views
{

    [ValueConversion(typeof(double), typeof(string))]

    public sealed class RoundedDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return RuntimeGuard.Lookup(1924515643) + FormatHelpers.FormatPlaceholders(UnitConverter.MetersToFeet(System.Convert.ToDouble(value)), 2) + RuntimeGuard.Lookup(1924540373) + System.Convert.ToString(parameter) + RuntimeGuard.Lookup(1924536465);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A two-way binding fails here when it writes back.
            throw new NotSupportedException();
        }
    }

}
