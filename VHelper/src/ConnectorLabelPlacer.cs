/*
 * Places zone-number markers for corridor links on the network canvas and draws them. PlaceLabels
 * builds the bindings and asks TryBuildLabel for an anchor and a marker point for each one. It
 * then spreads out markers that share an anchor, pushes arterial markers away from earlier ones,
 * and lets a LinkSpatialIndex choose each text box before drawing. Each GeometryState is changed
 * in place across these steps, so later steps see earlier moves. All leaders are drawn before any
 * marker, so the markers cover the lines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal sealed partial class ConnectorLabelPlacer
{
    /// <summary>
    /// Never null; supplies the network, the file, the drawing scale and the visual collection that
    /// receives the drawings.
    /// </summary>
    private readonly NetworkRenderContext context;

    internal ConnectorLabelPlacer(NetworkRenderContext context)
    {
        // Rejects a null context at construction, so later calls need no null checks.
        this.context = context ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924647619));
    }

    private static readonly Typeface LabelTypeface = TextFormatting.PrimaryTypeface;

    /// <summary>
    /// Runs three passes over the same placed list: position and de-overlap, choose text boxes,
    /// then draw.
    /// </summary>
    internal void PlaceLabels(bool selectedOnly)
    {
        List<CorridorBinding> bindings = new CorridorSegmentBuilder(context.GetNetwork(), context.VHelperFile).BuildSegments(selectedOnly);
        // stackCounts counts labels per anchor key, and occupied holds the bounds of every label
        // already placed, so the results depend on processing order.
        Dictionary<string, int> stackCounts = new Dictionary<string, int>(StringComparer.Ordinal);
        List<Rect> occupied = new List<Rect>();
        List<KeyValuePair<CorridorBinding, GeometryState>> placed = new List<KeyValuePair<CorridorBinding, GeometryState>>();

        // The three sort keys fix that order, which makes stack offsets and overlap pushes
        // repeatable between calls.
        foreach (CorridorBinding binding in bindings.OrderBy(LinkOrderKey).ThenBy(LinkSecondaryKey).ThenBy(LinkTertiaryKey))
        {
            if (!TryBuildLabel(context.GetNetwork(), binding.GetLinkData(), out GeometryState geometry))
                continue;

            // Anchors are keyed by their coordinates formatted with the invariant culture, so two
            // labels share a counter only when the formatted values match exactly.
            string key = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924647476), geometry.StartPoint.X, geometry.StartPoint.Y);
            // TryGetValue yields 0 for a new key, so the first label at an anchor gets index 0 and
            // no shift, the next gets 1, and so on.
            stackCounts.TryGetValue(key, out int stackIndex);
            stackCounts[key] = stackIndex + 1;
            ApplyStackOffset(geometry, stackIndex);

            // Only arterial labels are pushed clear of earlier ones. Other labels keep their
            // stacked position but still enter occupied, so later arterial labels avoid them.
            if (binding.GetDefinition().CorridorType == CorridorType.Arterial)
                ResolveOverlap(binding.GetLinkData(), geometry, occupied);

            occupied.Add(MeasureLabelBounds(binding.GetLinkData(), geometry));
            placed.Add(new KeyValuePair<CorridorBinding, GeometryState>(binding, geometry));
        }

        if (placed.Count == 0) return;

        // A union with Rect.Empty starts the area at the first end point and grows it to the
        // bounding box of all markers. The 80-unit margin pulls in nearby links. Example: markers
        // at (0,0) and (100,50) give an area from (-80,-80) to (180,130).
        Rect area = Rect.Empty;
        foreach (KeyValuePair<CorridorBinding, GeometryState> pair in placed)
            area.Union(pair.Value.EndPoint);
        area.Inflate(80d, 80d);

        LinkSpatialIndex index = new LinkSpatialIndex(placed.Select(pair => pair.Value), LinkSpatialIndex.CollectLinkSegments(context.GetNetwork(), area));
        foreach (KeyValuePair<CorridorBinding, GeometryState> pair in placed)
        {
            FormattedText text = CreateZoneText(pair.Key.GetLinkData(), pair.Value.Scale, Brushes.Black);
            // The requested size uses the same 6 by 2 padding as GetTextBounds. The chosen rect is
            // stored on the geometry, so DrawMarker draws the box exactly there.
            pair.Value.Bounds = new Rect?(index.FindBestLabelRect(pair.Value, new Size(text.Width + 6d, text.Height + 2d)));
        }

        // Leaders are added to the visual collection first, and later children render on top, so
        // every marker and box covers any leader line.
        foreach (KeyValuePair<CorridorBinding, GeometryState> pair in placed)
            DrawLeader(pair.Key, pair.Value);

        foreach (KeyValuePair<CorridorBinding, GeometryState> pair in placed)
            DrawMarker(pair.Key, pair.Value);
    }

    /// <summary>
    /// Elements that are not internal transfers try the connector route first; otherwise the marker
    /// is anchored at an end of the link polyline. Returns false, with geometry null, for null
    /// input, an unknown link, fewer than two polyline points or a zero-length end segment.
    /// </summary>
    internal static bool TryBuildLabel(VISSIMNetwork network, NetworkElement element, out GeometryState geometry)
    {
        geometry = null;
        if (network == null || element == null) return false;

        if (!element.IsInternalTransfer() && TryBuildConnectorLabel(network, element, out geometry))
            return true;

        LinkModel link;
        if (element.IsInternalTransfer())
        {
            if (!network.TryGetRoad(element.GetLinkNumber(), out link)) return false;
        }
        else
        {
            // If LinkId finds no road, the link number is tried before giving up.
            if (!network.TryGetRoad(element.LinkId, out link) && !network.TryGetRoad(element.GetLinkNumber(), out link)) return false;
        }

        if (link?.GetPolyline() == null || link.GetPolyline().Count < 2) return false;

        // Internal transfers anchor at the start when the endpoint is FromLink, or when it is the
        // enum's default value and the element accepts destinations. Other elements anchor at the
        // start when they accept origins.
        bool atStart = element.IsInternalTransfer()
            ? element.GetEndpoint() == CorridorODZoneConnectorEndpoint.FromLink
              || element.GetEndpoint() == default(CorridorODZoneConnectorEndpoint) && element.AcceptsDestination()
            : element.AcceptsOrigin();
        int anchorIndex = atStart ? 0 : link.GetPolyline().Count - 1;
        int neighbourIndex = atStart ? 1 : link.GetPolyline().Count - 2;
        Point anchor = link.GetPolyline()[anchorIndex];
        // The vector runs from the neighbouring vertex to the anchor, so it points out past the
        // end of the link.
        Vector direction = anchor - link.GetPolyline()[neighbourIndex];
        // This is checked before Normalize, which would otherwise divide by a zero length.
        if (direction.LengthSquared < 1e-12) return false;

        direction.Normalize();
        double laneWidth = link.GetTotalLaneWidth() > 0f ? link.GetTotalLaneWidth() : 3.5;
        // The radius is 0.45 lane widths, clamped to the range 2.75 to 7. Example: the 3.5
        // fallback gives 1.575, which is raised to 2.75; a lane 20 wide gives 9, which is cut to
        // 7.
        double radius = Math.Max(2.75, Math.Min(7d, laneWidth * 0.45));
        Vector offset;
        Point end;
        if (element.IsInternalTransfer())
        {
            // Internal transfers place the marker to the side, on a perpendicular, at max(2 ×
            // radius, 0.75 × lane width). With the 3.5 fallback that is max(5.5, 2.625) = 5.5.
            offset = new Vector(-direction.Y, direction.X);
            end = anchor + offset * Math.Max(radius * 2d, laneWidth * 0.75);
        }
        else
        {
            // Other elements extend the marker straight beyond the end of the link, and the stored
            // offset is that outward direction.
            offset = direction;
            end = anchor + direction * Math.Max(radius * 2d, laneWidth * 0.75);
        }

        GeometryState state = new GeometryState();
        state.StartPoint = anchor;
        state.EndPoint = end;
        state.Offset = offset;
        state.Scale = radius;
        geometry = state;
        return true;
    }

    /// <summary>
    /// Locates the element on a connector rather than at a link end. The connector id is the start
    /// node id when there is one, otherwise the link number when a path mode is set. A missing or
    /// non-positive id, an unknown connector or a failed locate returns false.
    /// </summary>
    private static bool TryBuildConnectorLabel(VISSIMNetwork network, NetworkElement element, out GeometryState geometry)
    {
        LinkGeometry link = null;
        geometry = null;
        bool hasStartNode = element.GetStartNodeId().HasValue;
        long connectorId = hasStartNode
            ? element.GetStartNodeId().Value
            : (element.GetPathMode().HasValue ? element.GetLinkNumber() : 0L);
        if (connectorId <= 0L) return false;

        if (!network.Connectors.TryGetValue(connectorId, out SegmentProfile connector) || connector == null)
            return false;

        long linkId = 0L;
        double distance = 0d;
        bool located;
        if (hasStartNode)
        {
            // With a start node, origin elements use a position along the connector, and
            // destination elements use a lane-matched position on element.LinkId. An element that
            // accepts neither is not located.
            located = element.AcceptsOrigin()
                ? RouteLinkLocator.TryGetLinkPositionAt(network, connector, 20d, out linkId, out distance)
                : element.AcceptsDestination() && RouteLinkLocator.TryLocateWithLaneMatch(network, connector, element.LinkId, out linkId, out distance);
        }
        else if (SignalStateChecks.IsOff(element.GetPathMode().Value) && element.AcceptsDestination())
        {
            // Without a start node, a path mode that is off on a destination element gives the
            // connector midpoint.
            located = RouteLinkLocator.TryLocateMidpoint(network, connector, out linkId, out distance);
        }
        else
        {
            // A path mode that is on, with an origin element, gives a connector position; any
            // other combination is not located.
            located = SignalStateChecks.IsOn(element.GetPathMode().Value) && element.AcceptsOrigin()
                && RouteLinkLocator.TryGetConnectorPosition(network, connector, 20d, out linkId, out distance);
        }

        // The located link must come from network.Links and have at least two points, because
        // position and direction are read along its polyline.
        if (!located || !network.Links.TryGetValue(linkId, out link) || link?.GetPolyline() == null || link.GetPolyline().Count < 2)
            return false;

        Point anchor = link.GetPointAtDistance(distance);
        Vector direction = link.GetVectorAtDistance(distance);
        if (direction.LengthSquared < 1e-12) return false;

        direction.Normalize();
        double laneWidth = link.GetTotalLaneWidth() > 0f ? link.GetTotalLaneWidth() : 3.5;
        double radius = Math.Max(2.75, Math.Min(7d, laneWidth * 0.45));
        // The marker sits on the normal to the travel direction at that distance, for origins and
        // destinations alike.
        Vector normal = new Vector(-direction.Y, direction.X);

        GeometryState state = new GeometryState();
        state.StartPoint = anchor;
        state.EndPoint = anchor + normal * Math.Max(radius * 2d, laneWidth * 0.75);
        state.Offset = normal;
        state.Scale = radius;
        geometry = state;
        return true;
    }

    /// <summary>
    /// Does nothing when the label already clears everything in occupied. Otherwise it moves the
    /// marker outward along the stored offset in steps of max(8, 2.75 × scale), up to 12 steps from
    /// the stacked position. It stops at the first clear spot; if all 12 collide, the marker stays
    /// at the last one. Example: scale 2.75 gives a step of 8, so the farthest push is 96.
    /// </summary>
    internal void ResolveOverlap(NetworkElement element, GeometryState geometry, IList<Rect> occupied)
    {
        Point origin = geometry.EndPoint;
        if (CountIntersections(MeasureLabelBounds(element, geometry), occupied) == 0) return;

        Vector direction = geometry.Offset;
        // A zero offset falls back to the +X axis, so Normalize has a length to divide by.
        if (direction.LengthSquared < 1e-12)
            direction = new Vector(1d, 0d);
        direction.Normalize();
        double step = Math.Max(8d, geometry.Scale * 2.75);

        for (int attempt = 1; attempt <= 12; attempt++)
        {
            geometry.EndPoint = origin + direction * (attempt * step);
            if (CountIntersections(MeasureLabelBounds(element, geometry), occupied) == 0) return;
        }
    }

    /// <summary>
    /// Covers both the zone text box and the square around the marker circle, plus 1.5 on every
    /// side as a gap. Example: scale 3 at end (10,0) gives the square (7,-3) to (13,3) before
    /// inflating.
    /// </summary>
    internal Rect MeasureLabelBounds(NetworkElement element, GeometryState geometry)
    {
        FormattedText text = CreateZoneText(element, geometry.Scale, Brushes.Black);
        Rect bounds = GetTextBounds(text, geometry);
        bounds.Union(new Rect(geometry.EndPoint.X - geometry.Scale, geometry.EndPoint.Y - geometry.Scale, geometry.Scale * 2d, geometry.Scale * 2d));
        bounds.Inflate(1.5, 1.5);
        return bounds;
    }

    private static int CountIntersections(Rect candidate, IEnumerable<Rect> others)
    {
        return others.Count(candidate.IntersectsWith);
    }

    /// <summary>
    /// The font size is 1.35 times the marker scale but never below 5; scale 2.75 gives 3.71, which
    /// is raised to 5.
    /// </summary>
    private FormattedText CreateZoneText(NetworkElement element, double scale, Brush brush)
    {
        int zoneId = element.ZoneId;
        return TextFormatting.CreateFormattedText(zoneId.ToString(CultureInfo.InvariantCulture), Math.Max(5d, scale * 1.35), brush, context.GetScale(), TextAlignment.Left, null);
    }

    /// <summary>
    /// A box chosen by the spatial index takes priority. Otherwise the box sits to the right of the
    /// circle with a gap of 2, centred vertically, with 3 of padding left and right and 1 top and
    /// bottom. Example: end (10,0), scale 3 and text 12 by 8 give left 15, top -5 and size 18 by
    /// 10.
    /// </summary>
    private static Rect GetTextBounds(FormattedText text, GeometryState geometry)
    {
        Rect? bounds = geometry.Bounds;
        if (bounds.HasValue)
            return bounds.Value;

        return new Rect(geometry.EndPoint.X + geometry.Scale + 2d, geometry.EndPoint.Y - text.Height / 2d - 1d, text.Width + 6d, text.Height + 2d);
    }

    /// <summary>
    /// Alternates markers that share an anchor across the normal to the offset: index 1 goes +1
    /// level, 2 goes -1, 3 goes +2 and 4 goes -2, with each level 2.5 × scale. Example: scale 2.75
    /// at index 3 moves 13.75 on the positive side.
    /// </summary>
    private static void ApplyStackOffset(GeometryState geometry, int stackIndex)
    {
        if (stackIndex <= 0) return;

        Vector direction = geometry.Offset;
        if (direction.LengthSquared < 1e-12)
            direction = new Vector(1d, 0d);
        direction.Normalize();
        Vector normal = new Vector(-direction.Y, direction.X);
        int level = (stackIndex + 1) / 2;
        double side = stackIndex % 2 == 1 ? 1 : -1;
        geometry.EndPoint = geometry.EndPoint + normal * (side * level * geometry.Scale * 2.5);
    }

    private void DrawLeader(CorridorBinding binding, GeometryState geometry)
    {
        // The brush and pen are frozen before drawing, which makes them immutable and lets WPF
        // skip change tracking.
        SolidColorBrush brush = new SolidColorBrush(ChangeStyle.GetColor(binding.GetLinkData()));
        Pen pen = new Pen(brush, Math.Max(0.8, geometry.Scale * 0.3));
        brush.Freeze();
        pen.Freeze();

        DrawingVisual visual = new DrawingVisual();
        using (DrawingContext drawing = visual.RenderOpen())
        {
            drawing.DrawLine(pen, geometry.StartPoint, geometry.EndPoint);
        }

        // The tag carries the binding's definition, link data and anchor, so code that later finds
        // this visual can tell which corridor it belongs to.
        visual.SetValue(FrameworkElement.TagProperty, new CorridorSample(binding.GetDefinition(), binding.GetLinkData(), geometry.StartPoint));
        visual.Drawing.Freeze();
        context.GetVisual().Children.Add(visual);
    }

    private void DrawMarker(CorridorBinding binding, GeometryState geometry)
    {
        Color color = ChangeStyle.GetColor(binding.GetLinkData());
        SolidColorBrush accent = new SolidColorBrush(color);
        SolidColorBrush background = new SolidColorBrush(Color.FromArgb(235, 255, 255, 255));
        // A non-blank StreetLightZoneId swaps the colours, giving a filled accent circle with
        // light text instead of a light circle with accent text. The ring always takes the
        // opposite colour to the fill.
        bool lit = !string.IsNullOrWhiteSpace(binding.GetLinkData().StreetLightZoneId);
        Brush fill = lit ? accent : background;
        Brush textBrush = lit ? background : accent;
        Pen framePen = new Pen(accent, Math.Max(0.8, geometry.Scale * 0.3));
        Pen ringPen = new Pen(lit ? background : accent, Math.Max(0.8, geometry.Scale * 0.3));
        accent.Freeze();
        background.Freeze();
        framePen.Freeze();
        ringPen.Freeze();

        string labelText = ChangeStyle.GetLabel(binding.GetLinkData());
        // Centre alignment makes the draw point the horizontal centre of the text, and subtracting
        // half the height centres the text vertically on the marker.
        FormattedText label = TextFormatting.CreateFormattedText(labelText, Math.Max(3.5, geometry.Scale * 1.15), textBrush, context.GetScale(), TextAlignment.Left, null);
        label.TextAlignment = TextAlignment.Center;
        FormattedText zoneText = CreateZoneText(binding.GetLinkData(), geometry.Scale, accent);
        Rect textBounds = GetTextBounds(zoneText, geometry);

        DrawingVisual visual = new DrawingVisual();
        using (DrawingContext drawing = visual.RenderOpen())
        {
            drawing.DrawEllipse(fill, ringPen, geometry.EndPoint, geometry.Scale, geometry.Scale);
            drawing.DrawText(label, new Point(geometry.EndPoint.X, geometry.EndPoint.Y - label.Height / 2d));
            // The zone box is drawn after the circle and label, so it covers them where they
            // overlap. The text offset of 3 and 1 matches the box padding.
            drawing.DrawRoundedRectangle(background, framePen, textBounds, 1.5, 1.5);
            drawing.DrawText(zoneText, new Point(textBounds.Left + 3d, textBounds.Top + 1d));
        }

        visual.SetValue(FrameworkElement.TagProperty, new CorridorSample(binding.GetDefinition(), binding.GetLinkData(), geometry.StartPoint));
        visual.Drawing.Freeze();
        context.GetVisual().Children.Add(visual);
    }
}
