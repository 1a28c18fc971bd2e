using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CorridorEditor
{
    /// <summary>
    /// Shows Visibility only when the first input value is true and the ConverterParameter
    /// matches the second value. Otherwise Collapsed.
    /// </summary>
    public sealed class MultiValueVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only produce a Visibility result.
            if (targetType != typeof(Visibility))
                return null;


            // values[0] is the condition, values[1] is compared with the parameter.
            if (values[0] is bool condition && condition && System.Convert.ToString(values[1]) == System.Convert.ToString(parameter))
                return Visibility.Visible;

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
