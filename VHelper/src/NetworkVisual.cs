/*
 * Builds one WPF DrawingVisual for a traffic assignment network: blocked links are left out, the
 * other links are drawn first, the nodes next, and an optional highlighted link from a selection
 * string last. Each link and node becomes a child visual whose Tag holds its Link2 or NetworkNode,
 * so code that finds a child can get the object behind it. Shared pens, made and frozen once in
 * the static constructor, give each kind of element its colour and width. Display settings decide
 * whether arrows and link labels are added. Initialize replaces the whole visual, so after
 * SetNetwork it must run again before the drawing shows the new network.
 */
using System;
using System.Windows;
using System.Windows.Media;
using QuickGraph;
using VHelper.Properties;

/// <summary>
/// Draws the nodes and links of a traffic assignment network into a single visual.
/// </summary>
internal sealed class NetworkVisual
{
    /// <summary>
    /// Root visual that all node and link visuals are added to; Initialize replaces it with a new
    /// empty one each time.
    /// </summary>
    private DrawingVisual visual;
    private TrafficAssignment network;
    /// <summary>
    /// Fixed at construction; an empty string means no link is highlighted.
    /// </summary>
    private readonly string selection;

    public static Pen SpecialNodePen;
    public static Pen NodePen;
    public static Pen LinkPen;
    public static Pen DashedLinkPen;
    public static Pen HighlightPen;
    public static Pen ReversedLinkPen;
    public static Pen LabelPen;

    /// <summary>
    /// A frozen pen can no longer be changed, so the dash pattern and caps are set before the
    /// freeze; once frozen, the shared pens can be used by every visual without change tracking.
    /// </summary>
    static NetworkVisual()
    {
        SpecialNodePen = new Pen(Brushes.LightBlue, 1d);
        NodePen = new Pen(Brushes.Wheat, 1d);
        LinkPen = new Pen(Brushes.OrangeRed, 1d);
        DashedLinkPen = new Pen(Brushes.Black, 1d);
        HighlightPen = new Pen(Brushes.Yellow, 3d);
        ReversedLinkPen = new Pen(Brushes.Red, 4d);
        LabelPen = new Pen(Brushes.Black, 1d);
        // WPF scales dash lengths by the pen thickness, so at thickness 1 this gives dashes of 2
        // units with gaps of 4.
        DashedLinkPen.DashStyle = new DashStyle(new double[] { 2d, 4d }, 0d);
        DashedLinkPen.StartLineCap = PenLineCap.Flat;
        DashedLinkPen.EndLineCap = PenLineCap.Flat;
        DashedLinkPen.Freeze();
        SpecialNodePen.Freeze();
        NodePen.Freeze();
        LinkPen.Freeze();
        HighlightPen.Freeze();
        LabelPen.Freeze();
        ReversedLinkPen.Freeze();
    }

    public NetworkVisual(TrafficAssignment network, string selection = null)
    {
        // The network and the selection must both be set before Initialize, because drawing reads
        // them.
        SetNetwork(network);
        this.selection = selection ?? string.Empty;
        Initialize();
    }

    public DrawingVisual GetVisual()
    {
        return visual;
    }

    private void SetVisual(DrawingVisual value)
    {
        visual = value;
    }

    public TrafficAssignment GetNetwork()
    {
        return network;
    }

    public void SetNetwork(TrafficAssignment value)
    {
        network = value;
    }

    private string GetSelection()
    {
        return selection;
    }

    public void Initialize()
    {
        // Later children render on top, so the nodes cover the ends of the link lines and the
        // selection highlight sits above everything.
        SetVisual(new DrawingVisual());
        DrawLinks();
        DrawNodes();
        ApplyLinkSelection();
    }

    public void ApplyLinkSelection()
    {
        if (!string.IsNullOrEmpty(GetSelection()))
        {
            // Precondition: the selection holds at least two integer node ids joined by the
            // separator from RuntimeGuard.Lookup; otherwise the indexing or Convert.ToInt32
            // throws. RemoveEmptyEntries drops empty pieces left by repeated separators.
            string[] parts = GetSelection().Split(new string[] { RuntimeGuard.Lookup(1924544803) }, StringSplitOptions.RemoveEmptyEntries);
            int fromId = Convert.ToInt32(parts[0]);
            int toId = Convert.ToInt32(parts[1]);
            // Equal ids are refused because they would give a zero-length direction in DrawLink.
            if (GetNetwork().GetNodeById().ContainsKey(fromId) && GetNetwork().GetNodeById().ContainsKey(toId) && fromId != toId)
            {
                // A null link selects the highlight branch of DrawLink.
                DrawLink(GetNetwork().GetNodeById()[fromId], GetNetwork().GetNodeById()[toId], null);
            }
        }
    }

