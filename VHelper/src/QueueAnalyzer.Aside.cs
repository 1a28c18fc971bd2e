/*
 * Parts of QueueAnalyzer moved unchanged out of QueueAnalyzer.cs: the route-link grouping, label
 * and merge, the connector search, the result record with its pass/fail comparisons and the lane
 * summaries. They call about fifty small key, filter and state members (RecordLaneKey,
 * IsInWindow, DelayOf, MatchesPrimary, ...) that exist nowhere and whose rules the code does not
 * show, ObjectMetadata setters (SetOwner, SetNotes, ...) that exist nowhere, and BottleneckInputs
 * under other names (Link, SegmentIndex, StartMinute, PrimaryOffsets, SecondaryOffsets, ...) that
 * match several of its getters equally; FreewayAnalysis.GetSegmentName, FindSegmentIndex and
 * EstimateDischarge exist nowhere either. Nothing calls these parts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class QueueAnalyzer
{
        /// <summary>
        /// Walks the links after IncludeLink filtering and LinkOrderKey sorting. Each link either
        /// joins the most recent group or starts a new one, so earlier groups are never reopened. A
        /// link is considered for joining only when its start lies within 1610.344 m of the group's
        /// first start. Example: starts 0, 700, 1700 give groups {0, 700} and {1700}, because 1700
        /// is too far from 0. A null sequence yields an empty list.
        /// </summary>
        internal static List<List<RouteLink>> GroupByProximity(IEnumerable<RouteLink> links)
        {
            var groups = new List<List<RouteLink>>();

            foreach (RouteLink link in (links ?? Enumerable.Empty<RouteLink>())
                .Where(IncludeLink)
                .OrderBy(LinkOrderKey))
            {
                // Only the last group is tested, which depends on the ordering applied above.
                List<RouteLink> last = groups.Count > 0 ? groups[groups.Count - 1] : null;
                bool join = false;

                if (last != null && link.StartPosition() - last[0].StartPosition() <= 1610.344)
                {
                    RouteLink previous = last[last.Count - 1];
                    double gap = link.StartPosition() - previous.StartPosition();
                    // The names must match and the earlier end name must be non-null, so two null
                    // names never count as continuing.
                    bool continues = previous.EndName() != null && previous.EndName() == link.StartName();
                    // Counts the link's primary items whose GetThreshold lies more than 160.9344 m
                    // before the previous link's start.
                    int earlier = link.PrimaryItems().Count(item => item.GetThreshold() < previous.StartPosition() - 160.9344);
                    // && binds tighter than ||. A link joins on a start gap of at most 805.672 m,
                    // or when it continues the previous link and a strict majority of its primary
                    // items are earlier. Example: with 4 items and 2 earlier, 4 > 4 fails.
                    join = gap <= 805.672 || continues && 2 * earlier > link.PrimaryItems().Count;
                }

                if (join)
                    last.Add(link);
                else
                    groups.Add(new List<RouteLink> { link });
            }

            return groups;
        }

        /// <summary>
        /// Returns null for null segments or when no group yields a name. Each group that passes
        /// IncludeChain becomes a list of distinct segment names for its links whose index passes
        /// IsPositiveIndex. Empty lists are dropped, and the rest are rendered by LabelListText,
        /// joined with a separator and wrapped in a prefix and suffix.
        /// </summary>
        internal static string BuildGroupLabel(IList<FreewaySegment> segments, IEnumerable<RouteLink> links)
        {
            if (segments == null)
                return null;

            List<string> labels = GroupByProximity(links)
                .Where(IncludeChain)
                .Select(chain => chain
                    .Select(link => FreewayAnalysis.FindSegmentIndex(segments, link))
                    .Where(IsPositiveIndex)
                    .Select(index => FreewayAnalysis.GetSegmentName(segments[index]))
                    .Distinct()
                    .ToList())
                .Where(HasLabels)
                .Select(LabelListText)
                .ToList();

            return labels.Count == 0
                ? null
                : RuntimeGuard.Lookup(1924593514) + string.Join(RuntimeGuard.Lookup(1924593854), labels) + RuntimeGuard.Lookup(1924593813);
        }

        /// <summary>
        /// A null chain or one with fewer than two links returns the anchor object itself, not a
        /// copy. Otherwise a new link takes the anchor's positions, names and secondary items.
        /// </summary>
        internal static RouteLink MergeRecords(IList<RouteLink> chain, RouteLink anchor)
        {
            if (chain == null || !(chain.Count > 1))
                return anchor;

            var merged = new RouteLink();
            merged.StartPosition(anchor.StartPosition());
            merged.StartName(anchor.StartName());
            merged.EndPosition(anchor.EndPosition());
            merged.EndName(anchor.EndName());
            merged.SecondaryItems().AddRange(anchor.SecondaryItems());

            // Records from every chain link are grouped by RecordLaneKey and visited in GroupKey
            // order. From each group only the record first by RecordTimeKey is kept, so the merged
            // link has one primary item per key.
            foreach (IGrouping<int, RunOptions> group in chain
                .SelectMany(ChainRecords)
                .GroupBy(RecordLaneKey)
                .OrderBy(GroupKey))
            {
                merged.PrimaryItems().Add(group.OrderBy(RecordTimeKey).First());
            }

            return merged;
        }

        /// <summary>
        /// Gathers ids of segments passing IsInRange, from the start of the segment at segmentIndex
        /// to referenceDistance plus 804.672 m, with duplicates removed. segmentIndex must be
        /// valid. With no network only these ids are returned.
        /// </summary>
        internal static List<long> CollectConnectorIds(VISSIMNetwork network, IList<FreewaySegment> segments, int segmentIndex, double referenceDistance)
        {
            var state = new ConnectorSearchState();
            state.StartPosition = segments[segmentIndex].StartPosition;
            state.EndPosition = referenceDistance + 804.672;

            List<long> ids = segments
                .Where(state.IsInRange)
                .Select(SegmentIdOf)
                .Distinct()
                .ToList();

            if (network == null)
                return ids;

            // Both sets must be filled before IsNearbyConnector runs, which is why they are built
            // after the null-network return.
            state.SegmentLinkIds = new HashSet<long>(segments.Select(SegmentLinkIdOf));
            state.NearbySegmentIds = new HashSet<long>(ids);

            // Nearby connector ids are appended after the segment ids, sorted ascending. This
            // appended part is not passed through Distinct.
            ids.AddRange(network.Connectors.Values
                .Where(state.IsNearbyConnector)
                .Select(ConnectorIdOf)
                .OrderBy(LongIdentity));

            return ids;
        }

        /// <summary>
        /// Max throws on an empty sequence, so an empty entry list returns the fallback instead.
        /// </summary>
        internal static double MaxDelayOrFallback(RunOptions options, double fallback)
        {
            return options.GetEntries().Count > 0
                ? options.GetEntries().Max(entry => ThresholdDelayOf(entry))
                : fallback;
        }

        /// <summary>
        /// Validates the inputs, fills header fields, and derives a model start and end minute from
        /// the profile's selected ids, read as seconds after inputs.StartMinute(). It then reads
        /// the link's primary and secondary items, adds one ConnectorRecord per selected time,
        /// aggregates the rows and finally runs AddComparisons. Without profile ids it returns
        /// early with no rows.
        /// </summary>
        internal static LinkRecord BuildResultRecord(BottleneckInputs inputs)
        {
            var state = new ResultBuildState();

            // Null inputs also throw here, because inputs?.Segments() is null in that case.
            if (inputs?.Segments() == null || inputs.Link() == null)
                throw new ArgumentNullException(RuntimeGuard.Lookup(1924593723));

            state.Segments = inputs.Segments();

            // SegmentIndex must lie in [0, Segments.Count).
            if (inputs.SegmentIndex() < 0 || !(inputs.SegmentIndex() < state.Segments.Count))
                throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924593708), RuntimeGuard.Lookup(1924593681));

            state.Parameters = inputs.Model() ?? QueueModel.Default;
            RenderSettings2 settings = inputs.Settings() ?? RenderSettings2.Create();
            RouteLink link = inputs.Link();
            FreewaySegment segment = state.Segments[inputs.SegmentIndex()];
            state.ReferenceDistance = link.StartPosition();

            var result = new LinkRecord { Name = FreewayAnalysis.GetSegmentName(segment) };
            result.SetTicks(segment.LinkID);
            result.SetLanes(inputs.SegmentIndex());
            // SetSegments receives the lane count, clamped to at least 1; AddComparisons
            // multiplies per-lane values by it.
            result.SetSegments(Math.Max(1, segment.NumLanes));
            result.SetLength(state.ReferenceDistance);
            result.SetFirstIndex(inputs.Discharge());
            result.SetDischarge(inputs.DischargeSource());
            result.SetLabel(inputs.DischargeLabel());
            // The classification is kept only when the discharge source is measured. Otherwise the
            // default BottleneckClass is stored.
            result.SetProfile(IsMeasured(inputs.DischargeSource()) ? inputs.Classification() : default(BottleneckClass));
            state.Result = result;

            state.Result.Weights().AddRange(inputs.Weights() ?? Enumerable.Empty<KeyValuePair<string, double>>());

            SpeedProfile2 profile = inputs.SpeedProfile();
            state.StartMinute = null;
            state.EndMinute = null;

            // StartMinute and EndMinute stay null without selected ids. Example: StartMinute 420
            // and ids [0, 300, 600] give 420 and 420 + round(900/60) = 435. Math.Round rounds
            // halves to even, so 30 s gives 0 and 90 s gives 2.
            if (profile != null && profile.GetSelectedIds().Count > 0)
            {
                Dictionary<int, int> intervals = ComputeIntervals(profile.GetSelectedIds());
                int lastTime = profile.GetSelectedIds()[profile.GetSelectedIds().Count - 1];
                state.StartMinute = inputs.StartMinute() + (int)Math.Round(profile.GetSelectedIds()[0] / 60d);
                state.EndMinute = inputs.StartMinute() + (int)Math.Round((lastTime + intervals[lastTime]) / 60d);
            }

            state.Result.SetFirstIndex(state.StartMinute);
            state.Result.SetCapacity(state.EndMinute);

            // Min and max numbers are read only when primary items exist. The flow may be replaced
            // below by the peak delay.
            if (link.PrimaryItems().Count > 0)
            {
                state.Result.SetFlow(link.MinNumber());
                state.Result.SetDensity(link.MaxNumber());
            }

            // IsInWindow reads StartMinute and EndMinute, so those must be set before this query
            // runs.
            List<RunOptions> windowItems = link.PrimaryItems()
                .Where(state.IsInWindow)
                .OrderBy(RecordOrderKey)
                .ToList();

            if (windowItems.Count > 0)
            {
                var search = new LaneSearchState();
                int start = windowItems[0].GetLaneCount();
                int end = windowItems[windowItems.Count - 1].GetSegmentIndex();
                // latest stands in for the end minute when the profile gives none. It is the
                // larger of link.MaxNumber() and the highest RecordPeakKey over secondary items,
                // or 0 when there are none.
                int latest = Math.Max(
                    link.MaxNumber(),
                    link.SecondaryItems().Count > 0 ? link.SecondaryItems().Max(item => RecordPeakKey(item)) : 0);

                search.LaneNumber = start;

                RunOptions next;
                // Follows a chain of records. Each pass takes the first primary item matching the
                // current LaneNumber, else the first matching secondary item, and moves LaneNumber
                // to that record's GetLaneCount. The loop ends only when neither list matches.
                while ((next = link.PrimaryItems().FirstOrDefault(search.MatchesPrimary)
                        ?? link.SecondaryItems().FirstOrDefault(search.MatchesSecondary)) != null)
                {
                    search.LaneNumber = next.GetLaneCount();
                }

                // Example: StartMinute 420 and a chain ending at 410 set Active and a cost of 420.
                // An end of 440 with EndMinute 435 sets Enabled and a limit of 435.
                state.Result.SetActive(state.StartMinute.HasValue && search.LaneNumber < state.StartMinute.Value);
                state.Result.SetPriority(search.LaneNumber);
                start = search.LaneNumber;
                state.Result.SetCost(state.StartMinute.HasValue ? Math.Max(start, state.StartMinute.Value) : start);
                state.Result.SetEnabled(state.EndMinute.HasValue ? end >= state.EndMinute.Value : end >= latest);
                state.Result.SetLimit(state.EndMinute.HasValue ? Math.Min(end, state.EndMinute.Value) : end);
                state.Result.SetSpeed(windowItems.Max(item => state.PeakValueOf(item)));
                state.Result.SetIterations(windowItems.Sum(item => state.CountOf(item)));

                // StartMinute.Value is safe here because IsActive requires StartMinute to have a
                // value.
                if (state.Result.IsActive())
                {
                    state.Result.Tags().Add(RuntimeGuard.Lookup(1924593763) + FormatCount(state.StartMinute.Value)
                        + RuntimeGuard.Lookup(1924593741) + FormatCount(start) + RuntimeGuard.Lookup(1924594091));
                }
            }

            // GroupBy yields one group per key, and each group's first record is stored.
            state.RecordsByLane = link.PrimaryItems()
                .GroupBy(RecordGroupKey)
                .ToDictionary(GroupKeyOf, GroupFirstRecord);
            // ToDictionary throws when the same RunOptions appears twice among the windowed
            // secondary items.
            state.DelayByRecord = link.SecondaryItems()
                .Where(state.IsInWindow)
                .ToDictionary(RecordIdentity, state.DelayOf);
            state.Result.SetRank(inputs.StartMinute());

            // Only looked up when a model start minute exists.
            RunOptions startRecord = state.StartMinute.HasValue
                ? link.SecondaryItems().FirstOrDefault(state.StartsAtWindow)
                : null;

            if (startRecord != null)
            {
                // A delay below 0.5 on an allowed record is replaced by
                // FreewayAnalysis.EstimateDischarge; otherwise the delay itself is stored.
                double delay = state.DelayOf(startRecord);
                state.Result.SetCapacity(delay < 0.5 && startRecord.GetAllowed()
                    ? FreewayAnalysis.EstimateDischarge(state.Segments, startRecord, state.ReferenceDistance, state.Parameters)
                    : delay);
            }

            if (state.DelayByRecord.Count > 0)
            {
                // OrderByDescending is stable, so equal delays resolve to the first in dictionary
                // enumeration order.
                KeyValuePair<RunOptions, double> peak = state.DelayByRecord.OrderByDescending(PairValue).First();
                state.Result.SetFlow(peak.Value);
                state.Result.SetHeadway(peak.Key.GetLaneCount());
            }

            // Without profile ids no rows are added, so AddComparisons sees no records and reports
            // most checks as not applicable.
            if (profile == null || profile.GetSelectedIds().Count == 0)
            {
                state.Result.Tags().Add(RuntimeGuard.Lookup(1924594125));
                AddComparisons(state.Result, settings, state.Parameters);
                return state.Result;
            }

            Dictionary<int, int> durations = ComputeIntervals(profile.GetSelectedIds());
            // Example: intervals of 300, 300 and 900 seconds give a Multiplier of 15.
            state.Result.SetMultiplier((int)Math.Round(durations.Values.Max() / 60d));

            foreach (int time in profile.GetSelectedIds())
            {
                var timing = new SpanTiming();
                // Each row spans its own time plus that time's interval, both rounded to whole
                // minutes.
                timing.StartMinute = inputs.StartMinute() + (int)Math.Round(time / 60d);
                timing.EndMinute = timing.StartMinute + (int)Math.Round(durations[time] / 60d);

                double?[] averages = profile.GetAverages(time);
                double?[] speeds = profile.GetSpeeds(time);

                // SecondaryOffsets are passed as the competing link starts and PrimaryOffsets as
                // link ends, which join the reference distance as primary offsets.
                QueueSpan span = FindNearestSpan(
                    state.Segments,
                    SplitIntoSpans(state.Segments, averages, state.Parameters.SlowSpeedMph()),
                    inputs.SegmentIndex(),
                    state.ReferenceDistance,
                    inputs.SecondaryOffsets(),
                    inputs.PrimaryOffsets());

                var row = new ConnectorRecord();
                row.SetRowIndex(timing.StartMinute);
                row.SetColumnIndex(timing.EndMinute);
                row.SetIsHidden(span != null);
                // MaxSpeed is null without averages, 0 when no span was found, and otherwise the
                // weighted length over the span.
                row.SetMaxSpeed(averages != null
                    ? (double?)(span == null ? 0d : SumWeightedLength(state.Segments, averages, span.GetStartPosition(), span.GetEndPosition(), state.Parameters))
                    : null);
                // Miles from the span start up to the reference distance, clamped at 0. Example:
                // 8000 and 4781.312 give 2.0.
                row.SetMaxDistance(span != null ? Math.Max(0d, state.ReferenceDistance - span.GetStartPosition()) / 1609.344 : 0d);
                // The speed at the bottleneck's own segment, or null when the array is missing or
                // too short.
                row.SetSpacingRatio(speeds == null || inputs.SegmentIndex() >= speeds.Length ? null : speeds[inputs.SegmentIndex()]);

                List<RunOptions> overlapping = link.SecondaryItems().Where(timing.Overlaps).ToList();

                // IsEnabled, IsLocked, MinSpeed and MinDistance are set only when some secondary
                // item overlaps the row's minutes.
                if (overlapping.Count > 0)
                {
                    row.SetIsEnabled(true);
                    row.SetIsLocked(overlapping.Any(state.ReachesEnd));
                    row.SetMinSpeed(overlapping.Average(item => state.QueueDelayOf(item)));
                    row.SetMinDistance(overlapping.Average(item => state.QueueLengthOf(item)));
                }

                state.Result.Records().Add(row);
            }

            List<ConnectorRecord> active = state.Result.Records().Where(ResultFilter).ToList();
            List<double> values = state.Result.Records().Where(ResultHasValue).Select(ResultValue).ToList();
            // Cost becomes the largest row value, or null when no row passes ResultHasValue.
            state.Result.SetCost(values.Count <= 0 ? (double?)null : values.Max());

            if (active.Count > 0)
            {
                // Rows follow the selected-id order, so Quota is the first active row's start
                // minute and Budget the last active row's end minute.
                state.Result.SetQuota(active.First().GetRowIndex());
                state.Result.SetBudget(active.Last().GetColumnIndex());
                // IsHidden is read from the last row overall, whether or not that row is active.
                state.Result.SetLocked(state.Result.Records().Last().GetIsHidden());
                state.Result.SetRatio(active.Max(item => ResultMax(item)));

                List<ConnectorRecord> inWindow = active.Where(state.IsInWindow).Where(ResultPredicate).ToList();
                // Active rows inside the window are preferred. The rows passing ResultCountFilter
                // are used only when none qualify, and a tag records that fallback.
                List<ConnectorRecord> chosen = inWindow.Count > 0 ? inWindow : active.Where(ResultCountFilter).ToList();

                if (chosen.Count > 0)
                {
                    state.Result.SetDensity(chosen.Average(item => ResultAverage(item)));
                    state.Result.SetCycles(chosen.Count);

                    if (inWindow.Count == 0)
                        state.Result.Tags().Add(RuntimeGuard.Lookup(1924594002));
                }
            }

            // The stable descending order picks the earliest among equal keys. Priority and
            // Interval come from that row.
            ConnectorRecord longest = state.Result.Records()
                .Where(ResultOpenFilter)
                .OrderByDescending(ResultOrderKey)
                .FirstOrDefault();

            if (longest != null)
            {
                state.Result.SetPriority(longest.GetMaxSpeed());
                state.Result.SetInterval(longest.GetRowIndex());
            }

            if (!state.Result.Records().Any(ResultAnyFilter))
                state.Result.Tags().Add(RuntimeGuard.Lookup(1924594397));

            AddComparisons(state.Result, settings, state.Parameters);
            return state.Result;
        }

        /// <summary>
        /// Appends the discharge, match, start, end and speed rows to Conflicts() in that order,
        /// then the rows from AddRemainingComparisons. The match check reads Conflicts()[0] as the
        /// discharge row, so this order must be kept. Afterwards two cases can turn every row to
        /// NotApplicable.
        /// </summary>
        private static void AddComparisons(LinkRecord record, RenderSettings2 settings, QueueModel model)
        {
            var context = new TimeContext();
            context.Time = settings;

            bool hasQuota = record.Quota().HasValue;
            // Example: a GetMaxAngle of 5 and a Multiplier of 15 make intervals too wide. Start
            // and end offsets are then shown but not judged.
            bool tooWide = record.Multiplier() > 2 * context.Time.GetMaxAngle();
            string tooWideNote = RuntimeGuard.Lookup(1924594279)
                + record.Multiplier().ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924594249)
                + context.Time.GetMaxAngle().ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924594564);
            bool hasRecords = record.Records().Count > 0;
            bool hasCost = record.FifthIndex().HasValue;
            string missing = hasRecords && record.ThirdIndex().HasValue
                ? RuntimeGuard.Lookup(1924594648)
                : RuntimeGuard.Lookup(1924588731);

            var discharge = new ObjectMetadata { Name = RuntimeGuard.Lookup(1924594491) };
            // Without an Offset or a measured source the description is a fixed text. Otherwise it
            // shows the per-lane and total values, the label when one exists, and a class
            // description when (int)Profile() is below 3.
            discharge.SetDescription(!record.Offset().HasValue || !IsMeasured(record.Discharge())
                ? RuntimeGuard.Lookup(1924594462)
                : FormatPerLaneAndTotal(record.Offset().Value, record.Segments())
                    + (string.IsNullOrEmpty(record.Label()) ? string.Empty : RuntimeGuard.Lookup(1924542309) + record.Label())
                    + ((int)record.Profile() < 3
                        ? RuntimeGuard.Lookup(1924536494) + BottleneckAnalysis.DescribeClass(record.Profile()) + RuntimeGuard.Lookup(1924536465)
                        : string.Empty));
            discharge.SetCategory(!record.Density().HasValue
                ? (hasRecords ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924594443))
                : FormatPerLaneAndTotal(record.DensityPerLane().Value, record.Segments())
                    + RuntimeGuard.Lookup(1924542309)
                    + Pluralize(record.Cycles(), RuntimeGuard.Lookup(1924594558)));
            discharge.SetSource(FormatPercent(context.Time.GetSnapTolerance()));

            // There are three outcomes. With no observed discharge the row is NotApplicable. With
            // no model density it fails only when rows exist, and shows Cost per lane where
            // available. Otherwise the relative difference is judged.
            if (!record.Offset().HasValue || !IsMeasured(record.Discharge()))
            {
                discharge.SetOwner(PassFailState.NotApplicable);
                discharge.SetNotes(RuntimeGuard.Lookup(1924594543));
            }
            else if (!record.Density().HasValue)
            {
                discharge.SetOwner(hasRecords ? PassFailState.Fail : PassFailState.NotApplicable);
                discharge.SetNotes(!hasRecords
                    ? null
                    : RuntimeGuard.Lookup(1924594912)
                        + (!record.Cost().HasValue
                            ? RuntimeGuard.Lookup(1924545334)
                            : RuntimeGuard.Lookup(1924594743)
                                + FormatPerLaneAndTotal(record.Cost().Value / record.Segments(), record.Segments())
                                + RuntimeGuard.Lookup(1924594706)));
            }
            else
            {
                // Example: Offset 2000 and DensityPerLane 1850 give −0.075, shown as −7.5%, which
                // passes at a tolerance of 0.1. An Offset of 0 gives an infinite or NaN
                // difference, and NaN fails the comparison.
                double difference = (record.DensityPerLane().Value - record.Offset().Value) / record.Offset().Value;
                discharge.SetKind(FormatSignedPercent(difference));
                discharge.SetOwner(Math.Abs(difference) <= context.Time.GetSnapTolerance() ? PassFailState.Pass : PassFailState.Fail);

                if (discharge.Owner() == PassFailState.Fail)
                    discharge.SetNotes(difference > 0d ? RuntimeGuard.Lookup(1924595146) : RuntimeGuard.Lookup(1924594752));
            }

            // String concatenation treats null Notes() as empty, so this works whether or not a
            // note was set above.
            if (discharge.Owner() == PassFailState.Fail && record.Profile() == BottleneckClass.Low)
                discharge.SetNotes(discharge.Notes() + RuntimeGuard.Lookup(1924595390));

            record.Conflicts().Add(discharge);

            List<ConnectorRecord> candidates = record.Records().Where(context.IsCandidate).ToList();
            int matched = candidates.Count(context.IsMatched);

            var match = new ObjectMetadata { Name = RuntimeGuard.Lookup(1924595256) };
            // A null Flow fails the ≥ 0.5 test, so null is shown like a small value. When Flow is
            // shown, Headway must have a value.
            match.SetDescription(!(record.Flow() >= 0.5)
                ? RuntimeGuard.Lookup(1924544722)
                : RuntimeGuard.Lookup(1924595222) + FormatNumber(record.Flow().Value)
                    + RuntimeGuard.Lookup(1924595226) + FormatCount(record.Headway().Value));
            match.SetCategory(!(record.Threshold() >= 0.5)
                ? (hasRecords ? RuntimeGuard.Lookup(1924544722) : RuntimeGuard.Lookup(1924594443))
                : RuntimeGuard.Lookup(1924595222) + FormatNumber(record.Threshold().Value)
                    + RuntimeGuard.Lookup(1924595226) + FormatCount(record.Interval().Value));
            match.SetSource(FormatPercent(context.Time.GetMatchTolerance()) + RuntimeGuard.Lookup(1924595215)
                + FormatNumber(context.Time.GetSearchRadius()) + RuntimeGuard.Lookup(1924595321));
            match.SetKind(candidates.Count > 0
                ? matched.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924530603)
                    + Pluralize(candidates.Count, RuntimeGuard.Lookup(1924594558)) + RuntimeGuard.Lookup(1924595305)
                : null);

            if (candidates.Count == 0)
            {
                match.SetOwner(PassFailState.NotApplicable);
                match.SetNotes(hasRecords
                    ? RuntimeGuard.Lookup(1924595295) + FormatNumber(context.Time.GetSearchRadius()) + RuntimeGuard.Lookup(1924595620)
                    : null);
            }
            else
            {
                // Passes only when every candidate row matched. A note is added when the match
                // fails although discharge passed.
                match.SetOwner(matched == candidates.Count ? PassFailState.Pass : PassFailState.Fail);

                if (match.Owner() == PassFailState.Fail && IsPass(record.Conflicts()[0]))
                    match.SetNotes(RuntimeGuard.Lookup(1924595593));
            }

            record.Conflicts().Add(match);

            var start = new ObjectMetadata { Name = RuntimeGuard.Lookup(1924595484) };
            start.SetDescription(hasCost
                ? (!record.IsActive()
                    ? FormatCount(record.FifthIndex().Value)
                    : RuntimeGuard.Lookup(1924595470) + FormatCount(record.FifthIndex().Value))
                : missing);
            start.SetCategory(!hasQuota
                ? (hasRecords ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924594443))
                : FormatCount(record.Quota().Value));
            start.SetSource(FormatTimeTolerance(context.Time));

            if (!hasRecords)
            {
                start.SetOwner(PassFailState.NotApplicable);
            }
            else if (!hasQuota || !hasCost)
            {
                // When one side is missing, the row passes if both are missing and fails if only
                // one is. The note is added when only the observed Quota exists.
                start.SetOwner(hasQuota == hasCost ? PassFailState.Pass : PassFailState.Fail);

                if (hasQuota)
                    start.SetNotes(RuntimeGuard.Lookup(1924595580));
            }
            else if (record.IsActive() && record.Quota() == record.FirstIndex())
            {
                start.SetOwner(PassFailState.NotApplicable);
                start.SetNotes(RuntimeGuard.Lookup(1924579481));
            }
            else if (tooWide)
            {
                start.SetOwner(PassFailState.NotApplicable);
                start.SetNotes(tooWideNote);
                start.SetKind(FormatSignedMinutes(record.Quota().Value - record.FifthIndex().Value));
            }
            else
            {
                // Offset is observed minus model. Example: Quota 430 and FifthIndex 425 give +5,
                // which passes at a tolerance of 5.
                int offset = record.Quota().Value - record.FifthIndex().Value;
                start.SetKind(FormatSignedMinutes(offset));
                start.SetOwner(Math.Abs(offset) <= context.Time.GetMaxAngle() ? PassFailState.Pass : PassFailState.Fail);

                if (start.Owner() == PassFailState.Fail)
                    start.SetNotes(offset > 0 ? RuntimeGuard.Lookup(1924579403) : RuntimeGuard.Lookup(1924579339));
            }

            record.Conflicts().Add(start);

            var end = new ObjectMetadata { Name = RuntimeGuard.Lookup(1924579815) };
            end.SetDescription(hasCost && record.Limit().HasValue
                ? (record.IsEnabled() ? RuntimeGuard.Lookup(1924579792) : string.Empty) + FormatCount(record.Limit().Value)
                : missing);
            end.SetCategory(!hasQuota
                ? (hasRecords ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924594443))
                : (record.IsLocked() ? RuntimeGuard.Lookup(1924579792) : string.Empty) + FormatCount(record.Budget().Value));
            end.SetSource(FormatTimeTolerance(context.Time));

            // Applies the same missing-value rule as the start row, except that the case with no
            // rows is NotApplicable.
            if (!hasRecords || !hasQuota || !hasCost)
            {
                end.SetOwner(!hasRecords
                    ? PassFailState.NotApplicable
                    : hasQuota == hasCost ? PassFailState.Pass : PassFailState.Fail);
            }
            else if (record.IsEnabled() || record.IsLocked())
            {
                int modelEnd = record.Limit().Value;
                int observedEnd = record.Budget().Value;
                // When either side runs to its window edge, only one direction is judged. Example:
                // with the model enabled at a Limit of 435, an observed Budget of 425 and a
                // tolerance of 5, 425 < 430 fails. When both flags are set the row always passes.
                bool consistent = record.IsEnabled() && record.IsLocked()
                    || record.IsEnabled() && !(observedEnd < modelEnd - context.Time.GetMaxAngle())
                    || record.IsLocked() && !(modelEnd < observedEnd - context.Time.GetMaxAngle());

                end.SetOwner(consistent ? PassFailState.Pass : PassFailState.Fail);

                if (!consistent)
                    end.SetNotes(record.IsEnabled() ? RuntimeGuard.Lookup(1924579657) : RuntimeGuard.Lookup(1924579785));
            }
            else if (tooWide)
            {
                end.SetOwner(PassFailState.NotApplicable);
                end.SetNotes(tooWideNote);
                end.SetKind(FormatSignedMinutes(record.Budget().Value - record.Limit().Value));
            }
            else
            {
                // Offset is the observed Budget minus the model Limit.
                int offset = record.Budget().Value - record.Limit().Value;
                end.SetKind(FormatSignedMinutes(offset));
                end.SetOwner(Math.Abs(offset) <= context.Time.GetMaxAngle() ? PassFailState.Pass : PassFailState.Fail);

                if (end.Owner() == PassFailState.Fail)
                    end.SetNotes(offset > 0 ? RuntimeGuard.Lookup(1924579953) : RuntimeGuard.Lookup(1924579889));
            }

            record.Conflicts().Add(end);

            var speed = new ObjectMetadata { Name = RuntimeGuard.Lookup(1924580265) };
            speed.SetDescription(FormatSpeed(record.Speed()));
            speed.SetCategory(hasQuota
                ? FormatSpeed(record.Ratio())
                : hasRecords ? RuntimeGuard.Lookup(1924588731) : RuntimeGuard.Lookup(1924594443));
            speed.SetSource(FormatSpeed(context.Time.GetWeight()));

            if (!hasRecords)
            {
                speed.SetOwner(PassFailState.NotApplicable);
            }
            else
            {
                // Without an observed Quota, Ratio is taken as 0. Example: Ratio 32.0 and Speed
                // 27.5 give +4.5.
                double difference = (hasQuota ? record.Ratio() : 0d) - record.Speed();
                speed.SetKind((difference >= 0d ? RuntimeGuard.Lookup(1924561271) : RuntimeGuard.Lookup(1924561164))
                    + Math.Abs(difference).ToString(RuntimeGuard.Lookup(1924566194), CultureInfo.InvariantCulture)
                    + RuntimeGuard.Lookup(1924580229));
                speed.SetOwner(Math.Abs(difference) <= context.Time.GetWeight() ? PassFailState.Pass : PassFailState.Fail);

                // The explanatory note, which quotes the model's TimeGapSeconds and JamSpacing, is
                // added only when the queue match passed.
                if (speed.Owner() == PassFailState.Fail && IsPass(match))
                {
                    speed.SetNotes(RuntimeGuard.Lookup(1924580239)
                        + (difference > 0d ? RuntimeGuard.Lookup(1924580149) : RuntimeGuard.Lookup(1924580312))
                        + RuntimeGuard.Lookup(1924580131)
                        + (difference > 0d ? RuntimeGuard.Lookup(1924580208) : RuntimeGuard.Lookup(1924580098))
                        + RuntimeGuard.Lookup(1924580199)
                        + model.TimeGapSeconds().ToString(RuntimeGuard.Lookup(1924580176), CultureInfo.InvariantCulture)
                        + RuntimeGuard.Lookup(1924580165)
                        + FormatNumber(model.JamSpacing())
                        + RuntimeGuard.Lookup(1924580174));
                }
            }

            record.Conflicts().Add(speed);

            // Must run before the overrides below, so its rows are overridden too.
            AddRemainingComparisons(record, context.Time);

            // When rows exist but neither start is known, every row, including those from
            // AddRemainingComparisons, becomes NotApplicable with one note. FourthIndex and
            // SecondIndex must have values whenever ThirdIndex and FirstIndex do.
            if (hasRecords && !hasCost && !hasQuota && record.ThirdIndex().HasValue && record.FirstIndex().HasValue)
            {
                string note = RuntimeGuard.Lookup(1924580599)
                    + FormatCount(record.ThirdIndex().Value)
                    + RuntimeGuard.Lookup(1924554000)
                    + FormatCount(record.FourthIndex().Value)
                    + RuntimeGuard.Lookup(1924580561)
                    + FormatCount(record.FirstIndex().Value)
                    + RuntimeGuard.Lookup(1924554000)
                    + FormatCount(record.SecondIndex().Value)
                    + RuntimeGuard.Lookup(1924580413);

                foreach (ObjectMetadata row in record.Conflicts())
                {
                    row.SetOwner(PassFailState.NotApplicable);
                    row.SetKind(null);
                    row.SetNotes(note);
                }
            }
            else if (hasRecords && hasCost && !hasQuota && record.Iterations() < record.Multiplier())
            {
                string note = RuntimeGuard.Lookup(1924580356)
                    + record.Iterations().ToString(CultureInfo.InvariantCulture)
                    + RuntimeGuard.Lookup(1924580452)
                    + record.Multiplier().ToString(CultureInfo.InvariantCulture)
                    + RuntimeGuard.Lookup(1924580796);

                foreach (ObjectMetadata row in record.Conflicts())
                {
                    row.SetOwner(PassFailState.NotApplicable);
                    row.SetKind(null);
                    row.SetNotes(note);
                }
            }
        }

        /// <summary>
        /// Returns empty without segments or profile ids. For each selected time it splits that
        /// time's averages into slow spans that pass SpanFilter and skips those near a known link.
        /// The rest are merged by end segment index into one Measurements each, which are filtered
        /// by IsSignificant and sorted.
        /// </summary>
        internal static List<Measurements> BuildLaneSummaries(IList<FreewaySegment> segments, IEnumerable<RouteLink> links, SpeedProfile2 profile, int startMinute, QueueModel model)
        {
            var holder = new ParameterHolder();
            holder.Parameters = model;
            var summaries = new List<Measurements>();

            if (segments == null || profile == null || profile.GetSelectedIds().Count == 0)
                return summaries;

            // The null default is applied after the early return, so an empty result never needs a
            // model.
            holder.Parameters = holder.Parameters ?? QueueModel.Default;
            List<RouteLink> known = (links ?? Enumerable.Empty<RouteLink>()).Where(RecordFilter).ToList();
            Dictionary<int, int> durations = ComputeIntervals(profile.GetSelectedIds());
            var bySegment = new Dictionary<int, Measurements>();

            foreach (int time in profile.GetSelectedIds())
            {
                foreach (QueueSpan span in SplitIntoSpans(segments, profile.GetAverages(time), holder.Parameters.SlowSpeedMph()).Where(SpanFilter))
                {
                    // A span is skipped when its end lies between 804.672 m before the nearer of a
                    // link's MinPosition and StartPosition and 804.672 m past its StartPosition.
                    if (known.Any(link => span.GetEndPosition() >= Math.Min(link.MinPosition(), link.StartPosition()) - 804.672
                                          && span.GetEndPosition() <= link.StartPosition() + 804.672))
                        continue;

                    int start = startMinute + (int)Math.Round(time / 60d);
                    int duration = (int)Math.Round(durations[time] / 60d);

                    Measurements summary;
                    // The first span at an end index fixes the summary's name, LinkID, end
                    // position and start minute.
                    if (!bySegment.TryGetValue(span.GetEndIndex(), out summary))
                    {
                        FreewaySegment segment = segments[span.GetEndIndex()];
                        summary = new Measurements { Name = FreewayAnalysis.GetSegmentName(segment) };
                        summary.SetVolume(segment.LinkID);
                        summary.SetRatio(span.GetEndPosition());
                        summary.SetPhases(start);
                        bySegment.Add(span.GetEndIndex(), summary);
                    }

                    // Durations accumulate across times while Cycles keeps the last end seen.
                    // Example: spans at StartMinute 420 with times 0 and 300 and 5-minute
                    // durations give Phases 420, Lanes 10 and Cycles 430.
                    summary.SetLanes(summary.GetLanes() + duration);
                    summary.SetCycles(start + duration);
                    // Keeps the longest span length in miles seen for this end index.
                    summary.SetWeight(Math.Max(summary.GetWeight(), (span.GetEndPosition() - span.GetStartPosition()) / 1609.344));
                }
            }

            summaries.AddRange(bySegment.Values.Where(holder.IsSignificant).OrderBy(SummaryOrderKey));
            return summaries;
        }

        private static bool IsPass(ObjectMetadata row)
        {
            // A null row gives null, which is not Pass, so it returns false.
            return row?.Owner() == PassFailState.Pass;
        }

        private sealed partial class ResultBuildState
        {
            public int? StartMinute;
            public int? EndMinute;
            public double ReferenceDistance;
            public Dictionary<int, RunOptions> RecordsByLane;
            public IList<FreewaySegment> Segments;
            public QueueModel Parameters;
            public Dictionary<RunOptions, double> DelayByRecord;
            public LinkRecord Result;
        }

        private sealed partial class LaneSearchState
        {
            public int LaneNumber;
        }

        private sealed partial class SpanTiming
        {
            public int EndMinute;
            public int StartMinute;
        }

        private sealed partial class ParameterHolder
        {
            public QueueModel Parameters;
        }

        private sealed partial class TimeContext
        {
            public RenderSettings2 Time;
        }

        private sealed partial class ConnectorSearchState
        {
            public double StartPosition;
            public double EndPosition;
            public HashSet<long> NearbySegmentIds;
            public HashSet<long> SegmentLinkIds;
        }

}
