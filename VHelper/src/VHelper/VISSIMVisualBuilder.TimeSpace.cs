/*
 * Draws time-space and diagnostic graphics as WPF DrawingVisuals added to MainVisual: a
 * travel-time chart axis in four orientations, vehicle trajectories, signal-state bars and a time
 * axis on a time-space diagram, SSAM conflict markers, and run-error circles sized by their count.
 * The time-space builders each recompute the same scale. Distance is the longer of the two
 * recorded path distances times VehicleRecordDistanceScale, and time is the record window times
 * VehicleRecordTimeScale, so trajectories, signal bars and axis line up. BuildTimeSpaceVisuals
 * runs trajectories, then signals, then the axis. Each visual joins MainVisual.Children in call
 * order, so later ones render over earlier ones. Network, helperFile, Settings.Default and
 * MainVisual are read throughout, and error circles take value ranges from a caller-supplied
 * dictionary keyed by error type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using CorridorEditor;
using VHelper.Properties;

namespace VHelper {
    /// <summary>
    /// Drawing visual related functions within Execute function
    /// </summary>
    public partial class VISSIMVisualBuilder {
        /// <summary>
        /// Build Travel Time Axis DrawingVisual
        /// </summary>
        public void BuildTravelTimeChart_AxisDV(Point ptStart, double offsetStartDrawPos, double pathLength_draw, double ttSpan_draw, string orientation) {
            // The pen and unit label are shared by both axes of whichever orientation is chosen;
            // the unit label names the network's long-distance unit for the distance axis.
            Pen axisPen = BrushFactory.AxisPen;
            string unit = UnitConverter.GetUnitLabel(Network.LongDistanceUnit);

            // Orientation must equal one of four exact strings; any other value, including null,
            // falls through every branch and draws nothing. Screen y grows downward, so BottomUp
            // puts the time axis along y = pathLength_draw and the distance axis rising to y = 0.
            if (orientation == "BottomUp") {
                double height = pathLength_draw;
                // right
                Point pointRight = new Point(offsetStartDrawPos + 1.1 * ttSpan_draw, height);
                VisualFactory.AddLine(MainVisual, ptStart, pointRight, axisPen);
                VisualFactory.AddTick(MainVisual, pointRight, new Vector(1, 0), axisPen, 25);
                // Labels sit 40 units beyond the arrow end, below it here and above it in TopDown,
                // so the text clears the tick.
                VisualFactory.AddText(MainVisual, "s", GeometryHelper.Offset(pointRight, 0, 40), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
                // up
                Point pointUp = new Point(offsetStartDrawPos, 0);
                VisualFactory.AddLine(MainVisual, ptStart, pointUp, axisPen);
                VisualFactory.AddTick(MainVisual, pointUp, new Vector(0, -1), axisPen, 25);
                VisualFactory.AddText(MainVisual, unit, GeometryHelper.Offset(pointUp, -40, -20), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
            } else if (orientation == "TopDown") {
                // right
                Point pointRight = new Point(offsetStartDrawPos + 1.1 * ttSpan_draw, 0);
                VisualFactory.AddLine(MainVisual, ptStart, pointRight, axisPen);
                VisualFactory.AddTick(MainVisual, pointRight, new Vector(1, 0), axisPen, 25);
                VisualFactory.AddText(MainVisual, "s", GeometryHelper.Offset(pointRight, 0, -40), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
                // down
                double height = pathLength_draw;
                Point pointDown = new Point(offsetStartDrawPos, height);
                VisualFactory.AddLine(MainVisual, ptStart, pointDown, axisPen);
                VisualFactory.AddTick(MainVisual, pointDown, new Vector(0, 1), axisPen, 25);
                VisualFactory.AddText(MainVisual, unit, GeometryHelper.Offset(pointDown, -40, 20), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
            } else if (orientation == "LeftRight") {
                // In the horizontal orientations distance runs along x and time along y, so
                // offsetStartDrawPos becomes a y coordinate and the time axis is stretched by 1.2
                // rather than 1.1.
                double height = pathLength_draw;
                // right
                Point pointRight = new Point(height + 40, offsetStartDrawPos);
                VisualFactory.AddLine(MainVisual, ptStart, pointRight, axisPen);
                VisualFactory.AddTick(MainVisual, pointRight, new Vector(1, 0), axisPen, 25);
                VisualFactory.AddText(MainVisual, unit, GeometryHelper.Offset(pointRight, 0, -20), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
                // down
                Point pointUp = new Point(0, 1.2 * ttSpan_draw);
                VisualFactory.AddLine(MainVisual, ptStart, pointUp, axisPen);
                VisualFactory.AddTick(MainVisual, pointUp, new Vector(0, 1), axisPen, 25);
                VisualFactory.AddText(MainVisual, "s", GeometryHelper.Offset(pointUp, -40, 0), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
            } else if (orientation == "RightLeft") {
                // left
                Point pointLeft = new Point(0, offsetStartDrawPos);
                VisualFactory.AddLine(MainVisual, ptStart, pointLeft, axisPen);
                VisualFactory.AddTick(MainVisual, pointLeft, new Vector(-1, 0), axisPen, 25);
                VisualFactory.AddText(MainVisual, unit, GeometryHelper.Offset(pointLeft, 0, -40), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
                // down
                Point pointDown = new Point(pathLength_draw, 1.2 * ttSpan_draw);
                VisualFactory.AddLine(MainVisual, ptStart, pointDown, axisPen);
                VisualFactory.AddTick(MainVisual, pointDown, new Vector(0, 1), axisPen, 25);
                VisualFactory.AddText(MainVisual, "s", GeometryHelper.Offset(pointDown, 40, 0), helperFile.SpeedHeatmapTimeLabelFontSize, Brushes.Black, TextAlignment.Center);
            }
        }

        #region Time-Space Diagram Build

        /// <summary>
        /// Build Time-Space Visuals
        /// </summary>
        public void BuildTimeSpaceVisuals() {
            // Build Trajectories
            BuildTrajectoryDV();

            // Build Signals
            BuildTimeSpaceSignalsDV();

            // Build Time-Space Diagram Axis 
            BuildTimeSpaceAxisDV();
        }

        /// <summary>
        /// Build Vehile Record Trajectory DrawingVisul
        /// </summary>
        public void BuildTrajectoryDV() {
            // Taking the longer of the two recorded paths gives trajectories, signal bars and the
            // time axis one shared distance scale.
            double pathLength_real = Math.Max(Network.VehicleRecordPath1Distance, Network.VehicleRecordPath2Distance);
            double pathLength_draw = Settings.Default.VehicleRecordDistanceScale * pathLength_real;
            int timeStart = helperFile.VehicleRecordStartTime;
            int timeEnd = helperFile.VehicleRecordEndTime;
            // Example: start 600 and end 900 give a 300 s span; with a time scale of 2 it is drawn
            // 600 units wide.
            double ttSpan_real = timeEnd - timeStart;
            double ttSpan_draw = Settings.Default.VehicleRecordTimeScale * ttSpan_real;
            Pen p1 = BrushFactory.OutlinePen;
            Pen p2 = BrushFactory.AxisPen;
            // The cast expects the shared pen's brush to be a SolidColorBrush. When the configured
            // path color differs, a new one-unit pen in that color is made rather than changing
            // the shared pen.
            if (((SolidColorBrush)p1.Brush).Color != Settings.Default.TimeSpacePath1Color) {
                p1 = BrushFactory.CreatePen(Settings.Default.TimeSpacePath1Color, 1);
            }
            if (((SolidColorBrush)p2.Brush).Color != Settings.Default.TimeSpacePath2Color) {
                p2 = BrushFactory.CreatePen(Settings.Default.TimeSpacePath2Color, 1);
            }
            // Each entry maps a vehicle key to its time-to-distance record; only path 1 records
            // are plotted here.
            foreach (KeyValuePair<long, Dictionary<float, double>> vehRecord in Network.VehicleRecordsPath1) {
                PlotTrajectory(vehRecord, pathLength_real, pathLength_draw, ttSpan_real, ttSpan_draw, p1);
            }
        }

        /// <summary>
        /// Plot trajectory easing the calculation of actual draw location for critical elements
        /// </summary>
        public void PlotTrajectory(KeyValuePair<long, Dictionary<float, double>> vehRecord, double pathLength_real, double pathLength_draw, double ttSpan_real, double ttSpan_draw, Pen pen) {
            // Each record maps simulation time to distance travelled along the path.
            Dictionary<float, double> records = vehRecord.Value;

            int timeStart = helperFile.VehicleRecordStartTime;
            int timeEnd = helperFile.VehicleRecordEndTime;
            // A line needs at least two records; a vehicle with fewer adds no visual at all.
            if (records.Count < 2)
                return;

            // Record Is vehicle complete trajectory record, if need plot complete, skip this record.
            if (Settings.Default.PlotVehicleRecordTraversedBegin2End && !Network.VehiclRecordIsStart_to_EndPath1.ContainsKey(vehRecord.Key)) {
                return;
            }

            // index counts only in-window points, so the first point inside the time window starts
            // the figure even when earlier records fall outside it.
            int index = 0;
            DrawingVisual dv = new DrawingVisual();
            DrawingContext dc = dv.RenderOpen();
            StreamGeometry streamGeometry = new StreamGeometry();
            StreamGeometryContext sgc = streamGeometry.Open();
            // Points are joined in the dictionary's enumeration order.
            foreach (var record in records) {
                // Both bounds are inclusive: with a 600–900 window, records at 600 and at 900 are
                // drawn.
                if (record.Key >= timeStart && record.Key <= timeEnd) {
                    // Will only draw trajectory when time >= timeStart && time <= timeEnd
                    double xCoor = GeometryHelper.Rescale((double)(record.Key - timeStart), 0, ttSpan_real, 0, ttSpan_draw, false);
                    double yCoor = 0;
                    // With PlotVehicleRecordDown, distance 0 is at the top; otherwise the target
                    // range is reversed so distance 0 sits at the bottom. On a 1000-unit path
                    // drawn 1000 tall, distance 200 maps to y = 200 or y = 800.
                    if (Settings.Default.PlotVehicleRecordDown) {
                        yCoor = GeometryHelper.Rescale(record.Value, 0, pathLength_real, 0, pathLength_draw, false);
                    } else {
                        yCoor = GeometryHelper.Rescale(record.Value, 0, pathLength_real, pathLength_draw, 0, false);
                    }

                    // BeginFigure opens an unfilled, open polyline; each later point extends it
                    // with a stroked segment.
                    if (index == 0)
                        sgc.BeginFigure(new Point(xCoor, yCoor), false, false);
                    else
                        sgc.LineTo(new Point(xCoor, yCoor), true, true);

                    ++index;
                }
            }
            // The geometry context is closed before freezing, and freezing makes the geometry
            // read-only. If no record fell inside the window the geometry is empty but the visual
            // is still added.
            sgc.Close();
            streamGeometry.Freeze();
            // The pen's brush is also passed as fill, but the figure was begun as unfilled.
            dc.DrawGeometry(pen.Brush, pen, streamGeometry);
            dc.Close();
            dv.Drawing.Freeze();
            // The vehicle key is stored in the visual's Tag through a PlotTag, so the visual can
            // be matched back to its vehicle.
            PlotTag elt = new PlotTag();
            elt.ID = vehRecord.Key;
            dv.SetValue(FrameworkElement.TagProperty, elt);
            MainVisual.Children.Add(dv);
        }

        /// <summary>
        /// Build time-space diagram axis
        /// </summary>
        public void BuildTimeSpaceAxisDV() {
            // Same scale values as BuildTrajectoryDV, so the axis lines up with the plotted
            // trajectories.
            double pathLength_real = Math.Max(Network.VehicleRecordPath1Distance, Network.VehicleRecordPath2Distance);
            double pathLength_draw = Settings.Default.VehicleRecordDistanceScale * pathLength_real;
            int timeStart = helperFile.VehicleRecordStartTime;
            int timeEnd = helperFile.VehicleRecordEndTime;
            double ttSpan_real = timeEnd - timeStart;
            double ttSpan_draw = Settings.Default.VehicleRecordTimeScale * ttSpan_real;

            // The time axis runs 30 units below the bottom of the diagram and ends 30 units past
            // the time span.
            Point pointRight = new Point(0, pathLength_draw + 30);
            var endPoint = new Point(ttSpan_draw + 30, pathLength_draw + 30);
            VisualFactory.AddLine(MainVisual, pointRight, endPoint, BrushFactory.AxisPen);
            VisualFactory.AddTick(MainVisual, endPoint, new Vector(1, 0), BrushFactory.AxisPen, 25);
            VisualFactory.AddText(MainVisual, "TimeInSeconds", GeometryHelper.Offset(endPoint, 0, 40), Settings.Default.TSLabelTimeFontSize, Brushes.Black, TextAlignment.Center);

            // Labels every 60 seconds from timeStart, excluding timeEnd: a 600–900 window labels
            // 600, 660, 720, 780 and 840. An empty or reversed window gives no labels.
            for (int i = timeStart; i < timeEnd; i += 60) {
                // Labels use the same time mapping as trajectories, so each label sits under the
                // trajectory points of that second.
                double t = GeometryHelper.Rescale((double)(i - timeStart), 0, ttSpan_real, 0, ttSpan_draw, false);
                Point point = new Point(t, pathLength_draw + 30);
                VisualFactory.AddText(MainVisual, i.ToString(), GeometryHelper.Offset(point, 0, 40), Settings.Default.TSLabelTimeFontSize, Brushes.Black, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Time-Space Plot related Signal,Conflict Area
        /// </summary>
        public void BuildTimeSpaceSignalsDV() {

            // Limit only first lane
            double pathLength_real = Math.Max(Network.VehicleRecordPath1Distance, Network.VehicleRecordPath2Distance);
            double pathLength_draw = Settings.Default.VehicleRecordDistanceScale * pathLength_real;

            int timeStart = helperFile.VehicleRecordStartTime;
            int timeEnd = helperFile.VehicleRecordEndTime;
            double ttSpan_real = timeEnd - timeStart;
            double ttSpan_draw = Settings.Default.VehicleRecordTimeScale * ttSpan_real;

            // Each entry maps a signal group key to its status changes sorted by time; only path 1
            // groups are drawn. The key must also be in SignalGroupsLocationPath1, or the lookup
            // throws KeyNotFoundException.
            foreach (KeyValuePair<string, SortedList<float, string>> SG_LoicRecords in Network.SignalGroupsRecordPath1) {
                // Signal location
                double loc = Network.SignalGroupsLocationPath1[SG_LoicRecords.Key];
                SortedList<float, string> sls = SG_LoicRecords.Value;
                for (int i = 0; i < sls.Count; ++i) {
                    string status = sls.Values[i];
                    float ptIn = sls.Keys[i];
                    // Each status lasts until the next change; the last one runs to timeEnd, or
                    // has zero width if it starts after timeEnd. Example: Green at 600 then Amber
                    // at 630 with end 900 gives bars 600–630 and 630–900.
                    float ptOut = Math.Max(timeEnd, ptIn);
                    if (i < (sls.Count - 1)) {
                        ptOut = sls.Keys[i + 1];
                    }
                    // Green and Amber get their own pens; any other status uses the signal pen.
                    Pen p1 = BrushFactory.SignalPen;
                    if (status == "Green")
                        p1 = BrushFactory.GreenPen;
                    else if (status == "Amber")
                        p1 = BrushFactory.AmberPen;

                    DrawingVisual dv = new DrawingVisual();
                    var dc = dv.RenderOpen();
                    double xStart = GeometryHelper.Rescale((double)(ptIn - timeStart), 0, ttSpan_real, 0, ttSpan_draw, false);
                    double xEnd = GeometryHelper.Rescale((double)(ptOut - timeStart), 0, ttSpan_real, 0, ttSpan_draw, false);
                    double yCoor = 0;
                    // Same distance mapping as the trajectories, so the bar sits at the signal's
                    // position along the path.
                    if (Settings.Default.PlotVehicleRecordDown) {
                        yCoor = GeometryHelper.Rescale(loc, 0, pathLength_real, 0, pathLength_draw, false);
                    } else {
                        yCoor = GeometryHelper.Rescale(loc, 0, pathLength_real, pathLength_draw, 0, false);
                    }

                    // The group label is drawn once, beside the group's first status bar.
                    if (i == 0) {
                        // x = -30 with right alignment ends the label left of time zero, and
                        // subtracting half the font size centers it vertically on the bar's y.
                        Point tstart = new Point(-30, yCoor - Settings.Default.TSLabelTimeFontSize / 2);
                        string name = SG_LoicRecords.Key;
                        // The key's text before the first "-" must parse as a long: for "5-2" the
                        // label becomes "Sg5-" plus controller 5's name when known, else "Sg5". A
                        // key without "-" makes Substring throw, and non-numeric text makes
                        // Convert.ToInt64 throw.
                        name = name.Substring(0, name.IndexOf("-"));
                        long key = Convert.ToInt64(name);
                        if (Network.SignalControllers.ContainsKey(key))
                            name = "Sg" + name + "-" + Network.SignalControllers[key].Name;
                        else
                            name = "Sg" + name;

                        VisualFactory.AddText(MainVisual, name, tstart, Settings.Default.TSLabelTimeFontSize, Brushes.Black, TextAlignment.Right);
                    }

                    Point topLeft = new Point(xStart, yCoor);
                    // Each bar is 10 units tall, drawn downward from the location's y, with its
                    // width set by the status interval.
                    dc.DrawRectangle(p1.Brush, BrushFactory.SignalOutlinePen, new Rect(topLeft, new Size(xEnd - xStart, 10)));
                    dc.Close();
                    // Half opacity lets the trajectories beneath a bar show through.
                    dv.Opacity = 50 / 100.0;
                    dv.Drawing.Freeze();
                    MainVisual.Children.Add(dv);
                }
            }
        }
        #endregion
        #region SSAM Visual Build

        /// <summary>
        /// Build SSAM Analysis DrawingVisual
        /// </summary>
        internal void BuildSSAMConflictVisuals() {
            // Each conflict in the network gets one marker visual.
            foreach (var conflict in Network.SSAMConflicts) {
                AddConflictVisual(conflict);
            }
        }
        /// <summary>
        /// Build SSAM Conflict DrawingVisual
        /// </summary>
        internal void AddConflictVisual(SSAMConflict conflict) {
            // Draw it according to color and shape
            string shape = "square"; int size = 10;
            // The minimum-PET x is used as it stands, while its y is passed through TransformY
            // with the network bounds.
            double diagonalLength = GeometryHelper.TransformY((double)conflict.yMinPET, Network.Bounds);
            Point conflictLocation = new Point(conflict.xMinPET, diagonalLength);

            Color rectColor = GetConflictColor(conflict);

            // Conflict types other than LaneChange and RearEnd fall to the default and use the
            // crossing shape and size settings.
            switch (conflict.ConflictType) {
                case "LaneChange":
                    shape = Settings.Default.ConflictLaneChangeShape;
                    size = Settings.Default.ConflictLaneChangeShapeSize; break;
                case "RearEnd":
                    shape = Settings.Default.ConflictRearEndShape;
                    size = Settings.Default.ConflictRearEndShapeSize; break;
                case "Crossing":
                default:
                    shape = Settings.Default.ConflictCrossingShape;
                    size = Settings.Default.ConflictCrossingShapeSize; break;
            }
            DrawingVisual dv = CreateConflictShape(conflictLocation, shape, size, rectColor);
            // The conflict object itself is stored as the marker's Tag.
            dv.SetValue(FrameworkElement.TagProperty, conflict);

            MainVisual.Children.Add(dv);
        }


        internal DrawingVisual CreateConflictShape(Point midPoint, string shape, int rectSize, Color rectColor) {
            DrawingVisual dv = null;
            // The fill brush is made from the conflict color with 0.5 passed along; every shape is
            // given null for its pen.
            Brush fillColor = BrushFactory.CreateBrush(rectColor, 0.5);
            // "sublink-shape" gives a triangle, "rectangle" a square, and any other name a circle.
            switch (shape) {
                case "sublink-shape":
                    dv = VisualFactory.CreateTriangleVisual(midPoint, null, fillColor, rectSize);
                    break;
                case "rectangle":
                    // rectSize / 2 is integer division: size 11 gives offsets of 5, a 10-unit
                    // square around the midpoint.
                    Point topLeft = GeometryHelper.Offset(midPoint, -rectSize / 2, -rectSize / 2);
                    Point bottomRight = GeometryHelper.Offset(midPoint, rectSize / 2, rectSize / 2);
                    dv = VisualFactory.CreateRectangleVisual(topLeft, bottomRight, null, fillColor);
                    break;
                case "circle":
                default:
                    // Half the size is passed for both ellipse dimensions, again truncated for odd
                    // sizes.
                    dv = VisualFactory.CreateEllipseVisual(midPoint, rectSize / 2, rectSize / 2, null, fillColor, false);
                    break;
            }
            return dv;
        }

        #endregion

        /// <summary>
        /// Draws one sized, labelled circle for a run error, choosing its anchor point and fill by
        /// the prefix of ErrorType. A type with none of the four prefixes draws nothing.
        /// </summary>
        public void BuildVISSIMRunErrorDV(RunErrorMessage errorMessage, Dictionary<string, Tuple<double, double>> groupMinMax) {
            string errorType = errorMessage.ErrorType;
            string location = errorMessage.Location;

            // Draw for Connector
            if (errorType.StartsWith("Conn_")) {
                // Location reads "Connector:<id>", and the circle sits at position 0 of that
                // connector. An id missing from LinkConnectorsDict throws KeyNotFoundException.
                string laid = location.Replace("Connector:", string.Empty).Trim();
                LinkConnector conn = Network.LinkConnectorsDict[Convert.ToInt64(laid)];
                Point jPoint = conn.GetPoint(0);

                // Get Dynamic Size
                int ellipseSize = GetErrorEllipseDVSize(errorMessage, groupMinMax);
                DrawingVisual dv = VisualFactory.CreateEllipseVisual(jPoint, ellipseSize, ellipseSize, BrushFactory.OutlinePen, BrushFactory.ErrorPen.Brush, false);
                dv.SetValue(FrameworkElement.TagProperty, errorMessage);
                MainVisual.Children.Add(dv);
                // The error number, formatted with one decimal, is centered on the circle using
                // the circle size as its font size.
                VisualFactory.AddText(MainVisual, FormatHelper.FormatNumber(errorMessage.Number, 1), jPoint, ellipseSize, BrushFactory.ErrorTextPen.Brush, TextAlignment.Center);
            }
            // Draw for Link
            else if (errorType.StartsWith("Link_")) {
                // Location reads "Link:<id>  :  <pos>", split on a colon with two spaces each
                // side: "Link:12  :  35.5" places the circle at GetPoint(35.5) on link 12. A
                // location without that separator leaves one part, and reading splites[1] throws.
                string position = location.Replace("Link:", string.Empty);
                string[] splites = position.Split(new string[] { "  :  " }, StringSplitOptions.RemoveEmptyEntries);
                string laid = splites[0].Trim();
                string pos = splites[1].Trim();

                LinkConnector conn = Network.LinkConnectorsDict[Convert.ToInt64(laid)];
                Point jPoint = conn.GetPoint(Convert.ToDouble(pos));

                // Calculate error based on type and size,get dynamic size
                int ellipseSize = GetErrorEllipseDVSize(errorMessage, groupMinMax);
                // Link errors are filled with the amber brush; connector and travel-time errors
                // use the error brush.
                DrawingVisual dv = VisualFactory.CreateEllipseVisual(jPoint, ellipseSize, ellipseSize, BrushFactory.OutlinePen, BrushFactory.AmberPen.Brush, false);
                dv.SetValue(FrameworkElement.TagProperty, errorMessage);
                MainVisual.Children.Add(dv);
                VisualFactory.AddText(MainVisual, FormatHelper.FormatNumber(errorMessage.Number, 1), jPoint, ellipseSize, BrushFactory.ErrorTextPen.Brush, TextAlignment.Center);
            }
            // Draw for VehicleInput
            else if (errorType.StartsWith("Input_")) {
                string vin_no = location.Replace("VehicleInput:", string.Empty).Trim();
                // Vehicle inputs are keyed by their number followed by ":", and the circle sits at
                // the start of the input's link.
                VehicleInput vin = Network.VehicleInputs[vin_no + ":"];
                LinkConnector linkCon = Network.LinkConnectorsDict[vin.LinkID];
                Point jPoint = linkCon.GetPoint(0);

                // Get Dynamic Size
                int ellipseSize = GetErrorEllipseDVSize(errorMessage, groupMinMax);
                DrawingVisual dv = VisualFactory.CreateEllipseVisual(jPoint, ellipseSize, ellipseSize, BrushFactory.OutlinePen, BrushFactory.InputErrorPen.Brush, false);
                dv.SetValue(FrameworkElement.TagProperty, errorMessage);
                MainVisual.Children.Add(dv);
                // Input circles can grow to 36, so their label uses half the size plus 2 to stay
                // inside.
                VisualFactory.AddText(MainVisual, FormatHelper.FormatNumber(errorMessage.Number, 1), jPoint, ellipseSize / 2 + 2, BrushFactory.ErrorTextPen.Brush, TextAlignment.Center);
            }
            // Draw for Travel Time location
            else if (errorType.StartsWith("TT_")) {
                // Travel-time locations use the same "Link:<id>  :  <pos>" format as link errors.
                string position = location.Replace("Link:", string.Empty);
                string[] splites = position.Split(new string[] { "  :  " }, StringSplitOptions.RemoveEmptyEntries);
                string laid = splites[0].Trim();
                string pos = splites[1].Trim();

                LinkConnector linkCon = Network.LinkConnectorsDict[Convert.ToInt64(laid)];
                Point jPoint = linkCon.GetPoint(Convert.ToDouble(pos));

                // Get Dynamic Size
                int ellipseSize = GetErrorEllipseDVSize(errorMessage, groupMinMax);
                DrawingVisual dv = VisualFactory.CreateEllipseVisual(jPoint, ellipseSize, ellipseSize, BrushFactory.OutlinePen, BrushFactory.ErrorPen.Brush, false);
                dv.SetValue(FrameworkElement.TagProperty, errorMessage);
                MainVisual.Children.Add(dv);
                VisualFactory.AddText(MainVisual, FormatHelper.FormatNumber(errorMessage.Number, 1), jPoint, ellipseSize, BrushFactory.ErrorTextPen.Brush, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Get Error Ellipse Graphic IDV Size
        /// </summary>
        public int GetErrorEllipseDVSize(RunErrorMessage errorMessage, Dictionary<string, Tuple<double, double>> groupMinMax) {
            // Sizes range from 10 to 22, or from 10 to 36 for Input_ errors.
            int minSize = 10;
            int maxSize = 22;
            string errorType = errorMessage.ErrorType;
            if (errorType.StartsWith("Input_"))
                maxSize = 36;
            // 12 is returned when the error type has no entry in groupMinMax.
            int ellipseSize = 12;
            if (groupMinMax.ContainsKey(errorType)) {
                double minNumber = groupMinMax[errorType].Item1;
                double maxNumber = groupMinMax[errorType].Item2;
                // The error number is mapped from its group's min..max into the size range and
                // truncated to int: min 0, max 100 and number 50 give 16, or 23 for an Input_
                // error.
                ellipseSize = (int)GeometryHelper.Rescale(errorMessage.Number, minNumber, maxNumber, minSize, maxSize, true);
            }
            return ellipseSize;
        }



    }
}
