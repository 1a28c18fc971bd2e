/*
 * Turns entry and exit segment results for one route into a list of hourly states, and then reads
 * those states back as counts, text summaries and per-lane descriptions. Build copies exit lanes
 * onto entry lanes as their Demand, routes lanes for connector slots at least 3600 apart, adds the
 * remaining entry-segment slots without routing, and sorts everything by start time. For each slot
 * it then creates one LinkState with its entries, exits, queued lanes, ramp measures, segment
 * statistics and bottleneck limit. The counting and summary methods all read the measures of every
 * state through AllMeasures, so they only give results after Build has filled the segments list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using VHelper;

/// <summary>
/// Holds the hourly states of one freeway corridor route and builds text summaries of them.
/// </summary>
internal sealed partial class CorridorSection
{
    /// <summary>
    /// Corridor id, or 0 when Build got no corridor.
    /// </summary>
    private int id;

    /// <summary>
    /// Id of the route's entry path, or 0 when there is none.
    /// </summary>
    private int sourceId;

    private string label;

    /// <summary>
    /// Route passed to Build; it may be null, and then no lane routing is done.
    /// </summary>
    private FreewayPathRecord route;

    /// <summary>
    /// Entry paths for the whole run, each lane carrying the matching exit lane as its Demand.
    /// </summary>
    private List<SegmentLaneSet> vehicles;

    private bool isClosed;

    /// <summary>
    /// One state per time slot, in ascending start-time order once Build returns.
    /// </summary>
    private readonly List<LinkState> segments = new List<LinkState>();

    /// <summary>
    /// Instances are made only through Build.
    /// </summary>
    private CorridorSection()
    {
    }

    /// <summary>
    /// Uses the lane's emissions value as the reach when the index is in range and that value is
    /// positive, and otherwise uses the segment length. For example, index 3 on a segment with
    /// three links, or a lane with emissions 0, both give info.Length().
    /// </summary>
    private static double ReachFlowOrFallback(CorridorSegmentInfo info, int laneIndex)
    {
        return laneIndex >= 0 && laneIndex < info.Links().Count && info.Links()[laneIndex].GetEmissions() > 0d
            ? info.Links()[laneIndex].GetEmissions()
            : info.Length();
    }

    internal int GetId()
    {
        return id;
    }

    private void SetId(int value)
    {
        id = value;
    }

    internal int GetSourceId()
    {
        return sourceId;
    }

    private void SetSourceId(int value)
    {
        sourceId = value;
    }

    internal string GetLabel()
    {
        return label;
    }

    private void SetLabel(string value)
    {
        label = value;
    }

    internal FreewayPathRecord GetRoute()
    {
        return route;
    }

    private void SetRoute(FreewayPathRecord value)
    {
        route = value;
    }

    internal List<LinkState> GetSegments()
    {
        return segments;
    }

    internal List<SegmentLaneSet> GetVehicles()
    {
        return vehicles;
    }

    private void SetVehicles(List<SegmentLaneSet> value)
    {
        vehicles = value;
    }

    internal bool GetIsClosed()
    {
        return isClosed;
    }

    private void SetIsClosed(bool value)
    {
        isClosed = value;
    }

    /// <summary>
    /// Flattens the measures of every state in start-time order; it is lazy, so each count below
    /// enumerates the states again.
    /// </summary>
    internal IEnumerable<ControlRecord> AllMeasures()
    {
        return GetSegments().SelectMany(s => SelectMeasures(s));
    }

    internal int CountAll()
    {
        return AllMeasures().Count();
    }

    /// <summary>
    /// Passing and failing are counted separately, so a measure may fall into neither count.
    /// </summary>
    internal int CountPassing()
    {
        return AllMeasures().Count(m => IsPassing(m));
    }

    internal int CountFailing()
    {
        return AllMeasures().Count(m => IsFailing(m));
    }

    /// <summary>
    /// Builds one corridor section with a state for each hourly time slot.
    /// </summary>
    internal static CorridorSection Build(
        VISSIMNetwork network,
        FreewayCorridorDefinition corridor,
        FreewayPathRecord route,
        IList<SegmentLaneSet> queuedLanes,
        IList<CorridorSegmentInfo> entrySegments,
        IList<CorridorSegmentInfo> exitSegments,
        bool aggregate,
        bool isClosed,
        QueueModel mode)
    {
        // Only the entry and exit segment lists are required; a null network, corridor or route is
        // handled below with null checks.
        if (entrySegments == null) { throw new ArgumentNullException(RuntimeGuard.Lookup(1924633112)); }
        if (exitSegments == null) { throw new ArgumentNullException(RuntimeGuard.Lookup(1924633101)); }

        var section = new CorridorSection();
        section.SetId(corridor?.Id ?? 0);
        section.SetSourceId(route?.GetEntryPath()?.Id ?? 0);
        section.SetLabel(GetRouteName(route));
        section.SetRoute(route);
        section.SetIsClosed(isClosed);

        // The exit paths only supply Demand values for the entry lanes at the same positions, and
        // are then discarded.
        List<SegmentLaneSet> sectionVehicles = SegmentPathBuilder.BuildPaths(entrySegments, aggregate);
        CopyDemands(sectionVehicles, SegmentPathBuilder.BuildPaths(exitSegments, aggregate));
        section.SetVehicles(sectionVehicles);

        // Both link-id sets come from the corridor and are only passed on to lane routing.
        HashSet<long> linkIds = CorridorBuilder.CollectLinkIds(corridor);
        HashSet<long> allLinks = CorridorLinkCollector.CollectAllLinks(corridor);
        List<List<CorridorSegmentInfo>> groups = SegmentPathBuilder.GroupByLevel(entrySegments);

        var routed = new List<KeyValuePair<int, List<SegmentLaneSet>>>();
        // Without both a route and a network, every slot comes from the entry segments and has no
        // routed lanes.
        if (route != null && network != null)
        {
            foreach (int slot in GetConnectorIds(network))
            {
                // Skips a slot that has no lane indices in the entry segments, or that starts less
                // than 3600 after the last routed slot. The connector ids arrive in ascending
                // order, so 0, 1800 and 3600 keep 0 and 3600.
                bool skip = SegmentPathBuilder.FindWindowIndexes(entrySegments, slot) == null
                    || routed.Count > 0 && slot < routed[routed.Count - 1].Key + 3600;
                if (skip)
                {
                    continue;
                }

                // A slot whose routing does not resolve is dropped here, but it can still come
                // back below as an unrouted slot.
                List<SegmentLaneSet> lanes = FreewayRouting.BuildODVolumesFromCalculatedVolumes(network, new[] { route }, linkIds, slot, out bool resolved, allLinks);
                if (resolved)
                {
                    routed.Add(new KeyValuePair<int, List<SegmentLaneSet>>(slot, lanes));
                }
            }
        }

        // Routed slots come first; entry-segment slots are added with null lanes only when no
        // routed slot has the same start.
        var slots = new List<KeyValuePair<int, List<SegmentLaneSet>>>(routed);
        foreach (int slot in GetTimeSlots(entrySegments))
        {
            if (!routed.Any(p => p.Key == slot))
            {
                slots.Add(new KeyValuePair<int, List<SegmentLaneSet>>(slot, null));
            }
        }

        // Sorting makes the states ascend by start time, which the range text and summaries read
        // in this order.
        slots.Sort((x, y) => x.Key.CompareTo(y.Key));

        foreach (KeyValuePair<int, List<SegmentLaneSet>> slot in slots)
        {
            List<int> laneIndices = SegmentPathBuilder.FindWindowIndexes(entrySegments, slot.Key);
            var state = new LinkState();
            state.SetMode(mode ?? QueueModel.Default);
            state.SetStartTime(slot.Key);
            // The sample count is the number of lane indices, and TryGetSegmentVehicles later uses
            // it as the tolerance when comparing queued lanes.
            state.SetSampleCount(laneIndices.Count);
            state.SetEntries(SegmentPathBuilder.BuildPathsFromGroups(entrySegments, slot.Key, aggregate));
            state.SetExits(SegmentPathBuilder.BuildPathsFromGroups(exitSegments, slot.Key, aggregate));
            state.SetQueued(SegmentPathBuilder.SelectLanes(queuedLanes, slot.Key));
            // Each state's entry lanes get their own slot's exit lanes as Demand.
            CopyDemands(state.GetEntries(), state.GetExits());

            // Routed lanes and ramp measures are only applied when this slot was routed and exit
            // paths exist.
            if (slot.Value != null && state.GetExits() != null)
            {
                FreewayRouting.ApplyLanes(state.GetEntries(), slot.Value);
                FreewayRouting.ApplyLanes(state.GetExits(), slot.Value);
                AppendRampRows(state);
            }

            ComputeSegmentStats(state, groups, laneIndices);
            // The limit is null when no bottleneck reach matches this slot and route.
            state.SetLimit(MaxBottleneckReach(corridor, route, slot.Key));
            section.GetSegments().Add(state);
        }

        return section;
    }

    /// <summary>
    /// Returns the largest reach value among bottlenecks and reaches that match the start time and
    /// entry-path id, or null when none match. The route id is null when the route or its entry
    /// path is missing.
    /// </summary>
    private static double? MaxBottleneckReach(FreewayCorridorDefinition corridor, FreewayPathRecord route, int startTime)
    {
        var query = new BottleneckQuery();
        query.startTime = startTime;
        query.routeId = route?.GetEntryPath()?.Id;

        List<double> reaches = (corridor?.Bottleneck?.Bottlenecks ?? new List<CorridorBottleneck>())
            .Where(b => query.MatchesBottleneck(b))
            .SelectMany(b => SelectReaches(b))
            .Where(r => query.MatchesReach(r))
            .Select(r => SelectReachValue(r))
            .ToList();

        return reaches.Count <= 0 ? null : reaches.Max();
    }

    /// <summary>
    /// Builds one lane set per entry index of the first state that has entries. Each set gathers
    /// the first lane at that index from every state that has it, in start-time order, and the
    /// method returns null when no state has entries.
    /// </summary>
    internal List<SegmentLaneSet> MergeVehicleLists()
    {
        List<LinkState> available = GetSegments().Where(s => HasEntries(s)).ToList();
        if (available.Count == 0)
        {
            return null;
        }

        var merged = new List<SegmentLaneSet>(available[0].GetEntries().Count);
        var state = new RampIndexState();
        // The index lives in a holder object so that the HasIndex predicate reads the current loop
        // value.
        for (state.index = 0; state.index < available[0].GetEntries().Count; state.index++)
        {
            var lanes = new SegmentLaneSet(available[0].GetEntries()[state.index].GetSegment());
            foreach (LinkState segment in available.Where(s => state.HasIndex(s)))
            {
                lanes.GetLanes().Add(segment.GetEntries()[state.index].GetLanes()[0]);
            }

            merged.Add(lanes);
        }

        return merged;
    }

    /// <summary>
    /// A current level within 5 of the baseline, as measured by PercentDifference, counts as
    /// Recovered only when the change from previous is significant and previous was at least 5
    /// away; otherwise it is Unchanged. A current level farther away is Changed when the change is
    /// significant, and Persisting when it is not.
    /// </summary>
    internal static ControlKind ClassifyLevel(double baseline, double previous, double current)
    {
        bool significant = IsSignificantChange(previous, current);
        if (FreewayRouting.PercentDifference(current, baseline) < 5d)
        {
            return !significant || !(FreewayRouting.PercentDifference(previous, baseline) >= 5d)
                ? ControlKind.Unchanged
                : ControlKind.Recovered;
        }

        return significant ? ControlKind.Changed : ControlKind.Persisting;
    }

    internal static bool IsSignificantChange(double first, double second)
    {
        // The threshold is the larger of 10 and 1% of the larger value. For 2000 and 1985 the
        // difference of 15 is below the threshold of 20, so the change is not significant; for 120
        // and 102 the difference of 18 reaches the threshold of 10, so it is.
        return Math.Abs(first - second) >= Math.Max(10d, 0.01 * Math.Max(first, second));
    }

    internal bool TryGetSegmentVehicles(int startTime, IList<SegmentLaneSet> expected, out List<SegmentLaneSet> segmentVehicles, out string error)
    {
        // The lookup field named segmentId holds a start time here.
        var lookup = new SegmentLookup();
        lookup.segmentId = startTime;
        segmentVehicles = null;

        LinkState segment = GetSegments().FirstOrDefault(s => lookup.Matches(s));
        // Fails when no state matches the time or the matching state has no entries; the message
        // includes the hour range.
        if (segment?.GetEntries() == null)
        {
            error = RuntimeGuard.Lookup(1924633206) + FormatTimeRange(lookup.segmentId) + RuntimeGuard.Lookup(1924633157);
            return false;
        }

        // The state's queued lanes must match the expected lanes, using the state's sample count
        // as the absolute tolerance.
        if (!AreEquivalent(segment.GetQueued(), expected, segment.GetSampleCount()))
        {
            error = RuntimeGuard.Lookup(1924633160) + GetLabel() + RuntimeGuard.Lookup(1924633511);
            return false;
        }

        segmentVehicles = segment.GetEntries();
        error = null;
        return true;
    }

    /// <summary>
    /// Builds the long summary from several parts in order: the counts over the hours with flow,
    /// then up to two flagged measures, the flagged hours, up to five distinct segment ids, and
    /// finally the name summary.
    /// </summary>
    internal string BuildSummary()
    {
        var holder = new CultureHolder();
        holder.culture = CultureInfo.CurrentCulture;

        List<LinkState> withFlow = GetSegments().Where(s => HasFlow(s)).ToList();
        // When no state has flow, it returns one message if there are no states at all, and
        // otherwise a message naming the route and its full hour range.
        if (withFlow.Count == 0)
        {
            return GetSegments().Count == 0
                ? RuntimeGuard.Lookup(1924633545)
                : RuntimeGuard.Lookup(1924633586) + GetLabel() + RuntimeGuard.Lookup(1924633582) + DescribeSegmentRange(GetSegments()) + RuntimeGuard.Lookup(1924556868);
        }

        var sb = new StringBuilder();
        sb.AppendFormat(
            holder.culture,
            RuntimeGuard.Lookup(1924633413),
            CountAll(),
            CountAll() == 1 ? RuntimeGuard.Lookup(1924572632) : RuntimeGuard.Lookup(1924633740),
            DescribeSegmentRange(withFlow),
            CountPassing(),
            CountFailing());

        List<ControlRecord> flagged = AllMeasures().Where(m => IsFlagged(m)).ToList();
        if (flagged.Count > 0)
        {
            // Describes only the first two flagged measures and adds a trailing marker when there
            // are more than two.
            sb.Append(' ')
              .Append(flagged.Count.ToString(holder.culture))
              .Append(flagged.Count == 1 ? RuntimeGuard.Lookup(1924633831) : RuntimeGuard.Lookup(1924633843))
              .Append(RuntimeGuard.Lookup(1924633813))
              .Append(string.Join(RuntimeGuard.Lookup(1924560001), flagged.Take(2).Select(m => holder.Describe(m))))
              .Append(flagged.Count > 2 ? RuntimeGuard.Lookup(1924633619) : RuntimeGuard.Lookup(1924556868));
        }

        List<LinkState> flaggedSegments = GetSegments().Where(s => IsFlaggedSegment(s)).ToList();
        if (flaggedSegments.Count > 0)
        {
            sb.Append(RuntimeGuard.Lookup(1924633602))
              .Append(DescribeSegmentRange(flaggedSegments))
              .Append(RuntimeGuard.Lookup(1924633686));
        }

        // Segment ids are de-duplicated and sorted so that the first five shown are the lowest.
        List<long> ids = GetSegments()
            .SelectMany(s => SelectSegmentIds(s))
            .Distinct()
            .OrderBy(segmentId => segmentId)
            .ToList();
        if (ids.Count > 0)
        {
            sb.Append(RuntimeGuard.Lookup(1924634027))
              .Append(string.Join(RuntimeGuard.Lookup(1924542309), ids.Take(5).Select(segmentId => FormatId(segmentId))))
              .Append(ids.Count > 5 ? RuntimeGuard.Lookup(1924542316) : string.Empty)
              .Append('.');
        }

        sb.Append(BuildNameSummary());
        return sb.ToString();
    }

    /// <summary>
    /// Returns an empty string when no state is named; otherwise it joins the descriptions of the
    /// named states in start-time order between fixed texts.
    /// </summary>
    internal string BuildNameSummary()
    {
        var format = new FormatState();
        List<LinkState> named = GetSegments().Where(s => IsNamedSegment(s)).ToList();
        if (named.Count == 0)
        {
            return string.Empty;
        }

        format.culture = CultureInfo.CurrentCulture;
        return RuntimeGuard.Lookup(1924634098)
            + string.Join(RuntimeGuard.Lookup(1924542309), named.Select(s => format.Describe(s)))
            + RuntimeGuard.Lookup(1924545334);
    }

    internal string BuildShortSummary()
    {
        // With no measures, a fixed message replaces the counts.
        if (CountAll() == 0)
        {
            return RuntimeGuard.Lookup(1924634073);
        }

        return string.Format(
            CultureInfo.CurrentCulture,
            RuntimeGuard.Lookup(1924633896),
            CountAll(),
            CountAll() == 1 ? RuntimeGuard.Lookup(1924572632) : RuntimeGuard.Lookup(1924633740),
            CountPassing(),
            CountFailing());
    }

    /// <summary>
    /// Finds the state whose half-open range from start to end contains the position, and describes
    /// the first lane at the given index. It returns null when no state matches, the state has no
    /// entries, or the index is out of range.
    /// </summary>
    internal string DescribeSegmentAt(int laneIndex, int position)
    {
        LinkState segment = GetSegments().FirstOrDefault(s => s.GetStartTime() <= position && position < s.GetEndTime());
        if (segment?.GetEntries() == null || laneIndex < 0 || !(laneIndex < segment.GetEntries().Count))
        {
            return null;
        }

        CultureInfo culture = CultureInfo.CurrentCulture;
        SegmentLaneSet lanes = segment.GetEntries()[laneIndex];
        TimeWindowSettings current = lanes.GetLanes()[0];
        // Demand is the exit lane that CopyDemands set, and it may be null.
        TimeWindowSettings demand = current.Demand;

        var sb = new StringBuilder(RuntimeGuard.Lookup(1924633962));
        sb.Append(FormatTimeRange(segment.GetStartTime()))
          .Append(RuntimeGuard.Lookup(1924633950))
          .Append(current.GetSlot().ToString(RuntimeGuard.Lookup(1924548024), culture));
        if (demand != null)
        {
            sb.Append(RuntimeGuard.Lookup(1924634290))
              .Append(demand.GetSlot().ToString(RuntimeGuard.Lookup(1924548024), culture));
        }

        if (current.GetOptionalMin().HasValue)
        {
            // With no demand lane, the comparison value is null and AppendValues leaves out the
            // compared figure.
            int? demandMax = demand?.GetOptionalMax() ?? demand?.GetSlot();
            AppendValues(sb, current.GetOptionalMin().Value, current.GetOptionalMax() ?? current.GetSlot(), demandMax);
        }

        // Lists only the ramps that have an offset in the current lane, labelling each by whether
        // its type is on.
        foreach (TrackEntry ramp in lanes.GetSegment().Ramps)
        {
            if (!current.GetOffsets().TryGetValue(ramp.ID, out int offset))
            {
                continue;
            }

            sb.AppendLine()
              .Append(SignalStateChecks.IsOn(ramp.Type) ? RuntimeGuard.Lookup(1924634271) : RuntimeGuard.Lookup(1924634285))
              .Append(ramp.ID.ToString(CultureInfo.InvariantCulture))
              .Append(RuntimeGuard.Lookup(1924634254))
              .Append(offset.ToString(RuntimeGuard.Lookup(1924548024), culture));

            int? demandOffset = demand != null && demand.GetOffsets().TryGetValue(ramp.ID, out int value)
                ? value
                : null;
            if (demandOffset.HasValue)
            {
                sb.Append(RuntimeGuard.Lookup(1924634290))
                  .Append(demandOffset.Value.ToString(RuntimeGuard.Lookup(1924548024), culture));
            }

            // Percent figures for a ramp need a link volume, which is used as their base.
            if (current.GetLinkVolumes().TryGetValue(ramp.ID, out int volume))
            {
                AppendValues(sb, volume, offset, demandOffset);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Joins start and start plus 3600 in invariant culture; 7200 gives 7200, the separator, then
    /// 10800.
    /// </summary>
    internal static string FormatTimeRange(int start)
    {
        return start.ToString(CultureInfo.InvariantCulture)
            + RuntimeGuard.Lookup(1924544803)
            + (start + 3600).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Appends the base value, then the percent difference of value from that base, and, when a
    /// compare value is present, that value's percent difference from the same base in parentheses.
    /// </summary>
    private static void AppendValues(StringBuilder sb, int baseValue, double value, double? compare)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        sb.Append(RuntimeGuard.Lookup(1924634366))
          .Append(baseValue.ToString(RuntimeGuard.Lookup(1924548024), culture))
          .Append(RuntimeGuard.Lookup(1924634350))
          .Append(FreewayRouting.PercentDifference(value, baseValue).ToString(RuntimeGuard.Lookup(1924566194), culture));
        if (compare.HasValue)
        {
            sb.Append(RuntimeGuard.Lookup(1924634332))
              .Append(FreewayRouting.PercentDifference(compare.Value, baseValue).ToString(RuntimeGuard.Lookup(1924566194), culture))
              .Append(')');
        }
    }

    /// <summary>
    /// Pairs lists and lanes by index up to the shorter length at both levels; extra target lanes
    /// keep their earlier Demand, and a null list changes nothing.
    /// </summary>
    private static void CopyDemands(List<SegmentLaneSet> target, List<SegmentLaneSet> source)
    {
        if (target == null || source == null)
        {
            return;
        }

        for (int i = 0; i < Math.Min(target.Count, source.Count); i++)
        {
            for (int j = 0; j < Math.Min(target[i].GetLanes().Count, source[i].GetLanes().Count); j++)
            {
                target[i].GetLanes()[j].Demand = source[i].GetLanes()[j];
            }
        }
    }

    /// <summary>
    /// Adds measures to the state for each index up to the shorter of the entry and exit lists,
    /// using only the first lane of each. A main measure needs an entry minimum; a ramp measure
    /// needs both a volume and an offset on the entry, and uses an exit offset of 0 when the exit
    /// has none.
    /// </summary>
    private static void AppendRampRows(LinkState state)
    {
        for (int index = 0; index < Math.Min(state.GetEntries().Count, state.GetExits().Count); index++)
        {
            FreewaySegment segment = state.GetEntries()[index].GetSegment();
            TimeWindowSettings entry = state.GetEntries()[index].GetLanes()[0];
            TimeWindowSettings exit = state.GetExits()[index].GetLanes()[0];

            if (entry.GetOptionalMin().HasValue)
            {
                // The baseline is the entry minimum, previous is the exit maximum or slot, and
                // current is the entry maximum or slot.
                state.GetVehicles().Add(CreateMeasure(
                    state.GetStartTime(),
                    index,
                    segment.LinkID,
                    RuntimeGuard.Lookup(1924578857),
                    entry.GetOptionalMin().Value,
                    exit.GetOptionalMax() ?? exit.GetSlot(),
                    entry.GetOptionalMax() ?? entry.GetSlot()));
            }

            foreach (TrackEntry ramp in segment.Ramps)
            {
                if (!entry.GetLinkVolumes().TryGetValue(ramp.ID, out int volume) || !entry.GetOffsets().TryGetValue(ramp.ID, out int offset))
                {
                    continue;
                }

                state.GetVehicles().Add(CreateMeasure(
                    state.GetStartTime(),
                    index,
                    ramp.ID,
                    SignalStateChecks.IsOn(ramp.Type) ? RuntimeGuard.Lookup(1924634175) : RuntimeGuard.Lookup(1924634318),
                    volume,
                    exit.GetOffsets().TryGetValue(ramp.ID, out int exitOffset) ? exitOffset : 0,
                    offset));
            }
        }
    }

    /// <summary>
    /// The start time goes to CycleSeconds, the index to OffsetSeconds and the link id to
    /// StartTime, so anything that reads the record must use the same pairing; the kind comes from
    /// ClassifyLevel on the three levels.
    /// </summary>
    private static ControlRecord CreateMeasure(int startTime, int index, long linkId, string name, int baseline, int previous, int current)
    {
        var record = new ControlRecord();
        record.CycleSeconds(startTime);
        record.OffsetSeconds(index);
        record.StartTime(linkId);
        record.ControlName(name);
        record.GreenTime(baseline);
        record.FlowOne(previous);
        record.FlowTwo(current);
        record.ControlType(ClassifyLevel(baseline, previous, current));
        return record;
    }

    /// <summary>
    /// Fills the state's per-lane-count arrays and its queue, density, timing and spacing figures,
    /// all read from the last of the lane indices.
    /// </summary>
    private static void ComputeSegmentStats(LinkState state, List<List<CorridorSegmentInfo>> groups, List<int> laneIndices)
    {
        // The lane indices must not be empty, because the last one selects the link on every
        // segment.
        int laneIndex = laneIndices[laneIndices.Count - 1];
        List<CorridorSegmentInfo> all = groups.SelectMany(g => g).ToList();

        // The arrays are sized to the largest lane index over all groups plus one, and each group
        // writes the slot given by the lane count of its first segment.
        state.SetFlows(new double[groups.Count == 0 ? 0 : groups.Max(g => MaxLaneIndex(g)) + 1]);
        state.SetCapacities(new double[state.GetFlows().Length]);
        state.SetSpeeds(new double[state.GetFlows().Length]);

        foreach (List<CorridorSegmentInfo> group in groups)
        {
            state.GetFlows()[group[0].LaneCount()] = group.Sum(info => info.Links()[laneIndex].GetDensity());
            state.GetCapacities()[group[0].LaneCount()] = group.Sum(info => ReachFlowOrFallback(info, laneIndex));
            // For each group this takes the smallest, over its segments, of the maximum queue
            // summed across all lane indices.
            state.GetSpeeds()[group[0].LaneCount()] = group.Min(info => laneIndices.Sum(i => info.Links()[i].GetMaxQueue()));
        }

        double queue = 0d;
        bool queued = false;
        // Walks the segments from last to first so that queues chain from one segment to the next
        // in that direction.
        for (int i = all.Count - 1; i >= 0; i--)
        {
            CorridorSegmentInfo info = all[i];
            LinkStatistics link = info.Links()[laneIndex];
            state.SetDensity(state.GetDensity() + link.GetDensity());

            foreach (LinkMetrics metrics in link.GetVehicleMap().Values)
            {
                // Records a timing only for scales above 0.5 at a duration where the segment has a
                // ramp.
                if (metrics.GetScale() > 0.5 && SegmentPathBuilder.HasRampAt(info.Segment(), metrics.GetDuration()))
                {
                    state.GetTimings()[metrics.GetDuration()] = metrics.GetScale();
                }
            }

            // A busy link extends the running queue when the link visited just before it was near
            // capacity, and otherwise starts the queue again. For example, with capacity 100,
            // densities 40, 95 and 95 and queue lengths 0.1, 0.3 and 0.2 in walk order, the queue
            // goes 0.1, then 0.3, then 0.5, so the length becomes 0.5.
            if (link.GetDensity() > 0.5)
            {
                queue = (queued ? queue : 0d) + link.QueueLength;
                state.SetLengthMiles(Math.Max(state.GetLengthMiles(), queue));
                double capacity = ReachFlowOrFallback(info, laneIndex);
                // A link counts as queued at 90% of its reach or more; a reach of 0 never counts
                // as queued.
                queued = capacity > 0d && link.GetDensity() >= 0.9 * capacity;
            }
            else
            {
                queue = 0d;
                queued = false;
            }
        }

        if (all.Count > 0)
        {
            // Spacing is taken from the first segment in the list.
            state.SetSpacing(all[0].Links()[laneIndex].GetOccupancy());
        }
    }

    /// <summary>
    /// Two lists match when they have the same length, the same link id at each position, non-empty
    /// lanes, and first lanes whose slot and offsets agree within tolerance. An offset missing on
    /// one side counts as 0.
    /// </summary>
    private static bool AreEquivalent(IList<SegmentLaneSet> first, IList<SegmentLaneSet> second, int tolerance)
    {
        bool IsWithinTolerance(int x, int y)
        {
            // The allowed gap is the larger of the tolerance and 0.5% of the larger magnitude.
            // With a tolerance of 2, 1000 and 1004 match because 4 is within 5, but 100 and 104 do
            // not because 4 exceeds 2.
            return Math.Abs(x - y) <= Math.Max(tolerance, 0.005 * Math.Max(Math.Abs(x), Math.Abs(y)));
        }

        if (first == null || second == null || first.Count != second.Count)
        {
            return false;
        }

        for (int i = 0; i < first.Count; i++)
        {
            if (first[i]?.GetSegment() == null
                || second[i]?.GetSegment() == null
                || first[i].GetSegment().LinkID != second[i].GetSegment().LinkID
                || first[i].GetLanes().Count == 0
                || second[i].GetLanes().Count == 0)
            {
                return false;
            }

            TimeWindowSettings firstLane = first[i].GetLanes()[0];
            TimeWindowSettings secondLane = second[i].GetLanes()[0];
            if (!IsWithinTolerance(firstLane.GetSlot(), secondLane.GetSlot()))
            {
                return false;
            }

            foreach (long key in firstLane.GetOffsets().Keys.Union(secondLane.GetOffsets().Keys))
            {
                int firstValue = firstLane.GetOffsets().TryGetValue(key, out int a) ? a : 0;
                int secondValue = secondLane.GetOffsets().TryGetValue(key, out int b) ? b : 0;
                if (!IsWithinTolerance(firstValue, secondValue))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Returns distinct connector ids in ascending order, which the 3600 spacing check in Build
    /// relies on; a null dictionary gives no ids.
    /// </summary>
    private static IEnumerable<int> GetConnectorIds(VISSIMNetwork network)
    {
        IEnumerable<LinkModel> links = network.LinkConnectorsDict?.Values;
        return (links ?? Enumerable.Empty<LinkModel>())
            .Where(l => IsConnector(l))
            .SelectMany(l => SelectConnectorIds(l))
            .Distinct()
            .OrderBy(connectorId => connectorId);
    }

    /// <summary>
    /// Callers always pass a non-empty list. A single state gives its hour range, and consecutive
    /// states give the first start, the last end and the count; otherwise each state is described
    /// and the descriptions are joined.
    /// </summary>
    private static string DescribeSegmentRange(IList<LinkState> states)
    {
        if (states.Count == 1)
        {
            return FormatTimeRange(states[0].GetStartTime());
        }

        bool contiguous = states.Zip(states.Skip(1), (x, y) => AreConsecutive(x, y)).All(c => c);
        return contiguous
            ? states[0].GetStartTime().ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924544803)
                + states[states.Count - 1].GetEndTime().ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924536494)
                + states.Count.ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924634157)
            : string.Join(RuntimeGuard.Lookup(1924542309), states.Select(s => DescribeSegment(s)));
    }

    private static IEnumerable<ControlRecord> SelectMeasures(LinkState state)
    {
        return state.GetVehicles();
    }

    /// <summary>
    /// A measure passes when its current level is back within 5 of the baseline (Unchanged or
    /// Recovered), fails when it stays away without a significant change (Persisting); a Changed
    /// measure is neither.
    /// </summary>
    private static bool IsPassing(ControlRecord measure)
    {
        return measure.ControlType() == ControlKind.Unchanged || measure.ControlType() == ControlKind.Recovered;
    }

    private static bool IsFailing(ControlRecord measure)
    {
        return measure.ControlType() == ControlKind.Persisting;
    }

    /// <summary>
    /// A measure whose level is away from the baseline and still changing significantly.
    /// </summary>
    private static bool IsFlagged(ControlRecord measure)
    {
        return measure.ControlType() == ControlKind.Changed;
    }

    private static bool HasFlow(LinkState state)
    {
        return state.GetFlows() != null && state.GetFlows().Any(flow => flow > 0d);
    }

    /// <summary>
    /// An hour whose queue reaches a length above zero.
    /// </summary>
    private static bool IsFlaggedSegment(LinkState state)
    {
        return state.GetLengthMiles() > 0d;
    }

    /// <summary>
    /// The link ids of the failing measures.
    /// </summary>
    private static IEnumerable<long> SelectSegmentIds(LinkState state)
    {
        return state.GetVehicles().Where(IsFailing).Select(measure => measure.StartTime());
    }

    private static string FormatId(long segmentId)
    {
        return segmentId.ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// An hour that a bottleneck reach limits.
    /// </summary>
    private static bool IsNamedSegment(LinkState state)
    {
        return state.GetLimit().HasValue;
    }

    private static bool HasEntries(LinkState state)
    {
        return state.GetEntries() != null && state.GetEntries().Count > 0;
    }

    private static int MaxLaneIndex(List<CorridorSegmentInfo> group)
    {
        return group.Max(info => info.LaneCount());
    }

    private static bool IsConnector(LinkModel link)
    {
        return link is SegmentProfile;
    }

    /// <summary>
    /// The interval start times of the connector's simulation results.
    /// </summary>
    private static IEnumerable<int> SelectConnectorIds(LinkModel link)
    {
        return link.GetLinkSamples().Values.Select(sample => sample.StartTime);
    }

    private static bool AreConsecutive(LinkState first, LinkState second)
    {
        return first.GetEndTime() == second.GetStartTime();
    }

    private static string DescribeSegment(LinkState state)
    {
        return FormatTimeRange(state.GetStartTime());
    }

    private static IEnumerable<CorridorBottleneckReach> SelectReaches(CorridorBottleneck bottleneck)
    {
        return bottleneck.InrixReach ?? new List<CorridorBottleneckReach>();
    }

    private static double SelectReachValue(CorridorBottleneckReach reach)
    {
        return reach.Miles;
    }

    /// <summary>
    /// Prefers the entry path's name, then a prefix followed by the entry path's id, and otherwise
    /// a fixed text when there is no entry path.
    /// </summary>
    private static string GetRouteName(FreewayPathRecord path)
    {
        if (!string.IsNullOrWhiteSpace(path?.GetEntryPath()?.Name))
        {
            return path.GetEntryPath().Name;
        }

        return path?.GetEntryPath() != null
            ? RuntimeGuard.Lookup(1924634112) + path.GetEntryPath().Id.ToString(CultureInfo.InvariantCulture)
            : RuntimeGuard.Lookup(1924634131);
    }

    private sealed partial class BottleneckQuery
    {
        /// <summary>
        /// Null when the route has no entry path.
        /// </summary>
        public int? routeId;

        public int startTime;

        public bool MatchesBottleneck(CorridorBottleneck bottleneck)
        {
            return bottleneck != null && routeId.HasValue && bottleneck.PathId == routeId.Value;
        }

        public bool MatchesReach(CorridorBottleneckReach reach)
        {
            return reach != null && reach.StartTime == startTime;
        }
    }

    private sealed partial class RampIndexState
    {
        /// <summary>
        /// Loop index shared with the predicate in MergeVehicleLists.
        /// </summary>
        public int index;

        public bool HasIndex(LinkState state)
        {
            return index < state.GetEntries().Count && state.GetEntries()[index].GetLanes().Count > 0;
        }
    }

    private sealed partial class SegmentLookup
    {
        public int segmentId;

        public bool Matches(LinkState state)
        {
            return state.GetStartTime() == segmentId;
        }
    }

    private sealed partial class FormatState
    {
        /// <summary>
        /// Culture set only after named states are found, then used by Describe.
        /// </summary>
        public CultureInfo culture;

        /// <summary>
        /// The hour range followed by the limiting reach in miles.
        /// </summary>
        public string Describe(LinkState state)
        {
            return FormatTimeRange(state.GetStartTime()) + " " + state.GetLimit().GetValueOrDefault().ToString("0.##", culture);
        }
    }

    private sealed partial class CultureHolder
    {
        public CultureInfo culture;

        /// <summary>
        /// The measure's name and hour range, then its current level against the baseline.
        /// </summary>
        public string Describe(ControlRecord measure)
        {
            return string.Format(culture, "{0} {1}: {2} / {3}", measure.ControlName(), FormatTimeRange(measure.CycleSeconds()), measure.FlowTwo(), measure.GreenTime());
        }
    }
}
