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
                ? network.QueueCounterResultsList.Where(e => e.StartTime > 0).GroupBy(e => e.QCID)
                    .ToDictionary(e => e.Key, e => e.ToList())
                : null;
            // Only rows of the requested interval produce readings. A counter with no row for that
            // interval yields nothing.
            foreach (var collection in network.QueueCounterResultsList.Where(e => e.StartTime == evaluationInterval))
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

        /// <summary>
        /// Stand-ins: the queue and lane change overlays wait in VISSIMVisualBuilder.Aside.cs
        /// (they read a segment set whose entry flags, keys and widths exist nowhere); until they
        /// build, no queue length or lane change distance is drawn.
        /// </summary>
        partial void BuildQueueLengthDV(LinkModel linkConnector, double queueLength, double position, string queueDescription);

        public void BuildLaneChangeDV(long connectorId) => this.BuildLaneChangeOverlay(connectorId);

        partial void BuildLaneChangeOverlay(long connectorId);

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
            var num = Network.Frame.ToScreenY(conflict.yMinPET);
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
                    drawingVisual = DrawingHelper.CreateTriangle(point, null,
                        darkGray, size);
                    break;
                case MarkerShape.Rectangle:
                {
                    // Integer division halves the size, so a size of 11 gives offsets of −5 and 5
                    // and a 10-wide square centred on the point.
                    var point2 = RoadGeometry.OffsetPoint(point, -size / 2, -size / 2);
                    var point3 = RoadGeometry.OffsetPoint(point, size / 2, size / 2);
                    drawingVisual = DrawingHelper.CreateRectangle(point2, point3, null,
                        darkGray);
                    break;
                }

                default:
                    // The ellipse radii also use integer halves, so odd sizes round down.
                    drawingVisual = DrawingHelper.CreateEllipse(point, size / 2, size / 2,
                        null, darkGray, false);
                    break;
            }

            return drawingVisual;
        }

        // Run Error
        public void BuildVISSIMRunErrorsDV()
        {
            // The smallest and largest numbers of each error type are collected first. These
            // ranges are handed to each marker, which is needed before any single error's marker
            // size can be worked out.
            var dictionary = new Dictionary<string, Tuple<double, double>>();
            // Grouping makes the error type keys unique, so the following Add calls do not meet a
            // duplicate key.
            var groupMinMaxes = from message in Network.RunErrorMessages
                where message.ErrorType != null
                group message by new { message.ErrorType }
                into errorGroup
                select new
                {
                    errorGroup.Key.ErrorType,
                    Min = errorGroup.DefaultIfEmpty().Min(e => e.Number),
                    Max = errorGroup.DefaultIfEmpty().Max(e => e.Number)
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
