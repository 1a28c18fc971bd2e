/*
 * A WPF element that draws a loaded corridor result and lets the pointer pick one time segment.
 * SetData stores the result, clears any hover and asks for a redraw. OnRender lays out the header
 * legend, value plot, per-row lanes, time axis and color legend from the current size, and records
 * the plot width. OnMouseMove uses that width and the fixed 116px left margin to map the pointer
 * to a segment, then SetHoverIndex rebuilds the readout text and redraws the highlight. Hit
 * testing depends on the last render, because plotWidth stays 0 until a render has laid out a
 * plot.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>Draws a corridor result as a timeline: measured series over time above one colored
/// lane per result row, with marker lines, legends and a hover readout per segment.</summary>
internal sealed partial class TimelineChart : FrameworkElement
{
    /// <summary>Marker fills and pens, frozen once and reused across marks.</summary>
    private static readonly Brush PrimaryLineBrush = Frozen(new SolidColorBrush(Color.FromRgb(117, 117, 117)));
    private static readonly Brush SecondaryLineBrush = Frozen(new SolidColorBrush(Color.FromRgb(117, 117, 117)));
    private static readonly Brush RaiseBrush = Frozen(new SolidColorBrush(Color.FromRgb(198, 40, 40)));
    private static readonly Brush DropBrush = Frozen(new SolidColorBrush(Color.FromRgb(102, 187, 106)));
    private static readonly Brush NoDataBrush = Frozen(new SolidColorBrush(Color.FromRgb(231, 233, 236)));
    private static readonly Brush MarkerLineBrush = Frozen(new SolidColorBrush(Color.FromRgb(2, 119, 189)));
    /// <summary>
    /// Series pens are 1.6px wide and the raise and drop pens 1.8px, so the raise and drop lines
    /// stand slightly above the plain series where they overlap.
    /// </summary>
    private static readonly Pen PrimaryLinePen = Frozen(new Pen(PrimaryLineBrush, 1.6));
    private static readonly Pen SecondaryLinePen = Frozen(new Pen(SecondaryLineBrush, 1.6));
    private static readonly Pen RaisePen = Frozen(new Pen(RaiseBrush, 1.8));
    private static readonly Pen DropPen = Frozen(new Pen(DropBrush, 1.8));
    private static readonly Pen DotOutlinePen = Frozen(new Pen(Brushes.White, 0.9));
    private static readonly Brush DemandBrush = Frozen(new SolidColorBrush(Color.FromRgb(102, 187, 106)));
    private static readonly Brush InQueueBrush = Frozen(new SolidColorBrush(Color.FromRgb(198, 40, 40)));
    private static readonly Brush MeteredBrush = Frozen(new SolidColorBrush(Color.FromRgb(102, 187, 106)));
    private static readonly Brush MixedBrush = Frozen(new SolidColorBrush(Color.FromRgb(117, 117, 117)));
    private static readonly Brush DiamondBrush = Frozen(new SolidColorBrush(Color.FromRgb(102, 187, 106)));
    private static readonly Pen GridPen = Frozen(new Pen(NoDataBrush, 1.0));
    private static readonly Pen AxisPen = Frozen(new Pen(Brushes.Black, 1.0));
    private static readonly Pen MarkerLinePen = Frozen(new Pen(MarkerLineBrush, 1.8));
    private static readonly Pen HoverPen = Frozen(new Pen(MarkerLineBrush, 2.0));

    /// <summary>The loaded data; null while none is loaded.</summary>
    private CorridorResult? data;
    /// <summary>The plot width, as last laid out by <see cref="OnRender"/>.</summary>
    private double plotWidth;

    /// <summary>The color scale the lanes are drawn with, built from the speed settings.</summary>
    private readonly ColorScale colorScale;

    /// <summary>The built brushes, one per distinct color, frozen and reused across cells.</summary>
    private readonly Dictionary<Color, Brush> brushCache;

    /// <summary>The hover readout; its content - and whether it is open - is driven from
    /// here.</summary>
    private readonly ToolTip toolTip;

    /// <summary>The hovered segment, or -1 while none is hovered.</summary>
    private int hoverIndex;

    /// <summary>Creates the surface.</summary>
    internal TimelineChart()
    {
        SnapsToDevicePixels = true;
        // Clipping keeps labels flipped or placed near the edges from painting outside the
        // element.
        ClipToBounds = true;
        // The scale is built once from the settings as they stand at construction, so later
        // changes to those settings reach only charts created afterwards.
        colorScale = ColorScale.FromSpeedSettings(global::VHelper.Properties.Settings.Default);
        brushCache = new Dictionary<Color, Brush>();
        // Assigning the element's ToolTip property to the same instance lets ToolTipService open
        // and close it, while this class keeps a field for setting its content directly.
        ToolTip = toolTip = new ToolTip();
        // The readout appears 200 ms after the pointer rests and stays up to 60 seconds, so it can
        // be read while the pointer moves between segments.
        ToolTipService.SetInitialShowDelay(this, 200);
        ToolTipService.SetShowDuration(this, 60000);
        hoverIndex = -1;
        // Runs before every opening so the readout can be cancelled while nothing is hovered.
        ToolTipOpening += OnToolTipOpening;
    }

    /// <summary>Maps a demand kind onto its marker fill; white when there is none.</summary>
    private static Brush GetKindBrush(DemandKind? kind)
    {
        // A null kind matches none of the checks and falls through to white, which is also what
        // any unlisted kind gets.
        if (kind == DemandKind.Demand)
        {
            return DemandBrush;
        }
        if (kind == DemandKind.InQueue)
        {
            return InQueueBrush;
        }
        if (kind == DemandKind.Metered)
        {
            return MeteredBrush;
        }

        return kind == DemandKind.Mixed ? MixedBrush : Brushes.White;
    }

    /// <summary>The readable name of a demand kind, or null when there is none.</summary>
    private static string? GetKindName(DemandKind? kind)
    {
        if (kind == DemandKind.Demand)
        {
            return "established";
        }
        if (kind == DemandKind.InQueue)
        {
            return "released";
        }
        if (kind == DemandKind.Metered)
        {
            return "restored";
        }

        // These names match the ones the header legend draws next to the same fills, so the
        // readout and the legend agree.
        return kind == DemandKind.Mixed ? "mixed" : null;
    }

    /// <summary>The loaded data; null while none is loaded.</summary>
    internal CorridorResult? GetData()
    {
        return data;
    }

    /// <summary>Loads data; null unloads.</summary>
    internal void SetData(CorridorResult? value)
    {
        data = value;
        // The hovered index may not exist in the new data, so it is dropped before the next render
        // or readout uses it.
        hoverIndex = -1;
        // Closing here keeps a readout for the previous data from staying on screen after the
        // swap.
        toolTip.IsOpen = false;
        InvalidateVisual();
    }

    /// <summary>The readout text for the segment at the given index, or null for an index
    /// outside the loaded data (no readout opens then).</summary>
    internal string? BuildTooltipText(int index)
    {
        CultureInfo culture;
        CorridorResult? result;
        TrafficMeasurement segment;
        StringBuilder text;
        // Guards every indexing below, and also covers SetHoverIndex passing -1, which yields null
        // content.
        if (data == null || index < 0 || index >= data.GetSegments().Count)
        {
            return null;
        }

        culture = CultureInfo.CurrentCulture;
        result = data;
        segment = result.GetSegments()[index];
        text = new StringBuilder("Video period ");
        // The tick uses the invariant culture so it reads the same in every locale, while the
        // decimals follow the user's culture with at most one place, for example 12.25 shows as
        // 12.3 in en-US.
        text.Append(segment.Tick().ToString(CultureInfo.InvariantCulture)).Append(" - ").Append(segment.Volume().ToString("0.#", culture)).Append(" - ").Append(segment.Occupancy().ToString("0.#", culture)).Append(" s");
        // Chooses singular only for exactly 1, so 0 and 2 both read as vehicles.
        text.Append(" - count ").Append(segment.Lanes().ToString(culture)).Append(segment.Lanes() == 1 ? " vehicle" : " vehicles").AppendLine();
        // The activation line appears only when some segment in the result has a Density, so
        // readouts for one result all have the same lines; a segment without one shows "-".
        if (result.GetSegments().Any(s => s.Density().HasValue))
        {
            text.Append("activates ").Append(segment.Density().HasValue ? segment.Density().Value.ToString("0.#", culture) : "-").Append(" s\r\n");
        }

        // The kind name in parentheses is added only when the segment has an AverageSpeed and a
        // known kind, so a kind never appears next to "-".
        text.Append("observed demand: ").Append(segment.AverageSpeed().HasValue ? segment.AverageSpeed().Value.ToString("0.#", culture) : "-").Append(segment.AverageSpeed().HasValue && GetKindName(segment.Quality()) != null ? " (" + GetKindName(segment.Quality()) + ")" : string.Empty).Append("\r\nestablished at ").Append(segment.Headway().ToString("0.#", culture)).Append(" s of its last period\r\n").Append("deactivates at ").Append(segment.Gap().ToString("0.#", culture));
        if (segment.Travel().HasValue)
        {
            text.Append("\r\nrestored at ").Append(segment.Travel().Value.ToString("0.#", culture));
        }

        if (segment.Delay().HasValue)
        {
            text.Append("\r\nreleased at ").Append(segment.Delay().Value.ToString("0.#", culture));
        }

        foreach (ResultRecord row in result.GetRows())
        {
            double? cellValue;
            // A row may have no values array or a shorter one than the segment list; either way
            // its cell counts as missing and shows "-".
            if (row.GetValues() != null && index < row.GetValues()!.Length)
            {
                cellValue = row.GetValues()![index];
            }
            else
            {
                cellValue = null;
            }

            double? value = cellValue;
            text.AppendLine().Append(row.GetLabel()).Append(": ");
            if (value.HasValue)
            {
                // For rows where IsModeTwo is true, a value within 0.01 of the result's total
                // length reads as reaching the ceiling instead of a number; for example, with a
                // total length of 600, a value of 599.995 shows that text.
                text.Append(row.IsModeTwo() && value.Value >= result.GetTotalLength() - 0.01 ? "at the observable ceiling" : value.Value.ToString("0.#", culture) + " s");
            }
            else
            {
                text.Append("-");
            }
        }

        return text.ToString();
    }

    /// <summary>Selects the segment under the pointer.</summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        Point position;
        int index;
        base.OnMouseMove(e);
        position = e.GetPosition(this);
        index = -1;
        // plotWidth is 0 until a render draws the plot, and the bounds test keeps the 116px label
        // margin and the right padding from selecting anything.
        if (data != null && plotWidth > 0d && data.GetLastSegmentEnd() > 0d && position.X >= 116d && position.X <= 116d + plotWidth)
        {
            // The pointer's fraction of the plot width scales to a time on the axis; for example,
            // x = 416 with a plot width of 600 and a last segment end of 900 gives (300 / 600) ×
            // 900 = 450.
            index = data.FindSegmentIndex((position.X - 116d) / plotWidth * data.GetLastSegmentEnd());
        }

        SetHoverIndex(index);
    }

    /// <summary>Closes the readout.</summary>
    protected override void OnMouseLeave(MouseEventArgs e)
    {
        base.OnMouseLeave(e);
        SetHoverIndex(-1);
    }

    /// <summary>Applies a hover selection: updates the readout, closes it when nothing is
    /// hovered, and redraws the highlight.</summary>
    private void SetHoverIndex(int index)
    {
        // Pointer moves inside the same segment end here, so the readout text is not rebuilt and
        // the chart not redrawn on every move.
        if (index == hoverIndex)
        {
            return;
        }

        hoverIndex = index;
        toolTip.Content = BuildTooltipText(index);
        // Content is already null for -1; the readout is also closed explicitly because it may
        // still be open from the previous segment.
        if (index < 0)
        {
            toolTip.IsOpen = false;
        }

        InvalidateVisual();
    }

    /// <summary>Draws the header legend, the plot with its deviation bars, series and marks,
    /// one lane per result row, the marker lines, the hover highlight, the time axis and the
    /// color legend. Too small a surface stays blank; without data a notice is shown.</summary>
    protected override void OnRender(DrawingContext dc)
    {
        double width = ActualWidth, height = ActualHeight;
        // Filling the whole surface makes every point hit-testable, so mouse moves and leaves are
        // reported over blank areas too, and it clears the previous drawing.
        dc.DrawRectangle(Brushes.White, null, new Rect(0d, 0d, width, height));
        // Reset first so that an early return below leaves hover hit testing switched off.
        plotWidth = 0d;
        // Below 260 × 150 the fixed margins and bands leave no usable plot, so only the white fill
        // is drawn.
        if (width < 260d || height < 150d)
        {
            return;
        }

        CorridorResult? result = data;
        if (result == null || result.GetSegments().Count == 0 || result.GetLastSegmentEnd() <= 0d)
        {
            dc.DrawText(CreateText("No queue-counter report loaded.", Brushes.DimGray, 11d, false), new Point(12d, 12d));
            return;
        }

        int rowCount = result.GetRows().Count;
        // One 4px gap goes between mode groups, so three distinct modes reserve 8px.
        double groupGaps = Math.Max(0, result.GetRows().Select(r => r.GetMode()).Distinct().Count() - 1) * 4d;
        double reserved = 76d + (rowCount > 0 ? 8d : 0d) + groupGaps;
        // Lanes are 5 to 12px tall and whole pixels. For example, with a height of 400, 10 rows
        // and two modes, reserved = 76 + 8 + 4 = 88, (400 − 88 − 110) / 10 = 20.2 floors to 20,
        // and that is capped to 12.
        double laneHeight = rowCount == 0 ? 0d : Math.Max(5d, Math.Min(12d, Math.Floor((height - reserved - 110d) / rowCount)));
        // At 11px or more there is room for a label on every lane; below that, labels appear only
        // at group edges.
        bool labelEveryLane = laneHeight >= 11d;
        double lanesHeight = rowCount * laneHeight + groupGaps;
        ChartLayout layout = new ChartLayout();
        layout.PlotAreaWidth = width - 116d - 20d;
        layout.PlotTop = 32d;
        // The plot ends above two 22px bands, for the time axis and the color legend, plus the
        // lanes and their 8px spacer, but is never shorter than 40px. With the numbers above: 400
        // − 44 − 124 − 8 = 224, so lanes run from 232 to 356.
        layout.PlotBottom = Math.Max(layout.PlotTop + 40d, height - 22d - 22d - lanesHeight - (rowCount > 0 ? 8d : 0d));
        double lanesTop = layout.PlotBottom + (rowCount > 0 ? 8d : 0d);
        double lanesBottom = lanesTop + lanesHeight;
        plotWidth = layout.PlotAreaWidth;
        layout.RawMax = result.GetLastSegmentEnd();
        // Adds 4% headroom above the largest value and never goes below 1. For example, a maximum
        // of 50 gives 52.
        layout.NiceMax = Math.Max(1d, result.GetMaxSegmentValue() * 1.04);
        // Aims for about five value gridlines. For example, 52 / 5 = 10.4 rounds up to a step of
        // 20, giving lines at 0, 20 and 40.
        double countStep = GetNiceTickStep(layout.NiceMax / 5d);
        Func<double, double> toX = layout.ToX;
        Func<double, double> toY = layout.ToY;
        CultureInfo culture = CultureInfo.CurrentCulture;

        FormattedText title = CreateText(result.GetSummary(), Brushes.Black, 12.5, true);
        dc.DrawText(title, new Point(8d, 7d));
        // Legend entries start at the plot's left edge, or 22px after the title when the title is
        // longer.
        double legendX = Math.Max(116d, 8d + title.Width + 22d);
        legendX = DrawLegendLine(dc, legendX, 9d, PrimaryLinePen, RuntimeGuard.Lookup(1924588790));
        legendX = DrawLegendLine(dc, legendX, 9d, SecondaryLinePen, RuntimeGuard.Lookup(1924588773));
        bool hasDensity = result.GetSegments().Any(s => s.Density().HasValue);
        if (result.GetSegments().Any(s => s.AverageSpeed().HasValue))
        {
            dc.DrawEllipse(Brushes.White, DotOutlinePen, new Point(legendX + 6d, 16d), 3d, 3d);
            FormattedText speedLabel = CreateText(RuntimeGuard.Lookup(1924535807) + (hasDensity && !result.GetIsLinear() ? RuntimeGuard.Lookup(1924588752) : string.Empty), Brushes.Black, 11d, false);
            dc.DrawText(speedLabel, new Point(legendX + 15d, 9d));
            legendX += 15d + speedLabel.Width + 8d;
            // The four kind swatches are shown only when at least one segment has a kind, and they
            // are nested under the speed entry.
            if (result.GetSegments().Any(s => s.Quality() != null))
            {
                foreach ((DemandKind kind, string name) in new (DemandKind, string)[] { (DemandKind.Demand, "established"), (DemandKind.InQueue, "released"), (DemandKind.Metered, "restored"), (DemandKind.Mixed, "mixed") })
                {
                    dc.DrawEllipse(GetKindBrush(kind), DotOutlinePen, new Point(legendX + 4d, 16d), 3d, 3d);
                    FormattedText kindLabel = CreateText(name, Brushes.DimGray, 11d, false);
                    dc.DrawText(kindLabel, new Point(legendX + 10d, 9d));
                    legendX += 10d + kindLabel.Width + 8d;
                }
            }

            // Adds extra space after the speed group so the next entry reads as separate.
            legendX += 12d;
        }

        if (hasDensity)
        {
            dc.DrawGeometry(DiamondBrush, null, CreateDiamond(new Point(legendX + 6d, 16d), 3.6));
            FormattedText densityLabel = CreateText(RuntimeGuard.Lookup(1924588736) + (result.GetIsLinear() ? RuntimeGuard.Lookup(1924588752) : string.Empty), Brushes.Black, 11d, false);
            dc.DrawText(densityLabel, new Point(legendX + 15d, 9d));
            legendX += 15d + densityLabel.Width + 20d;
        }

        if (result.GetSegments().Any(s => s.Travel() != null))
        {
            legendX = DrawLegendLine(dc, legendX, 9d, RaisePen, RuntimeGuard.Lookup(1924588592));
        }

        if (result.GetSegments().Any(s => s.Delay() != null))
        {
            DrawLegendLine(dc, legendX, 9d, DropPen, RuntimeGuard.Lookup(1924588561));
        }

        // Each gridline is snapped to a pixel centre so the 1px pen stays crisp, and its label is
        // right-aligned 8px left of the plot.
        for (double value = 0d; value <= layout.NiceMax; value += countStep)
        {
            dc.DrawLine(GridPen, new Point(116d, Snap(toY(value))), new Point(116d + layout.PlotAreaWidth, Snap(toY(value))));
            // Only the topmost label gets the extra suffix: the one where the next step would pass
            // NiceMax, which is 40 in the example above.
            FormattedText tickLabel = CreateText(value.ToString(RuntimeGuard.Lookup(1924548024), culture) + (value + countStep > layout.NiceMax ? RuntimeGuard.Lookup(1924588557) : string.Empty), Brushes.DimGray, 11d, false);
            dc.DrawText(tickLabel, new Point(108d - tickLabel.Width, toY(value) - tickLabel.Height / 2d));
        }

        // The clip reaches 4px above the plot and 1px below it, so marks at the extremes stay
        // visible while bars and lines cannot spill into the lanes or header.
        dc.PushClip(new RectangleGeometry(new Rect(116d, layout.PlotTop - 4d, layout.PlotAreaWidth, layout.PlotBottom - layout.PlotTop + 5d)));
        foreach (TrafficMeasurement segment in result.GetSegments())
        {
            // Differences under 0.5 draw no bar, so near-equal pairs don't leave slivers.
            if (Math.Abs(segment.Gap() - segment.Headway()) < 0.5)
            {
                continue;
            }

            // The bar spans from the smaller to the larger of Gap and Headway, and its fill shows
            // which of the two is higher.
            double barTop = toY(Math.Max(segment.Gap(), segment.Headway()));
            double barBottom = toY(Math.Min(segment.Gap(), segment.Headway()));
            // Volume and Occupancy serve as a segment's start and end on the time axis; the width
            // is clamped at 0 so a reversed pair draws nothing.
            dc.DrawRectangle(segment.Gap() > segment.Headway() ? RaiseBrush : DropBrush, null, new Rect(toX(segment.Volume()), barTop, Math.Max(0d, toX(segment.Occupancy()) - toX(segment.Volume())), barBottom - barTop));
        }

        // Draw order sets stacking: later lines paint over earlier ones, so the Lanes series ends
        // up on top.
        dc.DrawGeometry(null, RaisePen, CreateSeriesGeometry(result.GetSegments(), s => s.Density(), toX, toY));
        dc.DrawGeometry(null, DropPen, CreateSeriesGeometry(result.GetSegments(), s => s.AverageSpeed(), toX, toY));
        dc.DrawGeometry(null, SecondaryLinePen, CreateSeriesGeometry(result.GetSegments(), s => s.Headway(), toX, toY));
        dc.DrawGeometry(null, PrimaryLinePen, CreateSeriesGeometry(result.GetSegments(), s => s.Lanes(), toX, toY));
        foreach (TrafficMeasurement segment in result.GetSegments().Where(s => s.Quality() != null))
        {
            // Relies on every segment with a Quality also having an AverageSpeed; Value would
            // throw otherwise. The dot sits at the segment's horizontal midpoint.
            dc.DrawEllipse(GetKindBrush(segment.Quality()), DotOutlinePen, new Point((toX(segment.Volume()) + toX(segment.Occupancy())) / 2d, toY(segment.AverageSpeed()!.Value)), 2.6, 2.6);
        }

        foreach (TrafficMeasurement segment in result.GetSegments().Where(s => s.Density().HasValue))
        {
            dc.DrawGeometry(DiamondBrush, null, CreateDiamond(new Point((toX(segment.Volume()) + toX(segment.Occupancy())) / 2d, toY(segment.Density()!.Value)), 2.4));
        }

        // Ends the plot clip before the axes, lanes and marker lines, which lie partly outside it.
        dc.Pop();
        dc.DrawLine(AxisPen, new Point(Snap(116d), layout.PlotTop), new Point(Snap(116d), layout.PlotBottom));
        dc.DrawLine(AxisPen, new Point(116d, Snap(layout.PlotBottom)), new Point(116d + layout.PlotAreaWidth, Snap(layout.PlotBottom)));

        double laneY = lanesTop;
        // Lanes of 8px or more lose their bottom pixel so a 1px seam separates rows; thinner lanes
        // stay solid to keep the color visible.
        double cellHeight = laneHeight >= 8d ? laneHeight - 1d : laneHeight;
        for (int rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            ResultRecord row = result.GetRows()[rowIndex];
            // Rows are grouped where consecutive rows share a mode; a group starts or ends
            // wherever the mode changes from the neighbouring row.
            bool groupStart = rowIndex == 0 || result.GetRows()[rowIndex - 1].GetMode() != row.GetMode();
            bool groupEnd = rowIndex == rowCount - 1 || result.GetRows()[rowIndex + 1].GetMode() != row.GetMode();
            // Matches the 4px per group boundary that groupGaps reserved in the layout.
            if (groupStart && rowIndex > 0)
            {
                laneY += 4d;
            }

            for (int segmentIndex = 0; segmentIndex < result.GetSegments().Count; segmentIndex++)
            {
                double? cellValue = row.GetValues() != null && segmentIndex < row.GetValues()!.Length ? row.GetValues()![segmentIndex] : null;
                double cellLeft = toX(result.GetSegments()[segmentIndex].Volume());
                // The extra 0.6px lets each cell overlap its right neighbour so no background seam
                // shows between them, and the plot's right edge caps the width. A cell that falls
                // entirely past that edge ends up with zero or negative width and is skipped.
                double cellWidth = Math.Min(116d + layout.PlotAreaWidth, toX(result.GetSegments()[segmentIndex].Occupancy()) + 0.6) - cellLeft;
                if (cellWidth > 0d)
                {
                    dc.DrawRectangle(cellValue.HasValue ? GetValueBrush(cellValue.Value) : NoDataBrush, null, new Rect(cellLeft, laneY, cellWidth, cellHeight));
                }
            }

            // When lanes are too thin for every label, only a group's first and last rows get one.
            // Rows where IsModeTwo is true draw darker than the rest.
            if (labelEveryLane || groupStart || groupEnd)
            {
                FormattedText rowLabel = CreateText(row.GetLabel(), row.IsModeTwo() ? Brushes.Black : Brushes.DimGray, labelEveryLane ? 11d : 10d, false);
                int groupSize = 1;
                for (int before = rowIndex - 1; before >= 0 && result.GetRows()[before].GetMode() == row.GetMode(); before--)
                {
                    groupSize++;
                }

                for (int after = rowIndex + 1; after < rowCount && result.GetRows()[after].GetMode() == row.GetMode(); after++)
                {
                    groupSize++;
                }

                // With thin lanes, a group's first label hangs from its top edge, its last label
                // sits on its bottom edge and a single-row group's label is centred, so the two
                // edge labels of a group move apart.
                double labelY = labelEveryLane || (groupStart && groupEnd) ? laneY + (cellHeight - rowLabel.Height) / 2d : groupStart ? laneY - 1d : laneY + cellHeight - rowLabel.Height + 1d;
                // An end label is drawn only when the group is tall enough for two labels. For
                // example, with 6px lanes and a 13px label, the group needs at least 24px, which
                // is four rows.
                if (labelEveryLane || groupStart || groupSize * laneHeight >= 2d * rowLabel.Height - 2d)
                {
                    dc.DrawText(rowLabel, new Point(108d - rowLabel.Width, labelY));
                }
            }

            laneY += laneHeight;
        }

        // Starts at negative infinity so the first marker label is always drawn.
        double lastLabelRight = double.NegativeInfinity;
        foreach (ValueTag line in result.GetLines())
        {
            double lineX = Snap(toX(line.GetNumericValue()));
            dc.DrawLine(MarkerLinePen, new Point(lineX, layout.PlotTop), new Point(lineX, rowCount > 0 ? lanesBottom : layout.PlotBottom));
            FormattedText lineLabel = CreateText(line.GetTextValue(), Brushes.Black, 11d, false);
            // A label that would pass the plot's right edge flips to the line's left side.
            double labelX = lineX + 4d + lineLabel.Width > 116d + layout.PlotAreaWidth ? lineX - 4d - lineLabel.Width : lineX + 4d;
            // A label starting within 6px of the last drawn label is skipped, but its line is
            // still drawn.
            if (labelX < lastLabelRight + 6d)
            {
                continue;
            }

            dc.DrawRectangle(MarkerLineBrush, null, new Rect(labelX - 2d, layout.PlotTop, lineLabel.Width + 4d, lineLabel.Height));
            dc.DrawText(lineLabel, new Point(labelX, layout.PlotTop));
            lastLabelRight = labelX + lineLabel.Width;
        }

        // The bounds check guards against a hover index that no longer fits the segments of this
        // render.
        if (hoverIndex >= 0 && hoverIndex < result.GetSegments().Count)
        {
            TrafficMeasurement hovered = result.GetSegments()[hoverIndex];
            double hoverLeft = Snap(toX(hovered.Volume()));
            // The outline is at least 1px wide, so a zero-length segment still shows a highlight.
            // It covers both the plot and the lanes.
            double hoverRight = Snap(Math.Max(toX(hovered.Occupancy()), toX(hovered.Volume()) + 1d));
            dc.DrawRectangle(null, HoverPen, new Rect(hoverLeft, layout.PlotTop, hoverRight - hoverLeft, (rowCount > 0 ? lanesBottom : layout.PlotBottom) - layout.PlotTop));
        }

        // About one time tick per 70px, and at least two. For example, a 700px plot gives 10
        // ticks, and with a last end of 900 the raw step of 90 rounds up to 100.
        double timeStep = GetNiceTickStep(layout.RawMax / Math.Max(2d, Math.Floor(layout.PlotAreaWidth / 70d)));
        // The 1e-9 allowance keeps a tick that lands exactly on RawMax after repeated
        // floating-point additions.
        for (double time = 0d; time <= layout.RawMax + 1e-09; time += timeStep)
        {
            double tickX = Snap(toX(time));
            dc.DrawLine(AxisPen, new Point(tickX, lanesBottom), new Point(tickX, lanesBottom + 4d));
            // Steps below 1 use a separate number format from whole steps, so fractional ticks can
            // show their decimals.
            FormattedText timeLabel = CreateText(time.ToString(timeStep < 1d ? RuntimeGuard.Lookup(1924566194) : RuntimeGuard.Lookup(1924554142), culture), Brushes.DimGray, 11d, false);
            dc.DrawText(timeLabel, new Point(tickX - timeLabel.Width / 2d, lanesBottom + 5d));
        }

        FormattedText axisLabel = CreateText(RuntimeGuard.Lookup(1924588656), Brushes.DimGray, 11d, false);
        dc.DrawText(axisLabel, new Point(102d - axisLabel.Width, lanesBottom + 5d));
        if (rowCount > 0)
        {
            // The legend sits 3px into the bottom 22px band that the layout reserved below the
            // time axis.
            DrawColorLegend(dc, 116d, height - 22d + 3d, 116d + layout.PlotAreaWidth);
        }
    }

    /// <summary>Builds a diamond marker of the given half-diagonal.</summary>
    private static Geometry CreateDiamond(Point center, double radius)
    {
        StreamGeometry geometry;
        using (StreamGeometryContext context = (geometry = new StreamGeometry()).Open())
        {
            // The figure is filled and closed, so the three LineTo calls return to the top point.
            // It is frozen below so it can be drawn without change tracking.
            context.BeginFigure(new Point(center.X, center.Y - radius), true, true);
            context.LineTo(new Point(center.X + radius, center.Y), true, false);
            context.LineTo(new Point(center.X, center.Y + radius), true, false);
            context.LineTo(new Point(center.X - radius, center.Y), true, false);
        }

        geometry.Freeze();
        return geometry;
    }

    /// <summary>Draws one legend entry and returns the x after it.</summary>
    private double DrawLegendLine(DrawingContext dc, double x, double y, Pen pen, string label)
    {
        dc.DrawLine(pen, new Point(x, y + 7d), new Point(x + 22d, y + 7d));
        FormattedText text = CreateText(label, Brushes.Black, 11d, false);
        dc.DrawText(text, new Point(x + 28d, y));
        // Returns the start of the next entry: 22px of line, a 6px gap, the label and 20px
        // spacing. For example, x = 116 with a 40px label gives 204.
        return x + 28d + text.Width + 20d;
    }

    /// <summary>Draws the lane color legend on one line: a gradient for a continuous scale,
    /// otherwise one swatch per band, stopping at the first band that does not fit; then the
    /// no-data swatch when it fits.</summary>
    private void DrawColorLegend(DrawingContext dc, double x, double y, double right)
    {
        FormattedText bandText;
        bool overflows;
        CultureInfo culture = CultureInfo.CurrentCulture;
        FormattedText caption = CreateText(RuntimeGuard.Lookup(1924588649), Brushes.DimGray, 11d, false);
        dc.DrawText(caption, new Point(x, y));
        x += caption.Width + 10d;
        bool continuous = colorScale.IsContinuous();
        if (continuous)
        {
            // The gradient's right-hand value is the last entry of Thresholds2, or 0 when that
            // list is empty; the gradient swatch is a fixed 140px.
            double maximum = colorScale.Thresholds2().Count > 0 ? colorScale.Thresholds2()[colorScale.Thresholds2().Count - 1] : 0d;
            FormattedText minimumText = CreateText(colorScale.MinimumValue().ToString(culture), Brushes.DimGray, 11d, false);
            dc.DrawText(minimumText, new Point(x, y));
            x += minimumText.Width + 4d;
            dc.DrawRectangle(colorScale.CreateBrush(false), null, new Rect(x, y + 2d, 140d, 10d));
            x += 144d;
            FormattedText maximumText = CreateText(maximum.ToString(culture) + RuntimeGuard.Lookup(1924561271), Brushes.DimGray, 11d, false);
            dc.DrawText(maximumText, new Point(x, y));
            x += maximumText.Width + 16d;
        }
        else
        {
            foreach (LegendEntry2 band in colorScale.ColorBands())
            {
                bandText = CreateText(band.Text, Brushes.DimGray, 11d, false);
                // A band that would pass the right edge ends the whole legend, so the no-data
                // swatch after it is skipped too.
                overflows = x + 18d + bandText.Width > right;
                if (overflows)
                {
                    return;
                }

                // Each swatch takes its brush from the band's From value, so it uses the same
                // mapping as the lane cells.
                dc.DrawRectangle(GetValueBrush(band.From), null, new Rect(x, y + 2d, 14d, 10d));
                dc.DrawText(bandText, new Point(x + 18d, y));
                x += 18d + bandText.Width + 12d;
            }

            x += 4d;
        }

        FormattedText noDataText = CreateText(RuntimeGuard.Lookup(1924588712), Brushes.DimGray, 11d, false);
        // The no-data swatch is drawn only if its 18px plus label fit before the right edge.
        if (x + 18d + noDataText.Width <= right)
        {
            dc.DrawRectangle(NoDataBrush, null, new Rect(x, y + 2d, 14d, 10d));
            dc.DrawText(noDataText, new Point(x + 18d, y));
        }
    }

    /// <summary>Builds a step line for a series: each segment with a value draws a horizontal
    /// run across its span, consecutive runs are joined, and a segment without a value breaks
    /// the line.</summary>
    private static Geometry CreateSeriesGeometry(IList<TrafficMeasurement> segments, Func<TrafficMeasurement, double?> selector, Func<double, double> toX, Func<double, double> toY)
    {
        StreamGeometry geometry;
        using (StreamGeometryContext context = (geometry = new StreamGeometry()).Open())
        {
            // Tracks whether a figure is open, so consecutive segments with values join into one
            // polyline.
            bool drawing = false;
            foreach (TrafficMeasurement segment in segments)
            {
                double? value = selector(segment);
                // A missing value closes the run; the next valued segment starts a new, unfilled
                // figure instead of bridging the gap.
                if (value == null)
                {
                    drawing = false;
                    continue;
                }

                Point start = new Point(toX(segment.Volume()), toY((double)value));
                // Joining from the previous run's end to this segment's start gives a vertical
                // riser at the boundary. For example, 5 over [0,10] then 7 over [10,20] goes
                // (0,5)→(10,5)→(10,7)→(20,7).
                if (drawing)
                {
                    context.LineTo(start, true, false);
                }
                else
                {
                    context.BeginFigure(start, false, false);
                }

                context.LineTo(new Point(toX(segment.Occupancy()), toY((double)value)), true, false);
                drawing = true;
            }
        }

        geometry.Freeze();
        return geometry;
    }

    /// <summary>Rounds a raw step up to the next 1, 2, 2.5 or 5 times a power of ten.</summary>
    internal static double GetNiceTickStep(double rawStep)
    {
        double magnitude;
        // Zero, negative or NaN-free nonpositive input returns 1, which also keeps Log10 from
        // receiving a value it cannot take.
        if (rawStep <= 0d)
        {
            return 1d;
        }

        // The power of ten at or below the raw step; for example, 37 gives 10 and 0.3 gives 0.1.
        magnitude = Math.Pow(10d, Math.Floor(Math.Log10(rawStep)));
        // The 1e-9 tolerance lets a step that already equals a nice value keep it despite
        // rounding. For example, 37 returns 50 and 0.3 returns 0.5.
        foreach (double factor in new double[4] { 1d, 2d, 2.5, 5d })
        {
            if (factor * magnitude >= rawStep - 1e-9)
            {
                return factor * magnitude;
            }
        }

        // Reached when the raw step exceeds 5 × magnitude. For example, 7 returns 10.
        return 10d * magnitude;
    }

    /// <summary>Snaps a coordinate to the 1px pen's centre so the strokes land crisp.</summary>
    private static double Snap(double value)
    {
        // For example, 37.4 becomes 37.5. Math.Round rounds halves to even, so 36.5 becomes 36.5
        // and 37.5 becomes 38.5.
        return Math.Round(value) + 0.5;
    }

    /// <summary>Builds a formatted text for the surface.</summary>
    private FormattedText CreateText(string text, Brush brush, double size, bool bold)
    {
        Typeface typeface;
        // Bold text uses SemiBold in the system message font.
        typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, bold ? FontWeights.SemiBold : FontWeights.Normal, FontStretches.Normal);
        // A null string is drawn as empty, and the current DPI scale is passed so the text is
        // measured and rendered at the right size.
        return new FormattedText(text ?? string.Empty, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight, typeface, size, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip);
    }

    /// <summary>The lane cells' fill for a value: the color scale's color, one frozen brush per
    /// color, kept in brushCache.</summary>
    private Brush GetValueBrush(double value)
    {
        Color color = colorScale.GetColor(value);
        Brush brush;
        if (!brushCache.TryGetValue(color, out brush))
        {
            brush = Frozen(new SolidColorBrush(color));
            brushCache.Add(color, brush);
        }

        return brush;
    }

    /// <summary>Freezes a freezable and returns it.</summary>
    private static T Frozen<T>(T value) where T : Freezable
    {
        value.Freeze();
        return value;
    }

    /// <summary>Suppresses the readout while no segment is hovered.</summary>
    private void OnToolTipOpening(object? sender, ToolTipEventArgs e)
    {
        // Marking the event handled cancels the opening, so the readout only shows over a segment.
        e.Handled = hoverIndex < 0;
    }

    /// <summary>The plot extents of one rendering pass.</summary>
    private sealed partial class ChartLayout
    {
        /// <summary>
        /// RawMax is the time extent on the x axis, while NiceMax is the padded value extent on the
        /// y axis.
        /// </summary>
        public double RawMax;
        public double PlotAreaWidth;
        public double PlotBottom;
        public double NiceMax;
        public double PlotTop;

        /// <summary>A time as x: 0 at the plot's left edge (116px), RawMax at its right edge.</summary>
        public double ToX(double time)
        {
            return 116d + time / RawMax * PlotAreaWidth;
        }

        /// <summary>A value as y: 0 on PlotBottom, NiceMax on PlotTop.</summary>
        public double ToY(double value)
        {
            return PlotBottom - value / NiceMax * (PlotBottom - PlotTop);
        }
    }
}
