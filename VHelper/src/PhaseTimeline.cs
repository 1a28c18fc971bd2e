/*
 * Builds a timing diagram of signal phases and draws it into a WPF DrawingVisual. There is one
 * horizontal row per ring and one column per row index. Each constructor normalizes the width and
 * the text density. It then loads phase blocks from either a ProjectModel or a controller object
 * and calls Render once, so the accessors only expose what that single pass produced. Loading
 * passes each phase through AddBlock, which stores its ring, column, green/yellow/red lengths and
 * pedestrian walk/flash lengths in a LaneSummary. Render first lays the blocks out to get offsets,
 * the cycle length and the scale. It then draws the header, ticks and row backgrounds, adds one
 * child visual per block, and adds a last child holding the column boundaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Phase timeline built from maximum phase times (barrier == 0) or from the splits of a pattern (barrier != 0).
/// Rendered to a DrawingVisual.
/// </summary>
public sealed class PhaseTimeline
{
    #region Fields

    /// <summary>
    /// Height in pixels of a vehicle row, while pedestrian strips use a fixed 20. Render reads it
    /// as it builds the drawing, so a later SetRowHeight only changes the stored value and does not
    /// redraw.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    double rowHeight = 28;
    /// <summary>
    /// Horizontal scale, set by Render to plot width divided by cycle length, or 1 when the cycle
    /// is empty.
    /// </summary>
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    double pixelsPerUnit = 1.0;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private DrawingVisual canvas;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double cycleLength;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double plotWidth;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double plotHeight;
    readonly double canvasWidth;
    /// <summary>
    /// Passed to every FormattedText; it comes from the constructor's last argument and falls back
    /// to 1.0 when that is zero or negative.
    /// </summary>
    readonly double pixelsPerDip;
    /// <summary>
    /// One entry per drawn block, in load order; Render writes each entry's offset in place.
    /// </summary>
    readonly List<LaneSummary> segments = new List<LaneSummary>();
    /// <summary>
    /// Cumulative right edge of each column in cycle units, e.g. columns of 40 and 60 give 40 and
    /// 100.
    /// </summary>
    readonly List<double> columnEdges = new List<double>();

    #endregion

    #region Construction

    public PhaseTimeline(ProjectModel project, int barrier, double canvasWidth = 640.0, double pixelsPerIntersectionCycle = 1.0)
    {
        this.canvasWidth = NormalizeWidth(canvasWidth);
        pixelsPerDip = pixelsPerIntersectionCycle > 0.0 ? pixelsPerIntersectionCycle : 1.0;
        // A null project loads nothing, but Render still runs and draws the header with the
        // empty-cycle message.
        if (project != null)
            LoadPhases(project, barrier);
        Render(barrier);
    }

    public PhaseTimeline(VHelper.PRBC rb, int barrier, double canvasWidth = 640.0, double pixelsPerIntersectionCycle = 1.0)
    {
        this.canvasWidth = NormalizeWidth(canvasWidth);
        pixelsPerDip = pixelsPerIntersectionCycle > 0.0 ? pixelsPerIntersectionCycle : 1.0;
        if (rb?.Controller != null)
            LoadPhases(rb, barrier);
        Render(barrier);
    }

    #endregion

    #region Public output

    public DrawingVisual Canvas()
    {
        return canvas;
    }

    public double RowHeight()
    {
        return rowHeight;
    }

    public void SetRowHeight(double value)
    {
        rowHeight = value;
    }

    public double PixelsPerUnit()
    {
        return pixelsPerUnit;
    }

    public void SetPixelsPerUnit(double value)
    {
        pixelsPerUnit = value;
    }

    internal IReadOnlyList<LaneSummary> Segments()
    {
        return segments;
    }

    internal IReadOnlyList<double> ColumnEdges()
    {
        return columnEdges;
    }

    internal double CycleLength()
    {
        return cycleLength;
    }

    /// <summary>
    /// Fixed gutter for the row labels; every x position in the plot is offset by it.
    /// </summary>
    internal double LeftMargin()
    {
        return 64;
    }

    internal double PlotWidth()
    {
        return plotWidth;
    }

    internal double PlotHeight()
    {
        return plotHeight;
    }

    #endregion

    #region Rendering

    static readonly Typeface typeface = new Typeface(StringTable.Lookup(114340191));
    static readonly Brush greenBrush = CreateBrush(StringTable.Lookup(114486676));
    static readonly Brush yellowBrush = CreateBrush(StringTable.Lookup(114486756));
    static readonly Brush redBrush = CreateBrush(StringTable.Lookup(114486772));
    static readonly Brush rowBackgroundBrush = CreateBrush(StringTable.Lookup(114486724));
    static readonly Pen blockPen = CreatePen(StringTable.Lookup(114486740), 0.7);
    static readonly Pen tickPen = CreatePen(StringTable.Lookup(114486564), 1.0);
    static readonly Pen boundaryPen = CreatePen(StringTable.Lookup(114486580), 1.0);

    private void SetCanvas(DrawingVisual value)
    {
        canvas = value;
    }

    private void SetCycleLength(double value)
    {
        cycleLength = value;
    }

    private void SetPlotWidth(double value)
    {
        plotWidth = value;
    }

    private void SetPlotHeight(double value)
    {
        plotHeight = value;
    }

    /// <summary>
    /// Widths below 330 are raised to 330, e.g. 200 gives 330; zero, negative, infinite or NaN
    /// widths give 640.
    /// </summary>
    private static double NormalizeWidth(double requestedWidth)
    {
        return requestedWidth > 0.0 && !double.IsInfinity(requestedWidth) ? Math.Max(330.0, requestedWidth) : 640.0;
    }

    private static double NonNegative(double value)
    {
        // NaN also maps to 0, since the comparison with 0.0 is false for it.
        return value > 0.0 && !double.IsInfinity(value) ? value : 0.0;
    }

    private void LoadPhases(ProjectModel project, int barrier)
    {
        // Rings 0 to 3 become the laneIndex of a block; row counts the groups passed so far and
        // becomes its column.
        for (int ringIndex = 0; ringIndex < 4; ringIndex++)
        {
            int row = 0;
            for (int groupIndex = 0; groupIndex < 16; groupIndex++)
            {
                // The two-index configuration entry is a 1-based phase number; 0 gives -1 and is
                // skipped with anything outside 0..15.
                int phaseIndex = project.GetConfiguration()[ringIndex, groupIndex] - 1;
                if (phaseIndex >= 0 && phaseIndex < 16 && project.GetNodeList().jza()[phaseIndex] > 0)
                {
                    var phase = new VHelper.RBCPhase();
                    PhaseBuilder.hrt(phase, project, phaseIndex);
                    // Barrier 0 uses Max1 + Yellow + RedClearance, e.g. 30 + 4 + 2 = 36; otherwise
                    // the split of the selected pattern slot.
                    double cycle = barrier == 0 ? phase.Max1 + phase.Yellow + phase.RedClearance : GetSplit(project, barrier, phaseIndex);
                    AddBlock(ringIndex, row, phase, cycle);
                }
                // The column advances after each flagged group, so blocks up to and including the
                // first flagged group share column 0.
                if (project.GetConfiguration()[groupIndex])
                    row++;
            }
        }
    }

    /// <summary>
    /// Barrier 1 to 8 picks a pattern slot; any other value returns 0, which AddBlock drops, so no
    /// block is drawn.
    /// </summary>
    private static double GetSplit(ProjectModel project, int barrier, int phaseIndex)
    {
        switch (barrier)
        {
            case 1: return project.GetPatternSlot1()[phaseIndex];
            case 2: return project.GetPatternSlot2()[phaseIndex];
            case 3: return project.GetPatternSlot3()[phaseIndex];
            case 4: return project.GetPatternSlot4()[phaseIndex];
            case 5: return project.GetPatternSlot5()[phaseIndex];
            case 6: return project.GetPatternSlot6()[phaseIndex];
            case 7: return project.GetPatternSlot7()[phaseIndex];
            case 8: return project.GetPatternSlot8()[phaseIndex];
            default: return 0.0;
        }
    }

    private void LoadPhases(VHelper.PRBC rb, int barrier)
    {
        var controller = rb.Controller;
        VHelper.Pattern pattern = barrier != 0 ? controller.Patterns?.FirstOrDefault(p => p.Number == barrier) : null;
        // A positive barrier with no matching pattern number leaves the timeline empty.
        if (barrier > 0 && pattern == null)
            return;

        var phases = new Dictionary<int, VHelper.RBCPhase>();
        // Each vehicle group becomes a phase keyed by its ID; a repeated ID replaces the earlier
        // entry.
        foreach (var vehicleGroup in controller.VehicleSignalGroups ?? new List<VHelper.VehicleSignalGroup>())
        {
            var phase = new VHelper.RBCPhase();
            PhaseBuilder.hrt(phase, vehicleGroup);
            // Only the first pedestrian group listing this vehicle ID is merged into the phase.
            var pedGroup = controller.PedestrianSignalGroups?.FirstOrDefault(pg => pg.Vehicles.Contains(vehicleGroup.ID));
            if (pedGroup != null)
                PhaseBuilder.hrt(phase, pedGroup);
            phases[vehicleGroup.ID] = phase;
        }

        var barriers = controller.Sequence?.BarrierGroups;
        if (barriers == null)
            return;
        for (int barrierIndex = 0; barrierIndex < barriers.Count; barrierIndex++)
        {
            var rings = barriers[barrierIndex].RingGroups;
            if (rings == null)
                continue;
            // Only the first four rings of each barrier group are read; the barrier group index
            // becomes the block's column.
            for (int ringIndex = 0; ringIndex < Math.Min(4, rings.Count); ringIndex++)
            {
                foreach (int vehicleSG in rings[ringIndex].VehicleSignalGroups ?? new List<int>())
                {
                    if (!phases.TryGetValue(vehicleSG, out VHelper.RBCPhase phase))
                        continue;
                    double cycle = barrier == 0
                        ? phase.Max1 + phase.Yellow + phase.RedClearance
                        : pattern.VehicleSignalGroupsInPattern?.FirstOrDefault(v => v.Number == vehicleSG)?.Split / 10.0 ?? 0;
                    AddBlock(ringIndex, barrierIndex, phase, cycle);
                }
            }
        }
    }

    private void AddBlock(int ring, int row, VHelper.RBCPhase phase, double cycle)
    {
        // Zero or negative cycles add nothing, so such phases leave no trace in layout or drawing.
        if (cycle <= 0)
            return;
        // Green is what remains after yellow and red clearance, clamped at 0. For example, a cycle
        // of 30 with yellow 4 and red 2 gives green 24.
        double yellow = NonNegative(phase.Yellow);
        double redClearance = NonNegative(phase.RedClearance);
        // Walk and flashing walk are kept only when a pedestrian group number is positive;
        // otherwise the pedestrian strip stays empty.
        double walk = phase.PedSGNumber > 0 ? NonNegative(phase.Walk) : 0;
        double flashingWalk = phase.PedSGNumber > 0 ? NonNegative(phase.FDW) : 0;
        segments.Add(new LaneSummary()
        {
            laneIndex = ring,
            vehicleCount = row,
            vehicleClassId = phase.Number,
            capacity = phase.PedSGNumber,
            volumeA = NonNegative(cycle - yellow - redClearance),
            volumeB = yellow,
            volumeC = redClearance,
            threshold = cycle,
            speedA = walk,
            end = flashingWalk
        });
    }

    private void Render(int barrier)
    {
        double cursor = 0;
        // Column count is the highest stored column plus one; empty segments give zero columns and
        // a cycle length of 0.
        int rings = segments.Count == 0 ? 0 : segments.Max(p => p.vehicleCount) + 1;
        for (int ring = 0; ring < rings; ring++)
        {
            double maxRingLength = 0;
            // Within a column, the blocks of each ring are placed end to end from the column's
            // start, in load order.
            foreach (var group in segments.Where(p => p.vehicleCount == ring).GroupBy(p => p.laneIndex))
            {
                double cyclePosition = cursor;
                foreach (var block in group)
                {
                    block.offset = cyclePosition;
                    cyclePosition += block.GetMaxTotal();
                }
                // The column is as wide as its longest ring, so shorter rings leave a gap before
                // the next column.
                maxRingLength = Math.Max(maxRingLength, cyclePosition - cursor);
            }
            cursor += maxRingLength;
            columnEdges.Add(cursor);
        }

        SetCycleLength(cursor);
        // Plot width leaves the 64-pixel gutter and 24 pixels on the right, e.g. 640 gives 552.
        SetPlotWidth(canvasWidth - LeftMargin() - 24.0);
        // For example, 552 pixels over a 120-unit cycle gives 4.6 pixels per unit.
        SetPixelsPerUnit(CycleLength() > 0 ? PlotWidth() / CycleLength() : 1.0);
        var rowTop = new Dictionary<int, double>();
        double yAxis = 70.0;
        // Rings get stacked rows from y 70 in ring order; each row takes RowHeight plus 10, plus
        // 24 more when any block in it has a pedestrian group.
        foreach (int row in segments.Select(p => p.laneIndex).Distinct().OrderBy(r => r))
        {
            rowTop[row] = yAxis;
            bool hasPed = segments.Any(p => p.laneIndex == row && p.capacity > 0);
            yAxis += RowHeight() + (hasPed ? 24 : 0) + 10;
        }
        SetPlotHeight(Math.Max(100.0, yAxis));

        SetCanvas(new DrawingVisual());
        using (var dc = Canvas().RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, canvasWidth, PlotHeight()));
            DrawLabel(dc, barrier == 0 ? StringTable.Lookup(114375179) : string.Format(StringTable.Lookup(114486532), barrier), new Point(0, 0), 12, Brushes.Black, true);
            DrawLegend(dc);

            // With no cycle length, only the header, legend and message are drawn. The method
            // returns before any block or boundary visual is added and before the drawing is
            // frozen.
            if (CycleLength() <= 0)
            {
                DrawLabel(dc, StringTable.Lookup(114486546), new Point(0, 38), 12, Brushes.DimGray, false);
                return;
            }

            // The target is roughly one label per 85 pixels. For example, 120 units over 552
            // pixels gives 120/6.49 ≈ 18.5, which NiceStep rounds to 20.
            double majorTick = NiceStep(CycleLength() / Math.Max(2, PlotWidth() / 85.0));
            // The 5% margin skips a regular tick almost on the end. For example, a cycle of 100.5
            // with step 20 stops at 80, and 100.5 is then drawn alone.
            for (double t = 0; t < CycleLength() - majorTick * 0.05; t += majorTick)
                DrawTick(dc, t, yAxis - 10);
            DrawTick(dc, CycleLength(), yAxis - 10);

            foreach (var row in rowTop)
            {
                DrawLabel(dc, string.Format(StringTable.Lookup(114487650), row.Key + 1), new Point(0, row.Value + 6), 11, Brushes.DimGray, false);
                dc.DrawRectangle(rowBackgroundBrush, null, new Rect(LeftMargin(), row.Value, PlotWidth(), RowHeight()));
                bool hasPed = segments.Any(p => p.laneIndex == row.Key && p.capacity > 0);
                if (hasPed)
                {
                    DrawLabel(dc, StringTable.Lookup(114486592), new Point(0, row.Value + RowHeight() + 7), 11, Brushes.DimGray, false);
                    dc.DrawRectangle(rowBackgroundBrush, null, new Rect(LeftMargin(), row.Value + RowHeight() + 4, PlotWidth(), 20));
                }
            }
        }

        // Blocks are separate child visuals so each can carry its own Tag. Children render above
        // the background drawn on the parent.
        foreach (var block in segments)
        {
            DrawBlock(block, rowTop[block.laneIndex], false);
            // The pedestrian strip sits 4 pixels under the vehicle row.
            if (block.GetTotalSpeed() > 0)
                DrawBlock(block, rowTop[block.laneIndex] + RowHeight() + 4, true);
        }

        // The boundary visual is added after all blocks, so its lines and labels appear above
        // them.
        var boundaryVisual = new DrawingVisual();
        using (var boundaryContext = boundaryVisual.RenderOpen())
        {
            for (int i = 0; i < columnEdges.Count; i++)
            {
                double x = LeftMargin() + columnEdges[i] * PixelsPerUnit();
                boundaryContext.DrawLine(boundaryPen, new Point(x, 64), new Point(x, yAxis - 10));
                // The last edge gets its own label; the others are numbered from 1.
                string label = i == columnEdges.Count - 1 ? StringTable.Lookup(114302892) : string.Format(StringTable.Lookup(114486614), i + 1);
                double previous = i == 0 ? LeftMargin() : LeftMargin() + columnEdges[i - 1] * PixelsPerUnit();
                var text = CreateText(label, 11, Brushes.DimGray);
                // A label is drawn only when its column is at least the text width plus 8 pixels
                // wide; it is centred on the boundary line.
                if (x - previous >= text.Width + 8)
                    boundaryContext.DrawText(text, new Point(x - text.Width / 2, 22));
            }
        }
        // Frozen drawings can no longer be modified.
        boundaryVisual.Drawing.Freeze();
        Canvas().Children.Add(boundaryVisual);
        Canvas().Drawing.Freeze();
    }

    private void DrawBlock(LaneSummary block, double y, bool ped)
    {
        // Pedestrian strips take their length from GetTotalSpeed and vehicle rows from
        // GetTotalVolume; a length of zero or less draws nothing.
        double length = ped ? block.GetTotalSpeed() : block.GetTotalVolume();
        if (length <= 0)
            return;

        double height = ped ? 20.0 : RowHeight();
        double x = LeftMargin() + block.offset * PixelsPerUnit();
        double width = length * PixelsPerUnit();
        var visual = new DrawingVisual();
        // The Describe text is stored in the visual's Tag, where hit-tested code can read it.
        visual.SetValue(FrameworkElement.TagProperty, block.Describe(ped));
        using (var dc = visual.RenderOpen())
        {
            double greenPedWalk = ped ? block.speedA : block.volumeA;
            double greenPedFdw = ped ? block.end : block.volumeB;
            double redPedClr = ped ? 0 : block.volumeC;
            double sx = x;
            // The parts are drawn left to right as green, yellow, red; a zero part is skipped, so
            // the next one starts where the previous ended. Pedestrian strips have no red part.
            foreach (var part in new[] { Tuple.Create(greenPedWalk, greenBrush), Tuple.Create(greenPedFdw, yellowBrush), Tuple.Create(redPedClr, redBrush) })
            {
                if (part.Item1 <= 0) continue;
                double w = part.Item1 * PixelsPerUnit();
                dc.DrawRectangle(part.Item2, blockPen, new Rect(sx, y, w, height));
                sx += w;
            }
            string id = ped ? string.Format(StringTable.Lookup(114486965), block.capacity) : string.Format(StringTable.Lookup(114486948), block.vehicleClassId);
            string labelText = string.Format(StringTable.Lookup(114486970), id, length);
            var label = CreateText(labelText, 12, Brushes.Black);
            // If the full label does not fit within the block less 8 pixels, the ID alone is
            // tried; if that still does not fit, no text is drawn.
            if (label.Width > width - 8)
                label = CreateText(id, 12, Brushes.Black);
            if (label.Width <= width - 8)
            {
                // The clip keeps the text 4 pixels inside each edge of the block.
                dc.PushClip(new RectangleGeometry(new Rect(x + 4, y, Math.Max(0, width - 8), height)));
                dc.DrawText(label, new Point(x + 4, y + (height - label.Height) / 2));
                dc.Pop();
            }
        }
        visual.Drawing.Freeze();
        Canvas().Children.Add(visual);
    }

    private void DrawTick(DrawingContext dc, double seconds, double y)
    {
        double x = LeftMargin() + seconds * PixelsPerUnit();
        dc.DrawLine(tickPen, new Point(x, 63), new Point(x, y));
        var text = CreateText(string.Format(StringTable.Lookup(114486933), seconds), 11, Brushes.DimGray);
        dc.DrawText(text, new Point(x - text.Width / 2, 43));
        // The extra label at x 0 is drawn only for the tick at time 0.
        if (seconds == 0)
            DrawLabel(dc, StringTable.Lookup(114487015), new Point(0, 43), 10, Brushes.DimGray, false);
    }

    private void DrawLegend(DrawingContext dc)
    {
        double x = 120;
        // Three legend swatches in the block colours, 67 pixels apart from x 120.
        foreach (var legend in new[] { Tuple.Create(StringTable.Lookup(114487016), greenBrush), Tuple.Create(StringTable.Lookup(114491145), yellowBrush), Tuple.Create(StringTable.Lookup(114487036), redBrush) })
        {
            dc.DrawRectangle(legend.Item2, blockPen, new Rect(x, 4, 10, 10));
            DrawLabel(dc, legend.Item1, new Point(x + 14, 0), 11, Brushes.DimGray, false);
            x += 67;
        }
    }

    private FormattedText CreateText(string text, double size, Brush brush)
    {
        return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, size, brush, pixelsPerDip);
    }

    private void DrawLabel(DrawingContext dc, string text, Point point, double size, Brush brush, bool bold)
    {
        var formattedText = CreateText(text, size, brush);
        if (bold)
            formattedText.SetFontWeight(FontWeights.SemiBold);
        dc.DrawText(formattedText, point);
    }

    private static double NiceStep(double value)
    {
        // Rounds up to 1, 2, 5 or 10 times a power of ten. For example, 18.5 gives magnitude 10
        // and normalized 1.85, so the step is 20. Values below 0.1 use magnitude 0.1.
        double magnitude = Math.Pow(10, Math.Floor(Math.Log10(Math.Max(0.1, value))));
        double normalized = value / magnitude;
        return (normalized <= 1 ? 1 : normalized <= 2 ? 2 : normalized <= 5 ? 5 : 10) * magnitude;
    }

    private static Brush CreateBrush(string color)
    {
        // Frozen so the shared static brushes are immutable.
        var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(color);
        brush.Freeze();
        return brush;
    }

    private static Pen CreatePen(string color, double thickness)
    {
        var pen = new Pen(CreateBrush(color), thickness);
        pen.Freeze();
        return pen;
    }

    #endregion
}
