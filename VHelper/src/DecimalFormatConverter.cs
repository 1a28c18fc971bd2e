/*
 * One-way WPF value converter: a double goes through UnitConverter.ToMilesIfRequested with the
 * unit given at construction, then is formatted with a looked-up format string and the binding
 * culture; any other value gets a fixed looked-up string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

internal sealed class DecimalFormatConverter : IValueConverter
{
    private readonly int _unit;

    public DecimalFormatConverter(int unit)
    {
        _unit = unit;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Null, a boxed int or any non-double fails this pattern and gets the fallback string.
        if (!(value is double number))
        {
            return StringTable.Lookup(114311449);
        }

        return UnitConverter.ToMilesIfRequested(number, _unit).ToString(StringTable.Lookup(114312955), culture);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Returning Binding.DoNothing leaves the bound source unchanged, so edits in the target
        // never flow back.
        return Binding.DoNothing;
    }
}
