/*
 * Turns simulation results held by the network into WPF drawing visuals and appends them to
 * MainVisual. Queue readings are gathered statically from the queue counter results, and each
 * reading can then be drawn as a queue overlay. Both the queue overlay and the lane change overlay
 * ask the network for a set of reachable segments. Each segment is drawn as a filled polygon
 * offset to both sides of its centreline, and distances are marked with lines drawn across the
 * lane. Every visual carries a shared label holder or its source record in its Tag, so any drawn
 * piece leads back to the same object. Conflict and run error markers are drawn one per record,
 * with shape and colour taken from the current context or from the error type's prefix.
 */
#region
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Views;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using Point = System.Windows.Point;

#endregion

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        // Queue lengths
        internal static List<QueueCounterReading> CollectQueueLengths(VISSIMNetwork network, int evaluationInterval, QueueMetric queueMetric)
        {
            // An empty list, rather than null, comes back when the network or its results are
            // missing, so callers can always enumerate the result.
            var readings = new List<QueueCounterReading>();
            if (network?.QueueCounterResultsList == null)
            {
                return readings;
            }
            // Only the stop metric needs every counter's rows across all positive intervals,
            // grouped by counter ID. For the other metrics the dictionary stays null, and it is
            // only read inside the stop branch.
            var aCounterTimeGroup = queueMetric == QueueMetric.StopQueueLength
                ? network.QueueCounterResultsList.Where(e => e.EvaluationInterval > 0).GroupBy(e => e.QCID)
                    .ToDictionary(e => e.Key, e => e.ToList())
                : null;
            // Only rows of the requested interval produce readings. A counter with no row for that
            // interval yields nothing.
            foreach (var collection in network.QueueCounterResultsList.Where(e => e.EvaluationInterval == evaluationInterval))
            {
                // Rows whose counter is not defined, or whose counter sits on a road the network
                // cannot resolve, are dropped without a reading.
                if (!network.QueueCounters.TryGetValue(collection.QCID, out var queueCounterData))
                {
                    continue;
                }

                var road = network.GetRoad(queueCounterData.LinkConnectorID);
                if (road == null)
                {
                    continue;
                }

                // The average length is the default, and it is kept for any metric other than max
                // and stop.
                var num = collection.AverageLength;
                if (queueMetric == QueueMetric.MaxQueueLength)
                {
                    num = collection.MaxLength;
                }
                else if (queueMetric == QueueMetric.StopQueueLength)
                {
                    // The stop length comes from all of this counter's interval rows keyed by
                    // simulation run, with a null stopped length counted as 0. A counter missing
                    // from the group gets 0.
                    num = aCounterTimeGroup.TryGetValue(collection.QCID, out var list)
                        ? FindValueOrAverage(list, e => e.SimRun, e => e.StoppedLength ?? 0)
                        : 0;
                }

                var reading = new QueueCounterReading();
                reading.SetSegment(queueCounterData);
                reading.SetLink(road);
                reading.QueueLength = num;
                readings.Add(reading);
            }

            return readings;
        }

        public void BuildQueueLengthDV(LinkModel linkConnector, double queueLength, double position, string queueDescription = null)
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
            var path = entries.OrderByDescending(e => e.HasVehicleTurningBay)
                .ThenByDescending(QueueLengthShare).ThenByDescending(QueueDurationShare).ThenBy(SumTurnAngles)
                .ThenBy(e => e.Name)
                .First();
            return path;
        }

        /// <summary>
        /// Gives the width-weighted mean of segment start distances. For widths 3 and 1 with starts
        /// 10 and 30, the result is (30 + 30) / 4 = 15. A total width of zero or less gives 0 and
        /// avoids a division by zero.
        /// </summary>
        private static double QueueLengthShare(ItemFilterState entry)
        {
            var num1 = entry.GetItems().Sum(segment => segment.Width);
            var num2 = num1 <= 0.0 ? 0.0 : entry.GetItems().Sum(segment => segment.Width * segment.GetStart()) / num1;
            return num2;
        }

        /// <summary>
        /// Works the same way as the start share but weights the segment end distances, and it
        /// serves as the next tie-breaker.
        /// </summary>
        private static double QueueDurationShare(ItemFilterState entry)
        {
            var num1 = entry.GetItems().Sum(segment => segment.Width);
            var num2 = num1 <= 0.0 ? 0.0 : entry.GetItems().Sum(segment => segment.Width * segment.GetEnd()) / num1;
            return num2;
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
        public void BuildLaneChangeDV(long connectorId)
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
            var num2 = num1.Where((a, i) => i == 0 || num1[i - 1] != a).ToList();
            return num2;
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

        internal void DrawConflicts()
        {
            foreach (var ssamConflict in Network.SSAMConflicts)
            {
                DrawConflict(ssamConflict);
            }
        }

        internal void DrawConflict(SSAMConflict conflict)
        {
            // Only the y coordinate goes through the frame conversion. The x value of the conflict
            // is used as it is.
            var num = Network.Frame.PositionToPoint(conflict.yMinPET);
            var point = new Point(conflict.xMinPET, num);
            var color = GetConflictColor(conflict);
            // The circle of size 10 is only a default, because every branch below replaces both
            // the shape and the size.
            var shape = MarkerShape.Circle;
            var size = 10;
            var conflictType = conflict.ConflictType;
            // Conflicts matching the first looked-up type get the lane change style, those
            // matching the second get the rear end style, and all other conflicts get the crossing
            // style. The colour logic uses the same mapping.
            if (conflictType == RuntimeGuard.Lookup(1924535651))
            {
                shape = GetCurrentContext().ConflictLaneChangeShape;
                size = GetCurrentContext().ConflictLaneChangeShapeSize;
            }
            else if (conflictType == RuntimeGuard.Lookup(1924535645))
            {
                shape = GetCurrentContext().ConflictRearEndShape;
                size = GetCurrentContext().ConflictRearEndShapeSize;
            }
            else
            {
                shape = GetCurrentContext().ConflictCrossingShape;
                size = GetCurrentContext().ConflictCrossingShapeSize;
            }

            var value = CreateConflictShape(point, shape, size, color);
            // The Tag holds the conflict itself so that the marker can be resolved back to its
            // record.
            value.SetValue(FrameworkElement.TagProperty, conflict);
            MainVisual.Children.Add(value);
        }

        internal Color GetConflictColor(SSAMConflict conflict)
        {
            // Yellow is only a starting value, because both branches of the switch assign a
            // colour.
            var conflictTtc0Color = Colors.Yellow;
            switch (GetCurrentContext().GetConflictColorMode())
            {
                case ColorMode.ConflictType:
                {
                    var conflictType = conflict.ConflictType;
                    if (conflictType == RuntimeGuard.Lookup(1924535651))
                    {
                        conflictTtc0Color = GetCurrentContext().ConflictLaneChangeColor;
                    }
                    else if (conflictType == RuntimeGuard.Lookup(1924535645))
                    {
                        conflictTtc0Color = GetCurrentContext().ConflictRearEndColor;
                    }
                    else
                    {
                        conflictTtc0Color = GetCurrentContext().ConflictCrossingColor;
                    }

                    break;
                }
                default:
                    // Arms are tried in order. A TTC of exactly 0 gets the first colour, and any
                    // other value up to 0.5, including negative ones, gets the second. Values up
                    // to 1 get the third and larger values the fourth, so 0.7 maps to the third
                    // colour.
                    conflictTtc0Color = conflict.TTC switch
                    {
                        0f => GetCurrentContext().ConflictTTC0Color,
                        <= 0.5f => GetCurrentContext().ConflictTTC1Color,
                        <= 1f => GetCurrentContext().ConflictTTC2Color,
                        _ => GetCurrentContext().ConflictTTC3Color
                    };

                    break;
            }

            return conflictTtc0Color;
        }

        internal DrawingVisual CreateConflictShape(Point point, MarkerShape shape, int size, Color color)
        {
            DrawingVisual drawingVisual = null;
            // The brush is requested from the palette cache for this colour and factor instead of
            // being created anew for each marker.
            var darkGray = NetworkPalette.GetCachedBrush(color, 0.5);
            switch (shape)
            {
                case MarkerShape.Triangle:
                    drawingVisual = DrawingHelper.CreateTriangle(point, (Pen)null,
                        darkGray, size);
                    break;
                case MarkerShape.Rectangle:
                {
                    // Integer division halves the size, so a size of 11 gives offsets of −5 and 5
                    // and a 10-wide square centred on the point.
                    var point2 = RoadGeometry.OffsetPoint(point, -size / 2, -size / 2);
                    var point3 = RoadGeometry.OffsetPoint(point, size / 2, size / 2);
                    drawingVisual = DrawingHelper.CreateRectangle(point2, point3, (Pen)null,
                        darkGray);
                    break;
                }

                default:
                    // The ellipse radii also use integer halves, so odd sizes round down.
                    drawingVisual = DrawingHelper.CreateEllipse(point, size / 2, size / 2,
                        (Pen)null, darkGray, false);
                    break;
            }

            return drawingVisual;
        }

        // Run Error
        public void BuildVISSIMRunErrorsDV()
        {
            // The earliest and latest timestamps of each error type are collected first. These
            // ranges are handed to each marker, which is needed before any single error's marker
            // size can be worked out.
            var dictionary = new Dictionary<string, Tuple<double, double>>();
            // Grouping makes the error type keys unique, so the following Add calls do not meet a
            // duplicate key.
            var groupMinMaxes = from message in Network.RunErrorMessages
                group message by new { message.ErrorType }
                into errorGroup
                select new
                {
                    errorGroup.Key.ErrorType,
                    Min = errorGroup.DefaultIfEmpty().Min(e => e.ErrorTimestamp),
                    Max = errorGroup.DefaultIfEmpty().Max(e => e.ErrorTimestamp)
                };
            foreach (var f in groupMinMaxes)
            {
                dictionary.Add(f.ErrorType, Tuple.Create(f.Min, f.Max));
            }

            foreach (var errorMessage in Network.RunErrorMessages)
            {
                BuildVISSIMRunErrorDV(errorMessage, dictionary);
            }
        }

        internal static ColoredSymbol GetErrorStyle(string errorTye)
        {
            // The prefixes are tested in order and the first match wins. A null type, or a type
            // matching no prefix, returns null, which makes callers skip that error.
            if (errorTye == null)
            {
                return null;
            }

            if (errorTye.StartsWith(Localization.LOCALIZED_STRING_144))
            {
                return new ColoredSymbol
                {
                    Kind = ErrorKind.CoreFault,
                    FillColor = Color.FromRgb(216, 90, 48),
                    ChartColor = Color.FromRgb(74, 27, 12),
                    ErrorTypeDescription = Localization.LOCALIZED_STRING_145
                };
            }

            if (errorTye.StartsWith(Localization.LOCALIZED_STRING_146))
            {
                return new ColoredSymbol
                {
                    Kind = ErrorKind.MainWarning,
                    FillColor = Color.FromRgb(24, 95, 165),
                    ChartColor = Color.FromRgb(4, 44, 83),
                    ErrorTypeDescription = Localization.LOCALIZED_STRING_147
                };
            }

            if (errorTye.StartsWith(Localization.LOCALIZED_STRING_148))
            {
                return new ColoredSymbol
                {
                    Kind = ErrorKind.ModelWarning,
                    FillColor = Color.FromRgb(83, 74, 183),
                    ChartColor = Color.FromRgb(38, 33, 92),
                    ErrorTypeDescription = Localization.LOCALIZED_STRING_149
                };
            }

            return errorTye.StartsWith(Localization.LOCALIZED_STRING_150)
                ? new ColoredSymbol
                {
                    Kind = ErrorKind.DriverWarning,
                    FillColor = Color.FromRgb(186, 117, 23),
                    ChartColor = Color.FromRgb(65, 36, 2),
                    ErrorTypeDescription = Localization.LOCALIZED_STRING_151
                }
                : null;
        }

        public void BuildVISSIMRunErrorDV(RunRecord errorMessage,
            Dictionary<string, Tuple<double, double>> groupMinMax)
        {
            var point = errorMessage.GetPosition();
            var errorStyle = GetErrorStyle(errorMessage.ErrorType);
            // A position equal to the default point, or an error without a style, produces no
            // marker.
            if (point == default(Point) || errorStyle == null)
            {
                return;
            }

            var errorEllipseDvsize = GetErrorEllipseDVSize(errorMessage, groupMinMax);
            // Weights of at least 0.5 give a solid marker with a thin dark outline. Lower weights
            // give a translucent white fill with a thick outline in the fill colour. For a size of
            // 10 the pen widths are 0.8 and 2.8 respectively.
            var a = errorMessage.GetWeight() >= 0.5;
            var brush = new SolidColorBrush(errorStyle.FillColor);
            brush.Freeze();
            Brush value = brush;
            Pen pen = new Pen(new SolidColorBrush(errorStyle.ChartColor),
                Math.Max(0.6, errorEllipseDvsize * 0.08));
            if (!a)
            {
                var solidColorBrush = new SolidColorBrush(Color.FromArgb(179, byte.MaxValue, byte.MaxValue,
                    byte.MaxValue));
                solidColorBrush.Freeze();
                value = solidColorBrush;
                pen = new Pen(brush, Math.Max(1.5, errorEllipseDvsize * 0.28));
            }

            pen.Freeze();
            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                // DrawMarker returns a y value, and the number label is placed above it. The
                // label's offset is its own height plus 15% of the marker size.
                var num2 = DrawMarker(drawingContext,
                    errorStyle.Kind, point, errorEllipseDvsize, value,
                    pen, a);
                // Only numbers of 0.5 or more are labelled. The text is drawn first as a wide
                // white stroke and then as a dark fill, so it stays readable over any background.
                if (errorMessage.Number >= 0.5)
                {
                    var solidColorBrush2 = new SolidColorBrush(Color.FromRgb(31, 31, 31));
                    solidColorBrush2.Freeze();
                    var formattedText = new FormattedText(
                        FormatDistance(errorMessage.Number), CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        TextFormatting.PrimaryTypeface, Math.Max(8.0, errorEllipseDvsize * 0.9), solidColorBrush2,
                        VisualTreeHelper.GetDpi(drawingVisual).PixelsPerDip)
                    {
                        TextAlignment = TextAlignment.Center
                    };
                    var point2 = new Point(point.X, num2 - formattedText.Height - (errorEllipseDvsize * 0.15));
                    var geometry = formattedText.BuildGeometry(point2);
                    var pen2 = new Pen(Brushes.White, Math.Max(1.5, errorEllipseDvsize * 0.2))
                    {
                        LineJoin = PenLineJoin.Round
                    };
                    pen2.Freeze();
                    drawingContext.DrawGeometry(null, pen2, geometry);
                    drawingContext.DrawGeometry(solidColorBrush2, null, geometry);
                }
            }

            // Drawing can be null when nothing was rendered into the visual, so it is only frozen
            // when it exists.
            drawingVisual.Drawing?.Freeze();
            drawingVisual.SetValue(FrameworkElement.TagProperty, errorMessage);

            MainVisual.Children.Add(drawingVisual);
        }
    }
}
