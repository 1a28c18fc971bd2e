/*
 * Picks one bottleneck discharge rate from an ordered list of candidates, grades its source as a
 * BottleneckClass, and can scale the rate by a count-station series, collecting the result in a
 * DischargeContext. BuildBottleneckReport drives the flow. IsInSpeedRange decides which candidate
 * is taken, ClassifyDischarge sets the profile, and FormatNumber writes rates into the note and
 * label text, which comes from RuntimeGuard.Lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class BottleneckAnalysis
{
    /// <summary>
    /// Inclusive range from 1200 to 2600: 1200 and 2600 pass, while 1199.9 and NaN fail.
    /// BuildBottleneckReport applies it to candidate discharge rates.
    /// </summary>
    internal static bool IsInSpeedRange(double value)
    {
        return value >= 1200.0 && value <= 2600.0;
    }

    /// <summary>
    /// Entered gives High and Carried gives Medium. Measured gives Medium only when sourceName
    /// contains a looked-up text, ignoring case; a null name or no match gives Low. The remaining
    /// named source gives Low, and any other value gives None.
    /// </summary>
    internal static BottleneckClass ClassifyDischarge(BottleneckDischargeSource source, string sourceName)
    {
        BottleneckDischargeSource incomingDemandSource;
        BottleneckDischargeSource bottleneckDischargeSource = source;
        incomingDemandSource = bottleneckDischargeSource;
        BottleneckClass result;
        switch (incomingDemandSource)
        {
            case BottleneckDischargeSource.Entered:
                result = BottleneckClass.High;
                break;
            case BottleneckDischargeSource.Measured:
                result = ((sourceName != null && sourceName.IndexOf(RuntimeGuard.Lookup(1924572416), StringComparison.OrdinalIgnoreCase) >= 0) ? BottleneckClass.Medium : BottleneckClass.Low);
                break;
            case BottleneckDischargeSource.Carried:
                result = BottleneckClass.Medium;
                break;
            case BottleneckDischargeSource.InrixSpeeds:
                result = BottleneckClass.Low;
                break;
            default:
                result = BottleneckClass.None;
                break;
        }
        return result;
    }

    /// <summary>
    /// High, Medium and Low each get their own looked-up text. None and any other value share the
    /// default text.
    /// </summary>
    internal static string DescribeClass(BottleneckClass value)
    {
        BottleneckClass incomingDemandConfidence;
        BottleneckClass bottleneckClass = value;
        incomingDemandConfidence = bottleneckClass;
        string result;
        switch (incomingDemandConfidence)
        {
            case BottleneckClass.High:
                result = RuntimeGuard.Lookup(1924615239);
                break;
            case BottleneckClass.Medium:
                result = RuntimeGuard.Lookup(1924615605);
                break;
            case BottleneckClass.Low:
                result = RuntimeGuard.Lookup(1924615570);
                break;
            default:
                result = RuntimeGuard.Lookup(1924594462);
                break;
        }
        return result;
    }

    /// <summary>
    /// Never returns null. A null or empty list, or no usable candidate, yields a context that
    /// holds only the stages and notes gathered so far.
    /// </summary>
    internal static DischargeContext BuildBottleneckReport(IList<DischargeOptions> candidates, CountStationSeries series)
    {
        DischargeContext context = new DischargeContext();
        bool flag = candidates != null && candidates.Count != 0;
        DischargeContext result;
        if (flag)
        {
            DischargeOptions selected = null;
            // Takes the first non-null candidate whose rate is in range. Each out-of-range
            // candidate before it is added to stages along with a note showing its rate. For rates
            // 900, 1800 and 3000, 900 is noted, 1800 is taken, and 3000 is never examined.
            foreach (DischargeOptions candidate in from m in candidates
                                                   where m != null
                                                   select m)
            {
                bool flag2 = IsInSpeedRange(candidate.GetDischargeRate());
                if (flag2)
                {
                    selected = candidate;
                    break;
                }
                context.GetStages().Add(candidate);
                context.GetNotes().Add(RuntimeGuard.Lookup(1924615672) + candidate.GetSecondaryText() + RuntimeGuard.Lookup(1924542309) + FormatNumber(candidate.GetDischargeRate()) + RuntimeGuard.Lookup(1924615621));
            }
            // If no rate is in range, this takes the first non-null enabled candidate whatever its
            // rate, even one already noted as skipped.
            if (selected == null)
            {
                selected = candidates.FirstOrDefault((DischargeOptions m) => m != null && m.IsEnabled());
            }
            bool flag3 = selected == null;
            if (flag3)
            {
                result = context;
            }
            else
            {
                // These are set before any scaling, so the unscaled rate and source remain
                // whenever scaling does not apply.
                context.SetCurrentStage(selected);
                context.SetDischargeLimit(new double?(selected.GetDischargeRate()));
                context.SetDischargeSource(selected.GetDischargeSource());
                context.SetSourceName(selected.GetSecondaryText());
                context.SetProfile(ClassifyDischarge(selected.GetDischargeSource(), selected.GetSecondaryText()));
                ScaleByCountStation(selected, series, context);
                result = context;
            }
        }
        else
        {
            result = context;
        }
        return result;
    }

    /// <summary>
    /// Uses the invariant culture so the decimal separator does not depend on the user's locale.
    /// </summary>
    private static string FormatNumber(double value)
    {
        return value.ToString(RuntimeGuard.Lookup(1924581517), CultureInfo.InvariantCulture);
    }


    /// <summary>
    /// Scales the chosen rate by the count-station series (moved aside in
    /// BottleneckAnalysis.Aside.cs: it reads the series' average occupancy, and
    /// nothing shows which of the days' values that average is); without it the chosen rate stays
    /// unscaled.
    /// </summary>
    static partial void ScaleByCountStation(DischargeOptions selected, CountStationSeries series, DischargeContext context);
}
