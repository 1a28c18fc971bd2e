using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using OsmSharp;
using OsmSharp.Streams;
using NLog;
using System.Runtime.CompilerServices;
using Views;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
    // Moved aside unchanged: these members call what is not built or stand only under obfuscated names.
        /// <summary>
        /// Returns null when the file, the network or a selected corridor is missing. Otherwise it
        /// builds the corridor paths through the network.
        /// </summary>
        private static CorridorPathSet ResolveCorridorRequest(VISSIMNetwork network, VHelperFile vHelperFile)
        {
            var corridor = vHelperFile?.GetSelectedFreewayCorridor();
            if (network == null || corridor == null)
            {
                return null;
            }

            var builder = new CorridorPathBuilder(network);
            return builder.BuildCorridor(corridor);
        }

        partial void BuildCorridorDiagram(ImportMode vType, NetworkRenderContext context, IList<FreewaySegment> segments, IReadOnlyList<SegmentLaneSet> segmentVolumeData, IReadOnlyList<CorridorSegmentInfo> congestionData, ItemCollection2 odArcData)
        {
            // The diagram kinds whose renderers are not built yet (moved aside from BuildDiagram).
            FreewayCorridorDefinition corridor;
            switch (vType)
            {
                case ImportMode.FreewayDiagram:
                    corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                    // Arterial corridors go to CorridorRenderer. A missing or non-arterial
                    // corridor goes to CorridorDiagram with a resolved request, which is null when
                    // no corridor is selected.
                    if (corridor?.CorridorType == CorridorType.Arterial)
                    {
                        new CorridorRenderer(context).Render(corridor, true, context.GetContextOrDefault().GetItemsOrNull());
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile));
                    }
                    break;
                case ImportMode.NodeDiagram:
                    new NodeDiagramRenderer(context).RenderAll();
                    break;
                // Explicitly passed segments take priority. Without them, the selected corridor
                // decides the renderer, as in the freeway diagram case.
                case ImportMode.FreewayStickDiagram:
                    if (segments == null)
                    {
                        corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                        if (corridor?.CorridorType == CorridorType.Arterial)
                        {
                            new CorridorRenderer(context).Render(corridor, true, context.GetContextOrDefault().GetItemsOrNull());
                        }
                        else
                        {
                            new CorridorDiagram(context).RenderStick(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile));
                        }
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(segments);
                    }
                    break;
                case ImportMode.VolumeStickDiagram:
                    new CorridorDiagram(context).Render(segmentVolumeData, odArcData, null);
                    break;
                // The congestion diagram needs both the volume data and the congestion data;
                // either one missing throws before anything is drawn.
                case ImportMode.CongestionDiagram:
                    if (segmentVolumeData == null)
                    {
                        throw new ArgumentNullException(RuntimeGuard.Lookup(1924173081), RuntimeGuard.Lookup(1924173058));
                    }

                    if (congestionData == null)
                    {
                        throw new ArgumentNullException(RuntimeGuard.Lookup(1924173128), RuntimeGuard.Lookup(1924173501));
                    }

                    new CorridorDiagram(context).Render(segmentVolumeData, congestionData);
                    break;
                case ImportMode.ODArcStickDiagram:
                    corridor = this._vHelperFile.GetSelectedFreewayCorridor();
                    if (corridor?.CorridorType == CorridorType.Arterial)
                    {
                        new CorridorRenderer(context).RenderTurns(corridor, odArcData, context.GetContextOrDefault().GetItems(), null);
                    }
                    else
                    {
                        new CorridorDiagram(context).Render(VISSIMVisualBuilder.ResolveCorridorRequest(this.Network, this._vHelperFile), odArcData, null);
                    }
                    break;
                // Any diagram kind not listed above throws and draws nothing.
                default:
                    throw new ArgumentOutOfRangeException(RuntimeGuard.Lookup(1924173560), vType, RuntimeGuard.Lookup(1924173549));
            }
        }

        private void BuildConnectorVisuals()
        {
            // The navigation graph is made sure to exist before any connector path is built.
            this.Network.EnsureNavigationGraphBuilt();
            foreach (LinkModel linkConnector in this.Network.LinkConnectorsDict.Values)
            {
                linkConnector.BuildAPath();
            }
        }

        /// <summary>
        /// Ordered stage list: legend items accepted by the first filter become stages, followed by
        /// nine fixed named stages, then legend items accepted by the second filter, then two final
        /// fixed stages. BuildVISSIMNetworkVisuals runs the stages in exactly this order, and since
        /// each adds children to the root visual, the order decides what draws over what. The list
        /// is built once, when the type is initialized.
        /// </summary>
        internal static readonly IReadOnlyList<NamedRule> VisualBuildStages = VisualStyles.All
            .Where(DelegateCache.Callbacks.GetRect)
            .Select(VISSIMVisualBuilder.CreateVisualBuilderStep)
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924172847), DelegateCache.Callbacks.GetRect, DelegateCache.Callbacks.Run1),
                new NamedRule(RuntimeGuard.Lookup(1924172826), DelegateCache.Callbacks.Check2, DelegateCache.Callbacks.Run2),
                new NamedRule(RuntimeGuard.Lookup(1924172927), DelegateCache.Callbacks.Check3, DelegateCache.Callbacks.Run3),
                new NamedRule(RuntimeGuard.Lookup(1924172871), DelegateCache.Callbacks.Check4, DelegateCache.Callbacks.Run4),
                new NamedRule(RuntimeGuard.Lookup(1924173240), DelegateCache.Callbacks.Check5, DelegateCache.Callbacks.Run5),
                new NamedRule(RuntimeGuard.Lookup(1924173226), DelegateCache.Callbacks.Check6, DelegateCache.Callbacks.Run6),
                new NamedRule(RuntimeGuard.Lookup(1924173190), DelegateCache.Callbacks.Check7, DelegateCache.Callbacks.Run7),
                new NamedRule(RuntimeGuard.Lookup(1924173309), DelegateCache.Callbacks.Check8, DelegateCache.Callbacks.Run8),
                new NamedRule(RuntimeGuard.Lookup(1924173269), DelegateCache.Callbacks.Check9, DelegateCache.Callbacks.Run9)
            })
            .Concat(VisualStyles.All
                .Where(DelegateCache.Callbacks.Check2)
                .Select(VISSIMVisualBuilder.CreateVisualBuilderStep))
            .Concat(new[]
            {
                new NamedRule(RuntimeGuard.Lookup(1924173248), DelegateCache.Callbacks.Check10, DelegateCache.Callbacks.Run10),
                new NamedRule(RuntimeGuard.Lookup(1924173113), DelegateCache.Callbacks.Check11, DelegateCache.Callbacks.Run11)
            })
            .ToList();

        // Moved aside unchanged out of VISSIMVisualBuilder.LinkLabels.cs: it reads the network's
        // CurrentVersionProceedingData.ProceedingNodeNo, which exists nowhere.
        /// <summary>
        /// Adds a marker only for a LinkGeometry whose start or end connector IDs include the
        /// network's current ProceedingNodeNo. The dot is queued in connectorVisuals until
        /// FlushEndMarkers.
        /// </summary>
        partial void AddSegmentEndMarker(DrawingVisual dv, LinkModel lc, int segmentIndex, double laneChageDistance, Point segmentCenterLineStartPoint)
        {
            LinkGeometry obj = lc as LinkGeometry;
            if (obj != null && obj.GetEndConnectorIds().Concat(obj.GetStartConnectorIds()).Any((long abAdNbrNodeNo) => abAdNbrNodeNo == Network.CurrentVersionProceedingData.ProceedingNodeNo))
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                drawingContext.DrawEllipse(GetRenderPens().GetConnectorPen().Brush, null, segmentCenterLineStartPoint, 1.0, 1.0);
                drawingContext.Close();
                drawingVisual.Drawing.Freeze();
                drawingVisual.SetValue(FrameworkElement.TagProperty, new LaneAssignment(lc, segmentIndex, ConnectorKind.Segment));
                drawingVisual.SetValue(DrawingVisualProperty, dv);
                connectorVisuals.Add(drawingVisual);
            }
        }

        // Moved aside unchanged out of VISSIMVisualBuilder.ConflictsAndRunErrors.cs (only the two entry points became
        // the partial methods the built part calls: BuildQueueLengthDV lost its default argument,
        // BuildLaneChangeDV is BuildLaneChangeOverlay here). They read a segment set whose entry
        // flags, keys and widths exist nowhere: the network's reachable segments come as a PathPlan,
        // whose steps carry only segments and an end reason.
        partial void BuildQueueLengthDV(LinkModel linkConnector, double queueLength, double position, string queueDescription)
        {
            // The segment set holds one entry per candidate path covering queueLength from
            // position. With no entries there is nothing to draw.
            var list = Network.BuildReachableSegments(linkConnector, position, queueLength, false);
            if (list.GetEntries().Count == 0)
            {
                return;
            }

            // Entries that have segments are preferred. If every entry is empty, the full list is
            // kept so that the primary path selection still gets a non-empty input.
            var list2 = list.GetEntries().Where(e => e.GetItems().Count > 0).ToList();
            if (list2.Count == 0)
            {
                list2 = list.GetEntries();
            }

            var path = SelectPrimaryQueue(list2);
            // The keys of the primary path's segments are collected so that those segments are
            // left out of the secondary pass below.
            var hashSet = new HashSet<string>(path.GetItems().Select(e => e.Key));
            // More than one candidate path makes the label carry two extra lines about the
            // alternatives.
            var num = list2.Count > 1;
            var text = queueDescription ?? string.Format(Localization.LOCALIZED_STRING_129_0, UnitConverter.FormatDistanceFor(queueLength, Network.ShortDistanceUnit));
            if (num)
            {
                text = text + Environment.NewLine + Localization.LOCALIZED_STRING_130 + Environment.NewLine + Localization.LOCALIZED_STRING_131;
            }

            // The two flags on the set each add one line to the label. The same checks appear in
            // the lane change overlay.
            if (list.AnyEntryMatchesFirst())
            {
                text = text + Environment.NewLine + Localization.LOCALIZED_STRING_132;
            }

            if (list.AnyEntryMatchesSecond())
            {
                text = text + Environment.NewLine + Localization.LOCALIZED_STRING_133;
            }

            // One label holder is shared as the Tag of every outline drawn for this queue, so any
            // of them resolves to the same text.
            var item = new LabelHolder2();
            item.SetText(text);
            // Secondary segments are deduplicated by key, because several paths can share a
            // segment. They are drawn first, dashed and faint, so the primary path drawn
            // afterwards sits on top.
            foreach (var segment in list2.SelectMany(e => e.GetItems()).Where(e => !hashSet.Contains(e.Key))
                         .GroupBy(e => e.Key).Select(e => e.First()))
            {
                DrawLaneOutline(segment, NetworkPalette.RedDashedPen, NetworkPalette.RedBrushFaint, item);
            }

            foreach (var lane in path.GetItems())
            {
                DrawLaneOutline(lane, NetworkPalette.RedPenThin, NetworkPalette.RedBrushLight, item);
            }
        }

        /// <summary>
        /// Ties are broken in this order: a path with a turning bay wins, then the higher
        /// width-weighted mean start, then the higher width-weighted mean end, then the smaller
        /// total turning, then the name in ascending order. First() throws on empty input, and the
        /// caller never passes an empty list.
        /// </summary>
        private static ItemFilterState SelectPrimaryQueue(IEnumerable<ItemFilterState> entries)
        {
            return entries.OrderByDescending(e => e.HasVehicleTurningBay)
                .ThenByDescending(QueueLengthShare).ThenByDescending(QueueDurationShare).ThenBy(SumTurnAngles)
                .ThenBy(e => e.Name)
                .First();
        }

        /// <summary>
        /// Gives the width-weighted mean of segment start distances. For widths 3 and 1 with starts
        /// 10 and 30, the result is (30 + 30) / 4 = 15. A total width of zero or less gives 0 and
        /// avoids a division by zero.
        /// </summary>
        private static double QueueLengthShare(ItemFilterState entry)
        {
            var num1 = entry.GetItems().Sum(segment => segment.Width);
            return num1 <= 0.0 ? 0.0 : entry.GetItems().Sum(segment => segment.Width * segment.GetStart()) / num1;
        }

        /// <summary>
        /// Works the same way as the start share but weights the segment end distances, and it
        /// serves as the next tie-breaker.
        /// </summary>
        private static double QueueDurationShare(ItemFilterState entry)
        {
            var num1 = entry.GetItems().Sum(segment => segment.Width);
            return num1 <= 0.0 ? 0.0 : entry.GetItems().Sum(segment => segment.Width * segment.GetEnd()) / num1;
        }

        /// <summary>
        /// Adds up the absolute angle in degrees between the start-to-end chords of each pair of
        /// neighbouring segments. A segment running east followed by one running north adds 90.
        /// Paths with fewer than two segments give 0, and zero-length chords are skipped because
        /// they have no direction.
        /// </summary>
        private static double SumTurnAngles(ItemFilterState entry)
        {
            double lanes = 0;
            var e = 1;
            while (e < entry.GetItems().Count)
            {
                var segment = entry.GetItems()[e - 1];
                var segment2 = entry.GetItems()[e];
                var vector = segment.GetItem().GetPointAtDistance(segment.GetEnd()) - segment.GetItem().GetPointAtDistance(segment.GetStart());
                var vector2 = segment2.GetItem().GetPointAtDistance(segment2.GetEnd()) - segment2.GetItem().GetPointAtDistance(segment2.GetStart());
                if (vector.Length > 0.0 && vector2.Length > 0.0)
                {
                    lanes += Math.Abs(Vector.AngleBetween(vector2, vector));
                }

                e++;
            }

            return lanes;
        }

        // Lane Change Distance
        partial void BuildLaneChangeOverlay(long connectorId)
        {
            // Both the connector and the link its start key points to must exist. Otherwise no
            // overlay is drawn.
            if (!Network.Connectors.TryGetValue(connectorId, out var link))
            {
                return;
            }

            if (!Network.Links.TryGetValue(link.StartTick(), out var ahd))
            {
                return;
            }

            var distanceRange = Network.ComputeLaneChangeDistanceRange(link);
            // Per-lane distances repeat once for each lane change needed, which is the lane count
            // less one and never below 0. Otherwise the distance applies once.
            var num = link.IsLaneChangeDistancePerLane ? Math.Max(0, ahd.NumofLanes - 1) : 1;
            // For example, a SumSquares of 200 with three lanes in per-lane mode gives 2 × 200 =
            // 400. A single lane in per-lane mode gives 0, so the lane change band and its markers
            // disappear.
            var num2 = distanceRange.SumSquares * num;
            var num3 = Math.Max(0.0, link.EmergencyStopDistance);
            // The reachable segments have to cover the longer of the lane change and emergency
            // stop distances. With 400 and 50, the search length is 400.
            var num4 = Math.Max(num2, num3);
            var segmentSet = Network.BuildReachableSegments(ahd, link.StartDistance(), num4, true);
            // With buckets, the label lists them along with both Sum and SumSquares. Without
            // buckets, only SumSquares is shown.
            var text = distanceRange.HasBuckets
                ? string.Format(Localization.LOCALIZED_STRING_134_0, string.Join(Localization.LOCALIZED_STRING_135, distanceRange.Buckets), UnitConverter.FormatDistanceFor(distanceRange.Sum, Network.ShortDistanceUnit), UnitConverter.FormatDistanceFor(distanceRange.SumSquares, Network.ShortDistanceUnit))
                : UnitConverter.FormatDistanceFor(distanceRange.SumSquares, Network.ShortDistanceUnit);
            var text2 = string.Format(Localization.LOCALIZED_STRING_135_0, link.ID, Environment.NewLine, text, UnitConverter.FormatDistanceFor(num3, Network.ShortDistanceUnit), link.IsLaneChangeDistancePerLane ? Localization.LOCALIZED_STRING_135_1 : Localization.LOCALIZED_STRING_135_2);
            if (distanceRange.HasBuckets)
            {
                text2 = text2 + Environment.NewLine + Localization.LOCALIZED_STRING_136;
            }

            text2 = text2 + Environment.NewLine + (link.IsLaneChangeDistancePerLane ? Localization.LOCALIZED_STRING_137 : distanceRange.HasBuckets ? Localization.LOCALIZED_STRING_138 : Localization.LOCALIZED_STRING_139);
            if (segmentSet.AnyEntryMatchesFirst())
            {
                text2 = text2 + Environment.NewLine + Localization.LOCALIZED_STRING_132;
            }

            if (segmentSet.AnyEntryMatchesSecond())
            {
                text2 = text2 + Environment.NewLine + Localization.LOCALIZED_STRING_133;
            }

            var item = new LabelHolder();
            item.SetText(text2);
            // The blue band spans from the emergency stop distance out to the lane change
            // distance. The red band from 0 to the emergency stop distance is drawn afterwards so
            // that it stays on top.
            foreach (var segment in segmentSet.GroupSegmentsByRange(num3, num2))
            {
                DrawLaneOutline(segment, NetworkPalette.BluePen, NetworkPalette.BlueBrushFaint, item);
            }

            foreach (var lane in segmentSet.GroupSegmentsByRange(0.0, num3))
            {
                DrawLaneOutline(lane, NetworkPalette.RedPenMid, NetworkPalette.RedBrushMid, item);
            }

            if (distanceRange.HasBuckets)
            {
                // Dashed bucket markers sit at multiples of Sum. Only those strictly between 0 and
                // the search length are drawn, because positions beyond the segment set cannot be
                // placed.
                var b = link.IsLaneChangeDistancePerLane ? num : 1;
                for (var j = 1; j <= b; j++)
                {
                    var num5 = distanceRange.Sum * j;
                    if (num5 > 0.0 && num5 < num4)
                    {
                        DrawQueueMarkers(segmentSet, num5, NetworkPalette.BlueDashedPen, item, null);
                    }
                }
            }

            // Bold labelled markers sit at each multiple of SumSquares, up to the repeat count
            // worked out above. In per-lane mode with one lane no marker is drawn.
            var linesCount = link.IsLaneChangeDistancePerLane ? num : 1;
            for (var j = 1; j <= linesCount; j++)
            {
                var d2 = distanceRange.SumSquares * j;
                var value = LaneChangeLabel(link.IsLaneChangeDistancePerLane, distanceRange.HasBuckets, j);
                DrawQueueMarkers(segmentSet, d2, NetworkPalette.BluePenBold, item, value);
            }
        }

        internal static string LaneChangeLabel(bool perLane, bool hasBuckets, int j)
        {
            string text;
            // In per-lane mode the marker index is added to the label, so markers read 1, 2, and
            // so on. Otherwise one of two fixed labels is chosen, depending on whether buckets
            // exist.
            if (perLane)
            {
                text = Localization.LOCALIZED_STRING_140 + j;
            }
            else
            {
                text = hasBuckets ? Localization.LOCALIZED_STRING_141 : Localization.LOCALIZED_STRING_142;
            }

            return text;
        }

        private void DrawLaneOutline(Segment segment, Pen blackPen, Brush darkGray, object myObject)
        {
            // A centreline with fewer than two distinct points has no direction to offset, so
            // nothing is drawn.
            var list = BuildLanePolyline(segment);
            if (list.Count < 2)
            {
                return;
            }

            // Widths taken at both ends let the outline taper along connectors whose width
            // changes.
            var num = GetConnectorWidth(segment.GetItem(), segment.GetStart());
            var num2 = GetConnectorWidth(segment.GetItem(), segment.GetEnd());
            var list2 = new List<Point>();
            var list3 = new List<Point>();
            RoadGeometry.BuildOffsetPolyline(list2, list, num / 2.0, OffsetSide.Left, false, num2 / 2.0);
            RoadGeometry.BuildOffsetPolyline(list3, list, num / 2.0, OffsetSide.Right, false, num2 / 2.0);
            if (list2.Count == 0 || list3.Count == 0)
            {
                return;
            }

            // Adding the reversed right edge after the left edge closes the shape into one ring,
            // going up one side and back down the other. Without the reversal the polygon would
            // cross itself.
            list2.AddRange(list3.AsEnumerable().Reverse());
            var value = DrawingHelper.CreatePolyline(list2, blackPen, darkGray);
            // The Tag lets hit testing on the outline return the shared label object.
            value.SetValue(FrameworkElement.TagProperty, myObject);
            MainVisual.Children.Add(value);
        }

        private static List<Point> BuildLanePolyline(Segment segment)
        {
            // Builds the list from the start point, then the link's own vertices lying strictly
            // between start and end, then the end point. This keeps bends inside the segment.
            var num1 = new List<Point>(1)
            {
                segment.GetItem().GetPointAtDistance(segment.GetStart())
            };
            num1.AddRange(from a in segment.GetItem().GetDistancePoints()
                where a.Key > segment.GetStart() && a.Key < segment.GetEnd()
                select a.Value);
            num1.Add(segment.GetItem().GetPointAtDistance(segment.GetEnd()));
            // Consecutive equal points are dropped, for example when a vertex coincides with the
            // start. Repeated points would give zero-length offset directions.
            return num1.Where((a, i) => i == 0 || num1[i - 1] != a).ToList();
        }

        private static double GetConnectorWidth(LinkModel link, double distance)
        {
            // A link that is not a profiled segment, or has no length, uses its display width.
            // That width and every interpolated width are floored at 0.1 so that outlines never
            // collapse.
            if (!(link is SegmentProfile profile) || profile.Length <= 0.0)
            {
                return Math.Max(0.1, link.GetDisplayWidth());
            }

            // An end width of zero or less falls back to the start width, so the width stays
            // constant along the link.
            var num = profile.GetEndDisplayWidth() > 0 ? profile.GetEndDisplayWidth() : profile.GetDisplayWidth();
            // The position is turned into a fraction clamped to the range 0 to 1. For example, a
            // distance of 5 on a 20-long link gives 0.25, and distances past either end use the
            // end width.
            var num2 = Math.Max(0.0, Math.Min(1.0, distance / profile.Length));
            return Math.Max(0.1,
                AppUtilities.Interpolate(profile.GetDisplayWidth(), num, num2));
        }

        private void DrawQueueMarkers(SegmentSet segmentSet, double distance, Pen blackLinePen, object myObject, string text)
        {
            var alreadyVisitedTexts = new HashSet<string>();
            foreach (var entry in segmentSet.GetEntries())
            {
                // Finds the segment of this entry whose clipped range, running from ClipStart over
                // the segment's length, contains the distance. Entries that do not reach the
                // distance are skipped.
                var segment =
                    entry.GetItems().FirstOrDefault(a =>
                        distance >= a.GetClipStart() && distance <= a.GetClipStart() + (a.GetEnd() - a.GetStart()));
                if (segment == null)
                {
                    continue;
                }

                // Turns the distance along the set into a position on the link, counted back from
                // the segment end. For Start 10, End 60, ClipStart 100 and distance 120, the
                // position is 60 − 20 = 40.
                var num1 = segment.GetEnd() -
                           (distance - segment.GetClipStart());
                // The text built from link ID and position, formatted with the invariant culture,
                // is used as a key. Several entries that share a segment therefore produce only
                // one marker.
                var item = string.Format(CultureInfo.InvariantCulture, Localization.LOCALIZED_STRING_143,
                    segment.GetItem().ID, num1);
                if (!alreadyVisitedTexts.Add(item))
                {
                    continue;
                }

                // The direction is sampled over a small window, 1% of the link length kept between
                // 0.01 and 0.25, on each side of the point. Both sides are clamped to the link's
                // extent.
                var num2 = Math.Min(0.25,
                    Math.Max(0.01, segment.GetItem().Length / 100.0));
                var point = segment.GetItem().GetPointAtDistance(Math.Max(0.0, num1 - num2));
                var point2 = segment.GetItem().GetPointAtDistance(Math.Min(segment.GetItem().Length,
                    num1 + num2));
                var vector = point2 - point;
                if (vector.Length <= 0.0)
                {
                    continue;
                }

                var point3 = segment.GetItem().GetPointAtDistance(num1);
                var num3 = GetConnectorWidth(segment.GetItem(), num1) / 2.0;
                // The marker runs across the full lane width, from the right edge to the left
                // edge, perpendicular to the local direction.
                var point4 = RoadGeometry.OffsetPointRight(point3, vector, num3);
                var point5 = RoadGeometry.OffsetPointLeft(point3, vector, num3);
                var drawingVisual = new DrawingVisual();
                using (var drawingContext = drawingVisual.RenderOpen())
                {
                    drawingContext.DrawLine(blackLinePen, point4, point5);
                }

                // Freezing the finished drawing makes it read-only and lets WPF render it without
                // tracking changes.
                drawingVisual.Drawing.Freeze();
                drawingVisual.SetValue(FrameworkElement.TagProperty, myObject);
                MainVisual.Children.Add(drawingVisual);
                // Only markers given a label get text. The text is placed 1.25 beyond the left
                // edge so that it does not cover the lane.
                if (string.IsNullOrEmpty(text))
                {
                    continue;
                }

                var point6 = RoadGeometry.OffsetPointLeft(point3, vector, num3 + 1.25);
                var style = new TextLabelStyle(12.0, blackLinePen.Brush);
                style.SetWrapped(true);
                style.SetOutlineBrush(GetRenderPens().GetEvaluationTextBackgroundPen().Brush);
                style.SetLineSpacing(1.25);
                var value = DrawingHelper.CreateFormattedText(text, point6, style);
                value.SetValue(FrameworkElement.TagProperty, myObject);
                MainVisual.Children.Add(value);
            }
        }
    }
}
