/*
 * Part of the bottleneck discharge report moved aside unchanged, out of the build
 * (BottleneckAnalysis.cs calls it through a partial-method stand-in): scaling the
 * chosen rate by the count-station series. It reads CountStationSeries.GetAverageOccupancy, which
 * stands nowhere, and nothing shows which of the days' values (flow, peak, median, top-hours
 * weight) that average is taken over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class BottleneckAnalysis
{
    static partial void ScaleByCountStation(DischargeOptions selected, CountStationSeries series, DischargeContext context)
    {
        bool canScale = false;
        // Scaling needs an enabled selection, a series with at least one non-null sample,
        // and speed and occupancy averages that are present and above zero.
        if (selected.IsEnabled() && series != null && series.GetSamples().Any((AnimationState m) => m != null))
        {
            double? averageSpeed = series.GetAverageSpeed();
            if (averageSpeed.GetValueOrDefault() > 0.0 && averageSpeed.HasValue)
            {
                double? averageOccupancy = series.GetAverageOccupancy();
                canScale = averageOccupancy.GetValueOrDefault() > 0.0 && averageOccupancy.HasValue;
            }
        }
        if (canScale)
        {
            double occupancy = series.GetAverageOccupancy().Value;
            // The factor is occupancy divided by speed. A rate of 1800 with occupancy 20
            // and speed 40 gives a factor of 0.5 and a limit of 900.0, rounded to one
            // decimal.
            double factor = occupancy / series.GetAverageSpeed().Value;
            context.SetDischargeLimit(new double?(Math.Round(selected.GetDischargeRate() * factor, 1)));
            context.SetSourceName(selected.GetSecondaryText() + RuntimeGuard.Lookup(1924567530));
            List<string> sampleNames = (from m in series.GetSamples()
                                        where m != null
                                        select m.ToString()).ToList<string>();
            context.SetLabel(RuntimeGuard.Lookup(1924615438) + string.Join(RuntimeGuard.Lookup(1924559995), sampleNames) + RuntimeGuard.Lookup(1924615496) + FormatNumber(selected.GetDischargeRate()) + RuntimeGuard.Lookup(1924552924) + FormatNumber(context.GetDischargeLimit().Value) + RuntimeGuard.Lookup(1924615839));
            context.GetNotes().Add(context.GetLabel());
        }
    }
}
