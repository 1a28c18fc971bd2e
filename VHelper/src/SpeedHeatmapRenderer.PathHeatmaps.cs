/*
 * Draws speed heatmaps along a corridor path into the active drawing visual. Each cell is a
 * rectangle for one stretch of road and one time period, coloured by speed, with optional value
 * text, a time label and a closing legend. GeneratePathHeatmap calls UpdateVisual, measures the
 * exit sign into the shared labelWidth and legendHeight fields, and then picks one of three
 * renderers by the runtime render mode. Those renderers read travel-time results, per-DCM speed
 * tables, or link segment evaluations. All three use one layout: distance runs along one axis and
 * time rows along the other, the axes are swapped for NB-S and NB-N, and distance is reversed for
 * EB-S and NB-N. Every cell is its own frozen DrawingVisual child carrying its source record in
 * Tag, and maxRowCount, grown by the renderers, places the legend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CorridorEditor;
using VHelper;
using Point = System.Windows.Point;
using Properties = VHelper.Properties;

/// <summary>
/// Instance fields hold layout measurements written by GeneratePathHeatmap and the renderers and
/// read by later drawing steps, so a renderer called directly sees whatever values the previous
/// call left.
/// </summary>
public sealed class SpeedHeatmapRenderer : IResettable
{
    private readonly NetworkRenderContext _context;
    private readonly IViewController _renderer;
    /// <summary>
    /// Second value from the exit sign measurement. The renderers use it as the label offset when
    /// the orientation is exactly "NB".
    /// </summary>
    private double legendHeight = 0;
    /// <summary>
    /// First value from the exit sign measurement. The renderers use it as the label offset for
    /// "NB-N". It stays 0 until an exit sign has been measured.
    /// </summary>
    private double labelWidth = 0;
    /// <summary>
    /// Largest number of time rows drawn in any single column. Each renderer only raises it, and
    /// the legend position is derived from it.
    /// </summary>
    private int maxRowCount = 0;
    /// <summary>
    /// One shared typeface for every label, value and legend text drawn here.
    /// </summary>
    static Typeface typeface = new Typeface("Arial");
    /// <summary>
    /// These properties query the context on every access, so they always reflect the network,
    /// visual, DPI and file the context currently holds.
    /// </summary>
    private VISSIMNetwork VissimNetwork => _context.GetVissimNetwork();
    private DrawingVisual ActiveDrawingVisual => _context.GetActiveDrawingVisual();
    private double CurrentDpi => _context.GetCurrentDpi();
    private VHelperFile vHelperFile => _context.VHelperFile;
    /// <summary>
    /// Splits the comma list of excluded periods and trims each entry. For example, "900, 1800"
    /// gives "900" and "1800". With no file or no setting, the list holds one empty string, which
    /// matches no start time.
    /// </summary>
    private IEnumerable<string> GetExcludedPeriodsText() => (vHelperFile?.SpeedHeatmapExcludedTimePeriods ?? string.Empty).Split(',').Select(p => p.Trim());

    public SpeedHeatmapRenderer(NetworkRenderContext context, IViewController renderer)
    {
        _context = context;
        _renderer = renderer;
    }

    public void GeneratePathHeatmap()
    {
        // The view is updated before any cells are added to the active visual.
        _renderer.UpdateVisual();

        // The freeway segment count is passed to the exit sign measurement as its lane count.
        int northBoundLanes = VissimNetwork.FreewaySegments.Count;

        // The shared label fields are only refreshed when the exit sign setting is on. Otherwise
        // they keep their earlier values, and the renderers read them only while that same setting
        // is on.
        if (Properties.Settings.Default.ShowExitSign)
        {
            (labelWidth, legendHeight) = PathUtilities.GetExitSignDimensions(VissimNetwork, northBoundLanes,
                typeface, vHelperFile.SpeedHeatmapExitSignFontSize, BrushFactory.palBN.Brush, CurrentDpi);
        }

        // Dispatches on the runtime render mode. Each branch draws cells, time labels and the
        // legend on its own, and a mode not listed here draws nothing after the update.
        if (RenderMode.GeneralPurpose == RuntimeState.GetSettings())
        {
            RenderDcmHeatmap();
        }
        else if (RenderMode.PathSequence == RuntimeState.GetSettings())
        {
            RenderGeneralPurposePathHeatmap();
        }
        else if (RenderMode.TMC == RuntimeState.GetSettings())
        {
            RenderTravelTimeHeatmap();
        }
    }

    public void RenderTravelTimeHeatmap()
    {
        var cellSpace = vHelperFile.SpeedHeatmapCellWidth;
        var pixelLength = vHelperFile.FreewayDiagramLengthPixels;

        // The path length is the end position of the last freeway segment. Every path position is
        // scaled against it onto the diagram's pixel length.
        var totalLength = VissimNetwork.FreewaySegments[VissimNetwork.FreewaySegments.Count - 1].EndPosition;
        string corridorOrientation = vHelperFile.GetSelectedCorridorOrientation();
        int numLanes = VissimNetwork.SegmentMaxNumLanes;

        double labelWidth = 0.0;

        // The label offset is only non-zero for the "NB" and "NB-N" orientations with the exit
        // sign shown. Other orientations start the heatmap right after the lane area.
        if (Properties.Settings.Default.ShowExitSign)
        {
            if (corridorOrientation == "NB")
                labelWidth = legendHeight;
            else if (corridorOrientation == "NB-N")
                labelWidth = this.labelWidth;
        }


        // Start of the first time row, past the lane drawing and any exit sign label. For example,
        // a lane width of 12, 4 lanes and no label give 12 * 5 + 0 + 10 = 70.
        var offsetX = vHelperFile.LayoutLaneWidth * (numLanes + 1) + labelWidth + 10;

        // j counts columns (routes). Only column 0 receives time labels.
        int j = 0;
        // Each route in sorted order becomes one distance column spanning its cumulative start to
        // end position.
        foreach (RouteSegment2 route in VissimNetwork.Sorted_TTM_alongPath.Values)
        {
            int i = 0;

            // start and end position from the route info
            var tmcStart = GeometryHelper.CalculateRemapedPosition(
                route.CumulativeStartLinkPos, 0.0, totalLength, 0.0, pixelLength);
            var tmcEnd = GeometryHelper.CalculateRemapedPosition(
                route.CumulativeEndLinkPos, 0.0, totalLength, 0.0, pixelLength);


            // For EB-S and NB-N, the same positions are scaled onto the reversed pixel range, so
            // the path start lands at pixelLength and the columns run back toward 0.
            if (corridorOrientation == "EB-S" || corridorOrientation == "NB-N")
            {
                tmcStart = GeometryHelper.CalculateRemapedPosition(
                   route.CumulativeStartLinkPos, 0.0, totalLength, pixelLength, 0.0);
                tmcEnd = GeometryHelper.CalculateRemapedPosition(
                       route.CumulativeEndLinkPos, 0.0, totalLength, pixelLength, 0.0);
            }
            // Picks this route's results by comparing tmc_id with the route's ID as text, in
            // display interval order, which sets the row order.
            var selectedTTMData = VissimNetwork.TravelTimeResultsList.Where(x => x.tmc_id == route.InternalID.ToString()).OrderBy(x => x.DisplayIntervalOrder);

            foreach (TravelTimeEvalResult result in selectedTTMData)
            {
                var startTm = result.StartTime;
                // An excluded period is skipped before i advances, so later periods move up and no
                // gap row is drawn.
                if (GetExcludedPeriodsText().Contains(result.StartTime.ToString()))
                {
                    continue;
                }
                // A non-positive travel time leaves the speed at -1, and that value still goes
                // through unit conversion and colour lookup.
                double speed = -1.0;
                if (result.TravelTime > 0)
                {
                    // Speed is the route length over its travel time times 3.6. For example, 500
                    // over 30 seconds gives 500 / 30 * 3.6 = 60.
                    speed = (route.CumulativeEndLinkPos - route.CumulativeStartLinkPos) /
                        result.TravelTime * 3.6;
                }
                speed = UnitConverter.ConvertSpeedMetersPerSecond(speed, VissimNetwork.SpeedUnit);

                // Horizontal layout: distance on X, and row i spans offsetX + i * cellSpace to
                // offsetX + (i + 1) * cellSpace on Y.
                Point point1 = new Point(tmcStart, offsetX + cellSpace * i);
                Point point2 = new Point(tmcEnd, offsetX + cellSpace * (i + 1));


                // Vertical layouts swap the axes, so time rows become columns along X and distance
                // runs along Y.
                if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
                {
                    point1 = new Point(offsetX + cellSpace * i,
                    tmcStart);
                    point2 = new Point(offsetX + cellSpace * (i + 1),
                        tmcEnd);
                }

                // Each cell gets its own DrawingVisual so it can carry its own Tag record.
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext dc = drawingVisual.RenderOpen();

                // The fill brush comes from the speed, using either the stepped or the continuous
                // colour scale chosen in settings.
                var color = BrushFactory.GetSpeedColorBrush(speed, Properties.Settings.Default.UseContinuousSpeedColorGradient).Brush;
                if (Properties.Settings.Default.ShowSpeedHeatmapCellBorders)
                {
                    // Rect(Point, Point) spans both corners in any order, so reversed orientations
                    // still give a positive-size cell.
                    dc.DrawRectangle(color, BrushFactory.palBN, new Rect(point1, point2));
                }
                else
                {
                    dc.DrawRectangle(color, null, new Rect(point1, point2));
                }

                if (Properties.Settings.Default.ShowSpeedHeatmapValues)
                {
                    DrawSpeedValue(dc, speed, GeometryHelper.GetMidPoint(point1, point2), color);
                }

                // Time labels go only on the first column's cells, so each time row is labelled
                // once.
                if (j == 0) { DrawTimeLabel(dc, startTm, point1, corridorOrientation); }

                dc.Close();
                // Freezing the finished drawing makes it read-only once it is added to the tree.
                drawingVisual.Drawing.Freeze();
                // The travel-time result is stored on the visual, so code holding the visual can
                // recover the data behind the cell.
                drawingVisual.SetValue(FrameworkElement.TagProperty, result);

                ActiveDrawingVisual.Children.Add(drawingVisual);
                i++;
                // The row count is per column, and the largest across all columns is kept for the
                // legend placement.
                if (i > maxRowCount)
                {
                    maxRowCount = i;
                }
            }
            j++;
        }

        // In horizontal layouts the legend starts 20 pixels past the end of the distance axis.
        double headerX = pixelLength + 20;

        // EB-S draws time labels to the right of the first column, which sits at pixelLength, so
        // the legend is shifted further by the width of the time header text.
        if (corridorOrientation == "EB-S")
        {
            FormattedText formattedText = new FormattedText(Properties.Resources.TimeLabel,
                 System.Globalization.CultureInfo.InvariantCulture,
                 FlowDirection.LeftToRight,
                 typeface,
                 vHelperFile.SpeedHeatmapTimeLabelFontSize,
                 BrushFactory.palBN.Brush,
                 CurrentDpi);
            headerX += formattedText.Width;
        }

        // maxRowCount / 2 is integer division. For example, 7 rows give 3 * cellSpace, roughly the
        // middle of the rows, before backing off three swatch heights and 25.
        var legendX = offsetX + maxRowCount / 2 * cellSpace - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        // Vertical layouts put the legend past the last time column and about halfway down the
        // distance axis.
        if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
        {
            headerX = offsetX + cellSpace * maxRowCount + 20;
            legendX = pixelLength / 2 - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        }

        // The first argument is the legend's X and the second its Y.
        DrawLegend(headerX, legendX);
    }

    public void RenderDcmHeatmap()
    {
        var pathCellSpace = vHelperFile.SpeedHeatmapCellWidth;
        var pathPixelLength = vHelperFile.FreewayDiagramLengthPixels;

        var totalLength = VissimNetwork.FreewaySegments[VissimNetwork.FreewaySegments.Count - 1].EndPosition;
        string corridorOrientation = vHelperFile.GetSelectedCorridorOrientation();
        // Each DCM along the path is one column, from its position to the next DCM's position.
        int pathDcmCount = VissimNetwork.DCMsAlongPath.Count;
        int numLanes = VissimNetwork.SegmentMaxNumLanes;

        double labelWidth = 0.0;

        if (Properties.Settings.Default.ShowExitSign)
        {
            if (corridorOrientation == "NB")
                labelWidth = legendHeight;
            else if (corridorOrientation == "NB-N")
                labelWidth = this.labelWidth;
        }


        // Same row offset rule as the travel-time renderer, measured from the network-wide maximum
        // lane count.
        var offsetX = vHelperFile.LayoutLaneWidth * (numLanes + 1) + labelWidth + 10;

        int j = 0;
        while (j < pathDcmCount)
        {
            PathDCM dcmOnStandardPath = VissimNetwork.DCMsAlongPath[j];
            // The path entry supplies the ID and position, while the dictionary entry supplies the
            // per-period speed and throughput tables. Its lookup needs the ID to be present.
            DcmEntry dcm = VissimNetwork.DCMsDictionary[dcmOnStandardPath.ID];
            int i = 0;

            // Returns the column's two pixel ends, already reversed for EB-S and NB-N.
            var endPosAlongStandPath = CalculateEndPosAlongStandPath(j, pathDcmCount, totalLength, pathPixelLength, corridorOrientation);

            double dcmStart = endPosAlongStandPath[0];
            double dcmEnd = endPosAlongStandPath[1];

            // Rows follow the enumeration order of the speed table, keyed by start time.
            foreach (var dcmItem in dcm.GetTimePeriodSpeedDict())
            {
                // Excluded start times are skipped without advancing the row index, as in the
                // other renderers.
                if (GetExcludedPeriodsText().Contains(dcmItem.Key.ToString()))
                {
                    continue;
                }

                int startTm = dcmItem.Key;
                float speed = dcmItem.Value;

                Point point1 = new Point(dcmStart, offsetX + pathCellSpace * i);
                Point point2 = new Point(dcmEnd, offsetX + pathCellSpace * (i + 1));

                if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
                {
                    point1 = new Point(offsetX + pathCellSpace * i,
                    dcmStart);
                    point2 = new Point(offsetX + pathCellSpace * (i + 1),
                        dcmEnd);

                }

                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext dc = drawingVisual.RenderOpen();

                var color = BrushFactory.GetSpeedColorBrush(speed, Properties.Settings.Default.UseContinuousSpeedColorGradient).Brush;
                if (Properties.Settings.Default.ShowSpeedHeatmapCellBorders)
                {
                    dc.DrawRectangle(color, BrushFactory.palBN, new Rect(point1, point2));
                }
                else
                {
                    dc.DrawRectangle(color, null, new Rect(point1, point2));
                }

                if (Properties.Settings.Default.ShowSpeedHeatmapValues)
                {
                    DrawSpeedValue(dc, speed, GeometryHelper.GetMidPoint(point1, point2), color);
                }

                if (j == 0) { DrawTimeLabel(dc, startTm, point1, corridorOrientation); }

                dc.Close();
                drawingVisual.Drawing.Freeze();

                // The tag is a new PathDCM holding this cell's ID, time period, speed and
                // throughput, separate from the path entry itself.
                var tag = new PathDCM();
                tag.ID = dcmOnStandardPath.ID;
                tag.TimePeriod = startTm;
                tag.Speed = speed;
                // Throughput is read with the same start time key, so the throughput table must
                // contain every period present in the speed table.
                tag.Throughput = dcm.GetTimePeriodThroughputDict()[startTm];
                drawingVisual.SetValue(FrameworkElement.TagProperty, tag);

                ActiveDrawingVisual.Children.Add(drawingVisual);
                i++;
                if (i > maxRowCount)
                {
                    maxRowCount = i;
                }
            }
            j++;
        }

        // The header and legend placement repeats the travel-time renderer's rules, using this
        // renderer's cell size and pixel length.
        double headerX = pathPixelLength + 20;
        if (corridorOrientation == "EB-S")
        {
            FormattedText formattedText = new FormattedText(Properties.Resources.TimeLabel,
                 System.Globalization.CultureInfo.InvariantCulture,
                 FlowDirection.LeftToRight,
                 typeface,
                 vHelperFile.SpeedHeatmapTimeLabelFontSize,
                 BrushFactory.palBN.Brush,
                 CurrentDpi);
            headerX += formattedText.Width;
        }
        var legendX = offsetX + maxRowCount / 2 * pathCellSpace - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
        {
            headerX = offsetX + pathCellSpace * maxRowCount + 20;
            legendX = pathPixelLength / 2 - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        }
        DrawLegend(headerX, legendX);
    }

    public void RenderGeneralPurposePathHeatmap()
    {
        // The selected path sequence is text holding one link or connector ID per line.
        string pathSequence = _context.VHelperFile.GetSelectedGeneralPurposePathSequence();
        var cellSpace = vHelperFile.SpeedHeatmapCellWidth;
        var pixelLength = vHelperFile.FreewayDiagramLengthPixels;

        var totalLength = VissimNetwork.FreewaySegments[VissimNetwork.FreewaySegments.Count - 1].EndPosition;
        string corridorOrientation = vHelperFile.GetSelectedCorridorOrientation();
        // Lane count here is the maximum along this path only, so offsetX can differ from the
        // other renderers.
        int numLanes = PathUtilities.GetMaxLaneCount(VissimNetwork, pathSequence);

        double labelWidth = 0.0;

        if (Properties.Settings.Default.ShowExitSign)
        {
            if (corridorOrientation == "NB")
                labelWidth = legendHeight;
            else if (corridorOrientation == "NB-N")
                labelWidth = this.labelWidth;
        }

        var offsetX = vHelperFile.LayoutLaneWidth * (numLanes + 1) + labelWidth + 10;

        // Splits on the platform newline and drops empty lines. An ID that is not numeric makes
        // the conversion below throw.
        string[] linkIds = pathSequence.Trim().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        // Holds the distance along the path at which each listed item begins. It is added to
        // in-item positions to place segments on the shared axis.
        List<double> cumulativeLengths = PathUtilities.GetCumulativeLengths(VissimNetwork, linkIds);

        for (int linkIndex = 0; linkIndex < linkIds.Length; linkIndex++)
        {
            long linkId = Convert.ToInt64(linkIds[linkIndex]);
            // Every ID in the sequence must exist in the connector dictionary, or the lookup
            // throws.
            LinkConnector linkConnector = VissimNetwork.LinkConnectorsDict[linkId];
            // Segment start positions and lengths are read for the evaluation start time. A null
            // start list means the item is skipped entirely.
            List<double> segmentStarts = linkConnector.GetSegmentStartPositions(vHelperFile.LinkEvalStartTime);
            List<double> segmentLengths = linkConnector.GetSegmentLengths(vHelperFile.LinkEvalStartTime);

            // By default the whole item is drawn, from 0 to its length.
            double rangeStart = 0.0;
            double rangeEnd = linkConnector.Length;

            // For links, the drawn range is narrowed using the neighbouring entries of the
            // sequence, looked up in the Connectors collection.
            if (VissimNetwork.IsLink(linkId))
            {
                if (linkIndex > 0)
                {
                    RoadSegment previousConnector = VissimNetwork.Connectors[Convert.ToInt64(linkIds[linkIndex - 1])];
                    rangeStart = previousConnector.GetSpeed();
                }
                if (linkIndex < linkIds.Length - 1)
                {
                    RoadSegment nextConnector = VissimNetwork.Connectors[Convert.ToInt64(linkIds[linkIndex + 1])];
                    // The range end comes from the next entry's position, so segments beyond it
                    // are clipped off.
                    rangeEnd = nextConnector.GetPosition();
                }
            }

            if (segmentStarts == null)
            {
                continue;
            }

            // These two searches select the segment indexes whose span overlaps
            // rangeStart..rangeEnd.
            int firstSegment = FindFirstSegmentIndex(segmentStarts, rangeStart);
            int lastSegment = FindLastSegmentIndex(segmentStarts, rangeEnd);

            for (int segmentIndex = firstSegment; segmentIndex <= lastSegment; segmentIndex++)
            {
                // Each segment is clipped to the range and then shifted by the item's cumulative
                // offset. For example, start 100, rangeStart 120 and offset 1000 give 1120.
                double segmentStart = Math.Max(rangeStart, segmentStarts[segmentIndex]) + cumulativeLengths[linkIndex];
                double segmentEnd = Math.Min(rangeEnd, segmentStarts[segmentIndex] + segmentLengths[segmentIndex]) + cumulativeLengths[linkIndex];

                // Scales the clipped span to pixels, reversing it for EB-S and NB-N.
                var cellPositions = CalculateSegmentPosition(linkIndex, linkIds.Length, segmentStart, segmentEnd, totalLength, pixelLength, corridorOrientation);
                double cellStart = cellPositions[0];
                double cellEnd = cellPositions[1];

                // Every segment uses the same list of evaluation start times, so rows line up
                // across columns.
                List<int> startTimes = vHelperFile.LinkEvalStartTimes.ToList();
                int i = 0;
                foreach (int startTm in startTimes)
                {
                    if (GetExcludedPeriodsText().Contains(startTm.ToString()))
                    {
                        continue;
                    }

                    Point point1 = new Point(cellStart, offsetX + cellSpace * i);
                    Point point2 = new Point(cellEnd, offsetX + cellSpace * (i + 1));

                    if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
                    {
                        point1 = new Point(offsetX + cellSpace * i, cellStart);
                        point2 = new Point(offsetX + cellSpace * (i + 1), cellEnd);
                    }

                    // The evaluation lookup takes the segment's start position, rounded to whole
                    // feet when the network's short distance unit is 1, and cast to int.
                    double position = segmentStarts[segmentIndex];
                    if (VissimNetwork.ShortDistanceUnit == 1)
                    {
                        position = Math.Round(UnitConverter.ConvertMetersToFeet(position));
                    }
                    // Speed is read for the segment start position and this period. The final
                    // argument is passed as 0.
                    double speed = linkConnector.GetEvaluationValue(CalcMode.Speed, (int)position, startTm, 0);

                    DrawingVisual drawingVisual = new DrawingVisual();
                    DrawingContext dc = drawingVisual.RenderOpen();

                    var color = BrushFactory.GetSpeedColorBrush(speed, Properties.Settings.Default.UseContinuousSpeedColorGradient).Brush;
                    if (Properties.Settings.Default.ShowSpeedHeatmapCellBorders)
                    {
                        dc.DrawRectangle(color, BrushFactory.palBN, new Rect(point1, point2));
                    }
                    else
                    {
                        dc.DrawRectangle(color, null, new Rect(point1, point2));
                    }

                    if (Properties.Settings.Default.ShowSpeedHeatmapValues)
                    {
                        DrawSpeedValue(dc, speed, GeometryHelper.GetMidPoint(point1, point2), color);
                    }

                    // Time labels go only on the first drawn segment of the first item, the
                    // leftmost or topmost column.
                    if (linkIndex == 0 && segmentIndex == firstSegment) { DrawTimeLabel(dc, startTm, point1, corridorOrientation); }

                    dc.Close();
                    drawingVisual.Drawing.Freeze();
                    // The tag records the item, segment index and start time, using
                    // ConnectorSide.Both and 0.
                    drawingVisual.SetValue(FrameworkElement.TagProperty,
                        new LaneAssignment(linkConnector, segmentIndex, ConnectorSide.Both, 0, startTm));

                    ActiveDrawingVisual.Children.Add(drawingVisual);
                    i++;
                    if (i > maxRowCount)
                    {
                        maxRowCount = i;
                    }
                }
            }
        }

        double headerX = pixelLength + 20;
        if (corridorOrientation == "EB-S")
        {
            FormattedText formattedText = new FormattedText(Properties.Resources.TimeLabel,
                 System.Globalization.CultureInfo.InvariantCulture,
                 FlowDirection.LeftToRight,
                 typeface,
                 vHelperFile.SpeedHeatmapTimeLabelFontSize,
                 BrushFactory.palBN.Brush,
                 CurrentDpi);
            headerX += formattedText.Width;
        }
        var legendX = offsetX + maxRowCount / 2 * cellSpace - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        if (corridorOrientation == "NB-S" || corridorOrientation == "NB-N")
        {
            headerX = offsetX + cellSpace * maxRowCount + 20;
            legendX = pixelLength / 2 - vHelperFile.SpeedHeatmapLegendSwatchHeight * 3 - 25;
        }
        DrawLegend(headerX, legendX);
    }

    /// <summary>
    /// Centers formatted speed text on a cell's midpoint, in a colour contrasting with the cell
    /// fill.
    /// </summary>
    public void DrawSpeedValue(DrawingContext dc, double val, Point point, Brush color)
    {
        try
        {
            string speedStr = DiagnosticReporter.FormatDouble(
                val, Properties.Settings.Default.SpeedHeatmapValuePrecision);
            // Non-solid brushes, such as gradients, fall back to white as the base colour for
            // contrast.
            SolidColorBrush solidColorBrush = color as SolidColorBrush;
            Color selectedColor = solidColorBrush != null ? solidColorBrush.Color : Colors.White;
            Brush brush = BrushFactory.GetContrastedColorBrush(selectedColor, Properties.Settings.Default.SpeedHeatmapValueColorMode);
            FormattedText formattedText = new FormattedText(speedStr,
                 System.Globalization.CultureInfo.InvariantCulture,
                 FlowDirection.LeftToRight,
                 typeface,
                 vHelperFile.SpeedHeatmapValueFontSize,
                 brush,
                 CurrentDpi);
            var labelWidth = formattedText.Width;
            var labelHeight = formattedText.Height;
            formattedText.TextAlignment = TextAlignment.Left;
            // Shifting by half the text size puts the text's center, not its top-left corner, on
            // the given point.
            var p0 = GeometryHelper.CalculateRemapedPosition(point, -labelWidth / 2,
                 -labelHeight / 2);
            dc.DrawText(formattedText, p0);
        }
        catch (Exception e)
        {
            // Any exception is shown in a message box and not rethrown, so the remaining cells
            // still draw.
            MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }


    /// <summary>
    /// Draws a time period label beside the first cell of a row. Its position and rotation depend
    /// on the orientation.
    /// </summary>
    public void DrawTimeLabel(DrawingContext dc, int startTm, Point point, string corridorOrientation)
    {
        try
        {
            // The label text is built from the simulation start time, the period's start and the
            // format from settings.
            string mTime = FormatHelper.GetStringTime(
                VissimNetwork.VISSIMSimuSetting.StartTm, startTm, Properties.Settings.Default.SpeedHeatmapTimeLabelFormat);
            FormattedText formattedText = new FormattedText(mTime,
                 System.Globalization.CultureInfo.InvariantCulture,
                 FlowDirection.LeftToRight,
                 typeface,
                 vHelperFile.SpeedHeatmapTimeLabelFontSize,
                 BrushFactory.palBN.Brush,
                 CurrentDpi);
            var labelWidth = formattedText.Width;
            var labelHeight = formattedText.Height;
            var size = vHelperFile.SpeedHeatmapCellWidth;
            formattedText.TextAlignment = TextAlignment.Left;
            Point p0;
            // EB-S puts the label 5 pixels right of the cell corner, NB-S puts it above, NB-N
            // below, and any other orientation puts it to the left. In each case it is centred
            // across the cell width.
            switch (corridorOrientation)
            {
                case "EB-S":
                    p0 = GeometryHelper.CalculateRemapedPosition(point, 5, (size - labelHeight) / 2);
                    break;
                case "NB-S":
                    p0 = GeometryHelper.CalculateRemapedPosition(point, (size - labelWidth) / 2, -labelHeight - 5);
                    break;
                case "NB-N":
                    p0 = GeometryHelper.CalculateRemapedPosition(point, (size - labelWidth) / 2, 5);
                    break;
                default:
                    p0 = GeometryHelper.CalculateRemapedPosition(point, -labelWidth - 5, (size - labelHeight) / 2);
                    break;
            }

            bool needsRotation = corridorOrientation == "NB-S" || corridorOrientation == "NB-N";
            // Rotation happens only in vertical layouts, when the text is wider than a cell. For
            // example, a 40-pixel label in a 30-pixel cell is turned.
            bool drawRotated = needsRotation && labelWidth > size;

            // Before rotating, the anchor is pushed a further label height plus 8 away from the
            // cells, downward for NB-N and upward for NB-S.
            if (drawRotated)
            {
                if (corridorOrientation == "NB-N")
                {
                    p0.Y += labelHeight + 8;
                }
                else if (corridorOrientation == "NB-S")
                {
                    p0.Y -= labelHeight + 8;
                }

                var rotateTransform = new RotateTransform();
                // -90 degrees turns the text counter-clockwise about its own center. Pop restores
                // the context, so later drawing is not rotated.
                rotateTransform.Angle = -90;
                rotateTransform.CenterX = p0.X + labelWidth / 2;
                rotateTransform.CenterY = p0.Y + labelHeight / 2;
                dc.PushTransform(rotateTransform);
                dc.DrawText(formattedText, p0);
                dc.Pop();
            }
            else
            {
                dc.DrawText(formattedText, p0);
            }
        }
        catch (Exception e)
        {
            MessageBox.Show(e.Message + Environment.NewLine + e.StackTrace, Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }


    /// <summary>
    /// Returns the pixel start and end of DCM i's column. The end is the next DCM's position, or
    /// the far end of the diagram for the last DCM.
    /// </summary>
    private List<double> CalculateEndPosAlongStandPath(int i, int size, double totalLength,
        double pathPixelLength, string corridorOrientation)
    {
        var dcmStart = GeometryHelper.CalculateRemapedPosition(
            VissimNetwork.DCMsAlongPath[i].PathPosition, 0.0, totalLength,
               0.0, pathPixelLength);

        // The last DCM's column runs to pixelLength, or to 0 in reversed orientations.
        var dcmEnd = pathPixelLength;

        if (i < size - 1)
        {
            dcmEnd = GeometryHelper.CalculateRemapedPosition(
                VissimNetwork.DCMsAlongPath[i + 1].PathPosition, 0.0, totalLength,
                   0.0, pathPixelLength);
        }

        // Reversed orientations recompute both ends against the output range pixelLength..0, so
        // the column runs toward smaller coordinates.
        if (corridorOrientation == "EB-S" || corridorOrientation == "NB-N")
        {
            dcmStart = GeometryHelper.CalculateRemapedPosition(
                    VissimNetwork.DCMsAlongPath[i].PathPosition, 0.0, totalLength,
                    pathPixelLength, 0.0);
            dcmEnd = 0.0;


            if (i < size - 1)
            {
                dcmEnd = GeometryHelper.CalculateRemapedPosition(
                    VissimNetwork.DCMsAlongPath[i + 1].PathPosition, 0.0, totalLength,
                       pathPixelLength, 0.0);
            }
        }

        return new List<double> { dcmStart, dcmEnd };
    }

    /// <summary>
    /// Scales a segment's path distances to pixel ends, reversing them for EB-S and NB-N. The index
    /// and count parameters do not change the result.
    /// </summary>
    private List<double> CalculateSegmentPosition(int index, int count, double segmentStart, double segmentEnd,
        double totalLength, double pixelLength, string corridorOrientation)
    {
        var cellStart = GeometryHelper.CalculateRemapedPosition(segmentStart, 0.0, totalLength, 0.0, pixelLength);
        var cellEnd = GeometryHelper.CalculateRemapedPosition(segmentEnd, 0.0, totalLength, 0.0, pixelLength);

        if (corridorOrientation == "EB-S" || corridorOrientation == "NB-N")
        {
            cellStart = GeometryHelper.CalculateRemapedPosition(segmentStart, 0.0, totalLength, pixelLength, 0.0);
            cellEnd = GeometryHelper.CalculateRemapedPosition(segmentEnd, 0.0, totalLength, pixelLength, 0.0);
        }

        return new List<double> { cellStart, cellEnd };
    }

    /// <summary>
    /// Finds the segment containing a position: the first i whose next start lies beyond it. For
    /// example, starts [0, 100, 250] and position 120 give 1.
    /// </summary>
    private int FindFirstSegmentIndex(List<double> segmentStarts, double position)
    {
        // If no later start exceeds the position, the last segment is used. For example, position
        // 300 gives 2.
        int result = segmentStarts.Count - 1;
        for (int i = 0; i < segmentStarts.Count - 1; i++)
        {
            if (position < segmentStarts[i + 1])
            {
                result = i;
                break;
            }
        }
        return result;
    }

    /// <summary>
    /// Finds the last segment starting at or before a position by scanning backward. For example,
    /// starts [0, 100, 250] and position 240 give 1.
    /// </summary>
    private int FindLastSegmentIndex(List<double> segmentStarts, double position)
    {
        // A position before every start falls back to segment 0.
        int result = 0;
        for (int i = segmentStarts.Count - 1; i >= 0; i--)
        {
            if (position >= segmentStarts[i])
            {
                result = i;
                break;
            }
        }
        return result;
    }



    /// <summary>
    /// Draws the framed legend with its title, then either six colour steps or one continuous
    /// gradient, at (x, y).
    /// </summary>
    public void DrawLegend(double x, double y)
    {
        Point p0 = new Point(x, y);
        int scaleFactor;

        // The vertical pitch of one legend step is the swatch height plus 10 pixels of spacing.
        int legendY = vHelperFile.SpeedHeatmapLegendSwatchHeight + 10;

        var text = Properties.Resources.LegendText + UnitConverter.GetSpeedUnit(VissimNetwork.SpeedUnit) + Properties.Resources.ParenthesisRight;
        FormattedText formattedText = new FormattedText(text,
          System.Globalization.CultureInfo.InvariantCulture,
          FlowDirection.LeftToRight,
          typeface,
          vHelperFile.SpeedHeatmapLegendFontSize,
          BrushFactory.palBN.Brush,
          CurrentDpi);

        var strWidth = formattedText.Width;
        var strHeight = formattedText.Height;

        // The box is as wide as a swatch plus the title plus 10, and as tall as six pitches plus
        // twice the title height.
        DrawLabelBox(p0,
            new Point(p0.X + vHelperFile.SpeedHeatmapLegendSwatchWidth + strWidth + 10,
            p0.Y + legendY * (7 - 1) + 2.0 * strHeight), formattedText);

        if (Properties.Settings.Default.UseContinuousSpeedColorGradient)
        {
            // The gradient or the first swatch starts 1.5 title heights below the box top, leaving
            // room for the title.
            Point pl = new Point(p0.X + 10, p0.Y + 1.5 * strHeight);
            DrawColorScaleBar(pl);
        }
        else
        {
            // Six swatches, one per speed range, stacked at one pitch each.
            scaleFactor = 6;
            for (int i = 1; i <= scaleFactor; i++)
            {
                Point pl = new Point(p0.X + 10, p0.Y + 1.5 * strHeight + (i - 1) * legendY);

                DrawLegendSwatch(i, pl);
            }
        }
    }

    /// <summary>
    /// Draws one legend swatch and its range text. Indexes 1 and 6 are the open-ended ranges, and 2
    /// to 5 span adjacent thresholds.
    /// </summary>
    public void DrawLegendSwatch(int index, Point p0)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        DrawingContext dc = drawingVisual.RenderOpen();

        var p2 = GeometryHelper.CalculateRemapedPosition(
          p0, vHelperFile.SpeedHeatmapLegendSwatchWidth, vHelperFile.SpeedHeatmapLegendSwatchHeight);

        Pen color = null;

        string text = null;

        // Each index pairs a range colour with threshold text. Any index other than 1 to 6 leaves
        // both null.
        if (index == 1)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor1, 1.0);
            text = Properties.Resources.UpThan + Properties.Settings.Default.SpeedThreshold1;
        }
        else if (index == 2)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor2, 1.0);
            text = Properties.Settings.Default.SpeedThreshold1 + Properties.Resources.Hyphen
                + Properties.Settings.Default.SpeedThreshold2;
        }
        else if (index == 3)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor3, 1.0);
            text = Properties.Settings.Default.SpeedThreshold2 + Properties.Resources.Hyphen
                + Properties.Settings.Default.SpeedThreshold3;
        }
        else if (index == 4)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor4, 1.0);
            text = Properties.Settings.Default.SpeedThreshold3 + Properties.Resources.Hyphen
                + Properties.Settings.Default.SpeedThreshold4;
        }
        else if (index == 5)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor5, 1.0);
            text = Properties.Settings.Default.SpeedThreshold4 + Properties.Resources.Hyphen
                + Properties.Settings.Default.SpeedThreshold5;
        }
        else if (index == 6)
        {
            color = BrushFactory.GetAqureSpeedColorBrush(Properties.Settings.Default.SpeedRangeColor6, 1.0);
            text = Properties.Settings.Default.SpeedThreshold5.ToString() + Properties.Resources.UpThan;
        }

        dc.DrawRectangle(color.Brush, BrushFactory.palBN, new Rect(p0, p2));

        FormattedText formattedText = new FormattedText(text,
         System.Globalization.CultureInfo.InvariantCulture,
         FlowDirection.LeftToRight,
         typeface,
         vHelperFile.SpeedHeatmapLegendFontSize,
         BrushFactory.palBN.Brush,
         CurrentDpi);

        formattedText.TextAlignment = TextAlignment.Left;
        // The text sits 10 pixels right of the swatch and is centred on the swatch's height.
        dc.DrawText(formattedText, GeometryHelper.CalculateRemapedPosition(
            p0, vHelperFile.SpeedHeatmapLegendSwatchWidth + 10,
            (vHelperFile.SpeedHeatmapLegendSwatchHeight - formattedText.Height) / 2.0));


        dc.Close();
        drawingVisual.Drawing.Freeze();
        ActiveDrawingVisual.Children.Add(drawingVisual);
    }



    /// <summary>
    /// Draws the legend frame with a transparent fill and the title inset 5 pixels from the
    /// top-left corner.
    /// </summary>
    public void DrawLabelBox(Point p0, Point p1, FormattedText formattedText)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        DrawingContext dc = drawingVisual.RenderOpen();

        //Draw canvas for heatmap legend
        dc.DrawRectangle(Brushes.Transparent, BrushFactory.palBN, new Rect(p0, p1));
        dc.DrawText(formattedText, GeometryHelper.CalculateRemapedPosition(p0, 5, 5));

        dc.Close();
        drawingVisual.Drawing.Freeze();
        ActiveDrawingVisual.Children.Add(drawingVisual);
    }


    /// <summary>
    /// Draws the continuous colour bar with a 0 label at the top, ticks every 15, and the top
    /// threshold label at the bottom.
    /// </summary>
    public void DrawColorScaleBar(Point p0)
    {
        DrawingVisual drawingVisual = new DrawingVisual();
        DrawingContext dc = drawingVisual.RenderOpen();
        var swatchWidth = vHelperFile.SpeedHeatmapLegendSwatchWidth;
        var legendY = vHelperFile.SpeedHeatmapLegendSwatchHeight + 10;
        // The bar's height matches six swatch pitches, less 5 pixels.
        var gradientHeigth = legendY * 6 - 5;
        var strStart = Properties.Resources.ZeroMPH;
        var strEnd = Properties.Settings.Default.SpeedThreshold5 + Properties.Resources.UpThan;
        Point p2 = GeometryHelper.CalculateRemapedPosition(p0, swatchWidth, gradientHeigth);


        // The gradient brush is built from the five thresholds and six range colours, and runs
        // from top to bottom in relative coordinates.
        LinearGradientBrush remappedBrush = new LinearGradientBrush(BrushFactory.GetSpeedColorBrush(
        Properties.Settings.Default.SpeedThreshold1, Properties.Settings.Default.SpeedThreshold2,
        Properties.Settings.Default.SpeedThreshold3, Properties.Settings.Default.SpeedThreshold4,
        Properties.Settings.Default.SpeedThreshold5,
        Properties.Settings.Default.SpeedRangeColor1, Properties.Settings.Default.SpeedRangeColor2,
        Properties.Settings.Default.SpeedRangeColor3, Properties.Settings.Default.SpeedRangeColor4,
        Properties.Settings.Default.SpeedRangeColor5, Properties.Settings.Default.SpeedRangeColor6),
            new Point(0.5, 0), new Point(0.5, 1));

        remappedBrush.Freeze();

        dc.DrawRectangle(remappedBrush, BrushFactory.palBN, new Rect(p0, p2));

        FormattedText formattedText = new FormattedText(strStart,
           System.Globalization.CultureInfo.InvariantCulture,
           FlowDirection.LeftToRight,
           typeface,
           vHelperFile.SpeedHeatmapLegendFontSize,
           BrushFactory.palBN.Brush,
           CurrentDpi);

        formattedText.TextAlignment = TextAlignment.Left;
        dc.DrawText(formattedText, GeometryHelper.CalculateRemapedPosition(p0, swatchWidth + 10, -3));

        // Ticks are placed at 15, 30 and so on while below the top threshold. For example, a
        // threshold of 70 gives 15, 30, 45 and 60.
        int r = 15;
        while (r < Properties.Settings.Default.SpeedThreshold5)
        {
            FormattedText formattedText1 = new FormattedText(r.ToString(),
           System.Globalization.CultureInfo.InvariantCulture,
           FlowDirection.LeftToRight,
           typeface,
           vHelperFile.SpeedHeatmapLegendFontSize,
           BrushFactory.palBN.Brush,
           CurrentDpi);

            formattedText.TextAlignment = TextAlignment.Left;
            // Each tick's offset is the bar height times r over the top threshold, centred on the
            // text height, so 0 is at the top and the threshold at the bottom.
            dc.DrawText(formattedText1, GeometryHelper.CalculateRemapedPosition(p0, swatchWidth + 10,
                gradientHeigth * r / Properties.Settings.Default.SpeedThreshold5 - formattedText1.Height / 2.0));
            r = r + 15;
        }

        FormattedText formattedText2 = new FormattedText(strEnd,
          System.Globalization.CultureInfo.InvariantCulture,
          FlowDirection.LeftToRight,
          typeface,
          vHelperFile.SpeedHeatmapLegendFontSize,
          BrushFactory.palBN.Brush,
          CurrentDpi);

        formattedText2.TextAlignment = TextAlignment.Left;
        // The final label sits with its bottom 3 pixels past the bar's end.
        dc.DrawText(formattedText2, GeometryHelper.CalculateRemapedPosition(p0, swatchWidth + 10, gradientHeigth - formattedText2.Height + 3));

        dc.Close();
        drawingVisual.Drawing.Freeze();
        ActiveDrawingVisual.Children.Add(drawingVisual);
    }
}
