/*
 * Draws the canvas visuals for traffic network objects: short cross-lane marker lines for point
 * objects together with their labels, polygons for active bus stops, conflict-area polygons with
 * boxed callout labels, and volume bandwidth polygons for links and connectors. Each builder
 * renders into a DrawingVisual, freezes its drawing, tags it with the model object through
 * FrameworkElement.TagProperty and appends it to MainVisual or to a container visual. A volume
 * refresh first resets per-segment demand when calculated bandwidths are in use, then appends the
 * bandwidth visuals and moves them as one block to the layer index that GetLayerIndex returns.
 * Conflict labels are placed by probing eight directions at growing distances until a box overlaps
 * no rectangle already in use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Only PARKINGLOT has a case, so every other type leaves the label empty and draws
        /// nothing. A parking lot label needs both the ShowParkingLotLabels setting and a
        /// VISSIMParkingLot element, and its text is the lot ID. When called from
        /// BuildNetworkObjectLineDV, positionIndex receives the segment index found there.
        /// </summary>
        public void BuildElementLabel(DrawingVisual visual, object element, System.Windows.Point point, LinkConnector linkConnector, int positionIndex, ObjectType vissimType)
        {
            string label = string.Empty;
            switch (vissimType)
            {
                case ObjectType.PARKINGLOT:
                    if (VHelper.Properties.Settings.Default.ShowParkingLotLabels)
                    {
                        if (element is VISSIMParkingLot vissimParkingLot)
                        {
                            label = vissimParkingLot.ID.ToString();
                            // The brush comes from two nested ResolveBrush calls on the same
                            // lookup key. The inner call receives LabelBrush, and the outer call
                            // receives the inner result plus the ParkingLotLabelColor setting.
                            AddElementLabelDV(visual, label, point, linkConnector, positionIndex, CorridorEditor.BrushFactory.ResolveBrush(StringTable.Lookup(114402492), CorridorEditor.BrushFactory.ResolveBrush(StringTable.Lookup(114402492), CorridorEditor.BrushFactory.LabelBrush), VHelper.Properties.Settings.Default.ParkingLotLabelColor));
                        }
                    }
                    break;
            }
        }





        /// <summary>
        /// Build line based network object using DrawingVisual 
        /// </summary>
        /// <param name="linkConnector">Link or connector</param>
        /// <param name="position">Object Position</param>
        /// <param name="element">Network object</param>
        /// <param name="type">Object type</param>
        /// <param name="lane">Lane Number (0 means all lanes)</param>
        public void BuildNetworkObjectLineDV(LinkConnector linkConnector, double position, object element, ObjectType type, int lane = 0)
        {
            // A lane number above the connector's lane count draws nothing and adds no visual. Any
            // lane of 0 or less takes the all-lanes branches below.
            if (lane > linkConnector.NumofLanes)
            {
                return;
            }
            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();
            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext ctx = streamGeometry.Open();
            // This is a width factor, not a speed. At 0.5 it halves parking lot markers, but only
            // when a specific lane is given; the all-lanes branches use LaneWidth() / 2 without
            // it.
            double linkSpeed = 1;
            if (type == ObjectType.PARKINGLOT)
            {
                linkSpeed = 0.5;
            }
            //Set object endpoints
            System.Windows.Point p1 = linkConnector.LaneCoordFromPos(position);
            // Lane numbers are one-based here, so the zero-based lane list is indexed with lane -
            // 1.
            if (lane > 0)
                p1 = linkConnector.LaneCoordFromPos(position, lane - 1);
            // segId selects the polyline coordinate that p2 takes. For a single lane it is clamped
            // to that lane's last index, because the lane's coordinate list may be shorter than
            // the index returned.
            int segId = linkConnector.LaneCoordSegIndexFromPos(position, true);
            if (lane > 0)
                segId = Math.Min(segId, linkConnector.LaneCoordList()[lane - 1].Count - 1);
            System.Windows.Point p2 = linkConnector.LaneCoord(segId);
            if (lane > 0)
                p2 = linkConnector.LaneCoordList()[lane - 1][segId];



            System.Windows.Point ptLeft1 = new System.Windows.Point(0, 0), ptRight1 = new System.Windows.Point(0, 0);
            System.Windows.Vector laneDir = new System.Windows.Vector(1, 0);
            // When p1 and p2 coincide, the p1-to-p2 direction is undefined, so the direction is
            // taken from the flow polyline segment that ends at segId, or from the first segment
            // when segId is 0. This needs at least two flow coordinates.
            if (GeometryHelper.GetDistance(p1, p2) < 0.0001)
            {
                if (segId == 0)
                {
                    var p11 = linkConnector.FlowCoord2DList()[0];
                    var p22 = linkConnector.FlowCoord2DList()[1];
                    laneDir = p22 - p11;
                }
                else
                {
                    var p11 = linkConnector.FlowCoord2DList()[segId - 1];
                    var p22 = linkConnector.FlowCoord2DList()[segId];
                    laneDir = p22 - p11;
                }

                if (lane > 0)
                {
                    ptLeft1 = GeometryHelper.GetLeftPointFromDirection(p1, laneDir, linkConnector.LaneWidthList()[lane - 1] / 2 * linkSpeed);
                    ptRight1 = GeometryHelper.GetRightPointFromDirection(p1, laneDir, linkConnector.LaneWidthList()[lane - 1] / 2 * linkSpeed);
                }
                else
                {
                    ptLeft1 = GeometryHelper.GetLeftPointFromDirection(p1, laneDir, linkConnector.LaneWidth() / 2);
                    ptRight1 = GeometryHelper.GetRightPointFromDirection(p1, laneDir, linkConnector.LaneWidth() / 2);
                }
            }
            else
            {
                if (lane > 0)
                {
                    ptLeft1 = GeometryHelper.GetLeftPointFromLine(p1, p2, linkConnector.LaneWidthList()[lane - 1] / 2 * linkSpeed, true);
                    ptRight1 = GeometryHelper.GetRightPointFromLine(p1, p2, linkConnector.LaneWidthList()[lane - 1] / 2 * linkSpeed, true);
                }
                else
                {
                    ptLeft1 = GeometryHelper.GetLeftPointFromLine(p1, p2, linkConnector.LaneWidth() / 2, true);
                    ptRight1 = GeometryHelper.GetRightPointFromLine(p1, p2, linkConnector.LaneWidth() / 2, true);
                }
            }

            // The figure is a single open, unfilled segment from the left point to the right
            // point. ctx.Close ends the geometry description, and it must come before Freeze.
            ctx.BeginFigure(ptLeft1, false, false);
            ctx.LineTo(ptRight1, true, true);
            ctx.Close();
            streamGeometry.Freeze();
            var pen = CorridorEditor.BrushFactory.DefaultPen;
            // Types without a case keep DefaultPen.
            switch (type)
            {
                case ObjectType.VEHICLEINPUT:
                    pen = CorridorEditor.BrushFactory.VehicleInputPen;
                    break;
                case ObjectType.ROUTING_DECISION_STATIC:
                    pen = CorridorEditor.BrushFactory.RoutingDecisionPen;
                    break;
                case ObjectType.RELATIVEFLOW:
                    pen = CorridorEditor.BrushFactory.RelativeFlowPen;
                    break;
                case ObjectType.QUEUECOUNTER:
                    pen = CorridorEditor.BrushFactory.QueueCounterPen;
                    break;
                case ObjectType.PARKINGLOT:
                    pen = CorridorEditor.BrushFactory.ParkingLotPen;
                    break;
                case ObjectType.DESIRED_SPEED_DECISION:
                    pen = CorridorEditor.BrushFactory.DesiredSpeedDecisionPen;
                    break;
                case ObjectType.SIGNAL_HEAD:
                    pen = CorridorEditor.BrushFactory.SignalHeadPen;
                    break;
                case ObjectType.DCP:
                    pen = CorridorEditor.BrushFactory.DataCollectionPointPen;
                    break;
                case ObjectType.TRAVELTIME_MEASUREMENT_START:
                    pen = CorridorEditor.BrushFactory.TravelTimeStartPen;
                    break;
                case ObjectType.TRAVELTIME_MEASUREMENT_END:
                    pen = CorridorEditor.BrushFactory.TravelTimeEndPen;
                    break;
                default:
                    break;
            }

            // The marker is drawn before the line, so the line is painted on top of it.
            if (IsPositionLabelType(type))
            {
                DrawPositionMarker(dc, ptLeft1, ptRight1, linkConnector, position);
            }

            dc.DrawGeometry(pen.Brush, pen, streamGeometry);
            dc.Close();
            visual.Drawing.Freeze();
            // The tag and the label are added only when an element is given; a null element still
            // produces an untagged marker line.
            if (element != null)
            {
                visual.SetValue(FrameworkElement.TagProperty, element);
                switch (type)
                {
                    case ObjectType.DCP:
                        BuildDcpLabel(visual, element as DataCollectionPoint, p1, linkConnector);
                        break;
                    case ObjectType.DESIRED_SPEED_DECISION:
                        BuildDsdLabel(visual, element as DesiredSpeedDecision, p1, linkConnector);
                        break;
                    case ObjectType.SIGNAL_HEAD:
                        BuildSignalHeadLabel(visual, element as VISSIMSignalHead, p1, linkConnector);
                        break;
                    default:
                        // Types with a position label get it at the given position; all remaining
                        // types fall through to BuildElementLabel, which draws only parking lot
                        // labels.
                        if (IsPositionLabelType(type))
                        {
                            BuildPositionLabel(visual, element, p1, linkConnector, position, type);
                        }
                        else
                        {
                            BuildElementLabel(visual, element, p1, linkConnector, segId, type);
                        }
                        break;
                }
            }





            // Appending puts this visual above everything already in MainVisual.
            MainVisual.Children.Add(visual);
        }







        /// <summary>
        /// Build the visual of an active bus stop
        /// </summary>
        /// <param name="stop"></param>
        public void BuildActiveBusStopDV(BusStop stop)
        {
            // A stop is drawn only when its link connector exists, its length is positive and its
            // level is visible. The polygon ends at Position + length and always uses the red
            // state.
            var e = Network.GetLinkConnector(stop.LinkID);
            var length = stop.Length;
            if (e != null && length > 0 && Network.LCLevelVisible(e.ID, e.GetAttFromParent()))
            {
                BuildNetworkObjectPolygonDVLink(e, stop, length, stop.Position + length, stop.LaneID, ObjectType.ACTIVE_BUSSTOP, ConflictDisplayType.red);
            }
        }






        /// <summary>
        /// red maps to Red and green maps to Lime; every other state, including yellow, maps to
        /// Yellow.
        /// </summary>
        private static Brush ConflictBrush(ConflictDisplayType state)
        {
            return state == ConflictDisplayType.red ? System.Windows.Media.Brushes.Red : (state == ConflictDisplayType.green) ? System.Windows.Media.Brushes.Lime : System.Windows.Media.Brushes.Yellow;
        }

        /// <summary>
        /// Both sides default to yellow when the status matches none of the looked-up strings. One
        /// status gives red on both sides, two give red at the start and green at the end, and two
        /// others give the reverse. The start side is the give-way connector and the end side is
        /// the receiving connector.
        /// </summary>
        private static void ParseConflictStates(string status, out ConflictDisplayType brushStart, out ConflictDisplayType brushEnd)
        {
            brushStart = ConflictDisplayType.yellow;
            brushEnd = ConflictDisplayType.yellow;
            if (status == StringTable.Lookup(114459820))
            {
                brushStart = ConflictDisplayType.red;
                brushEnd = ConflictDisplayType.red;
            }
            else if (status == StringTable.Lookup(114305390) || status == StringTable.Lookup(114305299))
            {
                brushStart = ConflictDisplayType.red;
                brushEnd = ConflictDisplayType.green;
            }
            else if (status == StringTable.Lookup(114305286) || status == StringTable.Lookup(114305323))
            {
                brushStart = ConflictDisplayType.green;
                brushEnd = ConflictDisplayType.red;
            }
        }

        /// <summary>
        /// Build a single conflict area with labels for both link connectors using DrawingVisual
        /// </summary>
        internal DrawingVisual BuildConflictAreaVisual(ConflictArea conflictArea)
        {
            // Null input, a missing connector, or a connector with fewer than two flow coordinates
            // returns an empty visual instead of null, so callers can always add the result.
            DrawingVisual visual = new DrawingVisual();
            if (conflictArea == null || Network == null)
            {
                return visual;
            }
            var eLinkConnectorStart = Network.GetLinkConnector(conflictArea.GivewayLinkConnectorID());
            var eLinkConnectorEnd = Network.GetLinkConnector(conflictArea.ReceiveLinkConnectorID());
            if (eLinkConnectorStart == null || eLinkConnectorEnd == null || eLinkConnectorStart.FlowCoord2DList() == null || eLinkConnectorStart.FlowCoord2DList().Count < 2 || eLinkConnectorEnd.FlowCoord2DList() == null || eLinkConnectorEnd.FlowCoord2DList().Count < 2)
            {
                return visual;
            }
            ConflictDisplayType brushStart, brushEnd;
            ParseConflictStates(conflictArea.Status, out brushStart, out brushEnd);
            // Items 1 and 2 are taken as the per-lane minimum and maximum positions on the
            // give-way connector, and items 3 and 4 as the same on the receiving connector.
            var lps = GeometryHelper.LaneRange_DistanceListFromConflictArea(eLinkConnectorStart, eLinkConnectorEnd);
            DrawingVisual containerVisual = new DrawingVisual();
            List<LabelAnchor> areaCenters = new List<LabelAnchor>();
            Rect overallTextRect = Rect.Empty;
            // Polygons go straight into visual, while labels are drawn later into containerVisual,
            // which is added last so the labels paint over the polygons.
            CollectLabelAnchors(visual, areaCenters, conflictArea, eLinkConnectorStart, lps.Item1, lps.Item2, brushStart, StringTable.Lookup(114305144));
            CollectLabelAnchors(visual, areaCenters, conflictArea, eLinkConnectorEnd, lps.Item3, lps.Item4, brushEnd, StringTable.Lookup(114305088));
            // These are the bounds of the polygon visuals added by the two calls above. Labels are
            // kept off them.
            List<Rect> existingTextRects = visual.Children.Cast<DrawingVisual>().Select(dv => dv.Drawing.Bounds).ToList();
            foreach (LabelAnchor areaCenter in areaCenters)
            {
                // overallTextRect is passed by ref and holds the most recent label's box, so the
                // second label also avoids the first.
                DrawConflictLabel(containerVisual, conflictArea, areaCenter, existingTextRects, ref overallTextRect);
            }
            visual.Children.Add(containerVisual);
            return visual;
        }

        /// <summary>
        /// Build the conflict area polygons of one link connector and collect the label anchor
        /// </summary>
        private void CollectLabelAnchors(DrawingVisual container, List<LabelAnchor> areaCenters, ConflictArea conflictArea, LinkConnector eLinkConnector, IList<double> lanePosMins, IList<double> lanePosMaxs, ConflictDisplayType brush, string linkConnDir)
        {
            int i;
            // A hidden connector gets no polygons and no anchor, so it also gets no label.
            if (!Network.LCLevelVisible(eLinkConnector.ID, eLinkConnector.GetAttFromParent()))
            {
                return;
            }
            double pos1 = double.PositiveInfinity;
            double pos2 = double.NegativeInfinity;
            // The loop stops at the smallest of the lane count and the two list lengths, so
            // mismatched lists cannot index past their ends.
            for (i = 0; i < eLinkConnector.NumofLanes && i < lanePosMins.Count && i < lanePosMaxs.Count; i++)
            {
                double len = lanePosMaxs[i] - lanePosMins[i];
                // Lanes whose range is empty or reversed are skipped and do not widen the label
                // span.
                if (len <= 0)
                {
                    continue;
                }
                // The polygon ends at the lane's maximum position and extends back by len. i + 1
                // converts to a one-based lane number.
                BuildNetworkObjectPolygonToContainer(eLinkConnector, conflictArea, len, lanePosMaxs[i], i + 1, ObjectType.CONFLICT_AREA, brush, container, true);
                pos1 = Math.Min(pos1, lanePosMins[i]);
                pos2 = Math.Max(pos2, lanePosMaxs[i]);
            }
            // If no lane was drawn, pos1 is still +infinity and no anchor is added.
            if (double.IsInfinity(pos1))
            {
                return;
            }
            // The anchor sits at the middle of the span covered by all drawn lanes. For example,
            // lanes covering 10–14 and 12–18 give a span of 10–18 and a center of 14.
            double posCenter = (pos1 + pos2) / 2;
            areaCenters.Add(new LabelAnchor()
            {
                ptCenter = eLinkConnector.LaneCoordFromPos(posCenter),
                directionCenter = eLinkConnector.GetExpectedDirectionFromPos(posCenter),
                brush = brush,
                linkDirSuffix = linkConnDir
            });
        }

        private void DrawConflictLabel(DrawingVisual container, ConflictArea area, LabelAnchor areaCenter, IList<Rect> existingTextRects, ref Rect overallTextRect)
        {
            Vector perpDirLeftUnit;
            double blockSize;
            FormattedText text;
            Vector[] dirMultipliers;
            Rect textRect, overallRect;
            int distMultiplier;
            Point newTextLoc;
            // The font size is 0.4 times the setting, clamped to 1.2–2.5. A setting of 10 gives 4,
            // clamped to 2.5; a setting of 2 gives 0.8, raised to 1.2.
            double fontSize = Math.Max(1.2, Math.Min(2.5, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize * 0.4));
            text = new FormattedText(
                        areaCenter.linkDirSuffix,
                        System.Globalization.CultureInfo.InvariantCulture,
                        FlowDirection.LeftToRight,
                        labelTypeface,
                        fontSize,
                        areaCenter.brush == ConflictDisplayType.red ? System.Windows.Media.Brushes.White : System.Windows.Media.Brushes.Black,
                        pixelsPerDip);
            // The label box is a square whose side is the larger text dimension plus a padding of
            // 0.2 × the font size.
            blockSize = Math.Max(text.Width, text.Height) + fontSize * 0.2;
            // Despite its name, this is the unit travel direction at the anchor. A zero vector
            // falls back to the x axis.
            perpDirLeftUnit = areaCenter.directionCenter;
            if (perpDirLeftUnit.Length > 0)
            {
                perpDirLeftUnit.Normalize();
            }
            else
            {
                perpDirLeftUnit = new Vector(1, 0);
            }
            // This is the travel direction rotated by 90 degrees.
            Vector perpDirUnit = new Vector(-perpDirLeftUnit.Y, perpDirLeftUnit.X);
            // Candidates are tried in this order: both perpendicular sides, backward, forward,
            // then the four diagonals. The diagonals are not unit length, which is why each
            // candidate is normalized below.
            dirMultipliers = new[] { perpDirUnit, -perpDirUnit, -perpDirLeftUnit, perpDirLeftUnit, perpDirUnit - perpDirLeftUnit, -perpDirUnit - perpDirLeftUnit, perpDirUnit + perpDirLeftUnit, -perpDirUnit + perpDirLeftUnit };
            textRect = Rect.Empty;
            distMultiplier = 1;
            // Up to 64 rings are tried. The center offset is blockSize / 2 + 0.8 + distMultiplier
            // × blockSize / 2; with blockSize 2 and the first ring, that is 1 + 0.8 + 1 = 2.8. The
            // first free candidate ends the search, because its box makes textRect non-empty.
            while (distMultiplier <= 64 && textRect.IsEmpty)
            {
                foreach (var dirMultiplier in dirMultipliers)
                {
                    var dirMultiplierNew = dirMultiplier;
                    dirMultiplierNew.Normalize();
                    Point newTextLoc1 = areaCenter.ptCenter + dirMultiplierNew * (blockSize / 2 + 0.8 + distMultiplier * blockSize / 2);
                    Rect candidateRect = new Rect(newTextLoc1.X - blockSize / 2, newTextLoc1.Y - blockSize / 2, blockSize, blockSize);
                    Rect textRect1 = candidateRect;
                    textRect1.Inflate(0.8, 0.8);
                    // The candidate box is tested after growing it by 0.8 on every side, so
                    // accepted labels keep that gap from polygons and from the previous label.
                    if (existingTextRects.Any(t => t.IntersectsWith(textRect1)) || !overallTextRect.IsEmpty && overallTextRect.IntersectsWith(textRect1))
                    {
                        continue;
                    }
                    textRect = candidateRect;
                    break;
                }
                distMultiplier++;
            }
            // After 64 rings, the box goes just above and to the right of the union of all known
            // rectangles, with a 1.6 gap. This branch is reached only when some rectangle blocked
            // a candidate, so the union is never empty here.
            if (textRect.IsEmpty)
            {
                Rect unionRect = overallTextRect;
                foreach (var existing in existingTextRects)
                {
                    unionRect.Union(existing);
                }
                textRect = new Rect(unionRect.Right + 0.8 * 2, unionRect.Top - blockSize - 0.8 * 2, blockSize, blockSize);
            }
            newTextLoc = new Point(textRect.X + blockSize / 2, textRect.Y + blockSize / 2);
            overallRect = textRect;
            DrawingVisual visual = new DrawingVisual();
            visual.SetValue(FrameworkElement.TagProperty, area);
            using (DrawingContext dc = visual.RenderOpen())
            {
                Pen penText = new Pen(System.Windows.Media.Brushes.Black, 0.1);
                // The leader line from the box center to the anchor is drawn first, so the box
                // hides its inner part and only the segment outside the box shows.
                dc.DrawLine(penText, newTextLoc, areaCenter.ptCenter);
                dc.DrawRectangle(ConflictBrush(areaCenter.brush), penText, textRect);
                dc.DrawText(text, new Point(newTextLoc.X - text.Width / 2, newTextLoc.Y - text.Height / 2));
            }
            visual.Drawing.Freeze();
            container.Children.Add(visual);
            // This replaces the previous box rather than adding to it.
            overallTextRect = overallRect;
        }


        #region BuildVolumeNetwork
        /// <summary>
        /// Calculated bandwidths need both the network's per-segment demand flag and the Calculated
        /// mode.
        /// </summary>
        internal static bool IsBandwidthCalculated(bool help, VolumeBandwidthMode mode)
        {
            return help && mode == VolumeBandwidthMode.Calculated;
        }

        internal void RefreshVolumeVisuals()
        {
            bool isCalculated = IsBandwidthCalculated(Network.DemandVolumeCalculatedBySegment, VHelper.Properties.Settings.Default.VolumeBandwidthMode);
            if (isCalculated)
            {
                // The navigation graph is ensured and every link connector's per-segment demand is
                // reset before DrawVolumeBandwidths reads those values.
                Network.EnsureNavigationGraphBuilt();

                foreach (var item in Network.LinkConnectorsDict.Values)
                {
                    item.ResetDemandVolume_Segment();
                }
            }

            // New visuals are appended after this count, which lets ReorderNewVisuals find them.
            int baseChildCount = MainVisual.Children.Count;
            DrawVolumeBandwidths(isCalculated);
            ReorderNewVisuals(baseChildCount);
        }

        /// <summary>
        /// Removes the appended visuals and reinserts them as one contiguous block, in their
        /// original order, at the layer index clamped to the remaining count. For example, with 10
        /// base children, 3 new ones and layer index 4, the new visuals take indices 4–6 and the
        /// old children at 4–9 shift to 7–12.
        /// </summary>
        private void ReorderNewVisuals(int baseChildCount)
        {
            List<DrawingVisual> newVisuals = MainVisual.Children.Cast<DrawingVisual>().Skip(baseChildCount).ToList();
            if (newVisuals.Count == 0)
            {
                return;
            }

            foreach (DrawingVisual visual in newVisuals)
            {
                MainVisual.Children.Remove(visual);
            }

            int insertIndex = Math.Min(GetLayerIndex(), MainVisual.Children.Count);
            foreach (DrawingVisual visual in newVisuals)
            {
                MainVisual.Children.Insert(insertIndex++, visual);
            }
        }

        private void DrawVolumeBandwidths(bool isVisualizeClculatedVolume)
        {
            // The early return also ensures the Max over links below never runs on an empty
            // sequence.
            if (Network.Links.Count == 0)
            {
                return;
            }

            // Difference mode scales by the largest absolute difference between demand and
            // user-defined volume. Otherwise the scale uses the per-segment maximum when
            // calculated, or the plain demand maximum.
            double maxVolume = VHelper.Properties.Settings.Default.VolumeBandwidthMode == VolumeBandwidthMode.Difference ? Network.GetMaxAbsDifference_Demand_UserDefined() : isVisualizeClculatedVolume ? Network.GetMaxDemandVolume_Segment() : Network.GetMaxDemandVolume();
            // A non-positive maximum draws nothing, which also avoids dividing by zero.
            if (maxVolume <= 0)
            {
                return;
            }

            double maxClassVolume = Network.Links.Values.Max(link => link.GetMaxDemandClassVolume_UserDefined());
            // For example, a class maximum of 500, an overall maximum of 2000 and a scale setting
            // of 2 give 500 / 2000 × 2 = 0.5.
            double scale = maxClassVolume / maxVolume * VHelper.Properties.Settings.Default.VolumeBandwidthScale;
            DrawLinkVolumeBandwidths(scale, isVisualizeClculatedVolume);
            DrawConnectorBandwidths(scale, isVisualizeClculatedVolume);
        }

        private void DrawLinkVolumeBandwidths(double scale, bool isVisualizeClculatedVolume)
        {
            foreach (var link in Network.Links.Values)
            {
                // Links are filtered by level alone, while connectors below also pass their ID to
                // LCLevelVisible.
                if (!Network.IsLevelVisible(link.GetAttFromParent()))
                {
                    continue;
                }

                // Calculated mode draws one visual per segment key. Otherwise one whole-link
                // visual is drawn with segment index 0.
                if (isVisualizeClculatedVolume)
                {
                    foreach (int segmentIndex in link.SegmentDemandVolumes().Keys)
                    {
                        DrawLinkBandwidthSegment(link, scale, true, segmentIndex);
                    }
                }
                else
                {
                    DrawLinkBandwidthSegment(link, scale, false, 0);
                }
            }
        }

        private void DrawLinkBandwidthSegment(Link3 link, double scale, bool isVisualizeClculatedVolume, int segmentIndex)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();
            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext ctx = streamGeometry.Open();
            // The polygon is stored on the link and read back. An empty polygon closes the context
            // and adds no visual.
            link.BuildVolumeBandwidthPolygon(scale, isVisualizeClculatedVolume, segmentIndex);
            if (link.VolumeBandwidthPolygon().Count == 0)
            {
                dc.Close();
                return;
            }
            // The figure is filled and closed, so the last point joins back to the first.
            ctx.BeginFigure(link.VolumeBandwidthPolygon()[0], true, true);
            for (int idx = 1; idx < link.VolumeBandwidthPolygon().Count; idx++)
            {
                ctx.LineTo(link.VolumeBandwidthPolygon()[idx], true, true);
            }
            ctx.Close();
            streamGeometry.Freeze();
            Brush brush;
            Pen pen;
            GetVolumeBandwidthBrushAndPen(link, out brush, out pen);
            dc.DrawGeometry(brush, pen, streamGeometry);
            dc.Close();
            visual.Drawing.Freeze();
            // In calculated mode the tag is a LaneAssignment carrying the segment index and
            // ConnectorSide.Right; otherwise the tag is the link itself.
            if (isVisualizeClculatedVolume)
            {
                visual.SetValue(FrameworkElement.TagProperty, new LaneAssignment(link, segmentIndex, ConnectorSide.Right));
            }
            else
            {
                visual.SetValue(FrameworkElement.TagProperty, link);
            }
            MainVisual.Children.Add(visual);
        }

        /// <summary>
        /// This mirrors the link path with a single visual per connector. The segment index is
        /// always 0, even in calculated mode.
        /// </summary>
        private void DrawConnectorBandwidths(double scale, bool isVisualizeClculatedVolume)
        {
            foreach (var connector in Network.Connectors.Values)
            {
                if (!Network.LCLevelVisible(connector.ID, connector.GetAttFromParent()))
                {
                    continue;
                }

                DrawingVisual visual = new DrawingVisual();
                DrawingContext dc = visual.RenderOpen();
                StreamGeometry streamGeometry = new StreamGeometry();
                StreamGeometryContext ctx = streamGeometry.Open();
                connector.BuildVolumeBandwidthPolygon(scale, isVisualizeClculatedVolume, 0);
                if (connector.VolumeBandwidthPolygon().Count == 0)
                {
                    // Closing the unused context before skipping leaves no open render and adds no
                    // visual for this connector.
                    dc.Close();
                    continue;
                }
                ctx.BeginFigure(connector.VolumeBandwidthPolygon()[0], true, true);
                for (int idx = 1; idx < connector.VolumeBandwidthPolygon().Count; idx++)
                {
                    ctx.LineTo(connector.VolumeBandwidthPolygon()[idx], true, true);
                }
                ctx.Close();
                streamGeometry.Freeze();
                Brush brush;
                Pen pen;
                GetVolumeBandwidthBrushAndPen(connector, out brush, out pen);
                dc.DrawGeometry(brush, pen, streamGeometry);
                dc.Close();
                visual.Drawing.Freeze();
                if (isVisualizeClculatedVolume)
                {
                    visual.SetValue(FrameworkElement.TagProperty, new LaneAssignment(connector, 0, ConnectorSide.Right));
                }
                else
                {
                    visual.SetValue(FrameworkElement.TagProperty, connector);
                }
                MainVisual.Children.Add(visual);
            }
        }
        #endregion
    }
}
