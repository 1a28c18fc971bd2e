/*
 * Turns network model objects into frozen WPF DrawingVisuals and adds them, with their labels, to
 * MainVisual or to a parent visual. Polygons for nodes, obstacles and sections share
 * BuildPolygonDV and BuildPolygonLabel. Elements placed along a link are outlined by
 * DrawElementPolygon, which walks upstream with BuildElement_Perimeter. It then passes a
 * TrafficSample to a style callback that may call the Add*Label methods; those methods shrink the
 * text to fit the element through AddFittedLabel. Each visual's Tag holds its model object, and
 * BuildSpeedSegments and the clipping helpers are pure geometry on lane speeds and polylines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

#nullable disable
namespace VHelper;

public partial class VISSIMVisualBuilder
{
    /// <summary>
    /// Builds one speed interval per stretch between breakpoints and returns them in ascending
    /// distance order. The breakpoints are 0, the link length, and each lane segment's
    /// StartDistance and GetDuration value; the SortedSet sorts them and drops duplicates. For
    /// example, breakpoints {0, 30, 100} give intervals 0–30, tested at 15, and 30–100, tested at
    /// 65. Breakpoints outside 0..Length are not filtered out.
    /// </summary>
    internal static List<PathSegment> BuildSpeedSegments(LinkModel link)
    {
        int index;
        SortedSet<double> sortedSet = [0, link.Length];
        foreach (List<PathSegment> value in link.GetSegmentsByKey().Values)
        {
            foreach (PathSegment segment in value)
            {
                sortedSet.Add(segment.StartDistance);
                sortedSet.Add(segment.GetDuration());
            }
        }
        double[] distances = [.. sortedSet];
        List<PathSegment> result = [];
        for (index = 0; index < distances.Length - 1; index++)
        {
            //find the speed intervals at the middle of two consecutive distance points
            var distanceFilter = new DistanceRangeFilter() { Distance = (distances[index] + distances[index + 1]) / 2 };
            var laneSpeeds = new List<double>();
            // Lane keys are 1-based, from 1 to NumofLanes. If NumofLanes is 0, laneSpeeds stays
            // empty and the interval's speed falls to NaN.
            for (var lane = 1; lane <= link.NumofLanes; lane++)
            {
                // A lane takes the first of its segments that contains the midpoint; a lane with
                // no map entry or no matching segment reports NaN.
                PathSegment laneSegment = (!link.GetSegmentsByKey().TryGetValue(lane, out var segments) ? null : segments.FirstOrDefault(distanceFilter.ContainsDistance));
                laneSpeeds.Add(laneSegment == null ? double.NaN : laneSegment.Speed);
            }
            //Use minium speed if all lanes have speed restrictions, otherwise use NaN.
            var speed = (laneSpeeds.Count > 0 && laneSpeeds.All(OutputMeasure.IsPositive) ? laneSpeeds.Min() : double.NaN);
            result.Add(new PathSegment(distances[index], distances[index + 1], speed));
        }
        return result;
    }


    /// <summary>
    /// Cuts a polyline to the distance range start..end and returns an empty list when the inputs
    /// don't line up or the range is empty. The distances array may have the same number of extra
    /// entries at both ends, so it must be points.Count + 2·offset long. For example, 5 points with
    /// 7 distances give offset 1, and an odd surplus returns an empty list.
    /// </summary>
    private static List<Point> ClipPolylineToRange(List<Point> points, double[] distances, double start, double end)
    {
        List<Point> result = [];
        var offset = (distances.Length - points.Count) / 2;
        if (offset < 0 || distances.Length - points.Count != offset * 2)
        {
            return result;
        }
        var lastIndex = offset + points.Count - 1;
        // The range is clamped to the distances of the first and last point, so
        // InterpolatePointAtDistance is never asked to extrapolate.
        start = Math.Max(start, distances[offset]);
        end = Math.Min(end, distances[lastIndex]);
        if (end <= start)
        {
            return result;
        }
        result.Add(InterpolatePointAtDistance(points, distances, offset, start));
        // The result keeps only interior vertices that lie strictly inside the range. The two ends
        // are always interpolated points, so a vertex sitting exactly on start or end is not added
        // twice.
        for (var index = 1; index < points.Count - 1; index++)
        {
            if (distances[offset + index] <= start || distances[offset + index] >= end)
            {
                continue;
            }
            result.Add(points[index]);
        }
        result.Add(InterpolatePointAtDistance(points, distances, offset, end));
        return result;
    }

    /// <summary>
    /// Finds the first segment whose end distance is not below the target and interpolates linearly
    /// inside it. For example, a segment from 10 to 20 with a target of 14 gives a ratio of 0.4.
    /// Segments of zero or negative length are skipped to avoid dividing by zero, and if no segment
    /// matches, the last point is returned.
    /// </summary>
    private static Point InterpolatePointAtDistance(List<Point> points, double[] distances, int offset, double distance)
    {
        var index = 0;
        Point point;
        while (true)
        {
            if (index >= points.Count - 1)
            {
                point = points[points.Count - 1];
                break;
            }
            var segmentStart = distances[offset + index];
            var segmentEnd = distances[offset + index + 1];
            if (distance > segmentEnd || segmentEnd <= segmentStart)
            {
                index++;
                continue;
            }
            point = RoadGeometry.InterpolatePoint(points[index], points[index + 1], (distance - segmentStart) / (segmentEnd - segmentStart));
            break;
        }
        return point;
    }


    /// <summary>
    /// Draws an outline only in DatasetItem mode, for a visible style whose label matches a
    /// looked-up string, compared without regard to case.
    /// </summary>
    private void DrawClippedOutline(DrawingContext drawingContext, Geometry geometry, DisplayStyle style)
    {
        if (GetCurrentContext().GetLinkColorMode() != ConnectorDisplayMode.DatasetItem || !style.IsVisible || !string.Equals(style.GetFillColorName(), RuntimeGuard.Lookup(1924404567), StringComparison.OrdinalIgnoreCase))
        {
            return;
        }
        var pen = Views.NetworkPalette.GetCachedPen(style.GetOutlineColor(), GetCurrentContext().BaseDrawingLineWidth);
        // Clipping to the geometry itself keeps only the inner half of the centred stroke, so the
        // outline never spills onto neighbouring lanes. The PushClip must be balanced by the Pop.
        drawingContext.PushClip(geometry);
        drawingContext.DrawGeometry(null, pen, geometry);
        drawingContext.Pop();
    }

    /// <summary>
    /// Fills the area of one zero-based lane as a closed polygon. The left boundary runs forward
    /// and the right boundary runs back, reversed, so the ring does not cross itself. Lane 0 starts
    /// from the inner outline and other lanes start from the lane-change shape at laneIndex-1. The
    /// last lane closes along the right edge and the rest close along the lane-change shape at
    /// laneIndex, which is the boundary shared with the next lane.
    /// </summary>
    internal void DrawLaneArea(DrawingContext drawingContext, LinkModel link, int laneIndex, Pen pen, DisplayStyle style)
    {
        var geometry = new StreamGeometry();
        var context = geometry.Open();
        if (laneIndex == 0)
        {
            context.BeginFigure(link.GetInnerOutline()[0], isFilled: true, isClosed: true);
            for (var index = 1; index < link.GetInnerOutline().Count; index++)
            {
                context.LineTo(link.GetInnerOutline()[index], isStroked: true, isSmoothJoin: true);
            }
        }
        else
        {
            context.BeginFigure(link.GetLaneChangeShapes()[laneIndex - 1][0], isFilled: true, isClosed: true);
            for (var index = 1; index < link.GetLaneChangeShapes()[laneIndex - 1].Count; index++)
            {
                context.LineTo(link.GetLaneChangeShapes()[laneIndex - 1][index], isStroked: true, isSmoothJoin: true);
            }
        }
        if (laneIndex == link.NumofLanes - 1)
        {
            for (var index = link.GetRightEdgePoints().Count - 1; index >= 0; index--)
            {
                context.LineTo(link.GetRightEdgePoints()[index], isStroked: true, isSmoothJoin: true);
            }
        }
        else
        {
            for (var index = link.GetLaneChangeShapes()[laneIndex].Count - 1; index >= 0; index--)
            {
                context.LineTo(link.GetLaneChangeShapes()[laneIndex][index], isStroked: true, isSmoothJoin: true);
            }
        }
        context.Close();
        geometry.Freeze();
        // A null pen falls back to the lane fill pen. Only its brush is used, and the area is
        // drawn with no stroke.
        pen ??= GetRenderPens().GetLaneFillPen();
        drawingContext.DrawGeometry(pen.Brush, null, geometry);
        if (style != null)
        {
            DrawClippedOutline(drawingContext, geometry, style);
        }
    }

    /// <summary>
    /// Uses each pair of consecutive section keys, in enumeration order, as a start and end
    /// distance. With n sections this makes n-1 distance maps; with zero or one section the map
    /// list stays empty and BuildLCSegmentDV still runs.
    /// </summary>
    public void BuildLinkGraphSegmentDV(LinkGeometry link)
    {
        List<double> distances;
        var laneMaps = new List<SortedList<double, Point>>();
        distances = [];
        foreach (KeyValuePair<double, LocationDistance> item in link.GetSections())
        {
            distances.Add(item.Key);
        }
        var count = distances.Count - 1;
        for (var index = 0; index < count; index++)
        {
            var startDistance = distances[index];
            var endDistance = distances[index + 1];
            var startPoint = link.GetSections()[startDistance].Location;
            var endPoint = link.GetSections()[endDistance].Location;
            link.AddDistanceMap(laneMaps, startPoint, endPoint, startDistance, endDistance);
        }
        BuildLCSegmentDV(link, laneMaps, ConnectorKind.Blue);
    }

    /// <summary>
    /// Draws a connector as one open, stroked polyline tagged with a LaneAssignment for lane 0,
    /// then registers it through AddSegmentVisuals and adds it to MainVisual.
    /// </summary>
    public void BuildConnectorGraphSegmentDV(SegmentProfile connector)
    {
        var pointCount = connector.GetPolyline().Count;
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var streamGeometry = new StreamGeometry();
        var streamGeometryContext = streamGeometry.Open();
        streamGeometryContext.BeginFigure(connector.GetPointByIndex(0), isFilled: false, isClosed: false);
        for (var i = 1; i < pointCount; i++)
        {
            streamGeometryContext.LineTo(connector.GetPointByIndex(i), isStroked: true, isSmoothJoin: true);
        }
        // The arrow head is drawn into the same geometry context, so it must come before Close and
        // shares the connector pen.
        if (ShouldDrawDirectionArrow(connector, 0))
        {
            DrawArrowHead(streamGeometryContext, connector, connector.GetPolyline());
        }
        streamGeometryContext.Close();
        // Freezing the geometry, and later the Drawing after the context is closed, makes them
        // read-only and cheaper to render.
        streamGeometry.Freeze();
        var pen = GetRenderPens().GetNamedPenB();
        drawingContext.DrawGeometry(pen.Brush, pen, streamGeometry);
        drawingContext.Close();
        drawingVisual.Drawing.Freeze();
        drawingVisual.SetValue(FrameworkElement.TagProperty, new LaneAssignment(connector, 0, ConnectorKind.Blue));
        AddSegmentVisuals(drawingVisual, connector, false, ConnectorKind.Blue, 0, 0);
        MainVisual.Children.Add(drawingVisual);
    }

    //Get the display color set for this link or connector
    internal Color? GetLinkDisplayColor(LinkModel link, int laneId)
    {
        // && binds tighter than ||, so null is returned for a null link or network, or when the
        // link display is neither Normal nor AllLanes.
        if (link == null || Network == null || GetCurrentContext().LinkDisplay != Views.LaneCategory.Normal && GetCurrentContext().LinkDisplay != Views.LaneCategory.AllLanes)
        {
            return null;
        }
        var displayTypeId = link.DisplayTypeID;
        // In DatasetItem mode a positive lane id may override the link's display type through the
        // lane-type map.
        if (laneId > 0 && GetCurrentContext().GetLinkColorMode() == ConnectorDisplayMode.DatasetItem && link.GetTypeIdMap().TryGetValue(laneId, out var value))
        {
            displayTypeId = value;
        }
        if (!Network.DisplayTypes.TryGetValue(displayTypeId, out var value2) || !value2.IsVisible || value2.GetOutlinePen() == null)
        {
            return null;
        }
        // The colour comes from the pen chosen by SelectLinkConnectorPen. Only a SolidColorBrush
        // gives a colour; any other brush gives null.
        return (SelectLinkConnectorPen(value2.GetOutlinePen(), link).Brush as SolidColorBrush)?.Color;
    }
    /// <summary>
    /// Picks the pen in a fixed order: links with ShowVehicle off get the hidden pen, then the
    /// initial pen is kept when no output measure is active, and otherwise the measure evaluates a
    /// pen for the slot. The defaults of -1 and 0 describe the whole link rather than one segment
    /// or lane.
    /// </summary>
    public Pen SelectLinkConnectorPen(Pen initPen, LinkModel lc, int linkEvalSegStartDistance = -1, int laneID = 0)
    {
        if (!lc.ShowVehicle)
        {
            return GetRenderPens().GetHiddenPen();
        }
        var outputMeasure = GetCurrentContext().GetLinkColorMeasure();
        return (outputMeasure == null) ? initPen : outputMeasure.EvaluatePen(GetEvalCache(), lc, SignalSlot.FromPosition(linkEvalSegStartDistance, laneID), initPen);
    }

    public void BuildNodePolygonDV()
    {
        var key = VisualStyles.NodeStyle;
        foreach (Intersection value in Network.Nodes.Values)
        {
            // BuildPolygonDV reads Points[0], so nodes with no points must be skipped here.
            if (value.Points.Count > 0)
            {
                var drawingVisual = BuildPolygonDV(value.Points, value.ID.ToString(), GetCurrentContext().GetStyleSettings(key).GetPen(), isTransparent: true, GetCurrentContext().GetStyleSettings(key).IsLabelVisible(), GetCurrentContext().GetLabelBrush(key.Key, GetCurrentContext().GetStyleSettings(key).ObjectColor, GetCurrentContext().GetStyleSettings(key).LabelColor));
                drawingVisual.SetValue(FrameworkElement.TagProperty, value);
            }
        }
    }

    public void BuildObstaclePolygonDV()
    {
        var key = VisualStyles.StreetStyle;
        foreach (KeyValuePair<long, ElevatedObstacle> obstacle in Network.Obstacles)
        {
            // Obstacles without a display type entry are not drawn at all.
            if (obstacle.Value.Points.Count > 0 && Network.DisplayTypes.TryGetValue(obstacle.Value.DisplayTypeID, out var value))
            {
                // The stroke is cloned because the display type's pen may be shared or frozen. The
                // copy gets the base line width and is frozen again.
                var pen = value.GetOutlinePen().Clone();
                pen.Thickness = GetCurrentContext().BaseDrawingLineWidth;
                pen.Freeze();
                // The label colour is taken from the pen brush, which is cast to SolidColorBrush.
                var drawingVisual = BuildPolygonDV(obstacle.Value.Points, obstacle.Value.ID.ToString(), pen, isTransparent: false, GetCurrentContext().GetStyleSettings(key).IsLabelVisible(), GetCurrentContext().GetLabelBrush(key.Key, ((SolidColorBrush)pen.Brush).Color, GetCurrentContext().GetStyleSettings(key).LabelColor));
                drawingVisual.SetValue(FrameworkElement.TagProperty, obstacle.Value);
            }
        }
    }

    public void BuildSectionPolygonDV()
    {
        var key = VisualStyles.VehicleCompositionStyle;
        // All sections share one pen with a fixed width of 2.0.
        var pen = Views.NetworkPalette.GetCachedPen(GetCurrentContext().GetStyleSettings(key).ObjectColor, 2.0);
        // The label brush is the custom label colour when one is set; otherwise it is a cached
        // brush of the object colour built with a factor of 0.5.
        var brush = GetCurrentContext().IsCustomLabelColorType(key.Key) ? GetCurrentContext().GetLabelBrush(key.Key, GetCurrentContext().GetStyleSettings(key).ObjectColor, GetCurrentContext().GetStyleSettings(key).LabelColor) : ((SolidColorBrush)Views.NetworkPalette.GetCachedBrush(GetCurrentContext().GetStyleSettings(key).ObjectColor, 0.5));
        foreach (MapElement value in Network.Sections.Values)
        {
            if (value.Points.Count == 0)
            {
                continue;
            }
            var drawingVisual = BuildPolygonDV(value.Points, value.ID.ToString(CultureInfo.InvariantCulture), pen, isTransparent: true, GetCurrentContext().GetStyleSettings(key).IsLabelVisible(), brush);
            drawingVisual.SetValue(FrameworkElement.TagProperty, value);
        }
    }

    /// <summary>
    /// Draws a closed polygon, labels it at its centroid, adds it to MainVisual and returns it so
    /// the caller can set the Tag. Points must hold at least one point.
    /// </summary>
    public DrawingVisual BuildPolygonDV(List<Point> Points, string LabelName, Pen drawingPen, bool isTransparent = true, bool showLabel = true, SolidColorBrush labelBrush = null)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var streamGeometry = new StreamGeometry();
        var streamGeometryContext = streamGeometry.Open();
        streamGeometryContext.BeginFigure(Points[0], isFilled: true, isClosed: true);
        for (var i = 1; i < Points.Count; i++)
        {
            streamGeometryContext.LineTo(Points[i], isStroked: true, isSmoothJoin: true);
        }
        streamGeometryContext.Close();
        streamGeometry.Freeze();
        // A Transparent brush, unlike a null one, leaves the interior hit-testable in WPF, so
        // clicking inside the polygon still finds it.
        drawingContext.DrawGeometry(isTransparent ? Brushes.Transparent : drawingPen.Brush, drawingPen, streamGeometry);
        drawingContext.Close();
        drawingVisual.Drawing.Freeze();
        BuildPolygonLabel(drawingVisual, LabelName, RoadGeometry.GetCentroid(Points), labelBrush ?? GetRenderPens().GetDefaultLabelBrush(), showLabel);
        MainVisual.Children.Add(drawingVisual);
        return drawingVisual;
    }

    public void BuildPolygonLabel(DrawingVisual visual, string labelText, Point labelPoint, SolidColorBrush brush, bool showLabel)
    {
        if (showLabel && !string.IsNullOrEmpty(labelText))
        {
            var labelVisual = new DrawingVisual();
            var drawingContext = labelVisual.RenderOpen();
            // The text is created left-aligned and then switched to Center. With centred
            // alignment, DrawText treats labelPoint as the horizontal centre of the text.
            var formattedText = TextFormatting.CreateFormattedText(labelText, GetCurrentContext().NetworkObjectLabelFontSize, brush, dipScale, TextAlignment.Left, null);
            formattedText.TextAlignment = TextAlignment.Center;
            drawingContext.DrawText(formattedText, labelPoint);
            drawingContext.Close();
            labelVisual.Drawing.Freeze();
            visual.Children.Add(labelVisual);
        }
    }


    /// <summary>
    /// Draws a pavement marking on a 1-based lane. It returns early for a lane out of range or a
    /// polyline with fewer than two points.
    /// </summary>
    public void BuildPavementDV_Link(LinkModel linkConnector, LaneInfo pavementMarking)
    {
        var laneSearch = new LaneSearchState();
        laneSearch.Link = linkConnector;
        laneSearch.LaneIndex = pavementMarking.LaneID;
        if (laneSearch.LaneIndex < 1 || laneSearch.LaneIndex > laneSearch.Link.NumofLanes || laneSearch.Link.GetPolyline() == null || laneSearch.Link.GetPolyline().Count < 2)
        {
            return;
        }
        laneSearch.Distance = pavementMarking.Position;
        // When the lane-width list is too short, the width falls back to 3.5.
        var laneWidth = (laneSearch.LaneIndex <= laneSearch.Link.GetLanewidths().Count) ? laneSearch.Link.GetLanewidths()[laneSearch.LaneIndex - 1] : 3.5;
        // The renderer gets positions through this delegate, which uses the lane and position
        // stored in laneSearch.
        Func<double, double, Point> pointAt = laneSearch.GetPoint;
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        try
        {
            LaneMarkingRenderer.DrawLane(drawingContext, LaneMarkingRenderer.LaneMarkingSpec.Create(pavementMarking, laneWidth, Network.SourceFolder), pointAt, 1d, GetCurrentContext().GetStyleSettings(VisualStyles.LaneStyle).GetPen().Brush);
        }
        finally
        {
            // Disposing the DrawingContext in finally closes it even if DrawLane throws, so the
            // visual is never left open.
            if (drawingContext != null)
            {
                ((IDisposable)drawingContext).Dispose();
            }
        }
        // Drawing may be null when nothing was rendered, hence the null-conditional Freeze.
        drawingVisual.Drawing?.Freeze();
        drawingVisual.SetValue(FrameworkElement.TagProperty, pavementMarking);
        var key = VisualStyles.LaneStyle;
        if (GetCurrentContext().GetStyleSettings(key).IsLabelVisible())
        {
            var markingLength = pavementMarking.Length > 0 ? pavementMarking.Length : laneWidth;
            // The label sits at the middle of the marking, clamped to the link. For example,
            // position 40 and length 6 give 43, and a marking without a positive length uses the
            // lane width instead.
            var labelDistance = Math.Max(0.0, Math.Min(laneSearch.Distance + markingLength / 2.0, laneSearch.Link.Length));
            DrawLaneLabel(drawingVisual, pavementMarking.ID.ToString(CultureInfo.InvariantCulture), key.Key, key.GetLineColor(), GetCurrentContext().GetStyleSettings(key).LabelColor, laneSearch.Link.GetLanePoint(labelDistance, laneSearch.LaneIndex - 1), laneSearch.Link, labelDistance, laneSearch.LaneIndex, false);
        }
        MainVisual.Children.Add(drawingVisual);
    }

    public void BuildNetworkObjectPolygonDVLink(LinkModel linkConnector, object element, double length, double endPosition, int lane, ChartData vissimType, ConflictDisplayType conflictDisplayType = ConflictDisplayType.QueueWarn)
    {
        DrawElementPolygon(linkConnector, element, length, endPosition, lane, vissimType, conflictDisplayType, MainVisual, false);
    }

    /// <summary>
    /// Builds the outline of an element that ends at endPosition and reaches length upstream, on
    /// one lane or, for lane 0, across the whole link. It draws the outline, tags the visual with
    /// the element, and lets the style callback add labels unless the conflict highlight is drawn.
    /// </summary>
    private void DrawElementPolygon(LinkModel link, object element, double length, double endPosition, int lane, ChartData elementType, ConflictDisplayType displayType, DrawingVisual parentVisual, bool highlightConflict)
    {
        var renderOptions = VisualStyles.FindStyle(elementType);
        var outline = new List<Point>();
        var halfWidth = link.GetTotalLaneWidth() / 2.0;
        var centerPoint = link.GetPointAtDistance(endPosition);
        if (lane > 0)
        {
            // On a lane the half width is half the lane width times the style opacity, or 0.5 when
            // there is none. For example, a 3.5 lane gives 1.75 × 0.5 = 0.875.
            halfWidth = link.GetLanewidths()[lane - 1] / 2.0 * (renderOptions?.opacity ?? 0.5);
            centerPoint = link.GetLanePoint(endPosition, lane - 1);
        }
        var direction = link.GetVectorAtDistance(endPosition);
        List<Point> leftPoints = [];
        // The list names are swapped against the offset direction: rightPoints collects left
        // offsets and leftPoints collects right offsets. Both lists start at the downstream end.
        List<Point> rightPoints = [RoadGeometry.OffsetPointLeft(centerPoint, direction, halfWidth)];
        leftPoints.Add(RoadGeometry.OffsetPointRight(centerPoint, direction, halfWidth));
        BuildElement_Perimeter(link, length, endPosition, lane, centerPoint, leftPoints, rightPoints, halfWidth);
        // Both lists run from downstream to upstream. Reversing one and appending the other gives
        // a ring that goes up one side and back down the other.
        rightPoints.Reverse();
        foreach (var rightPoint in rightPoints)
        {
            outline.Add(rightPoint);
        }
        foreach (var leftPoint in leftPoints)
        {
            outline.Add(leftPoint);
        }
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var streamGeometry = new StreamGeometry();
        var streamGeometryContext = streamGeometry.Open();
        // Style UL fills with the pen brush, AU fills with Transparent so the shape stays
        // hit-testable, and any other style leaves the figure unfilled.
        var isFilled = renderOptions?.settings == ChartSettings.UL;
        var isTransparentFill = renderOptions?.settings == ChartSettings.AU;
        streamGeometryContext.BeginFigure(outline[0], isFilled || isTransparentFill, isClosed: true);
        for (var index = 1; index < outline.Count; index++)
        {
            streamGeometryContext.LineTo(outline[index], isStroked: true, isSmoothJoin: true);
        }
        streamGeometryContext.Close();
        streamGeometry.Freeze();
        var pen = renderOptions?.colorSelector(GetCurrentContext(), displayType);
        if (pen == null)
        {
            pen = GetCurrentContext().GetStyleSettings(VisualStyles.StreetStyle).GetPen();
        }
        var outlinePen = pen;
        Brush brush;
        if (isFilled)
        {
            brush = outlinePen.Brush;
        }
        else if (!isTransparentFill)
        {
            brush = null;
        }
        else
        {
            brush = Brushes.Transparent;
        }
        var fillBrush = brush;
        if (highlightConflict)
        {
            fillBrush = GetConflictBrush(displayType);
            // The highlight covers the shape plus its widened stroke. Clipping the combined shape
            // to itself keeps the thin black outline inside the conflict fill.
            var combined = Geometry.Combine(streamGeometry, streamGeometry.GetWidenedPathGeometry(outlinePen), GeometryCombineMode.Union, null);
            combined.Freeze();
            drawingContext.PushClip(combined);
            drawingContext.DrawGeometry(fillBrush, new Pen(Brushes.Black, 0.1), combined);
            drawingContext.Pop();
        }
        else
        {
            drawingContext.DrawGeometry(fillBrush, outlinePen, streamGeometry);
        }
        drawingContext.Close();
        drawingVisual.Drawing.Freeze();
        // The label goes at the element's midpoint. For example, an end of 100 and a length of 20
        // put it at 90, on the lane centre line when a lane is given.
        var labelPoint = link.GetPointAtDistance(endPosition - length / 2.0);
        if (lane > 0)
        {
            labelPoint = link.GetLanePoint(endPosition - length / 2.0, lane - 1);
        }
        var labelDistance = endPosition - length / 2.0;
        var segmentIndex = link.GetSegmentIndexAt(labelDistance, false);
        drawingVisual.SetValue(FrameworkElement.TagProperty, element);
        if (!highlightConflict)
        {
            // The TrafficSample fields are reused as label inputs. Lane carries the polyline
            // segment index, Speed carries the element length and Density carries the full drawn
            // width, which AddKeyedLabel passes on as the length and width to fit.
            renderOptions?.style?.Invoke(this, renderOptions.GetModel(), drawingVisual, element, new TrafficSample
            {
                Link = link,
                Position = labelPoint,
                Distance = labelDistance,
                Lane = segmentIndex,
                Speed = length,
                Density = halfWidth * 2.0
            });
        }
        parentVisual.Children.Add(drawingVisual);
    }

    //Calculate the virtual perimeter of a Element based on the given location and length
    public void BuildElement_Perimeter(LinkModel linkConnector, double remainingQueueLength, double availableLength, int lane, Point downstreamCountdownPoint, List<Point> leftPerimeterPoints, List<Point> rightPerimeterPoints, double offsetDis)
    {
        var segmentLength = 0.0;
        var startIndex = linkConnector.GetSegmentIndexAt(availableLength, false);
        int i;
        for (i = startIndex; i >= 0; i--)
        {
            if (i == startIndex)
            {
                segmentLength = ((lane > 0) ? RoadGeometry.GetDistance(linkConnector.GetLaneShapes()[lane - 1][i], downstreamCountdownPoint) : RoadGeometry.GetDistance(linkConnector.GetPolyline()[i], downstreamCountdownPoint));
            }
            else
            {
                segmentLength = RoadGeometry.GetDistance(linkConnector.GetPolyline()[i], linkConnector.GetPolyline()[i + 1]);
            }
            if (segmentLength > 0.0)
            {
                var vector = linkConnector.GetVectorAtIndex(i);
                // A segment shorter than what remains is passed whole, and its upstream vertex
                // becomes a perimeter point. For example, 25 remaining against a first piece of 10
                // leaves 15 for the next segment.
                if (remainingQueueLength > segmentLength)
                {
                    if (lane > 0)
                    {
                        rightPerimeterPoints.Add(RoadGeometry.OffsetPointLeft(linkConnector.GetLaneShapes()[lane - 1][i], vector, offsetDis));
                        leftPerimeterPoints.Add(RoadGeometry.OffsetPointRight(linkConnector.GetLaneShapes()[lane - 1][i], vector, offsetDis));
                    }
                    else
                    {
                        rightPerimeterPoints.Add(RoadGeometry.OffsetPointLeft(linkConnector.GetPolyline()[i], vector, offsetDis));
                        leftPerimeterPoints.Add(RoadGeometry.OffsetPointRight(linkConnector.GetPolyline()[i], vector, offsetDis));
                    }
                }
                else
                {
                    // The remaining length ends inside this segment, so PullBackEndpoint places
                    // the final point between the vertex and the segment's downstream end, and the
                    // walk stops.
                    var point = i == startIndex
                        ? (lane > 0
                            ? RoadGeometry.PullBackEndpoint(linkConnector.GetLaneShapes()[lane - 1][i], downstreamCountdownPoint, remainingQueueLength)
                            : RoadGeometry.PullBackEndpoint(linkConnector.GetPolyline()[i], downstreamCountdownPoint, remainingQueueLength))
                        : (lane > 0
                            ? RoadGeometry.PullBackEndpoint(linkConnector.GetLaneShapes()[lane - 1][i], linkConnector.GetLaneShapes()[lane - 1][i + 1], remainingQueueLength)
                            : RoadGeometry.PullBackEndpoint(linkConnector.GetPolyline()[i], linkConnector.GetPolyline()[i + 1], remainingQueueLength));
                    rightPerimeterPoints.Add(RoadGeometry.OffsetPointLeft(point, vector, offsetDis));
                    leftPerimeterPoints.Add(RoadGeometry.OffsetPointRight(point, vector, offsetDis));
                    break;
                }
            }
            // Zero-length segments subtract nothing. If the loop runs past vertex 0, the outline
            // simply ends at the link start.
            remainingQueueLength -= segmentLength;
        }
    }

    /// <summary>
    /// Draws a centred, white-outlined label and turns it to follow the link. The direction is the
    /// segment ending at positionIndex, or the first segment when the index is 0, so the link needs
    /// at least two points.
    /// </summary>
    public void AddElementLabelDV(DrawingVisual parentDV, string labelText, Point ptLabel, LinkModel linkConnector, int positionIndex, SolidColorBrush brush)
    {
        var text = labelText;
        var point = ptLabel;
        var scaleRatio = new TextLabelStyle(GetCurrentContext().NetworkObjectLabelFontSize, brush);
        scaleRatio.SetTextAlignment(TextAlignment.Center);
        scaleRatio.SetOutlineBrush(Brushes.White);
        var drawingVisual = DrawingHelper.CreateFormattedText(text, point, scaleRatio);
        var textWidthAndHeightSize = DrawingHelper.MeasureVisualText(drawingVisual, labelText, GetCurrentContext().NetworkObjectLabelFontSize, brush, TextAlignment.Center);
        var vector = new Vector(1.0, 0.0);
        if (positionIndex > 0)
        {
            vector = linkConnector.GetPointByIndex(positionIndex) - linkConnector.GetPointByIndex(positionIndex - 1);
        }
        else
        {
            vector = linkConnector.GetPointByIndex(1) - linkConnector.GetPointByIndex(0);
        }
        DrawingHelper.OrientLabel(drawingVisual, ptLabel, vector, textWidthAndHeightSize, false);
        parentDV.Children.Add(drawingVisual);
    }

    internal void AddParkingLotLabel(LegendItem style, DrawingVisual visual, VISSIMParkingLot parkingLot, TrafficSample sample)
    {
        if (!GetCurrentContext().GetStyleSettings(style).IsLabelVisible() || parkingLot == null)
        {
            return;
        }
        // sample.Lane holds the segment index set in DrawElementPolygon, so the label follows that
        // segment's direction.
        AddElementLabelDV(visual, parkingLot.ID.ToString(), sample.Position, sample.Link, sample.Lane, GetCurrentContext().GetLabelBrush(style.Key, GetCurrentContext().GetStyleSettings(style).ObjectColor, GetCurrentContext().GetStyleSettings(style).LabelColor));
    }

    internal void AddSignalLabel(LegendItem style, DrawingVisual visual, Detector detector, TrafficSample sample)
    {
        // A label needs a positive element length and width, which arrive in sample.Speed and
        // sample.Density.
        if (!GetCurrentContext().GetStyleSettings(style).IsLabelVisible() || detector == null || sample.Speed <= 0.0 || sample.Density <= 0.0)
        {
            return;
        }
        // The text is the SCID and the port number joined by a looked-up separator.
        var text = detector.SCID.ToString() + RuntimeGuard.Lookup(1924544803) + detector.PortNumber.ToString();
        AddKeyedLabel(visual, text, style, sample, false);
    }

    internal void AddLaneListLabel(LegendItem style, DrawingVisual visual, global::LaneSegment laneSegment, TrafficSample sample)
    {
        if (!GetCurrentContext().GetStyleSettings(style).IsLabelVisible() || laneSegment == null)
        {
            return;
        }
        // Counts are sorted by key, formatted, de-duplicated and stripped of blank entries before
        // being joined. This lane-list label is the only one drawn on a background.
        var text = string.Join(RuntimeGuard.Lookup(1924565857), laneSegment.GetVehicleClassCounts().OrderBy(pair => pair.Key).Select(FormatLaneValue).Distinct().Where(value => !string.IsNullOrWhiteSpace(value)));
        AddKeyedLabel(visual, text, style, sample, true);
    }

    internal void AddNamedObjectLabel(LegendItem style, DrawingVisual visual, LaneRecord record, TrafficSample sample)
    {
        if (!GetCurrentContext().GetStyleSettings(style).IsLabelVisible() || record == null)
        {
            return;
        }
        AddKeyedLabel(visual, record.ID.ToString(), style, sample, false);
    }

    private void AddKeyedLabel(DrawingVisual visual, string text, LegendItem style, TrafficSample sample, bool withBackground)
    {
        AddFittedLabel(visual, text, style.Key, style.GetLineColor(), GetCurrentContext().GetStyleSettings(style).LabelColor, sample.Position, sample.Link, sample.Distance, sample.Speed, sample.Density, withBackground);
    }

    /// <summary>
    /// Shrinks the text so that, with padding, it fits 90% of the element length and 85% of its
    /// width, and never enlarges it. For example, a base size of 1.0 gives padding 0.1; 4.0×1.2
    /// text in a 3×2 element gives min(2.7/4.2, 1.7/1.4) ≈ 0.643.
    /// </summary>
    private void AddFittedLabel(DrawingVisual parentVisual, string text, string styleKey, Color objectColor, Color labelColor, Point position, LinkModel link, double distance, double length, double width, bool withBackground)
    {
        if (string.IsNullOrEmpty(text) || link == null || length <= 0.0 || width <= 0.0)
        {
            return;
        }
        var solidColorBrush = ResolveLabelBrush(styleKey, objectColor, labelColor, withBackground);
        // The base font size is clamped to at least 0.1.
        var baseFontSize = Math.Max(GetCurrentContext().NetworkObjectLabelFontSize, 0.1);
        var textSize = MeasureText(text, baseFontSize, solidColorBrush, TextAlignment.Center);
        var padding = baseFontSize * 0.1;
        var availableLength = length * 0.9;
        var availableWidth = width * 0.85;
        var scale = Math.Min(1.0, Math.Min(availableLength / (textSize.Item1 + padding * 2.0), availableWidth / (textSize.Item2 + padding * 2.0)));
        var fontSize = baseFontSize * scale;
        if (!(fontSize <= 0.0))
        {
            var labelVisual = DrawingHelper.CreateFormattedText(text, position, CreateTextFormat(fontSize, solidColorBrush, TextAlignment.Center, Math.Max(fontSize * 0.1, 0.02)));
            if (withBackground)
            {
                var scaledTextSize = MeasureText(text, fontSize, solidColorBrush, TextAlignment.Center);
                // The background margin is the smaller of 12% of the font size and 3% of the
                // element's smaller side, so the rounded box stays inside small elements.
                var margin = Math.Min(fontSize * 0.12, Math.Min(length, width) * 0.03);
                labelVisual = WrapInRoundedBackground(labelVisual, solidColorBrush, new Rect(position.X - scaledTextSize.Item1 / 2.0 - margin, position.Y - scaledTextSize.Item2 / 2.0 - margin, scaledTextSize.Item1 + margin * 2.0, scaledTextSize.Item2 + margin * 2.0), margin);
            }
            // The label is turned to the link direction at the label's own distance.
            AttachVisual(parentVisual, labelVisual, position, link.GetVectorAtDistance(distance));
        }
    }

    //If the label color is not customized, the default color (white) will be used.
    private SolidColorBrush ResolveLabelBrush(string styleKey, Color objectColor, Color labelColor, bool withBackground)
    {
        // The object colour is resolved first, because the label brush is derived from it.
        var color = GetCurrentContext().GetObjectColor(styleKey, objectColor);
        var solidColorBrush = GetCurrentContext().GetLabelBrush(styleKey, color, labelColor);
        if (withBackground && !GetCurrentContext().IsCustomLabelColorType(styleKey))
        {
            solidColorBrush = Brushes.White;
        }
        return solidColorBrush;
    }

    /// <summary>
    /// Builds a text style whose outline uses a brush that contrasts with the text brush, keeping
    /// the label readable on any fill.
    /// </summary>
    internal static TextLabelStyle CreateTextFormat(double fontSize, SolidColorBrush brush, TextAlignment alignment, double lineSpacing)
    {
        var scaleRatio = new TextLabelStyle(fontSize, brush);
        scaleRatio.SetTextAlignment(alignment);
        scaleRatio.SetOutlineBrush(ContrastingBrush(brush));
        scaleRatio.SetLineSpacing(lineSpacing);
        return scaleRatio;
    }

}
