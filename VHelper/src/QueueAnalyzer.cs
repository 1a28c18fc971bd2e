/*
 * Compares simulated queues with observed bottleneck records along a freeway route. Per-time speed
 * arrays are cut into slow spans, and the span nearest the bottleneck is chosen. That span's
 * weighted length, reach and speed become one ConnectorRecord row per selected profile time.
 * BuildResultRecord fills a LinkRecord from the inputs, the link's primary and secondary items and
 * those rows, then calls AddComparisons, which appends pass/fail rows to Conflicts() in a fixed
 * order. Small state classes hold shared values so their methods can serve as LINQ predicates.
 * BuildLaneSummaries reuses the span splitting to report slow spans that lie away from every known
 * link. Those record, comparison, grouping and summary parts wait in QueueAnalyzer.Aside.cs (out
 * of the build: what they call exists nowhere); the span splitting and choosing, the weighted length
 * and the intervals are built here.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

internal static partial class QueueAnalyzer
{
        /// <summary>
        /// Splits the segments into spans of consecutive slow segments.
        /// A span is closed once the segments after it that are not slow add up to more than a tenth of a mile.
        /// </summary>
        /// <param name="segs">Freeway segments in route order.</param>
        /// <param name="subSegFlows">Speed per segment; null entries count as not slow.</param>
        /// <param name="densityThreshold">A segment is slow where its speed is below this value.</param>
        /// <returns>The spans; a span is flagged when it ends before the last segment.</returns>
        internal static List<QueueSpan> SplitIntoSpans(
            IList<FreewaySegment> segs,
            double?[] subSegFlows,
            double densityThreshold)
        {
            // Returned empty when either input is null, so callers never receive null.
            var results = new List<QueueSpan>();

            if (segs == null || subSegFlows == null)
                return results;

            // A run of non-slow segments must be longer than this before it ends the open span;
            // shorter runs are absorbed into it.
            const double tenthMileMeters = 160.9344;

            // current is the span still being extended; currentLengthMeters is the total length of
            // non-slow segments seen since its last slow segment.
            QueueSpan current = null;
            double currentLengthMeters = 0.0;

            for (int i = 0; i < segs.Count; i++)
            {
                // A segment is slow only when its index exists in subSegFlows, the entry has a
                // value and that value is strictly below the threshold. An index past the array, a
                // null entry, or a value equal to the threshold all count as not slow.
                bool hasUsableFlow =
                    i < subSegFlows.Length &&
                    subSegFlows[i].HasValue &&
                    subSegFlows[i].Value < densityThreshold;

                if (hasUsableFlow)
                {
                    if (current == null)
                    {
                        current = new QueueSpan();
                        current.SetStartIndex(i);
                        current.SetStartPosition(segs[i].StartPosition);
                    }

                    current.SetEndIndex(i);
                    current.SetEndPosition(segs[i].EndPosition);
                    // A slow segment resets the gap. Example: slow at 2, a 100 m non-slow segment
                    // at 3, slow at 4 gives one span covering 2 to 4.
                    currentLengthMeters = 0.0;
                    continue;
                }

                if (current != null)
                {
                    // Negative lengths are clamped to zero so that a segment with reversed
                    // positions cannot shrink the accumulated gap.
                    currentLengthMeters += Math.Max(0.0, segs[i].EndPosition - segs[i].StartPosition);

                    // The test is strict, so a gap of exactly 160.9344 m keeps the span open.
                    // Spans closed here are always flagged.
                    if (currentLengthMeters > tenthMileMeters)
                    {
                        current.SetIsFlagged(true);
                        results.Add(current);
                        current = null;
                        currentLengthMeters = 0.0;
                    }
                }
            }

            // A span still open after the loop is flagged only when its last slow segment is not
            // the final segment. Example: with 10 segments, a span ending at index 9 is unflagged;
            // one ending at 7 followed by a short gap is flagged.
            if (current != null)
            {
                current.SetIsFlagged(current.GetEndIndex() < segs.Count - 1);
                results.Add(current);
            }

            return results;
        }

        /// <summary>
        /// Picks the candidate span whose end lies nearest the bottleneck. The primary offsets are
        /// startMeters plus every linkEndMeters value, and spans are kept only when their end falls
        /// inside a window widened by 804.672 m (half a mile) on both sides. Spans lying closer to
        /// a linkStartMeters value than to any primary offset are dropped. The first of the
        /// remaining spans, ordered by distance to the nearest primary offset, is returned, or null
        /// when none remain. firstSeq must be a valid index into allSegments.
        /// </summary>
        internal static QueueSpan FindNearestSpan(
            IList<FreewaySegment> allSegments,
            IEnumerable<QueueSpan> candidates,
            int firstSeq,
            double startMeters,
            IEnumerable<double> linkStartMeters,
            IEnumerable<double> linkEndMeters)
        {
            var context = new SpanOffsetFilter();
            context.PrimaryOffsets = new List<double> { startMeters };

            if (linkEndMeters != null)
                context.PrimaryOffsets.AddRange(linkEndMeters);

            // Example: segment start 4900, startMeters 5000 and link end 5600 give bounds 4095.328
            // to 6404.672.
            context.LowerBound = Math.Min(
                allSegments[firstSeq].StartPosition,
                context.PrimaryOffsets.Min()) - 804.672;

            context.UpperBound = context.PrimaryOffsets.Max() + 804.672;

            context.SecondaryOffsets = linkStartMeters == null
                ? new List<double>()
                : linkStartMeters.ToList();

            // The filters run in this order, so spans outside the window are never measured
            // against the offsets. OrderBy is stable, so equal distances keep candidate order.
            return candidates
                .Where(context.IsWithinBounds)
                .Where(context.PrefersPrimaryOffset)
                .OrderBy(context.PrimaryOffsetDistance)
                .FirstOrDefault();
        }

        /// <summary>
        /// For each slow segment, multiplies its overlap with [startPosition, endPosition] in miles
        /// by its lane count (at least 1) and by model.ExcessPace of its speed, then adds these up.
        /// Example: segment 1000 to 2609.344 and range 1500 to 5000 overlap 1109.344 m, about 0.689
        /// mi; with 3 lanes that gives about 2.068 times ExcessPace.
        /// </summary>
        internal static double SumWeightedLength(IList<FreewaySegment> segments, double?[] speeds, double startPosition, double endPosition, QueueModel model)
        {
            double total = 0d;

            // Placing the null check in the loop condition makes null speeds return 0.
            for (int n = 0; n < segments.Count && speeds != null; n++)
            {
                // Uses the same slow test as SplitIntoSpans when that was given
                // model.SlowSpeedMph(), as BuildResultRecord does, so span and sum agree on which
                // segments are slow.
                if (n >= speeds.Length || !speeds[n].HasValue || speeds[n].Value >= model.SlowSpeedMph())
                    continue;

                FreewaySegment segment = segments[n];
                double overlap = Math.Min(endPosition, segment.EndPosition) - Math.Max(startPosition, segment.StartPosition);

                // Segments outside the range, or merely touching it, add nothing.
                if (overlap <= 0d)
                    continue;

                total += overlap / 1609.344 * Math.Max(1, segment.NumLanes) * model.ExcessPace(speeds[n].Value);
            }

            return total;
        }

        /// <summary>
        /// Maps each time to the gap until the next time. The last time takes the gap from the
        /// previous one, and a single time gets 900. Example: [0, 300, 900] gives 0→300, 300→600,
        /// 900→600. Every interval is clamped to at least 1, so repeated or descending times give
        /// 1. A repeated time keeps the value from its later position, and an empty list gives an
        /// empty map.
        /// </summary>
        internal static Dictionary<int, int> ComputeIntervals(IList<int> times)
        {
            var intervals = new Dictionary<int, int>();

            for (int d = 0; d < times.Count; d++)
            {
                int length = d + 1 < times.Count
                    ? times[d + 1] - times[d]
                    : d > 0 ? times[d] - times[d - 1] : 900;
                intervals[times[d]] = Math.Max(1, length);
            }

            return intervals;
        }

        private static bool IsMeasured(BottleneckDischargeSource source)
        {
            // Both the enum's zero value and its Default member count as unmeasured.
            return source != default(BottleneckDischargeSource) && source != BottleneckDischargeSource.Default;
        }

        private static string FormatTimeTolerance(RenderSettings2 settings)
        {
            return settings.GetMaxAngle().ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581562);
        }

        internal static string FormatCount(int minutes)
        {
            return ClockTimeHelper.FormatMinutesAsClock(minutes);
        }

        private static string FormatPerLaneAndTotal(double perLane, int lanes)
        {
            // The total is simply the per-lane value times lanes.
            return FormatNumber(perLane) + RuntimeGuard.Lookup(1924581551) + FormatNumber(perLane * lanes) + RuntimeGuard.Lookup(1924581535);
        }

        private static string FormatNumber(double value)
        {
            return value.ToString(RuntimeGuard.Lookup(1924581517), CultureInfo.InvariantCulture);
        }

        private static string FormatSpeed(double value)
        {
            return value.ToString(RuntimeGuard.Lookup(1924566194), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924580229);
        }

        private static string FormatPercent(double fraction)
        {
            return (fraction * 100d).ToString(RuntimeGuard.Lookup(1924589779), CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924581617);
        }

        private static string FormatSignedPercent(double fraction)
        {
            return (fraction >= 0d ? RuntimeGuard.Lookup(1924561271) : RuntimeGuard.Lookup(1924561164))
                + (Math.Abs(fraction) * 100d).ToString(RuntimeGuard.Lookup(1924566194), CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924581617);
        }

        private static string FormatSignedMinutes(int minutes)
        {
            return (minutes >= 0 ? RuntimeGuard.Lookup(1924561271) : RuntimeGuard.Lookup(1924561164))
                + Math.Abs(minutes).ToString(CultureInfo.InvariantCulture)
                + RuntimeGuard.Lookup(1924581562);
        }

        private static string Pluralize(int count, string noun)
        {
            // The suffix is added for every count except 1, including 0.
            return count.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373) + noun
                + (count == 1 ? string.Empty : RuntimeGuard.Lookup(1924535211));
        }

        internal static double MinDistanceTo(QueueSpan span, List<double> offsets)
        {
            // Throws on an empty list. PrimaryOffsets always holds startMeters, and
            // SecondaryOffsets is only measured when non-empty.
            return offsets.Min(offset => Math.Abs(span.GetEndPosition() - offset));
        }

        /// <summary>
        /// Holds the window and offset lists that FindNearestSpan fills before passing these
        /// methods to LINQ.
        /// </summary>
        private sealed class SpanOffsetFilter
        {
            public double LowerBound;
            public double UpperBound;
            public List<double> SecondaryOffsets;
            public List<double> PrimaryOffsets;

            internal bool IsWithinBounds(QueueSpan span)
            {
                // Both ends of the window are inclusive, and only the span's end position is
                // tested.
                return span.GetEndPosition() >= LowerBound && span.GetEndPosition() <= UpperBound;
            }

            internal bool PrefersPrimaryOffset(QueueSpan span)
            {
                // Ties keep the span, and with no secondary offsets every span is kept.
                return SecondaryOffsets.Count == 0 || MinDistanceTo(span, PrimaryOffsets) <= MinDistanceTo(span, SecondaryOffsets);
            }

            internal double PrimaryOffsetDistance(QueueSpan span)
            {
                return MinDistanceTo(span, PrimaryOffsets);
            }
        }

        /// <summary>
        /// A run of slow segments as built by SplitIntoSpans. The start index and position are
        /// fixed at the first slow segment, and the end index and position move to each later slow
        /// segment.
        /// </summary>
        internal sealed class QueueSpan
        {
            private int startIndex;
            private int endIndex;
            private double startPosition;
            private double endPosition;
            private bool isFlagged;

            internal int GetStartIndex()
            {
                return startIndex;
            }

            internal void SetStartIndex(int value)
            {
                startIndex = value;
            }

            internal int GetEndIndex()
            {
                return endIndex;
            }

            internal void SetEndIndex(int value)
            {
                endIndex = value;
            }

            internal double GetStartPosition()
            {
                return startPosition;
            }

            internal void SetStartPosition(double value)
            {
                startPosition = value;
            }

            internal double GetEndPosition()
            {
                return endPosition;
            }

            internal void SetEndPosition(double value)
            {
                endPosition = value;
            }

            internal bool GetIsFlagged()
            {
                return isFlagged;
            }

            internal void SetIsFlagged(bool value)
            {
                isFlagged = value;
            }
        }
}
