/*
 * Turns an ordered list of freeway segments and their ramps into a LinkSelection of
 * SimulationState entries, each holding one result per requested link ID. Segments go to the links
 * list and ramps to the candidates. The first and last segments also become the primary and
 * secondary links, placed just inside their ends. One BuildContext, created per call, holds the
 * measurement segments, heatmap state, filtered route links, reference value and occupancy. Every
 * per-link item is produced through its luh method.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;
using Views;

internal static partial class ConnectionBuilder
{
    internal static LinkSelection BuildTurnGraph(
        IList<FreewaySegment> harmonizedSegments,
        IList<MeasurementSegment> analyses,
        InrixHeatmapState osmNetwork,
        IList<RouteLink> links,
        IList<int> linkIds,
        int? defaultCarpoolMinimumOccupancy,
        QueueModel geometryCache,
        double? networkCenterLatitude)
    {
        var result = new LinkSelection();

        // A null or empty list returns a selection with no links, candidates, primary or secondary
        // set. This also keeps the index 0 and Count - 1 reads below in range.
        if (harmonizedSegments == null || harmonizedSegments.Count == 0)
        {
            return result;
        }

        // networkCenterLatitude is used when given. Otherwise SlowSpeedMph() is read from
        // geometryCache, or from QueueModel.Default when geometryCache is null.
        double referenceValue = networkCenterLatitude ?? (geometryCache ?? QueueModel.Default).SlowSpeedMph();
        // Duplicate IDs are dropped before sorting, and a null list yields no IDs, which leaves
        // every state's item list empty. The key selector is created on first use and kept in a
        // static field for later calls.
        var orderedLinkIds = (linkIds ?? new List<int>()).Distinct()
            .OrderBy(OrderingCache.OrderKeySelector ?? (OrderingCache.OrderKeySelector = OrderingCache.Instance.lub))
            .ToList();
        var context = new BuildContext(analyses, osmNetwork, links, referenceValue, defaultCarpoolMinimumOccupancy);

        for (int index = 0; index < harmonizedSegments.Count; index++)
        {
            var segment = harmonizedSegments[index];
            // When mon returns null, the segment midpoint becomes the ratio and the state is
            // marked active. Example: StartPosition 100, EndPosition 300 and a null result give
            // ratio 200 and IsActive true.
            double? position = FreewayRouting.mon(segment, false);

            var segmentState = new SimulationState();
            segmentState.SetKey(segment.LinkID);
            // The count is the segment's index in harmonizedSegments; every ramp of this segment
            // receives the same value.
            segmentState.SetCount(index);
            segmentState.SetRatio(position ?? ((segment.StartPosition + segment.EndPosition) / 2d));
            segmentState.SetIsActive(position == null);
            result.GetLinks().Add(AttachLinkResults(context, orderedLinkIds, segmentState));

            foreach (var ramp in segment.Ramps)
            {
                bool isOnRamp = ramp.Type == TurnDirection.Right_On || ramp.Type == TurnDirection.Left_On;
                var rampState = new SimulationState();
                rampState.SetKey(ramp.ID);
                rampState.SetCount(index);
                // On-ramps (Right_On, Left_On) sit 0.001 past the ramp position and are marked
                // hidden; every other type sits 0.001 before it. Example: position 500 gives
                // 500.001 for an on-ramp and 499.999 otherwise. The hidden flag must be set before
                // AttachLinkResults, which passes it to luh.
                rampState.SetRatio(ramp.Position + (isOnRamp ? 0.001 : -0.001));
                rampState.SetIsLocked(true);
                rampState.SetIsHidden(isOnRamp);
                result.GetCandidates().Add(AttachLinkResults(context, orderedLinkIds, rampState));
            }
        }

        // With a single segment, first and last are the same segment, and primary and secondary
        // both come from it.
        var first = harmonizedSegments[0];
        var last = harmonizedSegments[harmonizedSegments.Count - 1];

        var firstState = new SimulationState();
        firstState.SetKey(first.LinkID);
        firstState.SetCount(0);
        // Positions are moved 0.001 inward from each end. Example: a StartPosition of 0 gives
        // 0.001 here, and an EndPosition of 1000 gives 999.999 for the last state.
        firstState.SetRatio(first.StartPosition + 0.001);
        result.SetPrimaryLink(AttachLinkResults(context, orderedLinkIds, firstState));

        var lastState = new SimulationState();
        lastState.SetKey(last.LinkID);
        lastState.SetCount(harmonizedSegments.Count - 1);
        lastState.SetRatio(last.EndPosition - 0.001);
        result.SetSecondaryLink(AttachLinkResults(context, orderedLinkIds, lastState));

        return result;
    }

    /// <summary>
    /// Mutates and returns the same state. For each link ID, in sorted order, it adds luh's result
    /// for the state's ratio and hidden flag, so both must be set before the call. An empty ID list
    /// leaves the items unchanged.
    /// </summary>
    private static SimulationState AttachLinkResults(BuildContext builderContext, List<int> lineLinkIds, SimulationState key)
    {
        foreach (int linkId in lineLinkIds)
        {
            key.GetItems().Add(builderContext.luh(key.GetRatio(), linkId, key.GetIsHidden()));
        }

        return key;
    }

    [Serializable]
    private sealed partial class OrderingCache
    {
        /// <summary>
        /// Null until the first BuildTurnGraph call stores Instance.lub here; later calls reuse it.
        /// </summary>
        public static Func<int, int> OrderKeySelector;
        public static readonly OrderingCache Instance = new OrderingCache();
    }

    private sealed partial class BuildContext
    {
        private readonly IList<MeasurementSegment> measurementSegments;
        private readonly InrixHeatmapState heatmapState;
        private readonly IList<RouteLink> routeLinks;
        private readonly double referenceValue;
        private readonly int? minimumOccupancy;

        internal BuildContext(IList<MeasurementSegment> segments, InrixHeatmapState heatmap, IList<RouteLink> linksToUse, double reference, int? occupancy)
        {
            // A null segment list or link list becomes an empty list. Route links are filtered
            // once here through the lazily cached WhereFilter and copied into a new list. The
            // heatmap state is kept as given, including null.
            measurementSegments = segments ?? new List<MeasurementSegment>();
            heatmapState = heatmap;
            routeLinks = (linksToUse ?? new List<RouteLink>())
                .Where(FilterCache.WhereFilter ?? (FilterCache.WhereFilter = FilterCache.Instance.lun))
                .ToList();
            referenceValue = reference;
            minimumOccupancy = occupancy;
        }

        [Serializable]
        internal sealed partial class FilterCache
        {
            /// <summary>
            /// Null until the first BuildContext is constructed, which stores Instance.lun here for
            /// reuse.
            /// </summary>
            public static Func<RouteLink, bool> WhereFilter;
            public static Func<(DemandKind, int), bool> FirstTupleFilter;
            public static Func<(DemandKind, int), bool> SecondTupleFilter;
            public static Func<(DemandKind, int), int> TupleSelector;
            public static readonly FilterCache Instance = new FilterCache();
        }

        /// <summary>
        /// Plain holder of a numeric bound, a count and a predicate over RunOptions.
        /// </summary>
        internal sealed class WindowCriteria
        {
            public double Bound;
            public int Count;
            public Func<RunOptions, bool> Predicate;
        }
    }
}
