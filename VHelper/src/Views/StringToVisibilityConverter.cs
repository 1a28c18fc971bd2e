/*
 * Makes an element visible only when the bound value is a non-empty string, for one-way WPF
 * bindings; ConvertBack always throws NotSupportedException.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Views
{
    [ValueConversion( typeof(string), typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any target type other than Visibility yields null.
            bool notVisibility = targetType != typeof(Visibility);
            object result;
            if (notVisibility)
            {
                result = null;
            }
            else
            {
                // Null, empty and non-string values all collapse: "a" and " " give Visible, while
                // "" and the number 5 give Collapsed.
                bool hasText = !string.IsNullOrEmpty(value as string);
                if (hasText)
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

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
