/*
 * Turns corridor segment entries into corridors with one corridor per lane count, whose lanes are
 * time windows. GroupByLevel buckets the entries. Each bucket becomes a SegmentLaneSet anchored on
 * its first entry's segment. BuildRun then folds the chosen link slots of every entry into a
 * TimeWindowSettings that holds rounded totals of link delays and detector weights. ExpandPaths
 * passes finished lane sets to a FreewayAnalyzer to turn them back into segment entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class SegmentPathBuilder
{
    /// <summary>
    /// Slot i of every entry in a group forms lane i, giving one single-slot window per link of the
    /// first entry. Every other entry in the group must have at least that many links, or the
    /// indexing in BuildRun throws.
    /// </summary>
    internal static List<SegmentLaneSet> BuildPaths(
        IList<CorridorSegmentInfo> segments,
        bool primaryDirectionOnly)
    {
        var grouped = GroupByLevel(segments);
        var corridors = new List<SegmentLaneSet>();
        foreach (var runs in grouped)
        {
            var corridor = new SegmentLaneSet(runs[0].Segment());
            for (var i = 0; i < runs[0].Links().Count; i++)
            {
                corridor.GetLanes().Add(BuildRun(runs, new[] { i }, primaryDirectionOnly));
            }

            corridors.Add(corridor);
        }

        return corridors;
    }

    internal static List<SegmentLaneSet> BuildPathsFromGroups(
        IList<CorridorSegmentInfo> segments,
        int intervalSize,
        bool primaryDirectionOnly)
    {
        // When FindWindowIndexes returns null the whole result is null rather than an empty list.
        // Otherwise each group gets exactly one window spanning all the returned slots.
        var indexes = FindWindowIndexes(segments, intervalSize);
        return indexes == null
            ? null
            : GroupByLevel(segments).Select(runs =>
            {
                var corridor = new SegmentLaneSet(runs[0].Segment());
                corridor.GetLanes().Add(BuildRun(runs, indexes, primaryDirectionOnly));
                return corridor;
            }).ToList();
    }

    internal static IList<CorridorSegmentInfo> ExpandPaths(
        IList<SegmentLaneSet> laneSets,
        IReadOnlyDictionary<int, FactorSet> factors,
        double offset)
    {
        // Only the primary scale of each non-null factor set is copied into a fresh FactorSet. The
        // analyzer therefore never receives the caller's instances, and entries with null values
        // are dropped.
        var cloned = new Dictionary<int, FactorSet>();
        if (factors != null)
        {
            foreach (var pair in factors)
            {
                if (pair.Value != null)
                {
                    var factorSet = new FactorSet();
                    factorSet.SetPrimaryScale(pair.Value.GetPrimaryScale());
                    cloned[pair.Key] = factorSet;
                }
            }
        }

        return new FreewayAnalyzer(1e9, offset, null, cloned, null).AnalyzeFacility(laneSets, 0);
    }

    /// <summary>
    /// The slots of the first usable entry that tile exactly the hour from start, in time order,
    /// or null when they do not.
    /// </summary>
    internal static List<int> FindWindowIndexes(IList<CorridorSegmentInfo> segments, int start)
    {
        var first = segments?.FirstOrDefault(segment => segment?.Segment() != null && segment.Links() != null);
        if (first == null)
        {
            return null;
        }

        return FindContiguousRange(Enumerable.Range(0, first.Links().Count), start,
            index => first.Links()[index].StartTime, index => first.Links()[index].EndTime);
    }

    /// <summary>
    /// A detector counts in the primary direction unless it sits at one of the segment's off-ramps.
    /// </summary>
    private static bool IsPrimaryDirectionDetector(FreewaySegment segment, long linkId)
    {
        var ramp = segment?.FindRamp(linkId);
        return ramp == null || !SignalStateChecks.IsOff(ramp.Type);
    }

    internal static bool HasRampAt(FreewaySegment segment, long linkId)
    {
        // A null segment or a missing ramp yields false. Otherwise the result depends only on
        // whether the ramp's type counts as on.
        var ramp = segment?.FindRamp(linkId);
        return ramp != null && SignalStateChecks.IsOn(ramp.Type);
    }

    internal static List<List<CorridorSegmentInfo>> GroupByLevel(IList<CorridorSegmentInfo> segments)
    {
        // SortedDictionary returns groups in ascending lane-count order, while entries inside a
        // group keep their input order. A null list gives an empty result.
        var groups = new SortedDictionary<int, List<CorridorSegmentInfo>>();
        foreach (var segment in segments ?? Enumerable.Empty<CorridorSegmentInfo>())
        {
            if (segment?.Segment() == null || segment.Links() == null)
            {
                continue;
            }

            if (!groups.TryGetValue(segment.LaneCount(), out var runs))
            {
                groups.Add(segment.LaneCount(), runs = new List<CorridorSegmentInfo>());
            }

            runs.Add(segment);
        }

        return groups.Values.ToList();
    }

    private static TimeWindowSettings BuildRun(
        List<CorridorSegmentInfo> runs,
        IList<int> segmentIndexes,
        bool primaryDirectionOnly)
    {
        // Ramp checks and the primary-direction test always use the first entry's segment, even
        // while later entries are being summed.
        var firstSegment = runs[0].Segment();
        double sectionDistance = 0.0;
        var detectorDistance = new Dictionary<long, double>();
        var lengths = new double[runs.Count];

        // Worked example with one slot: entry A has delay 10 and a ramp weight of 3 under key 5,
        // and entry B has delay 12 and weight 4 under key 5. That gives lengths [13, 16],
        // sectionDistance 10 and detectorDistance[5] = 7.
        for (var runIndex = 0; runIndex < runs.Count; runIndex++)
        {
            foreach (var segmentIndex in segmentIndexes)
            {
                var subsegment = runs[runIndex].Links()[segmentIndex];
                lengths[runIndex] += subsegment.GetDelay();
                // Only the first entry feeds sectionDistance, while lengths tracks every entry
                // separately.
                if (runIndex == 0)
                {
                    sectionDistance += subsegment.GetDelay();
                }

                foreach (var metrics in subsegment.GetVehicleMap().Values)
                {
                    // TryGetValue leaves distance at 0 for a new key, so weights sharing a key add
                    // up across all entries and slots.
                    detectorDistance.TryGetValue(metrics.GetDuration(), out var distance);
                    detectorDistance[metrics.GetDuration()] = distance + metrics.GetWeight();
                    if (HasRampAt(firstSegment, metrics.GetDuration()))
                    {
                        lengths[runIndex] += metrics.GetWeight();
                    }
                }
            }
        }

        var totalDistance = detectorDistance.Where(pair => IsPrimaryDirectionDetector(firstSegment, pair.Key))
            .Sum(pair => pair.Value);

        var primaryDirection = firstSegment.SegmentType == FreewaySegmentType.Multiple;
        // Continuing the example, a Multiple segment with primaryDirectionOnly gives the largest
        // entry length, 16. Otherwise the result is 10 plus 7 when key 5 passes
        // IsPrimaryDirectionDetector, which is 17.
        var maxDistance = primaryDirectionOnly && primaryDirection
            ? lengths.Max()
            : sectionDistance + totalDistance;

        // Start and end times come from the first and last listed slots of the first entry, so the
        // indexes are expected in time order.
        var run = new TimeWindowSettings
        {
            StartTime = runs[0].Links()[segmentIndexes[0]].StartTime,
            EndTime = runs[0].Links()[segmentIndexes[segmentIndexes.Count - 1]].EndTime
        };
        run.SetSlot(Round(maxDistance));
        if (primaryDirection)
        {
            run.SetOptionalId(Round(sectionDistance));
        }

        foreach (var pair in detectorDistance)
        {
            run.GetOffsets()[pair.Key] = Round(pair.Value);
        }

        return run;
    }

    /// <summary>
    /// Returns the items that tile exactly [start, start + 3600) without gaps, or null. For start
    /// 0, items 0–1800 and 1800–3600 succeed. Items 0–1800 and 2000–3600 fail on the gap, and an
    /// item from −100 to 900 fails because it does not begin at start.
    /// </summary>
    private static List<T> FindContiguousRange<T>(
        IEnumerable<T> items,
        int start,
        Func<T, int> startSelector,
        Func<T, int> endSelector)
    {
        if (items == null)
        {
            return null;
        }

        var end = start + 3600;
        var result = new List<T>();
        var current = start;
        foreach (var item in items
                     .Where(item => item != null && endSelector(item) > start && startSelector(item) < end)
                     .OrderBy(startSelector))
        {
            if (startSelector(item) != current || endSelector(item) > end)
            {
                return null;
            }

            result.Add(item);
            current = endSelector(item);
        }

        return result.Count > 0 && current == end ? result : null;
    }

    private static int Round(double value)
    {
        // Negative values clamp to 0, and Math.Round uses banker's rounding, so 2.5 becomes 2 and
        // 3.5 becomes 4.
        return (int)Math.Round(Math.Max(0, value));
    }

    /// <summary>
    /// Keeps, for each lane set, the lanes whose window starts at the given time; a null list gives
    /// null.
    /// </summary>
    internal static List<SegmentLaneSet> SelectLanes(IList<SegmentLaneSet> laneSets, int startTime)
    {
        if (laneSets == null)
        {
            return null;
        }

        return laneSets.Select(laneSet =>
        {
            var selected = new SegmentLaneSet(laneSet.GetSegment());
            selected.GetLanes().AddRange(laneSet.GetLanes().Where(lane => lane.StartTime == startTime));
            return selected;
        }).ToList();
    }
}
