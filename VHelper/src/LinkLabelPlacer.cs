/*
 * Draws a marker per link record onto the render context's visual: a leader line from an anchor on
 * the network to a circle with a centred label, plus a boxed zone number. PlaceLabels orders
 * records from LabelBuilder and asks TryBuildLeaderLine for geometry, which tries
 * TryBuildFromConnector before falling back to an end of a link connector polyline. Markers whose
 * ends round to one point are fanned sideways, and arterial ones are pushed until they clear
 * bounds already placed, so results depend on processing order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

internal sealed class LinkLabelPlacer
{
    private readonly IRenderContext context;
    internal LinkLabelPlacer(IRenderContext context)
    {
        this.context = context ?? throw new System.ArgumentNullException(nameof(context));
    }
    private static readonly Typeface LabelTypeface = new Typeface("Microsoft JhengHei");

    internal void PlaceLabels(bool option)
    {
        List<LinkRecord> records = new LabelBuilder(context.GetNetwork(), context.VHelperFile).jqp(option);
        Dictionary<string, int> duplicateCounts = new Dictionary<string, int>(StringComparer.Ordinal);
        // Bounds of every marker drawn so far; all records add to it, but only arterial ones move
        // to avoid it.
        List<Rect> placedBounds = new List<Rect>();

        // Records whose jpr has a value come first, then ascending kyl; within each tie, records
        // with Id true sort last.
        foreach (LinkRecord record in records.OrderBy(z => z.jpr?.HasValue == true ? 0 : 1)
            .ThenBy(z => z.kyl)
            .ThenBy(z => z.Id ? long.MaxValue : 0L))
        {
            // Records without usable geometry are skipped and take no space in the counts or
            // placed bounds.
            bool skip = !TryBuildLeaderLine(context.GetNetwork(), record.vjc(), out LeaderLine line);
            if (skip)
            {
                continue;
            }

            // Ends are rounded to one decimal, e.g. (12.34, 5.06) gives "12.3|5.1", so nearby ends
            // share a key.
            string key = string.Format(CultureInfo.InvariantCulture, "{0:F1}|{1:F1}", line.dii().X, line.dii().Y);
            // A missing key leaves count at 0, so the first marker at a point stays put.
            duplicateCounts.TryGetValue(key, out int count);
            duplicateCounts[key] = count + 1;
            OffsetDuplicate(line, count);

            bool isArterial = record.lbw().CorridorType == VHelper.CorridorType.Arterial;
            if (isArterial)
            {
                NudgeFromLabels(record.vjc(), line, placedBounds);
            }
            placedBounds.Add(MeasureLabelBounds(record.vjc(), line));
            DrawLabel(record, line);
        }
    }

    /// <summary>
    /// Fails, with line null, on null input, no connector, fewer than two points or a zero-length
    /// end segment; non-transfer nodes try connector anchoring first.
    /// </summary>
    internal static bool TryBuildLeaderLine(VHelper.VISSIMNetwork network, RouteNode node, out LeaderLine line)
    {
        line = null;
        if (network == null || node == null)
        {
            return false;
        }

        if (!node.IsInternalTransfer() && TryBuildFromConnector(network, node, out line))
        {
            return true;
        }

        LinkConnector connector;
        if (node.IsInternalTransfer())
        {
            if (!network.LinkConnectorsDict.TryGetValue(node.Span(), out connector))
            {
                return false;
            }
        }
        else if (!network.LinkConnectorsDict.TryGetValue(node.LinkId, out connector)
            && !network.LinkConnectorsDict.TryGetValue(node.Span(), out connector))
        {
            return false;
        }

        if (connector?.uoi() == null || connector.uoi().Count < 2)
        {
            return false;
        }

        // As && binds tighter than ||, a transfer attaches at the start when Group() is FromLink,
        // or is unset on a destination; other nodes attach there only if IsOrigin().
        bool atStart = node.IsInternalTransfer()
            ? node.Group() == LinkDirection.FromLink || node.Group() == default(LinkDirection) && node.IsDestination()
            : node.IsOrigin();
        int tipIndex = atStart ? 0 : connector.uoi().Count - 1;
        int nextIndex = atStart ? 1 : connector.uoi().Count - 2;
        Point tip = connector.uoi()[tipIndex];
        Vector direction = tip - connector.uoi()[nextIndex];
        if (direction.LengthSquared < 1e-12)
        {
            return false;
        }

        direction.Normalize();
        // Width defaults to 3.5; radius is 0.45 width clamped to 2.75..7 (width 20 gives 9, cut to
        // 7), and leader length is max(2 radii, 0.75 width), so width 3.5 gives 5.5.
        double width = connector.uqw() > 0f ? connector.uqw() : 3.5;
        double radius = Math.Max(2.75, Math.Min(7.0, width * 0.45));
        Vector offset;
        Point end;
        if (node.IsInternalTransfer())
        {
            // Transfers get a leader turned 90 degrees from the end direction; other nodes extend
            // straight past the end.
            offset = new Vector(-direction.Y, direction.X);
            end = tip + offset * Math.Max(radius * 2.0, width * 0.75);
        }
        else
        {
            offset = direction;
            end = tip + direction * Math.Max(radius * 2.0, width * 0.75);
        }

        line = new LeaderLine();
        line.dii(tip);
        line.dij(end);
        line.dii(offset);
        line.dii(radius);
        return true;
    }

    private static bool TryBuildFromConnector(VHelper.VISSIMNetwork network, RouteNode node, out LeaderLine line)
    {
        Link3 link = null;
        line = null;
        // Uses Stamp() if present, else Span() when Ramp() has a value, else 0, which fails.
        long connectorId = node.Stamp().HasValue
            ? node.Stamp().Value
            : node.Ramp().HasValue ? node.Span() : 0L;
        if (connectorId <= 0)
        {
            return false;
        }

        if (!network.Connectors.TryGetValue(connectorId, out RoadSegment segment) || segment == null)
        {
            return false;
        }

        long linkId = 0L;
        double position = 0.0;
        // With Stamp(), origins call jlo with 20.0 and destinations call jlo with LinkId; without
        // it, hyr ramps on destinations call jlo, hyq ramps on origins call jlp, and anything else
        // fails.
        bool found = node.Stamp().HasValue
            ? node.IsOrigin()
                ? ConnectorFinder.jlo(network, segment, 20.0, out linkId, out position)
                : node.IsDestination() && ConnectorFinder.jlo(network, segment, node.LinkId, out linkId, out position)
            : RampClassifier.hyr(node.Ramp().Value) && node.IsDestination()
                ? ConnectorFinder.jlo(network, segment, out linkId, out position)
                : RampClassifier.hyq(node.Ramp().Value) && node.IsOrigin()
                    ? ConnectorFinder.jlp(network, segment, 20.0, out linkId, out position)
                    : false;
        if (!found
            || !network.Links.TryGetValue(linkId, out link)
            || link?.uoi() == null
            || link.uoi().Count < 2)
        {
            return false;
        }

        Point anchor = link.uqn(position);
        Vector tangent = link.uqo(position);
        if (tangent.LengthSquared < 1e-12)
        {
            return false;
        }

        tangent.Normalize();
        double width = link.uqw() > 0f ? link.uqw() : 3.5;
        double radius = Math.Max(2.75, Math.Min(7.0, width * 0.45));
        // The leader follows the left-hand normal of the link tangent at the found position.
        Vector normal = new Vector(-tangent.Y, tangent.X);
        line = new LeaderLine();
        line.dii(anchor);
        line.dij(anchor + normal * Math.Max(radius * 2.0, width * 0.75));
        line.dii(normal);
        line.dii(radius);
        return true;
    }

    /// <summary>
    /// Leaves a clear marker alone; otherwise slides its end along tze() in equal steps measured
    /// from the original end, not from the previous try.
    /// </summary>
    internal void NudgeFromLabels(RouteNode node, LeaderLine line, IList<Rect> placed)
    {
        Point origin = line.dij();
        if (CountOverlaps(MeasureLabelBounds(node, line), placed) == 0)
        {
            return;
        }

        Vector direction = line.tze();
        if (direction.LengthSquared < 1e-12)
        {
            direction = new Vector(1.0, 0.0);
        }
        direction.Normalize();
        // Step is max(8, 2.75 radii), e.g. radius 7 gives 19.25; after 12 misses the end stays at
        // the furthest try.
        double step = Math.Max(8.0, line.tzf() * 2.75);
        for (int attempt = 1; attempt <= 12; attempt++)
        {
            line.dij(origin + direction * (attempt * step));
            if (CountOverlaps(MeasureLabelBounds(node, line), placed) == 0)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Covers the zone box and the circle's square, grown by 1.5 per side.
    /// </summary>
    internal Rect MeasureLabelBounds(RouteNode node, LeaderLine line)
    {
        FormattedText text = CreateZoneText(node, line.tzf(), Brushes.Black);
        Rect bounds = GetZoneTextBounds(text, line);
        bounds.Union(new Rect(line.dij().X - line.tzf(), line.dij().Y - line.tzf(), line.tzf() * 2.0, line.tzf() * 2.0));
        bounds.Inflate(1.5, 1.5);
        return bounds;
    }

    private static int CountOverlaps(Rect bounds, IEnumerable<Rect> others)
    {
        return others.Count(bounds.IntersectsWith);
    }

    /// <summary>
    /// Font size is max(5, 1.35 radii), so radius 2.75 gives 5.
    /// </summary>
    private FormattedText CreateZoneText(RouteNode node, double radius, Brush brush)
    {
        int zoneId = node.ZoneId;
        return new FormattedText(
            zoneId.ToString(CultureInfo.InvariantCulture),
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            LabelTypeface,
            Math.Max(5.0, radius * 1.35),
            brush,
            context.GetScale());
    }

    /// <summary>
    /// Starts 2 units right of the circle, is centred vertically on the end point, and pads the
    /// text by 6 in width and 2 in height.
    /// </summary>
    private static Rect GetZoneTextBounds(FormattedText text, LeaderLine line)
    {
        return new Rect(
            line.dij().X + line.tzf() + 2.0,
            line.dij().Y - text.Height / 2.0 - 1.0,
            text.Width + 6.0,
            text.Height + 2.0);
    }

    /// <summary>
    /// Index 0 stays; later ones alternate sides with growing steps of 2.5 radii: 1 moves +1, 2
    /// moves -1, 3 moves +2, so radius 4 and index 3 shift 20.
    /// </summary>
    private static void OffsetDuplicate(LeaderLine line, int index)
    {
        if (index <= 0)
        {
            return;
        }

        Vector direction = line.tze();
        if (direction.LengthSquared < 1e-12)
        {
            direction = new Vector(1.0, 0.0);
        }
        direction.Normalize();
        Vector normal = new Vector(-direction.Y, direction.X);
        int step = (index + 1) / 2;
        double side = index % 2 == 1 ? 1.0 : -1.0;
        line.dij(line.dij() + normal * (side * step * line.tzf() * 2.5));
    }

    private void DrawLabel(LinkRecord record, LeaderLine line)
    {
        Color color = LinkStyles.gzi(record.vjc());
        SolidColorBrush lineBrush = new SolidColorBrush(color);
        SolidColorBrush backgroundBrush = new SolidColorBrush(Color.FromArgb(235, 255, 255, 255));
        // A non-blank StreetLightZoneId fills the circle with the link colour and draws the label
        // near-white; otherwise the reverse.
        bool hasStreetLight = !string.IsNullOrWhiteSpace(record.vjc().StreetLightZoneId);
        Brush fillBrush = hasStreetLight ? lineBrush : backgroundBrush;
        Brush textBrush = hasStreetLight ? backgroundBrush : lineBrush;
        Pen linePen = new Pen(lineBrush, Math.Max(0.8, line.tzf() * 0.3));
        Pen outlinePen = new Pen(hasStreetLight ? backgroundBrush : lineBrush, Math.Max(0.8, line.tzf() * 0.3));
        lineBrush.Freeze();
        backgroundBrush.Freeze();
        linePen.Freeze();
        outlinePen.Freeze();
        string label = LinkStyles.usw(record.vjc());
        FormattedText labelText = new FormattedText(
            label,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            LabelTypeface,
            Math.Max(3.5, line.tzf() * 1.15),
            textBrush,
            context.GetScale());
        // Centred alignment makes the x coordinate the text's middle, centring the label on the
        // circle.
        labelText.TextAlignment = TextAlignment.Center;
        FormattedText zoneText = CreateZoneText(record.vjc(), line.tzf(), lineBrush);
        Rect zoneBounds = GetZoneTextBounds(zoneText, line);
        DrawingVisual visual = new DrawingVisual();
        using (DrawingContext dc = visual.RenderOpen())
        {
            // Order matters: the circle covers the line's end, the label sits on it, and the zone
            // box comes last.
            dc.DrawLine(linePen, line.dii(), line.dij());
            dc.DrawEllipse(fillBrush, outlinePen, line.dij(), line.tzf(), line.tzf());
            dc.DrawText(labelText, new Point(line.dij().X, line.dij().Y - labelText.Height / 2.0));
            dc.DrawRoundedRectangle(backgroundBrush, linePen, zoneBounds, 1.5, 1.5);
            dc.DrawText(zoneText, new Point(zoneBounds.Left + 3.0, zoneBounds.Top + 1.0));
        }
        visual.SetValue(FrameworkElement.TagProperty, new CorridorPlacement(record.lbw(), record.vjc(), line.dii()));
        visual.Drawing.Freeze();
        context.GetVisual().Children.Add(visual);
    }
}
