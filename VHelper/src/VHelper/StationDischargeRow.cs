/*
 * Holds the display strings for one row of a station-discharge table. The first constructor
 * formats a single day from an AnimationState, with one decimal place in the current culture. The
 * second builds the closing Total row from a CountStationSeries. Index and RatePerLane stay
 * internal and numeric, and the public strings feed the grid.
 */
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace VHelper;

internal sealed class StationDischargeRow
{
    internal StationDischargeRow(AnimationState day, int index, int queuedIntervals, Brush swatch)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;

        Index = index;
        Swatch = swatch;
        RatePerLane = day.GetOffsetY();
        Day = day.GetTimestamp().ToString("M/d/yyyy", culture);
        // The frame index is shown alone when it equals queuedIntervals and as a fraction
        // otherwise; for example, 3 of 5 shows as 3/5.
        Queued = day.GetFrameIndex() != queuedIntervals ? day.GetFrameIndex().ToString(culture) + "/" + queuedIntervals.ToString(culture) : day.GetFrameIndex().ToString(culture);
        Flow = day.GetOffsetX().ToString("0.0", culture);
        PerLane = day.GetOffsetY().ToString("0.0", culture);
        Lowest = day.GetScaleX().ToString("0.0", culture) + " at " + ClockTimeHelper.FormatMinutesAsClock(day.GetSampleCount());
        Highest = day.GetScaleY().ToString("0.0", culture);
        Before = day.GetTarget()?.ToString("0.0", culture) ?? "N/A";
        // Active days get a note built from looked-up strings around 1 - ScaleX / Elapsed (for
        // example, 30 and 40 give 0.25). Inactive days with fewer frames than queuedIntervals get
        // the blocked message, and all others get no note.
        Note = day.IsActive()
            ? RuntimeGuard.Lookup(1924392239) + (1d - day.GetScaleX() / day.GetElapsed()).ToString(RuntimeGuard.Lookup(1924587846), culture) + RuntimeGuard.Lookup(1924392210)
            : day.GetFrameIndex() < queuedIntervals ? "Mainline blocked by other cycles." : string.Empty;
    }

    internal StationDischargeRow(CountStationSeries discharge)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;

        // Index -1 and a transparent swatch set the total row apart from the per-day rows.
        Index = -1;
        Swatch = Brushes.Transparent;
        // A missing average speed becomes 0, so PerLane still formats.
        RatePerLane = discharge.GetAverageSpeed() ?? 0d;
        Day = "Total";
        Queued = string.Empty;
        // Average over an empty sample list throws InvalidOperationException, so this row needs at
        // least one cycle.
        Flow = discharge.GetSamples().Average(cycle => cycle.GetOffsetX()).ToString("0.0", culture);
        PerLane = RatePerLane.ToString("0.0", culture);
        Lowest = string.Empty;
        Highest = string.Empty;
        Before = string.Empty;
        Note = "Weighted by " + discharge.GetRelativeSpread().ToString(RuntimeGuard.Lookup(1924587846), culture) + " cycles.";
    }

    internal int Index { get; }
    internal double RatePerLane { get; }
    public Brush Swatch { get; }
    public string Day { get; }
    public string Queued { get; }
    public string Flow { get; }
    public string PerLane { get; }
    public string Lowest { get; }
    public string Highest { get; }
    public string Before { get; }
    public string Note { get; }
}
