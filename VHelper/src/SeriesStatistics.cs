/*
 * Collects numeric results for one series (bounds, minimum, maximum, a label, flags and raw
 * samples) and renders them as one comma-separated summary line. The sample count is a separate
 * field and is not derived from the samples list. The samples list is created once and handed out
 * live, so callers add to it directly.
 */
using System.Collections.Generic;
using System.Globalization;

internal sealed class SeriesStatistics
{
    private long sampleCount;

    private readonly List<long> samples;

    private bool isFixed;

    private bool isExcluded;

    private double? lowerBound;

    private double? upperBound;

    private double minimum;

    private double maximum;

    private string label;

    public SeriesStatistics()
    {
        samples = new List<long>();
    }

    internal long GetSampleCount()
    {
        return sampleCount;
    }

    internal void SetSampleCount(long value)
    {
        sampleCount = value;
    }

    internal List<long> GetSamples()
    {
        return samples;
    }

    internal bool GetIsFixed()
    {
        return isFixed;
    }

    internal void SetIsFixed(bool value)
    {
        isFixed = value;
    }

    internal bool GetIsExcluded()
    {
        return isExcluded;
    }

    internal void SetIsExcluded(bool value)
    {
        isExcluded = value;
    }

    internal double? GetLowerBound()
    {
        return lowerBound;
    }

    internal void SetLowerBound(double? value)
    {
        lowerBound = value;
    }

    internal double? GetUpperBound()
    {
        return upperBound;
    }

    internal void SetUpperBound(double? value)
    {
        upperBound = value;
    }

    internal double GetMinimum()
    {
        return minimum;
    }

    internal void SetMinimum(double value)
    {
        minimum = value;
    }

    internal double GetMaximum()
    {
        return maximum;
    }

    internal void SetMaximum(double value)
    {
        maximum = value;
    }

    /// <summary>
    /// Range is the maximum minus the minimum. It is negative if the maximum is set below the
    /// minimum.
    /// </summary>
    internal double GetRange()
    {
        return GetMaximum() - GetMinimum();
    }

    internal string GetLabel()
    {
        return label;
    }

    internal void SetLabel(string value)
    {
        label = value;
    }

    /// <summary>
    /// A null culture falls back to the current culture. The parts appear in a fixed order, and
    /// each optional part appears only when its value is set. For example, with the invariant
    /// culture, a lower bound of 12.3, no upper bound, a minimum of 10, a maximum of 12.5 and an
    /// empty label, the result is "Estimated 12.3, calculated 10, Error 12.5 (+2.5)".
    /// </summary>
    internal string BuildDescription(bool includeUpperBound, CultureInfo culture)
    {
        culture = culture ?? CultureInfo.CurrentCulture;
        List<string> list = new List<string>();
        if (GetLowerBound().HasValue)
        {
            list.Add("Estimated " + GetLowerBound().Value.ToString("0.##", culture));
        }

        if (includeUpperBound && GetUpperBound().HasValue)
        {
            list.Add("Group " + GetUpperBound().Value.ToString("0.##", culture));
        }

        list.Add("calculated " + GetMinimum().ToString("0.##", culture));
        // The signed range is appended only when its size is at least 0.5, and it always carries
        // an explicit sign. For example, a range of -0.75 prints as "(-0.75)".
        list.Add("Error " + GetMaximum().ToString("0.##", culture) + ((System.Math.Abs(GetRange()) >= 0.5) ? (" (" + GetRange().ToString("+0.##;-0.##;0", culture) + ")") : string.Empty));
        // The label is shown only when at least one bound is set. An empty label or "-" is left
        // out.
        if (!string.IsNullOrEmpty(GetLabel()) && GetLabel() != "-" && (GetLowerBound().HasValue || GetUpperBound().HasValue))
        {
            list.Add("Group " + GetLabel());
        }

        return string.Join(", ", list);
    }
}
