/*
 * Renders intersection diagrams into the shared DrawingVisual held by the render context, either
 * packed in rows (free layout) or placed on a node grid parsed from the file's layout string.
 * RenderDiagram picks the path. The grid path checks every grid ID, applies turn tables, measures
 * spacing, draws connecting runs, then node bodies and circular badges, and finally a sorted label
 * table. The free path packs nodes with turns into rows and ends with a legend. Each node body is
 * either direction-grouped labels with arrows or Sankey flow bands. Delay gauges are built from
 * arcs, ticks and a needle that all share one value-to-angle mapping. Every getter re-reads the
 * render context, and gauge brushes sit in one static cache shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

public sealed partial class NodeDiagramRenderer : DiagramRendererBase {
    /// <summary>
    /// Single source for network, file, settings, target visual and scale; the getters below
    /// re-read it on every call.
    /// </summary>
    private readonly NetworkRenderContext renderContext;
    public NodeDiagramRenderer(NetworkRenderContext renderContext) {
        this.renderContext = renderContext;
    }
    /// <summary>
    /// Shared by all renderer instances and guarded by a lock in GetBrush; entries are frozen
    /// brushes, so one instance can be reused by every gauge.
    /// </summary>
    static readonly Dictionary<string, System.Windows.Media.Brush> GaugeBrushCache = new Dictionary<string, System.Windows.Media.Brush>();
    /// <summary>
    /// Holds the same four direction codes that DrawArrowHead maps to diagonal end points in
    /// orthogonal mode.
    /// </summary>
    static readonly HashSet<string> DiagonalDirections = new HashSet<string> { RuntimeGuard.Lookup(1924558720), RuntimeGuard.Lookup(1924558730), RuntimeGuard.Lookup(1924558844), RuntimeGuard.Lookup(1924601955) };
    VHelper.VISSIMNetwork GetNetwork() { return renderContext.GetNetwork(); }
    VHelper.VHelperFile GetFile() { return renderContext.VHelperFile; }
    DisplaySettings GetSettings() { return renderContext.GetSettings(); }
    /// <summary>
    /// Pens and delay-level brushes all come from the settings' legend builder, so colours follow
    /// whatever that builder returns.
    /// </summary>
    RenderStyles GetStyles() { return renderContext.GetSettings().GetLegendBuilder(); }
    /// <summary>
    /// Evaluation start time used as the time key for every delay, turn and connectivity lookup in
    /// this class.
    /// </summary>
    int GetEvalStartTime() { return renderContext.VHelperFile.NodeEvalStartTime; }
    System.Windows.Media.DrawingVisual GetVisual() { return renderContext.GetVisual(); }
    double GetScale() { return renderContext.GetScale(); }
    /// <summary>
    /// Builds a fresh settings object on each call and forces NodeOrthogonalize to IsOrthogonal, so
    /// Sankey mode also switches label layout to orthogonal even when the user flag is off.
    /// </summary>
    NodeDisplaySettings GetDisplaySettings() { NodeDisplaySettings result = GetSettings().CreateNodeDiagram(GetSettings().GetNodeDiagramLabelText()); result.NodeOrthogonalize = IsOrthogonal(); return result; }
    /// <summary>
    /// Every gauge element (needle, ticks, separators, band labels) gets its angle from here, so
    /// they all agree on half-circle mode and on the min/max range.
    /// </summary>
    System.Windows.Vector GetGaugeDirection(double value) { global::System.Windows.Vector result = RoadGeometry.RotateUnitVector(value, GetSettings().GaugeHalfCircle, GetSettings().GaugeMinValue, GetSettings().GaugeMaxValue); return result; }
    public void RenderAll() { RenderDiagram(); }
    /// <summary>
    /// Chooses the layout from settings and draws the whole diagram in one pass; nothing is cleared
    /// beforehand.
    /// </summary>
    public void RenderDiagram() {
        bool delayLabel = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
        // Refreshes each node's IsSignalIntersection before any badge, gauge or table reads it;
        // this happens only in delay mode, and only delay-mode code reads that flag here.
        if (delayLabel) { GetNetwork().DetermineNodesIsSignal(); }
        bool sankeyDiagram = IsSankeyEnabled();
        bool gridLayout = GetSettings().GetTimeSpaceEnabled();
        if (gridLayout) {
            DrawNodeGrid(GetVisual(), sankeyDiagram);
        } else {
            DrawNodes(GetVisual(), sankeyDiagram);
        }
    }
    /// <summary>
    /// Draws a square frame of side 2*halfSize around center, the ID box at its top-left corner
    /// with the node name beside it, and in delay mode a delay box rising from the bottom-left
    /// corner.
    /// </summary>
    public void DrawNodeBadge(global::System.Windows.Point center, int halfSize, Intersection node) {
        global::System.Windows.Point topLeft = RoadGeometry.OffsetPoint(center, (-halfSize), (-halfSize));
        global::System.Windows.Point bottomRight = RoadGeometry.OffsetPoint(center, halfSize, halfSize);
        // Transparent fill, so only the outline is visible and content drawn earlier stays visible
        // inside the frame.
        DrawingHelper.AddBrushLine(GetVisual(), topLeft, bottomRight, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Transparent);
        DrawTooltip(topLeft, node.ID.ToString(), node.Name, false, true);
        {
            bool showDelay = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
            if (showDelay) {
                DrawTooltip(RoadGeometry.OffsetPoint(center, (-halfSize), halfSize), AppUtilities.FormatWithUnit(node.GetDelayForApproach(GetEvalStartTime()), GetSettings().NodeLabelPrecision), string.Empty, true, node.IsSignalIntersection);
            }
        }
    }
    /// <summary>
    /// Draws one straight line for a run of connected nodes from (startRow,startCol) to
    /// (endRow,endCol). An end is pushed past its node when that node has links matching the
    /// context predicates, so the line visibly leaves the outer nodes of the run.
    /// </summary>
    public void DrawLinkSegment(int startRow, int startCol, int endRow, int endCol, int rows, int cols, long startNodeId, long endNodeId, double[] distJunctions, double[] distLinks, double maxWidth, double maxHeight, SegmentAxis orientation) {
        LinkSearchContext context = new LinkSearchContext();
        // The default direction pair serves horizontal runs; these codes are also stored in the
        // context that the predicates IsFromFromDirection, IsToFromDirection, IsToToDirection and IsFromToDirection read.
        context.fromDirection = RuntimeGuard.Lookup(1924536664);
        context.toDirection = RuntimeGuard.Lookup(1924536650);
        context.evalStartTime = renderContext.VHelperFile.NodeEvalStartTime;
        double tx = 0;
        double ty = 0;
        // An orientation of SegmentAxis.Links selects the vertical direction pair and the row-based offsets
        // below.
        bool vertical = orientation == SegmentAxis.Links;
        if (vertical) {
            context.fromDirection = RuntimeGuard.Lookup(1924536643);
            context.toDirection = RuntimeGuard.Lookup(1924536657);
        }
        // The Nodes indexer is reached only with IDs that DrawLinks has already checked with
        // ContainsKey.
        Intersection startNode = GetNetwork().Nodes[startNodeId];
        bool hasHIn = System.Linq.Enumerable.Any(startNode.GetLinks().Values, context.IsFromFromDirection);
        bool hasHOut = System.Linq.Enumerable.Any(startNode.GetLinks().Values, context.IsToFromDirection);
        // Offset is applied only when the start node has a link matching either predicate;
        // otherwise the line starts exactly at the node.
        bool needHOffset = hasHIn || hasHOut;
        if (needHOffset) {
            bool horizontal = orientation == SegmentAxis.Junctions;
            if (horizontal) {
                // The first column gets a fixed pull-back of 40; any other column gets a third of
                // the gap to the previous column, e.g. distJunctions[startCol-1] = 90 gives tx =
                // -30.
                bool first = startCol == 0;
                if (first) {
                    tx = -(40);
                } else {
                    tx = -distJunctions[startCol - 1] / 3;
                }
            }
            bool vertLink = orientation == SegmentAxis.Links;
            if (vertLink) {
                // Same rule on rows: row 0 pulls up by 40, otherwise a third of the gap to the
                // previous row.
                bool first = startRow == 0;
                if (first) {
                    ty = -(40);
                } else {
                    ty = -distLinks[startRow - 1] / 3;
                }
            }
        }
        // Uses the same cumulative grid-to-point mapping as node placement in DrawNodeGrid, so the
        // line meets node centres exactly when the offsets are zero.
        global::System.Windows.Point p1 = RoadGeometry.GetCumulativeOffsetPoint(startRow, startCol, distJunctions, distLinks, maxWidth, maxHeight, tx, ty);
        Intersection endNode = GetNetwork().Nodes[endNodeId];
        bool hasHOut2 = System.Linq.Enumerable.Any(endNode.GetLinks().Values, context.IsToToDirection);
        bool hasHIn2 = System.Linq.Enumerable.Any(endNode.GetLinks().Values, context.IsFromToDirection);
        double tx2 = 0;
        double ty2 = 0;
        bool needHOffset2 = hasHOut2 || hasHIn2;
        if (needHOffset2) {
            bool horizontal = orientation == SegmentAxis.Junctions;
            if (horizontal) {
                // The last column extends 40 past the node; otherwise a third of the gap to the
                // next column, which is distJunctions[endCol]; e.g. a gap of 120 gives tx2 = 40.
                bool last = endCol == (cols - 1);
                if (last) {
                    tx2 = 40;
                } else {
                    tx2 = distJunctions[endCol] / 3;
                }
            }
            bool vertLink = orientation == SegmentAxis.Links;
            if (vertLink) {
                // Vertical counterpart: the last row extends by 40, otherwise by distLinks[endRow]
                // / 3.
                bool last = endRow == (rows - 1);
                if (last) {
                    ty2 = 40;
                } else {
                    ty2 = distLinks[endRow] / 3;
                }
            }
        }
        global::System.Windows.Point p2 = RoadGeometry.GetCumulativeOffsetPoint(endRow, endCol, distJunctions, distLinks, maxWidth, maxHeight, tx2, ty2);
        DrawingHelper.AddLine(GetVisual(), p1, p2, GetStyles().GetBlackPen());
    }
    /// <summary>
    /// Scans the ID grid twice, rows first and then columns, to find maximal runs of consecutively
    /// connected nodes, and draws one DrawLinkSegment per run. Cells holding zero, a negative value
    /// or an unknown ID count as empty, so a run can span empty cells. A current link of 0 means no
    /// run is open, which relies on real node IDs being positive.
    /// </summary>
    public void DrawLinks(long[,] links, double[] distJunctions, double[] distLinks, double maxWidth, double maxHeight) {
        int rows = links.GetLength(0);
        int cols = links.GetLength(1);
        long currentHLink = 0;
        int currentHStart = 0;
        int currentHEnd = 0;
        int row, col;
        long currentVLink = 0;
        int currentVStart = 0;
        int currentVEnd = 0;
        // Computed once and passed unchanged to every IsNodeDirectlyConnected call in both passes.
        Dictionary<long, List<long>> done = GetNetwork().GetLinksAcrossNode(links, GetEvalStartTime());
        // Horizontal identification
        for (row = 0; row < rows; row++) {
            for (col = 0; col < cols; col++) {
                long current = links[row, col];
                // Non-positive or unknown IDs are skipped without closing the open run.
                bool valid = current > 0 && GetNetwork().Nodes.ContainsKey(current);
                if (valid) {
                    // Opens a run on the first valid cell and records its node and start column.
                    bool first = currentHLink == 0;
                    if (first) {
                        currentHLink = current;
                        currentHStart = col;
                    }
                    currentHEnd = col;
                    // A valid cell in the last column always closes the run; a node alone there
                    // still gets a segment from col to col, stretched only by the end offsets.
                    bool last = col == (cols - 1);
                    if (last) {
                        DrawLinkSegment(row, currentHStart, row, col, rows, cols, currentHLink, current, distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Junctions);
                        currentHLink = 0;
                    } else {
                        // Search to the right for the next node; the run ends when it is not connected
                        for (int nextCol = col + 1; nextCol < cols; nextCol++) {
                            long other = links[row, nextCol];
                            bool validOther = other > 0 && GetNetwork().Nodes.ContainsKey(other);
                            if (validOther) {
                                // Connectivity is tested forward with the first direction code,
                                // then in reverse with the opposite code, so a link in either
                                // direction keeps the run going.
                                bool connected = GetNetwork().IsNodeDirectlyConnected(current, other, RuntimeGuard.Lookup(1924536664), done, links, GetEvalStartTime());
                                if (!connected) {
                                    connected = GetNetwork().IsNodeDirectlyConnected(other, current, RuntimeGuard.Lookup(1924536650), done, links, GetEvalStartTime());
                                }
                                // A break in connectivity draws the run so far with the current
                                // cell as its end node, closes it, and moves col so that the outer
                                // loop's increment lands on nextCol.
                                if (!connected) {
                                    DrawLinkSegment(row, currentHStart, row, currentHEnd, rows, cols, currentHLink, current, distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Junctions);
                                    currentHLink = 0;
                                    col = nextCol - 1;
                                }
                                // Runs whether or not the nodes connect; when they do, the run's
                                // end moves to nextCol, and the outer loop still steps through the
                                // skipped empty cells, which change nothing.
                                currentHEnd = nextCol;
                                break;
                            }
                        }
                    }
                }
            }
            // A run is still open here only when no valid cell followed its last node; it is
            // closed using the node at currentHEnd as the end node.
            bool p3 = currentHLink > 0;
            if (p3) {
                DrawLinkSegment(row, currentHStart, row, currentHEnd, rows, cols, currentHLink, links[row, currentHEnd], distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Junctions);
                currentHLink = 0;
            }
        }
        // Vertical identification
        for (col = 0; col < cols; col++) {
            for (row = 0; row < rows; row++) {
                long current = links[row, col];
                bool valid = current > 0 && GetNetwork().Nodes.ContainsKey(current);
                if (valid) {
                    bool first = currentVLink == 0;
                    if (first) {
                        currentVLink = current;
                        currentVStart = row;
                    }
                    currentVEnd = row;
                    bool last = row == (rows - 1);
                    if (last) {
                        DrawLinkSegment(currentVStart, col, row, col, rows, cols, currentVLink, current, distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Links);
                        currentVLink = 0;
                    } else {
                        // Search down for the next node; the run ends when it is not connected
                        for (int nextRow = row + 1; nextRow < rows; nextRow++) {
                            long other = links[nextRow, col];
                            bool validOther = other > 0 && GetNetwork().Nodes.ContainsKey(other);
                            if (validOther) {
                                // Vertical connectivity uses the vertical pair: forward with the
                                // first code, reverse with the second.
                                bool connected = GetNetwork().IsNodeDirectlyConnected(current, other, RuntimeGuard.Lookup(1924536643), done, links, GetEvalStartTime());
                                if (!connected) {
                                    connected = GetNetwork().IsNodeDirectlyConnected(other, current, RuntimeGuard.Lookup(1924536657), done, links, GetEvalStartTime());
                                }
                                if (!connected) {
                                    // A break closes the vertical run at currentVEnd and
                                    // repositions row so the outer loop resumes at nextRow.
                                    DrawLinkSegment(currentVStart, col, currentVEnd, col, rows, cols, currentVLink, current, distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Links);
                                    currentVLink = 0;
                                    row = nextRow - 1;
                                }
                                currentVEnd = nextRow;
                                break;
                            }
                        }
                    }
                }
            }
            // Closes a vertical run left open because no valid cell followed it in the column.
            bool p11 = currentVLink > 0;
            if (p11) {
                DrawLinkSegment(currentVStart, col, currentVEnd, col, rows, cols, currentVLink, links[currentVEnd, col], distJunctions, distLinks, maxWidth, maxHeight, SegmentAxis.Links);
                currentVLink = 0;
            }
        }
    }
    /// <summary>
    /// Free-layout path: nodes are packed in rows in selection order, and the legend is drawn after
    /// them.
    /// </summary>
    public void DrawNodes(global::System.Windows.Media.DrawingVisual target, bool sankey) {
        List<Intersection> selectedNodes = GetSelectedNodes();
        Nullable<NodeFlowScale> colorScale;
        colorScale = default(NodeFlowScale?);
        bool sankeyDiagram = sankey;
        if (sankeyDiagram) {
            // Every selected node gets Sankey turn tables before the shared scale is computed, so
            // the shared scale covers all of them.
            foreach (var node in selectedNodes) { ApplyTurnTables(node, true); }
            // Null unless the shared-scale setting is on; the loop below then falls back to a
            // per-node scale.
            colorScale = GetSharedScale(selectedNodes);
        }
        Nullable<NodeFlowScale> nodeColorScale;
        int count = 0;
        foreach (var node in selectedNodes) {
            if (!sankey) {
                nodeColorScale = default(NodeFlowScale?);
            } else {
                // A shared scale takes precedence; otherwise each node is scaled on its own via
                // NodeFlowScale.ForNode(node).
                nodeColorScale = colorScale ?? NodeFlowScale.ForNode(node);
            }
            // count is passed by reference and grows only for nodes that have turns, so skipped
            // nodes leave no gaps in the layout.
            DrawSingleNode(target, node, nodeColorScale, ref count);
        }
        // Legend position is derived from the number of selected nodes, not from the number
        // actually drawn.
        DrawLegend(selectedNodes.Count);
    }
    /// <summary>
    /// An empty or null selection string means every network node, in dictionary order. Otherwise
    /// tokens are split, trimmed and parsed; unparsable or unknown IDs are dropped without notice,
    /// and repeated IDs are kept, so the same node can be drawn twice. E.g. tokens "12", "abc",
    /// "99" with 99 unknown give just node 12.
    /// </summary>
    List<Intersection> GetSelectedNodes() {
        string selected = renderContext.VHelperFile.SelectedNodeIdsToDraw;
        List<Intersection> results;
        bool empty = string.IsNullOrEmpty(selected);
        if (empty) {
            results = System.Linq.Enumerable.ToList(GetNetwork().Nodes.Values);
        } else {
            var list = new List<Intersection>();
            foreach (string item in selected.Split(new string[] { RuntimeGuard.Lookup(1924536965) }, StringSplitOptions.RemoveEmptyEntries)) {
                Intersection node = null;
                bool found = long.TryParse(item.Trim(), out long id) && GetNetwork().Nodes.TryGetValue(id, out node);
                if (found) {
                    list.Add(node);
                }
            }
            results = list;
        }
        return results;
    }
    /// <summary>
    /// Passes the node and current settings (time, orthogonal mode, override turns, file, network,
    /// the node diagram label text) to TurnTables.nlz; every drawing path calls this before reading the node's turns or
    /// timing slots. Its body is moved aside (NodeDiagramRenderer.Aside.cs): until it is written the call does nothing.
    /// </summary>
    partial void ApplyTurnTables(Intersection node, bool isSankey);
    /// <summary>
    /// Draws one free-layout node in the next row slot: body (Sankey when a scale is given), then
    /// an optional gauge. Nodes without turns draw nothing and consume no slot.
    /// </summary>
    void DrawSingleNode(System.Windows.Media.DrawingVisual target, Intersection node, Nullable<NodeFlowScale> scale, ref int counter) {
        var turns = node.GetLinksFrom(GetEvalStartTime());
        ApplyTurnTables(node, scale.HasValue);
        bool valid = System.Linq.Enumerable.Count(turns) > 0;
        if (valid) {
            // Incremented before positioning, so the first drawn node goes to grid index 1.
            counter = counter + 1;
            global::System.Windows.Point position = RoadGeometry.GridToPoint(
                counter,
                GetSettings().NodeDiagramNodesPerRow,
                GetSettings().NodeDiagramSquareSize);
            bool sankeyDiagram = scale.HasValue;
            if (sankeyDiagram) {
                DrawSankeyNode(target, node, position, turns, scale.Value, true);
            } else {
                DrawNodeBody(target, node, position, turns, true, true);
            }
            // A gauge needs all three: delay labelling, the ShowGauge setting and a signal node.
            bool showGauge = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay
                && GetSettings().ShowGauge
                && node.IsSignalIntersection;
            if (showGauge) {
                // Offsets the gauge centre toward the upper right of the node square (WPF y grows
                // downward): e.g. square 200 and gauge 80 give offset 60, so the centre moves by
                // (+60, -60).
                int offset = (GetSettings().NodeDiagramSquareSize - GetSettings().GaugeSize) / 2;
                DrawGauge(RoadGeometry.OffsetPoint(position, offset, (-offset)), node.GetDelayForApproach(GetEvalStartTime()));
            }
        }
    }
    /// <summary>
    /// Draws a legend box to the right of the first row of diagrams, with entries stacked downward
    /// at steps of the ID square size plus 10. E.g. square 150, 3 nodes, 4 per row: x =
    /// 150*(3+1)+20 = 620, and the box is 185 wide by 145 high, since labelWidth serves as its
    /// height.
    /// </summary>
    public void DrawLegend(int nodeCount) {
        int squareSize = GetSettings().NodeDiagramSquareSize + 35;
        int labelWidth = GetSettings().NodeDiagramSquareSize - 5;
        int diagramCount = Math.Min(nodeCount, GetSettings().NodeDiagramNodesPerRow);
        global::System.Windows.Point diagramStart = new System.Windows.Point(GetSettings().NodeDiagramSquareSize * (diagramCount + 1) + 20, 10);
        DrawingHelper.AddBrushLine(GetVisual(), diagramStart, RoadGeometry.OffsetPoint(diagramStart, squareSize, labelWidth), GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Transparent);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924300857), RoadGeometry.OffsetPoint(diagramStart, 2, 2), 20, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Left);
        global::System.Windows.Point rowTop = RoadGeometry.OffsetPoint(diagramStart, 0, 30);
        DrawingHelper.AddLine(GetVisual(), rowTop, RoadGeometry.OffsetPoint(rowTop, squareSize, 0), GetStyles().GetBlackPen());
        // The first entry shows the dark blue ID square with its caption to the right, 5 past the
        // square and nudged 6 up.
        global::System.Windows.Point squareTopLeft = RoadGeometry.OffsetPoint(rowTop, 10, 15);
        int squareSize2 = GetSettings().NodeDiagramIDSquareSize;
        global::System.Windows.Point squareBottomRight = RoadGeometry.OffsetPoint(squareTopLeft, squareSize2, squareSize2);
        DrawingHelper.AddBrushLine(GetVisual(), squareTopLeft, squareBottomRight, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.DarkBlue);
        global::System.Windows.Point squareMiddleTextStartLocation = RoadGeometry.GetMidpoint(squareTopLeft, squareBottomRight);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924465412), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.White, System.Windows.TextAlignment.Center);
        squareMiddleTextStartLocation = RoadGeometry.OffsetPoint(squareMiddleTextStartLocation, squareSize2 + 5, -6);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924300847), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Left);
        // Delay mode adds two more entries: a green square and a green circle, each with its own
        // caption.
        bool p29 = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
        if (p29) {
            squareTopLeft = RoadGeometry.OffsetPoint(squareTopLeft, 0, squareSize2 + 10);
            squareBottomRight = RoadGeometry.OffsetPoint(squareTopLeft, squareSize2, squareSize2);
            DrawingHelper.AddBrushLine(GetVisual(), squareTopLeft, squareBottomRight, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Green);
            squareMiddleTextStartLocation = RoadGeometry.GetMidpoint(squareTopLeft, squareBottomRight);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924561537), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.White, System.Windows.TextAlignment.Center);
            squareMiddleTextStartLocation = RoadGeometry.OffsetPoint(squareMiddleTextStartLocation, squareSize2 + 5, -6);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924300800), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Left);
            squareTopLeft = RoadGeometry.OffsetPoint(squareTopLeft, 0, squareSize2 + 10);
            squareBottomRight = RoadGeometry.OffsetPoint(squareTopLeft, squareSize2, squareSize2);
            // Integer division happens first: an ID square of 15 gives 7 + 1 = 8 as the circle
            // radius.
            double delayLineHalfLength = squareSize2 / 2 + 1;
            squareMiddleTextStartLocation = RoadGeometry.GetMidpoint(squareTopLeft, squareBottomRight);
            DrawingHelper.AddEllipse(GetVisual(), squareMiddleTextStartLocation, delayLineHalfLength, delayLineHalfLength, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Green, false);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924629920), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.White, System.Windows.TextAlignment.Center);
            squareMiddleTextStartLocation = RoadGeometry.OffsetPoint(squareMiddleTextStartLocation, squareSize2 + 5, -6);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924300885), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Left);
        }
        // The final entry is a short right-pointing arrow whose caption includes the node diagram
        // label text.
        squareTopLeft = RoadGeometry.OffsetPoint(squareTopLeft, 0, squareSize2 + 10);
        squareBottomRight = RoadGeometry.OffsetPoint(squareTopLeft, squareSize2, squareSize2);
        squareMiddleTextStartLocation = RoadGeometry.GetMidpoint(squareTopLeft, squareBottomRight);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924495933), squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
        global::System.Windows.Point arrowTail = RoadGeometry.OffsetPoint(squareMiddleTextStartLocation, 5, 0);
        global::System.Windows.Point arrowHead = RoadGeometry.OffsetPoint(arrowTail, 12, 0);
        DrawingHelper.AddLine(GetVisual(), arrowTail, arrowHead, GetStyles().GetBlackPen());
        DrawingHelper.AddArrow(GetVisual(), arrowHead, new System.Windows.Vector(1, 0), GetStyles().GetBlackPen(), 2.5);
        squareMiddleTextStartLocation = RoadGeometry.OffsetPoint(squareMiddleTextStartLocation, squareSize2 + 5, -6);
        string label = RuntimeGuard.Lookup(1924300866) + GetSettings().GetNodeDiagramLabelText() + RuntimeGuard.Lookup(1924301234);
        DrawingHelper.AddText(GetVisual(), label, squareMiddleTextStartLocation, 10, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Left);
    }
    /// <summary>
    /// Draws a table to the right of the grid at x = totalWidth + 100 with one 18-unit row per grid
    /// node, sorted by ID. It has ID and name columns, plus in delay mode the formatted delay, band
    /// label and a coloured bar whose length follows the delay. CreatePoint places each cell using
    /// maxSize and conflictSize.
    /// </summary>
    public void DrawNodeLabels(long[,] grid, double totalWidth, double totalHeight, double maxSize, double conflictSize) {
        List<long> tab = new List<long>();
        for (int row = 0; row < grid.GetLength(0); row++) {
            for (int col = 0; col < grid.GetLength(1); col++) {
                long id = grid[row, col];
                bool valid = id > 0 && GetNetwork().Nodes.ContainsKey(id);
                if (valid) {
                    tab.Add(id);
                }
            }
        }
        // Ascending order; a node placed in several cells appears once per cell.
        tab.Sort();
        int fontSize = GetSettings().NodeLabelFontSize - 2;
        int rowIndex = 0;
        // Row y = rowIndex*18 - 30, so the header sits at -30 and data rows at -12, 6, 24 and so
        // on.
        int headerOffsetY = rowIndex * 18 - 30;
        double headerX = totalWidth + 100;
        global::System.Windows.Point header = RoadGeometry.CreatePoint(headerX, headerOffsetY, maxSize, conflictSize);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924535370), header, fontSize + 1, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
        // Columns sit 65 units apart for the name, then 35 each for delay and band.
        global::System.Windows.Point headerPosition = RoadGeometry.OffsetPoint(header, 65, 0);
        DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924535721), headerPosition, fontSize + 1, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
        bool headerDelay = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
        if (headerDelay) {
            headerPosition = RoadGeometry.OffsetPoint(headerPosition, 35, 0);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924523489), headerPosition, fontSize + 1, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
            headerPosition = RoadGeometry.OffsetPoint(headerPosition, 35, 0);
            DrawingHelper.AddText(GetVisual(), RuntimeGuard.Lookup(1924627769), headerPosition, fontSize + 1, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
        }
        // Header rule runs from 5 left of the first header cell to 10 past the last one, 10 below
        // the header baseline.
        DrawingHelper.AddLine(GetVisual(), RoadGeometry.OffsetPoint(header, -5, 10), RoadGeometry.OffsetPoint(headerPosition, 10, 10), GetStyles().GetBlackPen());
        rowIndex = 1;
        foreach (long i in tab) {
            Intersection node = null;
            // Every ID in tab passed a ContainsKey check when collected, so this lookup finds it.
            bool valid = GetNetwork().Nodes.ContainsKey(i);
            if (valid) {
                node = GetNetwork().Nodes[i];
            }
            int offsetRow = rowIndex * 18 - 30;
            double offsetRowX = totalWidth + 100;
            global::System.Windows.Point position = RoadGeometry.CreatePoint(offsetRowX, offsetRow, maxSize, conflictSize);
            DrawingHelper.AddText(GetVisual(), i.ToString(), position, fontSize, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
            position = RoadGeometry.OffsetPoint(position, 65, 0);
            DrawingHelper.AddText(GetVisual(), node.Name, position, fontSize, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
            bool isDelay = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
            if (isDelay) {
                bool validDelay = node != null;
                if (validDelay) {
                    double value = node.GetDelayForApproach(GetEvalStartTime());
                    position = RoadGeometry.OffsetPoint(position, 35, 0);
                    DrawingHelper.AddText(GetVisual(), AppUtilities.FormatWithUnit(value, GetSettings().NodeLabelPrecision) + RuntimeGuard.Lookup(1924544811), position, fontSize, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
                    // Measures the same string just drawn; Item2 is used as the text height, which
                    // becomes the bar's height.
                    var delayText = DrawingHelper.MeasureText(
                        AppUtilities.FormatWithUnit(value, GetSettings().NodeLabelPrecision) + RuntimeGuard.Lookup(1924544811),
                        fontSize,
                        System.Windows.Media.Brushes.Black,
                        System.Windows.TextAlignment.Center,
                        GetScale());
                    double textHeight = delayText.Item2;
                    bool signal = node.IsSignalIntersection;
                    // Band label and bar are added only for signal nodes; non-signal rows stop at
                    // the delay value.
                    if (signal) {
                        position = RoadGeometry.OffsetPoint(position, 35, 0);
                        DrawingHelper.AddText(GetVisual(), Views.NetworkPalette.GetSpeedBandLabel(value), position, fontSize, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
                        // Moves 35 right and up by half the text height so the bar is vertically
                        // centred on the row's text.
                        position = RoadGeometry.OffsetPoint(position, 35, -textHeight / 2);
                        DrawGaugeMarker(position, textHeight, value);
                    }
                }
            }
            rowIndex++;
        }
    }
    /// <summary>
    /// Draws a bar whose width follows the value mapped from the 0–120 range onto 0–200 units (60
    /// gives 100), filled with the level brush for that value.
    /// </summary>
    public void DrawGaugeMarker(global::System.Windows.Point position, double height, double value) {
        double width = RoadGeometry.InterpolateClamped(value, 0, 120, 0, 200, true);
        global::System.Windows.Point end = RoadGeometry.OffsetPoint(position, width, height);
        DrawingHelper.AddBrushLine(GetVisual(), position, end, GetStyles().GetBlackPen(), GetStyles().GetBrushForLevel(value));
    }
    /// <summary>
    /// Grid-layout path, with this order: parse the grid; apply turn tables while checking every
    /// ID; measure gaps and stop on a zero gap; draw link runs; draw node bodies, gauges and
    /// badges; then the label table. Any validation failure returns before anything is drawn.
    /// </summary>
    public void DrawNodeGrid(global::System.Windows.Media.DrawingVisual target, bool sankey) {
        int fontSize = GetSettings().NodeLabelFontSize;
        string layout = renderContext.VHelperFile.NodeDiagramLayoutGrid;
        double conflictSize = GetSettings().GetConflictShapeSizeB();
        // A null grid ends rendering quietly, with nothing drawn and nothing logged.
        long[,] grid = GetNetwork().ParseNodeDiagramLayoutGrid(layout, null);
        bool noGrid = grid == null;
        if (noGrid) {
            return;
        }
        List<Intersection> gridNodes = new List<Intersection>();
        for (int row = 0; row < grid.GetLength(0); row++) {
            for (int col = 0; col < grid.GetLength(1); col++) {
                long id = grid[row, col];
                bool known = id > 0 && GetNetwork().Nodes.ContainsKey(id);
                if (known) {
                    Intersection node = GetNetwork().Nodes[id];
                    // Turn tables are applied here, with the Sankey flag, to every known grid node
                    // before any distances or scales are computed.
                    ApplyTurnTables(node, sankey);
                    gridNodes.Add(node);
                } else if (id > 0) {
                    LogBroker.Publish(this, RuntimeGuard.Lookup(1924301225) + id.ToString(), true);
                    return;
                }
            }
        }
        // Item1 holds the gaps between adjacent columns and Item2 the gaps between adjacent rows;
        // DrawLinkSegment and GetCumulativeOffsetPoint index them the same way.
        Tuple<double[], double[]> distances = GetNetwork().GetDistanceAmongNodes(grid, GetEvalStartTime());
        double[] distJunctions = distances.Item1;
        double[] distLinks = distances.Item2;
        string error = string.Empty;
        if (distJunctions != null) {
            // A zero gap at index i means columns i and i+1 would overlap; the message names the
            // nodes in row 0 at those columns.
            int index = Array.IndexOf(distJunctions, 0d);
            if (index >= 0) {
                error = RuntimeGuard.Lookup(1924301189) + grid[0, index].ToString() + RuntimeGuard.Lookup(1924559995) + grid[0, index + 1].ToString();
            }
        }
        if (distLinks != null) {
            // A zero row gap is reported using column 0; when both arrays contain a zero, this
            // message replaces the column one.
            int index = Array.IndexOf(distLinks, 0d);
            if (index >= 0) {
                error = RuntimeGuard.Lookup(1924301189) + grid[index, 0].ToString() + RuntimeGuard.Lookup(1924559995) + grid[index + 1, 0].ToString();
            }
        }
        if (!string.IsNullOrEmpty(error)) {
            // Adds fixed explanatory lines to the message, logs it as an error and stops before
            // drawing.
            error = error + RuntimeGuard.Lookup(1924301297) + Environment.NewLine + RuntimeGuard.Lookup(1924301275) + Environment.NewLine + RuntimeGuard.Lookup(1924301116) + Environment.NewLine + RuntimeGuard.Lookup(1924301067);
            LogBroker.Publish(this, error, true);
            return;
        }
        // A missing gap array counts as zero size; maxSize is the larger total and is passed to
        // the geometry helpers with conflictSize.
        double totalWidth = distJunctions != null ? System.Linq.Enumerable.Sum(distJunctions) : 0d;
        double totalHeight = distLinks != null ? System.Linq.Enumerable.Sum(distLinks) : 0d;
        double maxSize = totalWidth > totalHeight ? totalWidth : totalHeight;
        // Links are drawn before nodes so the later node graphics render above the lines.
        DrawLinks(grid, distJunctions, distLinks, maxSize, conflictSize);
        Nullable<NodeFlowScale> sharedScale;
        if (!sankey) {
            sharedScale = default(NodeFlowScale?);
        } else {
            sharedScale = GetSharedScale(gridNodes);
        }
        for (int row = 0; row < grid.GetLength(0); row++) {
            for (int col = 0; col < grid.GetLength(1); col++) {
                long id = grid[row, col];
                bool known = id > 0 && GetNetwork().Nodes.ContainsKey(id);
                if (!known) {
                    continue;
                }
                Intersection node = GetNetwork().Nodes[id];
                global::System.Windows.Point position;
                // With no gap data at all, every node is placed at the origin.
                if (distJunctions == null && distLinks == null) {
                    position = new global::System.Windows.Point(0, 0);
                } else {
                    position = RoadGeometry.GetCumulativeOffsetPoint(row, col, distJunctions, distLinks, maxSize, conflictSize, 0, 0);
                }
                IEnumerable<QueueCounterRecord> turns = node.GetLinksFrom(GetEvalStartTime());
                bool hasTurns = System.Linq.Enumerable.Count(turns) > 0;
                if (hasTurns) {
                    if (sankey) {
                        // Grid nodes draw without the frame, badge or arrows, because the circular
                        // grid badge below marks the node.
                        DrawSankeyNode(target, node, position, turns, sharedScale ?? NodeFlowScale.ForNode(node), false);
                    } else {
                        DrawNodeBody(target, node, position, turns, false, false);
                    }
                    bool delayLabel = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay;
                    if (delayLabel) {
                        bool showGauge = GetSettings().ShowGauge && node.IsSignalIntersection;
                        if (showGauge) {
                            // Same gauge offset as in DrawSingleNode, measured from the grid
                            // position.
                            int offset = (GetSettings().NodeDiagramSquareSize - GetSettings().GaugeSize) / 2;
                            DrawGauge(RoadGeometry.OffsetPoint(position, offset, -offset), node.GetDelayForApproach(GetEvalStartTime()));
                        }
                    }
                }
                // Signal nodes in delay mode get a circle of radius fontSize + 1 filled with the
                // delay-level brush, labelled with the ID, a separator and the band label; other
                // nodes get a gray circle showing only the ID.
                bool signalDelay = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay && node.IsSignalIntersection;
                if (signalDelay) {
                    DrawingHelper.AddEllipse(GetVisual(), position, fontSize + 1, fontSize + 1, GetStyles().GetBlackPen(), GetStyles().GetBrushForLevel(node.GetDelayForApproach(GetEvalStartTime())), false);
                    System.Windows.Media.Brush textBrush = System.Windows.Media.Brushes.White;
                    string band = Views.NetworkPalette.GetSpeedBandLabel(node.GetDelayForApproach(GetEvalStartTime()));
                    // These two bands switch the badge text from white to black.
                    if (band == RuntimeGuard.Lookup(1924629912) || band == RuntimeGuard.Lookup(1924629888)) {
                        textBrush = System.Windows.Media.Brushes.Black;
                    }
                    DrawingHelper.AddText(GetVisual(), id.ToString() + RuntimeGuard.Lookup(1924552143) + Views.NetworkPalette.GetSpeedBandLabel(node.GetDelayForApproach(GetEvalStartTime())), position, fontSize, textBrush, System.Windows.TextAlignment.Center);
                } else {
                    DrawingHelper.AddEllipse(GetVisual(), position, fontSize + 1, fontSize + 1, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Gray, false);
                    DrawingHelper.AddText(GetVisual(), id.ToString(), position, fontSize, System.Windows.Media.Brushes.White, System.Windows.TextAlignment.Center);
                }
            }
        }
        // The label table goes last, using the same totals and scaling values as node placement.
        DrawNodeLabels(grid, totalWidth, totalHeight, maxSize, conflictSize);
    }
    /// <summary>
    /// Used by DrawNodeBody: draws a level-coloured circle with only the band label (no ID), and
    /// only for signal nodes in delay mode; the two bands that DrawNodeGrid also checks get black
    /// text.
    /// </summary>
    public void DrawSignalBadge(Intersection node, global::System.Windows.Point position) {
        bool signalDelay = GetSettings().NodeDiagramLabel == Views.MetricKind.Delay && node.IsSignalIntersection;
        if (signalDelay) {
            int fontSize = GetSettings().NodeLabelFontSize;
            System.Windows.Media.Brush fill = GetStyles().GetBrushForLevel(node.GetDelayForApproach(GetEvalStartTime()));
            DrawingHelper.AddEllipse(GetVisual(), position, fontSize + 1, fontSize + 1, GetStyles().GetBlackPen(), fill, false);
            System.Windows.Media.Brush textBrush = System.Windows.Media.Brushes.White;
            string band = Views.NetworkPalette.GetSpeedBandLabel(node.GetDelayForApproach(GetEvalStartTime()));
            if (band == RuntimeGuard.Lookup(1924629912) || band == RuntimeGuard.Lookup(1924629888)) {
                textBrush = System.Windows.Media.Brushes.Black;
            }
            DrawingHelper.AddText(GetVisual(), Views.NetworkPalette.GetSpeedBandLabel(node.GetDelayForApproach(GetEvalStartTime())), position, fontSize, textBrush, System.Windows.TextAlignment.Center);
        }
    }
    /// <summary>
    /// Draws the non-Sankey body: turns are grouped by approach direction, then badge, group
    /// labels, optional arrows and the signal badge are drawn in that order, so the badge sits on
    /// top. labelOffset starts from half the ID square's diagonal (ID square 20 gives about 14.1).
    /// </summary>
    public void DrawNodeBody(System.Windows.Media.DrawingVisual target, Intersection node, global::System.Windows.Point center, IEnumerable<QueueCounterRecord> turns, bool drawBadge, bool drawArrows) {
        NodeDisplaySettings display = GetDisplaySettings();
        Dictionary<string, ItemGroup> groups = DiagramDrawing.BuildScenarioMap(turns, display.GetShowLabels());
        double labelOffset = DiagramDrawing.GetLabelOffset(display, GetSettings().NodeDiagramIDSquareSize * Math.Sqrt(2) / 2);
        int sign = DiagramDrawing.Sign(display.GetShowLabels());
        int halfSize = GetSettings().NodeDiagramSquareSize / 2;
        if (drawBadge) {
            DrawNodeBadge(center, halfSize, node);
        }
        DrawGroupLabels(target, center, groups, labelOffset, sign, display);
        if (drawArrows) {
            // Arrow length is half the square minus 18: square 150 gives 57.
            int arrowLength = GetSettings().NodeDiagramSquareSize / 2 - 18;
            DrawGroupArrows(node, center, groups, arrowLength);
            DrawMissingApproachArrows(node, center, groups, arrowLength);
        }
        DrawSignalBadge(node, center);
    }
    /// <summary>
    /// Places each direction group's label series greedily without overlap. The ID square is
    /// reserved first, then each group is rendered up to five times, each attempt pushed one extent
    /// further out along its flow direction. The first result whose inflated bounds miss every
    /// placed rectangle (tested with bounds.Overlaps) is kept. E.g. offset 20 and extent 30 try 20, 50,
    /// 80, 110, 140.
    /// </summary>
    private void DrawGroupLabels(System.Windows.Media.DrawingVisual target, global::System.Windows.Point center, Dictionary<string, ItemGroup> groups, double labelOffset, int sign, NodeDisplaySettings display) {
        List<Rect> placed = new List<Rect>();
        double idSize = GetSettings().NodeDiagramIDSquareSize;
        placed.Add(new Rect(center.X - idSize / 2, center.Y - idSize / 2, idSize, idSize));
        foreach (string direction in DiagramDrawing.DirectionNames) {
            // Indexes with every name in DirectionNames, so the map from BuildScenarioMap must
            // hold an entry for each; a missing key throws KeyNotFoundException.
            ItemGroup group = groups[direction];
            if (!group.HasItems()) {
                continue;
            }
            double extent = DiagramDrawing.MeasureExtent(group.GetItems(), display, GetScale(), TextFormatting.PrimaryTypeface);
            System.Windows.Vector flow = DiagramDrawing.GetFlowDirection(group.GetFirstItem(), display);
            System.Windows.Media.DrawingVisual labels = null;
            // Push the labels outwards until they no longer overlap what is already placed
            for (int attempt = 0; attempt < 5; attempt++) {
                LabelBounds bounds = new LabelBounds();
                labels = new System.Windows.Media.DrawingVisual();
                global::System.Windows.Point start = DiagramDrawing.OffsetPoint(center, flow, labelOffset + attempt * extent, (display.GetClampedLabelSize() / 2d + display.GetLargeLabelSize()) * sign);
                DiagramDrawing.DrawLabelSeries(labels, start, group.GetItems(), extent, sign, GetStyles().GetBlackPen(), GetScale(), TextFormatting.PrimaryTypeface, display);
                bounds.Bounds = labels.DescendantBounds;
                if (!bounds.Bounds.IsEmpty) {
                    // Inflating by the small label size keeps a margin between neighbouring label
                    // blocks.
                    bounds.Bounds.Inflate(display.GetSmallLabelSize(), display.GetSmallLabelSize());
                }
                // Empty output is always accepted, and the fifth attempt is accepted even if it
                // still overlaps.
                bool accepted = bounds.Bounds.IsEmpty || !System.Linq.Enumerable.Any(placed, new Func<Rect, bool>(bounds.Overlaps)) || attempt == 4;
                if (accepted) {
                    if (!bounds.Bounds.IsEmpty) {
                        placed.Add(bounds.Bounds);
                    }
                    break;
                }
            }
            // The visual from the accepted or last attempt is added; earlier attempts are
            // discarded.
            target.Children.Add(labels);
        }
    }
    /// <summary>
    /// One arrow set per non-empty direction group, in DirectionNames order.
    /// </summary>
    private void DrawGroupArrows(Intersection node, global::System.Windows.Point center, Dictionary<string, ItemGroup> groups, int arrowLength) {
        foreach (string direction in DiagramDrawing.DirectionNames) {
            ItemGroup group = groups[direction];
            if (!group.HasItems()) {
                continue;
            }
            DrawGroupArrow(node, center, group, arrowLength);
        }
    }
    /// <summary>
    /// Draws an arrow for the group's first turn. A second arrow is added only in non-orthogonal
    /// mode, for nodes with fewer than two distinct link names, when the group's first two turns
    /// come from different links.
    /// </summary>
    private void DrawGroupArrow(Intersection node, global::System.Windows.Point center, ItemGroup group, int arrowLength) {
        if (group == null || !group.HasItems()) {
            return;
        }
        QueueCounterRecord first = group.GetItems()[0];
        System.Windows.Vector direction = first.GetFromOffset();
        DrawArrowHead(center, direction, arrowLength, group.GetName());
        if (IsOrthogonal()) {
            return;
        }
        if (node.CountDistinctLinkNames(GetEvalStartTime()) >= 2) {
            return;
        }
        if (group.GetItems().Count < 2) {
            return;
        }
        QueueCounterRecord second = group.GetItems()[1];
        if (second.FromLink == first.FromLink) {
            return;
        }
        System.Windows.Vector secondDirection = second.GetFromOffset();
        double angle = System.Windows.Vector.AngleBetween(direction, secondDirection);
        // Spread nearly parallel arrows so both stay visible
        if (Math.Abs(angle) < 5) {
            Matrix rotation = Matrix.Identity;
            double degrees = angle * 3;
            if (FloatingPointExtensions.IsNear(degrees, 0, 1)) {
                degrees = 5 * Math.Sign(degrees);
            }
            if (degrees == 0) {
                degrees = 5;
            }
            rotation.Rotate(degrees);
            secondDirection = rotation.Transform(direction);
        }
        DrawArrowHead(center, secondDirection, arrowLength, group.GetName());
    }
    /// <summary>
    /// Adds arrows for approaches that have no opposite link. Nothing is drawn when four or more
    /// groups match LinkGroupPredicate, and with exactly three only the first missing approach is
    /// drawn. GetGroupNames and GetVectors are read by the same index, so they must stay aligned.
    /// </summary>
    private void DrawMissingApproachArrows(Intersection node, global::System.Windows.Point center, Dictionary<string, ItemGroup> groups, int arrowLength) {
        int groupCount = System.Linq.Enumerable.Count(groups.Values, DelegateCache.LinkGroupPredicate ?? (DelegateCache.LinkGroupPredicate = DelegateCache.Instance.HasItems));
        if (groupCount >= 4) {
            return;
        }
        for (int i = 0; i < node.GetGroupNames().Count; i++) {
            string groupName = node.GetGroupNames()[i];
            string opposite = RoadGeometry.GetOppositeDirectionCode(groupName);
            if (node.GetLinkNames().Contains(opposite)) {
                continue;
            }
            System.Windows.Vector approach = node.GetVectors()[i];
            // The approach vector is reversed so the arrow points to the opposite side, which is
            // the side that has no link.
            approach.Negate();
            DrawArrowHead(center, approach, arrowLength, opposite);
            if (groupCount == 3) {
                return;
            }
        }
    }
    /// <summary>
    /// Draws a label box anchored at position. A normal box grows down and right with the name to
    /// its right; a delay box grows up and right, coloured by level for signals and gray otherwise.
    /// Boxes go straight onto the main visual, then the text visual is added after them so text
    /// stays on top.
    /// </summary>
    public void DrawTooltip(global::System.Windows.Point position, string text, string name, bool isDelay, bool isSignal) {
        System.Windows.Media.DrawingVisual visual = new System.Windows.Media.DrawingVisual();
        DrawingContext dc = visual.RenderOpen();
        string label = text;
        System.Windows.Media.Brush textBrush = System.Windows.Media.Brushes.White;
        if (isDelay) {
            label += RuntimeGuard.Lookup(1924544811);
            string band = Views.NetworkPalette.GetSpeedBandLabel(Convert.ToDouble(text));
            if (band == RuntimeGuard.Lookup(1924629912) || band == RuntimeGuard.Lookup(1924629888)) {
                textBrush = System.Windows.Media.Brushes.Black;
            }
        }
        FormattedText formattedLabel = TextFormatting.CreateFormattedText(label, GetSettings().NodeLabelFontSize, textBrush, GetScale(), System.Windows.TextAlignment.Left, null);
        // Centre alignment makes the x of the draw origin the text's horizontal centre, which is
        // why text positions below use size / 2.
        formattedLabel.TextAlignment = System.Windows.TextAlignment.Center;
        // Box side is the larger of the ID square and the label's larger dimension plus 5: ID
        // square 20 and a 12×14 label give 20.
        double size = Math.Max(GetSettings().NodeDiagramIDSquareSize, Math.Max(formattedLabel.Width, formattedLabel.Height) + 5);
        global::System.Windows.Point bottomRight = RoadGeometry.OffsetPoint(position, size, size);
        bool showName = !isDelay && !string.IsNullOrEmpty(name);
        if (showName) {
            FormattedText formattedName = TextFormatting.CreateFormattedText(name, GetSettings().NodeLabelFontSize, System.Windows.Media.Brushes.Black, GetScale(), System.Windows.TextAlignment.Left, null);
            formattedName.TextAlignment = System.Windows.TextAlignment.Center;
            // The name's centre sits 1.2 box sides plus half its width right of position,
            // vertically centred on the box.
            global::System.Windows.Point namePosition = RoadGeometry.OffsetPoint(position, size * 1.2 + formattedName.Width / 2, (size - formattedName.Height) / 2);
            dc.DrawText(formattedName, namePosition);
        }
        if (isDelay) {
            global::System.Windows.Point topRight = RoadGeometry.OffsetPoint(position, size, -size);
            if (isSignal) {
                DrawingHelper.AddBrushLine(GetVisual(), position, topRight, GetStyles().GetBlackPen(), GetStyles().GetBrushForLevel(Convert.ToDouble(text)));
            } else {
                DrawingHelper.AddBrushLine(GetVisual(), position, topRight, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.Gray);
            }
        } else {
            DrawingHelper.AddBrushLine(GetVisual(), position, bottomRight, GetStyles().GetBlackPen(), System.Windows.Media.Brushes.DarkBlue);
        }
        global::System.Windows.Point textPosition = RoadGeometry.OffsetPoint(position, size / 2, (size - formattedLabel.Height) / 2);
        if (isDelay) {
            // In delay mode the box extends upward, so the text moves up by one box side as well.
            textPosition = RoadGeometry.OffsetPoint(position, size / 2, (size - formattedLabel.Height) / 2 - size);
        }
        dc.DrawText(formattedLabel, textPosition);
        dc.Close();
        // Frozen before attaching, so the drawing cannot be changed later.
        visual.Drawing.Freeze();
        GetVisual().Children.Add(visual);
    }
    /// <summary>
    /// Draws a plain line from start of the given length. In orthogonal mode the vector is ignored:
    /// the end point comes from directionName, and any unmatched name points straight down (+y).
    /// Otherwise the direction is normalised, reversed and passed through RoadGeometry.FlipY.
    /// </summary>
    public void DrawArrowHead(global::System.Windows.Point start, System.Windows.Vector direction, int length, string directionName) {
        if (IsOrthogonal()) {
            global::System.Windows.Point end = RoadGeometry.OffsetPoint(start, 0, length);
            if (directionName == RuntimeGuard.Lookup(1924536643)) {
                end = RoadGeometry.OffsetPoint(start, 0, -length);
            } else if (directionName == RuntimeGuard.Lookup(1924536650)) {
                end = RoadGeometry.OffsetPoint(start, length, 0);
            } else if (directionName == RuntimeGuard.Lookup(1924536664)) {
                end = RoadGeometry.OffsetPoint(start, -length, 0);
            } else if (directionName == RuntimeGuard.Lookup(1924558720)) {
                end = RoadGeometry.OffsetPoint(start, -length, length);
            } else if (directionName == RuntimeGuard.Lookup(1924558730)) {
                end = RoadGeometry.OffsetPoint(start, length, length);
            } else if (directionName == RuntimeGuard.Lookup(1924558844)) {
                end = RoadGeometry.OffsetPoint(start, -length, -length);
            } else if (directionName == RuntimeGuard.Lookup(1924601955)) {
                end = RoadGeometry.OffsetPoint(start, length, -length);
            }
            DrawingHelper.AddLine(GetVisual(), start, end, GetStyles().GetBlackPen());
        } else {
            direction.Normalize();
            direction.Negate();
            direction = RoadGeometry.FlipY(direction);
            global::System.Windows.Point end = start + direction * length;
            DrawingHelper.AddLine(GetVisual(), start, end, GetStyles().GetBlackPen());
        }
    }
    /// <summary>
    /// Builds the gauge in layers: dial face, needle, pin, four colour sections, two separators,
    /// band labels, minor then major ticks, and value text. Full mode spans angles 135–405 (270°)
    /// and half mode 180–360. Section starts sit at values 35, 55 and 80: with min 0 and max 100 in
    /// full mode they fall at 229.5, 283.5 and 351 degrees.
    /// </summary>
    public void DrawGauge(global::System.Windows.Point center, double value) {
        // E.g. GaugeSize 100: radius 50, face inner 45.5, colour band 37.5–46, pin 4 with a 5.5
        // ring, value text 25 below centre (12.5 in half mode).
        int radius = GetSettings().GaugeSize / 2;
        double innerRadius = radius * 0.91;
        double pinRadius = radius * 0.08;
        double pinRingRadius = radius * 0.11;
        double outerBand = radius * 0.92;
        double innerBand = radius * 0.75;
        double valueOffset = radius * 0.5;
        int rangeStart = 135;
        int rangeEnd = 405;
        bool isHalf = GetSettings().GaugeHalfCircle;
        // Gauge inner circle
        if (isHalf) {
            // The half dial arc covers 175–365 degrees, slightly wider than the 180–360 scale it
            // frames.
            DrawArc(center, radius, 0, 175, 190, GetBrush(RuntimeGuard.Lookup(1924301126)), GetStyles().GetDimGrayPen(), true);
            DrawArc(center, innerRadius, 0, 175, 190, System.Windows.Media.Brushes.GhostWhite, GetStyles().GetGhostWhitePen(), true);
            rangeStart = 180;
            rangeEnd = 360;
            valueOffset /= 2;
        } else {
            DrawingHelper.AddEllipse(GetVisual(), center, radius, radius, GetStyles().GetDimGrayPen(), GetBrush(RuntimeGuard.Lookup(1924301126)), false);
            DrawingHelper.AddEllipse(GetVisual(), center, innerRadius, innerRadius, GetStyles().GetGhostWhitePen(), System.Windows.Media.Brushes.GhostWhite, false);
        }
        // The needle is only 0.65 radius long, so the colour bands starting at 0.75 radius do not
        // cover it even though they are drawn later.
        DrawNeedle(center, value, GetBrush(RuntimeGuard.Lookup(1924301488)), null);
        // Axes pin
        DrawingHelper.AddEllipse(GetVisual(), center, pinRingRadius, pinRingRadius, GetStyles().GetSilverPen(), GetBrush(RuntimeGuard.Lookup(1924301487)), true);
        DrawingHelper.AddEllipse(GetVisual(), center, pinRadius, pinRadius, GetStyles().GetNamedPenA(), GetBrush(RuntimeGuard.Lookup(1924301465)), false);
        // Sections
        double yellowStart = RoadGeometry.InterpolateClamped(35, GetSettings().GaugeMinValue, GetSettings().GaugeMaxValue, rangeStart, rangeEnd, false);
        double orangeStart = RoadGeometry.InterpolateClamped(55, GetSettings().GaugeMinValue, GetSettings().GaugeMaxValue, rangeStart, rangeEnd, false);
        double redStart = RoadGeometry.InterpolateClamped(80, GetSettings().GaugeMinValue, GetSettings().GaugeMaxValue, rangeStart, rangeEnd, false);
        DrawArc(center, outerBand, innerBand, rangeStart, yellowStart - rangeStart, System.Windows.Media.Brushes.Green, null, false);
        // Separators at values 10 and 20 cross the green section, splitting it into three
        // sub-bands.
        System.Windows.Vector tmpDir0 = GetGaugeDirection(10);
        DrawingHelper.AddLine(GetVisual(),
            center + tmpDir0 * innerBand,
            center + tmpDir0 * outerBand,
            GetStyles().GetBlackPen());
        System.Windows.Vector tmpDir1 = GetGaugeDirection(20);
        DrawingHelper.AddLine(GetVisual(),
            center + tmpDir1 * innerBand,
            center + tmpDir1 * outerBand,
            GetStyles().GetBlackPen());
        DrawArc(center, outerBand, innerBand, yellowStart, orangeStart - yellowStart, System.Windows.Media.Brushes.Yellow, null, false);
        DrawArc(center, outerBand, innerBand, orangeStart, redStart - orangeStart, System.Windows.Media.Brushes.Orange, null, false);
        DrawArc(center, outerBand, innerBand, redStart, rangeEnd - redStart, System.Windows.Media.Brushes.Red, null, false);
        // Axis label text
        double circlesPoint = (innerBand + outerBand) / 2;
        DrawScaleLabel(RuntimeGuard.Lookup(1924629920), center, 5, circlesPoint);
        DrawScaleLabel(RuntimeGuard.Lookup(1924629928), center, 15, circlesPoint);
        DrawScaleLabel(RuntimeGuard.Lookup(1924629904), center, 27.5, circlesPoint);
        DrawScaleLabel(RuntimeGuard.Lookup(1924629912), center, 45, circlesPoint);
        DrawScaleLabel(RuntimeGuard.Lookup(1924629888), center, 67.5, circlesPoint);
        DrawScaleLabel(RuntimeGuard.Lookup(1924583088), center, (80 + GetSettings().GaugeMaxValue) / 2, circlesPoint);
        // Scale ticks and pin value
        DrawScaleTicks(center, innerBand, false);
        DrawScaleTicks(center, innerBand, true);
        // The value text uses the same precision and suffix as the delay column in DrawNodeLabels.
        string pinValueText = AppUtilities.FormatWithUnit(value, GetSettings().NodeLabelPrecision).ToString() + RuntimeGuard.Lookup(1924544811);
        DrawText(pinValueText, RoadGeometry.OffsetPoint(center, 0, valueOffset), GetSettings().GaugeFontSize + 3, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
    }
    /// <summary>
    /// Builds an annular sector on the main visual; an inner radius of 0 yields a solid pie slice.
    /// </summary>
    public void DrawArc(global::System.Windows.Point center, double outerRadius, double innerRadius, double startAngle, double sweepAngle, Brush fill, Pen outline, bool closed) {
        DrawingVisual result = DrawingHelper.CreateArcSector(center, outerRadius, innerRadius, startAngle, sweepAngle, outline, fill, closed);
        GetVisual().Children.Add(result);
    }
    /// <summary>
    /// A theme resource with the same key always wins and is looked up on every call; when there is
    /// none, or Application.Current is null, a frozen gradient is created once per key and cached.
    /// </summary>
    internal static Brush GetBrush(string key) {
        // If theme resources are loaded, prefer theme color (re-evaluates after theme swaps).
        var themed = Application.Current?.TryFindResource(key) as Brush;
        if (themed != null) return themed;

        Brush cached;
        lock (GaugeBrushCache) {
            if (!GaugeBrushCache.TryGetValue(key, out cached))
                GaugeBrushCache[key] = cached = CreateGaugeBrush(key);
        }
        return cached;
    }
    /// <summary>
    /// Creates a vertical top-to-bottom gradient for one of four known keys. Most have a narrow
    /// blend between offsets 0.462 and 0.552, which gives a two-tone look; one key blends over the
    /// whole height. Any other key throws ArgumentException.
    /// </summary>
    private static Brush CreateGaugeBrush(string key) {
        GradientStopCollection stops;
        if (key == RuntimeGuard.Lookup(1924301126)) {
            stops = new GradientStopCollection {
                new GradientStop(Colors.Gainsboro, 0.462),
                new GradientStop(Colors.Silver, 0.552)
            };
        } else if (key == RuntimeGuard.Lookup(1924301488)) {
            stops = new GradientStopCollection {
                new GradientStop(Color.FromRgb(0xFF, 0x3D, 0x0D), 0.462),
                new GradientStop(Color.FromRgb(0xCD, 0x37, 0x00), 0.552)
            };
        } else if (key == RuntimeGuard.Lookup(1924301487)) {
            stops = new GradientStopCollection {
                new GradientStop(Color.FromRgb(0xCF, 0xCF, 0xCF), 0.462),
                new GradientStop(Color.FromRgb(0xB2, 0xB2, 0xB2), 0.552)
            };
        } else if (key == RuntimeGuard.Lookup(1924301465)) {
            stops = new GradientStopCollection {
                new GradientStop(Colors.White, 0.0),
                new GradientStop(Color.FromRgb(0x95, 0x95, 0x95), 1.0)
            };
        } else {
            throw new ArgumentException(RuntimeGuard.Lookup(1924301451) + key, RuntimeGuard.Lookup(1924301537));
        }

        var brush = new LinearGradientBrush(stops, new global::System.Windows.Point(0.5, 0), new global::System.Windows.Point(0.5, 1));
        // Freezing makes the brush immutable, so one instance can be shared through the static
        // cache.
        brush.Freeze();
        return brush;
    }
    /// <summary>
    /// Gauge text uses the secondary typeface; the node labels elsewhere use the primary one.
    /// </summary>
    public void DrawText(string text, global::System.Windows.Point position, double fontSize, Brush foreground, TextAlignment alignment) {
        TextLabelStyle style = new TextLabelStyle(fontSize, foreground);
        style.SetTextAlignment(alignment);
        style.SetTypeface(TextFormatting.SecondaryTypeface);
        DrawingVisual visual = DrawingHelper.CreateFormattedText(text, position, style);
        GetVisual().Children.Add(visual);
    }
    /// <summary>
    /// Draws the needle as a filled quadrilateral from the centre toward the value's angle. Its
    /// base is 4 units wide (±2 along the perpendiculars) and its tip 2 units wide, since the
    /// normalised offsets are ±1. With radius 50 the tip sits 32.5 from the centre.
    /// </summary>
    public void DrawNeedle(global::System.Windows.Point center, double value, Brush fill, Pen outline) {
        int radius = GetSettings().GaugeSize / 2;
        System.Windows.Vector direction = GetGaugeDirection(value);
        double length = radius * 0.65;
        Matrix rotation = Matrix.Identity;
        rotation.Rotate(90);
        System.Windows.Vector normal = rotation.Transform(direction);
        System.Windows.Vector leftOffset = normal * 2;
        global::System.Windows.Point baseLeft = center + leftOffset;
        rotation = Matrix.Identity;
        rotation.Rotate(-90);
        normal = rotation.Transform(direction);
        System.Windows.Vector rightOffset = normal * 2;
        global::System.Windows.Point baseRight = center + rightOffset;
        global::System.Windows.Point tip = center + direction * length;
        leftOffset.Normalize();
        rightOffset.Normalize();
        global::System.Windows.Point tipLeft = tip + leftOffset;
        global::System.Windows.Point tipRight = tip + rightOffset;
        DrawingVisual visual = new DrawingVisual();
        DrawingContext dc = visual.RenderOpen();
        StreamGeometry geometry = new StreamGeometry();
        StreamGeometryContext context = geometry.Open();
        context.BeginFigure(baseLeft, true, true);
        context.LineTo(tipLeft, true, true);
        context.LineTo(tipRight, true, true);
        context.LineTo(baseRight, true, true);
        context.Close();
        geometry.Freeze();
        dc.DrawGeometry(fill, outline, geometry);
        dc.Close();
        visual.Drawing.Freeze();
        GetVisual().Children.Add(visual);
    }
    /// <summary>
    /// Draws ticks inward from just inside radius at every step from GaugeMinValue to GaugeMaxValue
    /// inclusive; the step setting must be positive, since the loop only ends by stepping past the
    /// maximum. Length is half the gauge radius × 0.05, kept between 1.5 and 4 and doubled for
    /// major ticks: GaugeSize 100 gives 2.5 and 5, GaugeSize 40 gives 1.5 and 3.
    /// </summary>
    public void DrawScaleTicks(global::System.Windows.Point center, double radius, bool major) {
        int step = GetSettings().GaugeMinorTicks;
        int halfSize = GetSettings().GaugeSize / 2;
        double tickLength = Math.Min(halfSize * 0.05, 4);
        tickLength = Math.Max(tickLength, 1.5);
        Pen tickPen = GetStyles().GetGrayPen();
        if (major) {
            step = GetSettings().GaugeMajorTicks;
            tickLength *= 2;
            tickPen = GetStyles().GetDarkOrangePen();
        }
        for (int currentValue = GetSettings().GaugeMinValue; currentValue <= GetSettings().GaugeMaxValue; currentValue += step) {
            System.Windows.Vector dirTick = GetGaugeDirection(Convert.ToDouble(currentValue));
            global::System.Windows.Point tickStart = center + dirTick * (radius - 0.5);
            global::System.Windows.Point tickEnd = center + dirTick * (radius - 0.5 - tickLength);
            DrawingHelper.AddLine(GetVisual(), tickStart, tickEnd, tickPen);
            // Label for major only
            if (major) {
                // Major labels sit 6 units further in than the tick's inner end.
                global::System.Windows.Point textPos = center + dirTick * (radius - 0.5 - tickLength - 6);
                DrawText(currentValue.ToString(), textPos, GetSettings().GaugeFontSize, System.Windows.Media.Brushes.Black, System.Windows.TextAlignment.Center);
            }
        }
    }
    /// <summary>
    /// White text centred on the point at the given value's angle and the given radius.
    /// </summary>
    public void DrawScaleLabel(string text, global::System.Windows.Point center, double value, double radius) {
        System.Windows.Vector dir = GetGaugeDirection(value);
        global::System.Windows.Point p = center + dir * radius;
        DrawText(text, p, GetSettings().GaugeFontSize + 2, System.Windows.Media.Brushes.White, System.Windows.TextAlignment.Center);
    }
    /// <summary>
    /// Sankey bands are used only when the flag is on and the diagram labels volumes.
    /// </summary>
    bool IsSankeyEnabled() {
        return GetSettings().UseNodeSankeyDiagram
            && GetSettings().NodeDiagramLabel == Views.MetricKind.Volume;
    }
    partial void TestSankeyFallback(IEnumerable<QueueCounterRecord> turns, ref bool fallback);
    /// <summary>
    /// Sankey mode always forces orthogonal drawing.
    /// </summary>
    bool IsOrthogonal() {
        return GetSettings().NodeOrthogonalize
            || IsSankeyEnabled();
    }
    /// <summary>
    /// Null unless shared scaling is enabled; callers then fall back to NodeFlowScale.ForNode(node)
    /// per node.
    /// </summary>
    Nullable<NodeFlowScale> GetSharedScale(IEnumerable<Intersection> nodes) {
        return GetSettings().UseSharedNodeSankeyScale
            ? NodeFlowScale.ForNodes(nodes)
            : null;
    }
    /// <summary>
    /// Draws four flow bands (right, left, up, down in screen terms), each carrying three
    /// timing-slot values as left-turn, through and right-turn amounts. If any turn matches
    /// LinkPredicate, the ordinary body is drawn instead, with badge and arrows only when drawFrame
    /// is set. E.g. square 160 gives size 40, outer half 80 and span (80-40)*0.8 = 32.
    /// </summary>
    void DrawSankeyNode(DrawingVisual target,
                        Intersection node,
                        global::System.Windows.Point center,
                        IEnumerable<QueueCounterRecord> turns,
                        NodeFlowScale scale,
                        bool drawFrame) {
        ScaleContext context = new ScaleContext();
        context.Scale = scale;
        bool fallback = false;
        TestSankeyFallback(turns, ref fallback);
        if (fallback) {
            if (drawFrame) {
                DrawNodeBody(target, node, center, turns, true, true);
            } else {
                DrawNodeBody(target, node, center, turns, false, false);
            }
            return;
        }
        int size = GetSettings().NodeDiagramSquareSize / 4;
        int sizeOuter = GetSettings().NodeDiagramSquareSize / 2;
        int spanOuter = (int)((sizeOuter - size) * 0.8);
        if (drawFrame) {
            DrawSankeyFrame(center, sizeOuter, size, spanOuter, node);
        }
        bool guiLeftToRight = GetSettings().GetLaneMarkingsEnabled();
        // Offset is set on the context before any ToBandWidth call below reads it.
        context.Offset = (int)(size * 0.5);
        // Turn arc inner radii: the lane-markings flag doubles the right-side radius and keeps the
        // left one, or the reverse.
        double scaleRight = context.ToBandWidth(context.Scale.Right) * (guiLeftToRight ? 2 : 1);
        double scaleLeft = context.ToBandWidth(context.Scale.Left) * (guiLeftToRight ? 1 : 2);
        FlowBand[] vectors = new[] {
            new FlowBand(new System.Windows.Vector(1, 0), GetStyles().GetGoldPen().Brush, node.GetTimingSlot10(), node.GetTimingSlot11(), node.GetTimingSlot12()),
            new FlowBand(new System.Windows.Vector(-1, 0), GetStyles().GetLimeGreenPen().Brush, node.GetTimingSlot07(), node.GetTimingSlot08(), node.GetTimingSlot09()),
            new FlowBand(new System.Windows.Vector(0, -1), GetStyles().GetOrangePen().Brush, node.GetTimingSlot01(), node.GetTimingSlot02(), node.GetTimingSlot03()),
            new FlowBand(new System.Windows.Vector(0, 1), GetStyles().GetRoyalBluePen().Brush, node.GetTimingSlot04(), node.GetTimingSlot05(), node.GetTimingSlot06())
        };
        int halfSize = size / 2;
        foreach (var item in vectors) {
            // Each band runs along its direction, shifted half of size to its left or right side
            // according to the lane-markings flag, and reaches size + span past the anchor both
            // ways (72 with the sizes above).
            global::System.Windows.Point anchor = center + (guiLeftToRight ? item.Left : item.Right) * halfSize;
            item.Start = anchor - item.Direction * (size + spanOuter);
            item.End = anchor + item.Direction * (size + spanOuter);
        }
        // Keyed by BandCenterSelector and looked up below with a band's Left or Right vector; each
        // lookup must hit a key, or the indexer throws.
        var byId = System.Linq.Enumerable.ToDictionary(vectors, DelegateCache.BandCenterSelector ?? (DelegateCache.BandCenterSelector = DelegateCache.Instance.GetDirection));
        foreach (var sector in vectors) {
            bool hasEnter = sector.LeftTurn > 0;
            if (hasEnter) {
                DrawTurnBand(sector, byId[sector.Left], true, context.ToBandWidth(sector.LeftTurn), scaleLeft, context.ToBandWidth);
            }
            bool hasThrough = sector.Through > 0;
            if (hasThrough) {
                // Through width uses half the through amount with integer division, e.g. 7 becomes
                // 3 before scaling.
                DrawThroughBand(sector, context.ToBandWidth(sector.Through / 2));
            }
            bool hasExit = sector.RightTurn > 0;
            if (hasExit) {
                DrawTurnBand(sector, byId[sector.Right], false, context.ToBandWidth(sector.RightTurn), scaleRight, context.ToBandWidth);
            }
        }
    }
    /// <summary>
    /// Draws the node badge, then at each corner of the inner square two lines running outward by
    /// span along the axes; the top-left corner's vertical line is half as long (span 32 gives 16).
    /// </summary>
    void DrawSankeyFrame(global::System.Windows.Point center, int outerHalfSize, int cornerOffset, int span, Intersection node) {
        DrawNodeBadge(center, outerHalfSize, node);
        var pen = GetStyles().GetBlackPen();
        var corners = new[] { (-1, -1), (1, -1), (-1, 1), (1, 1) };
        foreach (var (sx, sy) in corners) {
            global::System.Windows.Point cornerPoint = RoadGeometry.OffsetPoint(center, sx * cornerOffset, sy * cornerOffset);
            int vSpan = (sx < 0 && sy < 0) ? span / 2 : span;
            DrawingHelper.AddLine(GetVisual(), cornerPoint, RoadGeometry.OffsetPoint(cornerPoint, 0, sy * vSpan), pen);
            DrawingHelper.AddLine(GetVisual(), cornerPoint, RoadGeometry.OffsetPoint(cornerPoint, sx * span, 0), pen);
        }
    }
    /// <summary>
    /// Fills a five-point arrow shape with no outline: half-width `width` on each side from Start
    /// to `width` short of End, then tapering to a point at End, so the tip sides meet at 45
    /// degrees.
    /// </summary>
    void DrawThroughBand(FlowBand band, double width) {
        System.Windows.Vector vector = band.Direction;
        List<global::System.Windows.Point> points = new List<global::System.Windows.Point> {
            band.Start + band.Left * width,
            band.End - vector * width + band.Left * width,
            band.End,
            band.End - vector * width + band.Right * width,
            band.Start + band.Right * width
        };
        DrawingHelper.AddPolyline(GetVisual(), points, null, band.Fill);
    }
    /// <summary>
    /// Fills a curved turn band from the source band to the target band. The outline runs outside
    /// the source's through band, along the source to a corner, around an arc of radius width +
    /// innerRadius, along the target, across a slanted end, and back along an inner arc of radius
    /// innerRadius. Both arcs share the corner, and the inner path is inset by width, so the two
    /// radii differ by exactly width.
    /// </summary>
    void DrawTurnBand(FlowBand source,
                      FlowBand target,
                      bool leftTurn,
                      double width,
                      double innerRadius,
                      Func<long, double> scale) {
        System.Windows.Vector uvSource = source.Direction;
        System.Windows.Vector uvTarget = target.Direction;
        System.Windows.Vector flow = leftTurn ? source.Left : source.Right;
        System.Windows.Vector joint = leftTurn ? target.Left : target.Right;
        double throughSource = scale(source.Through / 2);
        double throughTarget = scale(target.Through / 2);
        global::System.Windows.Point innerSourceJunction = source.Start + flow * throughSource;
        global::System.Windows.Point innerTargetJunction = target.End + joint * throughTarget;
        // Projects the target's inner point onto the source axis (WPF Vector * Vector is a dot
        // product), giving the corner where the two straight legs would meet.
        global::System.Windows.Point midJunction = innerSourceJunction + uvSource * ((innerTargetJunction - innerSourceJunction) * uvSource);
        global::System.Windows.Point outerTargetJunction = target.End - uvTarget * throughTarget + joint * throughTarget;
        double radius = width + innerRadius;
        global::System.Windows.Point[] pathPoints = new[] {
            innerSourceJunction,
            midJunction - uvSource * radius,
            midJunction + uvTarget * radius,
            outerTargetJunction,
            outerTargetJunction + joint * width - uvTarget * width,
            midJunction + uvTarget * radius + joint * width,
            midJunction - uvSource * radius + flow * width,
            innerSourceJunction + flow * width
        };
        // Left turns sweep the outer arc counter-clockwise and right turns clockwise; the inner
        // arc runs the other way because the outline comes back along it.
        System.Windows.Media.SweepDirection sweepToward = leftTurn ? System.Windows.Media.SweepDirection.Counterclockwise : System.Windows.Media.SweepDirection.Clockwise;
        System.Windows.Media.SweepDirection sweepAway = leftTurn ? System.Windows.Media.SweepDirection.Clockwise : System.Windows.Media.SweepDirection.Counterclockwise;
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen()) {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open()) {
                context.BeginFigure(pathPoints[0], isFilled: true, isClosed: true);
                context.LineTo(pathPoints[1], isStroked: true, isSmoothJoin: true);
                context.ArcTo(
                    point: pathPoints[2],
                    size: new System.Windows.Size(radius, radius),
                    rotationAngle: 90,
                    isLargeArc: false,
                    sweepDirection: sweepToward,
                    isStroked: true,
                    isSmoothJoin: true);
                context.LineTo(pathPoints[3], isStroked: true, isSmoothJoin: true);
                context.LineTo(pathPoints[4], isStroked: true, isSmoothJoin: true);
                context.LineTo(pathPoints[5], isStroked: true, isSmoothJoin: true);
                context.ArcTo(
                    point: pathPoints[6],
                    size: new System.Windows.Size(innerRadius, innerRadius),
                    rotationAngle: 90,
                    isLargeArc: false,
                    sweepDirection: sweepAway,
                    isStroked: true,
                    isSmoothJoin: true);
                context.LineTo(pathPoints[7], isStroked: true, isSmoothJoin: true);
            }
            geometry.Freeze();
            // Filled with the source band's colour and no outline.
            dc.DrawGeometry(source.Fill, null, geometry);
        }
        dv.Drawing.Freeze();
        GetVisual().Children.Add(dv);
    }
    private sealed partial class LabelBounds {
        public global::System.Windows.Rect Bounds;
    }
    private sealed partial class ScaleContext {
        public NodeFlowScale Scale;
        public int Offset;
    }
    /// <summary>
    /// One approach of a Sankey node. Left is Direction rotated to (Y, -X) and Right to (-Y, X), so
    /// Direction (1, 0) gives Left (0, -1) and Right (0, 1). Start and End are filled in by
    /// DrawSankeyNode before any band is drawn.
    /// </summary>
    private sealed class FlowBand {
        public FlowBand(global::System.Windows.Vector direction, System.Windows.Media.Brush fill, long leftTurn, long through, long rightTurn) {
            Direction = direction;
            Fill = fill;
            LeftTurn = leftTurn;
            Through = through;
            RightTurn = rightTurn;
        }
        public global::System.Windows.Vector Direction { get; }
        public System.Windows.Media.Brush Fill { get; }
        public long LeftTurn { get; }
        public long Through { get; }
        public long RightTurn { get; }
        public global::System.Windows.Vector Left => new global::System.Windows.Vector(Direction.Y, -Direction.X);
        public global::System.Windows.Vector Right => new global::System.Windows.Vector(-Direction.Y, Direction.X);
        public global::System.Windows.Point Start { get; set; }
        public global::System.Windows.Point End { get; set; }
    }
    private sealed partial class DelegateCache {
        public static readonly DelegateCache Instance = new DelegateCache();
        public static Func<ItemGroup, bool> LinkGroupPredicate;
        public static Func<QueueCounterRecord, bool> LinkPredicate;
        public static Func<FlowBand, global::System.Windows.Vector> BandCenterSelector;
    }
    private readonly partial struct NodeFlowScale {
        public NodeFlowScale(long entryExit,
                             long left,
                             long right) {
            EntryExit = entryExit;
            Left = left;
            Right = right;
        }
        public long EntryExit { get; }
        public long Left { get; }
        public long Right { get; }
    }
    private sealed partial class LinkSearchContext {
        public string fromDirection;
        public int evalStartTime;
        public string toDirection;
    }
}
