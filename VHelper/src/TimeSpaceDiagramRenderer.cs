/*
 * Renders a time-distance chart into the DrawingVisual supplied by the NetworkRenderContext.
 * RenderAll draws the vehicle trajectories first, then the signal-state bars, then the time axis,
 * and each one is added as a child visual of the same canvas. Horizontally, every routine maps
 * time inside the VehicleRecordStartTime..VehicleRecordEndTime window onto 0..(time scale × window
 * length). Vertically, it maps distance onto 0..(distance scale × maximum distance), and it
 * reverses that range unless PlotVehicleRecordDown is set. The network, file, settings and styles
 * are fetched from the context on every property access, so nothing is kept between renders.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using VHelper;

/// <summary>
/// 车辆时空轨迹图绘制
/// </summary>
public sealed class TimeSpaceDiagramRenderer : DiagramRendererBase
{
    /// <summary>
    /// Source of the network, target visual, loaded file and display settings; every property below
    /// reads through it.
    /// </summary>
    private readonly NetworkRenderContext renderContext;

    /// <summary>
    /// 绘制车辆时空轨迹
    /// </summary>
    public TimeSpaceDiagramRenderer(NetworkRenderContext drawingVisualHelper)
    {
        renderContext = drawingVisualHelper;
    }

    private VHelper.VISSIMNetwork VISSIMNetwork => renderContext.GetNetwork();

    private DrawingVisual DrawCanvas => renderContext.GetVisual();

    private VHelperFile VHelperFile => renderContext.VHelperFile;

    private DisplaySettings Setting => renderContext.GetSettings();

    /// <summary>
    /// Default pens come from the legend builder of the current settings; DrawVehicleRecordPath
    /// swaps them for palette pens when the configured path colours differ.
    /// </summary>
    private RenderStyles SettingDA => renderContext.GetSettings().GetLegendBuilder();


    /// <summary>
    /// The call order sets the stacking order: trajectories are added first, so the
    /// half-transparent signal bars and the axis appear on top of them.
    /// </summary>
    public void RenderAll()
    {

        DrawVehicleRecordPath();
        DrawTimeSpaceSignalGroups();
        DrawTSTime();
    }

    /// <summary>
    /// 绘制车辆时空轨迹
    /// </summary>
    private void DrawVehicleRecordPath()
    {
        // The chart height uses the longer of the two path distances, e.g. 800 and 650 give 800,
        // so distances from either path map into one vertical range.
        var maxValue=Math.Max(VISSIMNetwork.VehicleRecordPath1Distance, VISSIMNetwork.VehicleRecordPath2Distance);

        // 图框区域
        var scaleDistance = Setting.VehicleRecordDistanceScale*maxValue;
        var startTime = VHelperFile.VehicleRecordStartTime;
        var endTime = VHelperFile.VehicleRecordEndTime;

        // Window length in seconds; with start 3600 and end 4500 this is 900, and a time scale of
        // 2 gives a chart width of 1800.
        var totalSeconds = endTime - startTime;
        var scaleTime = Setting.VehicleRecordTimeScale*totalSeconds;
        var path1Color = SettingDA.GetBluePen();
        var path2Color = SettingDA.GetBlackPen();
        // The cast expects the default pen to carry a SolidColorBrush; when its colour differs
        // from the configured path colour, a 1-unit pen from the shared palette cache is used
        // instead.
        if (((System.Windows.Media.SolidColorBrush)path1Color.Brush).Color != Setting.TimeSpacePath1Color)
        {
            path1Color = Views.NetworkPalette.GetCachedPen(Setting.TimeSpacePath1Color, 1);
        }             
        if (((System.Windows.Media.SolidColorBrush)path2Color.Brush).Color != Setting.GetTimeSpacePath2Color())
        {
            path2Color = Views.NetworkPalette.GetCachedPen(Setting.GetTimeSpacePath2Color(), 1);
        }                                 
        // Each vehicle record of either path becomes its own DrawingVisual on the canvas.
        foreach (var p in VISSIMNetwork.VehicleRecordsPath1)
        {
            DrawVehicleRecord(p, maxValue, scaleDistance, totalSeconds, scaleTime, path1Color, VISSIMNetwork.VehiclRecordIsStart_to_EndPath1);
        }
        foreach (var p in VISSIMNetwork.VehicleRecordsPath2)
        {
            DrawVehicleRecord(p, maxValue, scaleDistance, totalSeconds, scaleTime, path2Color, VISSIMNetwork.VehicleRecordIsStart_to_EndPath2);
        }
    }

    /// <summary>
    /// 绘制单辆车的时空轨迹
    /// </summary>
    /// <param name="record"></param>
    /// <param name="maxDistance"></param>
    /// <param name="scaleDistance"></param>
    /// <param name="totalSeconds"></param>
    /// <param name="scaleTime"></param>
    /// <param name="pathPen"></param>
    /// <param name="traversed">The record's path's table of vehicles that ran it from begin to end.</param>
    private void DrawVehicleRecord(KeyValuePair<long, Dictionary<float, double>> record, double maxDistance,
        double scaleDistance, double totalSeconds, double scaleTime, System.Windows.Media.Pen pathPen, Dictionary<long, bool> traversed)
    {
        var path = record.Value;
        var startTime = VHelperFile.VehicleRecordStartTime;
        var endTime = VHelperFile.VehicleRecordEndTime;
        // A record with fewer than two points cannot form a line segment, so it is skipped.
        if (path.Count < 2)
            return;
        // With the begin-to-end option on, only vehicles whose key appears in their path's
        // traversed table are drawn.
        if (Setting.PlotVehicleRecordTraversedBegin2End &&
            !traversed.ContainsKey(record.Key))
            return;                     
        // i counts accepted points, not all points, so the first point inside the window starts
        // the figure even when earlier points were skipped.
        var i = 0;
        var v = new System.Windows.Media.DrawingVisual();
        var bv = v.RenderOpen();

        // 绘制车辆轨迹
        System.Windows.Media.StreamGeometry sg = new System.Windows.Media.StreamGeometry();
        var sgc = sg.Open();
        foreach (var point in path)
        {
            var time = point.Key;
            var distance = point.Value;
            // Points outside the window are dropped rather than clamped, so the line starts and
            // ends at the first and last recorded points inside the window.
            if (time < startTime || time > endTime)
                continue;
            // Elapsed seconds map from 0..totalSeconds onto 0..scaleTime; with the numbers above,
            // time 3600 lands at x = 0 and time 4500 at x = 1800.
            var t = RoadGeometry.InterpolateClamped(time - startTime, 0, totalSeconds, 0, scaleTime, false);
            double d1 = 0;
            // In down mode distance 0 sits at the top (y = 0) and the maximum distance at
            // scaleDistance; otherwise the target range is swapped, so distance grows upward.
            if (Setting.PlotVehicleRecordDown)
            {
                d1 = RoadGeometry.InterpolateClamped(distance, 0, maxDistance, 0, scaleDistance, false);
            }
            else
            {
                d1 = RoadGeometry.InterpolateClamped(distance, 0, maxDistance, scaleDistance, 0, false);
            }

            // The figure is begun unfilled and open, and each later point adds a stroked segment.
            if (i == 0) // L锚点
                sgc.BeginFigure(new System.Windows.Point(t, d1), false, false);
            else
                sgc.LineTo(new System.Windows.Point(t, d1), true, true);
            i++;
        }

        // Closing the context commits the geometry, and freezing the geometry and the drawing
        // makes them unmodifiable from here on.
        sgc.Close();
        sg.Freeze();
        // The brush argument fills nothing visible, because the figure was begun unfilled; only
        // the pen stroke shows.
        bv.DrawGeometry(pathPen.Brush, pathPen,
            sg);
        bv.Close();
        v.Drawing.Freeze(); // 绘图属性冻结

        // The vehicle key is stored in the visual's Tag as a RecordKey, so a visual taken from the
        // canvas can be matched to its vehicle.
        RecordKey bind = new RecordKey();
        bind.ID = record.Key;
        v.SetValue(System.Windows.FrameworkElement.TagProperty, bind);

        DrawCanvas.Children.Add(v);
    }

    /// <summary>
    /// 画 时距图的时间轴
    /// </summary>
    private void DrawTSTime()
    {
        // The axis sits 30 units below the bottom of the distance range and runs 30 units past the
        // last mapped time.
        var maxValue = Math.Max(VISSIMNetwork.VehicleRecordPath1Distance, VISSIMNetwork.VehicleRecordPath2Distance);
        var scaleDistance = Setting.VehicleRecordDistanceScale*maxValue;
        var startTime = VHelperFile.VehicleRecordStartTime;
        var endTime = VHelperFile.VehicleRecordEndTime;
        var totalSeconds = endTime - startTime;
        var scaleTime = Setting.VehicleRecordTimeScale*totalSeconds;

        // 图框区域
        var start = new System.Windows.Point(0, scaleDistance + 30);
        var end = new System.Windows.Point(scaleTime + 30, scaleDistance + 30);

        DrawingHelper.AddLine(DrawCanvas, start, end, SettingDA.GetBlackPen());
        // The arrow points along +x at the right end of the axis, with size 25.
        DrawingHelper.AddArrow(DrawCanvas, end, new System.Windows.Vector(1, 0), SettingDA.GetBlackPen(), 25d);// x轴

        // The axis caption is placed 40 units below the arrow tip, centred.
        DrawingHelper.AddText(DrawCanvas, "时间(Hms)", RoadGeometry.OffsetPoint(end, 0d, 40d),
            Setting.TSLabelTimeFontSize,System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);

        // Labels every 60 seconds from the start time, and the end time itself gets none; a
        // 900-second window starting at 3600 gives 15 labels, 3600 to 4440, each showing the
        // absolute time.
        for (var i = startTime; i < endTime; i += 60)
        {
            var l = RoadGeometry.InterpolateClamped(i - startTime, 0, totalSeconds, 0, scaleTime, false);// 映射到指定区域
            var locate = new System.Windows.Point(l, scaleDistance + 30);// 加偏移量
            DrawingHelper.AddText(DrawCanvas, i.ToString(), RoadGeometry.OffsetPoint(locate, 0d, 40d),Setting.TSLabelTimeFontSize, 
                System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
        }
    }

    /// <summary>
    /// 绘制信号灯组状态
    /// </summary>
    private void DrawTimeSpaceSignalGroups()
    {
        var maxValue = Math.Max(VISSIMNetwork.VehicleRecordPath1Distance, VISSIMNetwork.VehicleRecordPath2Distance);
        var scaleDistance = Setting.VehicleRecordDistanceScale*maxValue;
        var startTime = VHelperFile.VehicleRecordStartTime;
        var endTime = VHelperFile.VehicleRecordEndTime;
        var totalSeconds = endTime - startTime;
        var scaleTime = Setting.VehicleRecordTimeScale*totalSeconds;

        // 图框区域
        foreach (var path1 in VISSIMNetwork.SignalGroupsRecordPath1)
        {
            // Each group's position along path 1 is looked up under the same key in
            // SignalGroupsLocationPath1; a key missing there throws KeyNotFoundException.
            var dSteps = VISSIMNetwork.SignalGroupsLocationPath1[path1.Key];

            var signalRecords = path1.Value;

            // Records are read by index in key order; each state lasts from its own time to the
            // next record's time, and the last one runs to the window end, e.g. records at 3600
            // and 3630 with end 4500 give bars 3600–3630 and 3630–4500.
            var c = signalRecords.Count;
            for (var i = 0; i < c; i++)
            {
                var signalStatus = signalRecords.Values[i];
                var startTime1 = signalRecords.Keys[i];
                float endTime1 = endTime;
                if (i < signalRecords.Count - 1)
                {
                    endTime1 = signalRecords.Keys[i + 1];
                }

                // Status text is matched case-insensitively; a null status counts as empty and
                // falls through to the default light-green pen.
                var status = (signalStatus ?? string.Empty).ToLowerInvariant();
                var pen = SettingDA.GetLightGreenPen();
                // "redamber" is tested before "amber" because it also contains "amber"; a status
                // containing "actuated" takes precedence over both.
                if (status.Contains("actuated"))
                {
                    pen = SettingDA.GetYellowPen();
                }
                else if (status.Contains("redamber"))
                {
                    pen = SettingDA.GetRedPen();
                }else if (status.Contains("amber"))
                {
                    pen = SettingDA.GetGrayPen();
                }
                else if (status.Contains("red"))
                {
                    pen = SettingDA.GetRedPen();
                }

                var drawingVisual = new System.Windows.Media.DrawingVisual();
                var drawingContext = drawingVisual.RenderOpen();

                // Both bar ends use the same time mapping as the trajectories, so bars line up
                // with the vehicle lines.
                var st = RoadGeometry.InterpolateClamped(startTime1 - startTime, 0, totalSeconds, 0, scaleTime, false);
                var et = RoadGeometry.InterpolateClamped(endTime1 - startTime, 0, totalSeconds, 0, scaleTime, false);
                var dis = 0.0;
                if (Setting.PlotVehicleRecordDown)
                {
                    dis = RoadGeometry.InterpolateClamped(dSteps, 0, maxValue, 0, scaleDistance, false);
                }
                else
                {
                    dis = RoadGeometry.InterpolateClamped(dSteps, 0, maxValue, scaleDistance, 0, false);
                }                

                // The label is drawn only once per group, at its first record, 30 units left of
                // the chart, right-aligned and raised by half the font size.
                if (i == 0)
                {
                    var locate = new System.Windows.Point(-30, dis - Setting.TSLabelTimeFontSize / 2);
                    var ids = path1.Key;
                    // The key must contain "-": the text before it is the controller number, e.g.
                    // "12-3" gives "12". Without "-" Substring throws, and a non-numeric prefix
                    // makes ToInt64 throw.
                    var ide = ids.Substring(0, ids.IndexOf("-"));
                    var id = System.Convert.ToInt64(ide);
                    // Known controllers are labelled like "[12]Name"; unknown ones only like
                    // "[12]".
                    if (VISSIMNetwork.SignalControllers.ContainsKey(id))
                    {
                        ide = "[" + ide + "]" + VISSIMNetwork.SignalControllers[id].Name;
                    }
                    else
                    {
                        ide = "[" + ide + "]";
                    }
                    DrawingHelper.AddText(DrawCanvas, ide,locate,
                        Setting.TSLabelTimeFontSize,System.Windows.Media.Brushes.Black ,
                        System.Windows.TextAlignment.Right);
                }
                // Each bar is 10 units tall, with its top edge at the group's distance, and it
                // spans st to et.
                System.Windows.Point startPoint = new System.Windows.Point(st, dis); // 左上
                drawingContext.DrawRectangle(pen.Brush, SettingDA.GetGrayPen(), new System.Windows.Rect(startPoint,
                    new System.Windows.Size(et - st, 10)));

                drawingContext.Close();
                // Half opacity lets the trajectories under a bar stay visible.
                drawingVisual.Opacity = 0.5;
                drawingVisual.Drawing.Freeze();
                DrawCanvas.Children.Add(drawingVisual);
            }
        }
    }


}
