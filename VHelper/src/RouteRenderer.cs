/*
 * Builds one read-only DrawingVisual that paints the editing overlay described by a
 * DrawingToolState over a VISSIMNetwork. RenderRouteVisual is the only entry point. It reads the
 * state's fields in a fixed order, and each field that is set adds a layer, so later layers paint
 * over earlier ones. Every helper takes px = 1/zoom, which lets stroke widths and marker radii be
 * given in screen pixels while positions stay in network units. Lane spans fall back to lane
 * markers, and lane markers fall back to cross markers, when a lane index or length can't be
 * drawn. The vertex-range helpers are internal so editing code can use the same index rules that
 * the drawing uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;
using Views;

internal static partial class RouteRenderer
{
    /// <summary>
    /// Every brush is frozen once and shared by all renders; a frozen Freezable is read-only,
    /// carries no change tracking and can be used from any thread.
    /// </summary>
    private static readonly Brush AccentBrush = FreezeBrush(new SolidColorBrush(Color.FromArgb(200, 30, 144, 255)));
    private static readonly Brush AmberBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(212, 147, 23)));
    private static readonly Brush ErrorBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(200, 30, 30)));
    private static readonly Brush AccentFillBrush = FreezeBrush(new SolidColorBrush(Color.FromArgb(90, 30, 144, 255)));
    private static readonly Brush VertexBrush = FreezeBrush(new SolidColorBrush(Colors.Yellow));
    private static readonly Brush DarkRedBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(150, 20, 20)));
    private static readonly Brush OriginBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(40, 60, 230)));
    private static readonly Brush CyanBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(0, 200, 220)));
    private static readonly Brush LaneBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(30, 110, 230)));
    private static readonly Brush PolygonBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(255, 230, 0)));
    private static readonly Brush PolygonOutlineBrush = FreezeBrush(new SolidColorBrush(Color.FromRgb(90, 80, 0)));

    /// <summary>
    /// Freezes the brush in place and returns the same instance, so a static field can be declared
    /// and frozen in one expression.
    /// </summary>
    private static Brush FreezeBrush(Brush brush)
    {
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// Returns null when the network or state is missing; otherwise returns a frozen visual. Layer
    /// order matters: a layer drawn later covers an earlier one wherever they overlap.
    /// </summary>
    public static DrawingVisual RenderRouteVisual(VISSIMNetwork network, DrawingToolState state, double zoom)
    {
        if (network == null || state == null)
        {
            return null;
        }

        // Written as !(zoom > 0) so that NaN is caught along with zero and negative values; NaN,
        // zero, negative and infinite zoom all fall back to 1 and so can't produce an infinite or
        // NaN px.
        if (!(zoom > 0) || double.IsInfinity(zoom))
        {
            zoom = 1;
        }

        // One screen pixel in network units: at zoom 2, px is 0.5, so a radius of 5 * px shows as
        // 5 screen pixels at any zoom.
        double px = 1 / zoom;
        RouteVisual visual = new RouteVisual();
        using (DrawingContext dc = visual.RenderOpen())
        {
            // With a selection, only that one route is drawn: red while it is being created, the
            // boundary colour with a thick slate outline otherwise, and nothing at all in preview
            // mode.
            if (state.layoutContext != null && state.selection != null)
            {
                if (state.isCreating)
                {
                    DrawRoutes(dc, network, state.layoutContext, new[] { state.selection }, ErrorBrush, 0.6, null);
                }
                else if (!state.isPreview)
                {
                    DrawRoutes(dc, network, state.layoutContext, new[] { state.selection }, NetworkPalette.GetBoundaryPen().Brush, 0.8, NetworkPalette.SlatePenThick);
                }
            }
            else if (state.layoutContext != null)
            {
                // With no selection, every route of the layout context is drawn faintly, in red
                // while a drag is in progress.
                if (state.isDragging)
                {
                    DrawRoutes(dc, network, state.layoutContext, state.layoutContext.Routes.Values, ErrorBrush, 0.45, null);
                }
                else
                {
                    DrawRoutes(dc, network, state.layoutContext, state.layoutContext.Routes.Values, NetworkPalette.GetBoundaryPen().Brush, 0.4, null);
                }
            }

            // Draws the path from the layout's start link through selectedIds to the start
            // element's link. It starts at StartDistance and passes state.scale as the end
            // distance.
            if (state.layoutContext != null && state.selectedIds != null && !state.startElement.IsNull())
            {
                dc.PushOpacity(0.35);
                VISSIMVisualBuilder.DrawPathGeometry(dc, network, BuildLinkSequence(state.layoutContext.StartLinkID, state.selectedIds, state.startElement.GetPolyline().ID), state.layoutContext.StartDistance, state.scale, NetworkPalette.GetBoundaryPen().Brush, NetworkPalette.SlatePenThick);
                dc.Pop();
            }

            if (state.layoutContext != null)
            {
                LinkModel startLink = network.GetRoad(state.layoutContext.StartLinkID);
                if (startLink != null)
                {
                    // The start marker turns red while dragging, so the user can see which end is
                    // moving.
                    DrawCrossMarker(dc, startLink, state.layoutContext.StartDistance, state.isDragging ? ErrorBrush : NetworkPalette.GetMedianPen().Brush, px, state.colorSelector);
                }

                if (state.selection != null)
                {
                    // The end marker is taken from the selected route, not from the layout
                    // context, so it appears only when a route is selected.
                    LinkModel endLink = network.GetRoad(state.selection.EndLinkID);
                    if (endLink != null)
                    {
                        DrawCrossMarker(dc, endLink, state.selection.EndDistance, state.isCreating ? ErrorBrush : NetworkPalette.GetShoulderPen().Brush, px, state.colorSelector);
                    }
                }
            }

            if (state.selectedItems != null)
            {
                // Selected segment points become white discs with an accent ring; points whose
                // link is missing from the network are skipped.
                foreach (SegmentPoint item in state.selectedItems)
                {
                    LinkModel link = network.GetRoad(item.GetSegmentId());
                    if (link == null)
                    {
                        continue;
                    }

                    dc.DrawEllipse(Brushes.White, CreateRoundPen(AccentBrush, 2.5 * px, null), PolylinePosition.PointAtDistance(link, item.Distance), 5 * px, 5 * px);
                }
            }

            if (state.elements != null)
            {
                // One frozen outline pen is shared by every amber element dot instead of being
                // built per dot.
                Pen outline = CreateRoundPen(Brushes.White, 2 * px, null);
                foreach (PolylinePosition element in state.elements)
                {
                    dc.DrawEllipse(AmberBrush, outline, PolylinePosition.PointAtDistance(element.GetPolyline(), element.Distance), 5.5 * px, 5.5 * px);
                }
            }

            if (state.hoverLink != null)
            {
                DrawHoverLink(dc, state, px);
            }

            if (state.toolOptions != null)
            {
                DrawValidationReport(dc, network, state.toolOptions, px);
            }

            // A vertex path needs at least two raw vertices to form a line; DrawVertexPath filters
            // them further.
            if (state.vertices != null && state.vertices.Count >= 2)
            {
                DrawVertexPath(dc, state, px);
            }

            if (state.targetLink != null)
            {
                // The target link is marked at distance 0, its start, and shows red when the state
                // is locked.
                DrawCrossMarker(dc, state.targetLink, 0, state.isLocked ? ErrorBrush : NetworkPalette.GetBusPen().Brush, px, state.colorSelector);
            }

            if (!state.targetElement.IsNull())
            {
                // The target element's opacity and colour both follow showLabels: a more solid bus
                // colour when labels are shown, a faint red otherwise.
                dc.PushOpacity(state.showLabels ? 0.75 : 0.35);
                DrawCrossMarker(dc, state.targetElement.GetPolyline(), 0, state.showLabels ? NetworkPalette.GetBusPen().Brush : ErrorBrush, px, state.colorSelector);
                dc.Pop();
            }

            if (!state.previousElement.IsNull())
            {
                // The path between the previous and next elements is drawn only when intermediate
                // link IDs exist. It runs from the previous element's distance to the next
                // element's distance.
                if (state.previousIds != null && state.previousIds.Count > 0)
                {
                    dc.PushOpacity(0.35);
                    VISSIMVisualBuilder.DrawPathGeometry(dc, network, state.previousIds, state.previousElement.Distance, state.nextElement.Distance, NetworkPalette.GetBorderPen().Brush, null);
                    dc.Pop();
                }

                DrawCrossMarker(dc, state.previousElement.GetPolyline(), state.previousElement.Distance, NetworkPalette.GetBorderPen().Brush, px, state.colorSelector);
                if (!state.nextElement.IsNull())
                {
                    // The next marker is red unless autoRoute is on.
                    DrawCrossMarker(dc, state.nextElement.GetPolyline(), state.nextElement.Distance, state.autoRoute ? NetworkPalette.GetKerbPen().Brush : ErrorBrush, px, state.colorSelector);
                }
            }

            if (!state.originElement.IsNull())
            {
                // A null outlineBrush falls back to red for both the destination path and nothing
                // else; the origin marker itself always uses OriginBrush.
                Brush originBrush = state.outlineBrush ?? ErrorBrush;
                if (state.destinationIds != null && state.destinationIds.Count > 0)
                {
                    dc.PushOpacity(0.45);
                    // The destination path starts at distance 0 on its first link and ends at the
                    // destination element's distance.
                    VISSIMVisualBuilder.DrawPathGeometry(dc, network, state.destinationIds, 0, state.destinationElement.Distance, originBrush, null);
                    dc.Pop();
                }

                // A null offset list is treated as empty. Each length is raised to at least 0.5,
                // because DrawLaneSpan turns a length of 0 or less into a single lane marker; this
                // keeps a visible span even for zero-length offsets.
                foreach (Tuple<LinkModel, double, double, int> offset in state.linkOffsets ?? new List<Tuple<LinkModel, double, double, int>>())
                {
                    DrawLaneSpan(dc, offset.Item1, offset.Item2, Math.Max(offset.Item3, 0.5), offset.Item4, NetworkPalette.GetStopLinePen().Brush, px);
                }

                DrawCrossMarker(dc, state.originElement.GetPolyline(), 0, OriginBrush, px, state.colorSelector);
                if (!state.destinationElement.IsNull())
                {
                    DrawCrossMarker(dc, state.destinationElement.GetPolyline(), state.destinationElement.Distance, state.isEnabled ? CyanBrush : ErrorBrush, px, state.colorSelector);
                }
            }

            if (state.weightedElements != null)
            {
                foreach (Tuple<PolylinePosition, int, double> weighted in state.weightedElements)
                {
                    // Opacity is pushed and popped per element, so overlapping weighted spans are
                    // blended one over another rather than as one group.
                    dc.PushOpacity(0.55);
                    PolylinePosition position = weighted.Item1;
                    // Item3 is the span length, raised to at least 0.3 for the same reason as the
                    // offsets above; Item2 is the 1-based lane.
                    DrawLaneSpan(dc, position.GetPolyline(), position.Distance, Math.Max(weighted.Item3, 0.3), weighted.Item2, LaneBrush, px);
                    dc.Pop();
                }
            }

            if (!state.pivotElement.IsNull())
            {
                // clickCount works as a 1-based lane number on the pivot link. When it is outside
                // 1..lane count, the guide lines start from the centreline point instead of a lane
                // point.
                Point pivot = state.clickCount < 1 || state.clickCount > state.pivotElement.GetPolyline().GetLanewidths().Count
                    ? PolylinePosition.PointAtDistance(state.pivotElement.GetPolyline(), state.pivotElement.Distance)
                    : NetworkEditor.GetLanePoint(state.pivotElement.GetPolyline(), state.pivotElement.Distance, new int[] { state.clickCount });
                // The dashed guide pen is built and frozen once and reused for every indexed
                // element.
                Pen guidePen = new Pen(NetworkPalette.GetQueuePen().Brush, 1.5 * px);
                guidePen.DashStyle = new DashStyle(new double[] { 3, 3 }, 0);
                guidePen.Freeze();
                for (int t = 0; t < (state.indexedElements?.Count ?? 0); t++)
                {
                    Tuple<PolylinePosition, int> entry = state.indexedElements[t];
                    PolylinePosition position = entry.Item1;
                    if (position.IsNull())
                    {
                        continue;
                    }

                    LinkModel link = position.GetPolyline();
                    // Each target is the lane point when Item2 is a valid 1-based lane and the
                    // centreline point otherwise, matching the pivot rule above.
                    Point target = entry.Item2 >= 1 && entry.Item2 <= link.GetLanewidths().Count
                        ? NetworkEditor.GetLanePoint(link, position.Distance, new int[] { entry.Item2 })
                        : PolylinePosition.PointAtDistance(link, position.Distance);
                    dc.DrawLine(guidePen, pivot, target);
                    // Appending dims every marker to 0.6. Otherwise the marker whose index equals
                    // lastRevision, or all markers when lastRevision is below -1, is fully opaque,
                    // and the rest are drawn at 0.75.
                    dc.PushOpacity(state.isAppending ? 0.6 : state.lastRevision == t || state.lastRevision < -1 ? 1 : 0.75);
                    DrawLaneMarker(dc, link, position.Distance, entry.Item2, NetworkPalette.GetTurnPen().Brush, px);
                    dc.Pop();
                }

                // The pivot marker follows the same scheme, with -1 standing for the pivot itself:
                // it is fully opaque when lastRevision is -1 or lower.
                dc.PushOpacity(state.lastRevision == -1 || state.lastRevision < -1 ? 1 : 0.75);
                DrawLaneMarker(dc, state.pivotElement.GetPolyline(), state.pivotElement.Distance, state.clickCount, NetworkPalette.GetQueuePen().Brush, px);
                dc.Pop();
            }

            if (state.points != null && state.points.Count >= 2)
            {
                // Finished points are drawn as a filled, closed shape with a solid outline.
                // Control points still being edited use a dashed outline and are closed only when
                // isClosed is set. A single control point is allowed and shows just its vertex
                // dot.
                DrawPolygon(dc, state.points, true, false, px);
            }

            if (state.controlPoints != null && state.controlPoints.Count >= 1)
            {
                DrawPolygon(dc, state.controlPoints, state.isClosed, true, px);
            }

            if (state.lastPoint.HasValue)
            {
                Pen lastPointPen = new Pen(PolygonOutlineBrush, 2 * px);
                lastPointPen.Freeze();
                dc.DrawEllipse(PolygonBrush, lastPointPen, state.lastPoint.Value, 5 * px, 5 * px);
            }

            // highlightBrush, when set, replaces the headway colour for both the source span and
            // the marker span.
            Brush laneBrush = state.highlightBrush ?? NetworkPalette.GetHeadwayPen().Brush;
            if (!state.sourceElement.IsNull())
            {
                // isVisible switches the source span to red, overriding the highlight brush.
                DrawLaneSpan(dc, state.sourceElement.GetPolyline(), state.sourceElement.Distance, state.length, state.laneIndex, state.isVisible ? ErrorBrush : laneBrush, px);
            }

            if (!state.markerElement.IsNull())
            {
                dc.PushOpacity(0.75);
                DrawLaneSpan(dc, state.markerElement.GetPolyline(), state.markerElement.Distance, state.threshold, state.repeatCount, laneBrush, px);
                dc.Pop();
            }

            if (!state.hoverElement.IsNull())
            {
                // The hover handle uses the same style as selected points but a radius of 6 rather
                // than 5, so it stands out when drawn on top of one.
                dc.DrawEllipse(Brushes.White, CreateRoundPen(AccentBrush, 2.5 * px, null), PolylinePosition.PointAtDistance(state.hoverElement.GetPolyline(), state.hoverElement.Distance), 6 * px, 6 * px);
            }

            if (!state.endElement.IsNull())
            {
                PolylinePosition end = state.endElement;
                // When snapping is enabled but hasn't happened yet, the end marker is drawn on the
                // start element's link instead, at a position built from state.scale.
                if (!state.isSnapped && state.snapEnabled && !state.startElement.IsNull())
                {
                    end = new PolylinePosition(state.startElement.GetPolyline(), state.scale, 0);
                }

                Brush endBrush = state.isSnapped ? NetworkPalette.GetMedianPen().Brush : NetworkPalette.GetShoulderPen().Brush;
                // With snapping disabled, the end marker is dimmed, and the push and pop are
                // guarded by the same condition so the stack stays balanced.
                if (!state.snapEnabled)
                {
                    dc.PushOpacity(0.35);
                }

                DrawCrossMarker(dc, end.GetPolyline(), end.Distance, endBrush, px, state.colorSelector);
                if (!state.snapEnabled)
                {
                    dc.Pop();
                }
            }
        }

        // Drawing is read after the using block has closed the context; the content exists only
        // then. Freezing it makes the returned drawing immutable.
        visual.Drawing?.Freeze();
        return visual;
    }

    /// <summary>
    /// While a drag offset is set, every polyline point is moved by ShiftRoutePoint. Otherwise only
    /// the indices kept by FilterVertexIndices are mapped through GetRouteVertex. The two lists can
    /// therefore differ in length.
    /// </summary>
    internal static List<Point> GetRoutePoints(DrawingToolState state)
    {
        return state.dragOffset.HasValue
            ? state.hoverLink.GetPolyline().Select(point => ShiftRoutePoint(state, point)).ToList()
            : FilterVertexIndices(state).Select(index => GetRouteVertex(state, index)).ToList();
    }

    /// <summary>
    /// A link being moved is shifted as a whole by the drag offset.
    /// </summary>
    private static Point ShiftRoutePoint(DrawingToolState state, Point point)
    {
        return point + state.dragOffset.GetValueOrDefault();
    }

    /// <summary>
    /// The selected vertex is drawn at the anchor (the pointer, or the vertex it snaps to); every
    /// other vertex stays where it is.
    /// </summary>
    private static Point GetRouteVertex(DrawingToolState state, int index)
    {
        return index == state.selectedIndex ? state.anchorPoint : state.hoverLink.GetPolyline()[index];
    }

    /// <summary>
    /// While a selected vertex snaps onto another one, the vertices from the selected one up to
    /// (not including) the snap target drop out; otherwise every vertex stays.
    /// </summary>
    private static bool IsRouteVertexIncluded(DrawingToolState state, Tuple<int, int> range, int index)
    {
        return state.selectedIndex < 0 || state.hoverIndex < 0 || index < range.Item1 || index > range.Item2;
    }

    /// <summary>
    /// A vertex that repeats the one before it adds no segment to the path.
    /// </summary>
    private static bool IsPathVertexIncluded(DrawingToolState state, Point vertex, int index)
    {
        return index == 0 || vertex != state.vertices[index - 1];
    }

    private static bool IsEndpointShown(PolylinePosition position)
    {
        return !position.IsNull();
    }

    internal static List<int> FilterVertexIndices(DrawingToolState state)
    {
        // The range between the selected and hovered vertex is computed once and passed to every
        // per-index inclusion test.
        int count = state.hoverLink.GetPolyline().Count;
        Tuple<int, int> range = GetIndexRange(state.selectedIndex, state.hoverIndex);
        return Enumerable.Range(0, count).Where(index => IsRouteVertexIncluded(state, range, index)).ToList();
    }

    /// <summary>
    /// Returns an inclusive span that starts at first and reaches toward second without including
    /// it. For example, (2, 5) gives (2, 4) and (5, 2) gives (3, 5). Equal arguments, such as (3,
    /// 3), give (3, 3), which holds only that index.
    /// </summary>
    internal static Tuple<int, int> GetIndexRange(int first, int second)
    {
        return Tuple.Create(Math.Min(first, second + 1), Math.Max(first, second - 1));
    }

    /// <summary>
    /// Returns the index of the vertex nearest target after transform, or -1 when there is none. A
    /// vertex is skipped when the transform yields null, when it is the excluded index, or when
    /// removing the span from excludedIndex up to it would leave fewer than two vertices.
    /// </summary>
    internal static int FindClosestVertexIndex(LinkModel link, int excludedIndex, Point target, double maxDistance, Func<Point, Point?> transform)
    {
        // A negative excludedIndex means there is no anchor vertex, so the search is skipped.
        if (link?.GetPolyline() == null || excludedIndex < 0)
        {
            return -1;
        }

        int count = link.GetPolyline().Count;
        int best = -1;
        // Starting bestDistance at maxDistance acts as the search radius: a vertex exactly at
        // maxDistance still qualifies, and anything farther is never chosen.
        double bestDistance = maxDistance;
        for (int j = 0; j < count; j++)
        {
            if (j == excludedIndex)
            {
                continue;
            }

            Tuple<int, int> range = GetIndexRange(excludedIndex, j);
            Point? candidate = transform(link.GetPolyline()[j]);
            // Example: with 4 vertices and excludedIndex 0, j = 3 gives the range (0, 2), which
            // removes 3 and leaves 1, so it is skipped; j = 1 gives (0, 0) and leaves 3, so it is
            // kept.
            if (count - (range.Item2 - range.Item1 + 1) < 2 || !candidate.HasValue)
            {
                continue;
            }

            double distance = (candidate.Value - target).Length;
            // Using <= means that on a tie the higher index wins, because the loop runs upward.
            if (distance <= bestDistance)
            {
                bestDistance = distance;
                best = j;
            }
        }

        return best;
    }

    /// <summary>
    /// Draws the hovered link's editable outline and its vertex handles. The link must have at
    /// least two polyline points.
    /// </summary>
    private static void DrawHoverLink(DrawingContext dc, DrawingToolState state, double px)
    {
        LinkModel link = state.hoverLink;
        if (link.GetPolyline() == null || link.GetPolyline().Count < 2)
        {
            return;
        }

        List<Point> points = GetRoutePoints(state);
        // The translucent band and the dashed centreline appear only while a vertex is selected or
        // the link is being dragged. Just hovering shows only the handles.
        if (state.selectedIndex >= 0 || state.dragOffset.HasValue)
        {
            // The band is as wide as all lanes together, but never thinner than 2 screen pixels,
            // so it stays visible for links with no lane widths.
            double width = Math.Max(link.GetLanewidths().Sum(w => (double)w), 2 * px);
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }

            geometry.Freeze();
            dc.DrawGeometry(null, new Pen(AccentFillBrush, width) { LineJoin = PenLineJoin.Round }, geometry);
            dc.DrawGeometry(null, CreateRoundPen(AccentBrush, 2 * px, new DashStyle(new double[] { 3, 2 }, 0)), geometry);
        }

        List<int> indices = state.dragOffset.HasValue ? Enumerable.Range(0, points.Count).ToList() : FilterVertexIndices(state);
        // Each drawn point is paired with its original vertex index by position. The emphasis and
        // visibility tests therefore work with real polyline indices, not positions in the
        // filtered list.
        for (int e = 0; e < points.Count; e++)
        {
            int index = indices[e];
            // Vertices that NetworkEditor marks as hidden are still drawn when hovered, so the
            // user can always see what the cursor is over.
            if (!NetworkEditor.IsVertexVisible(link, index) && index != state.hoverIndex)
            {
                continue;
            }

            // When no vertex is selected, the target vertex is enlarged as well. Emphasised
            // handles have a radius of 7 instead of 5, and the hovered one also gets an outer ring
            // of radius 11.
            bool emphasized = index == state.selectedIndex || index == state.hoverIndex || state.selectedIndex < 0 && index == state.targetIndex;
            double radius = (emphasized ? 7 : 5) * px;
            dc.DrawEllipse(VertexBrush, null, points[e], radius, radius);
            if (index == state.hoverIndex)
            {
                dc.DrawEllipse(null, CreateRoundPen(VertexBrush, 2 * px, null), points[e], 11 * px, 11 * px);
            }
        }
    }

    /// <summary>
    /// Returns a frozen pen with round caps and joins. A dash style, when given, uses flat dash
    /// caps, so the dashes keep their set lengths instead of growing by the round caps.
    /// </summary>
    private static Pen CreateRoundPen(Brush brush, double thickness, DashStyle dashStyle)
    {
        Pen pen = new Pen(brush, thickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round
        };
        if (dashStyle != null)
        {
            pen.DashStyle = dashStyle;
            pen.DashCap = PenLineCap.Flat;
        }

        pen.Freeze();
        return pen;
    }

    private static void DrawVertexPath(DrawingContext dc, DrawingToolState state, double px)
    {
        // Only vertices accepted by IsPathVertexIncluded form the path. The figure is left open
        // and unfilled.
        List<Point> vertices = state.vertices.Where((vertex, index) => IsPathVertexIncluded(state, vertex, index)).ToList();
        StreamGeometry geometry = new StreamGeometry();
        using (StreamGeometryContext context = geometry.Open())
        {
            context.BeginFigure(vertices[0], false, false);
            context.PolyLineTo(vertices.Skip(1).ToList(), true, false);
        }

        geometry.Freeze();
        // Without explicit weights, a single weight of 3.5 is used: the band is 3.5 wide and the
        // loop below draws no dividers.
        IList<float> weights = state.weights ?? new float[] { 3.5f };
        double total = weights.Sum(w => (double)w);
        // The band uses miter joins limited to 4, so corners stay sharp but can't spike on very
        // tight turns.
        dc.DrawGeometry(null, new Pen(AccentFillBrush, Math.Max(total, 4 * px)) { LineJoin = PenLineJoin.Miter, MiterLimit = 4 }, geometry);
        Pen dividerPen = CreateRoundPen(AccentBrush, 1.2 * px, null);
        double offset = 0;
        // Draws one dashed divider between each pair of adjacent weights, offset from the
        // centreline. For weights [3, 3.5, 3], the total is 9.5: the first divider sits at 3 -
        // 4.75 = -1.75, so 1.75 to the left, and the second at 6.5 - 4.75 = 1.75, so 1.75 to the
        // right.
        for (int n = 0; n < weights.Count - 1 && vertices.Count >= 2; n++)
        {
            offset += weights[n];
            double shift = offset - total / 2;
            List<Point> shifted = new List<Point>();
            RoadGeometry.BuildOffsetPolyline(shifted, vertices, Math.Abs(shift), shift < 0 ? OffsetSide.Left : OffsetSide.Right, false, -1);
            StreamGeometry dashed = VISSIMVisualBuilder.BuildDashedGeometry(vertices, shifted, new double[] { 3, 3 }, 0);
            if (dashed != null)
            {
                dc.DrawGeometry(null, dividerPen, dashed);
            }
        }

        foreach (Point vertex in vertices)
        {
            dc.DrawEllipse(Brushes.White, CreateRoundPen(AccentBrush, 2 * px, null), vertex, 4 * px, 4 * px);
        }

        // Cross markers appear only for the first and second elements that IsEndpointShown
        // accepts.
        foreach (PolylinePosition position in new[] { state.firstElement, state.secondElement }.Where(IsEndpointShown))
        {
            DrawCrossMarker(dc, position.GetPolyline(), position.Distance, AccentBrush, px, state.colorSelector);
        }
    }

    /// <summary>
    /// Paints a validation report. The body stands in RouteRenderer.Aside.cs (out of the build):
    /// it reads warningRoutes/errorRoutes, which the report holds as removedRoutes/brokenRoutes
    /// with nothing telling which is which.
    /// </summary>
    static partial void DrawValidationReport(DrawingContext dc, VISSIMNetwork network, NetworkEditor.ValidationReport report, double px);

    /// <summary>
    /// filled decides both fill and closure: an open polyline is stroked when it is false. Vertex
    /// dots are drawn even when there are too few points for a line.
    /// </summary>
    private static void DrawPolygon(DrawingContext dc, IList<Point> points, bool filled, bool dashed, double px)
    {
        if (points.Count >= 2)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(points[0], filled, filled);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }

            geometry.Freeze();
            Pen outline = new Pen(PolygonBrush, 2 * px) { LineJoin = PenLineJoin.Round };
            if (dashed)
            {
                outline.DashStyle = new DashStyle(new double[] { 4, 3 }, 0);
            }

            outline.Freeze();
            if (filled)
            {
                // The fill is drawn at 0.15 opacity under a full-strength outline, so the network
                // stays visible inside the polygon.
                dc.PushOpacity(0.15);
                dc.DrawGeometry(PolygonBrush, null, geometry);
                dc.Pop();
            }

            dc.DrawGeometry(null, outline, geometry);
        }

        Pen vertexPen = new Pen(PolygonOutlineBrush, px);
        vertexPen.Freeze();
        foreach (Point point in points)
        {
            dc.DrawEllipse(PolygonBrush, vertexPen, point, 4.5 * px, 4.5 * px);
        }
    }

    /// <summary>
    /// Fills the part of one 1-based lane from start to start + length, with a translucent fill and
    /// a solid outline. It falls back to a single lane marker, or a cross marker for a bad lane,
    /// when the length is 0 or less or the lane doesn't exist.
    /// </summary>
    private static void DrawLaneSpan(DrawingContext dc, LinkModel link, double start, double length, int lane, Brush brush, double px)
    {
        if (length <= 0 || lane < 1 || lane > link.GetLanewidths().Count)
        {
            DrawLaneMarker(dc, link, start, lane, brush, px);
            return;
        }

        double halfWidth = link.GetLanewidths()[lane - 1] / 2.0;
        // The span is sampled about once per network unit, with at least one step. A length of 2.5
        // gives 3 steps and 4 samples at start, +0.83, +1.67 and +2.5.
        int steps = Math.Max(1, (int)Math.Ceiling(length / 1.0));
        List<Point> left = new List<Point>();
        List<Point> right = new List<Point>();
        for (int x = 0; x <= steps; x++)
        {
            // Samples are clamped to the link length, so a span running past the link's end piles
            // up at the last point instead of extending beyond it.
            double distance = Math.Min(link.Length, start + length * x / steps);
            Vector direction;
            PolylinePosition.PointAtDistance(link, distance, out direction);
            Point center = NetworkEditor.GetLanePoint(link, distance, new int[] { lane });
            // (-Y, X) is perpendicular to the travel direction. Scaling it by half the lane width
            // puts the left and right edges on either side of the lane's centre point.
            Vector normal = new Vector(-direction.Y, direction.X) * halfWidth;
            left.Add(center + normal);
            right.Add(center - normal);
        }

        StreamGeometry geometry = new StreamGeometry();
        using (StreamGeometryContext context = geometry.Open())
        {
            context.BeginFigure(left[0], true, true);
            // Builds the outline by walking the left edge forward and the right edge backward,
            // which gives one closed polygon without a crossing.
            context.PolyLineTo(left.Skip(1).Concat(Enumerable.Reverse(right)).ToList(), true, true);
        }

        geometry.Freeze();
        dc.PushOpacity(0.45);
        dc.DrawGeometry(brush, null, geometry);
        dc.Pop();
        Pen outline = new Pen(brush, 2.5 * px) { LineJoin = PenLineJoin.Round };
        outline.Freeze();
        dc.DrawGeometry(null, outline, geometry);
    }

    /// <summary>
    /// Draws a short bar across a 1-based lane at the given distance. It falls back to a full-width
    /// cross marker when the lane number is outside the link's lanes.
    /// </summary>
    private static void DrawLaneMarker(DrawingContext dc, LinkModel link, double distance, int lane, Brush brush, double px)
    {
        if (lane < 1 || lane > link.GetLanewidths().Count)
        {
            DrawCrossMarker(dc, link, distance, brush, px, null);
            return;
        }

        Vector direction;
        PolylinePosition.PointAtDistance(link, distance, out direction);
        Point center = NetworkEditor.GetLanePoint(link, distance, new int[] { lane });
        // The bar reaches at least 4 screen pixels to each side, so narrow lanes still show a
        // usable marker when zoomed out.
        Vector normal = new Vector(-direction.Y, direction.X) * Math.Max(link.GetLanewidths()[lane - 1] / 2.0, 4 * px);
        Pen pen = new Pen(brush, 6 * px) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
        pen.Freeze();
        dc.DrawLine(pen, center - normal, center + normal);
    }

    /// <summary>
    /// Draws a bar across the whole road at the given distance, at least 6 screen pixels to each
    /// side. When colorSelector returns a colour for the link and the brush is solid, a wider
    /// 12-pixel halo is drawn first under the 6-pixel bar.
    /// </summary>
    private static void DrawCrossMarker(DrawingContext dc, LinkModel link, double distance, Brush brush, double px, Func<LinkModel, Color?> colorSelector)
    {
        Vector direction;
        Point center = PolylinePosition.PointAtDistance(link, distance, out direction);
        double halfWidth = Math.Max((double)(link.GetTotalLaneWidth() / 2f), 6 * px);
        Vector normal = new Vector(-direction.Y, direction.X) * halfWidth;
        Color? objectColor = colorSelector == null ? null : colorSelector(link);
        SolidColorBrush solidBrush = brush as SolidColorBrush;
        // The halo colour comes from NetworkPalette.GetSimilarColorFallback, given the marker
        // colour and the link's own colour. Gradient or other non-solid brushes never get a halo.
        Color? haloColor = objectColor.HasValue && solidBrush != null
            ? NetworkPalette.GetSimilarColorFallback(solidBrush.Color, objectColor.Value)
            : null;
        if (haloColor.HasValue)
        {
            Pen halo = new Pen(new SolidColorBrush(haloColor.Value), 12 * px) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
            halo.Freeze();
            dc.DrawLine(halo, center - normal, center + normal);
        }

        Pen pen = new Pen(brush, 6 * px) { StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
        pen.Freeze();
        dc.DrawLine(pen, center - normal, center + normal);
    }

    /// <summary>
    /// Draws each route as a path from the input's start link and distance to the route's end link
    /// and distance. All routes share one opacity group, so overlaps blend as a single layer.
    /// </summary>
    private static void DrawRoutes(DrawingContext dc, VISSIMNetwork network, VehicleInput2 input, IEnumerable<RouteChoice> routes, Brush brush, double opacity, Pen outline)
    {
        dc.PushOpacity(opacity);
        foreach (RouteChoice route in routes)
        {
            VISSIMVisualBuilder.DrawPathGeometry(dc, network, BuildLinkSequence(input.StartLinkID, route.ComponentLinkConnector, route.EndLinkID), input.StartDistance, route.EndDistance, brush, outline);
        }

        dc.Pop();
    }

    /// <summary>
    /// Builds the list of link IDs for a path. The start ID always comes first, runs of the same ID
    /// are collapsed, and the end ID is added unless it is already last. For example, start 10, IDs
    /// [10, 11, 11, 12] and end 12 give [10, 11, 12], and null IDs give [start, end] or just
    /// [start].
    /// </summary>
    private static List<long> BuildLinkSequence(long startLinkId, IList<long> linkIds, long endLinkId)
    {
        List<long> sequence = new List<long> { startLinkId };
        if (linkIds != null)
        {
            foreach (long linkId in linkIds)
            {
                if (sequence[sequence.Count - 1] != linkId)
                {
                    sequence.Add(linkId);
                }
            }
        }

        if (sequence[sequence.Count - 1] != endLinkId)
        {
            sequence.Add(endLinkId);
        }

        return sequence;
    }

    /// <summary>
    /// Returning null from both HitTestCore overloads makes the overlay invisible to point and
    /// geometry hit tests, so mouse input reaches the elements beneath it.
    /// </summary>
    private sealed class RouteVisual : DrawingVisual
    {
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return null;
        }

        protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters hitTestParameters)
        {
            return null;
        }
    }
}
