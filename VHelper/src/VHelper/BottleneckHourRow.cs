/*
 * Formats one hour's FilterOptions values as display strings in the current culture, with
 * thousands separators and no decimals. Missing values in the first group of columns show the
 * shared placeholder, while missing values in the later group show an empty string.
 */
using System.Globalization;

namespace VHelper
{
    // One hour of the bottleneck report's per-state table.
    internal sealed class BottleneckHourRow
    {
        internal BottleneckHourRow(FilterOptions hour, string hourText)
        {
            var culture = CultureInfo.CurrentCulture;
            Hour = hourText;
            // A check mark when GetIsReversed is true, otherwise blank.
            Queued = hour.GetIsReversed() ? "✓" : string.Empty;
            Upstream = hour.GetMinLanes()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            RampsBetween = hour.GetMaxLanes()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            Bottleneck = hour.GetMinSpeed()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            Discharge = hour.GetMaxSpeed()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            RawDischarge = hour.GetMaxVolume()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            Carried = hour.GetMinDensity()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            // When GetIsSorted is true the placeholder is shown even if a gap value exists.
            Stored = hour.GetIsSorted() ? CorsimReport.Placeholder : hour.GetMinGap()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            StoredAtEnd = hour.GetMaxGap()?.ToString("N0", culture) ?? CorsimReport.Placeholder;
            InrixQueue = hour.GetMaxLength()?.ToString("N0", culture) ?? string.Empty;
            InrixGrowth = hour.GetMaxWidth()?.ToString("N0", culture) ?? string.Empty;
            InrixDemand = hour.GetMinHeight()?.ToString("N0", culture) ?? string.Empty;
            // Filled only when both values are present, written as "a to b"; if either is missing
            // the cell stays blank.
            InrixRange = hour.GetMaxHeight() != null && hour.GetMinWeight() != null
                ? hour.GetMaxHeight().Value.ToString("N0", culture) + " to " + hour.GetMinWeight().Value.ToString("N0", culture)
                : string.Empty;
            QueueFlow = hour.GetMaxWeight()?.ToString("N0", culture) ?? string.Empty;
            // Converts feet to miles with one decimal, so 7920 feet gives "1.5"; a null value
            // leaves the cell blank.
            Reach = hour.GetMinWidth() is double feet ? (feet / 5280.0).ToString("N1", culture) : string.Empty;
        }

        public string Hour { get; }
        public string Queued { get; }
        public string Upstream { get; }
        public string RampsBetween { get; }
        public string Bottleneck { get; }
        public string Discharge { get; }
        public string RawDischarge { get; }
        public string Carried { get; }
        public string Stored { get; }
        public string StoredAtEnd { get; }
        public string InrixQueue { get; }
        public string InrixGrowth { get; }
        public string InrixDemand { get; }
        public string InrixRange { get; }
        public string QueueFlow { get; }
        public string Reach { get; }
    }
}
