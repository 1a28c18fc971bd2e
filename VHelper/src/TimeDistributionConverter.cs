/*
 * Formats a time distribution ID as a display label for WPF binding by looking the ID up in the
 * network's distributions. The conversion is one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using VHelper;

internal sealed class TimeDistributionConverter : IValueConverter
{
    private readonly VISSIMNetwork network;

    public TimeDistributionConverter(VISSIMNetwork network)
    {
        this.network = network;
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A value that is not a boxed int gives "-".
        if (!(value is int id))
        {
            return "-";
        }

        // A null network or an unknown ID still yields a label: ID 5 gives "5-Generic".
        if (network == null || !network.TimeDistributions.TryGetValue(id, out DistributionStatistics distribution))
        {
            return id + "-Generic";
        }

        string text;
        if (distribution.Type == "STANDARD")
        {
            text = "m=" + distribution.Mean.ToString("0.000", culture) + " / s=" + distribution.StdDev.ToString("0.000", culture);
        }
        else
        {
            // A non-standard distribution with no values shows "-" inside the parentheses, for
            // example "5-N(-)". Otherwise it shows its smallest and largest keys.
            if (distribution.GetValues().Count <= 0)
            {
                text = "-";
            }
            else
            {
                text = distribution.GetMinKey().ToString("0.000", culture) + ", " + distribution.GetMaxKey().ToString("0.000", culture);
            }
        }

        return id + "-" + distribution.Name + "(" + text + ")";
    }

    /// <summary>
    /// Returning Binding.DoNothing leaves the bound source untouched when the target changes.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return Binding.DoNothing;
    }
}
