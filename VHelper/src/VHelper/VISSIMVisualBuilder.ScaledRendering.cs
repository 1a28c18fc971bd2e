/*
 * Builds WPF DrawingVisuals that highlight link connectors, lane assignments, lane ranges and
 * queue paths at the current view scale. RenderObjectVisual and RenderShadowVisual both call
 * RenderLinkConnector with different brushes and modes. RenderLinkConnector picks a whole
 * connector, a single lane or divider path, or a distance-clipped lane band, and divides pen
 * widths by scale so the on-screen thickness stays about the same. RenderLinkConnectors merges the
 * per-item highlights into one visual, and RenderScaledVisual rebuilds an existing highlight with
 * thicker outlines only. BuildLC_HighlightDV and BuildQueueLengthDV are instance methods that add
 * their results through MainVisual or BuildQueuePath.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {






        /// <summary>
        /// Build selected link connectors or lanes visual.
        /// </summary>
        /// <param name="selectedLCIDs"></param>
        internal static DrawingVisual RenderObjectVisual(object selectedLCIDs, double scale)
        {
            // Multicolor mode never takes the distance-clipping branch, because applyClip requires
            // use_multicolor to be false. It draws divider lines dashed and puts a dot on every
            // distinct shape point.
            return RenderLinkConnector(selectedLCIDs, scale, Brushes.Yellow, true);
        }


        internal static DrawingVisual RenderLinkConnectors(
            IEnumerable<LinkConnector> selectedLCs, double scale)
        {
            // Each item is rendered on its own and its frozen Drawing is copied into this single
            // visual, so the caller gets one element however many connectors are selected.
            var drawingVisual = new HighlightVisual();
            using (var dc = drawingVisual.RenderOpen())
            {
                foreach (var lc in selectedLCs)
                {
                    var highlight = RenderObjectVisual(lc, scale);
                    // Items with fewer than two usable points, or of a type other than
                    // LinkConnector or LaneAssignment, give null and add nothing.
                    if (highlight is null) continue;
                    dc.DrawDrawing(highlight.Drawing);
                }
            }

            drawingVisual.Drawing.Freeze();
            return drawingVisual;
        }

        internal static DrawingVisual RenderShadowVisual(object selectedLCIDs, double scale)
        {
            // Alpha 180 out of 255 gives black at about 70% opacity. The brush is frozen before it
            // is shared by every pen in the drawing.
            var underlayBrush = new SolidColorBrush(Color.FromArgb(180, 0, 0, 0));
            underlayBrush.Freeze();
            return RenderLinkConnector(selectedLCIDs, scale, underlayBrush, false);
        }

        /// <summary>
        /// Returns a copy of the highlight visual with thickened outlines. The original visual is not modified.
        /// </summary>
        /// <param name="visual">Highlight visual.</param>
        /// <param name="scale">Current view scale.</param>
        internal static DrawingVisual RenderScaledVisual(DrawingVisual visual, double scale)
        {
            if (visual is null) return null;
            // Zero, negative, NaN (which fails the > 0 test) and infinite scales all fall back to
            // 1.0, so the later divisions by scale stay finite.
            if (!(scale > 0) || double.IsInfinity(scale)) scale = 1.0;

            var clippedHighlightVisual = new HighlightVisual();
            using (var dc = clippedHighlightVisual.RenderOpen())
            {
                dc.DrawDrawing(ScaleDrawing(visual.Drawing, scale));
            }

            // The source transform is reused so the thickened copy lines up exactly with the
            // visual it was made from.
            clippedHighlightVisual.Transform = visual.Transform;
            clippedHighlightVisual.Drawing.Freeze();
            return clippedHighlightVisual;
        }

        static Drawing ScaleDrawing(Drawing drawing, double scale)
        {
            var group = drawing as DrawingGroup;
            if (group is not null)
            {
                // Clone keeps the group's own settings, such as transform, clip and opacity. The
                // children are then rebuilt, and any child that scales to null is left out of the
                // copy.
                var clippedGroup = group.Clone();
                clippedGroup.Children.Clear();

                foreach (var child in group.Children)
                {
                    var clippedDrawing = ScaleDrawing(child, scale);
                    if (clippedDrawing is not null) clippedGroup.Children.Add(clippedDrawing);
                }

                return clippedGroup;
            }

            var geometryDrawing = drawing as GeometryDrawing;
            // A pen counts as visible only if its brush exists, has opacity above zero and, for a
            // solid brush, has alpha above zero. Drawings that are not GeometryDrawings fail this
            // test and are dropped.
            var hasVisiblePen = geometryDrawing?.Pen?.Brush is Brush penBrush
                && penBrush.Opacity > 0
                && (penBrush is not SolidColorBrush solid || solid.Color.A > 0);
            if (!hasVisiblePen) return null;

            var clippedHighlight = geometryDrawing.Pen.Clone();
            // The copy gains 2 screen pixels of width with a floor of 6 pixels. For example, at
            // scale 2 a 1.25 pen becomes max(2.25, 3) = 3. The new drawing has no fill brush, so
            // only outlines remain.
            clippedHighlight.Thickness = Math.Max(clippedHighlight.Thickness + 2.0 / scale, 6.0 / scale);
            return new GeometryDrawing(null, clippedHighlight, geometryDrawing.Geometry);
        }

        static DrawingVisual RenderLinkConnector(
            object selectedLCIDs, double scale, Brush highlightBrush, bool use_multicolor)
        {
            // A LaneAssignment is resolved to its connector. The connector's ShapePoints must hold
            // at least two points, or nothing is drawn.
            var l = selectedLCIDs as LaneAssignment;
            var lc = selectedLCIDs as LinkConnector ?? l?.Connector();
            if (lc?.ShapePoints is null || lc.ShapePoints.Count < 2)
                return null;

            if (!(scale > 0) || double.IsInfinity(scale)) scale = 1.0;

            var points = lc.ShapePoints;
            if (l != null)
            {
                // Divider-phase assignments read the dividing paths, and all other phases read the
                // per-lane shape paths.
                var paths = l.Phase() == ConnectorSide.Divider
                    ? lc.VissimDetailedDividingShapePoints_by_Lane
                    : lc.VissimDetailedShapePoints_by_Lane;
                // LaneID is 1-based into DividerSegmentPoints, and Index() then picks one segment
                // inside that entry. If either lookup is out of range, points stays the
                // connector's full ShapePoints.
                if (l.Phase() == ConnectorSide.Divider && l.LaneID > 0 && l.LaneID <= lc.DividerSegmentPoints.Count)
                {
                    var segments = lc.DividerSegmentPoints[l.LaneID - 1];
                    if (l.Index() >= 0 && l.Index() < segments.Count)
                        points = segments[l.Index()];
                }
                else if (l.Index() >= 0 && l.Index() < paths.Count)
                {
                    // Each entry in paths is a keyed collection, and only its point values are
                    // used here as the polyline.
                    points = paths[l.Index()].Values.ToList();
                }
            }

            if (points.Count < 2)
                return null;

            var drawingVisual = new HighlightVisual();
            // The widths are in world units divided by scale. At scale 2, 2.5/2 = 1.25 units shows
            // as 2.5 pixels. The dash array is measured in pen thicknesses, so the underlay draws
            // 15-on, 10-off at any zoom.
            var highlightPen = new Pen(highlightBrush, 2.5 / scale) { LineJoin = PenLineJoin.Round };
            var underlayPen = new Pen(highlightBrush, 0.8 / scale);
            underlayPen.DashStyle = new DashStyle(new[] { 15.0, 10.0 }, 0);
            var dispUnderlayPen = underlayPen;
            highlightPen.Freeze();
            dispUnderlayPen.Freeze();

            List<Point> allPoints = null;
            List<Point> leftDividingLine = null;
            // Because of short-circuit evaluation, TryGetSegmentPoints runs, and rebuilds the
            // connector's display paths, only when every earlier condition holds. On success,
            // allPoints and leftDividingLine already hold the clipped band edges.
            var applyClip = !use_multicolor && l != null
                && l.Phase() == ConnectorSide.Lane
                && Properties.Settings.Default.CalcVolumeBySegment
                && (Properties.Settings.Default.LinkDisplayMode == StringTable.Lookup(114319348)
                    || Properties.Settings.Default.LinkDisplayMode == StringTable.Lookup(114319303))
                && TryGetSegmentPoints(l, out allPoints, out leftDividingLine);
            using (var dc = drawingVisual.RenderOpen())
            {
                // A plain polyline is drawn when points was replaced by a lane or divider path,
                // which the reference check detects, or when the flow-color flags do not match the
                // lane count. Otherwise the full band outline is drawn.
                var useAllPoints = !applyClip && (
                    !ReferenceEquals(points, lc.ShapePoints)
                    || lc.SelectedFlowColorFlag.Count != lc.NumofLanes);

                if (useAllPoints)
                {
                    DrawPolyline(dc, points, highlightPen);
                    DrawArrowheads(dc, points, scale, highlightBrush);
                }
                else
                {
                    if (!applyClip)
                    {
                        // The detailed edge paths are rebuilt on the connector before they are
                        // read, so they match the current shape points.
                        lc.BuildVissimPathsForDisplay(lc.ParentNetwork?.IsOldFormat(points.Count) ?? false, (lc is RoadSegment));

                        allPoints = lc.VissimDetailedShapePoints;
                        leftDividingLine = lc.VissimDetailedDividingShapePoints;
                    }
                    // Returning here abandons the visual, so the caller gets null rather than a
                    // partial highlight.
                    if (allPoints.Count < 2 || leftDividingLine.Count < 2)
                        return null;

                    var pathGeometry = new StreamGeometry();
                    using (var sgc = pathGeometry.Open())
                    {
                        // The figure runs forward along the dividing line and back along the other
                        // edge, closing into a band outline. It is unfilled and is only stroked
                        // with the highlight pen.
                        sgc.BeginFigure(leftDividingLine[0], false, true);
                        for (int i = 1; i < leftDividingLine.Count; i++)
                            sgc.LineTo(leftDividingLine[i], true, false);

                        for (int i = allPoints.Count - 1; i >= 0; i--)
                            sgc.LineTo(allPoints[i], true, false);
                    }
                    pathGeometry.Freeze();
                    dc.DrawGeometry(null, highlightPen, pathGeometry);

                    if (use_multicolor)
                    {
                        // Internal divider lines are rebuilt and drawn with the dashed underlay
                        // pen, and only in multicolor mode.
                        lc.BuildVissimDividersForDisplay(lc.ParentNetwork?.IsOldFormat(points.Count) ?? false, (lc is RoadSegment));
                        foreach (var divline in lc.VissimDetailedDividingShapePoints_List)
                            DrawPolyline(dc, divline, dispUnderlayPen);
                    }

                    // When per-lane geometry is available, arrows go only on lanes whose flow and
                    // speed are both positive. This reads VissimLaneFlow and VissimLaneSpeed for
                    // indexes 0 to NumofLanes-1.
                    if (LaneGeometryHelper.TryCreate(lc, out var vp))
                    {
                        for (var i = 0; i < lc.NumofLanes; i++)
                        {
                            if (lc.VissimLaneFlow[i] > 0 && lc.VissimLaneSpeed[i] > 0)
                                DrawArrowheads(dc, vp.ExtractLanePolyline(i), scale, highlightBrush);
                        }
                    }
                    else
                    {
                        // Without per-lane geometry, arrows are placed along the two band edges
                        // instead.
                        DrawArrowheads(dc, allPoints, scale, highlightBrush);
                        DrawArrowheads(dc, leftDividingLine, scale, highlightBrush);
                    }
                }
                // Distinct removes repeated coordinates so that each vertex gets one dot, with
                // radius 2.5 screen pixels.
                if (use_multicolor)
                    foreach (var p in points.Distinct())
                        dc.DrawEllipse(highlightBrush, highlightPen, p, 2.5 / scale, 2.5 / scale);

            }
            drawingVisual.Drawing.Freeze();
            return drawingVisual;
        }

        static bool TryGetSegmentPoints(LaneAssignment l,
            out List<Point> rightPoints, out List<Point> leftPoints)
        {
            // Both outputs start as null and stay null on the early false returns.
            rightPoints = leftPoints = null;
            var lc = l.Connector;
            var lanes = lc.VissimDetailedShapePoints_by_Lane;
            // Clipping needs one flow-color flag per lane, a valid lane Index, and a lane path
            // with at least two points.
            if (lc.SelectedFlowColorFlag.Count != lc.NumofLanes ||
                l.Index < 0 || l.Index >= lanes.Count ||
                lanes[l.Index].Count < 2)
                return false;

            var isRoadSegment = lc is RoadSegment;
            // Here the old-format check applies only to road segments and needs a parent network.
            // RenderLinkConnector asks the parent network for any connector.
            var oldFormat = isRoadSegment && lc.ParentNetwork != null
                && lc.ParentNetwork.IsOldFormat(lc.ShapePoints.Count);
            lc.BuildVissimPathsForDisplay(oldFormat, isRoadSegment);

            // Road segments use the full rebuilt edges without any distance clipping.
            if (lc is RoadSegment)
            {
                rightPoints = lc.VissimDetailedShapePoints;
                leftPoints = lc.VissimDetailedDividingShapePoints;
            }
            else
            {
                // The distance keys must line up one-to-one with the points of both edges, because
                // ClipPolyline indexes them in parallel.
                var distances = lc.VissimPolylineLengths.Keys;
                if (distances.Count != lc.VissimDetailedShapePoints.Count ||
                     distances.Count != lc.VissimDetailedDividingShapePoints.Count)
                    return false;

                // The lane's first and last distance keys give the range that is cut out of both
                // connector edges.
                var laneDistances = lanes[l.Index].Keys;
                var startDistance = laneDistances[0];
                var endDistance = laneDistances[laneDistances.Count - 1];
                rightPoints = ClipPolyline(
                    lc.VissimDetailedShapePoints, distances, startDistance, endDistance);
                leftPoints = ClipPolyline(
                    lc.VissimDetailedDividingShapePoints, distances, startDistance, endDistance);
            }
            return rightPoints.Count >= 2 && leftPoints.Count >= 2;
        }

        /// <summary>
        /// For each segment that overlaps [startDistance, endDistance], the overlap is interpolated
        /// by its fraction along the segment. The first overlapping segment adds both ends, and
        /// later ones add only the far end. For example, distances 0,10,20 with range 5 to 15 give
        /// points at 0.5 and 1.0 of segment one, then 0.5 of segment two. Zero-length or
        /// non-overlapping segments are skipped, and no overlap gives an empty list.
        /// </summary>
        static List<Point> ClipPolyline(
            List<Point> points, IList<double> distances, double startDistance, double endDistance)
        {
            var result = new List<Point>();

            for (int i = 1; i < distances.Count; i++)
            {
                var currentStart = Math.Max(startDistance, distances[i - 1]);
                var currentEnd = Math.Min(endDistance, distances[i]);
                if (currentEnd <= currentStart) continue;

                var segmentLength = distances[i] - distances[i - 1];
                if (result.Count == 0)
                    result.Add(GeometryHelper.GetPointAtDistance(
                        points[i - 1], points[i], (currentStart - distances[i - 1]) / segmentLength));
                result.Add(GeometryHelper.GetPointAtDistance(
                    points[i - 1], points[i], (currentEnd - distances[i - 1]) / segmentLength));
            }
            return result;
        }


        /// <summary>
        /// Lines shorter than 8 screen pixels get no arrows. Spacing is at least 32 pixels and at
        /// least length/500, which caps the count near 500. Arrow length is 10 pixels, but never
        /// more than 40% of the line. For example, at scale 1 and length 100, the arrows fall at
        /// 16, 48 and 80.
        /// </summary>
        static void DrawArrowheads(DrawingContext drawContext, List<Point> points, double scale, Brush brush)
        {
            var length = GeometryHelper.GetShapePointsLength(points);
            if (length * scale < 8) return;
            const double maxLength = 500;
            var intervalLength = Math.Max(32 / scale, length / maxLength);
            var arrowLength = Math.Min(10 / scale, length * 0.4);

            var geometry = new StreamGeometry();
            using (var sgc = geometry.Open())
            {
                for (double D = Math.Min(intervalLength / 2, length / 2); D < length; D += intervalLength)
                {
                    var P = GeometryHelper.GetPointAtDistance(points, D);
                    var X = GeometryHelper.GetVectorAtDistance(points, D);
                    // A near-zero tangent cannot be normalized, so that position is skipped.
                    if (X.LengthSquared < 0.000000000001) continue;
                    X.Normalize();

                    // Y is the half-width, 40% of the arrow length. The triangle has its tip at P
                    // and its base arrowLength behind it along the direction.
                    var Y = new Vector(-X.Y, X.X) * (arrowLength * 0.4);
                    var Q = P - X * arrowLength;
                    sgc.BeginFigure(P, true, true);
                    sgc.LineTo(Q + Y, true, false);
                    sgc.LineTo(Q - Y, true, false);
                }
            }
            geometry.Freeze();
            drawContext.DrawGeometry(brush, null, geometry);
        }

        public void BuildLC_HighlightDV(LinkConnector linkConnector, int start_index, int end_index,
            System.Windows.Point startRightPoint, System.Windows.Point startLeftPoint,
            System.Windows.Point endRightPoint, System.Windows.Point endLeftPoint,
            Pen drawingPen, double opacity = 0.8, Pen underlayPen = null)
        {
            // The context is closed explicitly below, and DV.Drawing is filled only after that
            // Close, so the closing must come before the freeze.
            var DV = new DrawingVisual();
            var dc = DV.RenderOpen();

            var geometry = new StreamGeometry();
            var sgc = geometry.Open();

            // Turn configuration.
            bool isTurnView = Properties.Settings.Default.LinkDisplayMode == StringTable.Lookup(114319333);
            // Turn view draws an open, unfilled line along the dividing points only. The other
            // mode draws a closed polygon that goes out along the dividing points and back along
            // the shape points.
            if (isTurnView)
            {
                sgc.BeginFigure(startRightPoint, false, false);
                for (int i = start_index + 1; i <= end_index; i++)
                    sgc.LineTo(linkConnector.GetVissimDividingPoint(i), true, true);
                sgc.LineTo(endRightPoint, true, true);
            }
            else
            {
                sgc.BeginFigure(startRightPoint, true, true);
                for (int i = start_index + 1; i <= end_index; i++)
                    sgc.LineTo(linkConnector.VissimDetailedDividingShapePoints[i], true, true);
                sgc.LineTo(endRightPoint, true, true);

                sgc.LineTo(endLeftPoint, true, true);
                for (int i = end_index; i >= start_index + 1; i--)
                    sgc.LineTo(linkConnector.VissimDetailedShapePoints[i], true, true);
                sgc.LineTo(startLeftPoint, true, true);
            }

            // The StreamGeometry content is committed on Close, which must happen before Freeze.
            sgc.Close();
            geometry.Freeze();

            if (isTurnView)
            {
                if (underlayPen != null)
                    dc.DrawGeometry(null, underlayPen, geometry);
                dc.DrawGeometry(null, drawingPen, geometry);
            }
            else
            {
                // Outside turn view, the band is filled with the pen's brush and then its two side
                // edges are stroked. It uses the thin version of the underlay pen when one is
                // given, and otherwise the drawing pen.
                dc.DrawGeometry(drawingPen.Brush, null, geometry);
                Pen pen = underlayPen == null ? drawingPen : CreateThinPen(underlayPen);
                DrawLaneHighlightGeometry(dc, linkConnector, start_index, end_index, startRightPoint, startLeftPoint,
                    endRightPoint, endLeftPoint, pen);
            }
            dc.Close();
            // Opacity is applied to the whole visual, fill and strokes together, and defaults to
            // 0.8.
            DV.Opacity = opacity;
            DV.Drawing.Freeze();
            this.MainVisual.Children.Add(DV);
        }


        static void DrawLaneHighlightGeometry(DrawingContext dc, LinkConnector lc, int start_index, int end_index,
            Point startRightPoint, Point startLeftPoint,
            Point endRightPoint, Point endLeftPoint, Pen pen)
        {
            var geometry = CreateLaneHighlightGeometry(
                lc, start_index, end_index, startRightPoint, startLeftPoint, endRightPoint, endLeftPoint);
            dc.DrawGeometry(null, pen, geometry);
        }

        /// <summary>
        /// Two separate open figures trace only the side edges, so the band's start and end caps
        /// are not stroked. Indexes from start_index+1 to end_index must be valid in both detailed
        /// point lists.
        /// </summary>
        internal static StreamGeometry CreateLaneHighlightGeometry(
            LinkConnector lc, int start_index, int end_index,
            Point startRightPoint, Point startLeftPoint,
            Point endRightPoint, Point endLeftPoint)
        {
            var geometry = new StreamGeometry();
            using (var sgc = geometry.Open())
            {
                sgc.BeginFigure(startRightPoint, false, false);
                for (int i = start_index + 1; i <= end_index; i++)
                    sgc.LineTo(lc.VissimDetailedDividingShapePoints[i], true, true);
                sgc.LineTo(endRightPoint, true, true);

                sgc.BeginFigure(startLeftPoint, false, false);
                for (int i = start_index + 1; i <= end_index; i++)
                    sgc.LineTo(lc.VissimDetailedShapePoints[i], true, true);
                sgc.LineTo(endLeftPoint, true, true);
            }
            geometry.Freeze();
            return geometry;
        }

        /// <summary>
        /// Build queue length drawings.
        /// </summary>
        /// <param name="linkConnector"></param>
        /// <param name="queueLength">The queue length changed with the change of unit.</param>
        /// <param name="position"></param>
        public void BuildQueueLengthDV(LinkConnector linkConnector, double queueLength, double position, string queueDescription = null)
        {
            var queueSegment = Network.BuildLinkRoute(linkConnector, position, queueLength, false);
            // If no route parts are found, nothing is drawn. Parts inside composite remotes are
            // preferred, but if every part is one, all parts are used.
            if (queueSegment.Parts.Count == 0) return;
            var mainParts = queueSegment.Parts.Where(part => !part.IsInsideCompositeRemote).ToList();
            if (mainParts.Count == 0) mainParts = queueSegment.Parts;

            var headPart = SelectRepresentativeQueue(mainParts);
            // The head part's bus route IDs are recorded so the overflow loop below skips vehicles
            // the head part already draws.
            var displayedBusRouteIDs = new HashSet<string>(
                headPart.Vehicles.Select(r => r.BusRouteID));
            var hasSequenceMismatch = mainParts.Count > 1;
            // A caller-supplied description replaces the formatted length text, but the notes for
            // mismatch, composite tail and external tail are still appended.
            var queueText = queueDescription
                ?? string.Format(StringTable.Lookup(114552108), UnitConverter.ToStringLength(queueLength, Network.ShortDistanceUnit));
            if (hasSequenceMismatch)
                queueText = queueText + Environment.NewLine + StringTable.Lookup(114552068)
                    + Environment.NewLine + StringTable.Lookup(114552545);
            if (queueSegment.HasCompositeRemoteTail)
                queueText = queueText + Environment.NewLine + StringTable.Lookup(114552437);
            if (queueSegment.HasExternalTail)
                queueText = queueText + Environment.NewLine + StringTable.Lookup(114552710);
            var queueLabel = new LabelHolder();
            queueLabel.SetLabel(queueText);

            // From the other parts, only the first vehicle for each LaneChange value gets an
            // overflow path. Every path shares the same label, and the head part's paths are built
            // after these.
            foreach (var vehicle in mainParts
                .SelectMany(part => part.Vehicles)
                .Where(vehicle => !displayedBusRouteIDs.Contains(vehicle.BusRouteID))
                .GroupBy(vehicle => vehicle.LaneChange)
                .Select(group => group.First()))
            {
                this.BuildQueuePath(vehicle, BrushFactory.QueueOverflowPath,
                    BrushFactory.QueueOverflowUnderlayPen, queueLabel);
            }
            foreach (var vehicle in headPart.Vehicles)
            {
                this.BuildQueuePath(vehicle, BrushFactory.HighlightQueuePath,
                    BrushFactory.HighlightQueueUnderlayPen, queueLabel);
            }
        }

        /// <summary>
        /// Parts with positive SimulationSeconds rank first, then higher queue share, then longer
        /// path, then lower lane order and lower LaneID. First would throw on an empty input, but
        /// the caller always passes a non-empty list.
        /// </summary>
        static QueueItem SelectRepresentativeQueue(IEnumerable<QueueItem> parts)
        {
            return parts
                .OrderByDescending(part => part.SimulationSeconds > 0)
                .ThenByDescending(ComputeQueueShare)
                .ThenByDescending(GetQueuePathLength)
                .ThenBy(GetQueueLaneOrder)
                .ThenBy(part => part.LaneID)
                .First();
        }

        /// <summary>
        /// This is the ratio of summed queue lengths to summed vehicle lengths. For example,
        /// lengths 5 and 5 with queue lengths 5 and 0 give 0.5. A total of zero or less returns 0
        /// instead of dividing.
        /// </summary>
        static double ComputeQueueShare(QueueItem part)
        {
            var total = part.Vehicles.Sum(vehicle => vehicle.Length);
            return total <= 0 ? 0 : part.Vehicles.Sum(vehicle => vehicle.QueueLength) / total;
        }
    }
}
