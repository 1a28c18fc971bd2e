/*
 * Turns a controller's phase data into a frozen WPF DrawingVisual of the timing chart. Both
 * constructors first collect one bar per phase into intervals, either from the legacy
 * ring-sequence grid (moved aside in ChartBuilder.Aside.cs) or from the barrier and ring groups
 * of a Controller, and then call Render once. Render places bars end to end within each ring
 * and makes each barrier as long as its longest ring. A single seconds-to-pixels scale is shared
 * by bars, ticks and barrier lines. Background, title, legend, ticks and row bands go into the
 * root drawing, while each bar and the barrier lines are added afterwards as child visuals, so
 * they paint on top.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

/// <summary>
/// All fields are filled during construction; SetRowHeight and SetScale only change stored values
/// and never redraw the visual that has already been built.
/// </summary>
public sealed partial class ChartBuilder
{
    private DrawingVisual visual;
    private double totalSpan;
    private double plotWidth;
    private double chartHeight;
    private readonly double width;
    private readonly double pixelsPerDip;
    private double rowHeight = 28;
    private double scale = 1;

    private readonly List<QueueSegment> intervals = new List<QueueSegment>();
    private readonly List<double> boundaries = new List<double>();

    public ChartBuilder(
        GridCellIndex controller,
        int mode,
        double pixelWidth = 640,
        double dpiScale = 1)
    {
        width = NormalizeWidth(pixelWidth);
        // A non-positive DPI scale falls back to 1; this value is passed to every FormattedText
        // that Text creates.
        pixelsPerDip = dpiScale > 0 ? dpiScale : 1;

        if (controller != null)
        {
            BuildStripesFromGrid(controller, mode);
        }

        // Render runs even when the controller is null: with no intervals, TotalSpan stays 0 and
        // the chart shows only the title, the legend and the static-plan note.
        Render(mode);
    }

    public ChartBuilder(
        VisualSource source,
        int mode,
        double pixelWidth = 640,
        double dpiScale = 1)
    {
        width = NormalizeWidth(pixelWidth);
        pixelsPerDip = dpiScale > 0 ? dpiScale : 1;

        // Stripes are built only when the source carries a Controller; otherwise the chart is
        // rendered empty, as above.
        if (source?.Controller != null)
        {
            BuildStripesFromSource(source, mode);
        }

        Render(mode);
    }


    #region Intervals

    private static readonly Typeface AxisTypeface =
        new Typeface("Segoe UI");

    private static readonly Brush GreenBrush = ColorOf("#35B745");
    private static readonly Brush WalkBrush = ColorOf("#F4C95A");
    private static readonly Brush RedBrush = ColorOf("#E71F1F");
    private static readonly Brush MutedBrush = ColorOf("#F3F4F6");
    private static readonly Pen StripeBorderPen = MakePen("#646873", 0.7);
    private static readonly Pen GridPen = MakePen("#161616", 1.0);
    private static readonly Pen IndexGridPen = MakePen("#919191", 1.0);

    public DrawingVisual Visual()
    {
        return visual;
    }
    private void SetVisual(DrawingVisual value)
    {
        visual = value;
    }

    public double RowHeight()
    {
        return rowHeight;
    }

    public void SetRowHeight(double value)
    {
        rowHeight = value;
    }


    public double Scale()
    {
        return scale;
    }

    public void SetScale(double value)
    {
        scale = value;
    }

    internal IReadOnlyList<QueueSegment> Bars()
    {
        return intervals;
    }

    internal IReadOnlyList<double> Boundaries()
    {
        return boundaries;
    }

    internal double TotalSpan()
    {
        return totalSpan;
    }

    private void SetTotalSpan(double value)
    {
        totalSpan = value;
    }

    /// <summary>
    /// Fixed 64 px gutter for the row labels; every bar, tick and barrier line is placed at this x
    /// plus seconds times Scale.
    /// </summary>
    internal double LeftMargin()
    {
        return 64;
    }

    internal double PlotWidth()
    {
        return plotWidth;
    }

    private void SetPlotWidth(double value)
    {
        plotWidth = value;
    }

    internal double ChartHeight()
    {
        return chartHeight;
    }

    private void SetChartHeight(double value)
    {
        chartHeight = value;
    }

    private static double NormalizeWidth(double value)
    {
        // Widths below 330 are raised to 330, while non-positive, NaN or infinite widths become
        // 640; for example 200 gives 330 and -5 gives 640.
        return value > 0 && !double.IsInfinity(value) ? Math.Max(330, value) : 640;
    }

    private static double LayoutNumber(double value)
    {
        // Negative, zero, NaN and infinite values all become 0, so a bad timing value draws
        // nothing rather than a backwards or endless bar.
        return value > 0 && !double.IsInfinity(value) ? value : 0;
    }

    /// <summary>
    /// The legacy ring-sequence grid's bars (moved aside in ChartBuilder.Aside.cs: the legacy
    /// phase mapper reads controller tables that stand nowhere); without it a GridCellIndex chart
    /// shows no bars.
    /// </summary>
    partial void BuildStripesFromGrid(
        GridCellIndex controller,
        int mode);

    private void BuildStripesFromSource(VisualSource source, int mode)
    {
        Controller controller = source.Controller;

        // For a nonzero mode, the pattern whose PatternNumber equals the mode supplies the splits.
        Pattern controlPlan =
            mode != 0
                ? controller.Patterns?.FirstOrDefault(pattern =>
                    pattern.PatternNumber == mode)
                : null;

        // A positive mode with no matching pattern adds no intervals, leaving an empty chart.
        if (mode > 0 && controlPlan == null)
            return;

        Dictionary<int, RBCPhase> vehicleRoleMap =
            new Dictionary<int, RBCPhase>();

        foreach (VehicleSignalGroup signal in
                 controller.VehicleSignalGroups ?? new List<VehicleSignalGroup>())
        {
            RBCPhase role = new RBCPhase();
            RbcControllerMapper.ApplyVehicleSignalGroup(role, signal);

            // A pedestrian group is paired with a vehicle group only when both have the same ID.
            PedestrianSignalGroup pedestrianSignal =
                controller.PedestrianSignalGroups?.FirstOrDefault(p =>
                    p.ID == signal.ID);

            if (pedestrianSignal != null)
            {
                RbcControllerMapper.ApplyPedSignalGroup(role, pedestrianSignal);
            }

            // If two vehicle groups share an ID, the later one replaces the earlier entry.
            vehicleRoleMap[signal.ID] = role;
        }

        List<BarrierGroup> barriers = controller.Sequence?.BarrierGroups;

        if (barriers == null)
            return;

        for (int barrierIndex = 0; barrierIndex < barriers.Count; barrierIndex++)
        {
            List<RingGroup> rings = barriers[barrierIndex].RingGroups;

            if (rings == null)
                continue;

            // Only the first four ring groups of each barrier are charted.
            for (int ringIndex = 0;
                 ringIndex < Math.Min(4, rings.Count);
                 ringIndex++)
            {
                foreach (int signalId in
                         rings[ringIndex].VehicleSignalGroups ?? new List<int>())
                {
                    if (!vehicleRoleMap.TryGetValue(signalId, out RBCPhase role))
                        continue;

                    // Pattern splits are divided by 10, so a stored split of 250 becomes 25.0 s; a
                    // missing entry gives 0, and that phase is dropped.
                    double dll =
                        mode != 0
                            ? (controlPlan.VehicleSignalGroupsInPattern?.FirstOrDefault(v =>
                                v.VehicleSignalGroup == signalId)?.Split
                                ?? 0) / 10.0
                            : role.Max1 +
                              role.Yellow +
                              role.RedClearance;

                    AddInterval(
                        ringIndex,
                        barrierIndex,
                        role,
                        dll);
                }
            }
        }
    }

    private void AddInterval(
        int ringIndex,
        int barrierIndex,
        RBCPhase role,
        double dll)
    {
        // Written as !(dll > 0) so that NaN is rejected along with zero and negative values.
        if (!(dll > 0))
            return;

        double yellow = LayoutNumber(role.Yellow);
        double red = LayoutNumber(role.RedClearance);

        // Green is whatever the split leaves after yellow and red. For example, a split of 30 with
        // yellow 3 and red 2 gives green 25, and a split of 4 gives green 0 rather than -1.
        intervals.Add(new QueueSegment
        {
            index = ringIndex,
            count = barrierIndex,
            laneCount = role.Number,
            otherLaneCount = role.PedSGNumber,
            firstLength = LayoutNumber(dll - yellow - red),
            secondLength = yellow,
            thirdLength = red,
            limit = dll,
            otherFirstLength = role.PedSGNumber > 0 ? LayoutNumber(role.Walk) : 0,
            otherSecondLength = role.PedSGNumber > 0 ? LayoutNumber(role.FDW) : 0
        });
    }

    private void Render(int mode)
    {
        // Barrier count is the highest barrier index plus one; a barrier index with no bars still
        // adds a zero-length barrier and a duplicate boundary.
        int barrierCount =
            intervals.Count == 0
                ? 0
                : intervals.Max(interval => interval.count) + 1;

        double total = 0;

        for (int barrierIndex = 0; barrierIndex < barrierCount; barrierIndex++)
        {
            double barrierLength = 0;

            foreach (IGrouping<int, QueueSegment> ring in
                     intervals.Where(item => item.count == barrierIndex)
                              .GroupBy(item => item.index))
            {
                // Every ring in a barrier starts at the same time, the end of the previous
                // barrier, and its bars follow one after another by MaxLength.
                double offset = total;

                foreach (QueueSegment interval in ring)
                {
                    interval.offset = offset;
                    offset += interval.MaxLength;
                }

                // The barrier is as long as its longest ring. For example, rings of 20+30 s and 45
                // s give a 50 s barrier, and the next barrier starts at 50.
                barrierLength = Math.Max(barrierLength, offset - total);
            }

            total += barrierLength;

            // Boundaries hold cumulative end times, so the last entry equals the total span.
            boundaries.Add(total);
        }

        SetTotalSpan(total);
        SetPlotWidth(width - LeftMargin() - 24);
        // Scale is pixels per second. For example, a 640 px width gives a 552 px plot, and a 110 s
        // span gives about 5.02 px/s.
        SetScale(TotalSpan() > 0 ? PlotWidth() / TotalSpan() : 1);

        Dictionary<int, double> rowY = new Dictionary<int, double>();
        double y = 70;

        foreach (int ringIndex in
                 intervals.Select(item => item.index)
                          .Distinct()
                          .OrderBy(value => value))
        {
            rowY[ringIndex] = y;

            // Rows start at y 70. Each ring takes RowHeight, plus 24 when any of its phases has
            // walk or flashing don't-walk time, plus a 10 px gap, so two plain rings sit at 70 and
            // 108 and y ends at 146.
            y += RowHeight() +
                 (intervals.Any(item =>
                     item.index == ringIndex &&
                     (item.otherFirstLength > 0 || item.otherSecondLength > 0)) ? 24 : 0) +
                 10;
        }

        // The chart is at least 100 px tall even with no rows; y is reused below as the bottom
        // limit for tick and barrier lines.
        SetChartHeight(Math.Max(100, y));
        SetVisual(new DrawingVisual());

        using (DrawingContext dc = Visual().RenderOpen())
        {
            dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, ChartHeight()));

            DrawText(
                dc,
                mode == 0 ? "方案 0（相位）" : $"方案 {mode}",
                new Point(0, 0),
                12,
                Brushes.Black,
                true);

            DrawLegend(dc);

            // With nothing to scale, a note is drawn and Render returns before the ticks, bars and
            // barrier lines are drawn.
            if (TotalSpan() <= 0)
            {
                DrawText(
                    dc,
                    "未对 A/IP 传统阶段计划进行动态改写；扩展阶段保持静态 Max1。",
                    new Point(0, 38),
                    12,
                    Brushes.DimGray);

                return;
            }

            // The step aims for about one tick per 85 px, with at least two ticks. For example,
            // 552 px gives 6.49 ticks, 110 s / 6.49 ≈ 16.9, and that rounds up to a 20 s step.
            double axisMax = NiceAxisMaximum(TotalSpan() / Math.Max(2.0, PlotWidth() / 85.0));

            // 时间轴刻度
            for (double value = 0; value < TotalSpan() - axisMax * 0.05; value += axisMax)
            {
                DrawAxisTick(dc, value, y - 10);
            }

            // The end tick is always drawn at the exact total; the 5% guard in the loop above
            // stops a regular tick from landing almost on top of it, so 110 s gets ticks 0 to 100
            // and then 110.
            DrawAxisTick(dc, TotalSpan(), y - 10);

            // 左侧环行标签
            foreach (KeyValuePair<int, double> row in rowY)
            {
                // The label number is the ring index plus one, drawn beside a gray band that spans
                // the whole plot width.
                DrawText(
                    dc,
                    $"RING {row.Key + 1}",
                    new Point(0, row.Value + 6),
                    11,
                    Brushes.DimGray);

                dc.DrawRectangle(
                    MutedBrush,
                    null,
                    new Rect(LeftMargin(), row.Value, PlotWidth(), RowHeight()));

                // The pedestrian band sits 4 px under the ring row and is 20 px high, matching the
                // geometry DrawInterval uses for pedestrian bars.
                if (intervals.Any(item =>
                    item.index == row.Key &&
                    (item.otherFirstLength > 0 || item.otherSecondLength > 0)))
                {
                    DrawText(
                        dc,
                        "行人过街相位时间",
                        new Point(0, row.Value + RowHeight() + 7),
                        11,
                        Brushes.DimGray);

                    dc.DrawRectangle(
                        MutedBrush,
                        null,
                        new Rect(
                            LeftMargin(),
                            row.Value + RowHeight() + 4,
                            PlotWidth(),
                            20));
                }
            }
        }

        // 彩色条带
        foreach (QueueSegment interval in intervals)
        {
            // Bars are added after the root DrawingContext is closed, as separate child visuals,
            // so each bar paints over the gray bands.
            DrawInterval(
                interval,
                rowY[interval.index],
                false);

            // A second, pedestrian bar is drawn only when OtherLength is positive.
            if (interval.OtherLength > 0)
            {
                DrawInterval(
                    interval,
                    rowY[interval.index] + RowHeight() + 4,
                    true);
            }
        }

        // 屏障边界线
        DrawingVisual xAxisVisual = new DrawingVisual();

        using (DrawingContext xAxisContext = xAxisVisual.RenderOpen())
        {
            for (int index = 0; index < boundaries.Count; index++)
            {
                // Each barrier line runs from just under the tick labels down to the bottom of the
                // rows.
                double x = LeftMargin() + boundaries[index] * Scale();

                xAxisContext.DrawLine(
                    GridPen,
                    new Point(x, 64),
                    new Point(x, y - 10));

                // The last boundary is labelled as the time axis instead of with a barrier number.
                FormattedText label =
                    Text(
                        index == boundaries.Count - 1
                            ? "TIME(S)"
                            : $"Barrier {index + 1}",
                        11,
                        Brushes.DimGray);

                double previous =
                    index == 0
                        ? LeftMargin()
                        : LeftMargin() + boundaries[index - 1] * Scale();
                // A label is drawn only when the gap since the previous boundary is at least the
                // label width plus 8 px; this avoids overlap for short barriers.
                if (x - previous >= label.Width + 8)
                {
                    xAxisContext.DrawText(
                        label,
                        new Point(x - label.Width / 2, 22));
                }
            }
        }

        // Freezing makes the recorded drawings read-only once the chart is complete.
        xAxisVisual.Drawing.Freeze();

        Visual().Children.Add(xAxisVisual);
        Visual().Drawing.Freeze();
    }

    private void DrawInterval(
        QueueSegment interval,
        double y,
        bool pedestrian)
    {
        // Pedestrian bars use a fixed 20 px height so they fit the band drawn in Render.
        double rowHeight =
            pedestrian ? 20 : RowHeight();

        double duration =
            pedestrian
                ? interval.OtherLength
                : interval.SegmentLength;

        // Zero or negative durations draw nothing, so a phase with no walk time adds no empty
        // pedestrian visual.
        if (duration <= 0) return;

        double x =
            LeftMargin() + interval.offset * Scale();

        double length =
            duration * Scale();

        DrawingVisual stripeVisual = new DrawingVisual();
        // The phase identity is stored in the Tag property of the visual, so code that finds this
        // visual can tell which phase and lane it shows.
        stripeVisual.SetValue(
            FrameworkElement.TagProperty,
            interval.Describe(pedestrian));

        using (DrawingContext stripeDc = stripeVisual.RenderOpen())
        {
            // A pedestrian bar reuses the green and yellow brushes for walk and flashing
            // don't-walk and has no red part.
            double a = pedestrian ? interval.otherFirstLength : interval.firstLength;
            double r = pedestrian ? interval.otherSecondLength : interval.secondLength;
            double red = pedestrian ? 0d : interval.thirdLength;

            double currentX = x;

            // Parts are laid left to right from the bar start; parts of zero length are skipped
            // and take no width.
            foreach (Tuple<double, Brush> piece in new[]
            {
                Tuple.Create(a, GreenBrush),
                Tuple.Create(r, WalkBrush),
                Tuple.Create(red, RedBrush)
            })
            {
                if (piece.Item1 <= 0) continue;

                double pieceWidth =
                    piece.Item1 * Scale();

                stripeDc.DrawRectangle(
                    piece.Item2,
                    StripeBorderPen,
                    new Rect(currentX, y, pieceWidth, rowHeight));

                currentX += pieceWidth;
            }

            string roleText =
                pedestrian
                    ? $"行人阶段 #{interval.otherLaneCount}"
                    : $"机动车阶段 #{interval.laneCount}";

            FormattedText label = Text($"{roleText} {duration}秒", 12, Brushes.Black);

            // If the label with its duration is wider than the bar minus 8 px of padding, only the
            // phase name is tried instead.
            if (label.Width > length - 8)
            {
                label = Text(roleText, 12, Brushes.Black);
            }

            // If even the short label does not fit, the bar is left without text.
            if (label.Width <= length - 8)
            {
                // The clip keeps the text inside the bar, 4 px in from each edge.
                stripeDc.PushClip(
                    new RectangleGeometry(new Rect(
                        x + 4,
                        y,
                        Math.Max(0, length - 8),
                        rowHeight)));

                stripeDc.DrawText(label, new Point(x + 4, y + (rowHeight - label.Height) / 2));
                stripeDc.Pop();
            }
        }

        stripeVisual.Drawing.Freeze();
        Visual().Children.Add(stripeVisual);
    }


    #endregion
    private void DrawAxisTick(
        DrawingContext dc,
        double seconds,
        double contentY)
    {
        double x =
            LeftMargin() + seconds * Scale();

        dc.DrawLine(
            IndexGridPen,
            new Point(x, 63),
            new Point(x, contentY));

        // Tick values are formatted as plain doubles, centred on the tick line at y 43.
        var label = Text($"{seconds}", 11, Brushes.DimGray);

        dc.DrawText(
            label,
            new Point(x - label.Width / 2, 43));

        // Only the zero tick also draws the axis caption, placed in the left gutter.
        if (seconds == 0)
        {
            DrawText(
                dc,
                "分析时间/秒",
                new Point(0, 43),
                10,
                Brushes.DimGray);
        }
    }

    private void DrawLegend(DrawingContext dc)
    {
        // Legend entries start at x 120 and are spaced a fixed 67 px apart, each with a 10 px
        // swatch and its text 14 px to the right.
        double x = 120;

        foreach (Tuple<string, Brush> item in new[]
        {
            Tuple.Create("可用时间/秒", GreenBrush),
            Tuple.Create("行人过街相位时间/秒", WalkBrush),
            Tuple.Create("红灯清空",  RedBrush)
        })
        {
            dc.DrawRectangle(
                item.Item2,
                StripeBorderPen,
                new Rect(x, 4, 10, 10));

            DrawText(
                dc,
                item.Item1,
                new Point(x + 14, 0),
                11,
                Brushes.DimGray);

            x += 67;
        }
    }

    private FormattedText Text(
        string text,
        double size,
        Brush brush)
    {
        // All text uses the current culture and the pixels-per-dip value given to the constructor.
        return new FormattedText(
            text,
            System.Globalization.CultureInfo.CurrentCulture,
            FlowDirection.LeftToRight,
            AxisTypeface,
            size,
            brush,
            pixelsPerDip);
    }

    private void DrawText(
        DrawingContext dc,
        string value,
        Point point,
        double size,
        Brush brush,
        bool strong = false)
    {
        FormattedText text = Text(value, size, brush);

        if (strong)
            text.SetFontWeight(FontWeights.SemiBold);

        dc.DrawText(text, point);
    }

    private static double NiceAxisMaximum(double rough)
    {
        // The rough step is rounded up to 1, 2 or 5 times a power of ten. For example, 16.9 gives
        // magnitude 10 and fraction 1.69, so the result is 20; Max(0.1, …) keeps Log10 defined for
        // tiny or zero input.
        double magnitude =
            Math.Pow(10, Math.Floor(Math.Log10(Math.Max(0.1, rough))));

        double fraction = rough / magnitude;

        return
            (fraction <= 1 ? 1 :
             fraction <= 2 ? 2 :
             fraction <= 5 ? 5 : 10) * magnitude;
    }

    private static Brush ColorOf(string value)
    {
        SolidColorBrush brush =
            (SolidColorBrush)new BrushConverter().ConvertFromString(value);

        // Freezing makes the shared static brushes immutable, and so usable from any thread.
        brush.Freeze();
        return brush;
    }

    private static Pen MakePen(
        string color,
        double thickness)
    {
        Pen pen = new Pen(ColorOf(color), thickness);
        pen.Freeze();
        return pen;
    }

  
}
