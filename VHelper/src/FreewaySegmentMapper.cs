/*
 * Builds a FlowWindow for one freeway segment from a time-window setting. The slot value goes into
 * MinSpeed. Each listed ramp's value is sorted by ramp type into one of two per-link tables and
 * running totals. The remaining values are derived from those totals.
 */
using System;
using System.Collections.Generic;
using System.Windows;

public static class FreewaySegmentMapper
{
    public static FlowWindow CreateSegmentDemand(VHelper.FreewaySegment segment, TimeWindowSettings settings)
    {
        FlowWindow result;
        if (segment == null)
        {
            throw new ArgumentNullException("6fc3be4d-68c8-4315-ab3c-3cf9854e8b38");
        }

        if (settings == null)
        {
            throw new ArgumentNullException("2a4eb9dd-e69a-4109-b7ce-44025702c3a2");
        }

        FlowWindow initial = new FlowWindow
        {
            StartTime = settings.StartTime,
            EndTime = settings.EndTime
        };
        initial.MinSpeed = settings.GetSlot();
        result = initial;
        foreach (KeyValuePair<long, int> offset in settings.GetOffsets())
        {
            long key = offset.Key;
            double value = offset.Value;
            TrackEntry trackEntry = segment.FindRamp(key);
            if (trackEntry == null)
            {
                // Every key in the offsets must name a ramp of this segment; an unknown key aborts
                // the whole build.
                throw new InvalidOperationException(string.Format("d6a8e75e-29f6-4655-9c87-a0398e048519", key, segment.LinkID));
            }

            RoutingEnums.TurnDirection type = trackEntry.Type;
            if (SignalStateChecks.IsOn(type))
            {
                result.VolumeByLink[key] = value;
                result.MaxSpeed = result.MaxSpeed + value;
            }
            else
            {
                // Ramp types that are neither on nor off are ignored.
                if (SignalStateChecks.IsOff(type))
                {
                    result.SpeedByLink[key] = value;
                    result.AverageSpeed = result.AverageSpeed + value;
                }
            }
        }
        // Both results are floored at zero. MinSpeed 1000 with on-ramp totals of 300 gives Volume
        // 700, while off-ramp totals of 1200 give Density 0 rather than -200.
        result.Volume = Math.Max(0.0, result.MinSpeed - result.MaxSpeed);
        result.Density = Math.Max(0.0, result.MinSpeed - result.AverageSpeed);

        return result;
    }
}
