/*
 * Turns a List<long> into a single string for one-way WPF bindings; ConvertBack always throws
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;

namespace Views
{
    [ValueConversion(typeof(List<long>), typeof(string))]
    public sealed class ListToStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than string yields null rather than an exception.
            bool notString = targetType != typeof(string);
            object result;
            if (notString)
            {
                result = null;
            }
            else
            {
                // A null value, or any value that is not a List<long>, becomes an empty string; an
                // empty list also gives an empty string because the loop never runs.
                List<long> list = value as List<long>;
                bool isNull = list == null;
                if (isNull)
                {
                    result = string.Empty;
                }
                else
                {
                    string text = string.Empty;
                    foreach (long item in list)
                    {
                        // Every item, the last one included, is followed by the separator, so {3,
                        // 7} yields 3, separator, 7, separator.
                        text += item.ToString() + LocalizedStrings.GetString(1924540373);
                    }
                    result = text;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
