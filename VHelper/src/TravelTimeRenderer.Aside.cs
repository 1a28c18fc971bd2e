using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

// Moved aside unchanged (RenderAll's body, under the stand-in RenderAllMovedAside): RenderAll draws first through CorridorDiagram.Render(), which stands
// nowhere; the label methods call DisplaySettings getters (GetCanvasLength, GetTravelDirection,
// GetExitTextSize, GetLaneWidth), VHelperFile.TTFreeFlowSpeed, SignalPens.TravelTimePen,
// NetworkHelpers.CalculateOverheadExitSignTotalHeight and LabelState.DrawTargetLabel/DrawOriginLabel,
// none of which stands under these names.
public sealed partial class TravelTimeRenderer
{
    partial void RenderAllMovedAside()
    {
        // The corridor diagram is rendered before the labels, so the travel-time drawings are
        // added on top of it.
        new CorridorDiagram(networkCanvas).Render();
        RenderTravelTimeLabels();
    }

    /// <summary>
    /// Render the travel time labels
    /// </summary>
    private void RenderTravelTimeLabels()
    {
        double canvasLength = renderSettings.GetCanvasLength();
        // The path length is taken as the end position of the last freeway segment, so there must
        // be at least one segment.
        double networkLength = vissimNetwork.FreewaySegments[vissimNetwork.FreewaySegments.Count - 1].EndPosition;
        TravelDirection pathDir = renderSettings.GetTravelDirection();
        double maxSpacingBetweenLanes = renderSettings.GetConflictShapeSizeA();

        // Extract some useful information from the network
        List<double?> travelTimes = vissimNetwork.GetTravelTimesAlongPath(vhelperFile.TTStartTime);
        // Each section N is indexed at N and N+1 below, so this list must hold one more entry than
        // Sorted_TTM_alongPath.
        List<double> cumulativeTravelTimes = VISSIMVisualBuilder.ComputeCumulativeSums(travelTimes);
        double lastTravelTime = cumulativeTravelTimes[cumulativeTravelTimes.Count - 1];

        // The negated comparison also stops on NaN, so nothing is drawn when the total is zero,
        // negative or not a number.
        if (!(lastTravelTime > 0)) { return; }

        // Some global parameters for rendering
        string direction = vhelperFile.GetSelectedGeneralPurposePathSequence();
        // Uses whichever is larger, the path's maximum lane count or the network-wide maximum, so
        // the plot clears the widest road drawn.
        int numPathLanes = Math.Max(NetworkHelpers.GetMaxLaneCount(vissimNetwork, direction), vissimNetwork.SegmentMaxNumLanes);

        double topMargin = 0.0;

        if (renderSettings.ShowExitSign)
        {
            (double exitTextHeight, double exitTextTotalheight) = NetworkHelpers.CalculateOverheadExitSignTotalHeight(vissimNetwork, vissimNetwork.FreewaySegments.Count, TextFormatting.PrimaryTypeface, (double)renderSettings.GetExitTextSize(), renderStyles.GetBlackPen().Brush, networkCanvas.GetScale());
            // Exit signs only push the plot down when the direction is right-positive. Horizontal
            // layouts reserve the full sign height, and vertical layouts reserve only the text
            // height.
            bool plotAbove = pathDir.IsRightPositive();
            if(plotAbove)
            {
                topMargin = pathDir.IsHorizontal() ? exitTextTotalheight : exitTextHeight;
            }
        }

        // For plotting
        double baseHeight = renderSettings.GetLaneWidth() * (numPathLanes + 1) + topMargin + 10.0;
        bool keepLeft = !pathDir.IsRightPositive();
        if(keepLeft)
        {
            baseHeight *= 1.5;
        }
        // n indexes both travelTimes and cumulativeTravelTimes and must advance in step with the
        // sorted measurements.
        int n = 0;

        foreach (TravelTimeMeasurement ttm in vissimNetwork.Sorted_TTM_alongPath)
        {
            double x1 = pathDir.Interpolate(ttm.CumulativeStartLinkPos, networkLength, canvasLength);
            double x2 = pathDir.Interpolate(ttm.CumulativeEndLinkPos, networkLength, canvasLength); ;

            // Both heights scale the cumulative times against the total, between 0 and
            // maxSpacingBetweenLanes, so the last point reaches the full spacing.
            double height1 = RoadGeometry.InterpolateClamped(cumulativeTravelTimes[n], 0.0, lastTravelTime, 0.0, maxSpacingBetweenLanes, false);
            double height2 = RoadGeometry.InterpolateClamped(cumulativeTravelTimes[n + 1], 0.0, lastTravelTime, 0.0, maxSpacingBetweenLanes, false);

            Point origin = pathDir.ToPoint(x1, baseHeight + height1);
            Point origin_end = pathDir.ToPoint(x2, baseHeight + height2);

            // plot the travel time reference label.
            if (n == 0)
            {
                PlotTTReferenceLabel(origin, baseHeight, canvasLength, networkLength, maxSpacingBetweenLanes, lastTravelTime, pathDir, vissimNetwork.ProjectSettings.TTFreeFlowSpeed);

                // plot the end free-flow speed
                PlotEndFreeflowSpeed(origin, baseHeight, canvasLength, maxSpacingBetweenLanes, pathDir);

            }

            bool hasData = travelTimes[n].HasValue;
            // A start marker is drawn even when the section has no data; only the connecting line
            // and the final end marker depend on data.
            DrawingHelper.AddEllipse(drawingVisual, origin, 5, 5, SignalPens.BlackPen, Brushes.Red, false);

            if (n == vissimNetwork.Sorted_TTM_alongPath.Count - 1 && hasData)
            {
                // plot the last segment if there is data.
                DrawingHelper.AddEllipse(drawingVisual, origin_end, 5, 5, SignalPens.BlackPen, Brushes.Red, false);
            }

            // we have at least one data
            if (hasData)
            {
                DrawingHelper.AddLine(drawingVisual, origin, origin_end, Views.NetworkPalette.RedPen);
            }

            // The quoted word is a literal in the custom format, so 750 seconds becomes 12.5 and
            // renders as "12.5 minutes", or "12.50 minutes" with the two-decimal setting.
            string pattern = "0.0 \"minutes\"";
            bool precisionChosen = renderSettings.LabelTTPrecision == "0.00";
            if (precisionChosen)
            {
                pattern = "0.00 \"minutes\"";
            }
            string labelText = hasData ? ttm.ID.ToString() : ttm.ID.ToString() + " (no data)";
            PlotComponents(cumulativeTravelTimes, n, labelText, baseHeight, height1, height2, x2, canvasLength, networkLength, pattern, pathDir);

            n += 1;
        }

        // plot the travel time label
        RenderTravelTimeExplanationLabel(canvasLength, maxSpacingBetweenLanes, baseHeight, pathDir);
    }

