using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// Draws all nodes and links of a network as <see cref="DrawingVisual"/>s,
/// optionally highlighting a single link given by the IDs of its end nodes.
/// </summary>
internal sealed class NetworkRenderer2
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DrawingVisual rootVisual;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private TrafficAssignment network;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly string highlightedLinkId;

    public static Pen ActiveNodePen;

    public static Pen InactiveNodePen;

    public static Pen LinkPen;

    public static Pen HighlightPen;

    public static Pen MarkerPen;

    public static Pen PlaceholderLinkPen;

    public static Pen LabelPen;
    static NetworkRenderer2()
    {
        ActiveNodePen = new Pen(Brushes.LightBlue, 1.0);
        InactiveNodePen = new Pen(Brushes.Wheat, 1.0);
        LinkPen = new Pen(Brushes.OrangeRed, 1.0);
        HighlightPen = new Pen(Brushes.Black, 1.0);
        MarkerPen = new Pen(Brushes.Yellow, 3.0);
        PlaceholderLinkPen = new Pen(Brushes.Red, 4.0);
        LabelPen = new Pen(Brushes.Black, 1.0);
        HighlightPen.DashStyle = DashStyles.Dash;
        HighlightPen.DashStyle = new DashStyle(new double[] { 2.0, 4.0 }, 0.0);
        HighlightPen.StartLineCap = PenLineCap.Flat;
        HighlightPen.EndLineCap = PenLineCap.Flat;
        HighlightPen.Freeze();
        ActiveNodePen.Freeze();
        InactiveNodePen.Freeze();
        LinkPen.Freeze();
        MarkerPen.Freeze();
        LabelPen.Freeze();
        PlaceholderLinkPen.Freeze();
    }

    /// <summary>
    /// Creates a new <see cref="NetworkRenderer2"/> rendering the specified network.
    /// </summary>
    /// <param name="network">
    /// The network to render.
    /// </param>
    /// <param name="highlightedLink">
    /// Optional identifier of the link to highlight, made of the IDs of its
    /// start and end node.
    /// </param>
    public NetworkRenderer2(TrafficAssignment network, string highlightedLink = null)
    {
        SetNetwork(network);
        highlightedLinkId = highlightedLink ?? string.Empty;
        Rebuild();
    }
    /// <summary>
    /// Returns the underlying WPF <see cref="DrawingVisual"/>.
    /// </summary>
    /// <returns>
    /// The rendered <see cref="DrawingVisual"/>.
    /// </returns>
    public DrawingVisual GetRootVisual()
    {
        return rootVisual;
    }
    /// <summary>
    /// Sets the underlying drawing visual.
    /// </summary>
    /// <param name="visual">
    /// The new drawing visual.
    /// </param>
    private void SetRootVisual(DrawingVisual visual)
    {
        rootVisual = visual;
    }
    /// <summary>
    /// Returns the rendered network.
    /// </summary>
    /// <returns>
    /// The network being rendered.
    /// </returns>
    public TrafficAssignment GetNetwork()
    {
        return network;
    }
    /// <summary>
    /// Sets the rendered network.
    /// </summary>
    /// <param name="value">
    /// The network to render.
    /// </param>
    public void SetNetwork(TrafficAssignment value)
    {
        network = value;
    }
    /// <summary>
    /// Returns the identifier of the link to highlight, possibly empty.
    /// </summary>
    /// <returns>
    /// The highlighted link identifier or an empty string.
    /// </returns>
    private string GetHighlightedLinkId()
    {
        return highlightedLinkId;
    }
    /// <summary>
    /// Renders the network (links, nodes and optional highlight).
    /// </summary>
    public void Rebuild()
    {
        SetRootVisual(new DrawingVisual());
        DrawLinks();
        DrawNodes();
        DrawHighlightedLink();
    }
    /// <summary>
    /// Draws the highlighted link, if one is set and both of its nodes are
    /// present in the network.
    /// </summary>
    public void DrawHighlightedLink()
    {
        bool flag = !string.IsNullOrEmpty(GetHighlightedLinkId());
        if (flag)
        {
            string[] array = GetHighlightedLinkId().Split(new string[] { StringTable.Lookup(114327293) }, StringSplitOptions.RemoveEmptyEntries);
            int num = Convert.ToInt32(array[0]);
            int num2 = Convert.ToInt32(array[1]);
            bool flag2 = GetNetwork().GetNodeById().ContainsKey(num) && GetNetwork().GetNodeById().ContainsKey(num2) && num != num2;
            if (flag2)
            {
                DrawLink(GetNetwork().GetNodeById()[num], GetNetwork().GetNodeById()[num2], null);
            }
        }
    }
    /// <summary>
    /// Renders all nodes of the network as small circles with their ID next to
    /// them. Flagged nodes are drawn slightly larger in a different pen.
    /// </summary>
    public void DrawNodes()
    {
        foreach (NetworkNode node in GetNetwork().GetNetwork().Vertices)
        {
            DrawingVisual drawingVisual;
            bool flag = node.GetFlag();
            if (flag)
            {
                drawingVisual = VisualFactory.CreateEllipseVisual(node.Location, 10.0, 10.0, ActiveNodePen, ActiveNodePen.Brush, false);
            }
            else
            {
                drawingVisual = VisualFactory.CreateEllipseVisual(node.Location, 9.0, 9.0, InactiveNodePen, InactiveNodePen.Brush, false);
            }
            drawingVisual.Drawing.Freeze();
            DrawingVisual drawingVisual2 = VisualFactory.CreateTextVisual(node.ID.ToString(),
                node.Location, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize,
                Brushes.Red, TextAlignment.Center, false, false, 2, null, 2.5);
            drawingVisual.Children.Add(drawingVisual2);
            drawingVisual.SetValue(FrameworkElement.TagProperty, node);
            GetRootVisual().Children.Add(drawingVisual);
        }
    }
    /// <summary>
    /// Renders each link of the network whose tag reports
    /// <c>GetIsBlocked() == false</c> as an arrow-headed line labelled with
    /// flow and count.
    /// </summary>
    public void DrawLinks()
    {
        foreach (QuickGraph.TaggedEdge<NetworkNode, Link2> taggedEdge in GetNetwork().GetNetwork().Edges)
        {
            bool flag = !taggedEdge.Tag.GetIsBlocked();
            if (flag)
            {
                DrawLink(taggedEdge.Source, taggedEdge.Target, taggedEdge.Tag);
            }
        }
    }
    /// <summary>
    /// Renders a single link either as a full flow/count link (with the given
    /// link data) or as a plain line (without link data).
    /// </summary>
    /// <param name="source">
    /// The source node.
    /// </param>
    /// <param name="target">
    /// The target node.
    /// </param>
    /// <param name="link">
    /// The link data, or <c>null</c> to draw a highlighted simple line.
    /// </param>
    public void DrawLink(NetworkNode source, NetworkNode target, Link2 link)
    {
        bool flag = link != null;
        if (flag)
        {
            int num = 2;
            Pen pen = LinkPen;
            bool flag2 = source.GetFlag() || target.GetFlag();
            if (flag2)
            {
                pen = HighlightPen;
            }
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            Vector vector = target.Location - source.Location;
            vector.Normalize();
            Point point = RoadGeometry.OffsetPointByMode(source.Location, vector, num, default(OffsetSide));
            Point point2 = RoadGeometry.OffsetPointByMode(target.Location, vector, num, default(OffsetSide));
            drawingContext.DrawLine(pen, point, point2);
            bool showLinkDirectionArrows = VHelper.Properties.Settings.Default.ShowLinkDirectionArrows;
            if (showLinkDirectionArrows)
            {
                Point point3 = point2 - vector * 12.0;
                StreamGeometry streamGeometry = new StreamGeometry();
                StreamGeometryContext streamGeometryContext = streamGeometry.Open();
                VisualFactory.AppendArrowTip(streamGeometryContext, point3, vector, true, 2.5);
                streamGeometryContext.Close();
                streamGeometry.Freeze();
                drawingContext.DrawGeometry(pen.Brush, pen, streamGeometry);
            }
            drawingContext.Close();
            drawingVisual.Drawing.Freeze();
            drawingVisual.SetValue(FrameworkElement.TagProperty, link);
            bool showLinkLabel = VHelper.Properties.Settings.Default.ShowLinkLabel;
            if (showLinkLabel)
            {
                string label = string.Format(StringTable.Lookup(114473024),
                    Math.Round(link.Flow, 0), Math.Round(link.Count, 0));
                Point midpoint = RoadGeometry.GetMidpoint(source.Location, target.Location);
                Point point4 = RoadGeometry.OffsetPointByMode(midpoint, vector, num, default(OffsetSide));
                DrawingVisual drawingVisual2 = VisualFactory.CreateTextVisual(label,
                    point4, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize,
                    LabelPen.Brush, TextAlignment.Center, false, false, 2, null, 2.5);
                Tuple<double, double> labelSize = VisualFactory.MeasureText(drawingVisual2,
                    label, VHelper.Properties.Settings.Default.NetworkObjectLabelFontSize,
                    LabelPen.Brush, TextAlignment.Center);
                VisualFactory.PlaceRotatedLabel(drawingVisual2, point4, vector, labelSize, true);
                drawingVisual.Children.Add(drawingVisual2);
            }
            GetRootVisual().Children.Add(drawingVisual);
        }
        else
        {
            Pen pen2 = PlaceholderLinkPen;
            DrawingVisual drawingVisual3 = new DrawingVisual();
            DrawingContext drawingContext2 = drawingVisual3.RenderOpen();
            Vector vector2 = target.Location - source.Location;
            vector2.Normalize();
            Point point5 = source.Location;
            Point point6 = target.Location;
            drawingContext2.DrawLine(pen2, point5, point6);
            bool showLinkDirectionArrows2 = VHelper.Properties.Settings.Default.ShowLinkDirectionArrows;
            if (showLinkDirectionArrows2)
            {
                Point point7 = point6 - vector2 * 12.0;
                StreamGeometry streamGeometry2 = new StreamGeometry();
                StreamGeometryContext streamGeometryContext2 = streamGeometry2.Open();
                VisualFactory.AppendArrowTip(streamGeometryContext2, point7, vector2, true, 2.5);
                streamGeometryContext2.Close();
                streamGeometry2.Freeze();
                drawingContext2.DrawGeometry(pen2.Brush, pen2, streamGeometry2);
            }
            drawingContext2.Close();
            drawingVisual3.Drawing.Freeze();
            GetRootVisual().Children.Add(drawingVisual3);
        }
    }
}
