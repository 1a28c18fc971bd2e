/*
 * Static helpers that turn segment positions, lane counts and counts into derived quantities, and
 * that collect capacities from a VISSIM network's behavior tables. CalculateSegmentFlow and
 * CalculateSegmentCapacity follow the same path. Segment positions go through CalculateSpan for a
 * converted length, and GetLaneCount supplies a positive lane count. The public CalculateRatio or
 * CalculateLimitedLength then does the arithmetic and rechecks its own arguments.
 */
using System;
using System.Collections.Generic;
using VHelper;

public static class FlowCalculator
{
    /// <summary>
    /// Multiplies count, seconds and lanes, then divides by 3600. For example, count 100 with 2
    /// lanes and 1800 seconds gives 100 × 1800 × 2 / 3600 = 100. Every input must be positive.
    /// </summary>
    public static double CalculateFlow(int count, int lanes, double seconds)
    {
        if (count <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(count));
        }
        if (lanes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(lanes));
        }
        if (seconds <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(seconds));
        }
        return count * seconds * lanes / 3600d;
    }

    public static double CalculateSegmentFlow(FreewaySegment segment, double spacing)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(nameof(segment));
        }
        if (spacing <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(spacing));
        }

        int lanes = GetLaneCount(segment);
        double length = CalculateSpan(segment.StartPosition, segment.EndPosition);
        if (length < 0d)
        {
            throw new InvalidOperationException("The segment length must not be negative.");
        }
        // Example: a converted length of 300 with 3 lanes and a spacing of 25 gives 300 × 3 / 25 =
        // 36.
        return CalculateRatio(length, lanes, spacing);
    }

    /// <summary>
    /// Shared by both segment methods, so a segment with zero or negative lanes fails with its link
    /// ID rather than with a bare argument error.
    /// </summary>
    private static int GetLaneCount(FreewaySegment segment)
    {
        int lanes = segment.NumLanes;
        if (lanes <= 0)
        {
            throw new InvalidOperationException(string.Format("Link {0} has no lanes.", segment.LinkID));
        }
        return lanes;
    }

    public static double CalculateSegmentCapacity(FreewaySegment segment, double value, double factor)
    {
        if (segment == null)
        {
            throw new ArgumentNullException(nameof(segment));
        }
        return CalculateLimitedLength(CalculateSpan(segment.StartPosition, segment.EndPosition), GetLaneCount(segment), value, factor);
    }

    public static double CalculateLimitedLength(double length, int lanes, double value, double factor)
    {
        if (length < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }
        if (lanes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(lanes));
        }
        // A non-positive value returns 0 before factor is checked, so factor is validated only
        // when value is positive.
        if (value <= 0d)
        {
            return 0d;
        }
        if (factor <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(factor));
        }
        // Caps the length at value × factor per lane. Length 500, value 1000, factor 0.5 and 2
        // lanes give a limit of 250, so 250 is returned.
        double limit = value * factor / lanes;
        return Math.Min(length, limit);
    }

    public static double CalculateRatio(double length, int lanes, double spacing)
    {
        if (length < 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }
        if (lanes <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(lanes));
        }
        if (spacing <= 0d)
        {
            throw new ArgumentOutOfRangeException(nameof(spacing));
        }
        return length * lanes / spacing;
    }

    /// <summary>
    /// Subtracts the positions before converting with UnitConverter.MetersToFeet; a start equal to
    /// the end is allowed.
    /// </summary>
    public static double CalculateSpan(double start, double end)
    {
        if (end < start)
        {
            throw new ArgumentException("The end position must not be before the start position.");
        }
        double span = end - start;
        return UnitConverter.MetersToFeet(span);
    }

    /// <summary>
    /// Keys the result by link behavior ID and finds each driving behavior through GetPosition(). A
    /// link behavior is left out when that lookup fails or finds null, when its car-following model
    /// is named ExcludedModel in any letter case, or when its capacity is zero or negative. A
    /// network without link behaviors yields an empty dictionary.
    /// </summary>
    public static Dictionary<int, double> GetLinkCapacities(VISSIMNetwork network)
    {
        if (network == null)
        {
            throw new ArgumentNullException(nameof(network));
        }

        var capacities = new Dictionary<int, double>();
        if (network.LinkBehaviorTypes == null)
        {
            return capacities;
        }

        foreach (LinkBehaviorType linkBehavior in network.LinkBehaviorTypes.Values)
        {
            int id = linkBehavior.ID;
            if (!network.DrivingBehaviorTypes.TryGetValue(linkBehavior.GetPosition(), out VISSIMDrivingBehavior behavior) || behavior == null)
            {
                continue;
            }
            if (string.Equals(behavior.carFollowModType, "ExcludedModel", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }
            if (behavior.Capacity <= 0)
            {
                continue;
            }
            capacities[id] = behavior.Capacity;
        }
        return capacities;
    }
}
