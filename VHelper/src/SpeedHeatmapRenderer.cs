/*
 * Turns corridor speed data into a grid of coloured rectangles, each added as a frozen
 * DrawingVisual to the context's visual. RenderAll picks a builder for the current data provider.
 * Each builder turns its source into IntervalRange rows: a span along the path holding
 * ValueSnapshot members keyed by time. DrawHeatmapRows maps each span onto one pixel axis and each
 * member's position in its row onto the other. Colours come from a ColorScale cached on first use,
 * and each cell carries its source record as Tag. A legend and optional captions go beside the
 * grid, placed by the longest row seen so far.
 */
using Views;
using MapControl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class SpeedHeatmapRenderer : DiagramRendererBase
{
  /// <summary>
  /// Supplies the network, the target visual, the scale and the file settings; every getter below
  /// reads through it again on each call.
  /// </summary>
  private readonly NetworkRenderContext renderContext;

  private readonly CorridorDiagram diagram;
  /// <summary>
  /// Built lazily from the settings by GetColorScale and then kept for the life of this renderer,
  /// so later settings changes do not reach it.
  /// </summary>
  private ColorScale colorScale;
  /// <summary>
  /// Exit-sign label size, set only by RenderAll when ShowExitSign is on; DrawHeatmapRows reads it
  /// under the same setting to push the grid down.
  /// </summary>
  private double labelWidth = 0;
  private double labelHeight = 0;
  /// <summary>
  /// Only ever raised by DrawHeatmapRows, so it holds the longest row seen across all calls on this
  /// instance and positions the legend.
  /// </summary>
  private int speedHeatMapMaxCellCount = 0;

  public SpeedHeatmapRenderer(NetworkRenderContext renderContext, CorridorDiagram diagram)
  {
    this.renderContext = renderContext;
    this.diagram = diagram;
  }

  private VHelper.VISSIMNetwork GetNetwork()
  {
    return renderContext.GetNetwork();
  }

  private DrawingVisual GetVisual()
  {
    return renderContext.GetVisual();
  }

  private double GetScale()
  {
    return renderContext.GetScale();
  }

  private VHelper.VHelperFile GetVHelperFile()
  {
    return renderContext.VHelperFile;
  }

  private HashSet<int> GetExcludedTimePeriods()
  {
    // A missing file or an empty list gives an empty set, so no period is skipped. The list is
    // the comma-separated start times that the project file keeps; entries that are no number are
    // ignored.
    return (GetVHelperFile()?.SpeedHeatmapExcludedTimePeriods ?? string.Empty).Split(',')
      .Select(p => int.TryParse(p.Trim(), out int start) ? (int?)start : null)
      .Where(p => p.HasValue).Select(p => p.Value).ToHashSet();
  }

  private ColorScale GetColorScale()
  {
    return colorScale ?? (colorScale = ColorScale.FromSpeedSettings(VHelper.Properties.Settings.Default));
  }

  /// <summary>
  /// The drawing stands in SpeedHeatmapRenderer.Aside.cs, out of the build until the names it calls stand.
  /// </summary>
  public void RenderAll()
  {
    this.RenderAllMovedAside();
  }

  partial void RenderAllMovedAside();

  /// <summary>
  /// Draws one cell per member: the row's span sets the extent along the corridor, and the member
  /// index j sets the time slot of width cellWidth.
  /// </summary>
  internal void DrawHeatmapRows(IReadOnlyList<IntervalRange> heatMapSegments, int lastSegIndx, Func<int, string> timeLabelBuildingMethod, IReadOnlyList<string> captions)
  {
    double cellWidth = GetVHelperFile().SpeedHeatmapCellWidth;
    double pixelCount = GetVHelperFile().FreewayDiagramLengthPixels;
    double endOfDataLinkPostion = GetNetwork().FreewaySegments[GetNetwork().FreewaySegments.Count - 1].EndPosition;

    var corridorOrientation = TravelDirection.ParseOrDefault(GetVHelperFile().GetSelectedCorridorOrientation());

    double topEdgeY = 0;

    // Room for exit-sign labels is reserved only for right-positive orientations: label height
    // when horizontal, label width otherwise.
    var spotWithSlidingGuide = VHelper.Properties.Settings.Default.ShowExitSign && corridorOrientation.IsRightPositive();
    if (spotWithSlidingGuide)
      topEdgeY = corridorOrientation.IsHorizontal() ? labelHeight : labelWidth;

    // Starts the grid below the lane drawing plus a 10-pixel gap; with a lane width of 12,
    // lastSegIndx 3 and an offset of 20, y is 12×4+20+10 = 78.
    var y = GetVHelperFile().LayoutLaneWidth * (lastSegIndx + 1) + topEdgeY + 10;

    for (var i = 0; i < heatMapSegments.Count; i++)  // for each segment
    {
      var heatMapSegment = heatMapSegments[i];

      // Path positions are scaled to pixels against the end of the last freeway segment, following
      // the corridor's direction.
      var x0 = corridorOrientation.Interpolate(heatMapSegment.GetStart(), endOfDataLinkPostion, pixelCount);
      var x1 = corridorOrientation.Interpolate(heatMapSegment.GetFinish(), endOfDataLinkPostion, pixelCount);

      var heatMapDataCount = heatMapSegment.GetMembers().Count;

      for (var j = 0; j < heatMapDataCount; j++)
      {
        var cellData = heatMapSegment.GetMembers()[j];

        // ToPoint swaps the axes as needed, so the same distance/time pair works for both
        // horizontal and vertical corridors.
        var horizontalStart = corridorOrientation.ToPoint(x0, y + cellWidth * j);
        var horizontalEnd = corridorOrientation.ToPoint(x1, y + cellWidth * (j + 1));
        var drawingVisual = new DrawingVisual();
        var dc = drawingVisual.RenderOpen();

        // NaN speeds are drawn light grey and get no value text.
        var brush = double.IsNaN(cellData.GetWeight()) ? Brushes.LightGray : GetColorScale().GetPen(cellData.GetWeight()).Brush;


        if (VHelper.Properties.Settings.Default.ShowSpeedHeatmapCellBorders)
          dc.DrawRectangle(brush, SignalPens.GrayPen, new Rect(horizontalStart, horizontalEnd));
        else
          dc.DrawRectangle(brush, null, new Rect(horizontalStart, horizontalEnd));

        if (VHelper.Properties.Settings.Default.ShowSpeedHeatmapValues && !double.IsNaN(cellData.GetWeight()))
          DrawCellValue(dc, cellData.GetWeight(), RoadGeometry.GetMidpoint(horizontalStart, horizontalEnd), brush);

        // Time labels are drawn only along the first row, using each member's time key.
        if (i == 0)
          DrawTimeLabel(dc, timeLabelBuildingMethod(cellData.GetIndex()), horizontalStart, corridorOrientation);

        dc.Close();
        // The drawing is frozen after Close, and the cell's source record is stored in Tag on the
        // visual.
        drawingVisual.Drawing.Freeze();
        //Tag
        drawingVisual.SetValue(FrameworkElement.TagProperty, cellData.GetPayload());

        this.GetVisual().Children.Add(drawingVisual);

      } // for each celldatum

      if (heatMapDataCount > speedHeatMapMaxCellCount)
        speedHeatMapMaxCellCount = heatMapDataCount;

    }

    //add speed spectrum
    var spectrumX = pixelCount + 20;
    // A westbound layout moves the legend right by the width of a measured text.
    if (corridorOrientation == TravelDirection.West)
    {
      var ft = TextFormatting.CreateFormattedText(RuntimeGuard.Lookup(1924391715), GetVHelperFile().SpeedHeatmapTimeLabelFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
      spectrumX += ft.Width;
    }

    // Integer division: a longest row of 9 gives 4, so with cellWidth 10 and a swatch height of 15
    // the legend top is y + 40 − 45 − 25 = y − 30.
    var spectrumY = y + speedHeatMapMaxCellCount / 2 * cellWidth - GetVHelperFile().SpeedHeatmapLegendSwatchHeight * 3 - 25;

    if (corridorOrientation.IsHorizontal() == false)
    {
      // A vertical corridor puts the legend past the last time slot, centred on the corridor
      // length.
      spectrumX = y + cellWidth * speedHeatMapMaxCellCount + 20;
      spectrumY = pixelCount / 2 - GetVHelperFile().SpeedHeatmapLegendSwatchHeight * 3 - 25;
    }

    // DrawLegend returns the legend's bottom edge, which anchors the captions.
    var spectrumBottom = DrawLegend(spectrumX, spectrumY);

    if (captions != null)
    {
      // Position the caption immediately beneath the spectrum.
      DrawCaptions(captions, new System.Windows.Point(spectrumX, spectrumBottom + 10));
    }
  }

  /// <summary>
  /// Draws the caption lines one below the other on a single DrawingVisual.
  /// </summary>
  private void DrawCaptions(IReadOnlyList<string> captions, System.Windows.Point position)
  {
    var drawingVisual = new DrawingVisual();
    using (var dc = drawingVisual.RenderOpen())
    {
      var y = position.Y;
      foreach (string line in captions)
      {
        // Captions use 0.7 of the legend font size, and each line moves down by its own height
        // plus 2.
        var formattedText = new System.Windows.Media.FormattedText(line, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, TextFormatting.PrimaryTypeface, GetVHelperFile().SpeedHeatmapLegendFontSize * 0.7, NetworkPalette.GetLanePen().Brush, GetScale());
        dc.DrawText(formattedText, new System.Windows.Point(position.X, y));
        y += formattedText.Height + 2;
      }
    }

    drawingVisual.Drawing.Freeze();

    this.GetVisual().Children.Add(drawingVisual);
  }

  /// <summary>
  /// Writes the formatted value centred on the cell; any exception is logged rather than rethrown,
  /// so drawing goes on with the next cell.
  /// </summary>
  public void DrawCellValue(DrawingContext dc, double value, System.Windows.Point point, Brush background)
  {
    try
    {
      var text = AppUtilities.FormatWithUnit(value, VHelper.Properties.Settings.Default.SpeedHeatmapValuePrecision);

      var solidColorBrush = background as SolidColorBrush;
      // A background that is not a SolidColorBrush falls back to White when picking a contrasting
      // text colour.
      var solidColor = solidColorBrush != null ? solidColorBrush.Color : Colors.White;

      var foreground = NetworkPalette.GetContrastBrush(solidColor, VHelper.Properties.Settings.Default.SpeedHeatmapValueColorMode);

      var formattedText = TextFormatting.CreateFormattedText(text, GetVHelperFile().SpeedHeatmapValueFontSize, foreground, GetScale(), TextAlignment.Left, null);
      var w = formattedText.Width;
      var h = formattedText.Height;
      formattedText.TextAlignment = TextAlignment.Left;
      // Shifting by half the text's width and height centres it on the point.
      var startPos = RoadGeometry.OffsetPoint(point, -w / 2, -h / 2);

      dc.DrawText(formattedText, startPos);
    }
    catch (Exception e)
    {
      LogBroker.PublishError(this, RuntimeGuard.Lookup(1924391696), e);
    }
  }

  /// <summary>
  /// Places a time label next to a cell's start corner according to heading; a failure is logged,
  /// not thrown.
  /// </summary>
  internal void DrawTimeLabel(DrawingContext dc, string txt, System.Windows.Point point, TravelDirection corridorOrientation)
  {
    try
    {
      var formattedText = TextFormatting.CreateFormattedText(txt, GetVHelperFile().SpeedHeatmapTimeLabelFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
      var w = formattedText.Width;
      var h = formattedText.Height;
      var cellWidth = GetVHelperFile().SpeedHeatmapCellWidth;
      formattedText.TextAlignment = TextAlignment.Left;

      System.Windows.Point startPos;
      // West puts the label 5 pixels after the corner, South 5 pixels above, North 5 pixels below,
      // and any other heading ends the label 5 pixels before the corner; each is centred across
      // cellWidth.
      switch (corridorOrientation.GetCode())
      {
        case Heading.West:
          startPos = RoadGeometry.OffsetPoint(point, 5, (cellWidth - h) / 2);
          break;
        case Heading.South:
          startPos = RoadGeometry.OffsetPoint(point, (cellWidth - w) / 2, -h - 5);
          break;
        case Heading.North:
          startPos = RoadGeometry.OffsetPoint(point, (cellWidth - w) / 2, 5);
          break;
        default:
          startPos = RoadGeometry.OffsetPoint(point, -w - 5, (cellWidth - h) / 2);
          break;
      }

      // On a vertical corridor, a label wider than a cell is moved by its height plus 8 and
      // rotated −90° about its own centre so it fits.
      if (corridorOrientation.IsHorizontal() == false && w > cellWidth)
      {
        if (corridorOrientation.IsPositive())
          startPos.Y -= (h + 8);
        else
          startPos.Y += (h + 8);

        var r = new RotateTransform();
        r.Angle = -90;
        r.CenterX = startPos.X + w / 2;
        r.CenterY = startPos.Y + h / 2;

        dc.PushTransform(r);

        dc.DrawText(formattedText, startPos);

        dc.Pop();
      }
      else
        dc.DrawText(formattedText, startPos);
    }
    catch (Exception e)
    {
      LogBroker.PublishError(this, RuntimeGuard.Lookup(1924391783), e);
    }
  }

  /// <summary>
  /// Returns the index of the first segment whose following start lies beyond value, or the last
  /// index when none does.
  /// </summary>
  private int FindStartIndex(List<double> cumulativePositons, double value)
  {
    var terminationPoint = cumulativePositons.Count - 1;

    for (var i = 0; i < cumulativePositons.Count - 1; i++)
    {
      if (value < cumulativePositons[i + 1])
      {
        terminationPoint = i;
        break;
      }
    }

    return terminationPoint;
  }

  /// <summary>
  /// Returns the last index whose start is at or below value, or 0 when none is.
  /// </summary>
  private int FindLastStartIndex(List<double> cumulativePositons, double value)
  {
    int startPointIndex = 0;

    for (var i = cumulativePositons.Count - 1; i >= 0; i--)
    {
      if (value >= cumulativePositons[i])
      {
        startPointIndex = i;
        break;
      }
    }

    return startPointIndex;
  }

  /// <summary>
  /// Draws the legend box with its title, then either a gradient bar or one swatch per colour band,
  /// and returns the box's bottom y.
  /// </summary>
  public double DrawLegend(double ss, double y0)
  {
    var xText2 = RuntimeGuard.Lookup(1924641741) + UnitConverter.SpeedUnitLabel(GetNetwork().SpeedUnit) + RuntimeGuard.Lookup(1924536465);
    var formattedText = TextFormatting.CreateFormattedText(xText2, GetVHelperFile().SpeedHeatmapLegendFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);

    var w = formattedText.Width;
    var h = formattedText.Height;
    var gap = GetVHelperFile().SpeedHeatmapLegendSwatchHeight + 10;

    var legendCount = GetColorScale().ColorBands().Count;
    // The height is one gap per band plus room for two title lines; with 5 bands, a gap of 25 and
    // h = 12, the bottom is y0 + 149.
    var y1 = y0 + gap * legendCount + 2.0 * h;

    DrawLegendBox(new System.Windows.Point(ss, y0), new System.Windows.Point(ss + GetVHelperFile().SpeedHeatmapLegendSwatchWidth + w + 10, y1), formattedText);

    // A continuous scale draws one gradient bar instead of separate swatches, inside the same box
    // size.
    if (GetColorScale().IsContinuous())
    {
      var v = new System.Windows.Point(ss + 10, y0 + 1.5 * h);
      DrawLegendScale(v);
    }
    else
    {
      for (var n = 1; n <= legendCount; n++)
      {
        var v = new System.Windows.Point(ss + 10, y0 + 1.5 * h + (n - 1) * gap);
        DrawLegendSwatch(n, v);
      }
    }// end of if else

    return y1;
  }

  public void DrawLegendSwatch(int swatchIndex, System.Windows.Point m)
  {
    var drawingVisual = new DrawingVisual();
    var dc = drawingVisual.RenderOpen();

    var alpha = 1.0;

    var mX1 = RoadGeometry.OffsetPoint(m, GetVHelperFile().SpeedHeatmapLegendSwatchWidth, GetVHelperFile().SpeedHeatmapLegendSwatchHeight);
    // swatchIndex starts at 1, so band n−1 is used.
    var thisSpeedTickAndColor = GetColorScale().ColorBands()[swatchIndex - 1];
    var xText = thisSpeedTickAndColor.Text;
    dc.DrawRectangle(NetworkPalette.GetCachedBrush(thisSpeedTickAndColor.GetColor(), alpha), SignalPens.BlackPen, new Rect(m, mX1));

    var formattedText = TextFormatting.CreateFormattedText(xText, GetVHelperFile().SpeedHeatmapLegendFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
    formattedText.TextAlignment = TextAlignment.Left;
    dc.DrawText(formattedText, RoadGeometry.OffsetPoint(m, GetVHelperFile().SpeedHeatmapLegendSwatchWidth + 10, (GetVHelperFile().SpeedHeatmapLegendSwatchHeight - formattedText.Height) / 2));
    dc.Close();
    drawingVisual.Drawing.Freeze();

    this.GetVisual().Children.Add(drawingVisual);
  }

  public void DrawLegendBox(System.Windows.Point m1, System.Windows.Point m2, System.Windows.Media.FormattedText formattedText)
  {

    var drawingVisual = new DrawingVisual();
    var dc = drawingVisual.RenderOpen();

    dc.DrawRectangle(Brushes.Transparent, SignalPens.BlackPen, new Rect(m1, m2));

    dc.DrawText(formattedText, RoadGeometry.OffsetPoint(m1, 5, 5));
    dc.Close();
    drawingVisual.Drawing.Freeze();

    this.GetVisual().Children.Add(drawingVisual);
  }

  /// <summary>
  /// Draws a vertical gradient bar with the minimum label at the top, the last threshold with a
  /// suffix at the bottom, and labels in between.
  /// </summary>
  public void DrawLegendScale(System.Windows.Point m)
  {
    var drawingVisual = new DrawingVisual();
    var dc = drawingVisual.RenderOpen();

    var swatchWidth = GetVHelperFile().SpeedHeatmapLegendSwatchWidth;
    var legendHeight = GetVHelperFile().SpeedHeatmapLegendSwatchHeight + 10;

    // The bar is as tall as the swatch column would be, less 5.
    var totalHeight = legendHeight * GetColorScale().ColorBands().Count - 5;

    var maximum = GetColorScale().Thresholds2()[GetColorScale().Thresholds2().Count - 1];

    var v1 = RoadGeometry.OffsetPoint(m, swatchWidth, totalHeight);
    var xText1 = GetColorScale().MinimumValue().ToString(System.Globalization.CultureInfo.CurrentCulture);
    var xText3 = maximum.ToString(System.Globalization.CultureInfo.CurrentCulture) + RuntimeGuard.Lookup(1924561271);

    dc.DrawRectangle(GetColorScale().CreateBrush(true), SignalPens.BlackPen, new Rect(m, v1));

    var formattedText = TextFormatting.CreateFormattedText(xText1, GetVHelperFile().SpeedHeatmapLegendFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
    formattedText.TextAlignment = TextAlignment.Left;
    dc.DrawText(formattedText, RoadGeometry.OffsetPoint(m, swatchWidth + 10, -3));

    // Labels every 15 below the maximum sit at totalHeight × i / maximum; with a maximum of 75 and
    // a height of 100, they fall at 20, 40, 60 and 80.
    for (var i = 15; i < maximum; i += 15)
    {
      var formattedText2 = TextFormatting.CreateFormattedText(i.ToString(), GetVHelperFile().SpeedHeatmapLegendFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
      formattedText.TextAlignment = TextAlignment.Left;
      dc.DrawText(formattedText2, RoadGeometry.OffsetPoint(m, swatchWidth + 10, totalHeight * i / maximum - formattedText2.Height / 2));
    }

    var formattedText3 = TextFormatting.CreateFormattedText(xText3, GetVHelperFile().SpeedHeatmapLegendFontSize, NetworkPalette.GetLanePen().Brush, GetScale(), TextAlignment.Left, null);
    formattedText3.TextAlignment = TextAlignment.Left;
    dc.DrawText(formattedText3, RoadGeometry.OffsetPoint(m, swatchWidth + 10, totalHeight - formattedText3.Height + 3));
    dc.Close();
    drawingVisual.Drawing.Freeze();

    this.GetVisual().Children.Add(drawingVisual);
  }
}