    /// <summary>
    /// Render the text below the travel time label.
    /// </summary>
    private void RenderTravelTimeExplanationLabel(double canvasLength, double maxSpacingBetweenLanes, double baseHeight, TravelDirection pathDir)
    {
        Point pt3;

        // Vertical layouts put the legend beyond the plot along x. Horizontal ones put it 20 past
        // whichever canvas end the direction points to.
        bool included = pathDir.IsHorizontal();
        if (!included)
        {
            pt3 = new Point(baseHeight + maxSpacingBetweenLanes + 20, maxSpacingBetweenLanes / 2);
        }
        else
        {
            pt3 = new Point(pathDir.IsPositive() ? canvasLength + 20 : -20, baseHeight + maxSpacingBetweenLanes / 2);
        }

        // Each legend line is 60 long, with its text starting 5 past the line end and 10 up.
        Point pt4 = RoadGeometry.OffsetPoint(pt3, 60, 0);
        var v = UnitConverter.ToKilometersIfRequested(vissimNetwork.ProjectSettings.TTFreeFlowSpeed, vissimNetwork.SpeedUnit);
        string v_str = string.Format("{0} {1}", v, UnitConverter.SpeedUnitLabel(vissimNetwork.SpeedUnit));
        DrawingHelper.AddLine(drawingVisual, pt3, pt4, SignalPens.TravelTimePen);
        DrawingHelper.AddText(drawingVisual, v_str, RoadGeometry.OffsetPoint(pt4, 5, -10), (double)renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Left);
        // plot
        pt3 = RoadGeometry.OffsetPoint(pt3, 0, 30);
        pt4 = RoadGeometry.OffsetPoint(pt3, 60, 0);
        DrawingHelper.AddLine(drawingVisual, pt3, pt4, Views.NetworkPalette.RedPen);
        DrawingHelper.AddText(drawingVisual, "No-slowdown travel time (minutes)", RoadGeometry.OffsetPoint(pt4, 5, -10), (double)renderSettings.GetSpeedHeatmapDecimals(), Brushes.Black, TextAlignment.Left);
    }

