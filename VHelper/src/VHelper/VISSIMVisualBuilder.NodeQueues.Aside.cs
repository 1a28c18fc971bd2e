using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RBush;
using Views;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
    // Moved aside unchanged: these members call what is not built or stand only under obfuscated names.
    // (BuildNode_QueueDVInMap and BuildNodesTurnVisualsInMap are the partial methods
    // BuildNodeQueueZones and BuildNodeTurnVisuals here, which the built methods of those names call.)
        /// <summary>
        /// Builds the turn-movement result labels of a node, shifting each label series outwards until it no longer overlaps a previously placed one.
        /// </summary>
        public void BuildEvaluatedNodeTurnMovementsVisualsMap(DrawingVisual mainVisual, Intersection node, IEnumerable<QueueCounterRecord> nodeResults)
        {
            NodeDisplaySettings o = GetVehicleDataSource();

            // The map is indexed by each name in DiagramDrawing.DirectionNames. The Dictionary
            // indexer throws if one is missing.
            Dictionary<string, ItemGroup> resultsGroupsByTurn = DiagramDrawing.BuildScenarioMap(nodeResults, o.GetShowLabels());
            double baseOffset = DiagramDrawing.GetLabelOffset(o, 0.0);

            // Bounds of label series already placed for this node only. Directions earlier in
            // DirectionNames claim their spots first.
            List<Rect> drawnRects = new List<Rect>();
            // The sign picks which side of the flow the labels go on. It multiplies the whole
            // lateral offset.
            int side = DiagramDrawing.Sign(o.GetShowLabels());

            foreach (string key in DiagramDrawing.DirectionNames)
            {
                ItemGroup group = resultsGroupsByTurn[key];
                if (!group.HasItems())
                {
                    continue;
                }
                // The last record of the group sets the anchor point and flow direction for the
                // whole series.
                QueueCounterRecord res = group.GetLastItem();
                Vector normUnitVector = DiagramDrawing.GetFlowDirection(res, o);
                double seriesSpacing = DiagramDrawing.MeasureExtent(group.GetItems(), o, dipScale, TextFormatting.PrimaryTypeface);
                LinkModel fromLink;
                // A known from-link is treated as at least 3.5 per lane wide, so 2 lanes give at
                // least 7.0. An unknown link counts as 0 width.
                double linkWidth = Network.TryGetRoad(res.FromLink, out fromLink) ? Math.Max((double)fromLink.aqsl(), fromLink.NumofLanes * 3.5) : 0.0;

                DrawingVisual dv = null;
                // Up to five tries, each built in a fresh visual so rejected tries leave nothing
                // behind. Each try moves the series one series length further along the flow.
                for (int k = 0; k < 5; k++)
                {
                    dv = new DrawingVisual();
                    // Try k sits at baseOffset + k × seriesSpacing along the flow. The lateral
                    // offset clears half the link width plus half the clamped label size plus the
                    // large label size.
                    Point labelPoint = DiagramDrawing.OffsetPoint(res.GetFromPoint(), normUnitVector, baseOffset + k * seriesSpacing, (linkWidth / 2.0 + o.GetClampedLabelSize() / 2.0 + o.GetLargeLabelSize()) * side);
                    DiagramDrawing.DrawLabelSeries(dv, labelPoint, group.GetItems(), seriesSpacing, side, GetRenderPens().abxl(), dipScale, TextFormatting.PrimaryTypeface, o);

                    Rect bounds = dv.DescendantBounds;
                    if (!bounds.IsEmpty)
                    {
                        // Padding by the small label size keeps a gap between series.
                        bounds.Inflate(o.GetSmallLabelSize(), o.GetSmallLabelSize());
                    }
                    // A try is kept when it is empty or collides with nothing. The fifth try is
                    // kept even if it still overlaps.
                    if (bounds.IsEmpty || !drawnRects.Any((Rect r) => r.IntersectsWith(bounds)) || k == 4)
                    {
                        // Empty bounds are accepted but not recorded, since they cannot block
                        // anything.
                        if (!bounds.IsEmpty)
                        {
                            drawnRects.Add(bounds);
                        }
                        break;
                    }
                }
                mainVisual.Children.Add(dv);
            }
        }

        /// <summary>
        /// Draws direction labels inside a node polygon. Nodes with fewer than three points, or
        /// with no approaches, draw nothing.
        /// </summary>
        private void DrawNodeShape(DrawingVisual mainVisual, Intersection node)
        {
            if (node.Points.Count < 3)
            {
                return;
            }
            Point centroid = RoadGeometry.GetCentroid(node.Points);
            List<ApproachGeometry> approaches = DirectionLabelPainter.BuildLabelItems(node, _vHelperFile.WorkingPeriodStartTime, centroid);
            if (approaches.Count == 0)
            {
                return;
            }

            IEnumerable<LinkModel> nearbyLinks;
            // Without a spatial index every link and connector is a candidate. With one, only
            // those whose bounds hit the node's bounds are used.
            if (Network.RTree == null)
            {
                nearbyLinks = Network.LinkConnectorsDict.Values.AsEnumerable<LinkModel>();
            }
            else
            {
                Envelope envelope = new Envelope(node.ComputeBounds().xrj(), node.ComputeBounds().xrk(), node.ComputeBounds().xrl(), node.ComputeBounds().xrm());
                nearbyLinks = Network.RTree.Search(envelope);
            }
            IEnumerable<PathBounds> segments = nearbyLinks.Select((LinkModel link) => DelegateCache.Callbacks.GetRect(link));
            // The resolver is built from the node polygon, the nearby link rectangles and the
            // approach rectangles. It is then passed to the label drawing.
            LaneTargetResolver resolver = LaneTargetResolver.Build(node.Points, segments, approaches.Select((ApproachGeometry approach) => DelegateCache.Callbacks.GetRect(approach)));
            DrawingVisual labelVisual = DirectionLabelPainter.DrawLabels(node.Points, centroid, approaches, resolver, dipScale, TextFormatting.PrimaryTypeface, GetVehicleDataSource(), GetRenderPens().abxl(), null, 0.0);
            // DrawLabels may return null, and then nothing is added.
            if (labelVisual != null)
            {
                labelVisual.SetValue(FrameworkElement.TagProperty, node);
                mainVisual.Children.Add(labelVisual);
            }
        }

        /// <summary>
        /// For each node, draws either the node shape with direction labels or the turn-movement
        /// labels from its evaluated results.
        /// </summary>
        partial void BuildNodeTurnVisuals(DrawingVisual mainVisual)
        {
            int nodeEvalInterval_Sec = this._vHelperFile.NodeEvalStartTime;
            foreach (Intersection node in this.Network.Nodes.Values)
            {
                // The string test is made once per node, but its outcome is the same for every
                // node in one call.
                bool flag = GetCurrentContext().asuw() == "WTT_Routed";
                if (flag)
                {
                    this.DrawNodeShape(mainVisual, node);
                }
                else
                {
                    TurnTables.nlz(node, nodeEvalInterval_Sec, false, this._vHelperFile.NodeOverrideTurns, this._vHelperFile, this.Network, GetCurrentContext().asuw(), false);
                    IEnumerable<QueueCounterRecord> enumerable = node.GetLinksFrom(nodeEvalInterval_Sec);
                    // Nodes with no results for the start time get no turn visuals.
                    bool flag2 = enumerable.Count<QueueCounterRecord>() > 0;
                    if (flag2)
                    {
                        this.BuildEvaluatedNodeTurnMovementsVisualsMap(mainVisual, node, enumerable);
                    }
                }
            }
        }

        /// <summary>
        /// Groups records by the key from DelegateCache.Callbacks.GetRect and keeps the record that
        /// selector.PickBest chooses from each group, scored by getValue. The query is deferred, so
        /// grouping happens when the caller enumerates.
        /// </summary>
        internal static IEnumerable<QueueCounterRecord> GroupLatestQueueResults(IEnumerable<QueueCounterRecord> nodeQueues, Func<QueueCounterRecord, double> getValue)
        {
            BestEntrySelector selector = new BestEntrySelector();
            selector.Score = getValue;
            bool flag = nodeQueues == null || selector.Score == null;
            IEnumerable<QueueCounterRecord> result;
            if (flag)
            {
                result = Enumerable.Empty<QueueCounterRecord>();
            }
            else
            {
                result = nodeQueues.GroupBy((QueueCounterRecord nq) => DelegateCache.Callbacks.GetRect(nq)).Select((g) => selector.PickBest(g));
            }
            return result;
        }

        /// <summary>
        /// Returns nothing when either argument is null. In per-movement mode every record passes
        /// through; otherwise one record is kept per group.
        /// </summary>
        internal static IEnumerable<QueueCounterRecord> SelectQueueResults(IEnumerable<QueueCounterRecord> nodeQueues, Func<QueueCounterRecord, double> getValue, bool drawNodeQueueZonesByMovement)
        {
            bool flag = nodeQueues == null || getValue == null;
            IEnumerable<QueueCounterRecord> result;
            if (flag)
            {
                result = Enumerable.Empty<QueueCounterRecord>();
            }
            else
            {
                result = (drawNodeQueueZonesByMovement ? nodeQueues : VISSIMVisualBuilder.GroupLatestQueueResults(nodeQueues, getValue));
            }
            return result;
        }

        /// <summary>
        /// Draws one queue bar per selected node result. The value selector is built once for all
        /// nodes, from the network-wide result list.
        /// </summary>
        partial void BuildNodeQueueZones()
        {
            EntryFilter entryFilter = new EntryFilter();
            entryFilter.EvalStartTime = _vHelperFile.NodeEvalStartTime;
            Func<QueueCounterRecord, double> getValue = VISSIMVisualBuilder.CreateQueueValueSelector(Network.NodeResultsList, GetCurrentContext().GetQueueLengthStatisticKind());
            foreach (Intersection node in this.Network.Nodes.Values)
            {
                // TurnTables.nlz runs before the node's results for this start time are read.
                TurnTables.nlz(node, entryFilter.EvalStartTime, false, _vHelperFile.NodeOverrideTurns, _vHelperFile, Network, GetCurrentContext().asum(), false);
                // Materialized because the list is enumerated again below for the per-movement
                // count.
                List<QueueCounterRecord> source = node.GetLinksFrom(entryFilter.EvalStartTime).Where((QueueCounterRecord r) => entryFilter.IsValidResult(r)).ToList();
                foreach (QueueCounterRecord item in VISSIMVisualBuilder.SelectQueueResults(source, getValue, GetCurrentContext().DrawNodeQueueZonesByMovement))
                {
                    LinkModel roadByID = Network.GetRoad(item.FromLink);
                    // The raw value depends on the metric chosen in CreateQueueValueSelector and
                    // is converted to meters only when the network uses imperial short distances.
                    double num = getValue(item);
                    double fromPosition = item.FromPosition;
                    num = UnitConverter.ToMetersIfImperial(num, Network.ShortDistanceUnit);
                    // Results with no known from-road or with a zero or negative queue are
                    // skipped.
                    bool num2 = roadByID != null && num > 0.0;
                    if (num2)
                    {
                        // Counts the filtered records for the same from-link/to-link pair. In
                        // grouped mode a count above 1 adds the "(Avg N Vehicles)" suffix, so a
                        // pair with 3 records shows "(Avg 3 Vehicles)".
                        int num3 = source.Count((QueueCounterRecord nq) => nq.ToLink == item.ToLink && nq.FromLink == item.FromLink);
                        string label;
                        if (GetCurrentContext().DrawNodeQueueZonesByMovement)
                        {
                            label = $"Node {item.NodeID}: {GetCurrentContext().QueueLengthStatistic} = {item.FromLink} to {item.ToLink} = {UnitConverter.FormatDistanceFor(num, Network.ShortDistanceUnit)}";
                        }
                        else
                        {
                            label = $"Node {item.NodeID}: {GetCurrentContext().QueueLengthStatistic} = {UnitConverter.FormatDistanceFor(num, Network.ShortDistanceUnit)}";
                            if (num3 > 1)
                            {
                                label += $" (Avg {num3} Vehicles)";
                            }
                        }
                        BuildQueueLengthDV(roadByID, num, fromPosition, label);
                    }
                }
            }
        }
    }
}
