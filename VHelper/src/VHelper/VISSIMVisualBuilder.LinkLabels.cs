/*
 * Draws a simulated road network's links and connectors as WPF visuals: solid centre-line pieces
 * with an optional direction arrow, dashed strokes built as explicit geometry, small end-marker
 * dots, text labels and speed-coloured lane fills. DrawLinkSegments makes one DrawingVisual per
 * piece and adds it to MainVisual at once. Labels and end markers are queued in segmentVisuals and
 * connectorVisuals until FlushSegments and FlushEndMarkers add them, so their timing decides what
 * renders above what. Label text comes from a NetworkEvaluationContext that GetEvalCache holds in
 * _evaluationContext and rebuilds only when its inputs change. Label size is fitted to lane width and
 * centre-line length before drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Views;

namespace VHelper
{
    public partial class VISSIMVisualBuilder
    {
        /// <summary>
        /// Draws the pen's dash pattern as explicit dash pieces on the secondary polyline, spaced
        /// by distances measured along the primary one. Returns false with nothing drawn when the
        /// pen has fewer than two dash entries, no positive thickness, or the geometry cannot be
        /// built.
        /// </summary>
        private static bool DrawDashedLine(DrawingContext dc, List<Point> primary, List<Point> secondary, Pen pen)
        {
            DoubleCollection dashes = pen?.DashStyle?.Dashes;
            if (dashes == null || dashes.Count < 2 || pen.Thickness <= 0)
            {
                return false;
            }

            // WPF dash lengths and offset are in multiples of pen thickness, so both are scaled to
            // absolute lengths here. For example, dashes {2, 1} at thickness 3 become {6, 3}.
            StreamGeometry streamGeometry = BuildDashedGeometry(primary, secondary, dashes.Select((double value) => value * pen.Thickness).ToArray(), pen.DashStyle.Offset * pen.Thickness);
            if (streamGeometry == null)
            {
                return false;
            }

            // The stroke pen is a frozen copy of the source pen with no DashStyle, cached per
            // source pen, so each dash piece is stroked solid.
            Pen pen2 = PenCache.GetValue(pen, delegate(Pen p)
            {
                Pen pen3 = new Pen(p.Brush, p.Thickness)
                {
                    LineJoin = p.LineJoin,
                    MiterLimit = p.MiterLimit,
                    StartLineCap = p.StartLineCap,
                    EndLineCap = p.EndLineCap
                };
                if (p.DashCap != PenLineCap.Flat)
                {
                    pen3.DashCap = p.DashCap;
                }

                pen3.Freeze();
                return pen3;
            });
            dc.DrawGeometry(null, pen2, streamGeometry);
            return true;
        }

        /// <summary>
        /// Returns null when inputs are missing, the lists differ in length or have fewer than two
        /// points, any dash length is not positive, the path has no length, or it would hold more
        /// than 100000 dash periods. The two lists must be index-aligned.
        /// </summary>
        internal static StreamGeometry BuildDashedGeometry(List<Point> primary, List<Point> secondary, double[] dashLengths, double dashOffset)
        {
            if (primary == null || secondary == null || secondary.Count < 2 || primary.Count != secondary.Count || dashLengths == null || dashLengths.Length < 2 || dashLengths.Any((double value) => value <= 0.0))
            {
                return null;
            }

            // num is one full dash period: the sum of all dash and gap lengths.
            double num = dashLengths.Sum();
            // array holds cumulative distance along primary, with array[0] = 0. For points (0,0),
            // (3,0), (3,4) it is {0, 3, 7}, so num2 is 7.
            double[] array = new double[primary.Count];
            for (int i = 1; i < primary.Count; i++)
            {
                array[i] = array[i - 1] + (primary[i] - primary[i - 1]).Length;
            }

            double num2 = array[array.Length - 1];
            if (num <= 0.0 || num2 <= 0.0 || num2 / num > 100000.0)
            {
                return null;
            }

            // segmentIndex is shared with samplePoint and only ever moves forward. Calls must
            // therefore come with non-decreasing distances, which the dash loop below provides.
            int segmentIndex = 0;
            // Maps a distance along primary to a point on secondary by interpolating inside the
            // matching primary segment. The while loop stops at Length - 2, so segmentIndex + 1 is
            // always a valid index.
            Func<double, Point> samplePoint = delegate(double distance)
            {
                while (segmentIndex + 1 < array.Length && array[segmentIndex + 1] < distance)
                {
                    segmentIndex++;
                }

                double num4 = array[segmentIndex];
                double num5 = array[segmentIndex + 1];
                // A zero-length primary segment would divide by zero, so its secondary start point
                // is returned instead.
                if (num5 - num4 < 1E-09)
                {
                    return secondary[segmentIndex];
                }

                double num6 = (distance - num4) / (num5 - num4);
                Point point = secondary[segmentIndex];
                Point point2 = secondary[segmentIndex + 1];
                double num7 = point.X + (point2.X - point.X) * num6;
                double num8 = point.Y + (point2.Y - point.Y) * num6;
                return new Point(num7, num8);
            };
            StreamGeometry streamGeometry = new StreamGeometry();
            using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
            {
                // A positive offset starts the pattern before the path. With offset 1 and period
                // 6, num3 starts at -1, so the first dash of 4 covers only 0..3.
                double num3 = 0.0 - dashOffset % num;
                for (int dashIndex = 0; num3 < num2; dashIndex++)
                {
                    double dashLength = dashLengths[dashIndex % dashLengths.Length];
                    double val = num3 + dashLength;
                    // Even indices are dashes and odd ones are gaps. Dashes that end at or before
                    // 0 are skipped, and each drawn dash is clamped to [0, num2]. With {4, 2} on
                    // length 10, dashes cover 0..4 and 6..10, and the loop stops at 10.
                    if (dashIndex % 2 == 0 && val > 0.0 && dashLength > 0.0)
                    {
                        double num9 = Math.Max(0.0, num3);
                        double num10 = Math.Min(num2, val);
                        streamGeometryContext.BeginFigure(samplePoint(num9), isFilled: false, isClosed: false);
                        // num11 is read after the start point is sampled but before the end point
                        // is. The inner loop therefore adds every secondary vertex crossed inside
                        // the dash, keeping corners in place.
                        int num11 = segmentIndex + 1;
                        Point point;
                        for (point = samplePoint(num10); num11 <= segmentIndex; num11++)
                        {
                            streamGeometryContext.LineTo(secondary[num11], isStroked: true, isSmoothJoin: true);
                        }

                        streamGeometryContext.LineTo(point, isStroked: true, isSmoothJoin: true);
                    }

                    num3 = val;
                }
            }

            streamGeometry.Freeze();
            return streamGeometry;
        }

        /// <summary>
        /// With a lane ID the lane's own geometry pieces are drawn and no distance list is passed.
        /// That list is only read for ConnectorKind.Segment, so null is accepted here. Lane IDs are
        /// 1-based.
        /// </summary>
        public void BuildLC_EvalSegmentDV(LinkModel lc, int laneID = 0)
        {
            if (laneID > 0)
            {
                DrawLinkSegments(lc, lc.GetLaneGeometries()[laneID - 1], null, ConnectorKind.EvalSegment, laneID);
            }
            else
            {
                BuildLCSegmentDV(lc, lc.GetMainDistanceMaps(), ConnectorKind.EvalSegment);
            }
        }

        public void BuildLCSegmentDV(LinkModel lc, List<SortedList<double, Point>> segments_CenterLinePointsList, ConnectorKind lcSegmentType = ConnectorKind.Segment)
        {
            // Each sorted list gives its points in distance order as one piece, and its last key
            // as that piece's distance. Every list must be non-empty, or Keys.Last() throws.
            DrawLinkSegments(lc, segments_CenterLinePointsList.Select((SortedList<double, Point> segmentCLPoints) => segmentCLPoints.Values.ToList()).ToList(), segments_CenterLinePointsList.Select((SortedList<double, Point> segmentCLPoints) => segmentCLPoints.Keys.Last()).ToList(), lcSegmentType, 0);
        }

        /// <summary>
        /// Builds one visual per piece and adds it to MainVisual right away. Labels and markers for
        /// each piece are only queued.
        /// </summary>
        private void DrawLinkSegments(LinkModel lc, List<List<Point>> centerLinePointsList, List<double> laneChageDistanceList, ConnectorKind lcSegmentType, int lane)
        {
            for (int i = 0; i < centerLinePointsList.Count; i++)
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                StreamGeometry streamGeometry = new StreamGeometry();
                StreamGeometryContext streamGeometryContext = streamGeometry.Open();
                List<Point> list = centerLinePointsList[i];
                streamGeometryContext.BeginFigure(list[0], isFilled: false, isClosed: false);
                for (int j = 1; j < list.Count; j++)
                {
                    streamGeometryContext.LineTo(list[j], isStroked: true, isSmoothJoin: true);
                }

                // The direction arrow is added only to the last piece, so it sits at the link's
                // downstream end.
                if (i == centerLinePointsList.Count - 1 && ShouldDrawDirectionArrow(lc, lane))
                {
                    DrawArrowHead(streamGeometryContext, lc, GetLanePoints(lc, lane));
                }

                // The geometry context must be closed before Freeze. The drawing context below
                // must likewise be closed before its Drawing is frozen.
                streamGeometryContext.Close();
                streamGeometry.Freeze();
                Pen linkOwnerPen = GetRoadLinePen(lc);
                // Plain segments keep the road line pen. Other kinds pick a pen from the
                // lane-distance value of piece i and the lane.
                if (lcSegmentType != ConnectorKind.Segment)
                {
                    int connectionID = lc.GetLaneDistance(i);
                    linkOwnerPen = SelectLinkConnectorPen(linkOwnerPen, lc, connectionID, lane);
                }

                drawingContext.DrawGeometry(linkOwnerPen.Brush, linkOwnerPen, streamGeometry);
                // Non-segment pieces after the first get a small cyan dot at their start to mark
                // where the previous piece ended.
                if (lcSegmentType != ConnectorKind.Segment && i > 0)
                {
                    drawingContext.DrawEllipse(NetworkPalette.CyanBrush, NetworkPalette.DarkSlatePen, list[0], 1.0, 1.0);
                }

                drawingContext.Close();
                drawingVisual.Drawing.Freeze();
                // The tag records the owner link, piece index, kind and lane on the visual.
                drawingVisual.SetValue(FrameworkElement.TagProperty, new LaneAssignment(lc, i, lcSegmentType, lane));
                // Plain segments after the first get an end marker, using the distance that
                // BuildLCSegmentDV took from the piece's last key.
                if (lcSegmentType == ConnectorKind.Segment && i > 0)
                {
                    AddSegmentEndMarker(drawingVisual, lc, i, laneChageDistanceList[i], list[0]);
                }

                AddSegmentVisuals(drawingVisual, lc, true, lcSegmentType, i, lane);
                MainVisual.Children.Add(drawingVisual);
            }
        }

        public string GetLCLabelText(LinkModel lc, bool isGraphSegment = false, int segIndex = 0)
        {
            return ResolveLabelText(lc, isGraphSegment ? SignalSlot.ForIndex(segIndex) : SignalSlot.None());
        }

        public string GetLC_LinkEvalSegmentLabelText(LinkModel lc, int segIndex, int laneID)
        {
            return ResolveLabelText(lc, SignalSlot.FromPosition(lc.GetLaneDistance(segIndex), laneID));
        }

        /// <summary>
        /// Returns an empty string when the display settings have no label measure or the
        /// evaluation yields null.
        /// </summary>
        private string ResolveLabelText(LinkModel lc, SignalSlot laneChangeLabelInfo)
        {
            return GetCurrentContext().GetLinkLabelMeasure()?.EvaluateLabel(GetEvalCache(), lc, laneChangeLabelInfo) ?? string.Empty;
        }

        /// <summary>
        /// Rebuilds the cached context when it is missing or when its network, helper file, time
        /// step (LinkEvalStartTime, or 0 without a helper file) or settings object differs by
        /// reference from the current ones. Otherwise it reuses it.
        /// </summary>
        internal NetworkEvaluationContext GetEvalCache()
        {
            DisplaySettings project = GetCurrentContext();
            if (_evaluationContext == null || !ReferenceEquals(_evaluationContext.GetNetwork(), Network) || !ReferenceEquals(_evaluationContext.GetHelperFile(), _vHelperFile) || _evaluationContext.GetTimeStep() != (_vHelperFile?.LinkEvalStartTime ?? 0) || !ReferenceEquals(_evaluationContext.GetResultReader(), project))
            {
                _evaluationContext = new NetworkEvaluationContext(Network, _vHelperFile, null, project);
            }

            return _evaluationContext;
        }

        /// <summary>
        /// Draws the label into a fresh container and drops it when nothing was drawn. Otherwise
        /// the container and each DrawingVisual child are tagged with the same owner and linked to
        /// segment visual dv through DrawingVisualProperty, then queued until FlushSegments.
        /// </summary>
        private void AddSegmentVisuals(DrawingVisual dv, LinkModel lc, bool showShortLabel, ConnectorKind lcSegmentType, int segmentIndex, int laneID)
        {
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawLinkLabel(drawingVisual, lc, showShortLabel, lcSegmentType, segmentIndex, laneID);
            if (drawingVisual.Children.Count == 0)
            {
                return;
            }

            // Whole-link labels are tagged with the link itself. Segment and evaluation-segment
            // labels get a LaneAssignment.
            object obj = ((lcSegmentType != ConnectorKind.Link) ? new LaneAssignment(lc, segmentIndex, lcSegmentType, laneID) : lc);
            drawingVisual.SetValue(FrameworkElement.TagProperty, obj);
            drawingVisual.SetValue(DrawingVisualProperty, dv);
            for (int i = 0; i < drawingVisual.Children.Count; i++)
            {
                if (drawingVisual.Children[i] is DrawingVisual drawingVisual2)
                {
                    drawingVisual2.SetValue(FrameworkElement.TagProperty, obj);
                    drawingVisual2.SetValue(DrawingVisualProperty, dv);
                }
            }

            segmentVisuals.Add(drawingVisual);
        }

        /// <summary>
        /// Without per-segment volume calculation a link gets one whole-link label. Otherwise each
        /// end-point key, in ascending order, gets a segment label.
        /// </summary>
        private void AddLinkLabels(DrawingVisual dv, LinkModel lc, bool showShortLabel)
        {
            if (!Network.ProjectSettings.CalcVolumeBySegment)
            {
                AddSegmentVisuals(dv, lc, showShortLabel, ConnectorKind.Link, 0, 0);
                return;
            }

            foreach (int item in lc.GetEndPoints().Keys.OrderBy((int i) => i))
            {
                // Key 0 and keys beyond the side distance maps get a label but no end marker. A
                // marker uses the first distance and first point of that piece's map.
                if (item > 0 && item < lc.GetSideDistanceMaps().Count)
                {
                    SortedList<double, Point> sortedList = lc.GetSideDistanceMaps()[item];
                    if (sortedList.Count > 0)
                    {
                        AddSegmentEndMarker(dv, lc, item, sortedList.Keys[0], sortedList.Values[0]);
                    }
                }

                AddSegmentVisuals(dv, lc, showShortLabel, ConnectorKind.Segment, item, 0);
            }
        }

        /// <summary>
        /// Stand-in: the body waits in VISSIMVisualBuilder.Aside.cs (the network's current
        /// ProceedingNodeNo exists nowhere); until it builds, no segment end marker is queued.
        /// </summary>
        partial void AddSegmentEndMarker(DrawingVisual dv, LinkModel lc, int segmentIndex, double laneChageDistance, Point segmentCenterLineStartPoint);

        /// <summary>
        /// Adds queued markers to MainVisual and empties the queue, so a second call adds nothing.
        /// Children added later to MainVisual render above earlier ones.
        /// </summary>
        private void FlushEndMarkers()
        {
            foreach (DrawingVisual item in connectorVisuals)
            {
                MainVisual.Children.Add(item);
            }

            connectorVisuals.Clear();
        }

        private void FlushSegments()
        {
            foreach (DrawingVisual item in segmentVisuals)
            {
                MainVisual.Children.Add(item);
            }

            segmentVisuals.Clear();
        }

        /// <summary>
        /// Resolves visibility, text, anchor point, colours and size for one label, then draws it
        /// inside the link or beside it. Any exception, such as a missing end-point or start-point
        /// key or a text made only of '/' characters, is logged and no label is drawn.
        /// </summary>
        internal void DrawLinkLabel(DrawingVisual dv_parent, LinkModel lc, bool isCL, ConnectorKind lcSegmentType, int segmentIndex, int laneID)
        {
            VHelperFile helperFile = _vHelperFile;
            try
            {
                bool flag = Network.IsConnector(lc.ID);
                bool num = (flag ? GetCurrentContext().ShowConnectorLabel : GetCurrentContext().ShowLinkLabel);
                bool flag2 = helperFile.ProjectLinksHiddenLabel.Contains(lc.ID);
                bool flag3 = helperFile.ProjectLinksShownLabel.Contains(lc.ID);
                // A link whose label was set shown manually is always labelled. One set hidden
                // never is. Others follow the link or connector setting.
                bool flag4 = ResolveLabelVisibility(num, flag2, flag3);
                if (!flag4)
                {
                    return;
                }

                string text = string.Empty;
                Point point = new Point(0.0, 0.0);
                Vector linkDirection = new Vector(1.0, 0.0);
                switch (lcSegmentType)
                {
                    case ConnectorKind.Link:
                        text = GetLCLabelText(lc, false, 0);
                        point = lc.GetMidpoint();
                        linkDirection = lc.GetMidpointDirection();
                        break;
                    case ConnectorKind.Segment:
                        text = GetLCLabelText(lc, isGraphSegment: true, segmentIndex);
                        point = lc.GetEndPoints()[segmentIndex];
                        linkDirection = lc.GetEndVectors()[segmentIndex];
                        break;
                    case ConnectorKind.EvalSegment:
                        text = GetLC_LinkEvalSegmentLabelText(lc, segmentIndex, laneID);
                        point = lc.GetStartPoints()[segmentIndex];
                        linkDirection = lc.GetStartVectors()[segmentIndex];
                        if (laneID > 0)
                        {
                            point = OffsetLabelPoint(lc, point, linkDirection, laneID);
                        }

                        break;
                }

                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                // Only the part before the first '/' is tested for zero. For example, "0 / 12"
                // counts as zero and is hidden when HideZeroValueLabels is set.
                string source = text.Split(new char[1] { '/' }, StringSplitOptions.RemoveEmptyEntries)[0].Trim();
                if (GetCurrentContext().HideZeroValueLabels && AppUtilities.IsNumeric(source) && Convert.ToSingle(source) == 0f)
                {
                    return;
                }

                // isCL picks the link label font size, and otherwise the connector one. This is
                // chosen by the caller, not by whether the link is a connector.
                int num2 = GetCurrentContext().LinkLabelFontSize;
                if (!isCL)
                {
                    num2 = GetCurrentContext().ConnectorLabelFontSize;
                }

                Color color = GetLabelColor(lc, lcSegmentType, segmentIndex, laneID, flag);
                // Labels go inside the link when the setting asks for it or when a single lane is
                // labelled.
                bool flag5 = GetCurrentContext().PlaceLinkConnectorLabelsInside || laneID > 0;
                SolidColorBrush value2;
                if (flag && GetCurrentContext().UseCustomConnectorLabelColor)
                {
                    Brush brush = GetRenderPens().GetConnectorLabelBrush();
                    value2 = (SolidColorBrush)brush;
                }
                else if (!flag && GetCurrentContext().UseCustomLinkLabelColor)
                {
                    Brush brush = GetRenderPens().GetLinkLabelBrush();
                    value2 = (SolidColorBrush)brush;
                }
                else
                {
                    // Without a custom brush the text takes the link's pen colour. When placed
                    // inside, it takes a colour chosen to contrast with that pen colour.
                    Color value = flag5 ? NetworkPalette.GetContrastingTextColor(color) : color;
                    Brush brush = NetworkPalette.GetCachedBrush(value, 0.5);
                    value2 = (SolidColorBrush)brush;
                }

                // Only non-connector links not manually shown can be hidden this way, and only
                // when the setting is on and the text is wider than 85% of the centre line.
                bool flag6 = !flag && !flag3 && GetCurrentContext().HideLabelsOnShortLinks && IsLabelFitting(lc, text, lcSegmentType, segmentIndex, laneID, num2, value2, flag5);
                if (flag6)
                {
                    return;
                }

                // The outline contrasts with the text when the label is inside the link, and takes
                // the background colour when it is outside. Connectors pass 0.75 instead of 1.0 as
                // the ratio cap.
                Brush anotherColor = (flag5 ? ContrastingBrush(value2) : NetworkPalette.GetCachedBrush(GetCurrentContext().NetworkBackgroundColor, 0.5));
                double maxFontSizeRatio = (flag ? 0.75 : 1.0);
                if (flag5)
                {
                    DrawLinkLabelText(dv_parent, text, point, linkDirection, lc, lcSegmentType, segmentIndex, laneID, flag, num2, value2, anotherColor, maxFontSizeRatio);
                }
                else
                {
                    DrawConnectorLabelText(dv_parent, text, point, linkDirection, lc, flag, num2, value2, anotherColor, maxFontSizeRatio);
                }
            }
            catch (Exception ex)
            {
                LogBroker.PublishError(this, "Error in CreateLabelVisual!", ex);
            }
        }

        /// <summary>
        /// Uses the same pen choice as the drawn line so the label colour matches it. Falls back to
        /// the background colour when the brush is not a solid colour.
        /// </summary>
        private Color GetLabelColor(LinkModel lc, ConnectorKind segType, int segIndex, int laneID, bool isConnector)
        {
            Pen pen;
            if (segType == ConnectorKind.Segment)
            {
                pen = (isConnector ? GetRenderPens().GetConnectorPen() : GetRenderPens().GetLinkPen());
            }
            else if (segType == ConnectorKind.EvalSegment)
            {
                pen = (isConnector ? GetRenderPens().GetConnectorPen() : GetRenderPens().GetLinkPen());
                int connectorID = lc.GetLaneDistance(segIndex);
                pen = SelectLinkConnectorPen(pen, lc, connectorID, laneID);
            }
            else
            {
                // Whole-link labels use the road line pen in centre-line display. In all-lanes
                // display-type mode they use the lane's display type when it has one, and
                // otherwise the link's display type.
                if (GetCurrentContext().LinkDisplay == LaneCategory.CenterLine)
                {
                    pen = GetRoadLinePen(lc);
                }
                else if (GetCurrentContext().LinkDisplay == LaneCategory.AllLanes && GetCurrentContext().GetLinkColorMode() == ConnectorDisplayMode.DisplayType && laneID > 0 && lc.GetTypeIdMap().ContainsKey(laneID))
                {
                    pen = Network.DisplayTypes[lc.GetTypeIdMap()[laneID]].GetOutlinePen();
                }
                else
                {
                    pen = Network.DisplayTypes[lc.DisplayTypeID].GetOutlinePen();
                }

                pen = SelectLinkConnectorPen(pen, lc, -1, laneID);
            }

            return (pen.Brush as SolidColorBrush)?.Color ?? GetCurrentContext().NetworkBackgroundColor;
        }

        /// <summary>
        /// Returns true when the label is too long for its centre line, and false when it fits or
        /// cannot be measured. When placed inside, the width is first scaled by the same height
        /// factor DrawLinkLabelText applies. For example, width 40 and height 10 in a 3.5 lane
        /// gives factor 0.252 and width 10.08. Against a centre line of 10, the limit is 8.5, so
        /// the result is true.
        /// </summary>
        private bool IsLabelFitting(LinkModel lc, string labelText, ConnectorKind segType, int segIndex, int laneID, double minLabelFontSize, Brush textColorBrush, bool placeLabelInside)
        {
            Tuple<double, double> singleLineLabelSize = MeasureText(labelText, minLabelFontSize, textColorBrush, TextAlignment.Center);
            if (singleLineLabelSize.Item1 <= 0.0 || singleLineLabelSize.Item2 <= 0.0)
            {
                return false;
            }

            double num = singleLineLabelSize.Item1;
            if (placeLabelInside)
            {
                double laneWidth = GetLaneWidth(lc, laneID, isConnectorLink: false);
                num *= Math.Min(1.0, laneWidth * 0.72 / singleLineLabelSize.Item2);
            }

            // A piece with no centre line has length 0, so any measured label counts as too long.
            return num > GetCenterLineLength(lc, segType, segIndex) * 0.85;
        }

        private void DrawLinkLabelText(DrawingVisual dv_parent, string labelText, Point labelTextPoint, Vector linkDirection, LinkModel lc, ConnectorKind segType, int segIndex, int laneID, bool isConnectorLink, double labelFontSize, Brush textColorBrush, Brush anotherColor, double maxFontSizeRatio)
        {
            if (dv_parent == null || lc == null || string.IsNullOrEmpty(labelText) || labelFontSize <= 0.0)
            {
                return;
            }

            double laneWidth = GetLaneWidth(lc, laneID, isConnectorLink);
            double linkLength = GetCenterLineLength(lc, segType, segIndex);
            if (laneWidth <= 0.0 || linkLength <= 0.0)
            {
                return;
            }

            Tuple<double, double> singleLineLabelSize = MeasureText(labelText, labelFontSize, textColorBrush, TextAlignment.Center);
            if (singleLineLabelSize.Item1 <= 0.0 || singleLineLabelSize.Item2 <= 0.0)
            {
                return;
            }

            // num is the scale at which text height fills 72% of the lane, and num2 the scale at
            // which text width fills 85% of the centre line. For example, size 12 measuring 30 by
            // 10 on a 3.5 lane 20 long gives num 0.252 and num2 0.567, so the size becomes 3.024.
            // The label is never enlarged.
            double num = laneWidth * 0.72 / singleLineLabelSize.Item2;
            double num2 = linkLength * 0.85 / singleLineLabelSize.Item1;
            double val = Math.Min(1.0, num);
            // For a connector where the length limit would shrink the text further than the height
            // limit, length is ignored and the label is moved right by a quarter lane.
            bool flag = isConnectorLink && num2 < val;
            double val2 = (flag ? val : Math.Min(val, num2));
            // Below 0.1 the text would be too small to draw, so the label is skipped.
            double lineSpacing = labelFontSize * val2;
            if (lineSpacing <= 0.1)
            {
                return;
            }

            Point pt = labelTextPoint;
            if (flag)
            {
                double legnthForShrink = ((laneID > 0) ? laneWidth : ((lc.NumofLanes > 0) ? (laneWidth / lc.NumofLanes) : laneWidth));
                pt = RoadGeometry.OffsetPointRight(labelTextPoint, linkDirection, legnthForShrink * 0.25);
            }

            // The outline width is 8% of the scaled size, at least 0.02 and at most the ratio cap.
            // At size 3.024 with cap 1 it is about 0.24.
            double minShadowWidth = Math.Min(maxFontSizeRatio, Math.Max(lineSpacing * 0.08, 0.02));
            TextLabelStyle labelStyle = new TextLabelStyle(lineSpacing, textColorBrush);
            labelStyle.SetTextAlignment(TextAlignment.Center);
            labelStyle.SetOutlineBrush(anotherColor);
            labelStyle.SetLineSpacing(minShadowWidth);
            AttachVisual(dv_parent, DrawingHelper.CreateFormattedText(labelText, pt, labelStyle), pt, linkDirection);
        }

        /// <summary>
        /// Places the label outside the link, beside it, at its configured size. It goes right of
        /// the link when lane markings are on, and left otherwise.
        /// </summary>
        private void DrawConnectorLabelText(DrawingVisual dv_parent, string labelText, Point labelTextPoint, Vector linkDirection, LinkModel lc, bool isConnectorLink, double labelFontSize, Brush textColorBrush, Brush anotherColor, double maxFontSizeRatio)
        {
            if (dv_parent == null || lc == null || string.IsNullOrEmpty(labelText) || labelFontSize <= 0.0)
            {
                return;
            }

            Tuple<double, double> singleLineLabelSize = MeasureText(labelText, labelFontSize, textColorBrush, TextAlignment.Center);
            double laneWidth = GetLaneWidth(lc, 0, isConnectorLink);
            double laneWidth2 = ((lc.NumofLanes > 0) ? (laneWidth / lc.NumofLanes) : laneWidth);
            if (laneWidth <= 0.0 || laneWidth2 <= 0.0)
            {
                return;
            }

            double num = laneWidth2 * 0.12;
            // The offset is half the total width, a 12% per-lane gap and half the text height. For
            // width 7 with 2 lanes and text height 2, that is 3.5 + 0.42 + 1 = 4.92.
            double offsetDistance = laneWidth / 2.0 + num + singleLineLabelSize.Item2 / 2.0;
            Point pt = (GetCurrentContext().GetLaneMarkingsEnabled() ? RoadGeometry.OffsetPointRight(labelTextPoint, linkDirection, offsetDistance) : RoadGeometry.OffsetPointLeft(labelTextPoint, linkDirection, offsetDistance));
            TextLabelStyle labelStyle = new TextLabelStyle(labelFontSize, textColorBrush);
            labelStyle.SetTextAlignment(TextAlignment.Center);
            labelStyle.SetOutlineBrush(anotherColor);
            labelStyle.SetLineSpacing(maxFontSizeRatio);
            AttachVisual(dv_parent, DrawingHelper.CreateFormattedText(labelText, pt, labelStyle), pt, linkDirection);
        }

        /// <summary>
        /// Moves the point from the link centre to the middle of the 1-based lane, counting from
        /// the left edge at -width/2. For lane widths {3, 4} and width 7, lane 2 gives -3.5 + 3 + 2
        /// = 1.5 to the right. An out-of-range lane leaves the point unchanged.
        /// </summary>
        private static Point OffsetLabelPoint(LinkModel lc, Point segLineCenterPoint, Vector linkDirection, int laneID)
        {
            int num = laneID - 1;
            if (num < 0 || num >= lc.GetLanewidths().Count)
            {
                return segLineCenterPoint;
            }

            double num2 = (0.0 - lc.GetTotalLaneWidth()) / 2f;
            for (int i = 0; i < num; i++)
            {
                num2 += lc.GetLanewidths()[i];
            }

            num2 += lc.GetLanewidths()[num] / 2f;
            return RoadGeometry.OffsetPointRight(segLineCenterPoint, linkDirection, num2);
        }

        /// <summary>
        /// Returns the 1-based lane's own width. Otherwise it returns the full link width, capped
        /// for connectors by the connector's width at its to-link end when that is positive.
        /// </summary>
        private static double GetLaneWidth(LinkModel lc, int lane, bool isConnectorLink)
        {
            if (lane > 0 && lane <= lc.GetLanewidths().Count)
            {
                return lc.GetLanewidths()[lane - 1];
            }

            double val = lc.GetTotalLaneWidth();
            if (isConnectorLink && lc.GetTotalLaneWidthBL() > 0f)
            {
                val = Math.Min(val, lc.GetTotalLaneWidthBL());
            }

            return val;
        }

        /// <summary>
        /// Segments measure their side distance map and evaluation segments their main distance
        /// map. Anything else, including an out-of-range index, measures the whole polyline. Fewer
        /// than two points yields 0.
        /// </summary>
        private static double GetCenterLineLength(LinkModel lc, ConnectorKind segType, int segIndex)
        {
            List<Point> list = null;
            if (segType == ConnectorKind.Segment && segIndex >= 0 && segIndex < lc.GetSideDistanceMaps().Count)
            {
                list = lc.GetSideDistanceMaps()[segIndex].Values.ToList();
            }
            else if (segType == ConnectorKind.EvalSegment && segIndex >= 0 && segIndex < lc.GetMainDistanceMaps().Count)
            {
                list = lc.GetMainDistanceMaps()[segIndex].Values.ToList();
            }
            else
            {
                list = lc.GetPolyline();
            }

            return (list != null && list.Count > 1) ? RoadGeometry.GetPolylineLength(list) : 0.0;
        }

        internal static bool ResolveLabelVisibility(bool showLabelFromSetting, bool isManuallyHiddenLink, bool isManuallyShownLink)
        {
            if (isManuallyShownLink)
            {
                return true;
            }

            if (isManuallyHiddenLink)
            {
                return false;
            }

            return showLabelFromSetting;
        }

        /// <summary>
        /// Runs only in speed display mode for a shown, recalculating link whose polyline has at
        /// least two points.
        /// </summary>
        private void DrawSpeedZones(DrawingContext dc, LinkModel lc)
        {
            if (GetCurrentContext().GetLinkColorMode() != ConnectorDisplayMode.Speed || !lc.ShowVehicle || !lc.GetNeedsRecalc() || lc.GetPolyline().Count < 2)
            {
                return;
            }

            // Cumulative distance along the link polyline. The same array clips both lane edges,
            // so edge points are located by centre-line distance.
            double[] array = new double[lc.GetPolyline().Count];
            for (int i = 1; i < array.Length; i++)
            {
                array[i] = array[i - 1] + RoadGeometry.GetDistance(lc.GetPolyline()[i - 1], lc.GetPolyline()[i]);
            }

            ColorScale lC_colorPens = GetCurrentContext().GetSpeedColorScale();
            // Lane keys in the segment map are 1-based. Lanes with no entries are skipped.
            for (int lane = 0; lane < lc.NumofLanes; lane++)
            {
                if (!lc.GetSegmentsByKey().TryGetValue(lane + 1, out List<PathSegment> value))
                {
                    continue;
                }

                // A lane lies between the inner outline or the previous lane-change shape on one
                // side, and the right edge or its own lane-change shape on the other.
                List<Point> list = ((lane == 0) ? lc.GetInnerOutline() : lc.GetLaneChangeShapes()[lane - 1]);
                List<Point> list2 = ((lane == lc.NumofLanes - 1) ? lc.GetRightEdgePoints() : lc.GetLaneChangeShapes()[lane]);
                if (list.Count < 2 || list2.Count < 2)
                {
                    continue;
                }

                // Only pieces with positive speed are filled. Each is clipped by its StartDistance
                // and GetDuration value on both edges.
                foreach (PathSegment item in value)
                {
                    if (OutputMeasure.IsPositive(item.Speed))
                    {
                        List<Point> list3 = ClipPolylineToRange(list, array, item.StartDistance, item.GetDuration());
                        List<Point> list4 = ClipPolylineToRange(list2, array, item.StartDistance, item.GetDuration());
                        if (list3.Count < 2 || list4.Count < 2)
                        {
                            continue;
                        }

                        StreamGeometry streamGeometry = new StreamGeometry();
                        using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                        {
                            streamGeometryContext.BeginFigure(list3[0], isFilled: true, isClosed: true);
                            for (int j = 1; j < list3.Count; j++)
                            {
                                streamGeometryContext.LineTo(list3[j], isStroked: true, isSmoothJoin: true);
                            }

                            // The second edge is walked backwards so the two edges form one closed
                            // polygon around the lane piece.
                            for (int num = list4.Count - 1; num >= 0; num--)
                            {
                                streamGeometryContext.LineTo(list4[num], isStroked: true, isSmoothJoin: true);
                            }
                        }

                        streamGeometry.Freeze();
                        dc.DrawGeometry(lC_colorPens.GetPen(item.Speed).Brush, null, streamGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// Strokes the given line in speed colours, either for the whole link's speed pieces in
        /// Link mode or for one 1-based lane. Returns early for ZoneMode.None, a lane of 0 or less
        /// outside Link mode, or a lane with no speed pieces.
        /// </summary>
        private void DrawVehicleZones(DrawingContext dc, LinkModel lc, List<Point> dashedLinePointsList, int lane, ZoneMode apsType)
        {
            if (apsType == ZoneMode.None || GetCurrentContext().GetLinkColorMode() != ConnectorDisplayMode.Speed || !lc.ShowVehicle || !lc.GetNeedsRecalc() || dashedLinePointsList.Count < 2)
            {
                return;
            }

            List<PathSegment> list = null;
            if (apsType == ZoneMode.Link)
            {
                list = BuildSpeedSegments(lc);
            }
            else if (lane <= 0 || !lc.GetSegmentsByKey().TryGetValue(lane, out list))
            {
                return;
            }

            double[] array = new double[lc.GetPolyline().Count];
            for (int i = 1; i < array.Length; i++)
            {
                array[i] = array[i - 1] + RoadGeometry.GetDistance(lc.GetPolyline()[i - 1], lc.GetPolyline()[i]);
            }

            ColorScale lC_colorPens = GetCurrentContext().GetSpeedColorScale();
            foreach (PathSegment item in list)
            {
                if (!OutputMeasure.IsPositive(item.Speed))
                {
                    continue;
                }

                List<Point> list2 = ClipPolylineToRange(dashedLinePointsList, array, item.StartDistance, item.GetDuration());
                if (list2.Count < 2)
                {
                    continue;
                }

                StreamGeometry streamGeometry = new StreamGeometry();
                using (StreamGeometryContext streamGeometryContext = streamGeometry.Open())
                {
                    streamGeometryContext.BeginFigure(list2[0], isFilled: false, isClosed: false);
                    for (int j = 1; j < list2.Count; j++)
                    {
                        streamGeometryContext.LineTo(list2[j], isStroked: true, isSmoothJoin: true);
                    }

                    // The arrow is added only to a piece whose GetDuration value equals the link
                    // length within 1e-6, and only when the arrow rule allows it for this lane.
                    if (Math.Abs(item.GetDuration() - lc.Length) < 1E-06 && ShouldDrawDirectionArrow(lc, lane))
                    {
                        DrawArrowHead(streamGeometryContext, lc, dashedLinePointsList);
                    }
                }

                streamGeometry.Freeze();
                dc.DrawGeometry(null, lC_colorPens.GetPen(item.Speed), streamGeometry);
            }
        }
    }
}
