/*
 * Draws lane-level visuals for link connectors with WPF geometry. These include labels sized to
 * fit a lane, lanes filled or stroked in speed colours, lane outlines, and pavement markings
 * (arrows, diamonds, zebra crossings). The label methods measure the text, scale or offset it
 * against the lane width and path length, then rotate it to the link direction. Speed drawing runs
 * only when the LinkColorMode setting is "Speed", the link is displayed, it has speed results and
 * it has no project colour. Speed segments are cut out of edge or marking polylines using
 * cumulative centerline distances. Pavement markings become frozen DrawingVisuals, each tagged
 * with its LaneSegment and added to MainVisual.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;

namespace VHelper;

public partial class VISSIMVisualBuilder
{
    /// <summary>
    /// Fits text inside a lane. Text height is limited to 72% of the lane width and text length to
    /// 85% of the path length, and the scale is capped at 1, so text only ever shrinks. If
    /// allowShift is set and the length limit is tighter than the height limit, the height scale is
    /// kept and the label is moved a quarter lane sideways.
    /// </summary>
    private void DrawLinkLabel(DrawingVisual parent, string text, Point anchor, Vector direction, LinkConnector link, ConnectorSide side, int pathIndex, int lane, bool allowShift, double fontSize, Brush foreground, Brush outline, double maxOutlineWidth)
    {
        if (parent == null || link == null || string.IsNullOrEmpty(text) || fontSize <= 0.0)
        {
            return;
        }

        // allowShift doubles as limitWidth. For lane 0 or an out-of-range lane, the total width is
        // therefore capped by the label width limit only when shifting is allowed.
        double laneWidth = GetLaneWidth(link, lane, allowShift);
        double pathLength = GetPathLength(link, side, pathIndex);
        if (laneWidth <= 0.0 || pathLength <= 0.0)
        {
            return;
        }

        Tuple<double, double> textSize = VisualFactory.MeasureTextString(text, fontSize, foreground, TextAlignment.Center, pixelsPerDip);
        if (textSize.Item1 <= 0.0 || textSize.Item2 <= 0.0)
        {
            return;
        }

        // Example: laneWidth 3.5, text 40 wide and 10 high, pathLength 5. heightScale = 0.252 and
        // lengthScale = 0.10625. With allowShift the label is shifted and keeps 0.252; without it,
        // finalScale is 0.10625.
        var heightScale = laneWidth * 0.72 / textSize.Item2;
        var lengthScale = pathLength * 0.85 / textSize.Item1;
        double scale = Math.Min(1.0, heightScale);
        var shiftLabel = allowShift && lengthScale < scale;
        double finalScale = (shiftLabel ? scale : Math.Min(scale, lengthScale));
        double scaledFontSize = fontSize * finalScale;
        // A font this small would be unreadable, so nothing is drawn.
        if (scaledFontSize <= 0.1)
        {
            return;
        }

        Point point = anchor;
        if (shiftLabel)
        {
            // A positive lane means laneWidth is already one lane. Otherwise the total is split
            // evenly across the lanes, and a link with zero lanes keeps the whole width.
            var singleLaneWidth = ((lane > 0) ? laneWidth : ((link.NumofLanes > 0) ? (laneWidth / (double)link.NumofLanes) : laneWidth));
            point = GeometryHelper.OffsetNormal(anchor, direction, singleLaneWidth * 0.25);
        }

        // The outline is 8% of the scaled font size, never below 0.02 and never above
        // maxOutlineWidth. Example: font 2 gives 0.16.
        double outlineWidth = Math.Min(maxOutlineWidth, Math.Max(scaledFontSize * 0.08, 0.02));
        DrawingVisual labelVisual = VisualFactory.CreateTextVisual(text, point, scaledFontSize, foreground, TextAlignment.Center, false, false, 0, outline, outlineWidth);
        VisualFactory.RotateToDirection(labelVisual, point, direction);
        parent.Children.Add(labelVisual);
    }

    /// <summary>
    /// Puts an unscaled label just outside the link, past half the total width, plus a gap of 12%
    /// of one lane, plus half the text height, so the text clears the edge. Example: total 7, 2
    /// lanes, text height 1 gives an offset of 3.5 + 0.42 + 0.5 = 4.42.
    /// </summary>
    private void DrawLaneLabel(DrawingVisual parent, string text, Point anchor, Vector direction, LinkConnector link, bool limitWidth, double fontSize, Brush foreground, Brush outline, double outlineWidth)
    {
        if (parent == null || link == null || string.IsNullOrEmpty(text) || fontSize <= 0.0)
        {
            return;
        }

        Tuple<double, double> textSize = VisualFactory.MeasureTextString(text, fontSize, foreground, TextAlignment.Center, pixelsPerDip);
        var totalWidth = GetLaneWidth(link, 0, limitWidth);
        var singleLaneWidth = ((link.NumofLanes > 0) ? (totalWidth / (double)link.NumofLanes) : totalWidth);
        if (totalWidth <= 0.0 || singleLaneWidth <= 0.0)
        {
            return;
        }

        double gap = singleLaneWidth * 0.12;
        double offset = totalWidth / 2.0 + gap + textSize.Item2 / 2.0;
        // The side of the link depends on the left-hand traffic flag: the normal side for
        // left-hand traffic, the opposite side otherwise.
        Point point = ((!helperFile.IsUKLeftHand) ? GeometryHelper.OffsetNormalOpposite(anchor, direction, offset) : GeometryHelper.OffsetNormal(anchor, direction, offset));
        DrawingVisual labelVisual = VisualFactory.CreateTextVisual(text, point, fontSize, foreground, TextAlignment.Center, false, false, 0, outline, outlineWidth);
        VisualFactory.RotateToDirection(labelVisual, point, direction);
        parent.Children.Add(labelVisual);
    }

    /// <summary>
    /// Returns the centre of a 1-based lane, offset across the link from the centerline point. An
    /// out-of-range lane returns the centre unchanged.
    /// </summary>
    private static Point OffsetPointAcrossLanes(LinkConnector link, Point center, Vector direction, int lane)
    {
        var laneIndex = lane - 1;
        if (laneIndex < 0 || laneIndex >= link.GetLaneWidths().Count)
        {
            return center;
        }

        // Starts at one edge (minus half the total width), adds every earlier lane, then half of
        // this lane. Example: widths [3,4], lane 2 gives -3.5 + 3 + 2 = 1.5.
        double offset = (0.0 - link.GetTotalWidth()) / 2f;
        for (var index = 0; index < laneIndex; index++)
        {
            offset += (double)link.GetLaneWidths()[index];
        }

        offset += (double)link.GetLaneWidths()[laneIndex] / 2.0;
        return GeometryHelper.OffsetNormal(center, direction, offset);
    }

    /// <summary>
    /// A lane from 1 to the lane count returns that single lane's width. Lane 0 or an out-of-range
    /// lane returns the whole link width, optionally capped by the label width limit.
    /// </summary>
    private static double GetLaneWidth(LinkConnector link, int lane, bool limitWidth)
    {
        if (lane > 0 && lane <= link.GetLaneWidths().Count)
        {
            return link.GetLaneWidths()[lane - 1];
        }

        double width = link.GetTotalWidth();
        if (limitWidth && link.GetLabelWidthLimit() > 0.0)
        {
            width = Math.Min(width, link.GetLabelWidthLimit());
        }

        return width;
    }

    /// <summary>
    /// Chooses the indexed horizontal or vertical path and falls back to the center line for any
    /// other side or an invalid index. Fewer than two points give 0, which makes DrawLinkLabel draw
    /// nothing.
    /// </summary>
    private static double GetPathLength(LinkConnector link, ConnectorSide side, int index)
    {
        List<Point> points = null;
        if (side == ConnectorSide.HORIZONTAL && index >= 0 && index < link.GetHorizontalPaths().Count)
        {
            points = link.GetHorizontalPaths()[index].Values.ToList();
        }
        else if (side == ConnectorSide.VERTICAL && index >= 0 && index < link.GetVerticalPaths().Count)
        {
            points = link.GetVerticalPaths()[index].Values.ToList();
        }
        else
        {
            points = link.GetCenterLine();
        }

        return (points != null && points.Count > 1) ? GeometryHelper.PolylineLength(points) : 0.0;
    }

    /// <summary>
    /// force wins over suppress, and suppress wins over the default. (true, x, false) gives true
    /// only when suppress is false, and any call with force set gives true.
    /// </summary>
    internal static bool ResolveOverride(bool defaultValue, bool suppress, bool force)
    {
        return (force ? true : ((!suppress) ? defaultValue : false));
    }

    /// <summary>
    /// Fills each lane's strip between its two edges, once per speed segment, using the brush of
    /// that segment's speed pen.
    /// </summary>
    private void DrawSpeedColoredLanes(DrawingContext context, LinkConnector link)
    {
        if (Properties.Settings.Default.LinkColorMode != "Speed" || !link.IsDisplayed() || !link.HasSpeedResults() || link.GetCenterLine().Count < 2 || HasProjectColor(link.ID))
        {
            return;
        }

        // Cumulative distance along the centerline, with distances[0] = 0. Example: points (0,0),
        // (3,4), (3,10) give 0, 5, 11. Lane edges are clipped against these centerline distances,
        // not their own lengths.
        var distances = new double[link.GetCenterLine().Count];
        for (var i = 1; i < distances.Length; i++)
        {
            distances[i] = distances[i - 1] + GeometryHelper.Distance(link.GetCenterLine()[i - 1], link.GetCenterLine()[i]);
        }

        for (var lane = 0; lane < link.NumofLanes; lane++)
        {
            // Speed segments are keyed by 1-based lane number, and lanes here are counted from 0.
            if (!link.GetLaneSpeedSegments().TryGetValue(lane + 1, out var segments))
            {
                continue;
            }

            // The first lane is bounded by the left edge and the last by the right edge. Boundary
            // i lies between 0-based lanes i and i+1.
            List<Point> leftEdge = ((lane == 0) ? link.GetLeftEdge() : link.GetLaneBoundaries()[lane - 1]);
            List<Point> rightEdge = ((lane == link.NumofLanes - 1) ? link.GetRightEdge() : link.GetLaneBoundaries()[lane]);
            if (leftEdge.Count < 2 || rightEdge.Count < 2)
            {
                continue;
            }

            foreach (SpeedSegment segment in segments)
            {
                // Missing or non-positive speeds leave the strip unpainted.
                if (double.IsNaN(segment.Speed) || segment.Speed <= 0.0)
                {
                    continue;
                }

                // GetLength() is used as the segment's end distance, as it is in
                // BuildSpeedIntervals.
                List<Point> leftPart = ClipPolylineToRange(leftEdge, distances, segment.StartDistance, segment.GetLength());
                List<Point> rightPart = ClipPolylineToRange(rightEdge, distances, segment.StartDistance, segment.GetLength());
                if (leftPart.Count < 2 || rightPart.Count < 2)
                {
                    continue;
                }

                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    // The left edge is traced forward and the right edge backward, so the figure
                    // closes into one ring around the strip.
                    streamGeometryContext.BeginFigure(leftPart[0], isFilled: true, isClosed: true);
                    for (var k = 1; k < leftPart.Count; k++)
                    {
                        streamGeometryContext.LineTo(leftPart[k], isStroked: true, isSmoothJoin: true);
                    }

                    for (var k = rightPart.Count - 1; k >= 0; k--)
                    {
                        streamGeometryContext.LineTo(rightPart[k], isStroked: true, isSmoothJoin: true);
                    }
                }

                streamGeometry.Freeze();
                Pen pen = BrushFactory.GetSpeedPen(segment.Speed, Properties.Settings.Default.UseContinuousSpeedColorGradient);
                context.DrawGeometry(pen.Brush, null, streamGeometry);
            }
        }
    }

    /// <summary>
    /// Strokes a marking polyline in speed colours. REGULAR markings are never coloured. CONNECTOR
    /// markings use intervals merged across all lanes, and other styles use the 1-based lane's own
    /// segments.
    /// </summary>
    private void DrawLinkSpeedSegments(DrawingContext context, LinkConnector link, List<Point> points, int lane, LaneMarkingStyle style)
    {
        if (style == LaneMarkingStyle.REGULAR || Properties.Settings.Default.LinkColorMode != "Speed" || !link.IsDisplayed() || !link.HasSpeedResults() || HasProjectColor(link.ID) || points.Count < 2)
        {
            return;
        }

        List<SpeedSegment> segments;
        if (style == LaneMarkingStyle.CONNECTOR)
        {
            segments = BuildSpeedIntervals(link);
        }
        else
        {
            if (lane <= 0 || !link.GetLaneSpeedSegments().TryGetValue(lane, out segments))
            {
                return;
            }
        }

        var distances = new double[link.GetCenterLine().Count];
        for (var k = 1; k < distances.Length; k++)
        {
            distances[k] = distances[k - 1] + GeometryHelper.Distance(link.GetCenterLine()[k - 1], link.GetCenterLine()[k]);
        }

        foreach (SpeedSegment segment in segments)
        {
            if (double.IsNaN(segment.Speed) || segment.Speed <= 0.0)
            {
                continue;
            }

            List<Point> clipped = ClipPolylineToRange(points, distances, segment.StartDistance, segment.GetLength());
            if (clipped.Count < 2)
            {
                continue;
            }

            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                streamGeometryContext.BeginFigure(clipped[0], isFilled: false, isClosed: false);
                for (var l = 1; l < clipped.Count; l++)
                {
                    streamGeometryContext.LineTo(clipped[l], isStroked: true, isSmoothJoin: true);
                }

                // An arrow tip is added only to a segment ending at the link length (within 1e-6)
                // when ShowDirectionArrows allows it. The tip points along the last clipped piece
                // and is sized by the clipped length.
                var drawArrow = Math.Abs(segment.GetLength() - link.Length) < 1E-06 && ShowDirectionArrows(link, lane);
                if (drawArrow)
                {
                    VisualFactory.AppendScaledArrowTip(streamGeometryContext, clipped.Last(), clipped.Last() - clipped[clipped.Count - 2], GeometryHelper.PolylineLength(clipped));
                }
            }

            streamGeometry.Freeze();
            Pen pen = BrushFactory.GetSpeedPen(segment.Speed, Properties.Settings.Default.UseContinuousSpeedColorGradient);
            context.DrawGeometry(null, pen, streamGeometry);
        }
    }

    /// <summary>
    /// Splits the link at every segment start and end from all lanes, plus 0 and Length. The
    /// SortedSet orders the breakpoints and removes duplicates. Each interval takes the slowest
    /// lane speed found at its midpoint.
    /// </summary>
    internal static List<SpeedSegment> BuildSpeedIntervals(LinkConnector link)
    {
        var breakpoints = new SortedSet<double>
        {
            0.0,
            link.Length
        };
        foreach (List<SpeedSegment> laneSegments in link.GetLaneSpeedSegments().Values)
        {
            foreach (SpeedSegment item in laneSegments)
            {
                breakpoints.Add(item.StartDistance);
                breakpoints.Add(item.GetLength());
            }
        }

        var distances = breakpoints.ToArray();
        var intervals = new List<SpeedSegment>();
        // Example: lane 1 has [0,50] at 40 and [50,100] at 60, lane 2 has [0,100] at 50. This
        // gives [0,50] at 40 and [50,100] at 50.
        for (var i = 0; i < distances.Length - 1; i++)
        {
            var midpoint = (distances[i] + distances[i + 1]) / 2.0;
            var laneSpeeds = new List<double>();
            for (var lane = 1; lane <= link.NumofLanes; lane++)
            {
                // The bounds are inclusive and the first matching segment wins. A lane with no
                // entry contributes NaN.
                var segment = ((!link.GetLaneSpeedSegments().TryGetValue(lane, out var segments)) ? null : segments.FirstOrDefault(s => s.StartDistance <= midpoint && midpoint <= s.GetLength()));
                laneSpeeds.Add(segment?.Speed ?? double.NaN);
            }

            // Any uncovered lane, or a link with zero lanes, makes the interval NaN, which the
            // drawing methods skip.
            var speed = ((laneSpeeds.Count <= 0 || !laneSpeeds.All(v => !double.IsNaN(v))) ? double.NaN : laneSpeeds.Min());
            intervals.Add(new SpeedSegment(distances[i], distances[i + 1], speed));
        }

        return intervals;
    }

    /// <summary>
    /// True only when custom colours are allowed, the main window is a MainWindow2 and its project
    /// colours contain this id. Speed colouring steps aside in that case.
    /// </summary>
    private static bool HasProjectColor(long id)
    {
        var customColorsDisabled = !Properties.Settings.Default.AllowCustomLinkConnectorColors;
        bool result;
        if (customColorsDisabled)
        {
            result = false;
        }
        else
        {
            var mainWindow = Application.Current.MainWindow as MainWindow2;
            result = mainWindow != null && mainWindow.VHelperFile.ProjectColors.ContainsKey(id);
        }

        return result;
    }


    /// <summary>
    /// distances is read from index offset onward, aligned with points. The first segment with
    /// positive length whose end reaches the distance is interpolated. Zero-length segments are
    /// passed over, which avoids dividing by zero. Example: 0, 5, 11 with distance 8 gives segment
    /// 1 at t = 0.5. Distances past the end return the last point.
    /// </summary>
    private static Point InterpolatePointAt(List<Point> points, double[] distances, int offset, double distance)
    {
        for (var j = 0; j < points.Count - 1; j++)
        {
            var segmentStart = distances[offset + j];
            var segmentEnd = distances[offset + j + 1];
            var inSegment = distance <= segmentEnd && segmentEnd > segmentStart;
            if (inSegment)
            {
                return GeometryHelper.Interpolate(points[j], points[j + 1], (distance - segmentStart) / (segmentEnd - segmentStart));
            }
        }

        return points[points.Count - 1];
    }

    private static void DrawClippedOutline(DrawingContext context, Geometry geometry, DisplayStyle style)
    {
        // Runs only in "Class" colour mode, for a visible style whose fill colour name matches the
        // looked-up table string, ignoring case.
        var skip = Properties.Settings.Default.LinkColorMode != "Class" || !style.IsVisible || !string.Equals(style.GetFillColorName(), StringTable.Lookup(114297876), StringComparison.OrdinalIgnoreCase);
        if (!skip)
        {
            var drawBorder = BrushFactory.CreatePen(style.GetOutlineColor(), Properties.Settings.Default.BaseDrawingLineWidth);
            // The clip cuts away the stroke's outer half, so the border sits inside the shape. The
            // Pop restores the clip for later drawing.
            context.PushClip(geometry);
            context.DrawGeometry(null, drawBorder, geometry);
            context.Pop();
        }
    }

    /// <summary>
    /// Lane is 0-based here, unlike the 1-based lanes used elsewhere. The polygon runs forward
    /// along the lane's left side and back along its right side. Each side used needs at least one
    /// point.
    /// </summary>
    internal void DrawLaneOutline(DrawingContext context, LinkConnector link, int lane, Pen pen, DisplayStyle style)
    {
        StreamGeometry streamGeometry = new StreamGeometry();
        using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
        {
            if (lane == 0)
            {
                streamGeometryContext.BeginFigure(link.GetLeftEdge()[0], isFilled: true, isClosed: true);
                for (var l = 1; l < link.GetLeftEdge().Count; l++)
                {
                    streamGeometryContext.LineTo(link.GetLeftEdge()[l], isStroked: true, isSmoothJoin: true);
                }
            }
            else
            {
                streamGeometryContext.BeginFigure(link.GetLaneBoundaries()[lane - 1][0], isFilled: true, isClosed: true);
                for (var m = 1; m < link.GetLaneBoundaries()[lane - 1].Count; m++)
                {
                    streamGeometryContext.LineTo(link.GetLaneBoundaries()[lane - 1][m], isStroked: true, isSmoothJoin: true);
                }
            }

            if (lane == link.NumofLanes - 1)
            {
                for (var k = link.GetRightEdge().Count - 1; k >= 0; k--)
                {
                    streamGeometryContext.LineTo(link.GetRightEdge()[k], isStroked: true, isSmoothJoin: true);
                }
            }
            else
            {
                for (var k = link.GetLaneBoundaries()[lane].Count - 1; k >= 0; k--)
                {
                    streamGeometryContext.LineTo(link.GetLaneBoundaries()[lane][k], isStroked: true, isSmoothJoin: true);
                }
            }

            streamGeometryContext.Close();
        }

        streamGeometry.Freeze();
        var noPen = pen == null;
        if (noPen)
        {
            pen = BrushFactory.DefaultLanePen;
        }

        // Only the pen's brush fills the lane, and no stroke is drawn. A null pen falls back to
        // the default lane pen.
        context.DrawGeometry(pen.Brush, null, streamGeometry);
        var hasStyle = style != null;
        if (hasStyle)
        {
            DrawClippedOutline(context, streamGeometry, style);
        }
    }






    /// <summary>
    /// LaneID is 1-based, while GetLanePoint takes a 0-based lane index. Modes other than the three
    /// listed draw nothing.
    /// </summary>
    public void BuildPavementDV_Link(LinkConnector linkConnector, LaneSegment pavementMarking)
    {
        var laneID = pavementMarking.LaneID;
        var position = pavementMarking.Position;
        var pt = linkConnector.GetLanePoint(position, laneID - 1);
        var vec = linkConnector.GetDirectionAt(position);
        switch (pavementMarking.Mode())
        {
            case PavementMarkingType.ARROW:
                BuildArrowDV(pt, vec, pavementMarking.Code(), pavementMarking);
                break;
            case PavementMarkingType.DIAMONDLANE:
                BuildDiamondDV(pt, vec, pavementMarking);
                break;
            case PavementMarkingType.ZEBRACROSSING:
                BuildZebraCrossingDV(linkConnector, laneID, pavementMarking);
                break;
        }
    }

    /// <summary>
    /// Steps back one unit at a time from the marking's end, drawing a stripe 0.25 long ending at
    /// each step. The start position itself is excluded. Example: Position 10, Length 3 gives
    /// stripes ending at 13, 12 and 11. A zero or negative length draws none.
    /// </summary>
    public void BuildZebraCrossingDV(LinkConnector linkConnector, int lane, LaneSegment pavementMarking)
    {
        var position = pavementMarking.Position + pavementMarking.Length;
        while (position > pavementMarking.Position)
        {
            BuildNetworkObjectPolygonDVLink(linkConnector, pavementMarking, 0.25, position, lane, ObjectType.BICYCLECROSSING);
            position--;
        }
    }

    /// <summary>
    /// Draws a closed four-point outline. It goes 1.8 units along the direction turned -15°, turns
    /// +30° for another 1.8, then turns +150° for a final 1.8 before returning to pt1.
    /// </summary>
    public void BuildDiamondDV(Point pt1, Vector vec1, LaneSegment pavementMarking)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var streamGeometry = new StreamGeometry();
        var streamGeometryContext = streamGeometry.Open();
        var vector = GeometryHelper.RotateVector(vec1, -15.0);
        var point = GeometryHelper.MovePoint(pt1, vector, 1.8);
        var vector2 = GeometryHelper.RotateVector(vector, 30.0);
        var point2 = GeometryHelper.MovePoint(point, vector2, 1.8);
        var vector3 = GeometryHelper.RotateVector(vector2, 150.0);
        var point3 = GeometryHelper.MovePoint(point2, vector3, 1.8);
        streamGeometryContext.BeginFigure(pt1, isFilled: false, isClosed: true);
        streamGeometryContext.LineTo(point, isStroked: true, isSmoothJoin: true);
        streamGeometryContext.LineTo(point2, isStroked: true, isSmoothJoin: true);
        streamGeometryContext.LineTo(point3, isStroked: true, isSmoothJoin: true);
        streamGeometryContext.LineTo(pt1, isStroked: true, isSmoothJoin: true);
        streamGeometryContext.Close();
        streamGeometry.Freeze();
        drawingContext.DrawGeometry(BrushFactory.PavementMarkingPen.Brush, BrushFactory.PavementMarkingPen, streamGeometry);
        drawingContext.Close();
        drawingVisual.Drawing.Freeze();
        // Stores the marking on the visual so the visual can be matched back to its LaneSegment.
        drawingVisual.SetValue(FrameworkElement.TagProperty, pavementMarking);
        MainVisual.Children.Add(drawingVisual);
    }

    /// <summary>
    /// Draws a 3.5-unit shaft, then one head per "_"-separated token. Each head is a 1.5-unit
    /// stroke, turned -60° for Left, +60° for Right and 0° for Straight, with a 0.6 tip.
    /// Unrecognised tokens are drawn like Straight.
    /// </summary>
    public void BuildArrowDV(Point ptFirst, Vector vecFirst, string arrowDirections, LaneSegment pavementMarking)
    {
        var drawingVisual = new DrawingVisual();
        var drawingContext = drawingVisual.RenderOpen();
        var streamGeometry = new StreamGeometry();
        var streamGeometryContext = streamGeometry.Open();
        streamGeometryContext.BeginFigure(ptFirst, isFilled: false, isClosed: false);
        var point = GeometryHelper.MovePoint(ptFirst, vecFirst, 3.5);
        streamGeometryContext.LineTo(point, isStroked: true, isSmoothJoin: true);
        foreach (var direction in arrowDirections.Split(new string[1] { "_" }, StringSplitOptions.RemoveEmptyEntries))
        {
            var degreesRotation = 0.0;
            // Each head starts at the shaft tip unless changed below. Example: "Left_Straight"
            // draws Straight at 3.5 and Left at 2.0.
            point = GeometryHelper.MovePoint(ptFirst, vecFirst, 3.5);
            switch (direction)
            {
                case "Left":
                    degreesRotation = -60.0;
                    // When Straight is also present, turn heads branch off 2.0 along the shaft
                    // instead of at its tip.
                    if (arrowDirections.Contains("Straight"))
                    {
                        point = GeometryHelper.MovePoint(ptFirst, vecFirst, 2.0);
                    }

                    break;
                case "Right":
                    degreesRotation = 60.0;
                    if (arrowDirections.Contains("Straight"))
                    {
                        point = GeometryHelper.MovePoint(ptFirst, vecFirst, 2.0);
                    }

                    break;
                case "Straight":
                    degreesRotation = 0.0;
                    break;
            }

            streamGeometryContext.BeginFigure(point, isFilled: false, isClosed: false);
            var vector = GeometryHelper.RotateVector(vecFirst, degreesRotation);
            var point2 = GeometryHelper.MovePoint(point, vector, 1.5);
            streamGeometryContext.LineTo(point2, isStroked: true, isSmoothJoin: true);
            VisualFactory.AppendArrowTip(streamGeometryContext, point2, vector, true, 0.6);
        }

        streamGeometryContext.Close();
        streamGeometry.Freeze();
        drawingContext.DrawGeometry(BrushFactory.PavementMarkingPen.Brush, BrushFactory.PavementMarkingPen, streamGeometry);
        drawingContext.Close();
        drawingVisual.Drawing.Freeze();
        drawingVisual.SetValue(FrameworkElement.TagProperty, pavementMarking);
        MainVisual.Children.Add(drawingVisual);
    }

    /// <summary>
    /// Forwards to AddNetworkObjectPolygon, always drawing into MainVisual with false as the final
    /// argument.
    /// </summary>
    public void BuildNetworkObjectPolygonDVLink(LinkConnector linkConnector, object element, double length, double endPosition, int lane, ObjectType vissimType, ConflictDisplayType conflictDisplayType = ConflictDisplayType.Circle)
    {
        AddNetworkObjectPolygon(linkConnector, element, length, endPosition, lane, vissimType, conflictDisplayType, MainVisual, false);
    }
}
