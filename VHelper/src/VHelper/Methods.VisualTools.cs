/*
 * Draws error markers, parking lot outlines and space dividers for a traffic network, and supplies
 * the small state and predicate holders the builder's queries use to match lanes, connectors,
 * queue counter records and run summaries. Each marker shape is scaled from one size value and
 * reports the y of its topmost point. GetErrorEllipseDVSize turns an error's Number into that size
 * using per-type minimum and maximum values. BestEntrySelector and QueueValueContext fill
 * DelegateCache's static slots on first use and reuse them on later calls. The remaining types are
 * data rows for zones, network performance results, detectors, vehicle inputs, signal groups,
 * vehicle types and network templates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Values within 0.05 of a whole number print as that whole number and others print with
        /// one decimal, both in the current culture: 2.03 gives "2" and 2.46 gives "2.5".
        /// </summary>
        internal static string FormatDistance(double a) => Math.Abs(a - Math.Round(a)) < 0.05 ? Math.Round(a).ToString(CultureInfo.CurrentCulture) : a.ToString("0.0", CultureInfo.CurrentCulture);

        /// <summary>
        /// Draws one marker of the given kind centred on center and returns the y of its topmost
        /// point. Every kind not listed here, circles included, falls to the ellipse branch with
        /// radius size.
        /// </summary>
        internal static double DrawMarker(DrawingContext drawingContext, ErrorKind shape, Point center, double size, Brush fillBrush, Pen borderPen, bool emphasizeCrossing)
        {
            double labelTopY;
            switch (shape)
            {
                case ErrorKind.Square:
                    {
                        // side is half the square's width, since the rectangle reaches side on
                        // each side of center; size 10 draws a 17.72 by 17.72 square.
                        var side = size * 0.886;
                        drawingContext.DrawRectangle(fillBrush, borderPen, new Rect((center.X - side), (center.Y - side), (2.0 * side), (2.0 * side)));
                        labelTopY = center.Y - side;
                        break;
                    }
                case ErrorKind.Diamond:
                    {
                        // The diamond's vertices sit halfDiagonal above, right of, below and left
                        // of center; size 10 gives 12.53.
                        var halfDiagonal = size * 1.2533;
                        var geom = new StreamGeometry(); using (var g = geom.Open())
                        {
                            // Both flags are true, so the figure is filled and closed and the last
                            // vertex joins back to the top one without being listed again.
                            g.BeginFigure(new Point(center.X, (center.Y - halfDiagonal)), true, true);
                            g.PolyLineTo(new[] { new Point((center.X + halfDiagonal), center.Y), new Point(center.X, (center.Y + halfDiagonal)), new Point((center.X - halfDiagonal), center.Y) }, true, true);
                        }
                        // A frozen Freezable cannot change afterwards, so WPF does not track
                        // changes to it.
                        geom.Freeze(); drawingContext.DrawGeometry(fillBrush, borderPen, geom);

                        // The inner cross is white when emphasizeCrossing is set and otherwise
                        // uses the border pen's brush. Its width scales with size but never drops
                        // below 1, so small markers still show it.
                        var crossPen = new Pen(emphasizeCrossing ? Brushes.White : borderPen.Brush, Math.Max(1.0, size * 0.18));
                        crossPen.Freeze();
                        // Each cross arm ends 0.38 of the half-diagonal from center along both
                        // axes. That puts the arm ends at 0.76 of the way to the diamond's edge,
                        // so the cross stays inside it.
                        var diagOffset = halfDiagonal * 0.38;
                        drawingContext.DrawLine(crossPen, new Point((center.X - diagOffset), (center.Y - diagOffset)), new Point((center.X + diagOffset), (center.Y + diagOffset)));
                        drawingContext.DrawLine(crossPen, new Point((center.X + diagOffset), (center.Y - diagOffset)), new Point((center.X - diagOffset), (center.Y + diagOffset)));
                        labelTopY = center.Y - halfDiagonal;
                        break;
                    }
                case ErrorKind.Triangle:
                    {
                        // For size 10 the side is 26.94 and the height is 23.33.
                        var side = size * 2.6935;
                        var height = side * Math.Sqrt(3.0) / 2.0;
                        // The apex sits two thirds of the height above center and the base one
                        // third below, which makes center the triangle's centroid. For size 10 the
                        // apex is 15.55 above center.
                        var top = center.Y - height * 2.0 / 3.0;
                        var triGeom = new StreamGeometry(); using (var g = triGeom.Open())
                        {
                            g.BeginFigure(new Point(center.X, top), true, true);
                            g.PolyLineTo(new[] { new Point((center.X + side / 2.0), (top + height)), new Point((center.X - side / 2.0), (top + height)) }, true, true);
                        }
                        triGeom.Freeze(); drawingContext.DrawGeometry(fillBrush, borderPen, triGeom);
                        labelTopY = top;
                        break;
                    }
                default:
                    // DrawEllipse takes radii, so the circle is 2 × size across.
                    drawingContext.DrawEllipse(fillBrush, borderPen, center, size, size);
                    labelTopY = center.Y - size;
                    break;
            }
            return labelTopY;
        }


        /// <summary>
        /// Interpolates the squared size between 7² and the dirty size² according to where Number
        /// lies between the error type's minimum and maximum. As a result the marker's area, not
        /// its radius, grows linearly with Number.
        /// </summary>
        public double GetErrorEllipseDVSize(RunRecord errorMessage, Dictionary<String,Tuple<double,double>> groupMinMax)
        {
            var cleanSize = 7.0;
            // Error types that start with "UnConn" reach 26 at the maximum; all other types reach
            // 20.
            var dirtySize = errorMessage.ErrorType.StartsWith("UnConn") ? 26.0 : 20.0;

            if (!groupMinMax.TryGetValue(errorMessage.ErrorType, out var mxmx))
            {
                // Without a range for this error type, the size is the plain midpoint: 13.5, or
                // 16.5 for "UnConn" types.
                return (cleanSize + dirtySize) / 2.0;
            }
            else
            {
                var minVal = mxmx.Item1;
                var maxVal = mxmx.Item2;

                // t is clamped to 0..1, so values outside the recorded range do not grow or shrink
                // the marker any further. When the range is empty or inverted, t is 0.5.
                var t = maxVal > minVal ? Math.Max(0.0, Math.Min(1.0, (errorMessage.Number - minVal) / (maxVal - minVal))) : 0.5;

                // Example: t = 0.5 with dirty size 20 gives √(49 + 0.5 × 351) = √224.5 ≈ 14.98,
                // whereas the midpoint of the two radii would be 13.5.
                return Math.Sqrt(cleanSize * cleanSize + t * (dirtySize * dirtySize - cleanSize * cleanSize));
            }
        }

        /// <summary>
        /// Only the pair's Value is passed on; the Key plays no part in the text.
        /// </summary>
        private string FormatLaneValue(KeyValuePair<int, int> a) => GetSpeedDistributionText(a.Value);

        /// <summary>
        /// Draws the lot outline on its lane. Lots of type REALPARKINGSPACE also get a divider line
        /// after every full space.
        /// </summary>
        private void BuildParkingLot(LinkModel link, VISSIMParkingLot parkingLot)
        {
            // Lots with zero or negative length draw nothing at all, not even the outline.
            if (parkingLot.Length <= 0.0)
                return;

            // The outline covers the lot's full length and ends at Position + Length.
            BuildNetworkObjectPolygonDVLink(link, parkingLot, parkingLot.Length, parkingLot.Position + parkingLot.Length, parkingLot.LaneID, ChartData.ParkingLot, ConflictDisplayType.Outline);
            if (parkingLot.LotType == ParkingLotType.REALPARKINGSPACE)
            {
                // The cast truncates, so a partial space at the end gets no divider. Length 20
                // with 6 per space gives 3 dividers, at Position + 6, + 12 and + 18.
                var spaceCount = (int)(parkingLot.Length / parkingLot.LengthPerSpace);
                // Counting from 1 means no line is drawn at Position itself. When Length divides
                // evenly, the last divider lands on the lot's end.
                for (var i = 1; i <= spaceCount; i++)
                {
                    BuildNetworkObjectLineDV(link, parkingLot.Position + parkingLot.LengthPerSpace * i, parkingLot, ChartData.ParkingLot, parkingLot.LaneID);
                }
            }
        }

        private bool ContainsLinkConnector(long a) => Network.LinkConnectorsDict.ContainsKey(a);

        private bool ContainsLinkConnectorKey(long a) => Network.LinkConnectorsDict.ContainsKey(a);

        private sealed class LayerBuildContext<TItem> where TItem : ILinkPosition
        {
            public VISSIMVisualBuilder Builder;
            public ChartData Layer;
        }

        private sealed class LaneMarkingContext
        {
            public double Position;
            public Func<Segment,bool> Predicate;
            /// <summary>
            /// Both bounds are inclusive and widened by 0.000001, so a position that equals a clip
            /// bound only after rounding still counts as inside.
            /// </summary>
            internal bool IsWithinRange(Segment a) => Position >= a.GetClipStart() - 0.000001 && Position <= a.GetClipEnd() + 0.000001;
        }

        private sealed class ConflictSegment
        {
            internal Point Position2;
            internal Vector Offset;
            internal ConflictDisplayType Connector;
            internal string Text;
        }

        private sealed class QueueValueRequest
        {
            public QueueCounterRecord Reference;
            /// <summary>
            /// Only records whose StartTime and EndTime are both -1 match, whatever times the
            /// reference carries. A null candidate returns false rather than throwing.
            /// </summary>
            internal bool MatchesReference(QueueCounterRecord a) => a != null && a.NodeID == Reference.NodeID && a.FromLink == Reference.FromLink && a.ToLink == Reference.ToLink && a.StartTime == -1 && a.EndTime == -1;
        }

        private sealed class LaneLinkContext<TItem> where TItem : ILaneReference, AlternateScalarSource
        {
            public VISSIMVisualBuilder Builder;
            public ChartData Layer;
        }

        private sealed class CommandHolder
        {
            public LegendItem Source;
            internal bool Evaluate(VISSIMVisualBuilder a) => a.GetCurrentContext().GetLegendEntry(Source).IsVisible();
            internal void Execute(VISSIMVisualBuilder a) => Source.GetSeriesFeatureBuilder().Invoke(a);
        }

        /// <summary>
        /// Returning null from both hit-test overrides keeps this visual out of every point and
        /// geometry hit test, so mouse hits go to whatever lies beneath it.
        /// </summary>
        private sealed class NoHitTestVisual : DrawingVisual
        {
            protected override HitTestResult HitTestCore(PointHitTestParameters point) => null;
            protected override GeometryHitTestResult HitTestCore(GeometryHitTestParameters parameters) => null;
        }

        private sealed class KeySelectorMatcher<TItem> where TItem : class
        {
            public Func<TItem, string> KeySelector;
            /// <summary>
            /// The == operator on strings is an ordinal, case-sensitive comparison, so only the
            /// exact text "VehType" matches.
            /// </summary>
            internal bool MatchesKey(TItem a) => KeySelector(a) == "VehType";
            /// <summary>
            /// True for any key that long.TryParse accepts in the current culture, including one
            /// with a leading sign or surrounding white space; a null key gives false.
            /// </summary>
            internal bool IsNumericKey(TItem a) => long.TryParse(KeySelector(a), out _);
        }

        private sealed class BoundsHolder
        {
            public Rect Bounds;
        }

        private sealed class DashState
        {
            public Pen Pen;

            /// <summary>
            /// Multiplies a length by the pen's thickness: 2 with a 3-unit pen gives 6. Pen must be
            /// set before this is called.
            /// </summary>
            internal double ScaleByThickness(double a) => a * Pen.Thickness;
        }

        /// <summary>
        /// Pairs a display name with a test and an action on the builder. ToString returns the
        /// name, so bound lists show it, and the fields are hidden from the debugger view.
        /// </summary>
        internal sealed class NamedRule
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly string name;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Func<VISSIMVisualBuilder,bool> predicate;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Action<VISSIMVisualBuilder> action;

            public NamedRule(string a, Func<VISSIMVisualBuilder,bool> b, Action<VISSIMVisualBuilder> c)
            {
                name = a;
                predicate = b;
                action = c;
            }

            public string Name => name;

            public Func<VISSIMVisualBuilder,bool> GetPredicate() => predicate; public Action<VISSIMVisualBuilder> GetAction() => action;

            public override string ToString() => Name;
        }

        private sealed class BoundsFilter
        {
            public Rect Bounds;

            /// <summary>
            /// Rect.IntersectsWith treats rectangles that only touch at an edge as intersecting,
            /// and returns false when either rectangle is Empty.
            /// </summary>
            internal bool IntersectsBounds(Rect a) => a.IntersectsWith(Bounds);
        }

        private sealed class QueueZoneItem
        {
            public QueueCounterRecord Result;
        }

        private sealed class ConnectorMatcher
        {
            public VISSIMVisualBuilder Builder;
            public LinkGeometry Node;
            public double Distance;

            /// <summary>
            /// True only when the connector exists in Network.Connectors and either its start lies
            /// on Node at Distance or its end does, each within 0.000001. The start and end tests
            /// are independent, so a connector touching Node at both ends matches if either end
            /// fits.
            /// </summary>
            internal bool IsConnectorAtDistance(long linkId)
            {
                return Builder.Network.Connectors.TryGetValue(linkId, out SegmentProfile connector)
                       && ((connector.StartTick() == Node.ID && Math.Abs(connector.StartDistance() - Distance) <= 0.000001)
                           || (connector.EndTick() == Node.ID && Math.Abs(connector.EndDistance() - Distance) <= 0.000001));
            }
        }

        private sealed class QueueFilterContext
        {
            public int StartTime;
            public Func<RunSummary,bool> Predicate;
            /// <summary>
            /// Matches only runs whose SimRun is exactly "REIT" and whose StartTime equals the
            /// stored one; null runs are rejected.
            /// </summary>
            internal bool MatchesRunAndStart(RunSummary a) => a != null && a.SimRun == "REIT" && a.StartTime == StartTime;
        }

        [Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// Each static slot starts null and is filled on first use with a method of the shared
            /// Callbacks instance, using the form Slot ?? (Slot = Callbacks.method). Later calls
            /// then reuse the same delegate.
            /// </summary>
            public static Func<LinkGeometry,float> LinkWidthSelector;
            public static ConditionalWeakTable<Pen,Pen>.CreateValueCallback ThinPenFactory;
            public static Func<double,bool> IsPositive;
            public static Func<SortedList<double,Point>,List<Point>> SortedPointsToList;
            public static Func<SortedList<double,Point>,double> SortedPointsLength;
            public static Func<int,int> IdentitySelector;
            public static Func<KeyValuePair<int,int>,int> PairValueSelector;
            public static Func<string,bool> IsNonEmptyString;
            public static Func<DrawingVisual,Rect> CachedRectSelector;
            public static Func<QueueCounterRecord,NodeLinkTimeKey<long,long,int>> EntryKeySelector;
            public static Func<QueueCounterRecord,long> EntryOrderSelector;
            public static Func<QueueCounterRecord,bool> IsAggregateEntry;
            public static Func<QueueCounterRecord,Tuple<long,long,long>> EntryLinkKeySelector;
            public static Func<IGrouping<Tuple<long,long,long>,QueueCounterRecord>,Tuple<long,long,long>> EntryGroupKeySelector;
            public static Func<IGrouping<Tuple<long,long,long>,QueueCounterRecord>,List<QueueCounterRecord>> EntryGroupToList;
            public static Func<QueueCounterRecord,string> EntryIntervalSelector;
            public static Func<QueueCounterRecord,double> EntryValueSelector;
            public static Func<QueueCounterRecord,string> EntryNameSelector;
            public static Func<QueueCounterRecord,double> EntryWeightSelector;
            public static Func<LinkModel,PathBounds> LaneToLinkSelector;
            public static Func<ApproachGeometry,string> BebNameSelector;
            public static Converter<string,long> StringToLongConverter;
            public static Func<RunSummary,bool> IsSimRunValid;
            public static Func<RunSummary,long> SimRunKeySelector;
            public static Func<IGrouping<long,RunSummary>,long> SimRunGroupKeySelector;
            public static Func<IGrouping<long,RunSummary>,List<RunSummary>> SimRunGroupToList;
            public static Func<RunSummary,string> SimRunNameSelector;

            /// <summary>
            /// Within one node, link and time group the entry with the lowest to-link comes first.
            /// </summary>
            internal long GetToLink(QueueCounterRecord a) => a.ToLink;

            /// <summary>
            /// The interval of an entry is its simulation run; its value is the maximum queue length.
            /// </summary>
            internal string GetSimRun(QueueCounterRecord a) => a.SimRun;

            internal double GetQueueLengthMax(QueueCounterRecord a) => a.QueueLengthMax;

            /// <summary>
            /// The LinkWidthSelector callback: a link's width is the sum of its lane widths, and
            /// the widest link sets the full band width.
            /// </summary>
            internal float GetRect(LinkGeometry a) => a.GetTotalLaneWidth();
            public static Func<RunSummary,double> SimRunValueSelector;
            public static Func<ItemFilterState,bool> IsLaneContainerValid;
            public static Func<Segment,string> LaneNameSelector;
            public static Func<ItemFilterState,IEnumerable<Segment>> LaneContainerLanes;
            public static Func<Segment,string> LaneKeySelector;
            public static Func<IGrouping<string,Segment>,Segment> LaneGroupFirstSelector;
            public static Func<ItemFilterState,bool> IsLaneContainerUsable;
            public static Func<Segment,string> LaneLabelSelector;
            public static Func<ItemFilterState,string> LaneContainerNameSelector;
            public static Func<Segment,double> LaneLengthSelector;
            public static Func<Segment,double> LaneStartSelector;
            public static Func<Segment,double> LaneEndSelector;
            public static Func<Segment,double> LaneWeightSelector;
            public static Func<KeyValuePair<double,Point>,Point> PointValueSelector;
            public static Func<RunRecord,ErrorWrapper<string>> ErrorGroupKeySelector;
            public static Func<RunRecord,double> ErrorNumberSelector;
            public static Func<RunRecord,double> ErrorWeightSelector;
            public static Func<IGrouping<ErrorWrapper<string>,RunRecord>,ErrorTriplet<string,double,double>> ErrorGroupSummarySelector;

            /// <summary>
            /// The single instance whose methods back the static slots; it is created once, when
            /// the type is first used.
            /// </summary>
            public static readonly DelegateCache Callbacks = new DelegateCache();
        }

        private sealed class ConnectorLabelSet
        {
            public HashSet<string> ExcludedNames;
            public Func<Segment, bool> Predicate;
            /// <summary>
            /// ExcludedNames must be set before use. Segments are compared by their Describe()
            /// text, using the set's own comparer.
            /// </summary>
            internal bool IsNotExcluded(Segment a) => !ExcludedNames.Contains(a.Describe());
        }

        private sealed class DistanceRangeFilter
        {
            public double Distance;
            public Func<PathSegment, bool> Predicate;
            /// <summary>
            /// The range is half-open: StartDistance is included and GetDuration() is excluded, so
            /// a distance on a shared boundary matches only the segment that starts there.
            /// </summary>
            internal bool ContainsDistance(PathSegment a) => Distance >= a.StartDistance && Distance < a.GetDuration();
        }

        /// <summary>
        /// Mutable holder that pairs a link connector and a link with a queue length; each stays
        /// null or 0 until it is set.
        /// </summary>
        internal sealed class QueueCounterReading
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private LinkConnector segment;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private LinkModel link;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private double queueLength;

            public LinkConnector GetSegment() => segment; public void SetSegment(LinkConnector a) => segment = a;

            public LinkModel GetLink() => link; public void SetLink(LinkModel a) => link = a;
            public double QueueLength { get => queueLength; set => queueLength = value; }
        }

        private sealed class BestEntrySelector
        {
            public Func<QueueCounterRecord, double> Score;

            /// <summary>
            /// The highest Score wins, and ties go to the lowest EntryOrderSelector value. GroupBy
            /// never yields an empty group, so First cannot throw for its groups.
            /// </summary>
            internal QueueCounterRecord PickBest(IGrouping<NodeLinkTimeKey<long, long, int>, QueueCounterRecord> a) =>
                a.OrderByDescending(Score)
                 .ThenBy(DelegateCache.EntryOrderSelector ?? (DelegateCache.EntryOrderSelector = DelegateCache.Callbacks.GetToLink))
                 .First();
        }

        private sealed class EntryFilter
        {
            public int EvalStartTime;
            public Func<QueueCounterRecord, bool> Predicate;
        }

        private sealed class GeometryState
        {
            public int SegmentIndex;
            public double[] Distances;
            public List<Point> Points;

            /// <summary>
            /// Walks SegmentIndex forward only, so calls must come in non-decreasing distance; a
            /// distance smaller than an earlier one is clamped to the current segment's start
            /// instead of going back. Distances holds the cumulative distance at each point and
            /// needs at least two entries.
            /// </summary>
            internal Point InterpolatePoint(double distance)
            {
                // The loop stops at the last segment, so a distance past the end stays on that
                // segment and t clamps to 1, giving the final point.
                while (SegmentIndex < Distances.Length - 2 && Distances[SegmentIndex + 1] < distance)
                {
                    SegmentIndex++;
                }
                var segmentLength = Distances[SegmentIndex + 1] - Distances[SegmentIndex];
                // A zero-length segment gives t = 0 and returns its start point rather than
                // dividing by zero.
                var t = segmentLength > 0.0 ? Math.Max(0.0, Math.Min(1.0, (distance - Distances[SegmentIndex]) / segmentLength)) : 0.0;
                // Example: with Distances [0, 10, 25], Points (0,0), (10,0), (10,15) and distance
                // 18, the index moves to 1, t = 8/15 and the result is (10, 8).
                return Points[SegmentIndex] + (Points[SegmentIndex + 1] - Points[SegmentIndex]) * t;
            }
        }

        private sealed class BuilderStateRestorer : IDisposable
        {
            private VISSIMVisualBuilder Builder;
            private readonly DisplaySettings savedSettings;

            public BuilderStateRestorer(VISSIMVisualBuilder a, DisplaySettings b)
            {
                Builder = a;
                savedSettings = b;
            }

            /// <summary>
            /// Writes the saved settings back into _displaySettings and then drops the builder reference, so a
            /// second Dispose does nothing. Inside a using block, the restore runs even when the
            /// enclosed code throws.
            /// </summary>
            public void Dispose()
            {
                if (Builder != null)
                {
                    Builder._displaySettings = savedSettings;
                }
                Builder = null;
            }
        }

        private sealed class LabelLayoutData
        {
            public List<double> Left;
            public List<double> Right;
            /// <summary>
            /// The gap must be strictly positive: equal Left and Right values count as no gap.
            /// Index a must be valid in both lists.
            /// </summary>
            internal bool HasPositiveGap(int a) => Left[a] - Right[a] > 0;
        }

        private sealed class LaneSearchState
        {
            public double Distance;
            public LinkModel Link;
            public int LaneIndex;

            /// <summary>
            /// Maps a point of the marking's lane-local frame to the map: along runs down the lane
            /// from Distance, across runs sideways from the centre of the 1-based lane LaneIndex,
            /// positive to the left.
            /// </summary>
            internal Point GetPoint(double along, double across)
            {
                double distance = Distance + along;
                return RoadGeometry.OffsetPointByMode(Link.GetLanePoint(distance, LaneIndex - 1), Link.GetVectorAtDistance(distance), across, OffsetSide.Left);
            }
        }

        private sealed class PolylineBuilder
        {
            public Segment Segment;
            public List<Point> Points;

            /// <summary>
            /// Keeps only keys strictly between the segment's start and end, each pulled in by
            /// 0.000001, so points at or very near the ends are left out.
            /// </summary>
            internal bool IsInsideSegment(KeyValuePair<double, Point> a) => a.Key > Segment.GetStart() + 0.000001 && a.Key < Segment.GetEnd() - 0.000001;

            /// <summary>
            /// The first point is always kept. Each later point is kept only if it lies more than
            /// 0.000001 from the point at index b - 1 in Points, which drops repeated vertices.
            /// </summary>
            internal bool IsDistinctFromPrevious(Point a, int b) => b == 0 || RoadGeometry.GetDistance(a, Points[b - 1]) > 0.000001;
        }

        internal sealed class ColoredSymbol
        {
            public ErrorKind Kind;
            public Color FillColor;
            public Color ChartColor;
            public string ErrorTypeDescription;
        }

        private sealed class QueueValueContext
        {
            public DrawSettings Metric;
            public Dictionary<Tuple<long,long,long>, List<QueueCounterRecord>> ResultsByLink;

            /// <summary>
            /// Passes null as the first argument, so the value depends only on the record and
            /// Metric.
            /// </summary>
            internal double ComputeDistance(QueueCounterRecord a) => GetQueueValueByMetric(null, a, Metric);

            /// <summary>
            /// Looks up all records for the same node, from-link and to-link, and reduces them
            /// through FindValueOrAverage using each record's interval and value. A node and link
            /// pair with no list gives 0.0.
            /// </summary>
            internal double GetGroupAverage(QueueCounterRecord a) =>
                ResultsByLink.TryGetValue(Tuple.Create(a.NodeID, a.FromLink, a.ToLink), out var r)
                    ? FindValueOrAverage(r,
                        DelegateCache.EntryIntervalSelector ?? (DelegateCache.EntryIntervalSelector = DelegateCache.Callbacks.GetSimRun),
                        DelegateCache.EntryValueSelector ?? (DelegateCache.EntryValueSelector = DelegateCache.Callbacks.GetQueueLengthMax))
                    : 0.0;
        }

        internal struct HighlightParameters
        {
            public LinkModel Lane;
            public int StartIndex;
            public int Count;
            public Point StartPoint;
            public Point StartSidePoint;
            public Point EndPoint;
            public Point EndSidePoint;
        }
    }
}
