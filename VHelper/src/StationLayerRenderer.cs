/*
 * Renders count stations as a child visual on a network drawing. DrawStations first walks the
 * binding's stations to find map positions that more than one station shares. It then makes a
 * single drawing pass: each station is projected to the screen, joined to its road section when a
 * point can be projected onto it, and given a diamond marker and a queued label whose text comes
 * from BuildStationLabel. Labels are added afterwards as separate child visuals, stacked by
 * RowSpacingPx at shared positions, and the finished layer is tagged with the binding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using VHelper;
using Views;

internal sealed class StationLayerRenderer
{
    private readonly VISSIMNetwork _network;
    private readonly NetworkBinding2 _binding;
    /// <summary>
    /// Horizontal gap in pixels between a station's anchor point and the start of its label text.
    /// </summary>
    internal const double LabelOffsetPx = 9.0;
    /// <summary>
    /// Vertical step between labels of stations at the same position; the nth station there,
    /// counted from 0, is pushed down n × 11 px.
    /// </summary>
    internal const double RowSpacingPx = 11.0;

    internal StationLayerRenderer(VISSIMNetwork network, NetworkBinding2 binding)
    {
        _network = network;
        _binding = binding;
    }

    internal static readonly Color AccentColor = Color.FromRgb(0xD9, 0x5F, 0x02);

    internal static string BuildStationLabel(
        CountStation station,
        LinkModel sectionCount,
        int timeSlice,
        CultureInfo? culture,
        bool includeDirection)
    {
        // A null culture, which is what DrawStations passes, falls back to the current culture for
        // digit grouping.
        culture ??= CultureInfo.CurrentCulture;

        string text = station?.Name ?? string.Empty;
        // Group 1 is the named group s: the text from the first s or S up to the three digits that
        // must end the name, so "S12-104" gives "S12-". A name without that shape is cut to 28
        // characters instead.
        Match match = Regex.Match(text, "(?<s>[sS].*?)(?<n>\\d{3})$");
        string buildCountText = match.Success
            ? match.Groups[1].Value
            : text.Length > 28 ? text.Substring(0, 28) : text;
        if (includeDirection && !string.IsNullOrEmpty(station?.Direction))
        {
            buildCountText = buildCountText + "-" + station.Direction;
        }

        // A station with no count for this slice gets a label ending in ": N/A", and the section
        // lookup is skipped.
        int? count = station?.CountAt(timeSlice);
        if (!count.HasValue) return buildCountText + ": N/A";

        // The "/total" part appears only when the section exists, has map items and holds an entry
        // for this slice. For example, count 1234 with total 2000 gives "S12-: 1,234/2,000" under
        // an en-US culture.
        int? sectionTotal = sectionCount?.GetMapItems() == null || !sectionCount.GetMapItems().TryGetValue(timeSlice, out CapacityByVehicleType total) ? null : total?.GetDefaultCapacity();
        return buildCountText
            + ": "
            + count.Value.ToString("#,##0", culture)
            + (!sectionTotal.HasValue ? string.Empty : "/" + sectionTotal.Value.ToString("#,##0", culture));
    }

    internal void DrawStations(DrawingVisual visual)
    {
        // Draws nothing unless the binding belongs to this exact network instance and has at least
        // one station.
        if (visual == null || _binding == null || _network == null || _binding.GetNetwork() != _network
            || _binding.GetCountStations() == null || _binding.GetCountStations().Count == 0) return;

        // A missing count provider falls back to slice 0.
        int sliceIndex = (_binding.GetCountProvider()?.Invoke() ?? 0);

        DrawingVisual markerVisual = new();
        Brush markerBrush = NetworkPalette.GetCachedBrush(AccentColor, 0.5);
        Pen arrowStroke = MakePen(Color.FromArgb(0xDC, 0xFF, 0xFF, 0xFF), 5.0);
        Pen arrowFill = MakePen(Color.FromArgb(0xDC, AccentColor.R, AccentColor.G, AccentColor.B), 1.8);
        Pen tickStroke = MakePen(Colors.White, 1.5);

        List<Tuple<string, Point>> labels = new();
        Dictionary<string, int> occurrenceByPosition = new(StringComparer.Ordinal);
        System.Collections.Generic.HashSet<string> positionsWithMultipleStations = new(StringComparer.Ordinal);
        // First pass: each key starts at 0, and a key seen again is flagged so that labels at
        // shared positions get the station's direction appended.
        foreach (CountStation? station in _binding.GetCountStations())
        {
            if (station == null) continue;
            string positionKey = GetPositionKey(station);
            if (!occurrenceByPosition.ContainsKey(positionKey))
            {
                occurrenceByPosition[positionKey] = 0;
            }
            else
            {
                positionsWithMultipleStations.Add(positionKey);
            }
        }

        using (DrawingContext context = markerVisual.RenderOpen())
        {
            foreach (CountStation? station in _binding.GetCountStations())
            {
                if (station == null) continue;

                Point screenPoint = _network.Frame.ToGeoPointScreen(station.Latitude, station.Longitude);

                LinkModel? attachedSection = null;
                Point attachmentPoint = default;
                // The projection runs only when the road is found; the section found there still
                // feeds the label even if the projection fails.
                bool hasAttachment = _network.TryGetRoad(station.LinkId, out attachedSection)
                    && CountDataParser.TryProjectOntoLink(attachedSection, screenPoint, out _, out _, out attachmentPoint);
                if (hasAttachment)
                {
                    // The wide white stroke goes down first and the thin accent stroke over it,
                    // giving the leader line a halo; reversing the order would hide the accent
                    // line.
                    context.DrawLine(arrowStroke, screenPoint, attachmentPoint);
                    context.DrawLine(arrowFill, screenPoint, attachmentPoint);
                    context.DrawEllipse(Brushes.White, arrowFill, attachmentPoint, 2.6, 2.6);
                }

                // Diamond marker 12 px across, centred on the station's screen point.
                StreamGeometry geometry = new();
                using (StreamGeometryContext geometryContext = geometry.Open())
                {
                    geometryContext.BeginFigure(new Point(screenPoint.X, screenPoint.Y - 6), true, true);
                    geometryContext.LineTo(new Point(screenPoint.X + 6, screenPoint.Y), true, false);
                    geometryContext.LineTo(new Point(screenPoint.X, screenPoint.Y + 6), true, false);
                    geometryContext.LineTo(new Point(screenPoint.X - 6, screenPoint.Y), true, false);
                }
                geometry.Freeze();
                context.DrawGeometry(markerBrush, tickStroke, geometry);

                string positionKey = GetPositionKey(station);
                // Post-increment gives the first station at a position row 0, the next row 1, and
                // so on.
                int occurrenceIndex = occurrenceByPosition[positionKey]++;
                labels.Add(Tuple.Create(
                    StationLayerRenderer.BuildStationLabel(station, attachedSection, sliceIndex, null, positionsWithMultipleStations.Contains(positionKey)),
                    screenPoint + new Vector(0, occurrenceIndex * StationLayerRenderer.RowSpacingPx)));
            }
        }

        // Labels become child visuals after the drawing context has closed, so WPF renders them
        // above every marker and leader line.
        foreach (Tuple<string, Point> label in labels)
        {
            VisualCollection children = markerVisual.Children;
            string label_text = label.Item1;
            // The text origin sits LabelOffsetPx to the right of the stacked anchor and 7 px above
            // it.
            Point label_origin = label.Item2 + new Vector(StationLayerRenderer.LabelOffsetPx, -7);
            TextLabelStyle style = new TextLabelStyle(8, markerBrush);
            style.SetWrapped(true);
            style.SetOutlineBrush(Brushes.White);
            style.SetLineSpacing(3.0);
            children.Add(DrawingHelper.CreateFormattedText(label_text, label_origin, style));
        }

        markerVisual.SetValue(FrameworkElement.TagProperty, _binding);
        visual.Children.Add(markerVisual);
    }

    private static string GetPositionKey(CountStation station)
    {
        // Seven fixed decimals in invariant culture keep the key independent of the user's decimal
        // separator; stations that agree to seven decimals share a key.
        return station.Latitude.ToString("F7", CultureInfo.InvariantCulture) + ":" + station.Longitude.ToString("F7", CultureInfo.InvariantCulture);
    }

    private static Pen MakePen(Color color, double width)
    {
        // Round joins; freezing makes the pen immutable, so WPF can reuse it without change
        // tracking.
        Pen pen = new Pen(new SolidColorBrush(color), width)
        {
            LineJoin = PenLineJoin.Round
        };
        pen.Freeze();
        return pen;
    }
}
