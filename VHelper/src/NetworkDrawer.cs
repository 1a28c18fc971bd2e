/*
 * Builds a single WPF DrawingVisual tree for a SynchroNetwork. Links are drawn first, then node
 * circles with ID labels, then turn volume labels per node, so later layers render over earlier
 * ones. All pens are frozen statics shared by every drawer. The network, the flow-colouring flag
 * and the display settings belong to each instance and are read during Build. Link and node
 * visuals carry their SynchroLink or SynchroNode on the Tag property. Changing the network or the
 * flag through the setters shows nothing until Build runs again, and Build replaces the root
 * visual rather than updating it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using VHelper;

internal sealed class NetworkDrawer
{
    /// <summary>
    /// Node fill colours are chosen by NodeType in DrawNodes: origin for 0, sink for 3 or 4,
    /// terminal for 1, and plain for every other type.
    /// </summary>
    internal static readonly Pen TerminalNodePen = CreatePen(Brushes.LightBlue);
    internal static readonly Pen OriginNodePen = CreatePen(Brushes.LightGreen);
    internal static readonly Pen SinkNodePen = CreatePen(Brushes.LightCoral);
    internal static readonly Pen PlainNodePen = CreatePen(Brushes.Wheat);
    /// <summary>
    /// With flow colouring on, the orange-red pens mark links whose upstream and downstream flows
    /// differ. The dashed variants mark links that touch a NodeType 1 node.
    /// </summary>
    private static readonly Pen LinkPen = CreatePen(Brushes.Black);
    private static readonly Pen DifferenceLinkPen = CreatePen(Brushes.OrangeRed);
    private static readonly Pen DashedLinkPen = CreateDashedPen(Brushes.Black);
    private static readonly Pen DashedDifferenceLinkPen = CreateDashedPen(Brushes.OrangeRed);
    private static readonly Pen LabelPen = CreatePen(Brushes.Black);
    /// <summary>
    /// Build replaces this visual outright, so a caller holding an earlier root keeps the old
    /// drawing.
    /// </summary>
    private DrawingVisual rootVisual;
    private SynchroNetwork network;
    private bool flowColoring;
    private readonly DisplaySettings options;

    /// <summary>
    /// Drawing happens at once, so the network must already hold every node its links and turn keys
    /// refer to. A null options argument falls back to the shared settings instance.
    /// </summary>
    public NetworkDrawer(SynchroNetwork network, bool flowColoring, DisplaySettings options = null)
    {
        SetNetwork(network);
        SetFlowColoring(flowColoring);
        this.options = options ?? DisplaySettings.GetSettingsInstance(null);
        Build();
    }

    public DrawingVisual GetRootVisual()
    {
        return rootVisual;
    }

    private void SetRootVisual(DrawingVisual visual) { rootVisual = visual; }

    public SynchroNetwork GetNetwork()
    {
        return network;
    }

    /// <summary>
    /// Stores the network without redrawing; Build must be called afterwards.
    /// </summary>
    public void SetNetwork(SynchroNetwork value) { network = value; }

    public bool GetFlowColoring()
    {
        return flowColoring;
    }

    public void SetFlowColoring(bool value) { flowColoring = value; }

    public DisplaySettings GetOptions()
    {
        return options;
    }

    /// <summary>
    /// Freezing makes the pen immutable, which lets one static instance be shared by every visual
    /// and read from any thread.
    /// </summary>
    private static Pen CreatePen(Brush brush)
    {
        Pen pen = new Pen(brush, 1);
        pen.Freeze();
        return pen;
    }

    private static Pen CreateDashedPen(Brush brush)
    {
        // The dash pattern is 2 on and 4 off, in multiples of the 1-unit thickness. Flat caps stop
        // the dashes from growing into each other.
        Pen pen = new Pen(brush, 1) { DashStyle = new DashStyle(new double[] { 2, 4 }, 0), StartLineCap = PenLineCap.Flat, EndLineCap = PenLineCap.Flat };
        pen.Freeze();
        return pen;
    }

    /// <summary>
    /// Generate network drawing
    /// </summary>
    public void Build()
    {
        // create new drawing
        SetRootVisual(new DrawingVisual());
        // draw links
        DrawLinks();
        // draw nodes
        DrawNodes();
        // Draw Direction
        DrawTurnLabels();
    }

    /// <summary>
    /// Draws the turn labels, grouped by approach direction.
    /// </summary>
    public void DrawTurnLabels()
    {
        // Only the font size is copied from the display options. Every other label setting keeps
        // its NodeDisplaySettings default.
        var settings = new NodeDisplaySettings { NodeLabelFontSize = GetOptions().NodeLabelFontSize };
        Typeface typeface = TextFormatting.PrimaryTypeface;
        // Nodes with NodeType 0 get no turn labels.
        foreach (KeyValuePair<long, SynchroNode> nodeEntry in GetNetwork().Nodes.Where(n => n.Value.NodeType != 0))
        {
            SynchroNode node = nodeEntry.Value;
            var turns = new List<ApproachGeometry>();
            foreach (KeyValuePair<string, int> turn in node.TurnVolume)
            {
                // A turn key names three node IDs separated by '-': from, this node, to. The turn
                // is skipped unless the key has exactly three parts, the node allows the turn, and
                // both the entering and the leaving link exist under keys built from two node IDs
                // joined by the looked-up separator.
                string[] parts = turn.Key.Split('-');
                if (parts.Length != 3 || !node.IsTurnAllowed(turn.Key)
                    || !GetNetwork().Links.ContainsKey(parts[0] + RuntimeGuard.Lookup(1924544803) + parts[1])
                    || !GetNetwork().Links.ContainsKey(parts[1] + RuntimeGuard.Lookup(1924544803) + parts[2]))
                    continue;

                // Inbound runs from the upstream node to this node, and outbound from this node to
                // the downstream node, both with Y flipped. Convert.ToInt32 throws on an ID that
                // is not an integer, and the Nodes indexer throws if the ID is absent.
                Vector inbound = RoadGeometry.FlipY(node.Point - GetNetwork().Nodes[Convert.ToInt32(parts[0])].Point);
                Vector outbound = RoadGeometry.FlipY(GetNetwork().Nodes[Convert.ToInt32(parts[2])].Point - node.Point);
                // Normalizing a zero-length vector gives NaN components, so turns between
                // coincident points are dropped before Normalize.
                if (inbound.LengthSquared < 1e-06 || outbound.LengthSquared < 1e-06)
                    continue;
                inbound.Normalize();
                outbound.Normalize();

                // TurnLabel must contain every TurnVolume key that passes the checks above. The
                // first two characters of the label group turns by approach; a label shorter than
                // two characters is used whole as its group key.
                string label = node.TurnLabel[turn.Key];
                string direction = label.Length >= 2 ? label.Substring(0, 2) : label;
                var approach = new ApproachGeometry();
                approach.SetNote(label);
                approach.FromDirectionLabel = direction;
                approach.SetApproachVector(inbound);
                approach.SetLeftVector(outbound);
                approach.SetRightVector(inbound);
                approach.SetStopVector(outbound);
                // Stores the signed angle in degrees from inbound to outbound. For example,
                // inbound (1,0) and outbound (0,1) give 90.
                approach.SetLaneWidth(Vector.AngleBetween(inbound, outbound));
                // The volume is formatted with the invariant culture so the label text does not
                // depend on the machine's locale.
                approach.SetTag(turn.Value.ToString(CultureInfo.InvariantCulture));
                turns.Add(approach);
            }

            // Placed label rectangles are tracked per node, so overlap avoidance only compares
            // groups at the same node.
            List<Rect> placedBounds = new List<Rect>();
            foreach (IGrouping<string, ApproachGeometry> group in turns.GroupBy(t => t.FromDirectionLabel))
            {
                // Turns in an approach are sorted by the angle from approach to outbound vector.
                // GetShowLabels picks ascending or descending order and also sets the side sign
                // used for the sideways offset below.
                List<ApproachGeometry> ordered = (settings.GetShowLabels()
                    ? group.OrderBy(t => Vector.AngleBetween(t.GetApproachVector(), t.GetLeftVector()))
                    : group.OrderByDescending(t => Vector.AngleBetween(t.GetApproachVector(), t.GetLeftVector())))
                    .ToList();
                // Extent is the measured size of the whole group and is also the step by which
                // each retry moves the labels further out.
                double extent = DiagramDrawing.MeasureExtent(ordered, settings, 1d, typeface);
                DrawingVisual labelVisual = null;
                // Up to five placements are tried. Each one moves the origin along the first
                // turn's approach vector by the base offset plus attempt times extent; with an
                // extent of 30, attempt 2 sits 60 units beyond attempt 0. The sideways offset
                // stays the same for every attempt.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    labelVisual = new DrawingVisual();
                    Point origin = DiagramDrawing.OffsetPoint(node.Point,
                        RoadGeometry.FlipY(ordered[0].GetApproachVector()),
                        DiagramDrawing.GetLabelOffset(settings, 9d) + attempt * extent,
                        (settings.GetClampedLabelSize() / 2d + settings.GetLargeLabelSize()) * DiagramDrawing.Sign(settings.GetShowLabels()));
                    DiagramDrawing.DrawSegmentLabels(labelVisual, origin, ordered, extent,
                        DiagramDrawing.Sign(settings.GetShowLabels()), LabelPen, 1d, typeface, false, settings);
                    Rect bounds = labelVisual.DescendantBounds;
                    if (!bounds.IsEmpty)
                        bounds.Inflate(settings.GetSmallLabelSize(), settings.GetSmallLabelSize());
                    // A placement is kept when it draws nothing, when its bounds, inflated by the
                    // small label size, clear every earlier group at this node, or when it is the
                    // fifth try, which is accepted even if it overlaps. Empty bounds are never
                    // recorded.
                    if (bounds.IsEmpty || !placedBounds.Any(r => r.IntersectsWith(bounds)) || attempt == 4)
                    {
                        if (!bounds.IsEmpty) placedBounds.Add(bounds);
                        break;
                    }
                }
                GetRootVisual().Children.Add(labelVisual);
            }
        }
    }

    /// <summary>
    /// Draw Node
    /// </summary>
    public void DrawNodes()
    {
        // Draw Nodes
        foreach (KeyValuePair<long, SynchroNode> node in GetNetwork().Nodes)
        {
            DrawingVisual nodeVisual;
            // Types 0, 1, 3 and 4 draw a circle of radius 10; any other type gets a circle of
            // radius 9.
            if (node.Value.NodeType == 0)
                nodeVisual = DrawingHelper.CreateEllipse(node.Value.Point, 10, 10, OriginNodePen, OriginNodePen.Brush, false);
            else if (node.Value.NodeType == 3 || node.Value.NodeType == 4)
                nodeVisual = DrawingHelper.CreateEllipse(node.Value.Point, 10, 10, SinkNodePen, SinkNodePen.Brush, false);
            else if (node.Value.NodeType == 1)
                nodeVisual = DrawingHelper.CreateEllipse(node.Value.Point, 10, 10, TerminalNodePen, TerminalNodePen.Brush, false);
            else
                nodeVisual = DrawingHelper.CreateEllipse(node.Value.Point, 9, 9, PlainNodePen, PlainNodePen.Brush, false);
            // Only the drawing content is frozen; the ID label is added afterwards as a separate
            // child visual.
            nodeVisual.Drawing.Freeze();
            TextLabelStyle labelStyle = new TextLabelStyle(GetOptions().NetworkObjectLabelFontSize, Brushes.Red);
            labelStyle.SetTextAlignment(TextAlignment.Center);
            labelStyle.SetTypeface(TextFormatting.TertiaryTypeface);
            DrawingVisual labelVisual = DrawingHelper.CreateFormattedText(node.Value.ID.ToString(), node.Value.Point, labelStyle);
            nodeVisual.Children.Add(labelVisual);
            // The node object is kept on the Tag property, so code holding the visual can get back
            // to its node.
            nodeVisual.SetValue(FrameworkElement.TagProperty, node.Value);
            GetRootVisual().Children.Add(nodeVisual);
        }
    }

    /// <summary>
    /// Draw link
    /// </summary>
    public void DrawLinks()
    {
        foreach (SynchroLink link in GetNetwork().Links.Values)
            DrawLink(link);
    }

    /// <summary>
    /// Draw Link 2020-08-15
    /// </summary>
    /// <param name="linkXY">Link XY</param>
    public void DrawLink(SynchroLink linkXY)
    {
        // A null link is ignored without drawing anything.
        if (linkXY == null) return;
        // Both endpoints and both Bezier control points are shifted 4 units to the right of the
        // link direction. This draws two opposite links between the same nodes side by side
        // instead of on top of each other.
        int generalization = 4;

        var link = new DrawingVisual();

        // Both end node IDs must be present in Nodes; the indexer throws otherwise.
        Point sourcePoint = GetNetwork().Nodes[linkXY.SourceNodeID].Point;
        Point targetPoint = GetNetwork().Nodes[linkXY.TargetNodeID].Point;

        var dir = targetPoint - sourcePoint;
        dir.Normalize();

        Point clippedSource = RoadGeometry.OffsetPointByMode(sourcePoint, dir, generalization, OffsetSide.Right);
        Point clippedTarget = RoadGeometry.OffsetPointByMode(targetPoint, dir, generalization, OffsetSide.Right);
        Pen linePen = LinkPen;
        // Without flow colouring every link uses the black pen. With it, unequal upstream and
        // downstream flows switch to orange-red, and a link touching a NodeType 1 node switches to
        // the dashed pen of the same colour.
        if (GetFlowColoring())
        {
            // draw difference line
            if (linkXY.UFlow != linkXY.DFlow)
                linePen = DifferenceLinkPen;
            if (GetNetwork().Nodes[linkXY.SourceNodeID].NodeType == 1 || GetNetwork().Nodes[linkXY.TargetNodeID].NodeType == 1)
            {
                linePen = DashedLinkPen;
                if (linkXY.UFlow != linkXY.DFlow)
                    linePen = DashedDifferenceLinkPen;
            }
        }

        // Draw Link
        using (DrawingContext linkContext = link.RenderOpen())
        {
            if (!linkXY.IsCurve)
            {
                // Line
                linkContext.DrawLine(linePen, clippedSource, clippedTarget);
                if (GetOptions().ShowLinkDirectionArrows)
                {
                    // Arrow
                    Point arrowTargetPoint = clippedTarget - dir * 12;
                    StreamGeometry arrowGeometry = new StreamGeometry();
                    using (var arrowGeometryContext = arrowGeometry.Open())
                    {
                        DrawingHelper.AddArrowHead(arrowGeometryContext, arrowTargetPoint, dir, true, 2.5);
                    }
                    arrowGeometry.Freeze();
                    linkContext.DrawGeometry(linePen.Brush, linePen, arrowGeometry);
                }
            }
            else
            {
                // Bezier Curve
                StreamGeometry curveGeometry = new StreamGeometry();
                using (StreamGeometryContext curveGeometryContext = curveGeometry.Open())
                {
                    Point bControl1 = RoadGeometry.OffsetPointByMode(linkXY.CurvePoint1, dir, generalization, OffsetSide.Right);
                    Point bControl2 = RoadGeometry.OffsetPointByMode(linkXY.CurvePoint2, dir, generalization, OffsetSide.Right);
                    curveGeometryContext.BeginFigure(clippedSource, false, false);
                    curveGeometryContext.BezierTo(bControl1, bControl2, clippedTarget, true, true);
                    if (GetOptions().ShowLinkDirectionArrows)
                    {
                        // On curves the arrow follows the tangent at t = 0.95 rather than the
                        // chord direction, so it lines up with the bend near the end.
                        var tagent = RoadGeometry.CubicBezierTangent(
                            clippedSource,
                            bControl1,
                            bControl2,
                            clippedTarget, 0.95);
                        var m = clippedTarget - tagent * 12;
                        DrawingHelper.AddArrowHead(curveGeometryContext, m, tagent, true, 2.5);
                    }
                }
                curveGeometry.Freeze();
                linkContext.DrawGeometry(linePen.Brush, linePen, curveGeometry);
            }
        }
        link.Drawing.Freeze();

        // The link object is stored on Tag, the same way as on node visuals.
        link.SetValue(FrameworkElement.TagProperty, linkXY);

        if (GetOptions().ShowLinkLabel)
        {
            // Write Volume
            string U2V = linkXY.UFlow.ToString();

            // 计算标签位置（根据link是否为曲线类型，使用不同的初始位置）
            // Calculate label position (use different initial positions based on whether link is curve type)
            Point labelPosU = RoadGeometry.InterpolatePoint(clippedSource, clippedTarget, 0.33);
            Point labelPosD = RoadGeometry.InterpolatePoint(clippedSource, clippedTarget, 0.67);
            // Labels sit at 0.33 and 0.67 of the way from source to target, with the upstream
            // label nearer the source. For curves these fractions are taken on the offset Bezier,
            // whose control points are recomputed exactly as for drawing.
            if (linkXY.IsCurve)
            {
                Point bControl1 = RoadGeometry.OffsetPointByMode(linkXY.CurvePoint1, dir, generalization, OffsetSide.Right);
                Point bControl2 = RoadGeometry.OffsetPointByMode(linkXY.CurvePoint2, dir, generalization, OffsetSide.Right);
                labelPosU = RoadGeometry.CubicBezierPoint(clippedSource, bControl1, bControl2, clippedTarget, 0.33);
                labelPosD = RoadGeometry.CubicBezierPoint(clippedSource, bControl1, bControl2, clippedTarget, 0.67);
            }

            // Upstream flow label
            DrawingVisual upstreamLabel = DrawingHelper.CreateText(U2V, labelPosU, GetOptions().NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
            // Both labels are turned to the straight source-to-target direction, even on curves,
            // using the measured text size.
            Tuple<double, double> upstreamSize = DrawingHelper.MeasureVisualText(upstreamLabel, U2V, GetOptions().NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
            DrawingHelper.OrientLabel(upstreamLabel, labelPosU, dir, upstreamSize, true);
            link.Children.Add(upstreamLabel);

            // Downstream flow label
            string D2V = linkXY.DFlow.ToString();
            DrawingVisual downstreamLabel = DrawingHelper.CreateText(D2V, labelPosD, GetOptions().NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
            Tuple<double, double> downstreamSize = DrawingHelper.MeasureVisualText(downstreamLabel, D2V, GetOptions().NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
            DrawingHelper.OrientLabel(downstreamLabel, labelPosD, dir, downstreamSize, true);
            link.Children.Add(downstreamLabel);
        }

        // Each link is appended to the root, so links drawn later render above earlier ones, and
        // the nodes drawn afterwards cover them all.
        GetRootVisual().Children.Add(link);
    }
}
