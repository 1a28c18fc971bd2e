/*
 * Parses the value's text as a ZoneType, ignoring case, so both the enum and a string such as
 * "parking" work. Partial gives a new plum brush and Parking a new light blue one; other zones and
 * null, unset or unparsable values give null. ConvertBack throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Views
{
    [ValueConversion(typeof(ZoneType), typeof(SolidColorBrush))]
    public sealed class StatusBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            if (value == null || value == DependencyProperty.UnsetValue || !Enum.TryParse(value.ToString(), true, out ZoneType zoneType))
                return null;

            if (zoneType == ZoneType.Partial)
            {
                return new SolidColorBrush(Colors.Plum);
            }

            if (zoneType == ZoneType.Parking)
            {
                return new SolidColorBrush(Colors.LightBlue);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
