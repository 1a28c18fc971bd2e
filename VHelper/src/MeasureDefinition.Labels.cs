/*
 * The names Create builds for a measure. Labels and Thresholds are names of settings (the
 * SettingEditor binds its inputs and colour pickers to them): a prefix numbered from 1, such as
 * SpeedThreshold1, and for the level-of-service categories LevelOfService<category>Color.
 * The tooltips of the threshold inputs (Values) are texts that nothing here shows; they come from
 * a partial method that no part of the program fills yet, so the inputs have no tooltip.
 */
using System.Globalization;
using Views;

internal sealed partial class MeasureDefinition
{
    private static string PrefixedLabel(string prefix, int index)
    {
        return prefix + index.ToString(CultureInfo.InvariantCulture);
    }

    private static string ServiceLabel(string category)
    {
        return "LevelOfService" + category + "Color";
    }

    private static string SpeedLabel(int index)
    {
        return ValueLabel(LosMetric.Speed, index);
    }

    private static string DensityLabel(int index)
    {
        return ValueLabel(LosMetric.Density, index);
    }

    private static string ThroughputLabel(int index)
    {
        return ValueLabel(LosMetric.ThroughputDemand, index);
    }

    private static string DemandCapacityLabel(int index)
    {
        return ValueLabel(LosMetric.DemandCapacity, index);
    }

    private static string ValueLabel(LosMetric metric, int index)
    {
        string text = null;
        FindValueLabel(metric, index, ref text);
        return text;
    }

    static partial void FindValueLabel(LosMetric metric, int index, ref string text);
}
