/*
 * Builds WPF drawing visuals for a traffic network map, and the instance methods append them to
 * MainVisual. Transit lines and highlighted routes become ordered lists of link and connector IDs
 * that go to BuildPathDV with a pen and an opacity. The static helpers return frozen visuals.
 * CreatePathVisual draws a link, lane or segment either as a polyline or as a closed outline with
 * triangle arrows, and the highlight, shadow and outline visuals reuse it with different brushes
 * and widths. Stroke widths are divided by the view scale so they keep a constant on-screen size.
 * Every scale first passes a guard that turns zero, negative, NaN or infinite values into 1.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Places the link ID label inside one lane of the link. The label sits halfway between
        /// that lane's left and right offsets, at the middle of the lanes that
        /// layout.HasPositiveGap accepts.
        /// </summary>
        private void AddLabelVisual(LinkSettings linkSettings, LinkModel link, List<double> rightOffsets, List<double> leftOffsets)
        {
            LabelLayoutData layout = new LabelLayoutData();
            layout.Left = leftOffsets;
            layout.Right = rightOffsets;
            // Only indices present in both offset lists are candidates, and nothing is drawn when
            // none of them passes the gap test.
            List<int> list = Enumerable.Range(0, Math.Min(layout.Right.Count, layout.Left.Count)).Where(layout.HasPositiveGap).ToList();
            if (list.Count == 0)
            {
                return;
            }
            // Takes the middle candidate, or the upper one of the two middles. For example,
            // candidates [0,1,2,3] give list[2], which is lane index 2.
            int num = list[list.Count / 2];
            // Midpoint of the two offsets. For example, right 10 and left 30 give a label position
            // of 20.
            double num2 = (layout.Right[num] + layout.Left[num]) / 2.0;
            DrawingVisual drawingVisual = new DrawingVisual();
            LegendItem legendItem = VisualStyles.ConnectorStyle;
            // The lane index is passed as num + 1, so DrawLaneLabel receives a 1-based lane
            // number.
            DrawLaneLabel(drawingVisual, linkSettings.ID.ToString(CultureInfo.InvariantCulture), legendItem.Key, legendItem.GetLineColor(), GetCurrentContext().GetLegendEntry(legendItem).LabelColor, link.GetLanePoint(num2, num), link, num2, num + 1, false);
            MainVisual.Children.Add(drawingVisual);
        }
        /// <summary>
        /// Draws every transit line from the start of its first link to EndDistance on its last
        /// link. It can add an ID label at the start of the first road.
        /// </summary>
        public void BuildTransitLinePathsDV()
        {
            foreach (VehicleRoute bus in Network.BusLineDictionary.Values)
            {
                if (bus == null)
                {
                    continue;
                }
                // Each line is wrapped in its own try, so a line that fails to draw is logged and
                // the loop moves on to the others.
                try
                {
                    // Builds the path on a new list, so inserting the start link and appending the
                    // end link leaves ComponentLinkConnector unchanged.
                    List<long> list = new List<long>(bus.ComponentLinkConnector);
                    list.Insert(0, bus.StartLinkID);
                    list.Add(bus.EndLinkID);
                    BuildPathDV(list, 0.0, bus.EndDistance, GetRenderPens().GetTransitLinePathPen(), 0.55, null);
                    LinkModel road = Network.GetRoad(bus.StartLinkID);
                    // A label is drawn only when path labels are enabled, the start road exists,
                    // and the road's level is visible. The null check has to come before road.ID
                    // is read.
                    bool num = GetCurrentContext().GetShowTransitLineLabels() && road != null && Network.LCLevelVisible(road.ID, road.Level);
                    if (num)
                    {
                        DrawingVisual drawingVisual = new DrawingVisual();
                        DrawConflictLabel(drawingVisual, bus.ID.ToString(CultureInfo.InvariantCulture), RuntimeGuard.Lookup(1924173570), GetCurrentContext().TransitLinePathColor, GetCurrentContext().TransitLinePathColor, road.GetPointAtDistance(0.0), road, 0.0, true);
                        MainVisual.Children.Add(drawingVisual);
                    }
                }
                catch (Exception ex)
                {
                    // The warning text ends with the bus line ID, so the failing line can be
                    // identified.
                    AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924173695) + bus.ID);
                }
            }
        }
        /// <summary>
        /// Draws each highlighted route from its decision's start distance to the route's end
        /// distance. The thick slate pen is passed in as the underlay.
        /// </summary>
        public void BuildRouteHighlightPathDV()
        {
            foreach (RouteKey highlightRoute in Network.HighlightRoutes)
            {
                RouteChoice route = Network.GetRoute(highlightRoute);
                VehicleInput2 decision;
                if (route != null)
                {
                    decision = null;
                    // The routing type decides which decision dictionary is searched for
                    // RouteDecisionID.
                    switch (route.RoutingType)
                    {
                        case RoutingEnums.ZoneType.Static:
                            decision = Network.StaticRoutingDecisions[route.RouteDecisionID];
                            break;
                        case RoutingEnums.ZoneType.Partial:
                            decision = Network.PartialRoutingDecisions[route.RouteDecisionID];
                            break;
                        case RoutingEnums.ZoneType.Parking:
                            decision = Network.ParkingRoutingDecisions[route.RouteDecisionID];
                            break;
                    }
                    List<long> routePath = Network.GetRoutePath(route);
                    BuildPathDV(routePath, decision.StartDistance, route.EndDistance, GetRenderPens().GetStaticRoutePen(), 0.8, RoutingEnums.NetworkPalette.SlatePenThick);
                }
            }
        }

        /// <summary>
        /// Always draws in yellow in highlight mode. The last argument becomes the selected ID that
        /// CreatePathVisual compares with link IDs.
        /// </summary>
        internal static DrawingVisual CreateHighlightVisual(object o, double opac, long startTimeMs)
        {
            return CreatePathVisual(o, opac, Brushes.Yellow, true, startTimeMs);
        }
        /// <summary>
        /// Merges the highlight drawings of several links into one visual that cannot be
        /// hit-tested. Links with fewer than two polyline points return null and are skipped.
        /// </summary>
        internal static DrawingVisual CreateHighlightVisualForConnectors(IEnumerable<LinkModel> links, double scale, long selectedId)
        {
            NoHitTestVisual visual = new NoHitTestVisual();
            DrawingContext drawingContext = visual.RenderOpen();
            try
            {
                foreach (LinkModel item in links)
                {
                    // The second argument is used downstream as the stroke scale, not as an
                    // opacity.
                    DrawingVisual drawingVisual = CreateHighlightVisual(item, scale, selectedId);
                    if (drawingVisual != null)
                    {
                        drawingContext.DrawDrawing(drawingVisual.Drawing);
                    }
                }
            }
            finally
            {
                ((IDisposable)drawingContext)?.Dispose();
            }
            // The drawing exists only after the context is disposed in the finally block, so it is
            // frozen here and not inside the try.
            visual.Drawing.Freeze();
            return visual;
        }
        /// <summary>
        /// A shadow is the normal path drawing in semi-transparent black. It runs in non-highlight
        /// mode, so vertex dots and lane-change dashes are never drawn.
        /// </summary>
        internal static DrawingVisual CreateShadowVisual(object item, double scale)
        {
            SolidColorBrush solidColorBrush = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0));
            solidColorBrush.Freeze();
            return CreatePathVisual(item, scale, solidColorBrush, false, 0L);
        }
        /// <summary>
        /// Returns null for a null source. Otherwise it wraps a widened, stroke-only copy of the
        /// source drawing.
        /// </summary>
        internal static DrawingVisual CreateOutlineVisual(DrawingVisual source, double scale)
        {
            if (source == null)
            {
                return null;
            }
            if (!(scale > 0.0) || double.IsInfinity(scale))
            {
                scale = 1.0;
            }
            NoHitTestVisual visual = new NoHitTestVisual();
            DrawingContext drawingContext = visual.RenderOpen();
            try
            {
                drawingContext.DrawDrawing(CreateOutlineDrawing(source.Drawing, scale));
            }
            finally
            {
                ((IDisposable)drawingContext)?.Dispose();
            }
            // Copies the source transform so the outline lines up with the visual it surrounds.
            visual.Transform = source.Transform;
            visual.Drawing.Freeze();
            return visual;
        }
        /// <summary>
        /// Recursively turns a drawing into outline strokes. Groups are cloned, emptied, and
        /// refilled with converted children. Fills are dropped. Pens with no brush, zero brush
        /// opacity or a fully transparent solid colour produce nothing. Drawing types other than
        /// groups and geometries return null.
        /// </summary>
        private static Drawing CreateOutlineDrawing(Drawing source, double scale)
        {
            if (source is DrawingGroup drawingGroup)
            {
                DrawingGroup drawingGroup2 = drawingGroup.Clone();
                drawingGroup2.Children.Clear();
                foreach (Drawing child in drawingGroup.Children)
                {
                    Drawing drawing = CreateOutlineDrawing(child, scale);
                    if (drawing != null)
                    {
                        drawingGroup2.Children.Add(drawing);
                    }
                }
                return drawingGroup2;
            }
            if (!(source is GeometryDrawing geometryDrawing))
            {
                return null;
            }
            if (geometryDrawing.Pen?.Brush == null || !(geometryDrawing.Pen.Brush.Opacity > 0.0) || (geometryDrawing.Pen.Brush is SolidColorBrush solidColorBrush && solidColorBrush.Color.A <= 0))
            {
                return null;
            }
            Pen pen = geometryDrawing.Pen.Clone();
            // Widens the pen by 2 screen pixels with a 6-pixel minimum. At scale 2, a 1.25 pen
            // becomes max(2.25, 3) = 3. At scale 1, a 10 pen becomes 12.
            pen.Thickness = Math.Max(pen.Thickness + 2.0 / scale, 6.0 / scale);
            return new GeometryDrawing(null, pen, geometryDrawing.Geometry);
        }
        /// <summary>
        /// Draws each link's outline polygon. Links with no route get a plain 3-pixel outline.
        /// Links with a route get up to two coloured rings that are clipped so they show only
        /// outside the polygon.
        /// </summary>
        internal static DrawingVisual DrawLinkPolygons(IEnumerable<LinkModel> links, double scale, Func<LinkModel, RouteIdentifier> routeSelector)
        {
            if (!(scale > 0.0) || double.IsInfinity(scale))
            {
                scale = 1.0;
            }
            Pen pen = new Pen(CreateFrozenSolidBrush(ReturnMainlineOriginColor), 3.0 / scale)
            {
                LineJoin = PenLineJoin.Round
            };
            pen.Freeze();
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext dc = drawingVisual.RenderOpen())
            {
                foreach (LinkModel item in links)
                {
                    // Links without a polyline of at least two points are skipped.
                    if (item?.GetPolyline() == null || item.GetPolyline().Count < 2)
                    {
                        continue;
                    }
                    // BuildOutlinePoints must run before the edge point lists are read. The
                    // old-format flag becomes false when the link has no network.
                    item.BuildOutlinePoints(item.GetNetwork()?.IsOldFormat(item.GetPolyline().Count) ?? false, item is SegmentProfile);
                    List<Point> list = item.GetRightEdgePoints();
                    List<Point> list2 = item.GetInnerOutline();
                    if (list == null || list2 == null || list.Count < 2 || list2.Count < 2)
                    {
                        continue;
                    }
                    StreamGeometry streamGeometry = new StreamGeometry();
                    using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                    {
                        // The polygon follows the inner outline forward, then the right edge
                        // backward, and closes back to the start.
                        streamGeometryContext.BeginFigure(list2[0], isFilled: true, isClosed: true);
                        for (int i = 1; i < list2.Count; i++)
                        {
                            streamGeometryContext.LineTo(list2[i], isStroked: true, isSmoothJoin: false);
                        }
                        for (int num = list.Count - 1; num >= 0; num--)
                        {
                            streamGeometryContext.LineTo(list[num], isStroked: true, isSmoothJoin: false);
                        }
                    }
                    streamGeometry.Freeze();
                    RouteIdentifier route = routeSelector?.Invoke(item);
                    if (route == null)
                    {
                        dc.DrawGeometry(null, pen, streamGeometry);
                        continue;
                    }
                    Rect bounds = streamGeometry.Bounds;
                    // The clip rectangle is enlarged by 20 pixels so it fully contains the widest
                    // ring stroke, which reaches 6 pixels past the edge.
                    bounds.Inflate(20.0 / scale, 20.0 / scale);
                    // Excluding the polygon from the rectangle hides the inner half of each
                    // centred stroke. Only 6 pixels of the capacity ring and 3 of the detail ring
                    // stay visible outside.
                    CombinedGeometry combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(bounds), streamGeometry);
                    combinedGeometry.Freeze();
                    dc.PushClip(combinedGeometry);
                    Color? ring = route.Capacity.Ring;
                    if (ring.HasValue)
                    {
                        DrawingContext drawingContext = dc;
                        ring = route.Capacity.Ring;
                        drawingContext.DrawGeometry(null, new Pen(CreateFrozenSolidBrush(ring.Value), 12.0 / scale)
                        {
                            LineJoin = PenLineJoin.Round
                        }, streamGeometry);
                    }
                    // The detail ring is drawn after the capacity ring, so it lies on top of the
                    // capacity ring's inner part.
                    ring = route.GetDetail().Ring;
                    if (ring.HasValue)
                    {
                        DrawingContext drawingContext2 = dc;
                        ring = route.GetDetail().Ring;
                        drawingContext2.DrawGeometry(null, new Pen(CreateFrozenSolidBrush(ring.Value), 6.0 / scale)
                        {
                            LineJoin = PenLineJoin.Round
                        }, streamGeometry);
                    }
                    // Pops the clip pushed for this link so it does not carry over to the next
                    // link.
                    dc.Pop();
                }
            }
            return drawingVisual;
        }
        private static SolidColorBrush CreateFrozenSolidBrush(Color color)
        {
            SolidColorBrush solidColorBrush = new SolidColorBrush(color);
            solidColorBrush.Freeze();
            return solidColorBrush;
        }
        /// <summary>
        /// Accepts a LinkModel or a LaneAssignment, and any other object yields null. It picks the
        /// point list to draw, then draws either that polyline or the link's full closed outline,
        /// adding arrows and optional highlight details.
        /// </summary>
        private static DrawingVisual CreatePathVisual(object item, double scale, Brush brush, bool highlight, long selectedId)
        {
            LaneAssignment laneAssignment = item as LaneAssignment;
            LinkModel link = item as LinkModel ?? laneAssignment?.GetLink();
            if (link?.GetPolyline() == null || link.GetPolyline().Count < 2)
            {
                return null;
            }
            if (!(scale > 0.0) || double.IsInfinity(scale))
            {
                scale = 1.0;
            }
            List<Point> list = link.GetPolyline();
            if (laneAssignment != null)
            {
                // Lane-kind assignments use the main distance maps, and every other kind uses the
                // side distance maps.
                List<SortedList<double, Point>> list2 = ((laneAssignment.GetVehicleType() == ConnectorKind.Lane) ? link.GetMainDistanceMaps() : link.GetSideDistanceMaps());
                // A Lane assignment whose 1-based LaneID fits the lane geometries takes the piece
                // at GetLinkId from that lane. Otherwise the distance map at GetLinkId supplies
                // the points in distance order.
                if (laneAssignment.GetVehicleType() == ConnectorKind.Lane && laneAssignment.LaneID > 0 && laneAssignment.LaneID <= link.GetLaneGeometries().Count)
                {
                    List<List<Point>> list3 = link.GetLaneGeometries()[laneAssignment.LaneID - 1];
                    if (laneAssignment.GetLinkId() >= 0 && laneAssignment.GetLinkId() < list3.Count)
                    {
                        list = list3[laneAssignment.GetLinkId()];
                    }
                }
                else if (laneAssignment.GetLinkId() >= 0 && laneAssignment.GetLinkId() < list2.Count)
                {
                    list = list2[laneAssignment.GetLinkId()].Values.ToList();
                }
            }
            if (list.Count < 2)
            {
                return null;
            }
            NoHitTestVisual visual = new NoHitTestVisual();
            Pen pen = new Pen(brush, 2.5 / scale)
            {
                LineJoin = PenLineJoin.Round
            };
            // This thin pen draws the lane-change shapes in dashes of 15 followed by gaps of 10.
            Pen pen2 = new Pen(brush, 0.8 / scale);
            // 车道的左右侧车道线按照虚线样式绘制
            pen2.DashStyle = new DashStyle(new double[] { 15, 10 }, 0);
            Pen pen3 = pen2;
            pen.Freeze();
            pen3.Freeze();
            List<Point> list4 = null;
            List<Point> list5 = null;
            // Segment edges are clipped only when all of these hold: not highlighting, a segment
            // assignment, per-segment volume enabled, and Normal or AllLanes link display.
            // TryGetLaneEdges then decides whether this path is taken.
            bool edgesResolved = !highlight && laneAssignment != null && laneAssignment.GetVehicleType() == ConnectorKind.Segment && (laneAssignment.GetLink()?.GetNetwork()?.ProjectSettings.CalcVolumeBySegment ?? false) && (DisplaySettings.GetSettingsInstance(null).LinkDisplay == RoutingEnums.LaneCategory.Normal || DisplaySettings.GetSettingsInstance(null).LinkDisplay == RoutingEnums.LaneCategory.AllLanes) && TryGetLaneEdges(laneAssignment, out list4, out list5);
            DrawingContext drawingContext = visual.RenderOpen();
            try
            {
                // List references are compared here. A selected sub-piece, or a lane count that
                // differs from NumofLanes, is drawn as a bare polyline with arrows instead of an
                // outline.
                if (!edgesResolved && (list != link.GetPolyline() || link.GetLanewidths().Count != link.NumofLanes))
                {
                    DrawPolyline(drawingContext, list, pen);
                    DrawDirectionArrows(drawingContext, list, scale, brush);
                }
                else
                {
                    if (!edgesResolved)
                    {
                        // When no clipped edges were found, the whole link's edges are used.
                        link.BuildOutlinePoints(link.GetNetwork()?.IsOldFormat(list.Count) ?? false, link is SegmentProfile);
                        list4 = link.GetRightEdgePoints();
                        list5 = link.GetInnerOutline();
                    }
                    if (list4.Count < 2 || list5.Count < 2)
                    {
                        // The finally block still disposes the context, and the unfinished visual
                        // is dropped.
                        return null;
                    }
                    StreamGeometry streamGeometry = new StreamGeometry();
                    using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                    {
                        streamGeometryContext.BeginFigure(list5[0], isFilled: false, isClosed: true);
                        for (int i = 1; i < list5.Count; i++)
                        {
                            streamGeometryContext.LineTo(list5[i], isStroked: true, isSmoothJoin: false);
                        }
                        for (int num = list4.Count - 1; num >= 0; num--)
                        {
                            streamGeometryContext.LineTo(list4[num], isStroked: true, isSmoothJoin: false);
                        }
                    }
                    streamGeometry.Freeze();
                    drawingContext.DrawGeometry(null, pen, streamGeometry);
                    if (highlight)
                    {
                        // In highlight mode, dashed lane-change shapes are drawn over the outline.
                        link.BuildLaneChangeShapes(link.GetNetwork()?.IsOldFormat(list.Count) ?? false, link is SegmentProfile);
                        foreach (List<Point> shape in link.GetLaneChangeShapes())
                        {
                            DrawPolyline(drawingContext, shape, pen3);
                        }
                    }
                    if (LaneGeometry.TryCreate(link, out LaneGeometry laneGeometry))
                    {
                        for (int lane = 0; lane < link.NumofLanes; lane++)
                        {
                            // Arrows go only on lanes connected at both ends (from-lane and
                            // to-lane both positive; LaneGeometry is made only for connectors). If
                            // LaneGeometry cannot be created, arrows run along both edges instead.
                            if (((SegmentProfile)link).GetFromLanes()[lane] > 0 && ((SegmentProfile)link).GetToLanes()[lane] > 0)
                            {
                                DrawDirectionArrows(drawingContext, laneGeometry.GetLanePoints(lane), scale, brush);
                            }
                        }
                    }
                    else
                    {
                        DrawDirectionArrows(drawingContext, list4, scale, brush);
                        DrawDirectionArrows(drawingContext, list5, scale, brush);
                    }
                }

                // Vertex dots are drawn for highlighted links other than the selected one, and for
                // every assignment. Distinct keeps a repeated point from being drawn twice.
                bool flag = highlight && (link.ID != selectedId || laneAssignment != null);
                if (flag)
                {
                    foreach (Point item2 in list.Distinct())
                    {
                        drawingContext.DrawEllipse(brush, pen, item2, 2.5 / scale, 2.5 / scale);
                    }
                }
            }
            finally
            {
                ((IDisposable)drawingContext)?.Dispose();
            }
            visual.Drawing.Freeze();
            return visual;
        }
        /// <summary>
        /// Finds the outline edges for one segment of a link. It fails when the lane count differs
        /// from NumofLanes, when GetLinkId is outside the side maps, or when that segment's map has
        /// fewer than two points.
        /// </summary>
        private static bool TryGetLaneEdges(LaneAssignment assignment, out List<Point> rightEdge, out List<Point> innerEdge)
        {
            rightEdge = (innerEdge = null);
            LinkModel link = assignment.GetLink();
            List<SortedList<double, Point>> list = link.GetSideDistanceMaps();
            bool result;
            if (link.GetLanewidths().Count != link.NumofLanes || assignment.GetLinkId() < 0 || assignment.GetLinkId() >= list.Count)
            {
                result = false;
            }
            else
            {
                if (list[assignment.GetLinkId()].Count < 2)
                {
                    return false;
                }
                bool num = link is SegmentProfile;
                // The old-format flag is checked only for SegmentProfile links, and it is false
                // for all others.
                link.BuildOutlinePoints(num && (link.GetNetwork()?.IsOldFormat(link.GetPolyline().Count) ?? false), num);
                if (num)
                {
                    // For a SegmentProfile, the whole outline is used without clipping.
                    rightEdge = link.GetRightEdgePoints();
                    innerEdge = link.GetInnerOutline();
                }
                else
                {
                    IList<double> keys = link.GetDistancePoints().Keys;
                    // Clipping needs exactly one distance key for each edge point, and it gives up
                    // when the counts differ.
                    if (keys.Count != link.GetRightEdgePoints().Count || keys.Count != link.GetInnerOutline().Count)
                    {
                        return false;
                    }
                    // The first and last keys of the segment's distance map set the clip range.
                    IList<double> keys2 = list[assignment.GetLinkId()].Keys;
                    double num2 = keys2[0];
                    double num3 = keys2[keys2.Count - 1];
                    rightEdge = ClipPolylineToRange(link.GetRightEdgePoints(), keys, num2, num3);
                    innerEdge = ClipPolylineToRange(link.GetInnerOutline(), keys, num2, num3);
                }
                // Success also requires at least two points on each edge after clipping.
                result = rightEdge.Count >= 2 && innerEdge.Count >= 2;
            }
            return result;
        }
        /// <summary>
        /// Returns the part of the polyline between the start and end distances. Each vertex in
        /// points has a matching cumulative distance at the same index. If nothing overlaps the
        /// range, the result is empty.
        /// </summary>
        private static List<Point> ClipPolylineToRange(List<Point> points, IList<double> distances, double start, double end)
        {
            List<Point> list = new List<Point>();
            for (int i = 1; i < distances.Count; i++)
            {
                double num = Math.Max(start, distances[i - 1]);
                double num2 = Math.Min(end, distances[i]);
                // Skips segments that do not overlap the range. Zero-length segments are skipped
                // too, which avoids dividing by zero.
                if (!(num2 <= num))
                {
                    double num3 = distances[i] - distances[i - 1];
                    if (list.Count == 0)
                    {
                        // The first overlapping segment also adds the entry point. For example,
                        // with distances 0, 10, 20 and a range of 5 to 15, the result is the
                        // midpoint of the first segment, then points[1], then the midpoint of the
                        // second segment.
                        list.Add(RoadGeometry.InterpolatePoint(points[i - 1], points[i], (num - distances[i - 1]) / num3));
                    }
                    list.Add(RoadGeometry.InterpolatePoint(points[i - 1], points[i], (num2 - distances[i - 1]) / num3));
                }
            }
            return list;
        }
        private static void DrawPolyline(DrawingContext dc, List<Point> points, Pen pen)
        {
            // A single point or an empty list draws nothing.
            if (points.Count < 2)
            {
                return;
            }
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(points[0], isFilled: false, isClosed: false);
                for (int i = 1; i < points.Count; i++)
                {
                    streamGeometryContext.LineTo(points[i], isStroked: true, isSmoothJoin: false);
                }
            }
            streamGeometry.Freeze();
            dc.DrawGeometry(null, pen, streamGeometry);
        }

        /// <summary>
        /// 绘制三角状的箭头
        /// </summary>
        private static void DrawDirectionArrows(DrawingContext dc, List<Point> points, double scale, Brush brush)
        {
            // The arrow spacing is max(32 pixels, length/500), and the arrow size is min(10
            // pixels, 40% of the length). For example, at scale 1 a length of 100 gives arrows of
            // size 10 at distances 16, 48 and 80.
            double num = RoadGeometry.GetPolylineLength(points);
            // Paths shorter than 8 pixels on screen get no arrows.
            if (num * scale < 8.0)
            {
                return;
            }
            double num2 = Math.Max(32.0 / scale, num / 500.0);
            double num3 = Math.Min(10.0 / scale, num * 0.4);
            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext streamGeometryContext = streamGeometry.Open();
            try
            {
                // The first arrow is placed at half a spacing from the start, or at the middle of
                // a shorter path.
                for (double num4 = Math.Min(num2 / 2.0, num / 2.0); num4 < num; num4 += num2)
                {
                    Point point = RoadGeometry.GetPointAtDistance(points, num4);
                    Vector vector = RoadGeometry.GetTangentAtDistance(points, num4);
                    // A zero tangent has no direction to point in, so no arrow is drawn there.
                    if (vector.LengthSquared >= 1E-12)
                    {
                        vector.Normalize();
                        // The tip is at the path point, and the base lies one arrow size back
                        // along the tangent with a half-width of 0.4 times the size.
                        Vector vector2 = new Vector(0.0 - vector.Y, vector.X) * (num3 * 0.4);
                        Point point2 = point - vector * num3;
                        streamGeometryContext.BeginFigure(point, isFilled: true, isClosed: true);
                        streamGeometryContext.LineTo(point2 + vector2, isStroked: true, isSmoothJoin: false);
                        streamGeometryContext.LineTo(point2 - vector2, isStroked: true, isSmoothJoin: false);
                    }
                }
            }
            finally
            {
                ((IDisposable)streamGeometryContext)?.Dispose();
            }
            streamGeometry.Freeze();
            dc.DrawGeometry(brush, null, streamGeometry);
        }
        /// <summary>
        /// Highlights part of a connector between two end cross-sections and adds the result to
        /// MainVisual at the given opacity.
        /// </summary>
        public void BuildLC_HighlightDV(LinkModel linkConnector, int start_index, int end_index, Point startRightPoint, Point startLeftPoint, Point endRightPoint, Point endLeftPoint, Pen drawingPen, double opacity = 0.8, Pen underlayPen = null)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            bool centerRenderMode = GetCurrentContext().LinkDisplay == RoutingEnums.LaneCategory.CenterLine;
            StreamGeometry streamGeometry = CreatePathGeometry(new HighlightParameters { Lane = linkConnector, StartIndex = start_index, Count = end_index, StartPoint = startRightPoint, StartSidePoint = startLeftPoint, EndPoint = endRightPoint, EndSidePoint = endLeftPoint }, centerRenderMode);
            // In centre-line mode, the geometry is stroked, with the optional underlay drawn first
            // and beneath the main pen. Otherwise it is filled with the pen's brush, and its two
            // edges are traced.
            if (centerRenderMode)
            {
                if (underlayPen != null)
                {
                    drawingContext.DrawGeometry(null, underlayPen, streamGeometry);
                }
                drawingContext.DrawGeometry(null, drawingPen, streamGeometry);
            }
            else
            {
                drawingContext.DrawGeometry(drawingPen.Brush, null, streamGeometry);
                var connectorOutlinePen = underlayPen == null ? drawingPen : CreateThinPen(underlayPen);
                DrawConnectorHighlight(drawingContext, linkConnector, start_index, end_index, startRightPoint, startLeftPoint, endRightPoint, endLeftPoint, connectorOutlinePen);
            }
            // Closing the context here is required before the drawing can be frozen.
            drawingContext.Close();
            drawingVisual.Opacity = opacity;
            drawingVisual.Drawing.Freeze();
            MainVisual.Children.Add(drawingVisual);
        }

        /// <summary>
        /// Copies the source pen with flat caps, round joins, and a thickness capped at 1.25. For
        /// example, 4 becomes 1.25 and 0.5 stays 0.5.
        /// </summary>
        private static Pen CreateThinPen(Pen source)
        {
            Pen pen = new Pen(source.Brush, Math.Min(source.Thickness, 1.25))
            {
                StartLineCap = PenLineCap.Flat,
                EndLineCap = PenLineCap.Flat,
                LineJoin = PenLineJoin.Round
            };
            pen.Freeze();
            return pen;
        }
        private static void DrawConnectorHighlight(DrawingContext dc, LinkModel connector, int startIndex, int endIndex, Point startRightPoint, Point startLeftPoint, Point endRightPoint, Point endLeftPoint, Pen pen)
        {
            StreamGeometry streamGeometry = CreateConnectorGeometry(connector, startIndex, endIndex, startRightPoint, startLeftPoint, endRightPoint, endLeftPoint);
            dc.DrawGeometry(null, pen, streamGeometry);
        }
        /// <summary>
        /// Builds two open figures. The first runs from startRightPoint through the inner outline
        /// points to endRightPoint. The second runs from startLeftPoint through the right edge
        /// points to endLeftPoint. Points startIndex+1 through endIndex must exist in both lists,
        /// and when endIndex is not above startIndex each figure is a single straight line.
        /// </summary>
        internal static StreamGeometry CreateConnectorGeometry(LinkModel connector, int startIndex, int endIndex, Point startRightPoint, Point startLeftPoint, Point endRightPoint, Point endLeftPoint)
        {
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(startRightPoint, isFilled: false, isClosed: false);
                for (int k = startIndex + 1; k <= endIndex; k++)
                {
                    streamGeometryContext.LineTo(connector.GetInnerOutline()[k], isStroked: true, isSmoothJoin: true);
                }
                streamGeometryContext.LineTo(endRightPoint, isStroked: true, isSmoothJoin: true);
                streamGeometryContext.BeginFigure(startLeftPoint, isFilled: false, isClosed: false);
                for (int l = startIndex + 1; l <= endIndex; l++)
                {
                    streamGeometryContext.LineTo(connector.GetRightEdgePoints()[l], isStroked: true, isSmoothJoin: true);
                }
                streamGeometryContext.LineTo(endLeftPoint, isStroked: true, isSmoothJoin: true);
            }
            streamGeometry.Freeze();
            return streamGeometry;
        }
        /// <summary>
        /// Draws each positive queue length at its counter's position on its link, with a label
        /// that holds the segment ID, the statistic and the formatted length.
        /// </summary>
        public void BuildQC_QueueDVInMap()
        {
            foreach (QueueCounterReading item in GetQueueCounterReadings(Network, _vHelperFile.QueueCounterEvalStartTime, GetCurrentContext().QueueLengthStatistic))
            {
                // Lengths are converted to meters when the network's short distance unit is
                // imperial. The label converts them back for display.
                double num = UnitConverter.ToMetersIfImperial(item.QueueLength, Network.ShortDistanceUnit);
                if (num > 0.0)
                {
                    string label = string.Format(RuntimeGuard.Lookup(1924173661), item.GetSegment().ID, GetCurrentContext().QueueLengthStatistic, UnitConverter.FormatDistanceFor(num, Network.ShortDistanceUnit));
                    BuildQueueLengthDV(item.GetLink(), num, item.GetSegment().Distance, label);
                }
            }
        }
        /// <summary>
        /// The statistic name is turned into a queue length statistic before the readings are
        /// collected: the maximum, or else the average (the default).
        /// </summary>
        internal static List<QueueCounterReading> GetQueueCounterReadings(VISSIMNetwork network, int evalStartTime, string statistic)
        {
            return CollectQueueLengths(network, evalStartTime, DisplaySettings.ToQueueLengthStatistic(statistic) == DrawSettings.MaximumQueueLength ? QueueMetric.MaxQueueLength : QueueMetric.AverageQueueLength);
        }
    }
}
