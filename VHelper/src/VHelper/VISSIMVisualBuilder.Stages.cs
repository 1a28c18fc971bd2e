/*
 * The ordered stage list that BuildVISSIMNetworkVisuals runs for the network map. Every stage adds
 * children to the root visual, so the order decides what draws over what:
 *   1. the legend items that draw areas (obstacles, sections): they lie beneath the roads;
 *   2. the roads themselves, then the network extent, the highlighted paths, the transit lines,
 *      the queue zones, the node results, the SSAM conflicts and the run errors;
 *   3. the other legend items: the objects placed on the links (lane markings, signal heads,
 *      detectors, inputs, routes ...), each drawn while its legend entry is visible;
 *   4. the segment labels and segment end markers the road stage queued, so they sit on top.
 * A stage's predicate is asked before it runs; a stage whose predicate is false draws nothing.
 * The fixed stages carry the numbered names of the original list (VISSIMVisualBuilder.Aside.cs), slot
 * for slot.
 */
using System.Collections.Generic;
using System.Linq;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        internal static readonly IReadOnlyList<NamedRule> VisualBuildStages = VisualStyles.All
            .Where(IsAreaLayer)
            .Select(CreateVisualBuilderStep)
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924172847), ShowsLinks, BuildLinks),
                new NamedRule(RuntimeGuard.Lookup(1924172826), Always, BuildNetworkExtent),
                new NamedRule(RuntimeGuard.Lookup(1924172927), ShowsPathHighlights, BuildPathHighlights),
                new NamedRule(RuntimeGuard.Lookup(1924172871), ShowsTransitLines, BuildTransitLines),
                new NamedRule(RuntimeGuard.Lookup(1924173240), ShowsQueueCounterQueues, BuildQueueCounterQueues),
                new NamedRule(RuntimeGuard.Lookup(1924173226), ShowsNodeQueues, BuildNodeQueues),
                new NamedRule(RuntimeGuard.Lookup(1924173190), ShowsNodeResults, BuildNodeResults),
                new NamedRule(RuntimeGuard.Lookup(1924173309), HasConflicts, BuildConflicts),
                new NamedRule(RuntimeGuard.Lookup(1924173269), ShowsRunErrors, BuildRunErrors)
            })
            .Concat(VisualStyles.All
                .Where(item => !IsAreaLayer(item))
                .Select(CreateVisualBuilderStep))
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924173248), Always, FlushSegmentLabels),
                new NamedRule(RuntimeGuard.Lookup(1924173113), Always, FlushSegmentEndMarkers)
            })
            .ToList();

        /// <summary>
        /// A legend item with no render options draws no object on a link but areas of the
        /// network (obstacles, sections); the lane item, which has none either, draws the pavement
        /// markings on the lanes and is told apart by its lane pattern.
        /// </summary>
        private static bool IsAreaLayer(LegendItem item)
        {
            return item.GetModels().Count == 0 && item.GetLinkPattern() == null;
        }

        private static bool Always(VISSIMVisualBuilder builder) => true;

        private static bool ShowsLinks(VISSIMVisualBuilder builder) => builder.GetCurrentContext().ShowLinkConnectors;

        /// <summary>
        /// With interactive performance on, the map is built without the selection path
        /// highlights.
        /// </summary>
        private static bool ShowsPathHighlights(VISSIMVisualBuilder builder) => !builder.SuppressSelectionPathHighlights;

        private static bool ShowsTransitLines(VISSIMVisualBuilder builder) => builder.GetCurrentContext().GetShowTransitLines();

        private static bool ShowsQueueCounterQueues(VISSIMVisualBuilder builder) => builder.GetCurrentContext().UseQueueCounterResultsForQueueZones;

        private static bool ShowsNodeQueues(VISSIMVisualBuilder builder) => builder.GetCurrentContext().UseNodeEvaluationResultsForQueueZones;

        private static bool ShowsNodeResults(VISSIMVisualBuilder builder) => builder.GetCurrentContext().ShowNodeResultLabelsOnMap;

        private static bool HasConflicts(VISSIMVisualBuilder builder) => builder.Network.SSAMConflicts != null && builder.Network.SSAMConflicts.Count > 0;

        /// <summary>
        /// The run error panel's show and hide buttons set AppState.DebugMode and redraw the map.
        /// </summary>
        private static bool ShowsRunErrors(VISSIMVisualBuilder builder) => AppState.DebugMode && builder.Network.RunErrorMessages.Count > 0;

        private static void BuildLinks(VISSIMVisualBuilder builder) => builder.BuildLinkDisplayVisuals();

        private static void BuildNetworkExtent(VISSIMVisualBuilder builder) => builder.BuildNetworkBoundsVisual();

        private static void BuildPathHighlights(VISSIMVisualBuilder builder) => builder.BuildHighlightPaths();

        private static void BuildTransitLines(VISSIMVisualBuilder builder) => builder.BuildTransitLinePathsDV();

        private static void BuildQueueCounterQueues(VISSIMVisualBuilder builder) => builder.BuildQC_QueueDVInMap();

        private static void BuildNodeQueues(VISSIMVisualBuilder builder) => builder.BuildNode_QueueDVInMap();

        private static void BuildNodeResults(VISSIMVisualBuilder builder) => builder.BuildNodesTurnVisualsInMap(builder.MainVisual);

        private static void BuildConflicts(VISSIMVisualBuilder builder) => builder.DrawConflicts();

        private static void BuildRunErrors(VISSIMVisualBuilder builder) => builder.BuildVISSIMRunErrorsDV();

        private static void FlushSegmentLabels(VISSIMVisualBuilder builder) => builder.FlushSegments();

        private static void FlushSegmentEndMarkers(VISSIMVisualBuilder builder) => builder.FlushEndMarkers();
    }
}
