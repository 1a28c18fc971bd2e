/*
 * Builds WPF DrawingVisuals for a road network view: connector polylines with optional arrow tips,
 * per-span link drawings, node turn-path labels, stacked node queue results, and a travel-time
 * chart drawn alongside a corridor. Most builders append to MainVisual and read shared state from
 * Network, helperFile and Settings.Default; the node builders add children to a host visual passed
 * in. The travel-time chart runs as BuildTravelTimeVisuals → BuildTravelTimeChartDV, which builds
 * a cumulative time list and maps each measurement along the path to pixels. On the first segment
 * it draws the free-flow line and axes, then draws points, lines and labels for every segment, and
 * finally the legend. Queue records are reduced with FilterQueueResults or
 * GroupQueueResultsByMovement before they are mapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;
using VHelper.Properties;

namespace VHelper
{
    /// <summary>
    /// VISSIM图形构建器 - 负责创建各种可视化效果
    /// </summary>
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Picks fill and border for a volume band: in Calculated mode it uses the heatmap factory
        /// methods; otherwise demand minus flow decides, so demand 1200 and flow 1000 (difference
        /// 200) gets the severer pair, while a difference of zero or less gets the slight pair.
        /// </summary>
        private static void GetVolumeBandwidthBrushAndPen(LinkConnector linkConnector, out System.Windows.Media.Brush brush, out System.Windows.Media.Pen pen)
        {
            if (Settings.Default.VolumeBandwidthMode == VolumeBandwidthMode.Calculated)
            {
                brush = BrushFactory.VolumeHeatmapBrush();
                pen = BrushFactory.VolumeHeatmapBorderPen();
                return;
            }
            double difference = linkConnector.GetDemand() - linkConnector.GetFlow();
            if (difference > 0)
            {
                brush = BrushFactory.SevererHeatmapBrush;
                pen = BrushFactory.SevererHeatmapBorderPen;
            }
            else
            {
                brush = BrushFactory.SlightHeatmapBrush;
                pen = BrushFactory.SlightHeatmapBorderPen;
            }
        }

        /// <summary>
        /// Walks consecutive key pairs of the basic segment position dictionary in enumeration
        /// order; keys 0, 50, 120 give spans [0,50] and [50,120], each adding points to allSegs
        /// before everything is drawn on the right side.
        /// </summary>
        public void BuildLinkGraphSegmentDV(Link3 link)
        {
            List<System.Collections.Generic.SortedList<double, System.Windows.Point>> allSegs = new List<System.Collections.Generic.SortedList<double, System.Windows.Point>>();

            List<double> keyList = new List<double>();
            foreach (KeyValuePair<double, LocatedDistance> item in link.GetBasicSegmentPositionDict())
            {
                keyList.Add(item.Key);
            }
            // len is Count-1 so the last key is only ever used as an end; with fewer than two keys
            // no span is retrieved and BuildLCSegmentDV receives an empty list.
            for (int i = 0, len = keyList.Count - 1; i < len; i++)
            {
                double startP = keyList[i];
                double endP = keyList[i + 1];
                var startPos = link.GetBasicSegmentPositionDict()[startP].Location;
                var endPos = link.GetBasicSegmentPositionDict()[endP].Location;

                link.RetrieveConnectedSegmentPoints(allSegs, startPos, endPos, startP, endP);
            }
            BuildLCSegmentDV(link, allSegs, ConnectorSide.Right);
        }

        public void BuildConnectorGraphSegmentDV(RoadSegment connector)
        {
            // Basic Connector (line) drawing
            int n = connector.GetRawPoints().Count;
            // Explicit cast, so a RoadSegment that is not a LinkConnector throws
            // InvalidCastException before anything is drawn.
            var linkConnector = (LinkConnector)connector;

            DrawingVisual DV = new DrawingVisual();
            DrawingContext dc = DV.RenderOpen();

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = geometry.Open())
            {
                // Figure is neither filled nor closed, so the points form an open stroked polyline
                // from point 0 to point n-1.
                sgc.BeginFigure(connector.GetRawPoint(0), false, false);
                for (int i = 1; i < n; i++)
                {
                    sgc.LineTo(connector.GetRawPoint(i), true, true);
                }
                if (ShowDirectionArrows(linkConnector, 0))
                {
                    System.Windows.Point tip = connector.GetRawPoint(n - 1);
                    int fromIndex, toIndex;
                    // The arrow tip is always the last point, but its direction depends on format:
                    // old XML with more than two points uses the segment before the last (n=5
                    // gives 2→3), otherwise the final segment (n=5 gives 3→4).
                    if (!Network.IsNewXMLFormat && n > 2)
                    {
                        toIndex = n - 2;
                        fromIndex = n - 3;
                    }
                    else
                    {
                        toIndex = n - 1;
                        fromIndex = n - 2;
                    }
                    Vector direction = connector.GetRawPoint(toIndex) - connector.GetRawPoint(fromIndex);
                    VisualFactory.AppendDefaultArrowTip(sgc, tip, direction);
                }
            }
            // Freezing the geometry and the committed drawing makes them immutable, which lets WPF
            // skip change tracking for them.
            geometry.Freeze();
            Pen pen = BrushFactory.ConnectorLinePen;
            dc.DrawGeometry(pen.Brush, pen, geometry);
            // The context must be closed before DV.Drawing holds the rendered content, so Close
            // precedes the Drawing freeze.
            dc.Close();
            DV.Drawing.Freeze();
            // Tags the visual with a LaneAssignment for lane 0 on the right side so it can be tied
            // back to its connector.
            DV.SetValue(FrameworkElement.TagProperty, new LaneAssignment(linkConnector, 0, ConnectorSide.Right));
            AddLabelVisual(DV, linkConnector, false, ConnectorSide.Right, 0, 0);

            MainVisual.Children.Add(DV);
        }


        /// <summary>
        /// 为可视化映射方便做过滤
        /// </summary>
        internal static IEnumerable<QueueCounterRecord> FilterQueueResults(IEnumerable<QueueCounterRecord> lst, Func<QueueCounterRecord, double> selector, bool showAllTurns)
        {
            // Null list or selector yields an empty sequence even when showAllTurns is true;
            // otherwise all turns pass through unchanged or are collapsed per movement.
            if (lst == null || selector == null)
                return Enumerable.Empty<QueueCounterRecord>();

            return showAllTurns ? lst : GroupQueueResultsByMovement(lst, selector);
        }


        /// <summary>
        /// 该方法主要用于统计节点处的队列长度
        /// </summary>
        internal static IEnumerable<QueueCounterRecord> GroupQueueResultsByMovement(
             IEnumerable<QueueCounterRecord> lst, Func<QueueCounterRecord, double> selector)
        {
            if (lst == null || selector == null)
                return Enumerable.Empty<QueueCounterRecord>();

            // Groups by node, destination link and destination lane (FromLink is not part of the
            // key), keeping the record with the largest selector value; queues 30 and 45 for the
            // same node/link/lane keep 45. Evaluation is deferred until enumerated.
            return lst.GroupBy(node => new LinkTimeKey<long, long, int>(node.NodeID, node.ToLink, node.ToLane))
                .Select(g => g.OrderByDescending(selector).First());
        }

        /// <summary>
        /// Chooses the queue value by comparing the setting with two looked-up strings; any other
        /// setting value falls back to the record's own QueueLength.
        /// </summary>
        private double GetQueueLengthForStatistic(QueueCounterRecord item)
        {
            double queueLength = 0;
            if (Settings.Default.QueueLengthStatistic == StringTable.Lookup(114298181))
            {
                queueLength = item.QueueLengthMax;
            }
            else if (Settings.Default.QueueLengthStatistic == StringTable.Lookup(114551916))
            {
                // Looks up the first node result matching node, from link and to link; if none is
                // found the value becomes 0 instead of falling back to the record.
                var eModel = Network.NodeResultsList.FirstOrDefault(o => o.NodeID == item.NodeID && o.FromLink == item.FromLink && o.ToLink == item.ToLink);
                queueLength = eModel?.QueueLengthMax ?? 0;
            }
            else
            {
                queueLength = item.QueueLength;
            }
            return queueLength;
        }



        /// <summary>
        /// 为单个节点构建转向路径标签。
        /// </summary>
        /// <param name="mainVisual">宿主 DrawingVisual</param>
        /// <param name="node">目标节点</param>
        private void AddNodeLabelVisual(DrawingVisual mainVisual, NodeTurnData node)
        {
            // Uses the centroid of the node outline as the path center; if no turn paths exist for
            // the working period start, nothing is added.
            var centerPos = GeometryHelper.GetCentroid(node.GetPoints());
            List<ConnectorPath> paths = TurnPathFactory.ComputeTurnPaths(node, helperFile.WorkingPeriodStartTime, centerPos);
            if (paths.Count == 0) return;
            // With an RTree present, only connectors intersecting the node's bounding box are
            // considered; otherwise every connector in the network is passed on.
            IEnumerable<LinkConnector> allConnectorsForRTree = Network.RTree != null ? (IEnumerable<LinkConnector>)Network.RTree.Search(new RBush.Envelope(node.ComputeBounds().MinX, node.ComputeBounds().MinY, node.ComputeBounds().MaxX, node.ComputeBounds().MaxY)) : Network.LinkConnectorsDict.Values.AsEnumerable();
            var filteredConns = allConnectorsForRTree.Select(c => c.GetTagInfo());
            var labels = LabelSet.Create(node.GetPoints(), filteredConns, paths.Select(p => p.LinkID));
            var nodeViewVisual = TurnPathFactory.BuildPathVisual(node.GetPoints(), centerPos, paths, labels, pixelsPerDip, labelTypeface, CreateNodeDiagramOptions(), BrushFactory.NormalLinePen, null, 0d);
            // A null visual from BuildPathVisual adds nothing; otherwise the node is stored in the
            // Tag.
            if (nodeViewVisual != null)
            {
                nodeViewVisual.SetValue(FrameworkElement.TagProperty, node);
                mainVisual.Children.Add(nodeViewVisual);
            }
        }


        /// <summary>
        /// For each approach with results, draws its stacked result labels near the approach's
        /// FromPoint, moving the stack outward until it no longer overlaps stacks already placed
        /// for this node.
        /// </summary>
        public void BuildEvaluatedNodeTurnMovementsVisualsMap(
        DrawingVisual mainVisual,
        NodeTurnData node,
        IEnumerable<QueueCounterRecord> nodeResults)
        {
            NodeDiagramOptions options = CreateNodeDiagramOptions();

            var movementGroups = NodeDiagramRenderer.GroupByApproach(nodeResults, options.NodeResultsVisible());
            double labelOffset = NodeDiagramRenderer.LabelOffset(options, 0d);

            var cumulativeRects = new List<Rect>();
            int stackAlongAxis = NodeDiagramRenderer.DirectionSign(options.NodeResultsVisible());

            foreach (var key in NodeDiagramRenderer.ApproachKeys)
            {
                // Indexes directly by each key, so movementGroups must contain an entry for every
                // ApproachKeys value.
                var g = movementGroups[key];
                if (!g.HasResults()) continue;

                var masterResult = g.GetLastResult();
                var fromRightDir = NodeDiagramRenderer.GetApproachDirection(masterResult, options);
                double stackStep = NodeDiagramRenderer.MeasureResultExtent(g.GetResults(), options, pixelsPerDip, labelTypeface);
                // Perpendicular offset base: the larger of the connector's width bound and lanes ×
                // 3.5, e.g. 3 lanes with width 9 gives max(9, 10.5) = 10.5; an unknown from link
                // gives 0.
                var linkLength = Network.LinkConnectorsDict.TryGetValue(masterResult.FromLink, out LinkConnector con) ? Math.Max(con.GetWidthOrMinBound(), con.NumofLanes * 3.5) : 0;

                DrawingVisual onerecord = null;

                // Up to five placements, each pushed stackIndex × stackStep further along the
                // approach; labelOffset 10 and step 25 try offsets 10, 35, 60, 85, 110.
                for (int stackIndex = 0; stackIndex < 5; stackIndex++)
                {
                    onerecord = new DrawingVisual();
                    var laneInfoTextStartPos = NodeDiagramRenderer.OffsetPoint(masterResult.FromPoint, fromRightDir, labelOffset + stackIndex * stackStep, (linkLength / 2 + options.ScaledLabelFontSize() / 2 + options.LabelMargin()) * stackAlongAxis);

                    NodeDiagramRenderer.DrawNodeResults(onerecord, laneInfoTextStartPos, g.GetResults(), stackStep, stackAlongAxis, BrushFactory.NormalLinePen, pixelsPerDip, labelTypeface, options);

                    var boundsWithMargin = onerecord.DescendantBounds;
                    // Padding keeps a gap between neighbouring stacks; empty bounds are not
                    // inflated because Rect.Empty cannot be inflated.
                    if (!boundsWithMargin.IsEmpty) boundsWithMargin.Inflate(options.LabelPadding(), options.LabelPadding());

                    // Accepts the attempt when nothing was drawn, when it overlaps no placed
                    // rectangle, or on the fifth attempt, which is kept even if it overlaps; empty
                    // bounds are never recorded.
                    bool place = boundsWithMargin.IsEmpty || !cumulativeRects.Any(r => r.IntersectsWith(boundsWithMargin)) || stackIndex == 4;
                    if (place)
                    {
                        if (!boundsWithMargin.IsEmpty) cumulativeRects.Add(boundsWithMargin);
                        break;
                    }
                }

                // Only the last attempted visual is added; earlier rejected attempts are
                // discarded.
                mainVisual.Children.Add(onerecord);

            }

        }


        /// <summary>
        /// 构建旅行时间走廊专用的绘图
        /// </summary>
        public void BuildTravelTimeVisuals()
        {
            BuildTravelTimeChartDV();
        }

        /// <summary>
        /// 构建真实的行程时间图表（基于走廊结果）- 专门用于旅行时间视图
        /// </summary>
        public void BuildTravelTimeChartDV()
        {
            double freewayDiagramLengthPixels = helperFile.FreewayDiagramLengthPixels;
            // Total path length is the end position of the last freeway segment, so at least one
            // segment must exist.
            double freewayWholeLength = Network.FreewaySegments[Network.FreewaySegments.Count - 1].EndPosition;
            string corridorOrientation = helperFile.GetSelectedCorridorOrientation();
            double travelTimeWidth = helperFile.LayoutTravelTimeWidth;

            // Starts at 0 and grows by one entry per measurement, giving Count+1 entries where
            // entry i is the time at the start of segment i; times 60 and 90 give [0, 60, 150].
            List<double> cumuTraveTime_List = new List<double>() { 0 };
            double cumuTraveTime = 0;
            foreach (RouteSegment2 item in Network.Sorted_TTM_alongPath.Values)
            {
                // Matches by comparing the result's measurement string with the segment ID's
                // string form; a missing result adds 0, repeating the previous cumulative value.
                var tt = Network.TravelTimeResultsList.Find(o => o.TravelTimeMeasurement == item.ID.ToString());
                if (tt != null)
                {
                    cumuTraveTime += tt.TravelTime;
                }
                cumuTraveTime_List.Add(cumuTraveTime);
            }

            string pathSequence = helperFile.GetSelectedGeneralPurposePathSequence();
            // Maximum lane count along the selected general-purpose path; it sets how far the
            // chart baseline sits from the corridor drawing.
            int paramLaneNum = PathUtilities.GetMaxLaneCount(Network, pathSequence);
            double extraDistance = 0;
            // The extra exit-sign offset applies only when exit signs are shown, and only for the
            // two orientations that have a matching offset.
            if (Settings.Default.ShowExitSign)
            {
                if (corridorOrientation == StringTable.Lookup(114319184))
                {
                    extraDistance = exitSignOffsetLeft;
                }
                else if (corridorOrientation == StringTable.Lookup(114315410))
                {
                    extraDistance = exitSignOffsetRight;
                }
            }
            // Baseline offset on the time axis: lane width 12, 3 lanes and no extra gives 12 × 4 +
            // 10 = 58; two orientations scale this by 1.5, to 87.
            double heightForTraveTime = helperFile.LayoutLaneWidth * (paramLaneNum + 1) + extraDistance + 10;
            if (corridorOrientation == StringTable.Lookup(114315403) || corridorOrientation == StringTable.Lookup(114315396)) heightForTraveTime *= 1.5;
            int i = 0;
            foreach (RouteSegment2 item in Network.Sorted_TTM_alongPath.Values)
            {
                // Position along the path is mapped from [0, whole length] onto [0, diagram
                // pixels]; flipY orientations pass the pixel range reversed so the path start maps
                // to the far end.
                double mapped_start_time = GeometryHelper.MapValueBetweenRange(item.CumulativeStartLinkPos, 0, freewayWholeLength, 0, freewayDiagramLengthPixels, false);
                double mapped_end_time = GeometryHelper.MapValueBetweenRange(item.CumulativeEndLinkPos, 0, freewayWholeLength, 0, freewayDiagramLengthPixels, false);
                var flipY = corridorOrientation == StringTable.Lookup(114315396) || corridorOrientation == StringTable.Lookup(114315410);
                if (flipY)
                {
                    mapped_start_time = GeometryHelper.MapValueBetweenRange(item.CumulativeStartLinkPos, 0, freewayWholeLength, freewayDiagramLengthPixels, 0, false);
                    mapped_end_time = GeometryHelper.MapValueBetweenRange(item.CumulativeEndLinkPos, 0, freewayWholeLength, freewayDiagramLengthPixels, 0, false);
                }

                // Map Cumulative travel time dimension to drawing
                double mapped_travelTime_start = GeometryHelper.MapValueBetweenRange(cumuTraveTime_List[i], 0, cumuTraveTime, 0, travelTimeWidth, false);
                // Cumulative times are mapped with the final total as the upper bound of the
                // source range, so every segment is scaled against the whole path's travel time.
                double mapped_travelTime_end = GeometryHelper.MapValueBetweenRange(cumuTraveTime_List[i + 1], 0, cumuTraveTime, 0, travelTimeWidth, false);

                // By default x carries distance and y carries baseline plus time; two orientations
                // swap the axes so x carries time.
                Point startpoint = new Point(mapped_start_time, heightForTraveTime + mapped_travelTime_start);
                Point endpoint = new Point(mapped_end_time, heightForTraveTime + mapped_travelTime_end);
                if (corridorOrientation == StringTable.Lookup(114315403) || corridorOrientation == StringTable.Lookup(114315410))
                {
                    startpoint = new Point(heightForTraveTime + mapped_travelTime_start, mapped_start_time);
                    endpoint = new Point(heightForTraveTime + mapped_travelTime_end, mapped_end_time);
                }

                // The free-flow line and axes are drawn once, anchored at the first segment's
                // start point.
                if (i == 0)
                {
                    // Generate Free-flow line
                    BuildFreeFlowLineDV(startpoint, heightForTraveTime, freewayDiagramLengthPixels, freewayWholeLength,
                    travelTimeWidth, cumuTraveTime, corridorOrientation, Settings.Default.TTFreeFlowSpeed);

                    BuildTravelTimeChart_AxisDV(startpoint, heightForTraveTime, freewayDiagramLengthPixels, travelTimeWidth, corridorOrientation);

                }
                // One dot per segment start plus an end dot on the last segment, so n measurements
                // give n+1 dots.
                VisualFactory.AddEllipse(MainVisual, startpoint, 5, 5, BrushFactory.NormalLinePen, Brushes.Red, false);
                if (i == Network.Sorted_TTM_alongPath.Count - 1)
                {
                    VisualFactory.AddEllipse(MainVisual, endpoint, 5, 5, BrushFactory.NormalLinePen, Brushes.Red, false);

                }

                VisualFactory.AddLine(MainVisual, startpoint, endpoint, BrushFactory.WarningErrorLinePen);

                // Numeric format string for labels: one looked-up default, replaced by another
                // when the precision setting matches a specific value.
                string labelTTPrecision = StringTable.Lookup(114323321);
                if (Settings.Default.LabelTTPrecision == StringTable.Lookup(114460798)) labelTTPrecision = StringTable.Lookup(114384500);

                // Passes the mapped travel-time offsets and the mapped end distance; the label
                // method places text by orientation from these.
                BuildTravelTimeChart_LabelDV(cumuTraveTime_List, i, item.ID.ToString(), heightForTraveTime,
                    mapped_travelTime_start, mapped_travelTime_end,
                    mapped_end_time, freewayDiagramLengthPixels, freewayWholeLength, labelTTPrecision, corridorOrientation);

                i++;
            }

            // The legend is drawn after all segments.
            BuildTravelTimeChart_Legend(freewayDiagramLengthPixels, travelTimeWidth, heightForTraveTime, corridorOrientation);
        }

        /// <summary>
        /// Anchors the legend by orientation; an unrecognized orientation leaves the anchor at
        /// (0,0). Draws two rows 30 apart: the free-flow pen with its speed text, then the
        /// travel-time pen with its label.
        /// </summary>
        public void BuildTravelTimeChart_Legend(double pathLength_draw, double ttSpan_draw,
            double offsetStartDrawPos, string orientation)
        {
            // Legend
            Point pt_TLw_start = new Point(), pt_TLw_text = new Point();
            if (orientation == StringTable.Lookup(114315410) || orientation == StringTable.Lookup(114315403))
            {
                var traveltimexLegend = offsetStartDrawPos + ttSpan_draw + 20;
                var traveltimeyLegend = ttSpan_draw / 2;
                pt_TLw_start = new Point(traveltimexLegend, traveltimeyLegend);
            }
            else if (orientation == StringTable.Lookup(114319184))
            {
                var yLegend = pathLength_draw + 20;
                var xLegend = offsetStartDrawPos + ttSpan_draw / 2;
                pt_TLw_start = new Point(yLegend, xLegend);
            }
            else if (orientation == StringTable.Lookup(114315396))
            {
                var yLegend = offsetStartDrawPos + ttSpan_draw / 2;
                var xLegend = -20;
                pt_TLw_start = new Point(xLegend, yLegend);
            }

            // Each legend sample line is 60 long, with text starting 5 past its end and 10 above
            // it.
            pt_TLw_text = GeometryHelper.OffsetPoint(pt_TLw_start, 60, 0);
            // 自由流标签使用自由流速度（Settings.TTFreeFlowSpeed）
            double freeFlowSpeedDisplay = UnitConverter.GetSpeedForCodeList(Settings.Default.TTFreeFlowSpeed, Network.SpeedUnit);
            string legendText = string.Format(StringTable.Lookup(114551928), freeFlowSpeedDisplay, UnitConverter.GetSpeedUnit(Network.SpeedUnit));
            VisualFactory.AddLine(MainVisual, pt_TLw_start, pt_TLw_text, BrushFactory.FreeFlowTravelTimeLegendPen);
            VisualFactory.AddText(MainVisual, legendText, GeometryHelper.OffsetPoint(pt_TLw_text, 5, -10), (double)helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Left);

            pt_TLw_start = GeometryHelper.OffsetPoint(pt_TLw_start, 0, 30);
            pt_TLw_text = GeometryHelper.OffsetPoint(pt_TLw_start, 60, 0);
            VisualFactory.AddLine(MainVisual, pt_TLw_start, pt_TLw_text, BrushFactory.WarningErrorLinePen);
            VisualFactory.AddText(MainVisual, StringTable.Lookup(114511714), GeometryHelper.OffsetPoint(pt_TLw_text, 5, -10), (double)helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Left);
        }
        /// <summary>
        /// Draws per-segment labels: the measurement ID and the start cumulative time divided by 60
        /// (150 becomes 2.5 before formatting). The last segment also gets its end time and the
        /// total path length. Orientations matching no branch draw nothing. The parameters
        /// mapped_start_time and mapped_end_time hold mapped time offsets; mapped_end_length holds
        /// the mapped distance.
        /// </summary>
        public void BuildTravelTimeChart_LabelDV(List<double> cumuTraveTime_List, int i, string ttmID, double startZero, double mapped_start_time,
            double mapped_end_time,
            double mapped_end_length, double pathLength_draw, double pathLength_real, string labelTTPrecision, string orientation)
        {
            double result;
            double fontSize = (double)helperFile.SpeedHeatmapTimeLabelFontSize;
            // Total length is converted to the network's long-distance unit and formatted with the
            // same precision string as the times.
            string pathLength_realDisplay = UnitConverter.GetLengthForCodeList(pathLength_real, UnitConverter.GetLengthUnit(Network.LongDistanceUnit)).ToString(labelTTPrecision);
            // Time runs along x here: ID and time labels sit below the distance extent, at +20 and
            // +40.
            if (orientation == StringTable.Lookup(114315410))
            {
                Point pt_IDs = new Point(startZero + mapped_start_time, pathLength_draw + 20);
                VisualFactory.AddText(MainVisual, StringTable.Lookup(114302409) + ttmID, pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                pt_IDs = new Point(startZero + mapped_start_time, pathLength_draw + 40);
                result = cumuTraveTime_List[i] / 60;
                VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                if (i == Network.Sorted_TTM_alongPath.Count - 1)
                {
                    pt_IDs = new Point(startZero + mapped_end_time, pathLength_draw + 40);
                    result = cumuTraveTime_List[i + 1] / 60;
                    VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);

                    Point pt_TotalTT = new Point(startZero - 40, mapped_end_length);
                    VisualFactory.AddText(MainVisual, pathLength_realDisplay, pt_TotalTT, fontSize, Brushes.Black, TextAlignment.Center);
                }
            }
            else if (orientation == StringTable.Lookup(114315403))
            {
                Point pt_IDs = new Point(startZero + mapped_start_time, -20);
                VisualFactory.AddText(MainVisual, StringTable.Lookup(114302409) + ttmID, pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                pt_IDs = new Point(startZero + mapped_start_time, -40);
                result = cumuTraveTime_List[i] / 60;
                VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                if (i == Network.Sorted_TTM_alongPath.Count - 1)
                {
                    pt_IDs = new Point(startZero + mapped_end_time, -40);
                    result = cumuTraveTime_List[i + 1] / 60;
                    VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);

                    Point pt_TotalTT = new Point(startZero - 40, mapped_end_length);
                    VisualFactory.AddText(MainVisual, pathLength_realDisplay, pt_TotalTT, fontSize, Brushes.Black, TextAlignment.Center);
                }
            }
            else if (orientation == StringTable.Lookup(114319184))
            {
                Point pt_IDs = new Point(-40, startZero + mapped_start_time);
                VisualFactory.AddText(MainVisual, StringTable.Lookup(114302409) + ttmID, pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                pt_IDs = new Point(-75, startZero + mapped_start_time);

                result = cumuTraveTime_List[i] / 60;
                VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                if (i == Network.Sorted_TTM_alongPath.Count - 1)
                {
                    pt_IDs = new Point(-75, startZero + mapped_end_time);
                    result = cumuTraveTime_List[i + 1] / 60;
                    VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);

                    // Total length goes at the segment's mapped end distance, 20 before the
                    // baseline.
                    Point pt_TotalTT = new Point(mapped_end_length, startZero - 20);
                    VisualFactory.AddText(MainVisual, pathLength_realDisplay, pt_TotalTT, fontSize, Brushes.Black, TextAlignment.Center);
                }
            }
            else if (orientation == StringTable.Lookup(114315396))
            {
                Point pt_IDs = new Point(pathLength_draw + 30, startZero + mapped_start_time);
                VisualFactory.AddText(MainVisual, StringTable.Lookup(114302409) + ttmID, pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                pt_IDs = new Point(pathLength_draw + 70, startZero + mapped_start_time);
                result = cumuTraveTime_List[i] / 60;
                VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);
                if (i == Network.Sorted_TTM_alongPath.Count - 1)
                {
                    pt_IDs = new Point(pathLength_draw + 70, startZero + mapped_end_time);
                    result = cumuTraveTime_List[i + 1] / 60;
                    VisualFactory.AddText(MainVisual, result.ToString(labelTTPrecision), pt_IDs, fontSize, Brushes.Black, TextAlignment.Center);

                    Point pt_TotalTT = new Point(mapped_end_length, startZero - 20);
                    VisualFactory.AddText(MainVisual, pathLength_realDisplay, pt_TotalTT, fontSize, Brushes.Black, TextAlignment.Center);
                }
            }
        }

        /// <summary>
        /// 自由行程时间线，用于路段已知总长度时
        /// </summary>
        public void BuildFreeFlowLineDV(Point ptStart, double offsetStartDrawPos, double pathLength_draw, double pathLength_real, double ttSpan_draw, double ttSpan_real,
            string orientation, int speedMph = 60)
        {
            // 计算无拥堵空间时长
            double freeFlowSpeed = UnitConverter.GetSpeedForCodeList(speedMph, Network.SpeedUnit);
            // Free-flow time comes from the real path length and the configured speed converted to
            // the network unit; the default of 60 applies only when a caller omits it.
            double ffTime = UnitConverter.CalculateTravelTime(pathLength_real, freeFlowSpeed, Network.SpeedUnit);

            double xStart = pathLength_draw;
            // The path end lies at pathLength_draw, except in the flipped orientations, where
            // distance is mapped in reverse and the end lies at 0.
            if (orientation == StringTable.Lookup(114315396) || orientation == StringTable.Lookup(114315410)) xStart = 0;
            // Free-flow time is mapped against the observed total time span, so it shares a scale
            // with the measured line.
            double mappedFreeTime = GeometryHelper.MapValueBetweenRange(ffTime, 0, ttSpan_real, 0, ttSpan_draw, false);
            var pt = new Point(xStart, offsetStartDrawPos + mappedFreeTime);

            // Orientations with swapped axes put time on x and distance on y, matching the swap in
            // BuildTravelTimeChartDV.
            if (orientation == StringTable.Lookup(114315403) || orientation == StringTable.Lookup(114315410))
                pt = new Point(offsetStartDrawPos + mappedFreeTime, xStart);
            // Draws from the chart's first point to the free-flow end point, using the same pen as
            // the legend's free-flow sample.
            VisualFactory.AddLine(MainVisual, ptStart, pt, BrushFactory.FreeFlowTravelTimeLegendPen);

        }

    }
}
