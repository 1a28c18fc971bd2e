/*
 * Draws node turn diagrams onto the DrawingVisual that the render context returns, reading every
 * option from application settings at the time of each call. RenderDiagram picks one of two
 * layouts. In the block layout, DrawAllNodes places one square block per node through
 * DrawNodeBlock, which draws it with DrawNodeFlows or DrawNodeSummary, and then DrawLegend. In the
 * custom layout, DrawLayoutGrid takes node positions from a parsed grid, links neighbours through
 * DrawLinkGrid and DrawConnection, draws node circles and then DrawNodeLabelList. Before a node's
 * results are read, it is refreshed through ResetTurnDisplay, RebuildLabels, an optional
 * NormalizeAllLabels and ApplyNodeFilters, so those calls must come before any drawing of that
 * node. A dial built by DrawGauge and its helpers is added for ready nodes when the diagram label
 * setting selects the delay entry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VHelper
{
    public sealed partial class NodeDiagramRenderer2 : IResettable
    {
        /// <summary>
        /// The only instance state. Every accessor below reads through it on each call, so a new
        /// file or network in the context is picked up by the next render without rebuilding this
        /// object.
        /// </summary>
        private readonly IRenderContext renderContext;

        /// <summary>
        /// Stores the context without checking it; a null context fails only when the first
        /// accessor dereferences it.
        /// </summary>
        public NodeDiagramRenderer2(IRenderContext context)
        {
            renderContext = context;
        }

        /// <summary>
        /// Shared by all instances and built once when the type is initialised. DrawThreeLineLabel,
        /// DrawLabelBox and the result measuring in PlaceApproachResults all use it, so their text
        /// metrics agree.
        /// </summary>
        private static Typeface labelTypeface = new Typeface(StringTable.Lookup(114319220));

        /// <summary>
        /// Queries the context's gzh() again on every call. The loops below call it once per cell
        /// or node instead of caching the result.
        /// </summary>
        private VISSIMNetwork Network()
        {
            return renderContext.gzh();
        }

        private VHelperFile CurrentFile()
        {
            return renderContext.VHelperFile;
        }

        /// <summary>
        /// The evaluation start time is passed to nearly every NodeTurnData query in this class, so
        /// each query reads the same evaluation window as long as the file value is unchanged
        /// during a render.
        /// </summary>
        private int EvalStartTime()
        {
            return renderContext.VHelperFile.NodeEvalStartTime;
        }

        private DrawingVisual Canvas()
        {
            return renderContext.ust();
        }

        /// <summary>
        /// The scale factor handed to every FormattedText and text measurement here, so measured
        /// and drawn sizes match.
        /// </summary>
        private double PixelsPerDip()
        {
            return renderContext.usu();
        }

        /// <summary>
        /// Builds a fresh options object from the settings and the current file on each call;
        /// DrawNodeSummary calls it once per node. Result visibility and label display are set
        /// through methods that take the file's IsUKLeftHand and HideZeroValueNodeTurns flags, not
        /// through plain property setters.
        /// </summary>
        private NodeDiagramOptions CreateOptions()
        {
            NodeDiagramOptions configuration = new NodeDiagramOptions()
            {
                NodeDiagramLabel = VHelper.Properties.Settings.Default.NodeDiagramLabel,
                ShowNodeResultsByApproach = VHelper.Properties.Settings.Default.ShowNodeResultsByApproach,
                NodeOrthogonalize = VHelper.Properties.Settings.Default.NodeOrthogonalize
            };
            configuration.NodeResultsVisible(CurrentFile().IsUKLeftHand);
            configuration.NodeLabelPrecision = VHelper.Properties.Settings.Default.NodeLabelPrecision;
            configuration.NodeLabelFontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize;
            configuration.ShowNodeLabels(CurrentFile().HideZeroValueNodeTurns);

            return configuration;
        }

        /// <summary>
        /// Maps a value on the gauge scale to a unit vector on the dial, using the half-circle flag
        /// and the GaugeMinValue/GaugeMaxValue range. The needle, ticks, captions and fixed marks
        /// all call this, so they line up on the same dial.
        /// </summary>
        private Vector GaugeDirection(double value)
        {
            return GeometryHelper.RotateUnitVector(value,
                VHelper.Properties.Settings.Default.GaugeHalfCircle,
                (double)VHelper.Properties.Settings.Default.GaugeMinValue,
                (double)VHelper.Properties.Settings.Default.GaugeMaxValue);
        }

        /// <summary>
        /// The IResettable entry point; a reset simply redraws the whole diagram.
        /// </summary>
        public void Reset()
        {
            RenderDiagram();
        }

        /// <summary>
        /// Chooses between the custom grid layout and the block layout, and decides whether
        /// Sankey-style flow bands replace the text summaries.
        /// </summary>
        public void RenderDiagram()
        {
            bool useSankey;
            // This comparison with table entry 114399362 recurs throughout the class and switches
            // on delay output. In that mode the network's DetermineNodesIsSignal runs before any
            // drawing, so it comes before every FindNodeDelay and GetIsReady call made below.
            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362);
            if (showDelay)
            {
                Network().DetermineNodesIsSignal();
            }
            // Flow bands need all three conditions: the Sankey setting on, the label setting equal
            // to entry 114319293, and orthogonalisation on. For example, with Sankey enabled but
            // NodeOrthogonalize off, nodes get text summaries instead.
            useSankey = (VHelper.Properties.Settings.Default.UseNodeSankeyDiagram && VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114319293)) && VHelper.Properties.Settings.Default.NodeOrthogonalize;
            bool useCustomLayout = CurrentFile().UseCustomNodeDiagramLayout;
            if (useCustomLayout)
            {
                DrawLayoutGrid(Canvas(), useSankey);
            }
            else
            {
                DrawAllNodes(Canvas(), useSankey);
            }
        }

        /// <summary>
        /// Draws a transparent square frame of side 2×halfSize around the centre, puts the node ID
        /// box at its top-left corner with the name as caption, and in delay mode puts a delay box
        /// at its bottom-left corner. For example, halfSize 50 at (200,150) frames
        /// (150,100)–(250,200), and the delay box is anchored at (150,200) and grows upward.
        /// </summary>
        public void DrawNodeIdLabel(Point center, int halfSize, NodeTurnData node)
        {
            Point topLeft = GeometryHelper.OffsetPoint(center, (double)(-halfSize), (double)(-halfSize));
            Point bottomRight = GeometryHelper.OffsetPoint(center, (double)halfSize, (double)halfSize);
            VisualFactory.AddLineWithBrush(Canvas(), topLeft, bottomRight, ConnectorEnums.BrushFactory.pal, Brushes.Transparent);
            DrawLabelBox(topLeft, node.NodeId.ToString(), node.Name, false, true);
            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362);
            if (showDelay)
            {
                DrawLabelBox(GeometryHelper.OffsetPoint(center, (double)(-halfSize), (double)halfSize), DiagnosticReporter.FormatValue(node.FindNodeDelay(EvalStartTime()), VHelper.Properties.Settings.Default.NodeLabelPrecision), string.Empty, true, node.GetIsReady());
            }
        }

        /// <summary>
        /// Draws one straight line between the centres of two grid cells, which are the two ends of
        /// a run found by DrawLinkGrid. If an end node has a record matching the state's
        /// predicates, that end is pushed outward along the run's axis. The start moves back and
        /// the end moves forward, by 40 at the grid edge or by a third of the adjacent gap
        /// otherwise.
        /// </summary>
        public void DrawConnection(int fromRow, int fromCol, int toRow, int toCol, int rowCount, int colCount, long fromNodeId, long toNodeId, double[] columnGaps, double[] rowGaps, double totalSize, double layoutWidth, ConnectionDirection direction)
        {
            // The predicates fgw, fgx, fgy and fgz read this state object. The two labels default
            // to the row pair and are swapped for the column pair in the MinorCol branch, so one
            // set of predicates serves both directions.
            LayoutState state = new LayoutState();
            state.PrimaryLabel = StringTable.Lookup(114319184);
            state.SecondaryLabel = StringTable.Lookup(114315396);
            state.EvalStartTime = renderContext.VHelperFile.NodeEvalStartTime;
            if (direction == ConnectionDirection.MinorCol)
            {
                state.PrimaryLabel = StringTable.Lookup(114315403);
                state.SecondaryLabel = StringTable.Lookup(114315410);
            }
            NodeTurnData fromNode = Network().Nodes[fromNodeId];
            // The from node is tested with fgw and fgx and the to node with fgy and fgz. A match
            // on either predicate is enough to extend that end.
            bool fromHasFirst = fromNode.GetEvalResults().Values.Any(new Func<QueueCounterRecord, bool>(state.fgw));
            bool fromHasSecond = fromNode.GetEvalResults().Values.Any(new Func<QueueCounterRecord, bool>(state.fgx));
            double startColumnOffset = 0d;
            double startRowOffset = 0d;
            if (fromHasFirst | fromHasSecond)
            {
                if (direction == ConnectionDirection.MinorLane)
                {
                    // Column 0 has no gap to its left, so a fixed 40 is used. Otherwise
                    // columnGaps[fromCol-1] is the gap between the previous column and this one;
                    // for example, fromCol 2 with columnGaps[1]=90 gives an offset of -30.
                    if (fromCol == 0)
                    {
                        startColumnOffset = -40d;
                    }
                    else
                    {
                        startColumnOffset = -columnGaps[fromCol - 1] / 3d;
                    }
                }
                if (direction == ConnectionDirection.MinorCol)
                {
                    // Rows mirror columns: the first row uses a fixed 40 upward, and any other row
                    // uses a third of the gap above it.
                    if (fromRow == 0)
                    {
                        startRowOffset = -40d;
                    }
                    else
                    {
                        startRowOffset = -rowGaps[fromRow - 1] / 3d;
                    }
                }
            }
            Point start = GeometryHelper.GetCumulativeOffsetPoint(fromRow, fromCol, columnGaps, rowGaps, totalSize, layoutWidth, startColumnOffset, startRowOffset);
            NodeTurnData toNode = Network().Nodes[toNodeId];
            bool toHasFirst = toNode.GetEvalResults().Values.Any(new Func<QueueCounterRecord, bool>(state.fgy));
            bool toHasSecond = toNode.GetEvalResults().Values.Any(new Func<QueueCounterRecord, bool>(state.fgz));
            double endColumnOffset = 0d;
            double endRowOffset = 0d;
            if (toHasFirst | toHasSecond)
            {
                if (direction == ConnectionDirection.MinorLane)
                {
                    // The last column has no gap to its right, so a fixed 40 is used. Otherwise
                    // columnGaps[toCol] is the gap to the next column, which needs at least
                    // colCount-1 entries in the gap array.
                    if (toCol == colCount - 1)
                    {
                        endColumnOffset = 40d;
                    }
                    else
                    {
                        endColumnOffset = columnGaps[toCol] / 3d;
                    }
                }
                if (direction == ConnectionDirection.MinorCol)
                {
                    // In the last row the end extends 40; otherwise it extends by a third of
                    // rowGaps[toRow], the gap to the row below.
                    if (toRow == rowCount - 1)
                    {
                        endRowOffset = 40d;
                    }
                    else
                    {
                        endRowOffset = rowGaps[toRow] / 3d;
                    }
                }
            }
            // Both ends go through GetCumulativeOffsetPoint with the same gap arrays, totalSize
            // and layoutWidth, so lines land on the node centres that DrawLayoutGrid computes with
            // zero offsets.
            Point end = GeometryHelper.GetCumulativeOffsetPoint(toRow, toCol, columnGaps, rowGaps, totalSize, layoutWidth, endColumnOffset, endRowOffset);
            VisualFactory.AddLine(Canvas(), start, end, ConnectorEnums.BrushFactory.pal);
        }

        /// <summary>
        /// Makes two passes over the grid, along rows and then down columns. Each pass finds runs
        /// of consecutive valid nodes (positive IDs present in the network) that are directly
        /// connected one way or the other, and draws each run as a single line. Empty, zero or
        /// unknown cells between valid nodes are skipped by the look-ahead, so they do not break a
        /// run.
        /// </summary>
        public void DrawLinkGrid(long[,] grid, double[] columnGaps, double[] rowGaps, double totalSize, double layoutWidth)
        {
            int rowCount = grid.GetLength(0);
            int colCount = grid.GetLength(1);
            // Row-pass run state: startNode 0 means no run is open, startCol/endCol bound the run,
            // and lastNode is its latest member. Because 0 marks "no run", only positive node IDs
            // can start one.
            long startNode = 0L;
            int startCol = 0;
            int endCol = 0;
            long lastNode = 0L;
            // Column-pass run state, kept separate from the row variables but used the same way.
            long colStartNode = 0L;
            int startRow = 0;
            int endRow = 0;
            long colLastNode = 0L;

            // Computed once and passed to every IsNodeDirectlyConnected call in both passes.
            Dictionary<long, List<long>> linksAcross = Network().GetLinksAcrossNode(grid, EvalStartTime());

            for (int row = 0; row < rowCount; row++)
            {
                for (int col = 0; col < colCount; col++)
                {
                    long node = grid[row, col];
                    if (node > 0L && Network().Nodes.ContainsKey(node))
                    {
                        // Opens a new run at the first valid node seen since the last run closed.
                        if (startNode == 0L)
                        {
                            startNode = node;
                            startCol = col;
                        }
                        endCol = col;
                        lastNode = node;
                        // A valid node in the last column closes the run at once. A run of one
                        // node draws from a cell to itself, which only shows if DrawConnection's
                        // end offsets differ.
                        if (col == colCount - 1)
                        {
                            DrawConnection(row, startCol, row, col, rowCount, colCount, startNode, node, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorLane);
                            startNode = 0L;
                        }
                        else
                        {
                            // Looks ahead only to the next valid node in the row and stops after
                            // the first one. Example row [11,0,12,13], where 11–12 are connected
                            // and 12–13 are not: 11 opens a run and the look-ahead finds 12,
                            // extending endCol to 2. At column 2 the look-ahead to 13 fails, so
                            // the 11→12 line is drawn. Column 3 then opens and immediately closes
                            // a run at 13.
                            for (int next = col + 1; next < colCount; next++)
                            {
                                long nextNode = grid[row, next];
                                if (nextNode > 0L && Network().Nodes.ContainsKey(nextNode))
                                {
                                    // The first test uses entry 114319184 from node to nextNode;
                                    // if that fails, the reverse direction is tried with entry
                                    // 114315396. A link either way keeps the run going.
                                    bool connected = Network().IsNodeDirectlyConnected(node, nextNode, StringTable.Lookup(114319184), linksAcross, grid, EvalStartTime());
                                    if (!connected)
                                    {
                                        connected = Network().IsNodeDirectlyConnected(nextNode, node, StringTable.Lookup(114315396), linksAcross, grid, EvalStartTime());
                                    }
                                    if (!connected)
                                    {
                                        // The run closes at the current node; endCol equals col
                                        // here because it was set just above.
                                        DrawConnection(row, startCol, row, endCol, rowCount, colCount, startNode, node, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorLane);
                                        startNode = 0L;
                                        // Setting col to next-1 makes the loop's increment land on
                                        // next, which then opens the new run.
                                        col = next - 1;
                                    }
                                    // If the nodes are connected, these keep the run extended to
                                    // next. On a break they are overwritten when column next
                                    // reopens a run.
                                    endCol = next;
                                    lastNode = nextNode;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Closes a run whose last valid node had no valid node after it in the row: the
                // look-ahead found nothing, so the run stayed open until the row ended.
                if (startNode > 0L)
                {
                    DrawConnection(row, startCol, row, endCol, rowCount, colCount, startNode, lastNode, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorLane);
                    startNode = 0L;
                }
            }

            // The column pass repeats the row logic on the transposed axis, using the MinorCol
            // direction and the labels 114315403/114315410.
            for (int col = 0; col < colCount; col++)
            {
                for (int row = 0; row < rowCount; row++)
                {
                    long node = grid[row, col];
                    if (node > 0L && Network().Nodes.ContainsKey(node))
                    {
                        if (colStartNode == 0L)
                        {
                            colStartNode = node;
                            startRow = row;
                        }
                        endRow = row;
                        colLastNode = node;
                        if (row == rowCount - 1)
                        {
                            // A valid node in the last row ends the column run at once, matching
                            // the last-column case of the row pass.
                            DrawConnection(startRow, col, row, col, rowCount, colCount, colStartNode, node, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorCol);
                            colStartNode = 0L;
                        }
                        else
                        {
                            for (int next = row + 1; next < rowCount; next++)
                            {
                                long nextNode = grid[next, col];
                                if (nextNode > 0L && Network().Nodes.ContainsKey(nextNode))
                                {
                                    bool connected = Network().IsNodeDirectlyConnected(node, nextNode, StringTable.Lookup(114315403), linksAcross, grid, EvalStartTime());
                                    if (!connected)
                                    {
                                        connected = Network().IsNodeDirectlyConnected(nextNode, node, StringTable.Lookup(114315410), linksAcross, grid, EvalStartTime());
                                    }
                                    if (!connected)
                                    {
                                        // endRow equals row here, so the run ends at the current
                                        // node before restarting at next.
                                        DrawConnection(startRow, col, endRow, col, rowCount, colCount, colStartNode, node, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorCol);
                                        colStartNode = 0L;
                                        row = next - 1;
                                    }
                                    endRow = next;
                                    colLastNode = nextNode;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Closes a column run left open when no valid node follows it within the column.
                if (colStartNode > 0L)
                {
                    DrawConnection(startRow, col, endRow, col, rowCount, colCount, colStartNode, colLastNode, columnGaps, rowGaps, totalSize, layoutWidth, ConnectionDirection.MinorCol);
                    colStartNode = 0L;
                }
            }
        }

        /// <summary>
        /// Block layout: draws either every node or only the IDs listed in the file, assigning
        /// consecutive grid positions to those that have results, then draws the legend beside the
        /// blocks.
        /// </summary>
        public void DrawAllNodes(DrawingVisual target, bool useSankey)
        {
            int position = 0;
            int nodeCount = 0;
            // In Sankey mode, ComputeTurnTotals runs for every network node before any block is
            // drawn. DrawNodeBlock later takes shared maxima across all network nodes, not only
            // the selected ones.
            if (useSankey)
            {
                foreach (NodeTurnData node in Network().Nodes.Values)
                {
                    node.ResetTurnDisplay(EvalStartTime());
                    node.RebuildLabels(EvalStartTime());
                    node.NormalizeAllLabels(EvalStartTime());
                    node.ComputeTurnTotals(EvalStartTime());
                }
            }
            // An empty selection draws the whole dictionary in its enumeration order. Otherwise
            // the IDs are drawn in the order listed.
            string selectedIds = renderContext.VHelperFile.SelectedNodeIdsToDraw;
            if (string.IsNullOrEmpty(selectedIds))
            {
                foreach (NodeTurnData node in Network().Nodes.Values)
                {
                    DrawNodeBlock(target, node, useSankey, ref position);
                    nodeCount++;
                }
            }
            else
            {
                // Splits on table entry 114321879 and drops empty pieces. Each piece is trimmed
                // before parsing; unparseable pieces and IDs missing from the network are skipped
                // silently, and a repeated ID is drawn again at a new position.
                string[] parts = selectedIds.Split(new string[]
                {
                    StringTable.Lookup(114321879)
                }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string part in parts)
                {
                    long nodeId;
                    if (!long.TryParse(part.Trim(), out nodeId))
                    {
                        continue;
                    }
                    if (Network().Nodes.ContainsKey(nodeId))
                    {
                        DrawNodeBlock(target, Network().Nodes[nodeId], useSankey, ref position);
                        nodeCount++;
                    }
                }
            }
            // nodeCount counts every node handed to DrawNodeBlock, including any it skipped for
            // having no results. The legend's horizontal placement uses this count.
            DrawLegend(nodeCount);
        }

        /// <summary>
        /// Refreshes the node and draws it only if it has results. Because position is passed by
        /// reference, only drawn nodes use up a slot. For example, nodes A (results), B (none) and
        /// C (results) land at positions 1 and 2.
        /// </summary>
        public void DrawNodeBlock(DrawingVisual target, NodeTurnData node, bool useSankey, ref int position)
        {
            // The results are fetched before the refresh and filter calls below, but they are only
            // counted and drawn after those calls.
            IEnumerable<QueueCounterRecord> results = node.GetTurnsForNode(EvalStartTime());
            node.ResetTurnDisplay(EvalStartTime());
            node.RebuildLabels(EvalStartTime());
            if (VHelper.Properties.Settings.Default.NodeOrthogonalize)
            {
                node.NormalizeAllLabels(EvalStartTime());
            }
            // The file's override turns and the network are passed in together with the file; the
            // fourth argument is always null from this class.
            node.ApplyNodeFilters(EvalStartTime(), renderContext.VHelperFile.NodeOverrideTurns, CurrentFile(), null, Network());

            if (results.Count<QueueCounterRecord>() > 0)
            {
                // Positions start at 1 because the counter is incremented before use; GridToPoint
                // turns the position into a centre using the per-row count and square size.
                position++;
                Point center = GeometryHelper.GridToPoint(position, VHelper.Properties.Settings.Default.NodeDiagramNodesPerRow, VHelper.Properties.Settings.Default.NodeDiagramSquareSize);
                if (useSankey)
                {
                    bool sharedScale = VHelper.Properties.Settings.Default.UseSharedNodeSankeyScale;
                    // With the shared scale on, the three maxima are taken over all network nodes
                    // through cached delegates. With it off, zeros are passed; DrawNodeFlows
                    // checks the same setting and then replaces them with this node's own maxima.
                    DrawNodeFlows(target, node, center, results,
                        sharedScale
                        ? Network().Nodes.Values.Max(DelegateCache.MaxNodeInbound ?? (DelegateCache.MaxNodeInbound = DelegateCache.Instance.fgn))
                        : 0L,
                        sharedScale
                        ? Network().Nodes.Values.Max(DelegateCache.MaxNodeOutbound ?? (DelegateCache.MaxNodeOutbound = DelegateCache.Instance.fgo))
                        : 0L,
                        sharedScale
                        ? Network().Nodes.Values.Max(DelegateCache.MaxNodeThroughput ?? (DelegateCache.MaxNodeThroughput = DelegateCache.Instance.fgp))
                        : 0L, true);
                }
                else
                {
                    DrawNodeSummary(target, node, center, results, true, true);
                }
                // A dial needs the delay label mode, the ShowGauge setting, and a node that
                // reports ready.
                bool showGauge = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362) && VHelper.Properties.Settings.Default.ShowGauge && node.GetIsReady();
                if (showGauge)
                {
                    // Places the dial centre in the block's top-right area. For example, square
                    // 200 and gauge 60 give an offset of 70, so the dial of radius 30 at
                    // centre+(70,-70) reaches exactly to the block's right and top edges.
                    int offset = (VHelper.Properties.Settings.Default.NodeDiagramSquareSize - VHelper.Properties.Settings.Default.GaugeSize) / 2;
                    DrawGauge(GeometryHelper.OffsetPoint(center, (double)offset, (double)(-offset)), node.FindNodeDelay(EvalStartTime()));
                }
            }
        }

        /// <summary>
        /// Draws a legend box to the right of the block grid. The box has a title and divider, then
        /// sample rows stacked downward: the ID box, then in delay mode a coloured delay box and a
        /// circle sample, and finally an arrow sample with a caption built from the current label
        /// setting.
        /// </summary>
        public void DrawLegend(int nodeCount)
        {
            Point textPoint;
            int boxSize;
            int width = VHelper.Properties.Settings.Default.NodeDiagramSquareSize + 35;
            Point arrowStart, arrowEnd;
            int height = VHelper.Properties.Settings.Default.NodeDiagramSquareSize - 5;
            // For example, square 200, 7 drawn nodes and 5 per row give columns 5, so the legend
            // starts at x = 200×6+20 = 1220, one square past the widest row.
            int columns = Math.Min(nodeCount, VHelper.Properties.Settings.Default.NodeDiagramNodesPerRow);
            Point origin, divider, box, boxEnd;
            origin = new Point(
                (double)(VHelper.Properties.Settings.Default.NodeDiagramSquareSize * (columns + 1) + 20),
                10.0);
            VisualFactory.AddLineWithBrush(Canvas(), origin, GeometryHelper.OffsetPoint(origin, (double)width, (double)height), ConnectorEnums.BrushFactory.pal, Brushes.Transparent);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114399382), GeometryHelper.OffsetPoint(origin, 2.0, 2.0), 20.0, (Brush)Brushes.Black, TextAlignment.Left);
            // The divider sits 30 below the top of the box, under the title text.
            divider = GeometryHelper.OffsetPoint(origin, 0.0, 30.0);
            VisualFactory.AddLine(Canvas(), divider, GeometryHelper.OffsetPoint(divider, (double)width, 0.0), ConnectorEnums.BrushFactory.pal);
            // Each sample row moves down by boxSize+10 from the previous one. Its caption sits
            // boxSize+5 to the right of the sample's centre and 6 higher, so left-aligned text
            // lines up with the sample.
            boxSize = VHelper.Properties.Settings.Default.NodeDiagramIDSquareSize;
            box = GeometryHelper.OffsetPoint(divider, 10.0, 15.0);
            boxEnd = GeometryHelper.OffsetPoint(box, (double)boxSize, (double)boxSize);
            VisualFactory.AddLineWithBrush(Canvas(), box, boxEnd, ConnectorEnums.BrushFactory.pal, Brushes.DarkBlue);
            textPoint = GeometryHelper.GetMidpoint(box, boxEnd);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114399384), textPoint, 10.0, (Brush)Brushes.White, TextAlignment.Center);
            textPoint = GeometryHelper.OffsetPoint(textPoint, (double)(boxSize + 5), -6.0);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114399456), textPoint, 10.0, (Brush)Brushes.Black, TextAlignment.Left);
            string caption;
            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362);
            if (showDelay)
            {
                box = GeometryHelper.OffsetPoint(box, 0.0, (double)(boxSize + 10));
                boxEnd = GeometryHelper.OffsetPoint(box, (double)boxSize, (double)boxSize);
                VisualFactory.AddLineWithBrush(Canvas(), box, boxEnd, ConnectorEnums.BrushFactory.pal, Brushes.Green);
                textPoint = GeometryHelper.GetMidpoint(box, boxEnd);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114313562), textPoint, 10.0, (Brush)Brushes.White, TextAlignment.Center);
                textPoint = GeometryHelper.OffsetPoint(textPoint, (double)(boxSize + 5), -6.0);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114399429), textPoint, 10.0, (Brush)Brushes.Black, TextAlignment.Left);
                box = GeometryHelper.OffsetPoint(box, 0.0, (double)(boxSize + 10));
                boxEnd = GeometryHelper.OffsetPoint(box, (double)boxSize, (double)boxSize);
                textPoint = GeometryHelper.GetMidpoint(box, boxEnd);
                // The circle sample uses radius boxSize/2+1 with integer division; for example,
                // boxSize 20 gives 11, matching how node circles slightly exceed their text size.
                VisualFactory.AddEllipse(Canvas(), textPoint, (double)(boxSize / 2 + 1), (double)(boxSize / 2 + 1), ConnectorEnums.BrushFactory.pal, (Brush)Brushes.Green, false);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114305144), textPoint, 10.0, (Brush)Brushes.White, TextAlignment.Center);
                textPoint = GeometryHelper.OffsetPoint(textPoint, (double)(boxSize + 5), -6.0);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114399274), textPoint, 10.0, (Brush)Brushes.Black, TextAlignment.Left);
            }
            box = GeometryHelper.OffsetPoint(box, 0.0, (double)(boxSize + 10));
            boxEnd = GeometryHelper.OffsetPoint(box, (double)boxSize, (double)boxSize);
            textPoint = GeometryHelper.GetMidpoint(box, boxEnd);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114376632), textPoint, 10.0, (Brush)Brushes.Black, TextAlignment.Center);
            arrowStart = GeometryHelper.OffsetPoint(textPoint, 5.0, 0.0);
            arrowEnd = GeometryHelper.OffsetPoint(arrowStart, 12.0, 0.0);
            VisualFactory.AddLine(Canvas(), arrowStart, arrowEnd, ConnectorEnums.BrushFactory.pal);
            // A tick at the line's end pointing along +x turns the short line into a
            // right-pointing arrow sample.
            VisualFactory.AddTick(Canvas(), arrowEnd, new Vector(1.0, 0.0), ConnectorEnums.BrushFactory.pal, 2.5);
            textPoint = GeometryHelper.OffsetPoint(textPoint, (double)(boxSize + 5), -6.0);
            // The caption splices the current NodeDiagramLabel setting between two table strings,
            // so the legend always names the active label mode.
            caption = StringTable.Lookup(114399235) + VHelper.Properties.Settings.Default.NodeDiagramLabel + StringTable.Lookup(114399251);
            VisualFactory.AddText(Canvas(), caption, textPoint, 10.0, (Brush)Brushes.Black, TextAlignment.Left);
        }

        /// <summary>
        /// Lists the grid's valid nodes in a table to the right of the custom layout. Rows are 18
        /// units apart, and in delay mode the table adds delay and level columns with a coloured
        /// bar.
        /// </summary>
        public void DrawNodeLabelList(long[,] grid, double columnTotal, double rowTotal, double totalSize, double layoutWidth)
        {
            // A node that appears in several grid cells is collected once per cell, so it is
            // listed more than once.
            List<long> nodeIds = new List<long>();
            for (int row = 0; row < grid.GetLength(0); row++)
            {
                for (int col = 0; col < grid.GetLength(1); col++)
                {
                    long nodeId = grid[row, col];
                    if (nodeId > 0L && Network().Nodes.ContainsKey(nodeId))
                    {
                        nodeIds.Add(nodeId);
                    }
                }
            }
            // The table is ordered by ascending node ID, not by grid position.
            nodeIds.Sort();
            int fontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize - 2;
            int line = 0;
            int headerOffset = line * 18 - 30;
            // The table begins 100 past the sum of the column gaps, to the right of the widest
            // laid-out row.
            double headerX = columnTotal + 100.0;
            Point header = GeometryHelper.CreatePoint(headerX, (double)headerOffset, totalSize, layoutWidth);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114319286), header, (double)(fontSize + 1), (Brush)Brushes.Black, TextAlignment.Center);
            Point column = GeometryHelper.OffsetPoint(header, 65.0, 0.0);
            VisualFactory.AddText(Canvas(), StringTable.Lookup(114315841), column, (double)(fontSize + 1), (Brush)Brushes.Black, TextAlignment.Center);
            // Delay mode adds two more headings, each 35 further right than the previous one.
            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362);
            if (showDelay)
            {
                column = GeometryHelper.OffsetPoint(column, 35.0, 0.0);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114399362), column, (double)(fontSize + 1), (Brush)Brushes.Black, TextAlignment.Center);
                column = GeometryHelper.OffsetPoint(column, 35.0, 0.0);
                VisualFactory.AddText(Canvas(), StringTable.Lookup(114399342), column, (double)(fontSize + 1), (Brush)Brushes.Black, TextAlignment.Center);
            }
            // The underline runs from 5 left of the first heading to 10 past the last heading, so
            // its length follows the number of columns.
            VisualFactory.AddLine(Canvas(), GeometryHelper.OffsetPoint(header, -5.0, 10.0), GeometryHelper.OffsetPoint(column, 10.0, 10.0), ConnectorEnums.BrushFactory.pal);
            line = 1;
            foreach (long nodeId in nodeIds)
            {
                NodeTurnData node = null;
                if (Network().Nodes.ContainsKey(nodeId))
                {
                    node = Network().Nodes[nodeId];
                }
                int lineOffset = line * 18 - 30;
                double lineX = columnTotal + 100.0;
                Point cell = GeometryHelper.CreatePoint(lineX, (double)lineOffset, totalSize, layoutWidth);
                VisualFactory.AddText(Canvas(), nodeId.ToString(), cell, (double)fontSize, (Brush)Brushes.Black, TextAlignment.Center);
                cell = GeometryHelper.OffsetPoint(cell, 65.0, 0.0);
                VisualFactory.AddText(Canvas(), node.Name, cell, (double)fontSize, (Brush)Brushes.Black, TextAlignment.Center);
                if (VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362))
                {
                    if (node != null)
                    {
                        double delay;
                        Tuple<double, double> textSize;
                        double textHeight;

                        // The delay is looked up once per row and reused for the text, the level
                        // and the bar.
                        delay = node.FindNodeDelay(EvalStartTime());
                        cell = GeometryHelper.OffsetPoint(cell, 35.0, 0.0);
                        VisualFactory.AddText(
                            Canvas(),
                            DiagnosticReporter.FormatValue(delay, VHelper.Properties.Settings.Default.NodeLabelPrecision) + StringTable.Lookup(114295839),
                            cell,
                            (double)fontSize,
                            (Brush)Brushes.Black,
                            TextAlignment.Center);
                        // Measures the same string that was just drawn, so the bar below can be
                        // centred on the text line using half its height.
                        textSize = VisualFactory.MeasureTextString(
                            DiagnosticReporter.FormatValue(delay, VHelper.Properties.Settings.Default.NodeLabelPrecision) + StringTable.Lookup(114295839),
                            (double)fontSize,
                            (Brush)Brushes.Black,
                            TextAlignment.Center,
                            PixelsPerDip());
                        textHeight = textSize.Item2;

                        // The level text and the delay bar appear only for ready nodes; nodes that
                        // are not ready show just the delay value.
                        if (node.GetIsReady())
                        {
                            cell = GeometryHelper.OffsetPoint(cell, 35.0, 0.0);
                            VisualFactory.AddText(Canvas(), ConnectorEnums.BrushFactory.pcx(delay), cell, (double)fontSize,
                                (Brush)Brushes.Black,
                                TextAlignment.Center);
                            // Moves right another 35 and up by half the text height, so the bar
                            // that DrawLeaderLine draws downward from here is vertically centred
                            // on the row.
                            cell = GeometryHelper.OffsetPoint(cell, 35.0, -textHeight / 2.0);
                            DrawLeaderLine(cell, textHeight, delay);
                        }
                    }
                }
                line++;
            }
        }

        /// <summary>
        /// Draws a horizontal bar whose width grows with the delay and whose fill comes from vvk
        /// for that delay.
        /// </summary>
        public void DrawLeaderLine(Point origin, double height, double delay)
        {
            // Maps delay 0–120 onto width 0–200; for example, a delay of 30 gives 50 and a delay
            // of 60 gives 100.
            double width = GeometryHelper.InterpolateClamped(delay, 0.0, 120.0, 0.0, 200.0, true);
            Point end = GeometryHelper.OffsetPoint(origin, width, height);
            VisualFactory.AddLineWithBrush(Canvas(), origin, end, ConnectorEnums.BrushFactory.pal, ConnectorEnums.BrushFactory.vvk(delay));
        }

        /// <summary>
        /// Custom layout. It parses the file's grid, prepares every valid node, then checks the
        /// node spacing. It either reports a spacing problem or draws the links, the node circles
        /// and the ID table.
        /// </summary>
        public void DrawLayoutGrid(DrawingVisual target, bool useSankey)
        {
            int fontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize;
            string layoutText = renderContext.VHelperFile.NodeDiagramLayoutGrid;
            double layoutWidth = CurrentFile().NodeLayoutWidth;
            // A null grid ends the render with nothing drawn.
            long[,] grid = Network().ParseNodeDiagramLayoutGrid(layoutText);
            if (grid == null)
            {
                return;
            }

            // First pass: prepares each valid node in grid order before any drawing, so every
            // node's data is current when links and circles are drawn.
            for (int row = 0; row < grid.GetLength(0); row++)
            {
                for (int col = 0; col < grid.GetLength(1); col++)
                {
                    long nodeId = grid[row, col];
                    if (nodeId > 0L && Network().Nodes.ContainsKey(nodeId))
                    {
                        NodeTurnData node = Network().Nodes[nodeId];
                        // The returned results are discarded here; the call keeps the same
                        // sequence of refresh calls that DrawNodeBlock makes.
                        node.GetTurnsForNode(EvalStartTime());
                        node.ResetTurnDisplay(EvalStartTime());
                        node.RebuildLabels(EvalStartTime());
                        if (VHelper.Properties.Settings.Default.NodeOrthogonalize)
                        {
                            node.NormalizeAllLabels(EvalStartTime());
                        }
                        // The fourth argument is null here as well, matching DrawNodeBlock.
                        node.ApplyNodeFilters(EvalStartTime(), renderContext.VHelperFile.NodeOverrideTurns, CurrentFile(), null, Network());
                        if (useSankey)
                        {
                            node.ComputeTurnTotals(EvalStartTime());
                        }
                    }
                    else if (nodeId > 0L)
                    {
                        // The first positive ID missing from the network shows an error and aborts
                        // the whole render. Nodes already prepared in this pass stay prepared, but
                        // nothing is drawn.
                        MessageBox.Show(StringTable.Lookup(114399348) + nodeId.ToString(), VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
                        return;
                    }
                }
            }

            // Item1 holds the gaps between neighbouring columns and Item2 the gaps between
            // neighbouring rows; either may be null.
            Tuple<double[], double[]> distances = Network().GetDistanceAmongNodes(grid, EvalStartTime());
            double[] columnGaps = distances.Item1;
            double[] rowGaps = distances.Item2;
            string message = string.Empty;
            if (columnGaps != null)
            {
                // A zero column gap at index i is reported using the nodes in row 0 at columns i
                // and i+1.
                int zeroIndex = Array.IndexOf<double>(columnGaps, 0.0);
                if (zeroIndex >= 0)
                {
                    message = StringTable.Lookup(114399296)
                        + grid[0, zeroIndex].ToString()
                        + StringTable.Lookup(114327712)
                        + grid[0, zeroIndex + 1].ToString();
                }
            }
            if (rowGaps != null)
            {
                // The row check runs after the column check and replaces its message, so if both
                // arrays contain a zero, only the row problem is reported.
                int zeroIndex = Array.IndexOf<double>(rowGaps, 0.0);
                if (zeroIndex >= 0)
                {
                    message = StringTable.Lookup(114399296)
                        + grid[zeroIndex, 0].ToString()
                        + StringTable.Lookup(114327712)
                        + grid[zeroIndex + 1, 0].ToString();
                }
            }
            // Any spacing problem stops drawing and shows the message with four extra lines of
            // text.
            if (!string.IsNullOrEmpty(message))
            {
                message = message
                    + StringTable.Lookup(114399324)
                    + Environment.NewLine
                    + StringTable.Lookup(114399618)
                    + Environment.NewLine
                    + StringTable.Lookup(114399719)
                    + Environment.NewLine
                    + StringTable.Lookup(114399698);
                MessageBox.Show(message, VHelper.Properties.Settings.Default.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            else
            {
                // Sums of the gaps; for example, column gaps [120,180] give 300.
                double columnTotal = (columnGaps != null) ? columnGaps.Sum() : 0.0;
                double rowTotal = (rowGaps != null) ? rowGaps.Sum() : 0.0;
                // The larger sum becomes the shared size for point mapping. For example, 300
                // columns against 200 rows gives 300, so both axes use one scale.
                double totalSize = (columnTotal > rowTotal) ? columnTotal : rowTotal;
                // Links are drawn before any node graphics.
                DrawLinkGrid(grid, columnGaps, rowGaps, totalSize, layoutWidth);
                for (int row = 0; row < grid.GetLength(0); row++)
                {
                    for (int col = 0; col < grid.GetLength(1); col++)
                    {
                        long nodeId = grid[row, col];
                        if (nodeId > 0L && Network().Nodes.ContainsKey(nodeId))
                        {
                            NodeTurnData node = Network().Nodes[nodeId];
                            Point center;
                            // When both gap arrays are null, every node centre becomes the origin.
                            if (columnGaps == null && rowGaps == null)
                            {
                                center = new Point(0.0, 0.0);
                            }
                            else
                            {
                                center = GeometryHelper.GetCumulativeOffsetPoint(row, col, columnGaps, rowGaps, totalSize, layoutWidth, 0.0, 0.0);
                            }
                            IEnumerable<QueueCounterRecord> results = node.GetTurnsForNode(EvalStartTime());
                            if (results.Count<QueueCounterRecord>() > 0)
                            {
                                if (useSankey)
                                {
                                    bool sharedScale = VHelper.Properties.Settings.Default.UseSharedNodeSankeyScale;
                                    // These maxima use the Scaled delegate variants, unlike
                                    // DrawNodeBlock. The false argument tells DrawNodeFlows to
                                    // skip the block frame and corner arms.
                                    long inbound = sharedScale ? Network().Nodes.Values.Max(DelegateCache.MaxNodeInboundScaled ?? (DelegateCache.MaxNodeInboundScaled = DelegateCache.Instance.fgq)) : 0L;
                                    long outbound = sharedScale ? Network().Nodes.Values.Max(DelegateCache.MaxNodeOutboundScaled ?? (DelegateCache.MaxNodeOutboundScaled = DelegateCache.Instance.fgr)) : 0L;
                                    long throughput = sharedScale ? Network().Nodes.Values.Max(DelegateCache.MaxNodeThroughputScaled ?? (DelegateCache.MaxNodeThroughputScaled = DelegateCache.Instance.fgs)) : 0L;
                                    DrawNodeFlows(target, node, center, results, inbound, outbound, throughput, false);
                                }
                                else
                                {
                                    // In the custom layout, summaries are drawn without the frame
                                    // and without the approach arrows.
                                    DrawNodeSummary(target, node, center, results, false, false);
                                }
                                if (VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362))
                                {
                                    if (VHelper.Properties.Settings.Default.ShowGauge && node.GetIsReady())
                                    {
                                        int offset = (VHelper.Properties.Settings.Default.NodeDiagramSquareSize - VHelper.Properties.Settings.Default.GaugeSize) / 2;
                                        DrawGauge(GeometryHelper.OffsetPoint(center, (double)offset, (double)(-offset)), node.FindNodeDelay(EvalStartTime()));
                                    }
                                }
                            }
                            // Ready nodes in delay mode get a circle filled by vvk for their delay
                            // and labelled with the ID plus the pcx level. Text turns black when
                            // the level matches either of two table entries. Every other node gets
                            // a gray circle with its white ID; in both cases the circle radius is
                            // fontSize+1.
                            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362) && node.GetIsReady();
                            if (showDelay)
                            {
                                VisualFactory.AddEllipse(Canvas(), center, (double)(fontSize + 1), (double)(fontSize + 1), ConnectorEnums.BrushFactory.pal, (Brush)ConnectorEnums.BrushFactory.vvk(node.FindNodeDelay(EvalStartTime())), false);
                                Brush textBrush = Brushes.White;
                                string level = ConnectorEnums.BrushFactory.pcx(node.FindNodeDelay(EvalStartTime()));
                                if (level == StringTable.Lookup(114303244) || level == StringTable.Lookup(114399501))
                                {
                                    textBrush = Brushes.Black;
                                }
                                VisualFactory.AddText(Canvas(), nodeId.ToString() + StringTable.Lookup(114329056) + ConnectorEnums.BrushFactory.pcx(node.FindNodeDelay(EvalStartTime())), center, (double)fontSize, textBrush, TextAlignment.Center);
                            }
                            else
                            {
                                VisualFactory.AddEllipse(Canvas(), center, (double)(fontSize + 1), (double)(fontSize + 1), ConnectorEnums.BrushFactory.pal, (Brush)Brushes.Gray, false);
                                VisualFactory.AddText(Canvas(), nodeId.ToString(), center, (double)fontSize, (Brush)Brushes.White, TextAlignment.Center);
                            }
                        }
                    }
                }
                DrawNodeLabelList(grid, columnTotal, rowTotal, totalSize, layoutWidth);
            }
        }

        /// <summary>
        /// Draws a node as flow bands. Each movement's band width is its volume scaled against
        /// scaleVolume into 0..maxWidth, curved movements go through the corner path helpers, and
        /// straight ones are drawn as polylines. The four filtered groups are used only to decide
        /// whether text summaries are also drawn.
        /// </summary>
        public void DrawNodeFlows(DrawingVisual target, NodeTurnData node, Point center, IEnumerable<QueueCounterRecord> results, long scaleVolume, long outerVolume, long innerVolume, bool drawFrame)
        {
            Pen outline = ConnectorEnums.BrushFactory.pal;
            // Each group keeps the records with a positive value for one measure, sorted
            // descending. Only their counts are read below.
            IOrderedEnumerable<QueueCounterRecord> firstGroup = results
                .Where(DelegateCache.PositiveResultFilter ?? (DelegateCache.PositiveResultFilter = DelegateCache.Instance.fgn))
                .OrderByDescending(DelegateCache.ResultOrderKey ?? (DelegateCache.ResultOrderKey = DelegateCache.Instance.uhe));
            IOrderedEnumerable<QueueCounterRecord> secondGroup = results
                .Where(DelegateCache.PositiveOutboundFilter ?? (DelegateCache.PositiveOutboundFilter = DelegateCache.Instance.fgo))
                .OrderByDescending(DelegateCache.OutboundOrderKey ?? (DelegateCache.OutboundOrderKey = DelegateCache.Instance.uhf));
            IOrderedEnumerable<QueueCounterRecord> thirdGroup = results
                .Where(DelegateCache.PositiveInboundFilter ?? (DelegateCache.PositiveInboundFilter = DelegateCache.Instance.fgp))
                .OrderByDescending(DelegateCache.InboundOrderKey ?? (DelegateCache.InboundOrderKey = DelegateCache.Instance.uhg));
            IOrderedEnumerable<QueueCounterRecord> fourthGroup = results
                .Where(DelegateCache.PositiveThroughputFilter ?? (DelegateCache.PositiveThroughputFilter = DelegateCache.Instance.fgq))
                .OrderByDescending(DelegateCache.ThroughputOrderKey ?? (DelegateCache.ThroughputOrderKey = DelegateCache.Instance.uhh));

            // If any group is non-empty, the summary is drawn with its frame and arrows, whatever
            // drawFrame says.
            bool hasResults = firstGroup.Count() > 0
                || secondGroup.Count() > 0
                || thirdGroup.Count() > 0
                || fourthGroup.Count() > 0;
            if (hasResults)
            {
                DrawNodeSummary(target, node, center, results, true, true);
            }

            // For example, square 200 gives quarter 50, half 100, armLength (100-50)×0.8 = 40 and
            // maxWidth 25, all with integer arithmetic.
            int quarter = VHelper.Properties.Settings.Default.NodeDiagramSquareSize / 4;
            int half = VHelper.Properties.Settings.Default.NodeDiagramSquareSize / 2;
            int armLength = (int)((half - quarter) * 0.8);
            // Draws the frame and an L-shaped pair of arms at each corner of the inner square at
            // ±quarter. Each arm is armLength long, except the top-left vertical arm, which is
            // armLength/2.
            if (drawFrame)
            {
                DrawNodeIdLabel(center, half, node);
                Point corner = GeometryHelper.OffsetPoint(center, (double)(-quarter), (double)(-quarter));
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, 0.0, (double)(-armLength / 2)), outline);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, (double)(-armLength), 0.0), outline);
                corner = GeometryHelper.OffsetPoint(center, (double)quarter, (double)(-quarter));
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, 0.0, (double)(-armLength)), outline);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, (double)armLength, 0.0), outline);
                corner = GeometryHelper.OffsetPoint(center, (double)(-quarter), (double)quarter);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, 0.0, (double)armLength), outline);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, (double)(-armLength), 0.0), outline);
                corner = GeometryHelper.OffsetPoint(center, (double)quarter, (double)quarter);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, 0.0, (double)armLength), outline);
                VisualFactory.AddLine(Canvas(), corner, GeometryHelper.OffsetPoint(corner, (double)armLength, 0.0), outline);
            }
            // Half of a quarter square: the widest any band can get, reached when its volume
            // equals scaleVolume.
            int maxWidth = (int)((double)quarter * 0.5);
            // Without the shared scale, the node's own maxima replace whatever the caller passed
            // in. Note that outerVolume takes GetMaxVolumeThree and innerVolume takes
            // GetMaxVolumeTwo.
            if (!VHelper.Properties.Settings.Default.UseSharedNodeSankeyScale)
            {
                scaleVolume = node.GetMaxVolumeOne();
                outerVolume = node.GetMaxVolumeThree();
                innerVolume = node.GetMaxVolumeTwo();
            }
            // Eight anchors at the arm ends, two per side, set quarter/2 off the axis. For
            // example, with square 200, southEast is centre+(25,90) and eastNorth is
            // centre+(90,-25).
            Point southEast = GeometryHelper.OffsetPoint(center, (double)(quarter / 2), (double)(quarter + armLength));
            Point northEast = GeometryHelper.OffsetPoint(center, (double)(quarter / 2), (double)(-quarter - armLength));
            Point northWest = GeometryHelper.OffsetPoint(center, (double)(-quarter / 2), (double)(-quarter - armLength));
            Point southWest = GeometryHelper.OffsetPoint(center, (double)(-quarter / 2), (double)(quarter + armLength));
            Point eastNorth = GeometryHelper.OffsetPoint(center, (double)(quarter + armLength), (double)(-quarter / 2));
            Point westNorth = GeometryHelper.OffsetPoint(center, (double)(-quarter - armLength), (double)(-quarter / 2));
            Point westSouth = GeometryHelper.OffsetPoint(center, (double)(-quarter - armLength), (double)(quarter / 2));
            Point eastSouth = GeometryHelper.OffsetPoint(center, (double)(quarter + armLength), (double)(quarter / 2));
            // innerWidth and outerWidth are not movement bands. They become the extra inner radius
            // of the corner arcs below, so the curves nest around each other.
            double innerWidth = GeometryHelper.InterpolateClamped((double)innerVolume, 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            // The outer radius is scaled the same way and then doubled; for example, scale 1000,
            // outerVolume 400 and maxWidth 25 give 10×2 = 20.
            double outerWidth = GeometryHelper.InterpolateClamped((double)outerVolume, 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false) * 2.0;
            // The straight through, U-turn and straight-across bands are drawn ±width about their
            // anchor, so their volumes are halved first (integer division on long). For example,
            // through 801 at scale 1000 gives 400/1000×25 = 10 on each side.
            double throughWidth = GeometryHelper.InterpolateClamped((double)(node.GetThroughVolume() / 2L), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double lateWidth = GeometryHelper.InterpolateClamped((double)node.GetLateVolume(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double sideOneWidth = GeometryHelper.InterpolateClamped((double)node.GetSideVolumeOne(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double rightTwoWidth = GeometryHelper.InterpolateClamped((double)(node.GetRightVolumeTwo() / 2L), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double leftOneWidth = GeometryHelper.InterpolateClamped((double)node.GetLeftVolumeOne(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double rightOneWidth = GeometryHelper.InterpolateClamped((double)node.GetRightVolumeOne(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double approachTwoWidth = GeometryHelper.InterpolateClamped((double)(node.GetApproachVolumeTwo() / 2L), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double approachThreeWidth = GeometryHelper.InterpolateClamped((double)node.GetApproachVolumeThree(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double approachOneWidth = GeometryHelper.InterpolateClamped((double)node.GetApproachVolumeOne(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double uturnOneWidth = GeometryHelper.InterpolateClamped((double)(node.GetUturnVolumeOne() / 2L), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double uturnTwoWidth = GeometryHelper.InterpolateClamped((double)node.GetUturnVolumeTwo(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            double leftTwoWidth = GeometryHelper.InterpolateClamped((double)node.GetLeftVolumeTwo(), 0.0, (double)scaleVolume, 0.0, (double)maxWidth, false);
            // The A/B pairs mark the two edges of each straight band around its anchor. Some pairs
            // are also shifted along the band by its width, which pulls the band's far end in.
            Point southEastA = GeometryHelper.OffsetPoint(southEast, -throughWidth, 0.0);
            Point southEastB = GeometryHelper.OffsetPoint(southEast, throughWidth, 0.0);
            Point northEastA = GeometryHelper.OffsetPoint(northEast, -throughWidth, throughWidth);
            Point northEastB = GeometryHelper.OffsetPoint(northEast, throughWidth, throughWidth);
            Point northWestA = GeometryHelper.OffsetPoint(northWest, rightTwoWidth, 0.0);
            Point northWestB = GeometryHelper.OffsetPoint(northWest, -rightTwoWidth, 0.0);
            Point southWestA = GeometryHelper.OffsetPoint(southWest, rightTwoWidth, -rightTwoWidth);
            Point southWestB = GeometryHelper.OffsetPoint(southWest, -rightTwoWidth, -rightTwoWidth);
            Point westSouthA = GeometryHelper.OffsetPoint(westSouth, 0.0, -approachTwoWidth);
            Point westSouthB = GeometryHelper.OffsetPoint(westSouth, 0.0, approachTwoWidth);
            Point eastSouthA = GeometryHelper.OffsetPoint(eastSouth, -approachTwoWidth, -approachTwoWidth);
            Point eastSouthB = GeometryHelper.OffsetPoint(eastSouth, -approachTwoWidth, approachTwoWidth);
            Point eastNorthA = GeometryHelper.OffsetPoint(eastNorth, 0.0, uturnOneWidth);
            Point eastNorthB = GeometryHelper.OffsetPoint(eastNorth, 0.0, -uturnOneWidth);
            Point westNorthA = GeometryHelper.OffsetPoint(westNorth, uturnOneWidth, uturnOneWidth);
            Point westNorthB = GeometryHelper.OffsetPoint(westNorth, uturnOneWidth, -uturnOneWidth);

            // Each movement is drawn only when its own volume is positive. The points are listed
            // in the order the corner path helpers expect: start, outer arc start, outer arc end,
            // far edge, across the band, inner arc start, inner arc end, closing point.
            if (node.GetApproachVolumeOne() > 0L)
            {
                // Both arcs' corners are placed using the band width plus outerWidth, so this
                // curve wraps outside bands drawn with the smaller radius.
                Point outerArcStart = new Point(northEastA.X - approachOneWidth - outerWidth, westSouthA.Y);
                Point outerArcEnd = GeometryHelper.OffsetPoint(outerArcStart, approachOneWidth + outerWidth, -approachOneWidth - outerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(northEastA, -approachOneWidth, approachOneWidth);
                Point innerArcStart = new Point(innerLineEnd.X, outerArcEnd.Y);
                Point innerArcEnd = new Point(outerArcStart.X, westSouthA.Y - approachOneWidth);
                Point closing = GeometryHelper.OffsetPoint(westSouthA, 0.0, -approachOneWidth);
                DrawInvertedCornerPath(new List<Point>
                    {
                        westSouthA, outerArcStart, outerArcEnd, northEastA, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pcr.Brush, outerWidth, approachOneWidth);
            }
            // A five-point polyline outlining a straight band across the node between the
            // westSouth and eastSouth anchors, filled with the same brush as the other two
            // movements drawn just before it.
            if (node.GetApproachVolumeTwo() > 0L)
            {
                VisualFactory.AddPolyline(Canvas(), new List<Point>
                    {
                        westSouthA, eastSouthA, eastSouth, eastSouthB, westSouthB
                    }, null, ConnectorEnums.BrushFactory.pcr.Brush);
            }
            if (node.GetApproachVolumeThree() > 0L)
            {
                Point outerArcStart = new Point(southWestB.X - approachThreeWidth - innerWidth, westSouthB.Y);
                Point outerArcEnd = new Point(southWestB.X, outerArcStart.Y + approachThreeWidth + innerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(southWestB, -approachThreeWidth, -approachThreeWidth);
                Point innerArcStart = new Point(innerLineEnd.X, outerArcEnd.Y);
                Point innerArcEnd = GeometryHelper.OffsetPoint(innerArcStart, -innerWidth, -innerWidth);
                Point closing = GeometryHelper.OffsetPoint(westSouthB, 0.0, approachThreeWidth);
                DrawRoundedCornerPath(new List<Point>
                    {
                        westSouthB, outerArcStart, outerArcEnd, southWestB, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pcr.Brush, innerWidth, approachThreeWidth);
            }
            if (node.GetLeftVolumeTwo() > 0L)
            {
                Point outerArcStart = new Point(southWestA.X, eastNorthA.Y + leftTwoWidth + outerWidth);
                Point outerArcEnd = new Point(outerArcStart.X + leftTwoWidth + outerWidth, eastNorthA.Y);
                Point innerLineEnd = GeometryHelper.OffsetPoint(eastNorthA, 0.0, leftTwoWidth);
                Point innerArcStart = new Point(outerArcEnd.X, innerLineEnd.Y);
                Point innerArcEnd = new Point(southWestA.X + leftTwoWidth, outerArcStart.Y);
                Point closing = GeometryHelper.OffsetPoint(southWestA, leftTwoWidth, -leftTwoWidth);
                DrawRoundedCornerPath(new List<Point>
                    {
                        southWestA, outerArcStart, outerArcEnd, eastNorthA, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pcp.Brush, outerWidth, leftTwoWidth);
            }
            // The second brush group (pcp) covers this straight band and the two curved movements
            // drawn just before and after it.
            if (node.GetUturnVolumeOne() > 0L)
            {
                VisualFactory.AddPolyline(Canvas(), new List<Point>
                    {
                        eastNorthA, westNorthA, westNorth, westNorthB, eastNorthB
                    }, null, ConnectorEnums.BrushFactory.pcp.Brush);
            }
            if (node.GetUturnVolumeTwo() > 0L)
            {
                Point outerArcStart = new Point(northEastB.X + uturnTwoWidth + innerWidth, eastNorthB.Y);
                Point outerArcEnd = GeometryHelper.OffsetPoint(outerArcStart, -uturnTwoWidth - innerWidth, -uturnTwoWidth - innerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(northEastB, uturnTwoWidth, -uturnTwoWidth);
                Point innerArcStart = new Point(innerLineEnd.X, outerArcEnd.Y);
                Point innerArcEnd = new Point(outerArcStart.X, eastNorthB.Y - uturnTwoWidth);
                Point closing = GeometryHelper.OffsetPoint(eastNorthB, 0.0, -uturnTwoWidth);
                DrawRoundedCornerPath(new List<Point>
                    {
                        eastNorthB, outerArcStart, outerArcEnd, northEastB, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pcp.Brush, innerWidth, uturnTwoWidth);
            }
            if (node.GetSideVolumeOne() > 0L)
            {
                Point outerArcStart = new Point(southEastA.X - sideOneWidth - outerWidth, westNorthA.Y);
                Point outerArcEnd = new Point(southEastA.X, outerArcStart.Y + sideOneWidth + outerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(southEastA, -sideOneWidth, 0.0);
                Point innerArcStart = new Point(innerLineEnd.X, outerArcEnd.Y);
                Point innerArcEnd = GeometryHelper.OffsetPoint(innerArcStart, -outerWidth, -outerWidth);
                Point closing = GeometryHelper.OffsetPoint(westNorthA, sideOneWidth, sideOneWidth);
                DrawRoundedCornerPath(new List<Point>
                    {
                        westNorthA, outerArcStart, outerArcEnd, southEastA, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pco.Brush, outerWidth, sideOneWidth);
            }
            // The straight band between southEast and northEast shares the pco brush with the two
            // curves drawn beside it.
            if (node.GetThroughVolume() > 0L)
            {
                VisualFactory.AddPolyline(Canvas(), new List<Point>
                {
                    southEastA, northEastA, northEast, northEastB, southEastB
                }, null, ConnectorEnums.BrushFactory.pco.Brush);
            }
            if (node.GetLateVolume() > 0L)
            {
                Point outerArcStart = new Point(southEastB.X, eastSouthB.Y + lateWidth + innerWidth);
                Point outerArcEnd = new Point(outerArcStart.X + lateWidth + innerWidth, eastSouthB.Y);
                Point innerLineEnd = GeometryHelper.OffsetPoint(eastSouthB, -lateWidth, lateWidth);
                Point innerArcStart = new Point(outerArcEnd.X, innerLineEnd.Y);
                Point innerArcEnd = new Point(southEastB.X + lateWidth, outerArcStart.Y);
                Point closing = GeometryHelper.OffsetPoint(southEastB, lateWidth, 0.0);
                DrawRoundedCornerPath(new List<Point>
                    {
                        southEastB, outerArcStart, outerArcEnd, eastSouthB, innerLineEnd, innerArcStart, innerArcEnd, closing
                    }, null, ConnectorEnums.BrushFactory.pco.Brush, innerWidth, lateWidth);
            }
            if (node.GetRightVolumeOne() > 0L)
            {
                Point outerArcStart = new Point(northWestA.X, eastSouthA.Y - rightOneWidth - outerWidth);
                Point outerArcEnd = GeometryHelper.OffsetPoint(outerArcStart, rightOneWidth + outerWidth, rightOneWidth + outerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(eastSouthA, -rightOneWidth, -rightOneWidth);
                Point innerArcStart = new Point(outerArcEnd.X, innerLineEnd.Y);
                Point innerArcEnd = new Point(innerArcStart.X - outerWidth, outerArcStart.Y);
                Point closing = GeometryHelper.OffsetPoint(northWestA, rightOneWidth, 0.0);
                DrawInvertedCornerPath(new List<Point>
                {
                    northWestA, outerArcStart, outerArcEnd, eastSouthA, innerLineEnd, innerArcStart, innerArcEnd, closing
                }, null, ConnectorEnums.BrushFactory.pcq.Brush, outerWidth, rightOneWidth);
            }
            if (node.GetRightVolumeTwo() > 0L)
            {
                VisualFactory.AddPolyline(Canvas(), new List<Point>
                    {
                        northWestA, southWestA, southWest, southWestB, northWestB
                    }, null, ConnectorEnums.BrushFactory.pcq.Brush);
            }
            if (node.GetLeftVolumeOne() > 0L)
            {
                Point outerArcStart = new Point(northWestB.X, westNorthB.Y - leftOneWidth - innerWidth);
                Point outerArcEnd = GeometryHelper.OffsetPoint(outerArcStart, -leftOneWidth - innerWidth, leftOneWidth + innerWidth);
                Point innerLineEnd = GeometryHelper.OffsetPoint(westNorthB, leftOneWidth, -leftOneWidth);
                Point innerArcStart = new Point(outerArcEnd.X, innerLineEnd.Y);
                Point innerArcEnd = GeometryHelper.OffsetPoint(outerArcStart, -leftOneWidth, 0.0);
                Point closing = GeometryHelper.OffsetPoint(northWestB, -leftOneWidth, 0.0);
                DrawRoundedCornerPath(new List<Point>
                        {
                            northWestB, outerArcStart, outerArcEnd, westNorthB, innerLineEnd, innerArcStart, innerArcEnd, closing
                        }, null, ConnectorEnums.BrushFactory.pcq.Brush, innerWidth, leftOneWidth);
            }
        }

        /// <summary>
        /// Builds one closed, filled figure. It draws a line, a clockwise 90° outer arc of radius
        /// innerRadius+bandWidth, three lines, a counter-clockwise inner arc of radius innerRadius,
        /// and a final line back. The list needs at least eight points in the order DrawNodeFlows
        /// builds them.
        /// </summary>
        public void DrawRoundedCornerPath(List<Point> points, Pen pen, Brush fill, double innerRadius, double bandWidth)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext figure = geometry.Open();
            // The figure is filled and closed; with a null pen, only the fill is drawn.
            figure.BeginFigure(points[0], true, true);
            figure.LineTo(points[1], true, true);
            // The outer arc's radius exceeds the inner one by bandWidth, so the band keeps a
            // constant width through the bend.
            Size outerArcSize = new Size(innerRadius + bandWidth, innerRadius + bandWidth);
            figure.ArcTo(points[2], outerArcSize, 90.0, false, SweepDirection.Clockwise, true, true);
            figure.LineTo(points[3], true, true);
            figure.LineTo(points[4], true, true);
            figure.LineTo(points[5], true, true);
            Size innerArcSize = new Size(innerRadius, innerRadius);
            figure.ArcTo(points[6], innerArcSize, 90.0, false, SweepDirection.Counterclockwise, true, true);
            figure.LineTo(points[7], true, true);
            figure.Close();
            // Geometry and drawing are frozen before the visual is added to the canvas.
            geometry.Freeze();
            context.DrawGeometry(fill, pen, geometry);
            context.Close();
            visual.Drawing.Freeze();
            Canvas().Children.Add(visual);
        }

        /// <summary>
        /// Same figure as DrawRoundedCornerPath with the two sweep directions swapped, for bands
        /// that bend the other way.
        /// </summary>
        public void DrawInvertedCornerPath(List<Point> points, Pen pen, Brush fill, double innerRadius, double bandWidth)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext figure = geometry.Open();
            figure.BeginFigure(points[0], true, true);
            figure.LineTo(points[1], true, true);
            Size outerArcSize = new Size(innerRadius + bandWidth, innerRadius + bandWidth);
            // Counter-clockwise here where the rounded version goes clockwise; the inner arc below
            // is flipped to match.
            figure.ArcTo(points[2], outerArcSize, 90.0, false, SweepDirection.Counterclockwise, true, true);
            figure.LineTo(points[3], true, true);
            figure.LineTo(points[4], true, true);
            figure.LineTo(points[5], true, true);
            Size innerArcSize = new Size(innerRadius, innerRadius);
            figure.ArcTo(points[6], innerArcSize, 90.0, false, SweepDirection.Clockwise, true, true);
            figure.LineTo(points[7], true, true);
            figure.Close();
            geometry.Freeze();
            context.DrawGeometry(fill, pen, geometry);
            context.Close();
            visual.Drawing.Freeze();
            Canvas().Children.Add(visual);
        }

        /// <summary>
        /// Stacks three centred lines upward from the anchor: the first sits just above it, and
        /// each later line sits above the previous one by its own height plus 2. All three share
        /// the label typeface and the label font size.
        /// </summary>
        public void DrawThreeLineLabel(Point anchor, string firstLine, string secondLine, string thirdLine)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            FormattedText text = new FormattedText(firstLine, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, labelTypeface, (double)VHelper.Properties.Settings.Default.NodeLabelFontSize, (Brush)Brushes.Black, PixelsPerDip());
            text.TextAlignment = TextAlignment.Center;
            // With centred alignment, the anchor's x is the line's centre; moving up by the text
            // height puts the line's bottom on the anchor.
            Point position = GeometryHelper.OffsetPoint(anchor, 0.0, -text.Height);
            context.DrawText(text, position);
            text = new FormattedText(secondLine, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, labelTypeface, (double)VHelper.Properties.Settings.Default.NodeLabelFontSize, (Brush)Brushes.Black, PixelsPerDip());
            text.TextAlignment = TextAlignment.Center;
            double lineHeight = text.Height;
            position = GeometryHelper.OffsetPoint(position, 0.0, -lineHeight - 2.0);
            context.DrawText(text, position);
            text = new FormattedText(thirdLine, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, labelTypeface, (double)VHelper.Properties.Settings.Default.NodeLabelFontSize, (Brush)Brushes.Black, PixelsPerDip());
            text.TextAlignment = TextAlignment.Center;
            lineHeight = text.Height;
            position = GeometryHelper.OffsetPoint(position, 0.0, -lineHeight - 2.0);
            context.DrawText(text, position);
            context.Close();
            visual.Drawing.Freeze();
            Canvas().Children.Add(visual);
        }

        /// <summary>
        /// Draws a delay-coloured circle with the pcx level text over the node centre, and only in
        /// delay mode for ready nodes; otherwise it draws nothing.
        /// </summary>
        public void DrawNodeBadge(NodeTurnData node, Point center)
        {
            int fontSize;
            Brush textBrush;
            string level;
            // FindNodeDelay is looked up for the fill, the level and the text separately, with the
            // same start time each time.
            bool showDelay = VHelper.Properties.Settings.Default.NodeDiagramLabel == StringTable.Lookup(114399362) && node.GetIsReady();
            if (showDelay)
            {
                fontSize = VHelper.Properties.Settings.Default.NodeLabelFontSize;
                Brush fill = ConnectorEnums.BrushFactory.vvk(node.FindNodeDelay(EvalStartTime()));
                VisualFactory.AddEllipse(Canvas(), center, (double)(fontSize + 1), (double)(fontSize + 1), ConnectorEnums.BrushFactory.pal, fill, false);
                textBrush = Brushes.White;
                level = ConnectorEnums.BrushFactory.pcx(node.FindNodeDelay(EvalStartTime()));
                if (level == StringTable.Lookup(114303244) || level == StringTable.Lookup(114399501))
                {
                    textBrush = Brushes.Black;
                }
                VisualFactory.AddText(Canvas(), ConnectorEnums.BrushFactory.pcx(node.FindNodeDelay(EvalStartTime())), center, (double)fontSize, textBrush, TextAlignment.Center);
            }
        }

        /// <summary>
        /// Draws a node's text results grouped by approach, plus optional frame and arrows, and
        /// finishes with the delay badge. The block layout passes true for frame and arrows; the
        /// custom layout passes false for both.
        /// </summary>
        public void DrawNodeSummary(DrawingVisual target, NodeTurnData node, Point center, IEnumerable<QueueCounterRecord> results, bool drawFrame, bool drawArrows)
        {
            NodeDiagramOptions options = CreateOptions();
            Dictionary<string, NodeEvaluation> byApproach = NodeDiagramRenderer.GroupByApproach(results, options.NodeResultsVisible());
            // Labels start outside the ID square's half diagonal; for example, an ID square of 20
            // gives 20×√2/2 ≈ 14.14 before the options adjust it.
            double offset = NodeDiagramRenderer.LabelOffset(options, VHelper.Properties.Settings.Default.NodeDiagramIDSquareSize * Math.Sqrt(2.0) / 2.0);
            // The sign from NodeDiagramRenderer flips the side on which labels sit, based on the
            // same visibility flag used for grouping.
            int sign = NodeDiagramRenderer.DirectionSign(options.NodeResultsVisible());
            int half = VHelper.Properties.Settings.Default.NodeDiagramSquareSize / 2;
            // The frame uses half the block square, so it matches the block that GridToPoint
            // spaced out.
            if (drawFrame)
            {
                DrawNodeIdLabel(center, half, node);
            }
            // Results are placed first; the arrows and the badge are drawn after them.
            PlaceApproachResults(target, center, byApproach, offset, sign, options);
            if (drawArrows)
            {
                int arrowLength = VHelper.Properties.Settings.Default.NodeDiagramSquareSize / 2 - 18;
                DrawApproachArrows(node, center, byApproach, arrowLength);
                DrawMissingApproachArrows(node, center, byApproach, arrowLength);
            }
            DrawNodeBadge(node, center);
        }

        /// <summary>
        /// Greedy overlap avoidance. The ID square is reserved first. Each approach with results
        /// tries up to five distances along its direction and keeps the first whose padded bounds
        /// meet no reserved rectangle. For example, offset 14 and step 12 try 14, 26, 38, 50 and
        /// 62.
        /// </summary>
        private void PlaceApproachResults(DrawingVisual target, Point center, Dictionary<string, NodeEvaluation> byApproach, double offset, int sign, NodeDiagramOptions options)
        {
            // Reserved rectangles grow as approaches are placed, so earlier keys in ApproachKeys
            // get the closer positions.
            List<Rect> occupied = new List<Rect>();
            double idSize = (double)VHelper.Properties.Settings.Default.NodeDiagramIDSquareSize;
            occupied.Add(new Rect(center.X - idSize / 2.0, center.Y - idSize / 2.0, idSize, idSize));

            foreach (string key in NodeDiagramRenderer.ApproachKeys)
            {
                // The dictionary must hold every key in ApproachKeys; the indexer throws
                // KeyNotFoundException for a missing one.
                NodeEvaluation evaluation = byApproach[key];
                if (!evaluation.HasResults())
                {
                    continue;
                }
                // The step equals the measured extent of this approach's results, so each retry
                // moves the labels by one full label size.
                double step = NodeDiagramRenderer.MeasureResultExtent(evaluation.GetResults(), options, PixelsPerDip(), labelTypeface);
                Vector direction = NodeDiagramRenderer.GetApproachDirection(evaluation.GetFirstResult(), options);
                DrawingVisual visual = null;
                // Each attempt draws into a new visual, and only the accepted one is kept.
                for (int attempt = 0; attempt < 5; attempt++)
                {
                    BoundsHolder holder = new BoundsHolder();
                    visual = new DrawingVisual();
                    // The perpendicular shift is half the scaled font size plus the margin, with
                    // its side chosen by sign.
                    Point origin = NodeDiagramRenderer.OffsetPoint(center, direction, offset + attempt * step, (options.ScaledLabelFontSize() / 2.0 + options.LabelMargin()) * sign);
                    NodeDiagramRenderer.DrawNodeResults(visual, origin, evaluation.GetResults(), step, sign, ConnectorEnums.BrushFactory.pal, PixelsPerDip(), labelTypeface, options);
                    holder.Bounds = visual.DescendantBounds;
                    if (!holder.Bounds.IsEmpty)
                    {
                        // Padding is added only to non-empty bounds; empty bounds are accepted as
                        // they are.
                        holder.Bounds.Inflate(options.LabelPadding(), options.LabelPadding());
                    }
                    // The fifth attempt is accepted even if it overlaps, so every approach with
                    // results is always drawn.
                    bool placed = holder.Bounds.IsEmpty || !occupied.Any(new Func<Rect, bool>(holder.fhb)) || attempt == 4;
                    if (placed)
                    {
                        if (!holder.Bounds.IsEmpty)
                        {
                            occupied.Add(holder.Bounds);
                        }
                        break;
                    }
                }
                // The kept visual goes into target, not into the canvas that the other helpers
                // draw on.
                target.Children.Add(visual);
            }
        }

        /// <summary>
        /// Draws one or two arrows for each approach that has results, in ApproachKeys order.
        /// </summary>
        private void DrawApproachArrows(NodeTurnData node, Point center, Dictionary<string, NodeEvaluation> byApproach, int length)
        {
            foreach (string key in NodeDiagramRenderer.ApproachKeys)
            {
                NodeEvaluation evaluation = byApproach[key];
                if (!evaluation.HasResults())
                {
                    continue;
                }

                DrawApproachArrow(node, center, evaluation, length);
            }
        }

        /// <summary>
        /// The first arrow follows the first result's FromVector. A second arrow is drawn only if
        /// the diagram is not orthogonalised, the node has fewer than two distinct from-labels,
        /// there are at least two results, and the second result comes from a different link.
        /// </summary>
        private void DrawApproachArrow(NodeTurnData node, Point center, NodeEvaluation evaluation, int length)
        {
            double rotation;
            Vector firstVector, secondVector;
            // A null or empty evaluation draws nothing.
            if (evaluation == null || !evaluation.HasResults())
            {
                return;
            }
            QueueCounterRecord first = evaluation.GetResults()[0];
            firstVector = first.FromVector;
            DrawDirectionArrow(center, firstVector, length, evaluation.GetName());
            // Orthogonal mode draws arrows by label, so a second arrow would coincide with the
            // first.
            if (VHelper.Properties.Settings.Default.NodeOrthogonalize)
            {
                return;
            }
            if (node.CountDistinctFromLabels(EvalStartTime()) >= 2)
            {
                return;
            }
            if (evaluation.GetResults().Count < 2)
            {
                return;
            }
            QueueCounterRecord second = evaluation.GetResults()[1];
            if (second.FromLink == first.FromLink)
            {
                return;
            }
            secondVector = second.FromVector;
            // Signed angle in degrees between the two approach vectors.
            double angle = Vector.AngleBetween(firstVector, secondVector);
            if (Math.Abs(angle) < 5.0)
            {
                Matrix matrix = Matrix.Identity;
                // Arrows closer than 5° are spread apart by tripling the angle; for example, 3°
                // becomes 9°. If the angle is exactly 0, the rotation ends up 5° whichever way
                // IsWithin answers, since 5×Sign(0) is 0 and the zero check then sets 5.
                rotation = angle * 3.0;
                if (NumericExtensions.IsWithin(rotation, 0.0, 1.0))
                {
                    rotation = 5 * Math.Sign(rotation);
                }
                if (rotation == 0.0)
                {
                    rotation = 5.0;
                }
                matrix.Rotate(rotation);
                // The second arrow is drawn as the first vector rotated, not along its own vector,
                // so the spacing is exact.
                secondVector = matrix.Transform(firstVector);
            }
            DrawDirectionArrow(center, secondVector, length, evaluation.GetName());
        }

        /// <summary>
        /// Adds arrows for approaches that have no results, using directions opposite to the node's
        /// known labels. Nothing is added once four or more approaches already have results.
        /// </summary>
        private void DrawMissingApproachArrows(NodeTurnData node, Point center, Dictionary<string, NodeEvaluation> byApproach, int length)
        {
            // Counts the approaches whose evaluation passes the cached ActiveNodeFilter delegate.
            int withResults = byApproach.Values.Count(DelegateCache.ActiveNodeFilter ?? (DelegateCache.ActiveNodeFilter = DelegateCache.Instance.fgn));
            if (withResults >= 4)
            {
                return;
            }
            // The direction labels and the vectors are read by the same index, so both lists must
            // line up.
            for (int index = 0; index < node.GetDirectionLabels().Count; index++)
            {
                // A direction whose opposite code already appears in the node's label list is
                // skipped, so only unused approaches get an arrow.
                string label = GeometryHelper.GetOppositeDirectionCode(node.GetDirectionLabels()[index]);
                if (node.GetLabelList().Contains(label))
                {
                    continue;
                }
                Vector direction = node.GetVectors()[index];
                direction.Negate();
                DrawDirectionArrow(center, direction, length, label);
                // With three approaches already in use, only the first missing one is drawn; the
                // continue above skips labels before this check is reached.
                if (withResults == 3)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Draws a square label box and its text. ID mode draws a dark blue square extending
        /// down-right from the origin, with an optional caption to its right. Delay mode draws a
        /// square extending up-right, coloured by the delay (or gray if not ready), with the text
        /// suffix 114295839.
        /// </summary>
        public void DrawLabelBox(Point origin, string text, string caption, bool isDelay, bool isReady)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            string display = text;
            Brush textBrush = Brushes.White;
            // In delay mode, text turns black when pcx gives either of two table entries;
            // otherwise it is white.
            if (isDelay)
            {
                display += StringTable.Lookup(114295839);
                string level = ConnectorEnums.BrushFactory.pcx(Convert.ToDouble(text));
                if (level == StringTable.Lookup(114303244) || level == StringTable.Lookup(114399501))
                {
                    textBrush = Brushes.Black;
                }
            }
            FormattedText formatted = new FormattedText(
                display,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                labelTypeface,
                (double)VHelper.Properties.Settings.Default.NodeLabelFontSize,
                textBrush,
                PixelsPerDip());

            formatted.TextAlignment = TextAlignment.Center;
            // The side is the larger of the ID square setting and the text's larger dimension plus
            // 5; for example, ID square 20 and text 30 wide give 35.
            double size = Math.Max((double)VHelper.Properties.Settings.Default.NodeDiagramIDSquareSize, Math.Max(formatted.Width, formatted.Height) + 5.0);
            Point corner = GeometryHelper.OffsetPoint(origin, size, size);
            if (!isDelay && !string.IsNullOrEmpty(caption))
            {
                FormattedText captionText = new FormattedText(
                    caption,
                    CultureInfo.InvariantCulture,
                    FlowDirection.LeftToRight,
                    labelTypeface,
                    (double)VHelper.Properties.Settings.Default.NodeLabelFontSize,
                    (Brush)Brushes.Black,
                    PixelsPerDip());

                captionText.TextAlignment = TextAlignment.Center;
                // With centred alignment, x marks the caption's centre, so adding half its width
                // puts the caption's left edge at 1.2×size. It is vertically centred on the
                // square.
                Point captionPoint = GeometryHelper.OffsetPoint(origin, size * 1.2 + captionText.Width / 2.0, (size - captionText.Height) / 2.0);
                context.DrawText(captionText, captionPoint);
            }
            Point textPoint;
            if (isDelay)
            {
                Point start = origin;
                // The delay square runs from the origin up-right, mirroring the ID square, which
                // runs down-right.
                Point end = GeometryHelper.OffsetPoint(start, size, -size);
                if (isReady)
                {
                    VisualFactory.AddLineWithBrush(Canvas(), start, end, ConnectorEnums.BrushFactory.pal, ConnectorEnums.BrushFactory.vvk(Convert.ToDouble(text)));
                }
                else
                {
                    VisualFactory.AddLineWithBrush(Canvas(), start, end, ConnectorEnums.BrushFactory.pal, Brushes.Gray);
                }
            }
            else
            {
                VisualFactory.AddLineWithBrush(Canvas(), origin, corner, ConnectorEnums.BrushFactory.pal, Brushes.DarkBlue);
            }
            // Centres the text horizontally at size/2 and vertically inside a square below the
            // origin.
            textPoint = GeometryHelper.OffsetPoint(origin, size / 2.0, (size - formatted.Height) / 2.0);
            if (isDelay)
            {
                // The delay square lies above the origin, so the text moves up by one size to stay
                // inside it.
                textPoint = GeometryHelper.OffsetPoint(origin, size / 2.0, (size - formatted.Height) / 2.0 - size);
            }
            context.DrawText(formatted, textPoint);
            context.Close();
            visual.Drawing.Freeze();
            Canvas().Children.Add(visual);
        }

        /// <summary>
        /// Draws a line from the node centre showing an approach direction.
        /// </summary>
        public void DrawDirectionArrow(Point center, Vector direction, int length, string label)
        {
            // In orthogonal mode, the vector is ignored and the end point is picked from the
            // label. Seven labels map to up, right, left and the four diagonals; any other label
            // gives the default end point straight down (+y).
            if (VHelper.Properties.Settings.Default.NodeOrthogonalize)
            {
                Point end = GeometryHelper.OffsetPoint(center, 0.0, (double)length);
                if (label == StringTable.Lookup(114315403))
                {
                    end = GeometryHelper.OffsetPoint(center, 0.0, (double)(-length));
                }
                else if (label == StringTable.Lookup(114315396))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)length, 0.0);
                }
                else if (label == StringTable.Lookup(114319184))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)(-length), 0.0);
                }
                else if (label == StringTable.Lookup(114315915))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)(-length), (double)length);
                }
                else if (label == StringTable.Lookup(114315921))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)length, (double)length);
                }
                else if (label == StringTable.Lookup(114316007))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)(-length), (double)(-length));
                }
                else if (label == StringTable.Lookup(114377092))
                {
                    end = GeometryHelper.OffsetPoint(center, (double)length, (double)(-length));
                }
                VisualFactory.AddLine(Canvas(), center, end, ConnectorEnums.BrushFactory.pal);
            }
            else
            {
                // Otherwise the vector is made unit length, reversed, and mirrored through FlipY
                // before being scaled to length.
                direction.Normalize();
                direction.Negate();
                direction = GeometryHelper.FlipY(direction);
                Point end = center + direction * (double)length;
                VisualFactory.AddLine(Canvas(), center, end, ConnectorEnums.BrushFactory.pal);
            }
        }

        /// <summary>
        /// Draws a delay dial. Layers are added in this order: face and rim, needle, cap and hub,
        /// coloured bands, marks at 10 and 20, captions, minor and major ticks, and the value text.
        /// The band edges come from the fixed values 35, 55 and 80 mapped between startAngle and
        /// endAngle.
        /// </summary>
        public void DrawGauge(Point center, double delay)
        {
            int radius = VHelper.Properties.Settings.Default.GaugeSize / 2;
            double innerBand;
            int startAngle;
            double outerBand;
            int endAngle;
            double captionRadius;
            Vector direction;

            // All sizes scale with the radius; for example, GaugeSize 100 gives radius 50, rim
            // 45.5, hub 4, cap 5.5, and bands from 37.5 to 46.
            double rimRadius = (double)radius * 0.91;
            double valueOffset, yellowAngle, orangeAngle, redAngle;
            double hubRadius = (double)radius * 0.08;
            double capRadius = (double)radius * 0.11;
            outerBand = (double)radius * 0.92;
            innerBand = (double)radius * 0.75;
            valueOffset = (double)radius * 0.5;
            // A full dial sweeps 270° from 135 to 405.
            startAngle = 135;
            endAngle = 405;
            // Half mode draws the face as 190° segments starting at 175, narrows the sweep to
            // 180–360, and halves the value text offset.
            if (VHelper.Properties.Settings.Default.GaugeHalfCircle)
            {
                DrawGaugeSegment(center, (double)radius, 0.0, 175.0, 190.0, (Brush)Application.Current.MainWindow.FindResource(StringTable.Lookup(114399509)), ConnectorEnums.BrushFactory.pcu, true);
                DrawGaugeSegment(center, rimRadius, 0.0, 175.0, 190.0, (Brush)Brushes.GhostWhite, ConnectorEnums.BrushFactory.pct, true);
                startAngle = 180;
                endAngle = 360;
                valueOffset /= 2.0;
            }
            else
            {
                VisualFactory.AddEllipse(Canvas(), center, (double)radius, (double)radius, ConnectorEnums.BrushFactory.pcu, (Brush)Application.Current.MainWindow.FindResource(StringTable.Lookup(114399509)), false);
                VisualFactory.AddEllipse(Canvas(), center, rimRadius, rimRadius, ConnectorEnums.BrushFactory.pct, (Brush)Brushes.GhostWhite, false);
            }
            // The needle is drawn before the cap and hub, so they cover its base.
            DrawGaugeNeedle(center, delay, (Brush)Application.Current.MainWindow.FindResource(StringTable.Lookup(114399587)), null);
            VisualFactory.AddEllipse(Canvas(), center, capRadius, capRadius, ConnectorEnums.BrushFactory.pcv, (Brush)Application.Current.MainWindow.FindResource(StringTable.Lookup(114399614)), true);
            VisualFactory.AddEllipse(Canvas(), center, hubRadius, hubRadius, ConnectorEnums.BrushFactory.pcs, (Brush)Application.Current.MainWindow.FindResource(StringTable.Lookup(114399564)), false);
            // With min 0 and max 100 on a full dial, 35, 55 and 80 map to 229.5°, 283.5° and 351°.
            yellowAngle = GeometryHelper.InterpolateClamped(35.0, (double)VHelper.Properties.Settings.Default.GaugeMinValue, (double)VHelper.Properties.Settings.Default.GaugeMaxValue, (double)startAngle, (double)endAngle, false);
            orangeAngle = GeometryHelper.InterpolateClamped(55.0, (double)VHelper.Properties.Settings.Default.GaugeMinValue, (double)VHelper.Properties.Settings.Default.GaugeMaxValue, (double)startAngle, (double)endAngle, false);
            redAngle = GeometryHelper.InterpolateClamped(80.0, (double)VHelper.Properties.Settings.Default.GaugeMinValue, (double)VHelper.Properties.Settings.Default.GaugeMaxValue, (double)startAngle, (double)endAngle, false);
            // The green band runs from the start to the 35 angle; the two marks below split it at
            // 10 and 20.
            DrawGaugeSegment(center, outerBand, innerBand, (double)startAngle, yellowAngle - (double)startAngle, (Brush)Brushes.Green, null, false);
            direction = GaugeDirection(10.0);
            VisualFactory.AddLine(Canvas(), center + direction * innerBand, center + direction * outerBand, ConnectorEnums.BrushFactory.pal);
            direction = GaugeDirection(20.0);
            VisualFactory.AddLine(Canvas(), center + direction * innerBand, center + direction * outerBand, ConnectorEnums.BrushFactory.pal);
            DrawGaugeSegment(center, outerBand, innerBand, yellowAngle, orangeAngle - yellowAngle, (Brush)Brushes.Yellow, null, false);
            DrawGaugeSegment(center, outerBand, innerBand, orangeAngle, redAngle - orangeAngle, (Brush)Brushes.Orange, null, false);
            DrawGaugeSegment(center, outerBand, innerBand, redAngle, (double)endAngle - redAngle, (Brush)Brushes.Red, null, false);
            // Captions sit midway between the inner and outer band edges.
            captionRadius = (innerBand + outerBand) / 2.0;
            // Caption values are midpoints of the intervals bounded by 0, 10, 20, 35, 55, 80 and
            // the maximum; for example, 27.5 is halfway from 20 to 35.
            DrawGaugeCaption(StringTable.Lookup(114305144), center, 5.0, captionRadius);
            DrawGaugeCaption(StringTable.Lookup(114305088), center, 15.0, captionRadius);
            DrawGaugeCaption(StringTable.Lookup(114399578), center, 27.5, captionRadius);
            DrawGaugeCaption(StringTable.Lookup(114303244), center, 45.0, captionRadius);
            DrawGaugeCaption(StringTable.Lookup(114399501), center, 67.5, captionRadius);
            // Integer division: max 100 gives 90, and max 125 gives 102.
            DrawGaugeCaption(StringTable.Lookup(114376624), center,
                (double)((80 + VHelper.Properties.Settings.Default.GaugeMaxValue) / 2), captionRadius);
            // Minor ticks are drawn first, then major ticks with their numbers, both on the inner
            // band radius.
            DrawGaugeTicks(center, innerBand, false);
            DrawGaugeTicks(center, innerBand, true);
            // The value text is placed below the centre by valueOffset, using the gauge font size
            // plus 3.
            DrawGaugeText(DiagnosticReporter.FormatValue(delay, VHelper.Properties.Settings.Default.NodeLabelPrecision).ToString() +
                StringTable.Lookup(114295839), GeometryHelper.OffsetPoint(center, 0.0, valueOffset), (double)(VHelper.Properties.Settings.Default.GaugeFontSize + 3),
                (Brush)Brushes.Black,
                TextAlignment.Center);
        }

        /// <summary>
        /// The pie visual is built by VisualFactory and added to the canvas as a separate child.
        /// </summary>
        public void DrawGaugeSegment(Point center, double outerRadius, double innerRadius, double startAngle, double sweepAngle, Brush fill, Pen pen, bool closed)
        {
            DrawingVisual segment = VisualFactory.CreatePieVisual(center, outerRadius, innerRadius, startAngle, sweepAngle, pen, fill, closed);
            Canvas().Children.Add(segment);
        }

        /// <summary>
        /// Wraps text in its own visual with a fixed argument set and adds it to the canvas.
        /// </summary>
        public void DrawGaugeText(string text, Point position, double fontSize, Brush brush, TextAlignment alignment)
        {
            DrawingVisual label = VisualFactory.CreateTextVisual(text, position, fontSize, brush, alignment, false, false, 1, null, 2.5);
            Canvas().Children.Add(label);
        }

        /// <summary>
        /// Draws the needle as a thin quadrilateral along the value's direction. It is 4 wide at
        /// the base (±2 perpendicular), 2 wide at the tip, and 0.65 of the radius long.
        /// </summary>
        public void DrawGaugeNeedle(Point center, double value, Brush fill, Pen pen)
        {
            int radius = VHelper.Properties.Settings.Default.GaugeSize / 2;
            Vector direction = GaugeDirection(value);
            // For example, GaugeSize 100 gives a needle 32.5 long.
            double needleLength = (double)radius * 0.65;
            Matrix matrix = Matrix.Identity;
            matrix.Rotate(90.0);
            Vector normal = matrix.Transform(direction);
            // Rotating the direction by +90° and -90° gives the two perpendicular sides; each is
            // scaled by 2 for the base.
            Vector leftOffset = normal * 2.0;
            Point leftBase = center + leftOffset;
            matrix = Matrix.Identity;
            matrix.Rotate(-90.0);
            normal = matrix.Transform(direction);
            Vector rightOffset = normal * 2.0;
            Point rightBase = center + rightOffset;
            Vector tipOffset = direction * needleLength;
            Point tip = center + tipOffset;
            // Normalising the ±2 offsets shrinks them to unit length, so the tip is half as wide
            // as the base.
            leftOffset.Normalize();
            rightOffset.Normalize();
            Point leftTip = tip + leftOffset;
            Point rightTip = tip + rightOffset;
            // Built in its own frozen visual like the corner paths, filled by the given brush; a
            // null pen means no outline.
            DrawingVisual visual = new DrawingVisual();
            DrawingContext context = visual.RenderOpen();
            StreamGeometry geometry = new StreamGeometry();
            StreamGeometryContext figure = geometry.Open();
            figure.BeginFigure(leftBase, true, true);
            figure.LineTo(leftTip, true, true);
            figure.LineTo(rightTip, true, true);
            figure.LineTo(rightBase, true, true);
            figure.Close();
            geometry.Freeze();
            context.DrawGeometry(fill, pen, geometry);
            context.Close();
            visual.Drawing.Freeze();
            Canvas().Children.Add(visual);
        }

        /// <summary>
        /// Draws ticks from GaugeMinValue up to GaugeMaxValue inclusive, stepping by the minor or
        /// major tick setting; the loop ends only if that setting is positive. Major ticks are
        /// twice as long, use another pen, and are labelled.
        /// </summary>
        public void DrawGaugeTicks(Point center, double radius, bool major)
        {
            int step = VHelper.Properties.Settings.Default.GaugeMinorTicks;
            int halfSize = VHelper.Properties.Settings.Default.GaugeSize / 2;
            double tickLength;
            int value;
            Vector direction;

            // Tick length is 5% of the half gauge size, kept between 1.5 and 4; for example,
            // GaugeSize 60 gives 1.5, GaugeSize 200 gives 4, and major ticks double these.
            tickLength = Math.Min((double)halfSize * 0.05, 4.0);
            tickLength = Math.Max(tickLength, 1.5);

            Pen pen = ConnectorEnums.BrushFactory.pao;
            // Major mode swaps in the major step, doubles the length and uses pen pcw instead of
            // pao.
            if (major)
            {
                step = VHelper.Properties.Settings.Default.GaugeMajorTicks;
                tickLength *= 2.0;
                pen = ConnectorEnums.BrushFactory.pcw;
            }
            value = VHelper.Properties.Settings.Default.GaugeMinValue;
            // For example, min 0, max 100 and step 20 give ticks at 0, 20, 40, 60, 80 and 100.
            while (value <= VHelper.Properties.Settings.Default.GaugeMaxValue)
            {
                direction = GaugeDirection((double)value);
                Vector outerOffset = direction * (radius - 0.5);
                Vector innerOffset = direction * (radius - 0.5 - tickLength);
                Point outer = center + outerOffset;
                Point inner = center + innerOffset;
                VisualFactory.AddLine(Canvas(), outer, inner, pen);
                if (major)
                {
                    // Numbers sit 6 inside the inner end of each major tick.
                    Vector labelOffset = direction * (radius - 0.5 - tickLength - 6.0);
                    Point labelPoint = center + labelOffset;
                    DrawGaugeText(value.ToString(), labelPoint, (double)VHelper.Properties.Settings.Default.GaugeFontSize, (Brush)Brushes.Black, TextAlignment.Center);
                }
                value += step;
            }
        }

        /// <summary>
        /// Places white caption text on the dial at the angle for value and at the given radius,
        /// two points larger than the gauge font.
        /// </summary>
        public void DrawGaugeCaption(string text, Point center, double value, double radius)
        {
            Vector direction = GaugeDirection(value);
            Point position = center + direction * radius;
            DrawGaugeText(text, position, (double)(VHelper.Properties.Settings.Default.GaugeFontSize + 2), (Brush)Brushes.White, TextAlignment.Center);
        }

        private sealed partial class LayoutState
        {
            /// <summary>
            /// Carries the direction labels and start time that the predicates in DrawConnection
            /// read; DrawConnection fills it before use.
            /// </summary>
            public LayoutState()
            {
            }

            public string PrimaryLabel;
            public int EvalStartTime;
            public string SecondaryLabel;
        }

        [Serializable]
        private sealed partial class DelegateCache
        {
            /// <summary>
            /// The shared instance whose members supply the cached delegates. Each static field
            /// below is filled with ?? on first use, so later calls reuse the same delegate object.
            /// </summary>
            public static readonly DelegateCache Instance = new DelegateCache();

            /// <summary>
            /// Selectors for the network-wide maxima in DrawNodeBlock; the Scaled variants below
            /// are used by DrawLayoutGrid.
            /// </summary>
            public static Func<NodeTurnData, long> MaxNodeInbound;
            public static Func<NodeTurnData, long> MaxNodeOutbound;
            public static Func<NodeTurnData, long> MaxNodeThroughput;
            public static Func<NodeTurnData, long> MaxNodeInboundScaled;
            public static Func<NodeTurnData, long> MaxNodeOutboundScaled;
            public static Func<NodeTurnData, long> MaxNodeThroughputScaled;

            /// <summary>
            /// Filter and sort-key pairs for the four record groups in DrawNodeFlows.
            /// </summary>
            public static Func<QueueCounterRecord, bool> PositiveResultFilter;
            public static Func<QueueCounterRecord, double> ResultOrderKey;
            public static Func<QueueCounterRecord, bool> PositiveOutboundFilter;
            public static Func<QueueCounterRecord, double> OutboundOrderKey;
            public static Func<QueueCounterRecord, bool> PositiveInboundFilter;
            public static Func<QueueCounterRecord, double> InboundOrderKey;
            public static Func<QueueCounterRecord, bool> PositiveThroughputFilter;
            public static Func<QueueCounterRecord, double> ThroughputOrderKey;
            /// <summary>
            /// Counts approaches in DrawMissingApproachArrows.
            /// </summary>
            public static Func<NodeEvaluation, bool> ActiveNodeFilter;
        }

        private sealed partial class BoundsHolder
        {
            /// <summary>
            /// The padded bounds of one placement attempt, read by the overlap predicate fhb that
            /// PlaceApproachResults passes to Any.
            /// </summary>
            public Rect Bounds;
        }
    }
}