    /// <summary>
    /// Plot the travel time reference point with free-flow speed
    /// </summary>
    private void PlotTTReferenceLabel(Point pt, double baseHeight, double canvasLength, double networkLength, double spacing, double maxTV, TravelDirection pathDir, int freeFlowSpeed)
    {
        var v = UnitConverter.ToKilometersIfRequested(freeFlowSpeed, vissimNetwork.SpeedUnit);
        // The result is placed on the same scale as the cumulative travel times, bounded by maxTV.
        // A line from the first marker to this point at the path's end gives the free-flow
        // reference slope.
        double v1 = UnitConverter.ComputeSpeed(networkLength, v, vissimNetwork.SpeedUnit);
        // The line ends at the canvas end the direction moves toward.
        double xpos = pathDir.IsPositive() ? canvasLength : 0.0;
        double h = RoadGeometry.InterpolateClamped(v1, 0.0, maxTV, 0.0, spacing, false);
        Point pt2 = pathDir.ToPoint(xpos, baseHeight + h);
        DrawingHelper.AddLine(drawingVisual, pt, pt2, SignalPens.TravelTimePen);
    }

    /// <summary>
    /// Plot the final free-flow label.
    /// </summary>
    private void PlotEndFreeflowSpeed(Point pt, double baseHeight, double canvasLength, double maxSpacingBetweenLanes, TravelDirection pathDir)
    {
        // All label parameters are gathered in one object so both label actions read the same
        // anchor, pen, format and offsets.
        LabelState state = new LabelState();
        state.Owner = this;
        state.Anchor = pt;
        state.Placement = pathDir;
        state.Pen = SignalPens.BlackPen;
        state.Format = UnitConverter.LongDistanceLabel(vissimNetwork.LongDistanceUnit);

        // The target sits at the path start (0 for positive directions, canvasLength otherwise),
        // and the origin sits at the far end. Horizontal positive layouts add 40 to the origin to
        // clear the canvas edge.
        double xpos = state.Placement.IsPositive() ? 0.0 : canvasLength;
        double xpos2 = state.Placement.IsPositive() ? (canvasLength + (state.Placement.IsHorizontal() ? 40 : 0)) : 0.0;
        // Horizontal layouts place the target at 1.2 times the spacing without baseHeight.
        // Vertical ones place it at baseHeight plus 1.1 times the spacing.
        state.Target = state.Placement.ToPoint(xpos, state.Placement.IsHorizontal() ? 1.2 * maxSpacingBetweenLanes : baseHeight + 1.1 * maxSpacingBetweenLanes);
        state.Origin = state.Placement.ToPoint(xpos2, baseHeight);

        // The four offsets mirror by heading. Right and Left differ only in the signs of OffsetB
        // and OffsetD, and Up and the default differ in OffsetA and OffsetD.
        switch (state.Placement.GetCode())
        {
            case Heading.Right:
                state.OffsetA = 0.0;
                state.OffsetB = 40.0;
                state.OffsetC = -40.0;
                state.OffsetD = -20.0;
                break;
            case Heading.Left:
                state.OffsetA = 0.0;
                state.OffsetB = -40.0;
                state.OffsetC = -40.0;
                state.OffsetD = 20.0;
                break;
            case Heading.Up:
                state.OffsetA = -40.0;
                state.OffsetB = 0.0;
                state.OffsetC = 0.0;
                state.OffsetD = -20.0;
                break;
            default:
                state.OffsetA = 40.0;
                state.OffsetB = 0.0;
                state.OffsetC = 0.0;
                state.OffsetD = -40.0;
                break;
        }

        Action drawTarget = new Action(state.DrawTargetLabel);
        Action drawOrigin = new Action(state.DrawOriginLabel);
        // The drawing order is swapped by orientation: horizontal layouts draw the origin label
        // first, vertical layouts the target first.
        if (state.Placement.IsHorizontal())
        {
            drawOrigin.Invoke();
            drawTarget.Invoke();
        }
        else
        {
            drawTarget.Invoke();
            drawOrigin.Invoke();
        }
    }
}
