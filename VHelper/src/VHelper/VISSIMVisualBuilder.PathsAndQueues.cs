/*
 * Turns simulation results into WPF drawing visuals on the network map. Queue results per node are
 * filtered, reduced to one value per movement or group by a metric-specific selector, converted to
 * meters and drawn as queue bars. Turn-movement labels are shifted step by step until they stop
 * overlapping. Queue labels are searched for a free square spot in rings around their anchor. Path
 * highlights all go through GetPathHighlightItems, which turns a list of link and connector IDs
 * into index ranges and end points that CreatePathGeometry traces either as a centerline or as a
 * closed lane outline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RBush;
using Views;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Places one square queue label near segment.Position2 without touching the rectangles in
        /// placedRects or lastRect, then draws a leader line from the label to the anchor.
        /// placedRects is only read here; the caller sees the new spot only through lastRect.
        /// </summary>
        private void DrawQueueLabel(DrawingVisual parentVisual, LinkSettings owner, ConflictSegment segment, IList<Rect> placedRects, ref Rect lastRect)
        {
            // The font follows the map label size at 40%, clamped to 1.2..2.5. For example, size
            // 10 gives 4, clamped to 2.5, and size 2 gives 0.8, raised to 1.2.
            double fontSize = Math.Max(1.2, Math.Min(2.5, GetCurrentContext().NetworkObjectLabelFontSize * 0.4));
            // Severe conflicts get white text and all others black, drawn over the fill from
            // GetConflictBrush.
            FormattedText labelText = TextFormatting.CreateFormattedText(segment.Text, fontSize, segment.Connector == ConflictDisplayType.Severe ? Brushes.White : Brushes.Black, dipScale, TextAlignment.Left, null);
            // The box is square, sized to the longer text side plus 20% of the font size, so one
            // search pattern fits any label.
            double boxSize = Math.Max(labelText.Width, labelText.Height) + fontSize * 0.2;

            Vector direction = segment.Offset;
            // A zero offset cannot be normalized, so the label falls back to the +X direction.
            if (direction.Length > 0.0)
            {
                direction.Normalize();
            }
            else
            {
                direction = new Vector(1.0, 0.0);
            }
            Vector normal = new Vector(-direction.Y, direction.X);
            // Candidates are tried in this order: both perpendicular sides, then behind, ahead,
            // and the four diagonals. The first free one wins, so sideways spots are preferred.
            Vector[] candidates = new Vector[] { normal, -normal, -direction, direction, normal - direction, -normal - direction, normal + direction, -normal + direction };

            // Search rings of growing distance around the anchor for a free spot
            Rect placedRect = Rect.Empty;
            for (int ring = 1; ring <= 64 && placedRect.IsEmpty; ring++)
            {
                foreach (Vector candidate in candidates)
                {
                    Vector unit = candidate;
                    unit.Normalize();
                    // The distance from the anchor grows by half a box per ring. With boxSize 4,
                    // ring 1 gives 2 + 0.8 + 2 = 4.8 and ring 2 gives 6.8.
                    Point center = segment.Position2 + unit * (boxSize / 2.0 + 0.8 + ring * boxSize / 2.0);
                    Rect box = new Rect(center.X - boxSize / 2.0, center.Y - boxSize / 2.0, boxSize, boxSize);
                    Rect padded = box;
                    // Only the overlap test uses the 0.8 padding. The stored rectangle stays
                    // unpadded, so accepted labels can sit as close as 0.8 to each other.
                    padded.Inflate(0.8, 0.8);
                    bool overlaps = placedRects.Any(r => r.IntersectsWith(padded)) || (!lastRect.IsEmpty && lastRect.IntersectsWith(padded));
                    if (overlaps)
                    {
                        continue;
                    }
                    placedRect = box;
                    break;
                }
            }

            // This is reached only when all 8 × 64 spots collide. That needs at least one existing
            // rectangle, so the union is never empty. The label then goes just beyond the
            // top-right corner of everything placed.
            if (placedRect.IsEmpty)
            {
                Rect union = lastRect;
                foreach (Rect rect in placedRects)
                {
                    union.Union(rect);
                }
                placedRect = new Rect(union.Right + 1.6, union.Top - boxSize - 1.6, boxSize, boxSize);
            }

            Point labelCenter = new Point(placedRect.X + boxSize / 2.0, placedRect.Y + boxSize / 2.0);
            // Passing the spot back by ref lets the next call on the same chain avoid this label.
            lastRect = placedRect;

            DrawingVisual labelVisual = new DrawingVisual();
            // Storing the owner in the Tag lets the visual be traced back to its LinkSettings.
            labelVisual.SetValue(FrameworkElement.TagProperty, owner);
            using (DrawingContext dc = labelVisual.RenderOpen())
            {
                Pen linePen = new Pen(Brushes.Black, 0.1);
                dc.DrawLine(linePen, labelCenter, segment.Position2);
                dc.DrawRectangle(GetConflictBrush(segment.Connector), linePen, placedRect);
                dc.DrawText(labelText, new Point(labelCenter.X - labelText.Width / 2.0, labelCenter.Y - labelText.Height / 2.0));
            }
            // Freezing makes the drawing read-only, which lets WPF render it without change
            // tracking.
            labelVisual.Drawing.Freeze();
            parentVisual.Children.Add(labelVisual);
        }

        public void BuildVehicleAttributeDecisionDV()
        {
            // Draws a map layer for every vehicle attribute decision in the network, paired with
            // its chart data.
            this.BuildObjectLayer<VISSIMVehicleAttributeDecision>(Network.VehicleAttributeDecisions.Values, ChartData.VehicleAttributeDecisions);
        }


        public void BuildDSDDV()
        {
            // Same layer building as above, for desired speed decisions.
            this.BuildObjectLayer<LaneSpeedRecord>(Network.DesiredSpeedDecisions.Values, ChartData.DesiredSpeedDecisions);
        }







        /// <summary>
        /// Returns a per-record value function for the chosen metric. Only the Average metric needs
        /// the full result list.
        /// </summary>
        internal static Func<QueueCounterRecord, double> CreateQueueValueSelector(IEnumerable<QueueCounterRecord> nodeQueues, DrawSettings metric)
        {
            QueueValueContext context = new QueueValueContext();
            context.Metric = metric;
            bool flag = context.Metric != DrawSettings.Average;
            Func<QueueCounterRecord, double> result;
            if (flag)
            {
                // For any metric other than Average, the value comes from context.ComputeDistance
                // on the record alone.
                result = (QueueCounterRecord nq) => context.ComputeDistance(nq);
            }
            else
            {
                // Records are grouped once by (ToLink, FromLink, NodeID) so that each later
                // average is a dictionary lookup instead of a rescan. Null records are dropped,
                // and a null list gives an empty dictionary.
                context.ResultsByLink = (from nq in nodeQueues ?? Enumerable.Empty<QueueCounterRecord>()
                                         where nq != null
                                         group nq by Tuple.Create<long, long, long>(nq.ToLink, nq.FromLink, nq.NodeID)).ToDictionary((IGrouping<Tuple<long, long, long>, QueueCounterRecord> g) => g.Key, (IGrouping<Tuple<long, long, long>, QueueCounterRecord> g) => g.ToList<QueueCounterRecord>());
                result = (QueueCounterRecord nq) => context.GetGroupAverage(nq);
            }
            return result;
        }


        /// <summary>
        /// String form of GetQueueValueByMetric. The text is mapped to a DrawSettings value by
        /// DisplaySettings.ToQueueLengthStatistic.
        /// </summary>
        internal static double GetQueueValue(IEnumerable<QueueCounterRecord> source, QueueCounterRecord first, string useAverageQueue)
        {
            return VISSIMVisualBuilder.GetQueueValueByMetric(source, first, DisplaySettings.ToQueueLengthStatistic(useAverageQueue));
        }


        /// <summary>
        /// Maximum reads first.QueueLengthMax and Average combines several records. Any other
        /// metric reads first.QueueLength.
        /// </summary>
        internal static double GetQueueValueByMetric(IEnumerable<QueueCounterRecord> source, QueueCounterRecord first, DrawSettings useAverageQueue)
        {
            bool flag = useAverageQueue == DrawSettings.Maximum;
            double result;
            if (flag)
            {
                result = first.QueueLengthMax;
            }
            else
            {
                bool flag2 = useAverageQueue == DrawSettings.Average;
                if (flag2)
                {
                    // Keeps only records with the same evaluation interval, node, from link and to
                    // link as first. A null source counts as empty.
                    List<QueueCounterRecord> source2 = (from nqld in source ?? Enumerable.Empty<QueueCounterRecord>()
                                                        where string.Equals(nqld.SimRun, first.SimRun) && nqld.NodeID == first.NodeID && nqld.FromLink == first.FromLink && nqld.ToLink == first.ToLink
                                                        select nqld).ToList<QueueCounterRecord>();
                    // In Average mode the values taken from the matching records are their
                    // QueueLengthMax.
                    result = VISSIMVisualBuilder.FindValueOrAverage(source2, (QueueCounterRecord x) => x.SimRun, (QueueCounterRecord nq) => nq.QueueLengthMax);
                }
                else
                {
                    result = first.QueueLength;
                }
            }
            return result;
        }


        /// <summary>
        /// Returns the value of the first element that matches the key. If none matches, it returns
        /// the mean value of the elements with a numeric key, or 0.0 when there are none. With no
        /// match and numeric-key values 10, 20 and 30, the result is 20. source must not be null.
        /// </summary>
        internal static double FindValueOrAverage<T>(IList<T> source, Func<T, string> keySelector, Func<T, double> value) where T : class
        {
            KeySelectorMatcher<T> matcher = new KeySelectorMatcher<T>();
            matcher.KeySelector = keySelector;
            T t = source.FirstOrDefault((T x) => matcher.MatchesKey(x));
            bool flag = t != null;
            double result;
            if (flag)
            {
                result = value(t);
            }
            else
            {
                List<double> list = source.Where((T x) => matcher.IsNumericKey(x)).Select(value).ToList<double>();
                result = ((list.Count > 0) ? list.Average() : 0.0);
            }
            return result;
        }





        /// <summary>
        /// Highlights a path of link and connector IDs from startDistance on the first element to
        /// endDistance on the last one. Each element is drawn as its own highlight with the given
        /// pen, opacity and optional underlay.
        /// </summary>
        public void BuildPathDV(List<long> path_LCIDs, double startDistance, double endDistance, System.Windows.Media.Pen drawingPen, double opacity = 0.8, Pen underlayPen = null)
        {
            foreach (HighlightParameters linkConnectorPathInfo in VISSIMVisualBuilder.GetPathHighlightItems(this.Network, path_LCIDs, startDistance, endDistance, GetCurrentContext()))
            {
                this.BuildLC_HighlightDV(linkConnectorPathInfo.Lane, linkConnectorPathInfo.StartIndex, linkConnectorPathInfo.Count, linkConnectorPathInfo.StartPoint, linkConnectorPathInfo.StartSidePoint, linkConnectorPathInfo.EndPoint, linkConnectorPathInfo.EndSidePoint, drawingPen, opacity, underlayPen);
            }
        }


        /// <summary>
        /// Converts a path of IDs into one HighlightParameters per known link or connector. IDs
        /// that are neither are skipped silently. A null network or list gives an empty list.
        /// </summary>
        internal static List<HighlightParameters> GetPathHighlightItems(VISSIMNetwork network, IList<long> lcIDs, double startDistance, double endDistance, DisplaySettings mapQuality)
        {
            bool flag = network == null || lcIDs == null;
            List<HighlightParameters> result;
            List<HighlightParameters> list = new List<HighlightParameters>();
            if (flag)
            {
                result = list;
            }
            else
            {
                // Falls back to the global settings instance when no settings are passed. In
                // CenterLine mode the lane outlines are not needed, so they are not built.
                bool primaryLineDrawing = (mapQuality ?? DisplaySettings.GetSettingsInstance(null)).LinkDisplay == LaneCategory.CenterLine;
                for (int i = 0; i < lcIDs.Count; i++)
                {
                    long lcID = lcIDs[i];
                    bool flag2 = network.IsLink(lcID);
                    if (flag2)
                    {
                        LinkModel link = network.Links[lcID];
                        bool flag3 = !primaryLineDrawing;
                        if (flag3)
                        {
                            // The outline must be built before the start and end points are
                            // computed, because outline mode later traces its edge points.
                            link.BuildOutlinePoints(false, false);
                        }
                        int startDistIndex = 0;
                        int endDistIndex = 0;

                        // Neighbours are passed as 0 at both ends of the path. Only the first
                        // element is flagged as the path start and only the last as the path end.
                        long prevID = i > 0 ? lcIDs[i - 1] : 0L;
                        long nextID = i < lcIDs.Count - 1 ? lcIDs[i + 1] : 0L;

                        // Index 0 of the returned pair is the point on the line, and index 1 is
                        // the side point used to close an outline.
                        var startPts = network.GetLC_Path_StartPoints(i == 0, link, startDistance, ref startDistIndex, prevID);
                        var endPts = network.GetLC_Path_EndPoints(i == lcIDs.Count - 1, link, endDistance, ref endDistIndex, nextID);

                        // Count holds the end index, not a number of points. CreatePathGeometry
                        // uses it as an inclusive upper bound.
                        list.Add(new HighlightParameters
                        {
                            Lane = link,
                            StartIndex = startDistIndex,
                            Count = endDistIndex,
                            StartPoint = startPts[0],
                            StartSidePoint = startPts[1],
                            EndPoint = endPts[0],
                            EndSidePoint = endPts[1]
                        });
                    }
                    else
                    {
                        bool flag4 = network.IsConnector(lcID);
                        if (flag4)
                        {
                            LinkModel vc = network.Connectors[lcID];
                            bool flag5 = !primaryLineDrawing;
                            if (flag5)
                            {
                                // Connector outlines are built with flags that depend on the
                                // network's XML format.
                                vc.BuildOutlinePoints(!network.IsNewXMLFormat, true);
                            }
                            bool flag6 = vc != null;
                            if (flag6)
                            {
                                int startDistIndex2 = 0;
                                // A connector starts at its full polyline range, from 0 to the
                                // last index, before the start and end helpers adjust it. No
                                // neighbour IDs are passed for connectors.
                                int endDistIndex2 = vc.GetPolyline().Count - 1;
                                var startPts2 = network.GetLC_Path_StartPoints(i == 0, vc, startDistance, ref startDistIndex2, 0L);
                                var endPts2 = network.GetLC_Path_EndPoints(i == lcIDs.Count - 1, vc, endDistance, ref endDistIndex2, 0L);
                                list.Add(new HighlightParameters
                                {
                                    Lane = vc,
                                    StartIndex = startDistIndex2,
                                    Count = endDistIndex2,
                                    StartPoint = startPts2[0],
                                    StartSidePoint = startPts2[1],
                                    EndPoint = endPts2[0],
                                    EndSidePoint = endPts2[1]
                                });
                            }
                        }
                    }
                }
                result = list;
            }
            return result;
        }




        /// <summary>
        /// Traces one highlight piece. Centerline mode gives an open, unfilled polyline from
        /// StartPoint through polyline points StartIndex+1..Count to EndPoint.
        /// </summary>
        internal static StreamGeometry CreatePathGeometry(HighlightParameters linkConnectorInfo, bool primaryLineDrawing)
        {
            LinkModel linkConnector = linkConnectorInfo.Lane;
            StreamGeometry vl = new StreamGeometry();
            using (StreamGeometryContext ctx = vl.Open())
            {
                bool flag = primaryLineDrawing;
                if (flag)
                {
                    ctx.BeginFigure(linkConnectorInfo.StartPoint, false, false);
                    for (int i = linkConnectorInfo.StartIndex + 1; i <= linkConnectorInfo.Count; i++)
                    {
                        ctx.LineTo(linkConnector.GetPointByIndex(i), true, true);
                    }
                    ctx.LineTo(linkConnectorInfo.EndPoint, true, true);
                }
                else
                {
                    // Outline mode gives a closed, filled polygon. It runs forward along the inner
                    // outline, crosses over at the end, and returns backward along the right edge.
                    // With StartIndex 2 and Count 5, it visits inner points 3, 4 and 5, then
                    // EndPoint and EndSidePoint, then right-edge points 5, 4 and 3, then
                    // StartSidePoint.
                    ctx.BeginFigure(linkConnectorInfo.StartPoint, true, true);
                    for (int j = linkConnectorInfo.StartIndex + 1; j <= linkConnectorInfo.Count; j++)
                    {
                        ctx.LineTo(linkConnector.GetInnerOutline()[j], true, true);
                    }
                    ctx.LineTo(linkConnectorInfo.EndPoint, true, true);
                    ctx.LineTo(linkConnectorInfo.EndSidePoint, true, true);
                    for (int k = linkConnectorInfo.Count; k >= linkConnectorInfo.StartIndex + 1; k--)
                    {
                        ctx.LineTo(linkConnector.GetRightEdgePoints()[k], true, true);
                    }
                    ctx.LineTo(linkConnectorInfo.StartSidePoint, true, true);
                }
            }
            // Frozen so the geometry can be shared and rendered without change tracking.
            vl.Freeze();
            return vl;
        }



        // Keeps only the links and connectors known to the network and returns the length of the last one
        private List<long> FilterPathLinks(List<long> theShortestPathLinkInfo, out double endPoint)
        {
            // The out value must be set on every path, so it starts at 10.0. That value is what
            // callers get when null is returned.
            endPoint = 10.0;
            bool flag = theShortestPathLinkInfo == null;
            List<long> result;
            if (flag)
            {
                result = null;
            }
            else
            {
                List<long> list = theShortestPathLinkInfo.Where(new Func<long, bool>(this.ContainsLinkConnector)).ToList<long>();
                bool flag2 = list.Count == 0;
                if (flag2)
                {
                    result = null;
                }
                else
                {
                    // The last kept element's full length is used, so the highlight covers it to
                    // its end.
                    endPoint = this.Network.GetRoad(list[list.Count - 1]).Length;
                    result = list;
                }
            }
            return result;
        }






        /// <summary>
        /// Highlights a selected corridor. IDs not found by ContainsLinkConnectorKey are dropped,
        /// and nothing is drawn if none remain.
        /// </summary>
        public void BuildSelectedCorridorPathDV(List<long> path)
        {
            bool flag = path == null || path.Count == 0;
            if (!flag)
            {
                List<long> list = path.Where(new Func<long, bool>(this.ContainsLinkConnectorKey)).ToList<long>();
                bool flag2 = list.Count == 0;
                if (!flag2)
                {
                    // If the last kept ID is not in LinkConnectorsDict, the end position stays at
                    // 10.0 instead of the element's length.
                    double num = 10.0;
                    long lastValidLinkOrConnectorID = list[list.Count - 1];
                    bool flag3 = this.Network.LinkConnectorsDict.ContainsKey(lastValidLinkOrConnectorID);
                    if (flag3)
                    {
                        num = this.Network.GetRoad(lastValidLinkOrConnectorID).Length;
                    }
                    // The corridor line is 3 wider than the base line width but never thinner than
                    // 7. Base 2 gives 7, and base 5 gives 8.
                    Pen drawingPen = NetworkPalette.GetCachedPen(GetCurrentContext().SelectedCorridorPathColor, Math.Max(GetCurrentContext().BaseDrawingLineWidth + 3.0, 7.0));
                    this.BuildPathDV(list, 0.0, num, drawingPen, 0.9, null);
                }
            }
        }





        /// <summary>
        /// Highlights each selected transit line and its active stops.
        /// </summary>
        public void BuildBusLineHighlightDV()
        {
            foreach (long num in Network.HighlightBusLineIDs)
            {
                bool flag = Network.BusLineDictionary.ContainsKey(num);
                if (flag)
                {
                    VehicleRoute busLine = Network.BusLineDictionary[num];
                    bool flag2 = busLine != null;
                    if (flag2)
                    {
                        // The full path is the start link, then the component links and
                        // connectors, then the end link. It is drawn from 0 to the line's
                        // EndDistance on the last element.
                        List<long> list = new List<long>(busLine.ComponentLinkConnector);
                        list.Insert(0, busLine.StartLinkID);
                        list.Add(busLine.EndLinkID);
                        this.BuildPathDV(list, 0.0, busLine.EndDistance, GetRenderPens().GetTransitLinePathPen(), 0.8, GetRenderPens().GetHighlightPen());
                        // Stops missing from the bus stop dictionary are skipped.
                        foreach (long num2 in busLine.ActiveStops)
                        {
                            bool flag3 = Network.BusStopDictionary.ContainsKey(num2);
                            if (flag3)
                            {
                                LaneRecord busStop = Network.BusStopDictionary[num2];
                                this.BuildActiveBusStopDV(busStop);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Highlights each selected assignment path. The try sits inside the loop, so a bad path
        /// only logs a warning and the others are still drawn.
        /// </summary>
        public void BuildDTAHighlightPathDV()
        {
            foreach (long num in Network.HighlightDTAPathIDs)
            {
                bool flag = Network.DTAPathDict.ContainsKey(num);
                if (flag)
                {
                    Route route = Network.DTAPathDict[num];
                    bool flag2 = route != null;
                    if (flag2)
                    {
                        try
                        {
                            // Link sequence IDs are stored as strings. A non-numeric one throws
                            // and is caught below.
                            List<long> path_LCIDs = route.LinkSequenceID.ConvertAll((string x) => Convert.ToInt64(x));
                            double num2 = 0.0;
                            double endDistance = 0.1;
                            // The path starts at the origin parking lot's position when that lot
                            // is known, else at 0. It ends at the destination lot's position, else
                            // at 0.1.
                            bool flag3 = Network.ParkingLots.ContainsKey(route.FromPNR);
                            if (flag3)
                            {
                                num2 = Network.ParkingLots[route.FromPNR].Position;
                            }
                            bool flag4 = Network.ParkingLots.ContainsKey(route.ToPNR);
                            if (flag4)
                            {
                                endDistance = Network.ParkingLots[route.ToPNR].Position;
                            }
                            this.BuildPathDV(path_LCIDs, num2, endDistance, GetRenderPens().GetDtaPathPen(), 0.8, GetRenderPens().GetHighlightPen());
                        }
                        catch (Exception ex)
                        {
                            AppUtilities.Log.Warn(ex, "Error while building DTA path dv. Path ID: " + num.ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The two paths are filtered and drawn independently, each with its own pen. Either may be
        /// missing without affecting the other, and the length variable is reused.
        /// </summary>
        public void BuildReplacePathDV(List<long> replacedPath, List<long> replacementPath)
        {
            double num;
            replacedPath = this.FilterPathLinks(replacedPath, out num);
            bool flag = replacedPath != null;
            if (flag)
            {
                this.BuildPathDV(replacedPath, 0.0, num, GetRenderPens().GetExtraColorPenA(), 0.8, null);
            }
            replacementPath = this.FilterPathLinks(replacementPath, out num);
            bool flag2 = replacementPath != null;
            if (flag2)
            {
                this.BuildPathDV(replacementPath, 0.0, num, GetRenderPens().GetExtraColorPenB(), 0.8, null);
            }
        }

        /// <summary>
        /// Draws the filtered path from position 0 to the end of its last element, with a wide
        /// underlay pen from NetworkPalette.
        /// </summary>
        public void BuildShortestPathDV(List<long> shortestPath)
        {
            double num;
            shortestPath = this.FilterPathLinks(shortestPath, out num);
            bool flag = shortestPath != null;
            if (flag)
            {
                this.BuildPathDV(shortestPath, 0.0, num, GetRenderPens().GetShortestPathPen(), 0.8, NetworkPalette.SlatePenWide);
            }
        }

        /// <summary>
        /// Highlights each selected travel-time measurement along the shortest path from its start
        /// link to its end link, between its start and end positions.
        /// </summary>
        public void BuildTTHighlightPathDV()
        {
            try
            {
                foreach (string text in Network.HighlightTravelTimePathIDs)
                {
                    // The try block wraps the whole loop. An ID that fails to convert therefore
                    // ends the loop, logs the error, and leaves the remaining IDs undrawn.
                    long num = Convert.ToInt64(text);
                    TravelTimeMeasurement travelTimeMeasurement = null;
                    bool flag = Network.TravelTimeMeasurements.ContainsKey(num);
                    if (flag)
                    {
                        travelTimeMeasurement = Network.TravelTimeMeasurements[num];
                    }
                    bool flag2 = travelTimeMeasurement != null;
                    if (flag2)
                    {
                        List<long> shortestPath = Network.FindShortestPathBetweenElements(travelTimeMeasurement.StartLinkID, new List<int>(), new List<int>(), travelTimeMeasurement.EndLinkID, true, string.Empty, null).Path;
                        BuildPathDV(shortestPath, travelTimeMeasurement.StartLinkPos, travelTimeMeasurement.EndLinkPos, GetRenderPens().GetTravelTimePathPen(), 0.7, GetRenderPens().GetHighlightPen());
                    }
                }
            }
            catch (Exception ex)
            {
                LogBroker.PublishError(this, "BuildTTHighlightPathDV", ex);
            }
        }

        /// <summary>
        /// Draws a whole path into one DrawingContext, reading display mode and pen thickness from
        /// the global settings. In CenterLine mode each piece is stroked twice: first the optional
        /// drawingPen as an underlay, then a round-capped pen in centerlineColor. Otherwise the
        /// pieces are merged and filled.
        /// </summary>
        internal static void DrawPathGeometry(DrawingContext dc, VISSIMNetwork network, IList<long> lcIDs, double startDistance, double endDistance, Brush centerlineColor, Pen drawingPen)
        {
            DisplaySettings settings = DisplaySettings.GetSettingsInstance(null);
            bool primaryLineDrawing = settings.LinkDisplay == LaneCategory.CenterLine;
            Pen primaryPen = null;
            Pen overlayPen = null;
            bool flag = primaryLineDrawing;
            if (flag)
            {
                primaryPen = new Pen(centerlineColor, settings.GetLegendBuilder().GetStaticRoutePen().Thickness)
                { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
                primaryPen.Freeze();
            }
            else
            {
                bool flag2 = drawingPen != null;
                if (flag2)
                {
                    // The outline stroke is derived from drawingPen. With no drawingPen the merged
                    // outline is filled without a stroke.
                    overlayPen = VISSIMVisualBuilder.CreateThinPen(drawingPen);
                }
            }
            Geometry combinedGeometry = null;
            foreach (HighlightParameters linkConnectorPathInfo in VISSIMVisualBuilder.GetPathHighlightItems(network, lcIDs, startDistance, endDistance, settings))
            {
                StreamGeometry streamGeometry = VISSIMVisualBuilder.CreatePathGeometry(linkConnectorPathInfo, primaryLineDrawing);
                bool flag3 = primaryLineDrawing;
                bool flag4 = flag3;
                if (flag4)
                {
                    bool flag5 = drawingPen != null;
                    if (flag5)
                    {
                        dc.DrawGeometry(null, drawingPen, streamGeometry);
                    }
                    dc.DrawGeometry(null, primaryPen, streamGeometry);
                }
                else
                {
                    Geometry geometry = combinedGeometry;
                    Geometry geometry2;
                    if (geometry != null)
                    {
                        // Pieces are unioned into one geometry, so overlaps at link-connector
                        // joints are filled once as a single shape.
                        geometry2 = Geometry.Combine(geometry, streamGeometry, GeometryCombineMode.Union, null);
                    }
                    else
                    {
                        geometry2 = streamGeometry;
                    }
                    geometry = geometry2;
                    combinedGeometry = geometry;
                }
            }
            bool flag6 = combinedGeometry != null;
            if (flag6)
            {
                dc.DrawGeometry(centerlineColor, overlayPen, combinedGeometry);
            }
        }

        /// <summary>
        /// Stand-in: the node queue zones wait in VISSIMVisualBuilder.NodeQueues.Aside.cs (they read node
        /// turn results through obfuscated members); until they build, no node queue is drawn.
        /// </summary>
        public void BuildNode_QueueDVInMap() => this.BuildNodeQueueZones();

        partial void BuildNodeQueueZones();

        /// <summary>
        /// Stand-in: the node result labels wait in VISSIMVisualBuilder.NodeQueues.Aside.cs for the same
        /// reason; until they build, no node result is drawn on the map.
        /// </summary>
        public void BuildNodesTurnVisualsInMap(DrawingVisual mainVisual) => this.BuildNodeTurnVisuals(mainVisual);

        partial void BuildNodeTurnVisuals(DrawingVisual mainVisual);
    }
}
