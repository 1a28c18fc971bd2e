/*
 * Moved aside from NodeDiagramRenderer.KronaGeometry.cs (out of the build): the queue-counter result
 * drawing and grouping, written for another version of QueueCounterRecord and of the turn geometry
 * behind ConnectorPath (FromVectorOrtho, ToVectorOrtho, FromPoint, TurnAngle, GetSortValue; the
 * ConnectorPath setters and getters SetFromVector, SetCenterPoint, SetTurnAngle, SetSortValue,
 * GetFromVectorOrtho ...), GeometryHelper.RotateVector180DecimalPlaces, GetKronaLocationPoint and
 * BrushFactory.DefaultPen / GetDelayLabel, which stand nowhere. Nothing built calls these members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

public sealed partial class NodeDiagramRenderer
{
    public static void DrawNodeResults(DrawingVisual drawingVisual, Point center, IEnumerable<QueueCounterRecord> results, double kronaStrokeThickness, int kronaPadding, Pen borderPen, double pixelsPerDip, Typeface labelFont, NodeDiagramOptions status)
    {
        List<QueueCounterRecord> list = results != null ? results.ToList() : new List<QueueCounterRecord>();
        if (list.Count == 0)
            return;
        var result = list[0];
        if (status.NodeDiagramLabel == "Delay" && status.ShowNodeResultsByApproach)
        {
            var iv = result.FromVector;
            if (status.NodeOrthogonalize)
                iv = result.FromVectorOrtho;
            long totalVolume = list.Sum(x => x.Volume);
            double delay = 0;
            if (totalVolume > 0)
            {
                double totalDelay = list.Sum(x => x.Delay * x.Volume);
                delay = totalDelay / totalVolume;
            }
            DrawLabel(drawingVisual, center, delay, result.FromDirectionLabel, iv, pixelsPerDip, labelFont, status);
            return;
        }
        var kv = GetApproachDirection(result, status);
        var large = GetKronaOffsetVector(kv, kronaStrokeThickness, kronaPadding);
        foreach (var r in list)
        {
            DrawNodeDiagramKronaCenter(drawingVisual, center, r, borderPen, pixelsPerDip, labelFont, status);
            center += large;
        }
    }

    internal static double MeasureResultExtent(IEnumerable<ConnectorPath> specs, NodeDiagramOptions status, double pixelsPerDip, Typeface labelFont)
    {
        return GetMaxNodeResultsRadiusFromResults(specs, status, pixelsPerDip, labelFont);
    }

    internal static double MeasureResultExtent(IEnumerable<QueueCounterRecord> results, NodeDiagramOptions status, double pixelsPerDip, Typeface labelFont)
    {
        return GetMaxNodeResultsRadiusFromResults(results.Select(r => GetNodeEvalResultSpec(r, status)), status, pixelsPerDip, labelFont);
    }

    private static double GetMaxNodeResultsRadiusFromResults(IEnumerable<ConnectorPath> specs, NodeDiagramOptions status, double pixelsPerDip, Typeface labelFont)
    {
        double kronaRadiusMax = Math.Max(status.ScaledLabelFontSize() / 2 + 3, status.NodeLabelFontSize * 1.2);
        double minx = 0;
        double maxx = 0;

        foreach (var spec in specs)
        {
            // don't know how to do this without creating a DrawingVisual
            DrawingVisual labelDrawingVisual = new DrawingVisual();
            DrawNodeResultSpec(labelDrawingVisual, new Point(0, 0), spec, CorridorEditor.BrushFactory.DefaultPen, pixelsPerDip, labelFont, status);
            Rect bounds = labelDrawingVisual.DescendantBounds;
            GetKronaSpecVectors(spec, status, out Vector v1Main, out Vector v2Main);
            if (bounds.IsEmpty || v1Main.LengthSquared < 1e-06) continue;

            v1Main.Normalize();
            var orthoMain = GetKronaOrthoVector(v1Main);
            Point[] corners = { bounds.TopLeft, bounds.TopRight, bounds.BottomLeft, bounds.BottomRight };
            foreach (Point corner in corners)
            {
                double projection = Vector.Multiply((Vector)corner, orthoMain);
                minx = Math.Min(minx, projection);
                maxx = Math.Max(maxx, projection);
            }
        }

        kronaRadiusMax = Math.Max(kronaRadiusMax, maxx - minx);
        return kronaRadiusMax + status.LabelPadding();
    }

    public static void DrawLabel(DrawingVisual drawingVisual, Point center, double delay, string fromDirectionLabel, Vector vectorFrom, double pixelsPerDip, Typeface fontface, NodeDiagramOptions status)
    {
        DrawingVisual labelVisual = new DrawingVisual();
        var drawingContext = labelVisual.RenderOpen();

        string text = DiagnosticReporter.FormatValue(delay, status.NodeLabelPrecision) + " s" + " of " + CorridorEditor.BrushFactory.GetDelayLabel(delay);
        vectorFrom = GeometryHelper.RotateVector180DecimalPlaces(vectorFrom);
        int dmax = 9;

        var formattedText = new FormattedText(text, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, fontface, status.NodeLabelFontSize, Brushes.Black, pixelsPerDip);
        formattedText.TextAlignment = TextAlignment.Center;
        Point labelLocation = GeometryHelper.GetKronaLocationPoint(center, 0, dmax);
        if (fromDirectionLabel == "NorthToSouth")
            labelLocation = GeometryHelper.GetKronaLocationPoint(center, dmax + formattedText.Width, 0 - (formattedText.Height / 2));
        else if (fromDirectionLabel == "SouthToNorth")
            labelLocation = GeometryHelper.GetKronaLocationPoint(center, 0 - dmax - formattedText.Width, 0 - (formattedText.Height / 2));
        else if (fromDirectionLabel == "WestToEast" || fromDirectionLabel == "WestToSouth" || fromDirectionLabel == "WestToNorth")
            labelLocation = GeometryHelper.GetKronaLocationPoint(center, 0, 0 - formattedText.Height - dmax);
        drawingContext.DrawText(formattedText, labelLocation);
        drawingContext.Close();

        if (fromDirectionLabel != "NorthToSouth" && fromDirectionLabel != "SouthToNorth")
        {
            //here rotate the visual so the text follows main angle
            TransformGroup group = new TransformGroup();
            Vector tva1Main = vectorFrom;
            double angle = Vector.AngleBetween(new Vector(1, 0), tva1Main);
            if (angle >= 90 && angle <= 270)
                angle -= 180;
            else
                if (angle > -180 && angle < -90)
                angle += 180;
            group.Children.Add(new RotateTransform(angle, labelLocation.X, labelLocation.Y));
            if (status.NodeOrthogonalize && (fromDirectionLabel == "EastToWest" || fromDirectionLabel == "WestToEast"))
                group.Children.Add(new TranslateTransform(0 - (formattedText.Height / 2), (formattedText.Width / 2)));
            labelVisual.Transform = group;
        }
        labelVisual.Drawing.Freeze();

        drawingVisual.Children.Add(labelVisual);
    }

    public static Vector GetApproachDirection(QueueCounterRecord r, NodeDiagramOptions status)
    {
        var kv = r.FromVector;
        if (status.NodeOrthogonalize)
            kv = r.FromVectorOrtho;
        kv = GeometryHelper.RotateVector180DecimalPlaces(kv);
        if (kv.LengthSquared > 0)
            kv.Normalize();
        return kv;
    }

    private static void DrawNodeDiagramKronaCenter(DrawingVisual drawingVisual, Point center, QueueCounterRecord r, Pen borderPen, double pixelsPerDip, Typeface fontface, NodeDiagramOptions status)
    {
        if (r == null)
            throw new ArgumentNullException("QueueCounterRecord r");
        var spec = GetNodeEvalResultSpec(r, status);
        DrawNodeResultSpec(drawingVisual, center, spec, borderPen, pixelsPerDip, fontface, status);
    }

    private static ConnectorPath GetNodeEvalResultSpec(QueueCounterRecord r, NodeDiagramOptions status)
    {
        var spec = new ConnectorPath();
        spec.SetFromVector(r.FromVector);
        spec.SetToVector(r.ToVector);
        spec.SetFromVectorOrtho(r.FromVectorOrtho);
        spec.SetToVectorOrtho(r.ToVectorOrtho);
        spec.SetCenterPoint(r.FromPoint);
        spec.FromDirectionLabel = r.FromDirectionLabel;
        spec.SetTurnAngle(r.TurnAngle);
        spec.SetSortValue(NodeEvalResultLabelText(r, status));
        return spec;
    }

    private static string NodeEvalResultLabelText(QueueCounterRecord r, NodeDiagramOptions status)
    {
        string labelField = status.NodeDiagramLabel;
        if (labelField == "Volume")
            return r.Volume.ToString(System.Globalization.CultureInfo.InvariantCulture);
        double value = 0;
        if (labelField == "Delay")
            value = r.Delay;
        else if (labelField == "QueueLength")
            value = r.QueueLength;
        else if (labelField == "QueueLengthMax")
            value = r.QueueLengthMax;
        return DiagnosticReporter.FormatValue(value, status.NodeLabelPrecision);
    }

    public static void DrawTurns(DrawingVisual drawingVisual, Point center, IEnumerable<ConnectorPath> results, double kronaStrokeThickness, int kronaPadding, Pen borderPen, double pixelsPerDip, Typeface fontface, bool disableDoNotWalk, NodeDiagramOptions status)
    {
        var list = results.ToList();
        if (list.Count == 0)
            return;
        var kv = GeometryHelper.RotateVector180DecimalPlaces(list[0].GetFromVector());
        if (kv.LengthSquared > 0)
            kv.Normalize();
        var layerStep = GetKronaOffsetVector(kv, kronaStrokeThickness, kronaPadding);
        foreach (var r in list)
        {
            if (disableDoNotWalk && r.GetSortValue() == "DoNotWalk")
                center += layerStep;
            else
            {
                DrawNodeResultSpecIfPresent(drawingVisual, center, r, borderPen, pixelsPerDip, fontface, status);
                center += layerStep;
            }
        }
    }

    private static void DrawNodeResultSpecIfPresent(DrawingVisual drawingVisual, Point center, ConnectorPath r, Pen borderPen, double pixelsPerDip, Typeface fontface, NodeDiagramOptions status)
    {
        if (r == null)
            return;
        DrawNodeResultSpec(drawingVisual, center, r, borderPen, pixelsPerDip, fontface, status);
    }

    private static void DrawNodeResultSpec(DrawingVisual drawingVisual, Point center, ConnectorPath r, Pen borderPen, double pixelsPerDip, Typeface fontface, NodeDiagramOptions status)
    {
        if (r == null)
        {
            throw new ArgumentNullException("NodeResultSpec r");
        }
        double stub = status.ScaledLabelFontSize() / 2;

        GetKronaSpecVectors(r, status, out Vector v1, out Vector v2);
        double angle = Vector.AngleBetween(r.GetFromVector(), r.GetToVector());
        var v1Visual = new DrawingVisual();
        var drawingContext = v1Visual.RenderOpen();
        StreamGeometry geometry = new StreamGeometry();
        StreamGeometryContext geometryContext = geometry.Open();
        geometryContext.BeginFigure(center, false, false);
        var start = center + (v1 * status.ScaledLabelFontSize());

        if (NumericExtensions.IsWithin(Math.Abs(angle), 180, 5))
        {
            GetKronaUTurnPoint(geometryContext, center, v1, stub, status.ScaledLabelFontSize(), out start);
        }
        else
        {
            geometryContext.LineTo(start, true, true);
        }

        var end = start + (v2 * stub);
        geometryContext.LineTo(end, true, true);
        VisualFactory.AppendStandardArrowTip(geometryContext, end, v2);
        geometryContext.Close();
        geometry.Freeze();

        drawingContext.DrawGeometry(borderPen.Brush, borderPen, geometry);
        drawingContext.Close();
        v1Visual.Drawing.Freeze();
        DrawingVisual node = BuildNodeLabelVisual(center, r, v1, pixelsPerDip, fontface, status);
        v1Visual.Children.Add(node);
        drawingVisual.Children.Add(v1Visual);
    }

    private static DrawingVisual BuildNodeLabelVisual(Point center, ConnectorPath r, Vector kv, double pixelsPerDip, Typeface fontface, NodeDiagramOptions status)
    {
        FormattedText formattedText = new FormattedText(r.GetSortValue() ?? string.Empty, System.Globalization.CultureInfo.InvariantCulture, FlowDirection.LeftToRight, fontface, status.NodeLabelFontSize, Brushes.Black, pixelsPerDip);
        DrawingVisual node = new DrawingVisual();
        using (DrawingContext drawingContext = node.RenderOpen())
            drawingContext.DrawText(formattedText, new Point(-formattedText.Width / 2, -formattedText.Height / 2));
        if (kv.LengthSquared > 0)
            kv.Normalize();
        double angle = Vector.AngleBetween(new Vector(1, 0), kv);
        if (angle >= 90)
            angle -= 180;
        else
            if (angle < -90)
            angle += 180;
        Point position = center - kv * (formattedText.Width / 2 + status.LabelPadding());
        TransformGroup group = new TransformGroup();
        group.Children.Add(new RotateTransform(angle));
        group.Children.Add(new TranslateTransform(position.X, position.Y));
        node.Transform = group;
        node.Drawing?.Freeze();
        return node;
    }

    private static void GetKronaSpecVectors(ConnectorPath r, NodeDiagramOptions status, out Vector v1, out Vector v2)
    {
        v1 = r.GetFromVector();
        v2 = r.GetToVector();
        if (status.NodeOrthogonalize)
        {
            v1 = r.GetFromVectorOrtho();
            v2 = r.GetToVectorOrtho();
        }

        v1 = GeometryHelper.RotateVector180DecimalPlaces(v1);
        v2 = GeometryHelper.RotateVector180DecimalPlaces(v2);
    }

    public static Dictionary<string, NodeEvaluation> GroupByApproach(IEnumerable<QueueCounterRecord> results, bool ascending)
    {
        var resultsFilteredAndSorted = results != null ? results.ToList() : new List<QueueCounterRecord>();
        Dictionary<string, NodeEvaluation> dic = new Dictionary<string, NodeEvaluation>(StringComparer.OrdinalIgnoreCase);
        var flows = ApproachKeys;
        foreach (string flow in flows)
        {
            var data = resultsFilteredAndSorted.Where(x => x.FromDirectionLabel == flow);
            if (ascending)
                data = data.OrderBy(x => x.GetSortValue());
            else
                data = data.OrderByDescending(x => x.GetSortValue());
            var evaluation = new NodeEvaluation();
            evaluation.SetName(flow);
            evaluation.SetResults(data.ToList());
            dic.Add(flow, evaluation);
        }

        return dic;
    }
}
