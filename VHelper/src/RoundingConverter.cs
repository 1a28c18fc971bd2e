/*
 * One-way WPF converter. It shows any non-double value as a dash, and otherwise passes the number
 * through UnitConverter.ToMilesIfRequested with the fixed digit count and formats it in the
 * binding culture. Edits flowing back are ignored through Binding.DoNothing.
 */
using System;
using System.Globalization;
using System.Windows.Data;

internal sealed class RoundingConverter : IValueConverter
{
    private readonly int digits;

    public RoundingConverter(int digits)
    {
        this.digits = digits;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (!(value is double))
            return "-";
        return UnitConverter.ToMilesIfRequested((double)value, digits).ToString("G", culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
