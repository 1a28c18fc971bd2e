/*
 * Builds SeriesStatistics groups from a routing context and signal parameters. In the first pass,
 * consecutive corridor segments whose weights and offsets stay close merge into one group, and
 * each group collects the corridor link IDs that fall within its run. In the second pass, each
 * route element not on a corridor segment gets its own entry, with demand and capacity summed over
 * its matrix row or column. The result is empty when the schedule segments or the parameters are
 * missing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static class SegmentGroupBuilder
{
    internal static List<SeriesStatistics> BuildSegments(RoutingContext context, SignalParameters parameters)
    {
        var result = new List<SeriesStatistics>();
        if (context?.Schedule()?.GetSegments() == null || parameters == null)
        {
            return result;
        }

        var segments = context.Schedule().GetSegments();
        var weights = parameters.GetWeights();
        var offsets = parameters.GetOffsets();
        // Limits grouping to the shortest of the segments, weights and offsets. If either array is
        // null the count is zero, and no segment groups are made.
        var count = weights == null || offsets == null ? 0 : Math.Min(segments.Count, Math.Min(weights.Length, offsets.Length));
        var effectiveBounds = parameters.GetEffectiveBounds();
        // Splits the connector sequence on whitespace and drops tokens that do not parse or are
        // zero. For example, "12 x 0 15" gives [12, 15].
        var sequenceLinkIds = (context.Schedule().GetEntryPath()?.LinkConnectorSequence ?? string.Empty)
            .Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
            .Select(text => long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedLinkId) ? parsedLinkId : 0L)
            .Where(linkId => linkId != 0L)
            .ToList();

        // If a link ID appears on several segments, the later index wins.
        var indexByLinkId = new Dictionary<long, int>();
        for (var i = 0; i < segments.Count; i++)
        {
            indexByLinkId[segments[i].LinkID] = i;
        }

        var start = 0;
        // Extends the run while both weight and offset stay within 0.5 of the run's first index.
        // When end reaches count, the last run closes. Example: weights [10, 10.3, 11] and offsets
        // [0, 0, 0] give runs [0,2) and [2,3).
        for (var end = 1; end <= count; end++)
        {
            if (end < count && Math.Abs(weights[end] - weights[start]) < 0.5 && Math.Abs(offsets[end] - offsets[start]) < 0.5)
            {
                continue;
            }

            // Picks the segment with the largest EndPosition minus StartPosition; on a tie the
            // earliest one is kept.
            var longest = start;
            for (var k = start + 1; k < end; k++)
            {
                if (segments[k].EndPosition - segments[k].StartPosition > segments[longest].EndPosition - segments[longest].StartPosition)
                {
                    longest = k;
                }
            }

            int? firstUpperBoundIndex = FindFirstIndex(parameters.GetUpperBounds(), start, end);
            // Selects a selection link by position: the first index with an upper bound, else
            // the first with an effective bound, else start. The label stays null when that index
            // is past the last link.
            var sourceIndex = firstUpperBoundIndex ?? FindFirstIndex(effectiveBounds, start, end) ?? start;

            var group = new SeriesStatistics();
            group.SetSampleCount(segments[longest].LinkID);
            group.SetIsFixed(true);
            group.SetLowerBound(FindFirstValue(parameters.GetUpperBounds(), start, end));
            group.SetUpperBound(FindFirstValue(effectiveBounds, start, end));
            group.SetMinimum(weights[start]);
            group.SetMaximum(offsets[start]);
            group.SetLabel(context.Network() != null && sourceIndex < context.Network().GetLinks().Count
                ? context.Network().GetLinks()[sourceIndex].FindByIndex(parameters.GetPhaseCount())?.ModeLabel
                : null);

            // lastIndex is the most recent segment index met in the sequence. Segment links in the
            // run are added, as are non-segment links after a run segment other than its final
            // one. Links before any segment, or after the run's final segment, are left out.
            var lastIndex = -1;
            foreach (var linkId in sequenceLinkIds)
            {
                if (indexByLinkId.TryGetValue(linkId, out var index))
                {
                    lastIndex = index;
                }

                if (lastIndex >= start && lastIndex < end && (indexByLinkId.ContainsKey(linkId) || lastIndex < end - 1))
                {
                    group.GetSamples().Add(linkId);
                }
            }

            // When the sequence adds nothing, for instance because it is empty, the run's own
            // segment link IDs are used instead.
            if (group.GetSamples().Count == 0)
            {
                group.GetSamples().AddRange(segments.Skip(start).Take(end - start).Select(segment => segment.LinkID));
            }

            result.Add(group);
            start = end;
        }

        var segmentLinkIds = new HashSet<long>(segments.Select(segment => segment.LinkID));
        var routes = context.Routes() ?? new List<NetworkElement>();
        // Last values are used when present; otherwise the target values are used.
        var targets = parameters.GetLastValues() ?? parameters.GetTargetValues();

        // Needs both matrices. Skips null elements, zero link IDs, links already covered by
        // segments, and indexes beyond either matrix dimension.
        for (var i = 0; i < routes.Count && parameters.GetDemandMatrix() != null && parameters.GetCapacityMatrix() != null; i++)
        {
            var element = routes[i];
            if (element == null || element.LinkId == 0L || segmentLinkIds.Contains(element.LinkId) ||
                i >= parameters.GetDemandMatrix().GetLength(0) || i >= parameters.GetDemandMatrix().GetLength(1))
            {
                continue;
            }

            var demandSum = 0d;
            var capacitySum = 0d;
            // An origin element sums its row, and any other element sums its column. Example: with
            // 3 routes and element 1 an origin, demandSum is D[1,0]+D[1,1]+D[1,2].
            for (var t = 0; t < routes.Count && t < parameters.GetDemandMatrix().GetLength(0) && t < parameters.GetDemandMatrix().GetLength(1); t++)
            {
                demandSum += element.AcceptsOrigin() ? parameters.GetDemandMatrix()[i, t] : parameters.GetDemandMatrix()[t, i];
                capacitySum += element.AcceptsOrigin() ? parameters.GetCapacityMatrix()[i, t] : parameters.GetCapacityMatrix()[t, i];
            }

            var entry = new SeriesStatistics();
            entry.SetSampleCount(element.LinkId);
            entry.SetIsExcluded(element.AcceptsOrigin());
            // Each per-index value is null when its array is missing or too short for i.
            entry.SetLowerBound(parameters.GetScaledValues() == null || i >= parameters.GetScaledValues().Length
                ? null
                : parameters.GetScaledValues()[i]);
            entry.SetUpperBound(targets == null || i >= targets.Length ? null : targets[i]);
            entry.SetMinimum(demandSum);
            entry.SetMaximum(capacitySum);
            entry.SetLabel(context.Network()?.FindLink(element)?.FindByIndex(parameters.GetPhaseCount())?.ModeLabel);
            entry.GetSamples().Add(element.LinkId);
            // Adds the link number as a second sample only when it is nonzero, differs from LinkId
            // and is not a segment link.
            if (element.GetLinkNumber() != 0L && element.GetLinkNumber() != element.LinkId && !segmentLinkIds.Contains(element.GetLinkNumber()))
            {
                entry.GetSamples().Add(element.GetLinkNumber());
            }

            result.Add(entry);
        }

        return result;
    }

    /// <summary>
    /// Scans [start, end), clipped to the array length, and returns the first index that has a
    /// value. A null array or no value gives null.
    /// </summary>
    private static int? FindFirstIndex(double?[] values, int start, int end)
    {
        for (var index = start; values != null && index < end && index < values.Length; index++)
        {
            if (values[index].HasValue)
            {
                return index;
            }
        }

        return null;
    }

    /// <summary>
    /// Same scan as FindFirstIndex, but returns the value instead of its index.
    /// </summary>
    private static double? FindFirstValue(double?[] values, int start, int end)
    {
        for (var index = start; values != null && index < end && index < values.Length; index++)
        {
            if (values[index].HasValue)
            {
                return values[index];
            }
        }

        return null;
    }
}
