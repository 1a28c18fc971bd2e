/*
 * Builds one WPF DrawingVisual tree that pictures a SynchroNetwork: links first, then node circles
 * with their IDs, then per-node turn labels, and last a thick overlay along the network's
 * highlight path. The constructor stores the network and flow mode and calls Render at once.
 * Render swaps in a new root visual each time, so a visual fetched earlier from GetVisual is not
 * updated by later renders. Every Draw method appends children to whichever root is current. Link
 * and node visuals carry their model object in the Tag property, so code that finds a visual can
 * read its link or node back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal sealed class NetworkRenderer
{
    /// <summary>
    /// Root of the picture; Render replaces it and every Draw method adds its output as a child of
    /// it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DrawingVisual visual;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SynchroNetwork network;

    /// <summary>
    /// When true, DrawLink picks its pen from the link's flows and its end node types instead of
    /// always using LinkPen.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool flowMode;

    public static Pen TypeOneNodePen;

    public static Pen TypeZeroNodePen;

    public static Pen SinkNodePen;

    public static Pen TransferNodePen;

    public static Pen LinkPen;

    public static Pen FlowChangePen;

    public static Pen DashedLinkPen;

    public static Pen DashedFlowPen;

    public static Pen HighlightPen;

    public static Pen LabelPen;

    /// <summary>
    /// Every pen is frozen here, which makes the shared static instances read-only in WPF. A frozen
    /// pen can be used by every renderer without being copied.
    /// </summary>
    static NetworkRenderer()
    {
        TypeOneNodePen = (new Pen(Brushes.LightBlue, 1.0));
        TypeZeroNodePen = (new Pen(Brushes.LightGreen, 1.0));
        SinkNodePen = (new Pen(Brushes.LightCoral, 1.0));
        TransferNodePen = (new Pen(Brushes.Wheat, 1.0));
        LinkPen = (new Pen(Brushes.Black, 1.0));
        FlowChangePen = (new Pen(Brushes.OrangeRed, 1.0));
        DashedLinkPen = (new Pen(Brushes.Black, 1.0));
        DashedFlowPen = (new Pen(Brushes.OrangeRed, 1.0));
        HighlightPen = (new Pen(Brushes.Yellow, 5.0));
        LabelPen = (new Pen(Brushes.Black, 1.0));
        DashedLinkPen.DashStyle = DashStyles.Dash;
        // This assignment replaces the DashStyles.Dash set on the line above, giving dashes 2 pen
        // widths long with gaps of 4.
        DashedLinkPen.DashStyle = (new DashStyle(new double[2] { 2.0, 4.0 }, 0.0));
        DashedLinkPen.StartLineCap = PenLineCap.Flat;
        DashedLinkPen.EndLineCap = PenLineCap.Flat;
        DashedLinkPen.Freeze();
        DashedFlowPen.DashStyle = DashStyles.Dash;
        DashedFlowPen.DashStyle = (new DashStyle(new double[2] { 2.0, 4.0 }, 0.0));
        DashedFlowPen.StartLineCap = PenLineCap.Flat;
        DashedFlowPen.EndLineCap = PenLineCap.Flat;
        DashedFlowPen.Freeze();
        TypeZeroNodePen.Freeze();
        SinkNodePen.Freeze();
        TransferNodePen.Freeze();
        TypeOneNodePen.Freeze();
        LinkPen.Freeze();
        FlowChangePen.Freeze();
        HighlightPen.Freeze();
        LabelPen.Freeze();
    }

    /// <summary>
    /// The link argument becomes the flow mode. The network must be non-null because Render reads
    /// its Links and Nodes straight away.
    /// </summary>
    public NetworkRenderer(SynchroNetwork network, bool link)
    {
        SetNetwork(network);
        SetFlowMode(link);
        Render();
    }

    public DrawingVisual GetVisual() => visual;

    private void SetVisual(DrawingVisual value) => visual = value;

    public SynchroNetwork GetNetwork() => network;

    public void SetNetwork(SynchroNetwork value) => network = value;

    public bool GetFlowMode() => flowMode;

    public void SetFlowMode(bool value) => flowMode = value;

    /// <summary>
    /// Children are drawn in the order they are added, so nodes sit over link ends, turn labels
    /// over nodes, and highlights over everything.
    /// </summary>
    public void Render()
    {
        SetVisual(new DrawingVisual());
        DrawLinks();
        DrawNodes();
        DrawTurnLabels();
        DrawHighlights();
    }

    /// <summary>
    /// Consecutive tokens of HighlightPath are read as pairs of node IDs, so a path A, B, C
    /// highlights links A→B and B→C. A token that fails int.TryParse skips both pairs that touch
    /// it. A null link from GetLink is ignored by DrawHighlight.
    /// </summary>
    public void DrawHighlights()
    {
        var destinationNodeID = 0;
        if (!string.IsNullOrEmpty(GetNetwork().HighlightPath))
        {
            // This is the same separator that DrawTurnLabels puts between two IDs to build a Links
            // key.
            var hp = GetNetwork().HighlightPath.Split(new string[1] { StringTable.Lookup(114327293) }, StringSplitOptions.RemoveEmptyEntries);
            var i = 0;
            for (; i < hp.Length - 1; i++)
            {
                if (int.TryParse(hp[i], out var originalNodeID) && int.TryParse(hp[i + 1], out destinationNodeID))
                {
                    DrawHighlight(GetNetwork().GetLink(originalNodeID, destinationNodeID));
                }
            }
        }
    }

    /// <summary>
    /// For each node whose label does not start with "_", collects drawable turns, groups them by
    /// approach label, and places each group's text. A placement is moved outward when it overlaps
    /// boxes already placed for the same node.
    /// </summary>
    public void DrawTurnLabels()
    {
        var parameters = new NodeDiagramOptions
        {
            NodeLabelFontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize
        };
        var tf = new Typeface(StringTable.Lookup(114319220));
        foreach (var item2 in from n in GetNetwork().Nodes
                              where !n.Value.Label.StartsWith("_")
                              select n)
        {
            var node = item2.Value;
            var list = new List<ConnectorPath>();
            foreach (var kvp in node.TurnVolume)
            {
                // A key such as "12-5-8" splits into from 12, via 5, to 8. It is kept only if the
                // node allows the turn and both the 12→5 and 5→8 link keys exist.
                var items = kvp.Key.Split('-');
                if (items.Length != 3 || !node.IsTurnAllowed(kvp.Key) ||
                    !GetNetwork().Links.ContainsKey(items[0] + StringTable.Lookup(114327293) + items[1]) ||
                    !GetNetwork().Links.ContainsKey(items[1] + StringTable.Lookup(114327293) + items[2]))
                {
                    continue;
                }
                // Convert.ToInt32 throws on a part that is not a number, and the Nodes indexer
                // throws for an unknown ID.
                var vector = GeometryHelper.FlipY(node.Point - GetNetwork().Nodes[Convert.ToInt32(items[0])].Point);
                var vector2 = GeometryHelper.FlipY(GetNetwork().Nodes[Convert.ToInt32(items[2])].Point - node.Point);
                // A zero-length vector, from two nodes at the same point, would become NaN after
                // Normalize, so such turns are skipped.
                if (vector.LengthSquared < 1E-06 || vector2.LengthSquared < 1E-06)
                {
                    continue;
                }
                vector.Normalize();
                vector2.Normalize();
                var text = node.TurnLabel[kvp.Key];
                // This keeps the text up to and including the first 'B', so "NBL" gives "NB". If
                // there is no 'B', IndexOf returns -1 and the result is "", so all such turns
                // share one group.
                var directionLabel = text.Substring(0, text.IndexOf('B') + 1);
                list.Add(new ConnectorPath
                {
                    ContentLabel = text,
                    FromDirectionLabel = directionLabel,
                    Dvector = vector,
                    Uvector = vector2,
                    StartVector = vector,
                    EndVector = vector2,
                    Angle = Vector.AngleBetween(vector, vector2),
                    SVolume = kvp.Value.ToString(CultureInfo.InvariantCulture)
                });
            }
            var list2 = new List<Rect>();
            foreach (var item3 in from line in list
                                  group line by line.FromDirectionLabel)
            {
                // Turns in a group are ordered by the angle between their approach and departure
                // vectors. The order flips with NodeResultsVisible, matching the sign given to
                // DrawTurns.
                var list3 = (parameters.NodeResultsVisible ? item3.OrderBy((ConnectorPath p) => p.Angle) : item3.OrderByDescending((ConnectorPath p) => p.Angle)).ToList();
                // The measured extent of the group is both the step between placement attempts and
                // the spacing passed to DrawTurns.
                var num = NodeDiagramRenderer.MeasureResultExtent(list3, parameters, 1.0, tf);
                DrawingVisual drawingVisual = null;
                var j = 0;
                // Attempt j pushes the origin j·num further along the approach direction. If
                // LabelOffset returns 20 and num is 15, the tries sit at 20, 35, 50, 65 and 80.
                for (; j < 5; j++)
                {
                    drawingVisual = new DrawingVisual();
                    var origin = NodeDiagramRenderer.OffsetPoint(node.Point, GeometryHelper.FlipY(list3[0].Dvector),
                        NodeDiagramRenderer.LabelOffset(parameters, 9.0) + j * num,
                        (parameters.ScaledLabelFontSize / 2.0 + parameters.LabelMargin) * NodeDiagramRenderer.DirectionSign(parameters.NodeResultsVisible));
                    NodeDiagramRenderer.DrawTurns(drawingVisual, origin, list3, num, NodeDiagramRenderer.DirectionSign(parameters.NodeResultsVisible), LabelPen, 1.0, tf, false, parameters);
                    var rect = drawingVisual.DescendantBounds;
                    if (!rect.IsEmpty)
                    {
                        rect.Inflate(parameters.LabelPadding, parameters.LabelPadding);
                    }
                    // A placement is accepted if it drew nothing, misses every box already placed
                    // at this node, or is the fifth try. The fifth try is kept even when it
                    // overlaps. Boxes from other nodes are not checked.
                    if (rect.IsEmpty || !list2.Any((Rect r) => r.IntersectsWith(rect)) || j == 4)
                    {
                        if (!rect.IsEmpty)
                        {
                            list2.Add(rect);
                        }
                        break;
                    }
                }
                // The loop always runs at least once, so drawingVisual is set here. Each group
                // holds at least one turn, so list3[0] is valid above.
                GetVisual().Children.Add(drawingVisual);
            }
        }
    }

    /// <summary>
    /// 绘制路网界面节点对象
    /// </summary>
    public void DrawNodes()
    {
        foreach (var nodeItem in GetNetwork().Nodes)
        {
            DrawingVisual pointGroup;
            // Type 0 is green, types 3 and 4 coral, type 1 blue. Any other type is a slightly
            // smaller wheat circle, size 9 instead of 10.
            if (nodeItem.Value.NodeType == 0)
            {
                pointGroup = VisualFactory.CreateEllipseVisual(nodeItem.Value.Point, 10, 10, TypeZeroNodePen, TypeZeroNodePen.Brush, false);
            }
            else if (nodeItem.Value.NodeType == 3 || nodeItem.Value.NodeType == 4)
            {
                pointGroup = VisualFactory.CreateEllipseVisual(nodeItem.Value.Point, 10, 10, SinkNodePen, SinkNodePen.Brush, false);
            }
            else if (nodeItem.Value.NodeType == 1)
            {
                pointGroup = VisualFactory.CreateEllipseVisual(nodeItem.Value.Point, 10, 10, TypeOneNodePen, TypeOneNodePen.Brush, false);
            }
            else
            {
                pointGroup = VisualFactory.CreateEllipseVisual(nodeItem.Value.Point, 9, 9, TransferNodePen, TransferNodePen.Brush, false);
            }
            pointGroup.Drawing.Freeze();
            // The node ID is drawn in red, centred on the node point, as a child of the circle
            // visual.
            var dv3 = VisualFactory.CreateTextVisual(nodeItem.Value.ID.ToString(), nodeItem.Value.Point,
                VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize, Brushes.Red, TextAlignment.Center, false, false, 2, null, 2.5);
            pointGroup.Children.Add(dv3);
            pointGroup.SetValue(FrameworkElement.TagProperty, nodeItem.Value);
            GetVisual().Children.Add(pointGroup);
        }
    }

    /// <summary>
    /// Links are drawn in the enumeration order of the Links dictionary. A link whose source or
    /// target ID is missing from Nodes makes the indexer throw.
    /// </summary>
    public void DrawLinks()
    {
        foreach (var linkItem in GetNetwork().Links.Values)
        {
            DrawLink(linkItem);
        }
    }

    public void DrawLink(SynchroLink link)
    {
        if (link != null)
        {
            // The offset of 4 is applied through the same OffsetPointByMode call to the ends and
            // the curve control points, so straight and curved links move alike.
            int length = 4;
            var visual = new DrawingVisual();
            var context = visual.RenderOpen();
            var point = GetNetwork().Nodes[link.SourceNodeID].Point;
            var point2 = GetNetwork().Nodes[link.TargetNodeID].Point;
            var pen = LinkPen;
            // Example: UFlow 100, DFlow 80 and a type-1 source node give DashedFlowPen. Equal
            // flows with neither end of type 1 keep LinkPen.
            if (GetFlowMode())
            {
                if (link.UFlow != link.DFlow)
                {
                    pen = FlowChangePen;
                }
                if (GetNetwork().Nodes[link.SourceNodeID].NodeType == 1 ||
                    GetNetwork().Nodes[link.TargetNodeID].NodeType == 1)
                {
                    pen = DashedLinkPen;
                    if (link.UFlow != link.DFlow)
                    {
                        pen = DashedFlowPen;
                    }
                }
            }

            var vector = point2 - point;
            vector.Normalize();

            var laneStart = GeometryHelper.OffsetPointByMode(point, vector, length, default(ConnectorSide2));
            var laneEnd = GeometryHelper.OffsetPointByMode(point2, vector, length, default(ConnectorSide2));
            if (!link.IsCurve)
            {
                context.DrawLine(pen, laneStart, laneEnd);
                if (VHelper.Properties.Settings.Default.ShowLinkDirectionArrows)
                {
                    // The arrow is based 12 units back from the shifted end, along the
                    // node-to-node direction.
                    var point3 = laneEnd - vector * 12.0;
                    var streamGeometry = new StreamGeometry();
                    var streamContext = streamGeometry.Open();
                    VisualFactory.AppendArrowTip(streamContext, point3, vector, true, 2.5);
                    streamContext.Close();
                    streamGeometry.Freeze();
                    context.DrawGeometry(pen.Brush, pen, streamGeometry);
                }
            }
            else
            {
                var streamGeometry2 = new StreamGeometry();
                var streamContext2 = streamGeometry2.Open();
                var point4 = GeometryHelper.OffsetPointByMode(link.CurvePoint1, vector, length, default(ConnectorSide2));
                var point5 = GeometryHelper.OffsetPointByMode(link.CurvePoint2, vector, length, default(ConnectorSide2));
                streamContext2.BeginFigure(laneStart, isFilled: false, isClosed: false);
                streamContext2.BezierTo(point4, point5, laneEnd, isStroked: true, isSmoothJoin: true);
                if (VHelper.Properties.Settings.Default.ShowLinkDirectionArrows)
                {
                    // For curves, the arrow uses the vector GeometryHelper.uxk returns for the
                    // four curve points at 0.95, not the straight node-to-node direction.
                    var vector2 = GeometryHelper.uxk(laneStart, point4, point5, laneEnd, 0.95);
                    var point6 = laneEnd - vector2 * 12.0;
                    VisualFactory.AppendArrowTip(streamContext2, point6, vector2, true, 2.5);
                }
                // The arrow tip goes into the same geometry before Close, so it is stroked and
                // filled with the link pen.
                streamContext2.Close();
                streamGeometry2.Freeze();
                context.DrawGeometry(pen.Brush, pen, streamGeometry2);
            }
            context.Close();
            // Freezing the drawing does not stop label visuals from being added as children below.
            visual.Drawing.Freeze();
            visual.SetValue(FrameworkElement.TagProperty, link);
            if (VHelper.Properties.Settings.Default.ShowLinkLabel)
            {
                // The UFlow label goes about a third of the way along and the DFlow label about
                // two thirds. Both are rotated by the straight node-to-node vector, even on
                // curves.
                string text = link.UFlow.ToString();
                Point point7 = GeometryHelper.hwe(laneStart, laneEnd, 0.33);
                Point point8 = GeometryHelper.hwe(laneStart, laneEnd, 0.67);
                if (link.IsCurve)
                {
                    // These repeat the offset control points built for the curve, so the labels
                    // follow the drawn curve.
                    var control1 = GeometryHelper.OffsetPointByMode(link.CurvePoint1, vector, length, default(ConnectorSide2));
                    var control2 = GeometryHelper.OffsetPointByMode(link.CurvePoint2, vector, length, default(ConnectorSide2));
                    point7 = GeometryHelper.uxj(laneStart, control1, control2, laneEnd, 0.33);
                    point8 = GeometryHelper.uxj(laneStart, control1, control2, laneEnd, 0.67);
                }
                DrawingVisual visC = VisualFactory.CreateTextVisual(text, point7, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center, false, false, 0, null, 2.5);
                Tuple<double, double> orig = VisualFactory.MeasureTextVisual(visC, text, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
                VisualFactory.PlaceRotatedLabel(visC, point7, vector, orig, true);
                visual.Children.Add(visC);
                text = link.DFlow.ToString();
                DrawingVisual visC2 = VisualFactory.CreateTextVisual(text, point8, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center, false, false, 0, null, 2.5);
                Tuple<double, double> orig2 = VisualFactory.MeasureTextVisual(visC2, text, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
                VisualFactory.PlaceRotatedLabel(visC2, point8, vector, orig2, true);
                visual.Children.Add(visC2);
            }
            GetVisual().Children.Add(visual);
        }
    }

    /// <summary>
    /// Traces the link's raw node points and control points, without the offset of 4 that DrawLink
    /// applies, using the 5-wide yellow pen. No arrow or Tag is added.
    /// </summary>
    public void DrawHighlight(SynchroLink link)
    {
        if (link != null)
        {
            var visual = new DrawingVisual();
            var rc = visual.RenderOpen();
            if (!link.IsCurve)
            {
                rc.DrawLine(HighlightPen, GetNetwork().Nodes[link.SourceNodeID].Point, GetNetwork().Nodes[link.TargetNodeID].Point);
            }
            else
            {
                var streamGeometry = new StreamGeometry();
                var context = streamGeometry.Open();
                context.BeginFigure(GetNetwork().Nodes[link.SourceNodeID].Point, isFilled: false, isClosed: false);
                context.BezierTo(link.CurvePoint1, link.CurvePoint2, GetNetwork().Nodes[link.TargetNodeID].Point, isStroked: true, isSmoothJoin: true);
                context.Close();
                streamGeometry.Freeze();
                rc.DrawGeometry(HighlightPen.Brush, HighlightPen, streamGeometry);
            }
            rc.Close();
            visual.Drawing.Freeze();
            GetVisual().Children.Add(visual);
        }
    }
}
