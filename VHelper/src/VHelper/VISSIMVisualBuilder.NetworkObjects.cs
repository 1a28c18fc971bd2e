/*
 * Builds WPF DrawingVisual overlays for the network held in Network. Each Build*DV method walks
 * one collection of network objects and resolves the link each object sits on. It then passes the
 * object either to BuildNetworkObjectLineDV, which draws a stroke across the link and adds it to
 * MainVisual, or to the polygon builders. Label helpers take their text and visibility from the
 * current context's legend settings, size the font to fit across a lane, and turn the label to the
 * link's direction through AttachVisual. Conflict areas are split into per-lane spans by
 * RoadGeometry.GetLaneSpanBounds and coloured by a status parsed from the area's Status string,
 * while the DCP lookup _measurements is filled on first use and then reused.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Black is picked only for exactly white; every other colour, however light, gets white.
        /// </summary>
        internal static Brush ContrastingBrush(SolidColorBrush brush)
        {
            return brush.Color == Colors.White ? Brushes.Black : Brushes.White;
        }

        /// <summary>
        /// Draws a rounded rectangle in the text colour that contrasts with brush, at alpha 235,
        /// then adds content as a child so it renders on top of it. The container is returned, so
        /// callers must attach the returned visual rather than content.
        /// </summary>
        private static DrawingVisual WrapInRoundedBackground(DrawingVisual content, SolidColorBrush brush, Rect bounds, double radius)
        {
            Color textColor = Views.NetworkPalette.GetContrastingTextColor(brush.Color);
            Brush background = Views.NetworkPalette.GetCachedBrush(Color.FromArgb(235, textColor.R, textColor.G, textColor.B), 0.5);
            var container = new DrawingVisual();

            using (DrawingContext context = container.RenderOpen())
            {
                context.DrawRoundedRectangle(background, null, bounds, radius, radius);
            }

            container.Children.Add(content);
            return container;
        }

        /// <summary>
        /// Turns the child about position along direction through DrawingHelper.RotateVisual before
        /// adding it, so the label follows the link rather than the screen axes.
        /// </summary>
        internal static void AttachVisual(DrawingVisual parent, DrawingVisual child, Point position, Vector direction)
        {
            DrawingHelper.RotateVisual(child, position, direction);
            parent.Children.Add(child);
        }

        /// <summary>
        /// Measures at font size 1 and scales, since text height grows linearly with font size: 70%
        /// of the lane width divided by the unit height plus padding on both sides. For example,
        /// lane width 3.5, unit height 1.2 and padding 0.08 give 2.45 / 1.36 ≈ 1.8.
        /// </summary>
        private double MeasureLabelFontSize(string text, Brush brush, TextAlignment alignment, double laneWidth, double padding)
        {
            Tuple<double, double> size = this.MeasureText(text, 1, brush, alignment);
            return laneWidth * 0.7 / (size.Item2 + padding * 2);
        }

        /// <summary>
        /// Draws nothing when GetDcpLabelText yields empty text, which happens when both label
        /// options are off or no result applies, or when the point has no link.
        /// </summary>
        internal void BuildDcpLabel(LegendItem legend, DrawingVisual parent, LanePosition dcp, Point position, LinkModel link)
        {
            string text = this.GetDcpLabelText(dcp);

            bool hidden = string.IsNullOrEmpty(text) || link == null;

            if (hidden)
            {
                return;
            }

            this.DrawLaneLabel(parent, text, legend.Key, legend.GetLineColor(), GetCurrentContext().GetLegendSettings(legend).LabelColor, position, link, dcp.PositionDistance, dcp.LaneID, false);
        }

        /// <summary>
        /// Only the first entry of SpeedDistributionDict is shown. On an empty dictionary the
        /// default pair gives ID 0, which is drawn only if a distribution with that ID exists.
        /// </summary>
        internal void BuildSpeedDistributionLabel(LegendItem legend, DrawingVisual parent, LaneSpeedRecord record, Point position, LinkModel link)
        {
            bool hidden = !GetCurrentContext().GetLegendSettings(legend).IsLabelVisible() || record == null;

            if (hidden)
            {
                return;
            }

            var text = this.GetSpeedDistributionText(record.SpeedDistributionDict.FirstOrDefault().Value);
            if (text != null)
            {
                // Speed labels are the only lane labels here that get a rounded background (last
                // argument true).
                this.DrawLaneLabel(parent, text, legend.Key, legend.GetLineColor(), GetCurrentContext().GetLegendSettings(legend).LabelColor, position, link, record.Distance, record.LaneID, true);
            }
        }

        /// <summary>
        /// Returns null, not empty, for an unknown ID or a profile with no samples, so the caller
        /// skips the label. Equal min and max show one number such as "50"; otherwise a range such
        /// as "30 - 50", formatted with the invariant culture so decimals always use a dot.
        /// </summary>
        private string GetSpeedDistributionText(int speedDistributionId)
        {
            bool missing = !Network.SpeedDistributions.TryGetValue(speedDistributionId, out var profile) || profile.GetSamples().Count == 0;
            string text;

            if (missing)
            {
                text = null;
            }
            else
            {
                text = profile.GetMinSpeed() == profile.GetMaxSpeed()
                    ? string.Format(CultureInfo.InvariantCulture, "{0}", profile.GetMinSpeed())
                    : string.Format(CultureInfo.InvariantCulture, "{0} - {1}", profile.GetMinSpeed(), profile.GetMaxSpeed());
            }

            return text;
        }

        internal void BuildSignalHeadLabel(LegendItem legend, DrawingVisual parent, VISSIMSignalHead signalHead, Point position, LinkModel link)
        {
            bool hidden = !GetCurrentContext().GetLegendSettings(legend).IsLabelVisible() || signalHead == null;

            if (hidden)
            {
                return;
            }

            // Splits the space-separated group list, dropping runs of spaces, and rejoins it with
            // commas, so " 3  5" becomes "3, 5". A null or blank group falls back to the head's
            // ID.
            var text = string.Join(", ", (signalHead.SignalGroup ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
            if (string.IsNullOrEmpty(text))
            {
                text = signalHead.ID.ToString();
            }

            this.DrawLaneLabel(parent, text, legend.Key, legend.GetLineColor(), GetCurrentContext().GetLegendSettings(legend).LabelColor, position, link, signalHead.Distance, signalHead.LaneID, false);
        }

        /// <summary>
        /// Places a right-aligned label that ends just before position, sized to one lane's width.
        /// It is skipped when there is no text, no link, or the width or font size is not positive.
        /// </summary>
        internal void DrawLaneLabel(DrawingVisual parent, string text, string key, Color color, Color labelColor, Point position, LinkModel link, double distance, int lane, bool withBackground)
        {
            if (string.IsNullOrEmpty(text) || link == null)
            {
                return;
            }

            // lane is 1-based. Lane 0, or an index past the width list, falls back to the link's
            // average lane width, or to the whole width when the link reports no lanes; for
            // example, a link 7.0 wide with 2 lanes and lane 5 gives 3.5.
            int laneIndex = lane - 1;
            double laneWidth = laneIndex >= 0 && laneIndex < link.GetLanewidths().Count
                ? link.GetLanewidths()[laneIndex]
                : link.NumofLanes > 0 ? link.GetTotalLaneWidth() / link.NumofLanes : link.GetTotalLaneWidth();
            if (laneWidth <= 0)
            {
                return;
            }

            SolidColorBrush brush = this.ResolveLabelBrush(key, color, labelColor, withBackground);
            double fontSize = this.MeasureLabelFontSize(text, brush, TextAlignment.Right, laneWidth, 0.08);
            if (fontSize <= 0)
            {
                return;
            }

            // Re-measured at the final size so placement uses the real width and height.
            Tuple<double, double> size = this.MeasureText(text, fontSize, brush, TextAlignment.Right);
            double margin = laneWidth * 0.08;
            // With right alignment the origin is the text's right edge. It sits one margin (8% of
            // the lane width) behind position and is raised by half the text height, so the text
            // is centred vertically on the marker.
            var origin = new Point(position.X - margin, position.Y - size.Item2 / 2);
            DrawingVisual label = DrawingHelper.CreateFormattedText(text, origin, CreateTextFormat(fontSize, brush, TextAlignment.Right, Math.Max(fontSize * 0.08, 0.02)));

            if (withBackground)
            {
                // Padding is the smaller of half the margin and 12% of the font size, and it also
                // serves as the corner radius.
                double padding = Math.Min(margin * 0.5, fontSize * 0.12);
                // The rectangle starts one text width left of origin because right-aligned text
                // extends leftwards from it.
                var backgroundBounds = new Rect(origin.X - size.Item1 - padding, origin.Y - padding, size.Item1 + padding * 2, size.Item2 + padding * 2);
                label = WrapInRoundedBackground(label, brush, backgroundBounds, padding);
            }

            // The label is turned about position, not origin, so text and background turn together
            // with the link direction at distance.
            AttachVisual(parent, label, position, link.GetVectorAtDistance(distance));
        }

        /// <summary>
        /// Gives the ID alone when only ID labels are on, or the ID plus one measured value when
        /// result labels are on. Returns empty for a null point or when both label options are off.
        /// </summary>
        private string GetDcpLabelText(LanePosition dcp)
        {
            if (dcp == null || !GetCurrentContext().GetShowDataCollectionPointLabels() && !GetCurrentContext().ShowDataCollectionResultLabelsOnMap)
            {
                return string.Empty;
            }

            string label = dcp.ID.ToString();
            if (!GetCurrentContext().ShowDataCollectionResultLabelsOnMap)
            {
                return label;
            }

            // _measurements maps the first DCP ID of each measurement to that measurement, and measurements
            // with an empty ID list are skipped. When two measurements share a first ID, the first
            // one enumerated wins. This method builds the map only when it is null and never
            // rebuilds it.
            if (_measurements == null)
            {
                _measurements = new Dictionary<long, DataCollectionMeasurement>();
                foreach (DataCollectionMeasurement measurement in Network.DCMsDictionary.Values)
                {
                    if (CollectionHelpers.HasItems(measurement.DCPIDsList) && !_measurements.ContainsKey(measurement.DCPIDsList[0]))
                    {
                        _measurements.Add(measurement.DCPIDsList[0], measurement);
                    }
                }
            }

            _measurements.TryGetValue(dcp.ID, out DataCollectionMeasurement match);
            if (match == null)
            {
                // With result labels on but no matching measurement, the bare ID still shows, but
                // only if ID labels are also enabled.
                return GetCurrentContext().GetShowDataCollectionPointLabels() ? label : string.Empty;
            }

            // Only the value for the interval keyed by _vHelperFile.DataCollectionStartTime is shown.
            int startTime = _vHelperFile.DataCollectionStartTime;
            if (GetCurrentContext().GetDataCollectionResultAggregation() == TimeAggregation.Average)
            {
                // When that key is missing or its average is NaN, the label ends after the
                // appended lookup text, with no number.
                var values = match.GetSpeed();
                label = label + RuntimeGuard.Lookup(1924173432)
                    + (values.ContainsKey(startTime) && !float.IsNaN(values[startTime]) ? values[startTime].ToString(RuntimeGuard.Lookup(1924566194)) : string.Empty);
            }
            else
            {
                // Count mode appends the count for the same interval; when that interval has no
                // entry, nothing follows the appended text.
                var counts = match.GetVehicle();
                label = label + RuntimeGuard.Lookup(1924173417)
                    + (counts.ContainsKey(startTime) ? counts[startTime].ToString(RuntimeGuard.Lookup(1924554142)) : string.Empty);
            }

            return label;
        }

        /// <summary>
        /// Centres a label beside a point on the link: along the link's direction when placeAhead
        /// is set, otherwise behind it. The label switches sides only when its preferred side lacks
        /// room and the other side has it.
        /// </summary>
        internal void DrawConflictLabel(DrawingVisual parent, string text, string key, Color color, Color labelColor, Point position, LinkModel link, double distance, bool placeAhead)
        {
            if (string.IsNullOrEmpty(text) || link == null)
            {
                return;
            }

            // Always uses the average lane width, because this label is not tied to one lane.
            double laneWidth = GetLaneWidth(link);
            if (laneWidth <= 0)
            {
                return;
            }

            SolidColorBrush brush = this.ResolveLabelBrush(key, color, labelColor, false);
            double fontSize = this.MeasureLabelFontSize(text, brush, TextAlignment.Center, laneWidth, 0.08);
            if (fontSize <= 0)
            {
                return;
            }

            Tuple<double, double> size = this.MeasureText(text, fontSize, brush, TextAlignment.Center);
            double margin = laneWidth * 0.08;
            // required is the length the label needs along the link: the margin plus the text
            // width.
            double required = margin + size.Item1;
            // Room on each side is measured from distance to each end of the link, clamped at
            // zero. For example, with Length 20, distance 18, text width 5 and margin 0.3, the
            // room ahead is 2 < 5.3 and the room behind is 18, so a label asked to go ahead is
            // placed behind. When neither side fits, the requested side is kept.
            double spaceBefore = Math.Max(distance, 0);
            double spaceAfter = Math.Max(link.Length - distance, 0);

            bool ahead = placeAhead;
            if (ahead && spaceAfter < required && spaceBefore >= required)
            {
                ahead = false;
            }
            else if (!ahead && spaceBefore < required && spaceAfter >= required)
            {
                ahead = true;
            }

            Vector direction = link.GetVectorAtDistance(distance);
            // A near-zero vector cannot be normalised, so the x axis is used in its place.
            if (direction.LengthSquared < 1e-6)
            {
                direction = new Vector(1, 0);
            }

            direction.Normalize();
            // The centre is set half the text width beyond the margin, so the near edge sits
            // exactly one margin from position; a negative offset puts the label behind it.
            double offset = margin + size.Item1 / 2;
            if (!ahead)
            {
                offset *= -1;
            }

            Point center = position + direction * offset;
            DrawingVisual label = DrawingHelper.CreateFormattedText(text, center, CreateTextFormat(fontSize, brush, TextAlignment.Center, Math.Max(fontSize * 0.08, 0.02)));
            AttachVisual(parent, label, center, direction);
        }

        /// <summary>
        /// Returns null when the link is missing or LCLevelVisible rejects its level, and callers
        /// treat null as "do not draw".
        /// </summary>
        private LinkModel GetVisibleRoad(long linkId)
        {
            LinkModel road = Network.GetRoad(linkId);
            return road != null && Network.LCLevelVisible(road.ID, road.Level) ? road : null;
        }

        /// <summary>
        /// Runs the action for each item whose link is drawn; items on a missing or hidden link
        /// are skipped.
        /// </summary>
        private void ForEachLinkObject<T>(IEnumerable<T> items, Action<LinkModel, T> action) where T : ILinkPosition
        {
            foreach (T item in items)
            {
                LinkModel road = GetVisibleRoad(item.LinkID);
                if (road != null)
                {
                    action(road, item);
                }
            }
        }

        /// <summary>
        /// Each item gets a line at its Position across the full link width, because no lane is
        /// passed to BuildNetworkObjectLineDV.
        /// </summary>
        private void BuildObjectLayer<T>(IEnumerable<T> items, ChartData type) where T : ILinkPosition
        {
            this.ForEachLinkObject<T>(items, delegate (LinkModel link, T item)
            {
                this.BuildNetworkObjectLineDV(link, item.Position, item, type);
            });
        }

        /// <summary>
        /// Each item becomes a polygon from its Position to Position + Length on its LaneID.
        /// </summary>
        private void BuildMarkerLayer<T>(IEnumerable<T> items, ChartData type) where T : ILaneReference, AlternateScalarSource
        {
            this.ForEachLinkObject(items, delegate (LinkModel link, T item)
            {
                this.BuildNetworkObjectPolygonDVLink(link, item, item.Position, item.Position + item.Length, item.LaneID, type);
            });
        }

        public void BuildQueueCounter_DV()
        {
            this.BuildObjectLayer(Network.QueueCounters.Values, ChartData.QueueCounter);
        }

        public void BuildTTM_MarkerDV()
        {
            // Each measurement gets a start marker and an end marker, each only if its own link is
            // visible. An exception ends the loop and is published to LogBroker, and markers
            // already added stay in place.
            try
            {
                foreach (TravelTimeMeasurement measurement in Network.TravelTimeMeasurements.Values)
                {
                    LinkModel startLink = this.GetVisibleRoad(measurement.StartLinkID);
                    if (startLink != null)
                    {
                        this.BuildNetworkObjectLineDV(startLink, measurement.StartLinkPos, measurement, ChartData.TravelTimeStart);
                    }

                    LinkModel endLink = this.GetVisibleRoad(measurement.EndLinkID);
                    if (endLink != null)
                    {
                        this.BuildNetworkObjectLineDV(endLink, measurement.EndLinkPos, measurement, ChartData.TravelTimeEnd);
                    }
                }
            }
            catch (Exception e)
            {
                LogBroker.Publish(this, e.Message, true);
            }
        }

        public void BuildInputDV()
        {
            try
            {
                // Keys are input Key.Number values, so each number is drawn at most once, at
                // distance 0 of its link. A number is recorded only once its link is visible, so a
                // later input with the same number can still draw if the earlier one's link was
                // hidden.
                var inputRoadIDs = new Dictionary<long, bool>();

                foreach (VehicleInput input in Network.VehicleInputs.Values)
                {
                    var key = input.Key.Number;

                    if (inputRoadIDs.ContainsKey(key))
                    {
                        continue;
                    }

                    var link = this.GetVisibleRoad(input.LinkID);
                    if (link != null)
                    {
                        inputRoadIDs.Add(key, true);
                        BuildNetworkObjectLineDV(link, 0, input, ChartData.VehicleInput);
                    }
                }
            }
            catch (Exception e)
            {
                LogBroker.Publish(this, e.Message, true);
            }
        }

        /// <summary>
        /// Draws a straight stroke across the link at distance position, or across one lane when
        /// lane is positive (1-based). The stroke is styled by the VisualStyles entry for type and
        /// added to MainVisual. A lane above NumofLanes draws nothing.
        /// </summary>
        public void BuildNetworkObjectLineDV(LinkModel linkConnector, double position, object element, ChartData type, int lane = 0)
        {
            if (lane > linkConnector.NumofLanes)
            {
                return;
            }

            var visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();

            var geometry = new StreamGeometry();
            StreamGeometryContext sgc = geometry.Open();

            var helper = VisualStyles.FindStyle(type);
            // lineWidth scales only lane strokes; full-link strokes always span the whole link
            // width.
            double scale = helper?.lineWidth ?? 1;

            Point connectPositionMM = linkConnector.GetPointAtDistance(position);
            if (lane > 0)
            {
                connectPositionMM = linkConnector.GetLanePoint(position, lane - 1);
            }

            // index is the polyline vertex found for position; for a lane it is clamped to the
            // last vertex of that lane's shape.
            int index = linkConnector.GetSegmentIndexAt(position, false);
            if (lane > 0)
            {
                index = Math.Min(index, linkConnector.GetLaneShapes()[lane - 1].Count - 1);
            }

            Point pointAfterConnect = linkConnector.GetPointByIndex(index);
            if (lane > 0)
            {
                pointAfterConnect = linkConnector.GetLaneShapes()[lane - 1][index];
            }

            Point leftPoint = new Point(0, 0), rightPoint = new Point(0, 0);
            Vector lineVector = new Vector(1, 0);
            // When position falls on that vertex, there is no direction toward it, so the
            // direction comes from the segment ending at the vertex (the first segment at index
            // 0). The endpoints are then offset to its left and right.
            if (RoadGeometry.GetDistance(connectPositionMM, pointAfterConnect) < 0.0001)
            {
                if (index == 0)
                {
                    Point a = linkConnector.GetPolyline()[0];
                    Point b = linkConnector.GetPolyline()[1];
                    lineVector = b - a;
                }
                else
                {
                    Point a = linkConnector.GetPolyline()[index - 1];
                    Point b = linkConnector.GetPolyline()[index];
                    lineVector = b - a;
                }

                if (lane > 0)
                {
                    leftPoint = RoadGeometry.OffsetPointLeft(connectPositionMM, lineVector, linkConnector.GetLanewidths()[lane - 1] / 2f * scale);
                    rightPoint = RoadGeometry.OffsetPointRight(connectPositionMM, lineVector, linkConnector.GetLanewidths()[lane - 1] / 2f * scale);
                }
                else
                {
                    leftPoint = RoadGeometry.OffsetPointLeft(connectPositionMM, lineVector, linkConnector.GetTotalLaneWidth() / 2f);
                    rightPoint = RoadGeometry.OffsetPointRight(connectPositionMM, lineVector, linkConnector.GetTotalLaneWidth() / 2f);
                }
            }
            else
            {
                // Otherwise the next vertex gives the reference direction, and the endpoints are
                // offset half a width toward and away from it.
                if (lane > 0)
                {
                    leftPoint = RoadGeometry.OffsetPointToward(connectPositionMM, pointAfterConnect, linkConnector.GetLanewidths()[lane - 1] / 2f * scale);
                    rightPoint = RoadGeometry.OffsetPointAway(connectPositionMM, pointAfterConnect, linkConnector.GetLanewidths()[lane - 1] / 2f * scale);
                }
                else
                {
                    leftPoint = RoadGeometry.OffsetPointToward(connectPositionMM, pointAfterConnect, linkConnector.GetTotalLaneWidth() / 2f);
                    rightPoint = RoadGeometry.OffsetPointAway(connectPositionMM, pointAfterConnect, linkConnector.GetTotalLaneWidth() / 2f);
                }
            }

            // A single open segment, so only the pen renders anything.
            sgc.BeginFigure(leftPoint, false, false);
            sgc.LineTo(rightPoint, true, true);
            sgc.Close();
            geometry.Freeze();

            // The style's colour selector is always called with ConflictActive here; with no
            // style, the default pen is used.
            Pen pen = helper?.colorSelector.Invoke(GetCurrentContext(), ConflictDisplayType.ConflictActive) ?? GetRenderPens().GetDefaultPen();

            // draw arrow in start point position
            if (helper?.isVisible == true)
            {
                DrawDirectionArrow(context, leftPoint, rightPoint, linkConnector, position);
            }

            // Only styled objects with a solid pen get forecolor, which is whatever
            // GetSimilarColorFallback returns for the pen and link colours. When it is set, it is
            // drawn first at three times the pen thickness, as a wider underlay beneath the
            // stroke.
            Color? color = helper != null ? GetLinkDisplayColor(linkConnector, lane) : null;
            Color? forecolor = color.HasValue && pen.Brush is SolidColorBrush penBrush
                ? Views.NetworkPalette.GetSimilarColorFallback(penBrush.Color, color.Value)
                : null;

            if (forecolor != null)
            {
                context.DrawGeometry(null, Views.NetworkPalette.GetCachedPen(forecolor.Value, pen.Thickness * 3), geometry);
            }

            context.DrawGeometry(pen.Brush, pen, geometry);

            // The context must be closed before the resulting Drawing can be frozen.
            context.Close();
            visual.Drawing.Freeze();

            if (element != null)
            {
                // The element is stored in the visual's Tag before the style callback runs, so the
                // callback sees a tagged visual together with the link, point and distance.
                visual.SetValue(FrameworkElement.TagProperty, element);
                helper?.style?.Invoke(this, helper.GetModel(), visual, element, new TrafficSample()
                {
                    Link = linkConnector,
                    Position = connectPositionMM,
                    Distance = position,
                    Lane = index
                });
            }

            MainVisual.Children.Add(visual);
        }

        public void BuildRoutingMarkerDV()
        {
            // Get the all decision objects
            try
            {
                // Static, partial and parking decisions are all drawn alike at their start link
                // and distance.
                IEnumerable<VehicleInput2> routingDecisions = Network.StaticRoutingDecisions.Values
                    .Concat<VehicleInput2>(Network.PartialRoutingDecisions.Values)
                    .Concat<VehicleInput2>(Network.ParkingRoutingDecisions.Values);

                foreach (VehicleInput2 decision in routingDecisions)
                {
                    var link = this.GetVisibleRoad(decision.StartLinkID);
                    if (link != null)
                    {
                        this.BuildNetworkObjectLineDV(link, decision.StartDistance, decision, ChartData.RoutingDecision);
                    }
                }

                // Route end markers are drawn on every link that EnumerateLinks returns, without
                // the GetVisibleRoad check used for decisions above.
                foreach (LinkModel link in AllVehicleContainers)
                {
                    foreach (VISSIMRouteEndMarker routeEndMarker in link.GetRouteEndMarkers())
                    {
                        this.BuildNetworkObjectLineDV(link, routeEndMarker.Distance, routeEndMarker, ChartData.RouteEndMarker);
                    }
                }
            }
            catch (Exception e)
            {
                LogBroker.Publish(this, e.Message, true);
            }
        }

        public void BuildRSADV()
        {
            // Get all the RSAs
            this.BuildMarkerLayer(Network.RSAs.Values, ChartData.ReducedSpeedArea);
        }

        public void BuildDetectorDV()
        {
            this.BuildMarkerLayer(Network.Detectors.Values, ChartData.Detector);
        }

        public void BuildPavementMarkingDV()
        {
            this.ForEachLinkObject<LaneInfo>(Network.PavementMarkings.Values, this.BuildPavementDV_Link);
        }

        public void BuildBusStopDV()
        {
            // Get all the Bus Stop
            this.BuildMarkerLayer(Network.BusStopDictionary.Values, ChartData.BusStop);
        }

        public void BuildActiveBusStopDV(LaneRecord stop)
        {
            // The single stop is wrapped in an array so it takes the marker-layer path with the
            // ActiveBusStop style.
            this.BuildMarkerLayer(new[] { stop }, ChartData.ActiveBusStop);
        }

        public void BuildParkingLotDV()
        {
            // Get all the Parking Lots
            this.ForEachLinkObject<VISSIMParkingLot>(Network.ParkingLots.Values, this.BuildParkingLot);
        }

        public void BuildPriorityRuleDV()
        {
            // Get all the priority rules
            foreach (VISSIMPriorityRule rule in Network.PriorityRules.Values)
            {
                // Each rule is drawn before its own conflict markers, so the markers are added to
                // MainVisual after the rule.
                this.BuildObjectLayer(new[] { rule }, ChartData.PriorityRule);
                this.BuildObjectLayer<VISSIMConflictMarker>(rule.ConflictMarkers, ChartData.ConflictMarker);
            }
        }

        public void BuildStopSignDV()
        {
            // Get all the stop sign
            this.BuildObjectLayer(Network.StopSigns.Values, ChartData.StopSign);
        }

        public void BuildSignalHeadDV()
        {
            this.BuildObjectLayer(Network.AllSignalHeads, ChartData.SignalHead);
        }

        public void BuildDCPDV()
        {
            this.BuildObjectLayer(Network.DCPsDictionary.Values, ChartData.DataCollectionPoint);
        }

        public void BuildConflictAreaDV()
        {
            // For every positive-width lane span on both links, draws a polygon coloured by that
            // link's parsed status, then a label over link1's spans.
            foreach (LinkSettings conflictArea in Network.ConflictAreas.Values)
            {
                ParseConflictStatus(conflictArea.Status, out var status1, out var status2);

                // The raw Status string is compared, so only exactly "Passive" is hidden.
                if (!GetCurrentContext().ShowPassiveConflictArea && conflictArea.Status == "Passive")
                {
                    continue;
                }

                var link1 = Network.GetRoad(conflictArea.Link1);
                var link2 = Network.GetRoad(conflictArea.Link2);

                if (link1 == null || link2 == null)
                {
                    continue;
                }

                // Item1/Item2 hold the per-lane start and end distances on link1, and Item3/Item4
                // those on link2. Each lane's span width is end minus start, and it is passed with
                // the end distance and the 1-based lane number.
                var tuple = RoadGeometry.GetLaneSpanBounds(link1, link2);
                double width = 0;

                for (int i = 0; i < link1.NumofLanes; i++)
                {
                    width = tuple.Item2[i] - tuple.Item1[i];
                    if (width <= 0 || !Network.LCLevelVisible(link1.ID, link1.Level))
                    {
                        continue;
                    }

                    this.BuildNetworkObjectPolygonDVLink(link1, conflictArea, width, tuple.Item2[i], i + 1, ChartData.ConflictArea, status1);
                }

                for (int i = 0; i < link2.NumofLanes; i++)
                {
                    width = tuple.Item4[i] - tuple.Item3[i];
                    if (width <= 0 || !Network.LCLevelVisible(link2.ID, link2.Level))
                    {
                        continue;
                    }

                    this.BuildNetworkObjectPolygonDVLink(link2, conflictArea, width, tuple.Item4[i], i + 1, ChartData.ConflictArea, status2);
                }

                // Whether the label shows depends on link1's visibility alone, even when link2 is
                // visible.
                var visible = GetCurrentContext().GetLegendSettings(VisualStyles.ConnectorStyle).IsLabelVisible() && Network.LCLevelVisible(link1.ID, link1.Level);
                if (visible)
                {
                    this.AddLabelVisual(conflictArea, link1, tuple.Item1, tuple.Item2);
                }
            }
        }

        /// <summary>
        /// ConflictActive maps to red, Yield to lime, and anything else, including Undefined, to
        /// yellow.
        /// </summary>
        private static Brush GetConflictBrush(ConflictDisplayType status)
        {
            return status == ConflictDisplayType.ConflictActive ? Brushes.Red : status == ConflictDisplayType.Yield ? Brushes.Lime : Brushes.Yellow;
        }

        /// <summary>
        /// Status names the link with right of way: "1" or "Link 1" makes link1 ConflictActive and
        /// link2 Yield, and "2" or "Link 2" the reverse. "Passive" makes both ConflictActive, and
        /// any other text leaves both Undefined.
        /// </summary>
        private static void ParseConflictStatus(string status, out ConflictDisplayType status1, out ConflictDisplayType status2)
        {
            status1 = status2 = ConflictDisplayType.Undefined;
            switch (status)
            {
                case "Passive":
                    status1 = status2 = ConflictDisplayType.ConflictActive;
                    break;
                case "1":
                case "Link 1":
                    status1 = ConflictDisplayType.ConflictActive;
                    status2 = ConflictDisplayType.Yield;
                    break;
                case "2":
                case "Link 2":
                    status1 = ConflictDisplayType.Yield;
                    status2 = ConflictDisplayType.ConflictActive;
                    break;
            }
        }

        /// <summary>
        /// Returns a standalone visual for one area instead of adding to MainVisual. The lane
        /// polygons become children of result, and one label layer goes on top. The visual is empty
        /// when the area, the network or either link is missing, or when a link has fewer than two
        /// polyline points.
        /// </summary>
        internal DrawingVisual BuildConflictAreaVisual(LinkSettings conflictArea)
        {
            var result = new DrawingVisual();
            if (conflictArea == null || Network == null)
            {
                return result;
            }

            var link1 = this.Network.GetRoad(conflictArea.Link1);
            var link2 = this.Network.GetRoad(conflictArea.Link2);
            if (link1 == null || link2 == null || link1.GetPolyline() == null || link1.GetPolyline().Count < 2 || link2.GetPolyline() == null || link2.GetPolyline().Count < 2)
            {
                return result;
            }

            ParseConflictStatus(conflictArea.Status, out var status1, out var status2);
            var tuple = RoadGeometry.GetLaneSpanBounds(link1, link2);
            var lineLayer = new DrawingVisual();
            var markers = new List<ConflictSegment>();
            var labelBounds = Rect.Empty;
            this.CollectConflictSegments(result, markers, conflictArea, link1, tuple.Item1, tuple.Item2, status1, RuntimeGuard.Lookup(1924629920));
            this.CollectConflictSegments(result, markers, conflictArea, link2, tuple.Item3, tuple.Item4, status2, RuntimeGuard.Lookup(1924629928));
            // Bounds of the polygons already drawn are gathered before labels are placed.
            // labelBounds is passed by ref, so each DrawQueueLabel call sees what the earlier ones
            // left in it.
            var markerBounds = result.Children.Cast<DrawingVisual>().Select(o => VisualTreeHelper.GetDescendantBounds(o)).ToList();

            foreach (var marker in markers)
            {
                this.DrawQueueLabel(lineLayer, conflictArea, marker, markerBounds, ref labelBounds);
            }
            // Adding the label layer last keeps the labels above the polygons.
            result.Children.Add(lineLayer);
            return result;
        }

        /// <summary>
        /// Draws one link's positive-width lane spans into context and records one marker at the
        /// middle of the overall span, from the smallest start to the largest end. For example,
        /// spans 10–14 and 12–18 give a marker at distance 14. The loop stops at the shortest of
        /// the lane count and the two lists, and no marker is added when no span is positive.
        /// </summary>
        private void CollectConflictSegments(DrawingVisual context, List<ConflictSegment> markers, LinkSettings element, LinkModel link, IList<double> a, IList<double> b, ConflictDisplayType status, string directionLabel)
        {
            if (!this.Network.LCLevelVisible(link.ID, link.Level))
            {
                return;
            }

            double minX = double.PositiveInfinity;
            double maxX = double.NegativeInfinity;
            for (int i = 0; i < link.NumofLanes && i < a.Count && i < b.Count; i++)
            {
                var width = b[i] - a[i];
                if (width <= 0)
                {
                    continue;
                }

                this.DrawElementPolygon(link, element, width, b[i], i + 1, ChartData.ConflictArea, status, context, true);
                minX = Math.Min(minX, a[i]);
                maxX = Math.Max(maxX, b[i]);
            }

            if (double.IsInfinity(minX))
            {
                return;
            }

            var position = (minX + maxX) / 2.0;
            markers.Add(new ConflictSegment
            {
                Position2 = link.GetPointAtDistance(position),
                Offset = link.GetVectorAtDistance(position),
                Connector = status,
                Text = directionLabel
            });
        }

        /// <summary>
        /// Average lane width: 0 for a null link, and the whole width when the link reports no
        /// lanes.
        /// </summary>
        private static double GetLaneWidth(LinkModel link)
        {
            if (link == null)
            {
                return 0;
            }

            return link.NumofLanes > 0 ? link.GetTotalLaneWidth() / link.NumofLanes : link.GetTotalLaneWidth();
        }

        /// <summary>
        /// Fills a band around the start–end stroke, reaching 15% of the lane width each way along
        /// the link direction, with Brushes.Transparent. WPF hit-tests a transparent fill, unlike a
        /// null brush, so the band responds to the mouse while showing nothing.
        /// </summary>
        private static void DrawDirectionArrow(DrawingContext context, Point start, Point end, LinkModel link, double position)
        {
            double lane = GetLaneWidth(link);
            if (context == null || lane <= 0)
            {
                return;
            }

            Vector direction = link.GetVectorAtDistance(position);
            if (direction.LengthSquared < 1e-6)
            {
                direction = new Vector(1, 0);
            }

            direction.Normalize();
            Vector half = direction * (lane * 0.15);
            var geometry = new StreamGeometry();
            using (StreamGeometryContext sgc = geometry.Open())
            {
                sgc.BeginFigure(start - half, true, true);
                sgc.LineTo(end - half, true, false);
                sgc.LineTo(end + half, true, false);
                sgc.LineTo(start + half, true, false);
            }
            geometry.Freeze();
            context.DrawGeometry(Brushes.Transparent, null, geometry);
        }
    }
}