    public void DrawNodes()
    {
        foreach (NetworkNode node in GetNetwork().GetNetwork().Vertices)
        {
            DrawingVisual nodeVisual;
            // A flagged node is drawn a little larger, 10 instead of 9, and filled with the brush
            // of its own pen.
            if (node.GetFlag())
            {
                nodeVisual = DrawingHelper.CreateEllipse(node.Location, 10d, 10d, SpecialNodePen, SpecialNodePen.Brush, false);
            }
            else
            {
                nodeVisual = DrawingHelper.CreateEllipse(node.Location, 9d, 9d, NodePen, NodePen.Brush, false);
            }
            // Freezing makes the finished drawing read-only before the label child is added.
            nodeVisual.Drawing.Freeze();

            TextLabelStyle style = new TextLabelStyle(Settings.Default.NetworkObjectLabelFontSize, Brushes.Red);
            style.SetTextAlignment(TextAlignment.Center);
            style.SetTypeface(TextFormatting.TertiaryTypeface);
            DrawingVisual label = DrawingHelper.CreateFormattedText(node.ID.ToString(), node.Location, style);

            nodeVisual.Children.Add(label);
            // The Tag lets a hit-tested visual be mapped back to its NetworkNode.
            nodeVisual.SetValue(FrameworkElement.TagProperty, node);
            GetVisual().Children.Add(nodeVisual);
        }
    }

    public void DrawLinks()
    {
        foreach (TaggedEdge<NetworkNode, Link2> edge in GetNetwork().GetNetwork().Edges)
        {
            // A blocked link gets no line, no arrow and no label.
            if (!edge.Tag.GetIsBlocked())
            {
                DrawLink(edge.Source, edge.Target, edge.Tag);
            }
        }
    }

    /// <summary>
    /// Draws a link between two nodes; without a link it draws the selection highlight.
    /// </summary>
    public void DrawLink(NetworkNode from, NetworkNode to, Link2 link)
    {
        if (link != null)
        {
            // The same offset of 2 is used for both line ends and for the label, so the label
            // stays on the drawn line.
            int offset = 2;
            Pen pen = LinkPen;
            // A link that touches a flagged node at either end is drawn with the black dashed pen
            // instead.
            if (from.GetFlag() || to.GetFlag())
            {
                pen = DashedLinkPen;
            }

            DrawingVisual linkVisual = new DrawingVisual();
            DrawingContext context = linkVisual.RenderOpen();
            Vector direction = to.Location - from.Location;
            // Unit vector from the from node to the to node; it is used for the offsets, the arrow
            // position and the label's orientation.
            direction.Normalize();
            Point start = RoadGeometry.OffsetPointByMode(from.Location, direction, offset, default(OffsetSide));
            Point end = RoadGeometry.OffsetPointByMode(to.Location, direction, offset, default(OffsetSide));
            context.DrawLine(pen, start, end);

            if (Settings.Default.ShowLinkDirectionArrows)
            {
                // The arrow base lies 12 units back from the line end, so an end at (100,0) with
                // direction (1,0) gives a base at (88,0).
                Point arrowBase = end - direction * 12d;
                StreamGeometry geometry = new StreamGeometry();
                StreamGeometryContext geometryContext = geometry.Open();
                DrawingHelper.AddArrowHead(geometryContext, arrowBase, direction, true, 2.5);
                geometryContext.Close();
                geometry.Freeze();
                context.DrawGeometry(pen.Brush, pen, geometry);
            }
            // The context must be closed before the Drawing can be read and frozen.
            context.Close();
            linkVisual.Drawing.Freeze();
            // The Tag maps this visual back to its Link2.
            linkVisual.SetValue(FrameworkElement.TagProperty, link);

            if (Settings.Default.ShowLinkLabel)
            {
                // Flow and count are rounded to whole numbers with Math.Round's default
                // round-half-to-even rule, so 2.5 becomes 2 and 3.5 becomes 4.
                string text = string.Format(RuntimeGuard.Lookup(1924384740), Math.Round(link.Flow, 0), Math.Round(link.Count, 0));
                Point midpoint = RoadGeometry.GetMidpoint(from.Location, to.Location);
                Point labelPosition = RoadGeometry.OffsetPointByMode(midpoint, direction, offset, default(OffsetSide));

                TextLabelStyle style = new TextLabelStyle(Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush);
                style.SetTextAlignment(TextAlignment.Center);
                style.SetTypeface(TextFormatting.TertiaryTypeface);
                DrawingVisual label = DrawingHelper.CreateFormattedText(text, labelPosition, style);

                // The measured text size is passed to OrientLabel, which turns the label along the
                // link direction.
                Tuple<double, double> size = DrawingHelper.MeasureVisualText(label, text, Settings.Default.NetworkObjectLabelFontSize, LabelPen.Brush, TextAlignment.Center);
                DrawingHelper.OrientLabel(label, labelPosition, direction, size, true);
                linkVisual.Children.Add(label);
            }
            GetVisual().Children.Add(linkVisual);
        }
        else
        {
            // Highlight branch: a thick red line between the node centres with no offset, no Tag
            // and no label. It is added after the ordinary links, so it draws over them.
            Pen pen = ReversedLinkPen;
            DrawingVisual linkVisual = new DrawingVisual();
            DrawingContext context = linkVisual.RenderOpen();
            Vector direction = to.Location - from.Location;
            direction.Normalize();
            Point start = from.Location;
            Point end = to.Location;
            context.DrawLine(pen, start, end);

            if (Settings.Default.ShowLinkDirectionArrows)
            {
                Point arrowBase = end - direction * 12d;
                StreamGeometry geometry = new StreamGeometry();
                StreamGeometryContext geometryContext = geometry.Open();
                DrawingHelper.AddArrowHead(geometryContext, arrowBase, direction, true, 2.5);
                geometryContext.Close();
                geometry.Freeze();
                context.DrawGeometry(pen.Brush, pen, geometry);
            }
            context.Close();
            linkVisual.Drawing.Freeze();
            GetVisual().Children.Add(linkVisual);
        }
    }
}
