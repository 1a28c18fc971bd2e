/*
 * Keeps the combined road map, the link map and the connector map in step, so that each link or
 * connector sits under one unique ID in the combined map and in its own kind's map, and each
 * link's start and end connector lists match the connectors that name it. Every edit ends by
 * invalidating the routing and spatial caches, which the route searches rebuild through their
 * Ensure calls before use. Route searches map boundary or route points to navigation vertices and
 * run a shortest-path search over tagged link segments. They then collapse the resulting edges
 * into element ID paths with AddIfNotLast, and TryLocateOnRoute walks such paths to turn a point
 * into a route offset. For the intersection diagram, a node ID grid parsed from tab-separated text
 * drives gap measurement between neighbouring cells, and signal head positions are tested against
 * node polygons to flag signalized intersections.
 */
using QuickGraph;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Returns two points where a path stops on the given link or connector, and sets n to the
        /// index of the polyline segment involved. With centerLine the first point lies on the
        /// centre line and the second stays at (0,0). Otherwise the centre point is shifted by half
        /// the width across the containing segment, to the left for the first point and to the
        /// right for the second. The stop is endDistance on the last element, the StartDistance of
        /// the next element on this link when nextID is a connector, or the polyline end for a
        /// connector in mid-path.
        /// </summary>
        public List<Point> GetLC_Path_EndPoints(bool lastInPath, LinkModel current_lc, double endDistance, ref int n, long nextID, bool centerLine)
        {
            var basePt = new Point(0, 0);
            var leftPt = new Point(0, 0);
            if (lastInPath)
            {
                n = current_lc.GetSegmentIndexAt(endDistance, false); //搜索包含该目标长度的坐标索引
                if (centerLine)
                {
                    basePt = current_lc.GetPointAtDistance(endDistance);
                }
                else
                {
                    // The direction of segment n, from its vertex to the following one, is the
                    // direction the edge points are offset across, so n needs a following vertex.
                    var vec = Point.Subtract(current_lc.GetPointByIndex(n + 1), current_lc.GetPointByIndex(n)); //得到截断线段的偏移量

                    basePt = RoadGeometry.OffsetPointLeft(current_lc.GetPointAtDistance(endDistance), vec, current_lc.GetTotalLaneWidth() / 2f);
                    leftPt = RoadGeometry.OffsetPointRight(current_lc.GetPointAtDistance(endDistance), vec, current_lc.GetTotalLaneWidth() / 2f);

                }
            }
            else
            {
                // A link in mid-path stops where the next element begins if that element is a
                // connector, otherwise at endDistance.
                if (current_lc is LinkGeometry)
                {
                    var res = IsConnector(nextID); //判断相连的下一个link
                    if (res == true)
                    {
                        var connector = Connectors[nextID];
                        n = current_lc.GetSegmentIndexAt(connector.StartDistance(), false); //搜索包含该目标长度的坐标索引
                        if (centerLine)
                        {
                            basePt = current_lc.GetPointAtDistance(connector.StartDistance());
                        }
                        else
                        {
                            var vec = Point.Subtract(current_lc.GetPointByIndex(n + 1), current_lc.GetPointByIndex(n));  
                            //得到截断路段的偏移矢量
                            basePt = RoadGeometry.OffsetPointLeft(current_lc.GetPointAtDistance(connector.StartDistance()), vec, current_lc.GetTotalLaneWidth() / 2f);
                            leftPt = RoadGeometry.OffsetPointRight(current_lc.GetPointAtDistance(connector.StartDistance()), vec, current_lc.GetTotalLaneWidth() / 2f);
                        }
                    }
                    else
                    {
                        n = current_lc.GetSegmentIndexAt(endDistance, false); //搜索包含该目标长度的坐标索引
                        if (centerLine)
                        {
                            basePt = current_lc.GetPointAtDistance(endDistance);
                        }
                        else
                        {
                            var vec = Point.Subtract(current_lc.GetPointByIndex(n + 1), current_lc.GetPointByIndex(n));  //得到截断线段的偏移量
                            basePt = RoadGeometry.OffsetPointLeft(current_lc.GetPointAtDistance(endDistance), vec, current_lc.GetTotalLaneWidth() / 2f);
                            leftPt = RoadGeometry.OffsetPointRight(current_lc.GetPointAtDistance(endDistance), vec, current_lc.GetTotalLaneWidth() / 2f);
                        }
                       
                    }
                }
                else
                {
                    // Any element that is not a LinkGeometry is run to its end: n becomes its last
                    // polyline vertex, and the edge points are read from the outline arrays at n.
                    n = current_lc.GetPolyline().Count - 1;
                    if (centerLine)
                    {
                        basePt = current_lc.GetPointByIndex(n);
                    }
                    else
                    {
                        // With the older XML format the outline arrays are read two positions
                        // before the last polyline vertex; for example, a polyline of 6 points
                        // gives n = 5, and the outline points are read at index 3.
                        if (IsNewXMLFormat == false)
                        { 
                            n = n - 2;
                        }
                        
                        basePt = current_lc.GetInnerOutline()[n];
                        leftPt = current_lc.GetRightEdgePoints()[n];
                    }
                    
                }
            }
            return new List<Point>() { basePt, leftPt };
        }

        /// <summary>
        /// Finds the cheapest route leaving the origin node boundary and entering the destination node boundary.
        /// </summary>
        public RoutePlan FindShortestPathBetweenNodeBoundaries(long originNodeID, long destinationNodeID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, bool endNodeIsRoutingEnd = false, string vehicleClass = "")
        {
            // Builds the cached structures that the boundary lookups and path search below read;
            // road edits in this class call InvalidateRoutingAndSpatialCaches, so these may be
            // absent or stale at this point.
            EnsureSpatialIndexBuilt();
            EnsureNodeBoundaryPointsBuilt();
            EnsureNavigationGraphBuilt();

            // An unknown node ID gives an invalid route carrying a formatted message instead of
            // throwing.
            if (!Nodes.TryGetValue(originNodeID, out var originNode))
            {
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162700), originNodeID));
            }

            if (!Nodes.TryGetValue(destinationNodeID, out var destinationNode))
            {
                return RoutePlan.CreateInvalidRoute(string.Format(RuntimeGuard.Lookup(1924162794), destinationNodeID));
            }

            var failureMessage = string.Format(RuntimeGuard.Lookup(1924162623), originNodeID, destinationNodeID);
            // best starts as an invalid route carrying this message; a candidate replaces it only
            // when it is lower than best.GetDistance(), so if no boundary pair yields a route the
            // caller gets this failure.
            var best = RoutePlan.CreateInvalidRoute(failureMessage);

            // Each point group is one road crossing the node boundary, keyed by that road's ID and
            // holding its boundary points; every origin road is tried against every destination
            // road, and the lowest result wins.
            foreach (var originBoundary in originNode.GetPointGroups())
            {
                var origin = new OriginRoadContext();
                if (!TryGetRoad(originBoundary.Key, out origin.Shape))
                {
                    continue;
                }

                // A road that ends inside the origin node enters the node instead of leaving it,
                // so it cannot start the route.
                if (originNode.EndsInside(origin.Shape))
                {
                    continue;
                }

                // The cost mode carries the preferred and discouraged link types, the vehicle
                // class and the origin road, so both edge costs and allowed links depend on where
                // the route begins.
                var mode = new PathCostMode(preferredTypeIDs, discouragedTypeIDs, vehicleClass, originBoundary.Key, null);
                var edgeCost = CreateEdgeCostFunction(mode);
                if (!IsLinkAllowed(origin.Shape, mode))
                {
                    continue;
                }

                // When the origin road has no vertex in the navigation graph at these boundary
                // points, it is skipped.
                var startVertex = GetNodeBoundaryNavigationVertex(originBoundary.Key, originBoundary.Value, true);
                if (startVertex == null)
                {
                    continue;
                }

                // One single-source search is set up per origin road and then queried for each
                // destination vertex, instead of searching again for every pair.
                var pathFinder = CreateShortestPathFinder(startVertex, mode);
                foreach (var destinationBoundary in destinationNode.GetPointGroups())
                {
                    var destination = new DestinationRoadContext();
                    if (!TryGetRoad(destinationBoundary.Key, out destination.Road))
                    {
                        continue;
                    }

                    // This mirrors the origin test: a destination road that starts inside the node
                    // leaves it, so it cannot end the route.
                    if (destinationNode.StartsInside(destination.Road))
                    {
                        continue;
                    }

                    // When both boundaries lie on the same road, the route is that single road.
                    // For example, origin distances 118 and 120 give 118, and destination
                    // distances 250 and 260 give 250, so the length is 132. It counts only when
                    // the destination lies further along the road than the origin.
                    if (originBoundary.Key == destinationBoundary.Key)
                    {
                        var startDistance = originBoundary.Value.Select(origin.DistanceToPoint).Min();
                        // If the destination node ends routing, the farthest DistanceTo value is
                        // taken; otherwise the nearest DistanceToB value is taken.
                        var endDistance = endNodeIsRoutingEnd
                            ? destinationBoundary.Value.Select(destination.DistanceTo).Max()
                            : destinationBoundary.Value.Select(destination.DistanceToB).Min();
                        if (startDistance < endDistance)
                        {
                            var length = endDistance - startDistance;
                            var cost = ScaleLinkCost(origin.Shape, length, mode);
                            if (cost < best.GetDistance())
                            {
                                best = RoutePlan.CreateRoute(new List<long> { originBoundary.Key }, length, cost);
                            }
                        }
                    }
                    else
                    {
                        var endVertex = GetNodeBoundaryNavigationVertex(destinationBoundary.Key, destinationBoundary.Value, !endNodeIsRoutingEnd);
                        if (endVertex == null)
                        {
                            continue;
                        }

                        // When origin and destination resolve to the same vertex, a route of zero
                        // length and cost is recorded unless best is already at zero. A connector
                        // boundary is reported as the link that the connector starts from.
                        if (ReferenceEquals(startVertex, endVertex))
                        {
                            if (0d < best.GetDistance())
                            {
                                var linkID = ResolveConnectorLink(originBoundary.Key, true);
                                best = RoutePlan.CreateRoute(new List<long> { linkID }, 0d, 0d);
                            }
                        }
                        else if (pathFinder != null)
                        {
                            // Only a valid candidate can replace best; an unreachable end vertex
                            // makes BuildRouteFromEdges return an invalid route, which is ignored.
                            var candidate = BuildRouteFromEdges(pathFinder, endVertex, edgeCost, failureMessage);
                            if (candidate.GetIsValid() && candidate.GetDistance() < best.GetDistance())
                            {
                                best = candidate;
                            }
                        }
                    }
                }
            }

            return best;
        }

        /// <summary>
        /// Maps a connector ID to the link it starts from (fromSide true) or the link it ends on
        /// (false), through StartTick and EndTick. Any ID that is not a connector, including a link
        /// ID, is returned unchanged.
        /// </summary>
        private long ResolveConnectorLink(long elementID, bool fromSide)
        {
            if (Connectors.TryGetValue(elementID, out var connector))
            {
                return fromSide ? connector.StartTick() : connector.EndTick();
            }

            return elementID;
        }

        /// <summary>
        /// Queries the search for target and turns its edge sequence into a route. Each edge's link
        /// ID is appended unless it equals the previous entry, so edges on links 10, 10, 500, 20
        /// give the path 10, 500, 20. The distance field sums the edgeCost values and the cost
        /// field sums the segment lengths. A null finder or an unreachable target returns the
        /// invalid route with failureMessage.
        /// </summary>
        private RoutePlan BuildRouteFromEdges(TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>> pathFinder, LocationDistance target, Func<TaggedEdge<LocationDistance, LinkSegment>, double> edgeCost, string failureMessage)
        {
            var route = RoutePlan.CreateInvalidRoute(failureMessage);
            IEnumerable<TaggedEdge<LocationDistance, LinkSegment>> edges = null;
            if (pathFinder == null || !pathFinder(target, out edges))
            {
                return route;
            }

            route.SetIsValid(true);
            route.SetName(string.Empty);
            route.SetDistance(0d);
            route.SetCost(0d);
            foreach (var edge in edges)
            {
                AddIfNotLast(route.Path, edge.Tag.GetLink().ID);
                route.SetDistance(route.GetDistance() + edgeCost(edge));
                route.SetCost(route.GetCost() + edge.Tag.GetLength());
            }

            return route;
        }

        /// <summary>
        /// Measures the gap between two nodes along the path that GetPathInfoBetweenNode finds in
        /// the given direction. It returns 0 when there is no path, when the path is empty, or when
        /// the path uses any link in the excluded set (Item2). After SetNodePositionOffsets runs on
        /// the path links, each node's position is the average of its X and Y; for the next node, a
        /// non-positive Y is replaced by X. For example, current X=0, Y=20 and next X=300, Y=0 give
        /// 300 - 10 = 290, while results above 1e7 give 0.
        /// </summary>
        public double GetDistanceBetweenNodes(long currentNodeID, long nextNodeID, string direction, Dictionary<long, List<long>> linksAcrossNodeDict, long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            var currentNode = Nodes[currentNodeID];
            var nextNode = Nodes[nextNodeID];
            var pathInfo = GetPathInfoBetweenNode(currentNodeID, nextNodeID, direction, linksAcrossNodeDict, nodeIDMatrix, nodeEvalStartTime);
            if (pathInfo == null)
            {
                return 0d;
            }

            var pathLinks = pathInfo.Item1;
            if (pathLinks == null || !CollectionHelpers.HasItems(pathLinks))
            {
                return 0d;
            }

            var excludedLinks = pathInfo.Item2;
            if (excludedLinks != null && pathLinks.Intersect(excludedLinks).Any())
            {
                return 0d;
            }

            SetNodePositionOffsets(pathLinks, new List<long> { currentNodeID, nextNodeID }, nodeEvalStartTime);
            var currentPosition = (currentNode.GetX() + currentNode.GetY()) / 2d;
            var nextPosition = (nextNode.GetX() + (nextNode.GetY() > 0d ? nextNode.GetY() : nextNode.GetX())) / 2d;
            return nextPosition - currentPosition > 1e7 ? 0d : nextPosition - currentPosition;
        }

        /// <summary>
        /// Runs the same path lookup and checks as GetDistanceBetweenNodes but only answers whether
        /// a non-empty path exists that avoids every excluded link; a null excluded set counts as
        /// no exclusions.
        /// </summary>
        public bool IsNodeDirectlyConnected(long sourceNodeID, long nextNodeID, string direction, Dictionary<long, List<long>> nodeLinksThroughDict, long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            _ = Nodes[sourceNodeID];
            _ = Nodes[nextNodeID];
            var pathInfo = GetPathInfoBetweenNode(sourceNodeID, nextNodeID, direction, nodeLinksThroughDict, nodeIDMatrix, nodeEvalStartTime);
            if (pathInfo == null)
            {
                return false;
            }

            var pathLinks = pathInfo.Item1;
            if (pathLinks == null || !CollectionHelpers.HasItems(pathLinks))
            {
                return false;
            }

            var excludedLinks = pathInfo.Item2;
            if (excludedLinks == null)
            {
                return true;
            }

            return !pathLinks.Intersect(excludedLinks).Any();
        }

        /// <summary>
        /// Fills one horizontal gap for each pair of neighbouring columns and one vertical gap for
        /// each pair of neighbouring rows of the node ID grid; a grid with a single column or row
        /// gives null for that array. Each gap takes the first nonzero measurement found while
        /// scanning from the configured start row or column.
        /// </summary>
        public Tuple<double[], double[]> GetDistanceAmongNodes(long[,] nodeIDMatrix, int nodeEvalStartTime)
        {
            int rowCount = nodeIDMatrix.GetLength(0);
            int columnCount = nodeIDMatrix.GetLength(1);
            double[] horizontalGaps = null;
            double[] verticalGaps = null;
            if (columnCount > 1)
            {
                horizontalGaps = new double[columnCount - 1];
            }

            if (rowCount > 1)
            {
                verticalGaps = new double[rowCount - 1];
            }

            // The links crossing each node are computed once here and shared by every pair
            // measurement below.
            var linksAcrossNode = GetLinksAcrossNode(nodeIDMatrix, nodeEvalStartTime);
            int startRow = ProjectSettings.NodeHorizontalGapStartRow;
            int startColumn = ProjectSettings.NodeVerticalGapStartColumn;

            for (int row = startRow; row < rowCount; row++)
            {
                for (int column = 0; column < columnCount - 1; column++)
                {
                    long fromID = nodeIDMatrix[row, column];
                    long toID = nodeIDMatrix[row, column + 1];
                    // Cells holding 0, a negative ID or an unknown node are skipped, and a gap
                    // already filled on an earlier row is kept. For example, with rows [5, 7, 0]
                    // and [8, 9, 12], gap 0 comes from nodes 5 and 7 in the first row. Gap 1 comes
                    // from nodes 9 and 12 in the second row, because the first row has no node in
                    // its third cell.
                    if (fromID > 0L && toID > 0L && Nodes.ContainsKey(fromID) && Nodes.ContainsKey(toID) && horizontalGaps[column] == 0d)
                    {
                        var distance = GetDistanceBetweenNodes(fromID, toID, RuntimeGuard.Lookup(1924536664), linksAcrossNode, nodeIDMatrix, nodeEvalStartTime);
                        // A result of 0 means nothing was measured, so the reverse direction is
                        // tried from the other node; if that also gives 0, the gap stays 0 and a
                        // later row may still fill it.
                        if (distance == 0d)
                        {
                            distance = GetDistanceBetweenNodes(toID, fromID, RuntimeGuard.Lookup(1924536650), linksAcrossNode, nodeIDMatrix, nodeEvalStartTime);
                        }
                        horizontalGaps[column] = distance;
                    }
                }
            }

            // Vertical gaps follow the same rule, going down each column from the configured start
            // column and trying the reverse direction when the first measurement is 0.
            for (int column = startColumn; column < columnCount; column++)
            {
                for (int row = 0; row < rowCount - 1; row++)
                {
                    long fromID = nodeIDMatrix[row, column];
                    long toID = nodeIDMatrix[row + 1, column];
                    if (fromID > 0L && toID > 0L && Nodes.ContainsKey(fromID) && Nodes.ContainsKey(toID) && verticalGaps[row] == 0d)
                    {
                        var distance = GetDistanceBetweenNodes(fromID, toID, RuntimeGuard.Lookup(1924536643), linksAcrossNode, nodeIDMatrix, nodeEvalStartTime);
                        if (distance == 0d)
                        {
                            distance = GetDistanceBetweenNodes(toID, fromID, RuntimeGuard.Lookup(1924536657), linksAcrossNode, nodeIDMatrix, nodeEvalStartTime);
                        }
                        verticalGaps[row] = distance;
                    }
                }
            }

            return Tuple.Create(horizontalGaps, verticalGaps);
        }

        /// <summary>
        /// Marks as signalized each node whose polygon contains the lane position of at least one
        /// signal head. All flags are cleared first, so nodes without a head inside end up false.
        /// Only nodes with at least three polygon points can be tested.
        /// </summary>
        public void DetermineNodesIsSignal()
        {
            var candidates = new List<KeyValuePair<Intersection, FitMetrics>>();
            foreach (var node in Nodes.Values)
            {
                node.IsSignalIntersection = false;
                if (node.Points != null && node.Points.Count >= 3)
                {
                    // The bounds are computed once per node and used as a cheap box test before
                    // the exact polygon test.
                    candidates.Add(new KeyValuePair<Intersection, FitMetrics>(node, node.ComputeBounds()));
                }
            }

            if (candidates.Count == 0)
            {
                return;
            }

            foreach (VISSIMSignalController controller in SignalControllers.Values)
            {
                foreach (VISSIMSignalGroup group in controller.SignalGroups.Values)
                {
                    foreach (VISSIMSignalHead head in group.SignalHeads)
                    {
                        // A head on a road ID that is missing from the network is skipped.
                        var road = GetRoad(head.LinkConnectorID);
                        if (road == null)
                        {
                            continue;
                        }

                        // The head's lane number is reduced by one before it is passed as the lane
                        // index.
                        var position = road.GetLanePoint(head.Distance, head.LaneID - 1);
                        foreach (var candidate in candidates)
                        {
                            var node = candidate.Key;
                            // A node that is already flagged needs no further test for this or
                            // later heads.
                            if (node.IsSignalIntersection)
                            {
                                continue;
                            }

                            var bounds = candidate.Value;
                            // The four bound values act as a box: X must lie between GetBias and
                            // GetRootMeanSquaredError, and Y between GetMeanAbsoluteError and
                            // GetCorrelation, before the polygon test runs.
                            if (position.X < bounds.GetBias() || position.X > bounds.GetRootMeanSquaredError() || position.Y < bounds.GetMeanAbsoluteError() || position.Y > bounds.GetCorrelation())
                            {
                                continue;
                            }

                            if (RoadGeometry.IsPointInPolygon(position, node.Points))
                            {
                                node.IsSignalIntersection = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加载Global Feature NodeMatrix（Layout）text，支持 Tab 和空格分隔；
        /// </summary> 
        public long[,] ParseNodeDiagramLayoutGrid(string layoutGridText, IAnalysisCommand notifier = null)
        {
            try
            {
                // Lines are split on CR and LF with empty pieces removed, so CRLF endings and
                // blank lines leave no empty rows; lines holding only whitespace are dropped as
                // well.
                var rows = (layoutGridText ?? string.Empty)
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => x != null && x.Trim().Length > 0)
                    .ToArray();

                if (rows.Length == 0)
                {
                    ServiceLocator.ResolveOrDefault(notifier).LogError("No diagram configuration input.", null);
                    return null;
                }

                // The column count is taken from the widest row. Cells are split on tabs only, and
                // shorter rows leave their trailing cells at 0, so the lines "1\t2\t3" and
                // "4\t\t6" give [[1,2,3],[4,0,6]].
                var grid = new long[rows.Length, rows.Max(x => x.Split('\t').Length)];
                for (int r = 0; r < rows.Length; r++)
                {
                    var cells = rows[r].Split('\t');
                    for (int c = 0; c < cells.Length; c++)
                    {
                        var raw = cells[c].Trim();
                        // An empty cell becomes 0, which GetDistanceAmongNodes treats as no node.
                        // Text that is not a whole number makes Convert.ToInt64 throw, and the
                        // catch below handles it.
                        grid[r, c] = string.IsNullOrEmpty(raw) ? 0L : Convert.ToInt64(raw);
                    }
                }
                return grid;
            }
            catch (Exception ex)
            {
                // Any parse failure, including a number too large for long, is reported through
                // the notifier and yields null rather than a partial grid.
                ServiceLocator.ResolveOrDefault(notifier).LogError(ex.Message + " (Please use Excel to copy and paste the input.)", null);
                return null;
            }
        }


        /// <summary>Links dictionary, key is link ID</summary>
        public MutableEntityMap<LinkGeometry> Links => NodeIndex;

        /// <summary>Connectors dictionary, key is connector ID</summary>
        public MutableEntityMap<SegmentProfile> Connectors => LinkIndex;

        /// <summary>Link and connector dictionary, key is link/connector ID</summary>
        public MutableEntityMap<LinkModel> LinkConnectorsDict => SortedConflictIndex;

        /// <summary>
        /// Looks up a link or connector in the combined map and returns null when the ID is absent.
        /// </summary>
        public LinkModel GetRoad(long id)
        {
            return LinkConnectorsDict.TryGetValue(id, out var road) ? road : null;
        }

        public bool TryGetRoad(long id, out LinkModel road)
        {
            return LinkConnectorsDict.TryGetValue(id, out road);
        }

        /// <summary>
        /// Adds a new link or connector. IDs are unique across both kinds, so an ID already held by
        /// either kind throws, with a message naming both kinds; RegisterRoad then stores and wires
        /// the new element.
        /// </summary>
        public void AddRoad(LinkModel road)
        {
            if (road == null)
            {
                throw new ArgumentNullException(nameof(road));
            }

            if (LinkConnectorsDict.TryGetValue(road.ID, out var existingRoad))
            {
                throw new InvalidOperationException(
                    string.Format(
                        CultureInfo.InvariantCulture,
                        "{0} {1} conflicts with the existing {2}.",
                        GetRoadKindName(road),
                        road.ID,
                        GetRoadKindName(existingRoad)));
            }

            this.RegisterRoad(road);
        }
        /// <summary>
        /// Removes the element from the combined map and from its own kind's map, and returns false
        /// for an unknown ID. A removed connector is also taken off its links' start and end lists.
        /// For a removed link only the map entries go, and connectors that name it stay registered.
        /// </summary>
        public bool RemoveRoad(long id)
        {
            if (!LinkConnectorsDict.TryGetValue(id, out var existingRoad))
            {
                return false;
            }

            LinkConnectorsDict.RemoveById(id);
            if (existingRoad is SegmentProfile connector)
            {
                Connectors.RemoveById(id);
                this.DetachConnector(connector);
            }
            else
            {
                Links.RemoveById(id);
            }

            InvalidateRoutingAndSpatialCaches();
            return true;
        }

        /// <summary>
        /// Swaps the element stored under oldID while keeping the link and connector wiring
        /// consistent. A null newRoad removes the element, a different ID throws, and the same
        /// instance does nothing. A replacement of the same kind is made in place, while a change
        /// of kind, or an ID not yet present, goes through removal and RegisterRoad.
        /// </summary>
        internal void ReplaceRoad(long oldID, LinkModel newRoad)
        {
            if (newRoad == null)
            {
                RemoveRoad(oldID);
                return;
            }

            if (newRoad.ID != oldID)
            {
                throw new ArgumentException("The new road ID must match the VISSIM road key.", nameof(newRoad));
            }

            if (LinkConnectorsDict.TryGetValue(oldID, out var existingRoad))
            {
                if (ReferenceEquals(existingRoad, newRoad))
                {
                    return;
                }

                if (existingRoad is LinkGeometry && newRoad is LinkGeometry newLink)
                {
                    // The replacement link's connector lists are rebuilt from all connectors,
                    // since the new instance starts with whatever lists it was built with.
                    Links.Upsert(newLink);
                    LinkConnectorsDict.Upsert(newRoad);
                    this.RebuildLinkConnections(newLink);
                    InvalidateRoutingAndSpatialCaches();
                    return;
                }

                if (existingRoad is SegmentProfile oldConnector && newRoad is SegmentProfile newConnector)
                {
                    // Detaching must use the old instance, because its StartTick and EndTick name
                    // the links whose lists still hold this ID, and the new connector may join
                    // different links.
                    this.DetachConnector(oldConnector);
                    Connectors.Upsert(newConnector);
                    LinkConnectorsDict.Upsert(newRoad);
                    this.LinkConnectorToLinks(newConnector);
                    InvalidateRoutingAndSpatialCaches();
                    return;
                }

                RemoveRoad(oldID);
            }

            this.RegisterRoad(newRoad);
        }

        /// <summary>
        /// Stores the road in its kind's map and in the combined map, then wires it: a connector is
        /// added to its links' lists, and a link collects every connector that names it. Anything
        /// that is not a SegmentProfile is cast to LinkGeometry, so any other LinkModel type throws
        /// InvalidCastException here.
        /// </summary>
        private void RegisterRoad(LinkModel road)
        {
            if (road is SegmentProfile connector)
            {
                Connectors.AddEntry(connector);
                LinkConnectorsDict.AddEntry(road);
                this.LinkConnectorToLinks(connector);
            }
            else
            {
                var link = (LinkGeometry)road;
                Links.AddEntry(link);
                LinkConnectorsDict.AddEntry(road);
                this.RebuildLinkConnections(link);
            }

            InvalidateRoutingAndSpatialCaches();
        }

        /// <summary>
        /// Adds the connector's ID to the start list of the link named by StartTick and to the end
        /// list of the link named by EndTick. A link that is not registered yet is skipped, and
        /// RebuildAllLinkConnections can wire it later.
        /// </summary>
        private void LinkConnectorToLinks(SegmentProfile connector)
        {
            if (Links.TryGetValue(connector.StartTick(), out var fromLink))
            {
                fromLink.GetStartConnectorIds().Add(connector.ID);
            }

            if (Links.TryGetValue(connector.EndTick(), out var toLink))
            {
                toLink.GetEndConnectorIds().Add(connector.ID);
            }
        }

        /// <summary>
        /// Reverses LinkConnectorToLinks by removing the ID from the same two lists, and skips
        /// links that are not registered.
        /// </summary>
        private void DetachConnector(SegmentProfile connector)
        {
            if (Links.TryGetValue(connector.StartTick(), out var fromLink))
            {
                fromLink.GetStartConnectorIds().Remove(connector.ID);
            }

            if (Links.TryGetValue(connector.EndTick(), out var toLink))
            {
                toLink.GetEndConnectorIds().Remove(connector.ID);
            }
        }

        /// <summary>
        /// Recomputes one link's lists from scratch by scanning every connector, so stale IDs are
        /// dropped. A connector whose StartTick and EndTick both name this link lands in both
        /// lists.
        /// </summary>
        private void RebuildLinkConnections(LinkGeometry link)
        {
            link.GetEndConnectorIds().Clear();
            link.GetStartConnectorIds().Clear();

            if (Connectors.Count == 0)
            {
                return;
            }

            foreach (var connector in Connectors.Values)
            {
                if (connector.StartTick() == link.ID)
                {
                    link.GetStartConnectorIds().Add(connector.ID);
                }

                if (connector.EndTick() == link.ID)
                {
                    link.GetEndConnectorIds().Add(connector.ID);
                }
            }
        }

        private static string GetRoadKindName(LinkModel road)
        {
            return road is SegmentProfile ? "Connector" : "Link";
        }

        /// <summary>Reconstruct the road topology and all retained decision paths.</summary>
        public void RefreshRoadTopology()
        {
            // Connector lists are rebuilt first so the decision refresh below runs on current
            // wiring; the caches are invalidated last, after all changes are made.
            this.RebuildAllLinkConnections();

            foreach (var decision in StaticRoutingDecisions.Values)
            {
                RefreshPartialDecisionIDs(decision);
            }

            InvalidateRoutingAndSpatialCaches();
        }

        /// <summary>
        /// Clears every link's lists and rewires them from all connectors, which restores the
        /// wiring after bulk edits; unlike the single-element edits, it does not invalidate the
        /// caches itself.
        /// </summary>
        internal void RebuildAllLinkConnections()
        {
            foreach (var link in Links.Values)
            {
                link.GetEndConnectorIds().Clear();
                link.GetStartConnectorIds().Clear();
            }

            foreach (var connector in Connectors.Values)
            {
                this.LinkConnectorToLinks(connector);
            }
        }

        /// <summary>
        /// Puts every connector, then every link, that the combined map lacks into it, so a reader
        /// that filled Links and Connectors directly ends with all of them in LinkConnectorsDict.
        /// </summary>
        public void CombineLinkConnectors()
        {
            foreach (var connector in Connectors.Values)
            {
                if (!LinkConnectorsDict.ContainsKey(connector.ID))
                {
                    LinkConnectorsDict.AddEntry(connector);
                }
            }

            foreach (var link in Links.Values)
            {
                if (!LinkConnectorsDict.ContainsKey(link.ID))
                {
                    LinkConnectorsDict.AddEntry(link);
                }
            }

            InvalidateRoutingAndSpatialCaches();
        }

        /// <summary>
        /// Gives each connector the display type and behaviour type of the link it starts from
        /// wherever its own value is 0. Nonzero values are kept, and a connector whose start link
        /// is missing is left unchanged.
        /// </summary>
        internal void InheritLinkTypeIDs()
        {
            foreach (var connector in Connectors.Values)
            {
                if (!Links.TryGetValue(connector.StartTick(), out var fromLink))
                {
                    continue;
                }

                if (connector.DisplayTypeID == 0)
                {
                    connector.DisplayTypeID = fromLink.DisplayTypeID;
                }

                if (connector.LinkBehaviorTypeID == 0)
                {
                    connector.LinkBehaviorTypeID = fromLink.LinkBehaviorTypeID;
                }
            }
        }

        /// <summary>
        /// Builds the ordered route elements between the origin link and the
        /// destination element, both endpoints excluded.
        /// </summary>
        public RoutePlan FindStaticRouteComponents(
            long originLinkID,
            double originDistance,
            IList<SegmentPoint> waypoints,
            long destinationElementID,
            double destinationDistance,
            string vehicleClass)
        {
            // Only a link may start the route; any other origin returns an invalid route with the
            // ID in the message.
            if (!IsLink(originLinkID))
            {
                return RoutePlan.CreateInvalidRoute("The first decision route element must be a link: " + originLinkID);
            }

            // The whole route is built as one section, and the origin link is also passed as the
            // route start link for the cost policy.
            var routeOutcome = this.FindStaticRouteSection(
                new SegmentPoint(originLinkID, originDistance),
                waypoints,
                new SegmentPoint(destinationElementID, destinationDistance),
                vehicleClass,
                originLinkID);

            if (!routeOutcome.GetIsValid())
            {
                return routeOutcome;
            }

            // The section path always begins with the origin ID and ends with the destination ID,
            // so stripping both leaves only the elements between them; for example, [10, 10001,
            // 20, 10002, 30] becomes [10001, 20, 10002]. When origin and destination are the same
            // link the path is just [10], and removing the last entry leaves nothing for the
            // second check.
            var aggregatePath = routeOutcome.Path;
            if (aggregatePath.Count > 0 && aggregatePath[aggregatePath.Count - 1] == destinationElementID)
            {
                aggregatePath.RemoveAt(aggregatePath.Count - 1);
            }

            if (aggregatePath.Count > 0 && aggregatePath[0] == originLinkID)
            {
                aggregatePath.RemoveAt(0);
            }

            return RoutePlan.CreateRoute(aggregatePath, routeOutcome.GetCost(), routeOutcome.GetDistance());
        }

        /// <summary>
        /// Builds one route section between two points, passing through the
        /// given waypoints in order.
        /// </summary>
        public RoutePlan FindStaticRouteSection(SegmentPoint sectionStart, IList<SegmentPoint> waypoints, SegmentPoint sectionEnd, string vehicleClass, long routeStartLinkID)
        {
            // The start, the end and every waypoint must exist in the combined map; the first
            // missing one stops the build with an invalid route that names it.
            if (sectionStart == null || !LinkConnectorsDict.ContainsKey(sectionStart.GetSegmentId()))
            {
                return RoutePlan.CreateInvalidRoute("The section start point does not exist in this network: " + sectionStart?.GetSegmentId());
            }

            if (sectionEnd == null || !LinkConnectorsDict.ContainsKey(sectionEnd.GetSegmentId()))
            {
                return RoutePlan.CreateInvalidRoute("The section end point does not exist in this network: " + sectionEnd?.GetSegmentId());
            }

            EnsureNavigationGraphBuilt();
            // The ordered points form consecutive legs: start to the first waypoint, waypoint to
            // waypoint, then the last waypoint to the end.
            var points = new List<SegmentPoint> { sectionStart };
            if (waypoints != null)
            {
                foreach (var waypoint in waypoints)
                {
                    if (waypoint == null || !LinkConnectorsDict.ContainsKey(waypoint.GetSegmentId()))
                    {
                        return RoutePlan.CreateInvalidRoute("A section waypoint does not exist in this network: " + waypoint?.GetSegmentId());
                    }

                    points.Add(waypoint);
                }
            }
            points.Add(sectionEnd);

            // The path starts with the start element, and each leg appends through AddIfNotLast,
            // so an element shared by two legs appears only once.
            var path = new List<long> { sectionStart.GetSegmentId() };
            var lengthMeters = 0d;
            var routeDistanceMeters = 0d;

            for (var i = 0; i < points.Count - 1; i++)
            {
                var startPoint = points[i];
                var endPoint = points[i + 1];
                // A leg that stays on one link and moves forward needs no search; for example,
                // link 10 at 50 to link 10 at 200 adds 150 to both totals. A backward leg on the
                // same link, or a leg on one connector, goes through the graph search instead.
                if (startPoint.GetSegmentId() == endPoint.GetSegmentId() && IsLink(startPoint.GetSegmentId()) && endPoint.Distance >= startPoint.Distance)
                {
                    lengthMeters += endPoint.Distance - startPoint.Distance;
                    routeDistanceMeters += endPoint.Distance - startPoint.Distance;
                    AddIfNotLast(path, endPoint.GetSegmentId());
                    continue;
                }

                // If either point has no navigation vertex, the whole section fails with a no-path
                // message.
                var startVertex = this.FindOutgoingPosition(startPoint);
                var endVertex = this.FindIncomingPosition(endPoint);
                if (startVertex == null || endVertex == null)
                {
                    return RoutePlan.CreateInvalidRoute("No VISSIM navigation path exists between " + startPoint.GetSegmentId() + " and " + endPoint.GetSegmentId() + ".");
                }

                // When both points map to the same vertex, the leg adds no length and no elements
                // beyond the end element.
                if (!ReferenceEquals(startVertex, endVertex))
                {
                    // Each leg searches with no preferred or discouraged types, using only the
                    // vehicle class and the route start link.
                    var policy = new PathCostMode(null, null, vehicleClass, routeStartLinkID, null);
                    var draftSegment = this.BuildRouteFromEdges(this.CreateShortestPathFinder(startVertex, policy), endVertex, this.CreateEdgeCostFunction(policy), "No VISSIM navigation path exists between " + startPoint.GetSegmentId() + " and " + endPoint.GetSegmentId() + ".");
                    if (!draftSegment.GetIsValid())
                    {
                        return draftSegment;
                    }

                    foreach (var elementID in draftSegment.Path)
                    {
                        AddIfNotLast(path, elementID);
                    }

                    // A route from BuildRouteFromEdges keeps its summed segment lengths in the
                    // cost field and its summed edge costs in the distance field, so each is added
                    // to the matching total here.
                    lengthMeters += draftSegment.GetCost();
                    routeDistanceMeters += draftSegment.GetDistance();
                }

                AddIfNotLast(path, endPoint.GetSegmentId());
            }

            return RoutePlan.CreateRoute(path, lengthMeters, routeDistanceMeters);
        }

        /// <summary>
        /// Locates a point on a static route and returns the index of its
        /// element and its offset from the start of the route.
        /// </summary>
        public bool TryLocateOnRoute(long startLinkID, double startDistance, IList<long> components, long endElementID, double endDistance, SegmentPoint point, out int index, out double offset)
        {
            // The outputs are set first, so every false return leaves index at -1 and offset at 0.
            index = -1;
            offset = 0d;
            if (point == null)
            {
                return false;
            }

            // The walk keeps current as the route offset where each element begins. fromDistance
            // is the position where travel enters a link: startDistance on the first link, the
            // connector's EndDistance after a connector, and 0 otherwise.
            var sequence = GetStaticRouteSequence(startLinkID, components, endElementID);
            var current = 0d;
            var fromDistance = startDistance;
            for (var i = 0; i < sequence.Count; i++)
            {
                var isLastElement = i == sequence.Count - 1;
                // A connector is covered whole, from 0 to its length, or to endDistance when it is
                // the last element; the point matches when it lies within 1e-6 of that far end or
                // before it.
                if (Connectors.TryGetValue(sequence[i], out var connector))
                {
                    var toDistance = isLastElement ? endDistance : connector.Length;
                    if (sequence[i] == point.GetSegmentId() && point.Distance <= toDistance + 1E-6)
                    {
                        index = i;
                        offset = current + Math.Max(0d, point.Distance);
                        return true;
                    }

                    current += toDistance;
                    fromDistance = connector.EndDistance();
                    continue;
                }

                // An ID found in neither map is skipped without adding to the offset.
                if (!Links.TryGetValue(sequence[i], out var link))
                {
                    continue;
                }

                // A link is covered from fromDistance to its length, to endDistance when it is
                // last, or to the start of the next connector when that connector leaves this
                // link. Example: start on link 10 at 40, and connector 100 leaves at 140 with
                // length 25, joining link 20 at 5. A point on link 20 at 30 then gets offset 100 +
                // 25 + 25 = 150.
                var toVisissimDistance = link.Length;
                if (isLastElement)
                {
                    toVisissimDistance = endDistance;
                }
                else if (Connectors.TryGetValue(sequence[i + 1], out var nextConnector) && nextConnector.StartTick() == link.ID)
                {
                    toVisissimDistance = nextConnector.StartDistance();
                }

                if (sequence[i] == point.GetSegmentId() && point.Distance >= fromDistance - 1E-6 && point.Distance <= toVisissimDistance + 1E-6)
                {
                    index = i;
                    offset = current + Math.Max(0d, point.Distance - fromDistance);
                    return true;
                }

                // Math.Max keeps a backward span from lowering the offset. The next link is
                // entered at 0 unless a connector in between sets fromDistance.
                current += Math.Max(0d, toVisissimDistance - fromDistance);
                fromDistance = 0d;
            }

            return false;
        }

        /// <summary>Returns the traversal order of a static route, endpoints included.</summary>
        public static List<long> GetStaticRouteSequence(long startLinkID, IList<long> components, long endElementID)
        {
            // The start link, the components and the end element are joined with AddIfNotLast, so
            // components that repeat an endpoint do not duplicate it; for example, start 10,
            // components [10, 100, 20] and end 20 give [10, 100, 20].
            var result = new List<long> { startLinkID };
            if (components != null)
            {
                foreach (var elementID in components)
                {
                    AddIfNotLast(result, elementID);
                }
            }
            AddIfNotLast(result, endElementID);
            return result;
        }

        /// <summary>
        /// Appends only when the ID differs from the current last entry; only neighbours are
        /// compared, so an ID can still appear twice when other elements lie between, as on a loop.
        /// </summary>
        private static void AddIfNotLast(List<long> path, long elementID)
        {
            if (path.Count == 0 || path[path.Count - 1] != elementID)
            {
                path.Add(elementID);
            }
        }

        /// <summary>
        /// The origin road of a node-to-node route and the distance of a boundary point along it.
        /// </summary>
        private sealed class OriginRoadContext
        {
            public LinkModel Shape;

            internal double DistanceToPoint(Point point)
            {
                return Shape.GetDistanceToPoint(point);
            }
        }

        /// <summary>
        /// The destination road of a node-to-node route and the distance of a boundary point along
        /// it (DistanceTo where the node ends routing, DistanceToB elsewhere).
        /// </summary>
        private sealed class DestinationRoadContext
        {
            public LinkModel Road;

            internal double DistanceTo(Point point)
            {
                return Road.GetDistanceToPoint(point);
            }

            internal double DistanceToB(Point point)
            {
                return Road.GetDistanceToPoint(point);
            }
        }
    }
}
