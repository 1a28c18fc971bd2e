/*
 * Keeps a network's geometry, cross-references and routing graph consistent after edits.
 * Normalization gathers the flagged links, connectors, nodes, sections and obstacles, may rebuild
 * the reference frame around the moved points, transforms their coordinates and clears their
 * flags, then rebuilds topology. Reference lookup collects getter/setter pairs for every object
 * that stores a position on a given link or connector. The navigation graph is built lazily from
 * link sections and connector crossing vertices, and is cached until the internal-connector
 * setting changes. A bidirectional view wraps it so the upstream collector can walk in-edges,
 * while Dijkstra search runs on the forward graph.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Predicates;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// Returns true only when the reference frame was rebuilt around the edited geometry.
        /// Returns false early when nothing is flagged, leaving all coordinates untouched. Each
        /// object's marker is cleared once its points have been transformed, so a second call
        /// without new edits does nothing.
        /// </summary>
        internal bool NormalizeNetworkCoordinates(bool force)
        {
            var normalization = new NormalizationContext();

            // Links and connectors are handled together as RoadElement, so one pass covers both
            // the selection and the transform.
            var allElements = Links.Values.Cast<RoadElement>().Concat(Connectors.Values).ToList();
            // 维有几何发生了变化的要素
            var elementsWithModifiedGeometry = allElements.Where(element => element.IsFlagged()).ToList();

            // Nodes, sections and obstacles each use their own marker as the sign of changed
            // geometry: selection, visibility and the flag respectively.
            var nodesWithModifiedGeometry = Nodes.Values.Where(node => node.GetIsSelected()).ToList();
            var sectionsWithModifiedGeometry = Sections.Values.Where(section => section.IsVisible()).ToList();
            var obstaclesWithModifiedGeometry = Obstacles.Values.Where(obstacle => obstacle.GetFlag()).ToList();

            if (!elementsWithModifiedGeometry.Any() && !nodesWithModifiedGeometry.Any()
                                                        && !sectionsWithModifiedGeometry.Any()
                                                        && !obstaclesWithModifiedGeometry.Any())
                return false;

            // Read before the frame may be replaced, so the new box is measured relative to the
            // original reference point.
            System.Windows.Point ptOrigin = OriginalVISSIMRefPointNet;

            // The frame is rebuilt in two cases. One is when the current bounds are not finite.
            // The other is a forced call where every object of every kind is flagged and there is
            // no background image.
            bool removeBitmap = !RoadGeometry.IsBoundsFinite(Bounds)
                                || (force && elementsWithModifiedGeometry.Count == allElements.Count
                                          && nodesWithModifiedGeometry.Count == Nodes.Count
                                          && sectionsWithModifiedGeometry.Count == Sections.Count
                                          && obstaclesWithModifiedGeometry.Count == Obstacles.Count
                                          && BackgroundImages.Count == 0);

            if (removeBitmap)
            {
                var pointOfElementsWithModifiedGeometry = elementsWithModifiedGeometry.SelectMany(e => e.GetPoints3D()).ToList();
                // Used only when no link or connector point changed; the box is then a square from
                // -500 to 500 on both axes around the origin.
                double distance = 500;

                var frame = Frame;
                BoundingBox2 box;
                // With changed points, the box spans their X and Y extremes as offsets from the
                // reference point: bias and root-mean-squared error take the minimum and maximum
                // X, mean absolute error and correlation the minimum and maximum Y. For example, X
                // values from 1200 to 1800 with origin X 1000 give 200 and 800.
                if (pointOfElementsWithModifiedGeometry.Count != 0)
                {
                    box = new BoundingBox2();
                    box.SetBias(pointOfElementsWithModifiedGeometry.Min(p => p.X) - ptOrigin.X);
                    box.SetRootMeanSquaredError(pointOfElementsWithModifiedGeometry.Max(p => p.X) - ptOrigin.X);
                    box.SetMeanAbsoluteError(pointOfElementsWithModifiedGeometry.Min(p => p.GetY()) - ptOrigin.Y);
                    box.SetCorrelation(pointOfElementsWithModifiedGeometry.Max(p => p.GetY()) - ptOrigin.Y);
                }
                else
                {
                    box = new BoundingBox2();
                    box.SetBias(-distance);
                    box.SetRootMeanSquaredError(distance);
                    box.SetMeanAbsoluteError(-distance);
                    box.SetCorrelation(distance);
                }
                SetReferenceFrame(frame.WithBox(box));
            }

            // 更新路线几何
            normalization.Network = Frame;
            normalization.PointTransform = normalization.TransformPoint;

            foreach (var parentWithGeo in elementsWithModifiedGeometry)
            {
                // 链路／连接器的几何
                for (int i = 0; i < parentWithGeo.GetPoints3D().Count; i++)
                {
                    // Each point is read, given the transformed X and Y, and stored back at the
                    // same index; only X and Y are changed.
                    var p = parentWithGeo.GetPoints3D()[i];
                    var res = normalization.PointTransform(new System.Windows.Point(p.X, p.GetY()));
                    p.X = res.X;
                    p.SetY(res.Y);
                    parentWithGeo.GetPoints3D()[i] = p;
                }
                // Clearing the flag after the transform keeps a later call from moving the same
                // element twice.
                parentWithGeo.SetFlagged(false);
            }

            // 结点／路段／障碍物的几何
            Action<List<System.Windows.Point>> transferPoints = normalization.TransformPoint;

            // Node, section and obstacle point lists are transformed through the list overload,
            // and each kind's own marker is cleared afterwards.
            foreach (var node in nodesWithModifiedGeometry)
            {
                transferPoints(node.Points);
                node.SetIsSelected(false);
            }

            foreach (var section in sectionsWithModifiedGeometry)
            {
                transferPoints(section.Points);
                section.SetVisible(false);
            }

            foreach (var obstacle in obstaclesWithModifiedGeometry)
            {
                transferPoints(obstacle.Points);
                obstacle.SetFlag(false);
            }

            // Topology is refreshed once, after all coordinates have moved, and only then is each
            // moved link or connector rebuilt.
            RefreshRoadTopology();
            foreach (var e in elementsWithModifiedGeometry)
            {
                RebuildRoadGeometry(e);
            }

            return removeBitmap;
        }

        /// <summary>
        /// Gathers every stored position that lies on the given ID as an ElementReference: the
        /// owning object plus a getter/setter pair for its distance, so a caller can read and
        /// rewrite those distances. A fresh holder is created per item, so each delegate pair stays
        /// bound to its own item.
        /// </summary>
        internal List<ElementReference> GetElementReferences(long elementId)
        {
            var query = new ElementQueryContext();
            query.EndLinkId = elementId;
            var references = new List<ElementReference>();

            foreach (var connector in Connectors.Values)
            {
                var connectorContext = new ConnectorReferenceContext();
                connectorContext.Item = connector;
                // Start and end are tested separately, so a connector that starts and ends on the
                // same ID yields two references, one per end.
                if (connectorContext.Item.StartTick() == query.EndLinkId)
                {
                    references.Add(new ElementReference(connectorContext.Item, new Func<double>(connectorContext.Start), new Action<double>(connectorContext.Start), null, null));
                }
                if (connectorContext.Item.EndTick() == query.EndLinkId)
                {
                    references.Add(new ElementReference(connectorContext.Item, new Func<double>(connectorContext.End), new Action<double>(connectorContext.End), null, null));
                }
            }

            // Static, partial and parking routing decisions are searched alike. The decision's own
            // start link, and each route's start link and end link, can each add a reference.
            foreach (var decision in StaticRoutingDecisions.Values.Concat(PartialRoutingDecisions.Values).Concat(ParkingRoutingDecisions.Values))
            {
                var decisionContext = new RoutingDecisionReferenceContext();
                decisionContext.segment = decision;
                if (decisionContext.segment.StartLinkID == query.EndLinkId)
                {
                    references.Add(new ElementReference(decisionContext.segment, new Func<double>(decisionContext.GetStartDistance), new Action<double>(decisionContext.SetStartDistance), null, null));
                }
                foreach (var route in decisionContext.segment.Routes.Values)
                {
                    var routeRange = new RouteRangeHolder();
                    routeRange.route = route;
                    if (routeRange.route.StartLinkID == query.EndLinkId)
                    {
                        references.Add(new ElementReference(routeRange.route, new Func<double>(routeRange.GetSectionStart), new Action<double>(routeRange.SetSectionStart), null, null));
                    }
                    if (routeRange.route.EndLinkID == query.EndLinkId)
                    {
                        references.Add(new ElementReference(routeRange.route, new Func<double>(routeRange.GetSectionEnd), new Action<double>(routeRange.SetSectionEnd), null, null));
                    }
                }
            }

            // Route end markers come from the road itself, so they are added only when the ID
            // resolves to an existing road; every marker found there is included without a further
            // ID test.
            if (TryGetRoad(query.EndLinkId, out RoadElement road))
            {
                foreach (var endMarker in road.GetRouteEndMarkers())
                {
                    var markerHolder = new EndMarkerDistanceHolder();
                    markerHolder.marker = endMarker;
                    references.Add(new ElementReference(markerHolder.marker, new Func<double>(markerHolder.GetMarkerDistance), new Action<double>(markerHolder.SetMarkerDistance), null, null));
                }
            }

            // Bus lines are selected by the query's IsEndLink test, and each contributes one
            // reference through its end-distance accessors.
            foreach (var busLine in BusLineDictionary.Values.Where(query.IsEndLink))
            {
                var busLineContext = new BusLineReferenceContext();
                busLineContext.Link = busLine;
                references.Add(new ElementReference(busLineContext.Link, new Func<double>(busLineContext.EndDistance), new Action<double>(busLineContext.EndDistance), null, null));
            }

            // Each signal-control rule lists its items in this network and their bindings. Only
            // bindings on this ID that have a value getter become references. Each such reference
            // is labelled with the binding name, or the rule name when that is null, and carries
            // the item number, the rule and the binding's ID setter.
            foreach (RuleBase rule in ConflictMarkerRules.SignalControls)
            {
                foreach (var item in rule.GetItems(this))
                {
                    foreach (var binding in rule.GetLinks(item))
                    {
                        if (binding.id == query.EndLinkId && binding.valueGetter != null)
                        {
                            var reference = new ElementReference(binding.state, binding.valueGetter, binding.valueSetter, binding.targetGetter, binding.targetSetter)
                            {
                                Kind = binding.name ?? rule.Name,
                                ID = item.Number
                            };
                            reference.SetAttachment(rule);
                            reference.SetIdSetter(binding.idSetter);
                            references.Add(reference);
                        }
                    }
                }
            }
            return references;
        }

        /// <summary>
        /// RoadGraphView holds the bidirectional view; null means it must be rebuilt from the
        /// current forward graph.
        /// </summary>
        private IBidirectionalIncidenceGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> GetReverseNavigationGraph()
        {
            return RoadGraphView;
        }

        private void SetReverseNavigationGraph(IBidirectionalIncidenceGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph)
        {
            RoadGraphView = graph;
        }

        /// <summary>
        /// 建立结点与路段／连接器相交处的边界点（只建立一次）
        /// </summary>
        public void EnsureNodeBoundaryPointsBuilt()
        {
            // nodeBoundaryGroupsBuilt records that the groups have been built. It is set only after the loop, so the
            // full pass runs once and later calls return immediately.
            if (nodeBoundaryGroupsBuilt)
                return;
            // The spatial index must exist before the R-tree search below.
            EnsureSpatialIndexBuilt();

            foreach (var node in Nodes.Values)
            {
                // Groups are cleared first, so a node with fewer than three points ends with no
                // boundary points rather than stale ones.
                node.GetPointGroups().Clear();
                if (node.Points.Count < 3)
                    continue;

                // The node's bounds become an envelope in min X, min Y, max X, max Y order. The
                // R-tree returns only roads whose envelopes overlap it, and ClipPoints computes
                // the actual boundary points for each of them.
                var envelope = new RBush.Envelope(node.ComputeBounds().GetBias(), node.ComputeBounds().GetMeanAbsoluteError(),
                    node.ComputeBounds().GetRootMeanSquaredError(), node.ComputeBounds().GetCorrelation());
                var intersectionCandidates = RTree.Search(envelope);
                foreach (var road in intersectionCandidates)
                {
                    var boundaryPoints = node.ClipPoints(road);
                    if (boundaryPoints.Count > 0)
                    {
                        // Points are grouped by road ID; a road returned more than once appends to
                        // its existing list instead of failing on a duplicate key.
                        if (!node.GetPointGroups().ContainsKey(road.ID))
                            node.GetPointGroups().Add(road.ID, boundaryPoints);
                        else
                            node.GetPointGroups()[road.ID].AddRange(boundaryPoints);
                    }
                }
            }
            nodeBoundaryGroupsBuilt = true;
        }

        /// <summary>
        /// 找出最接近路段／连接器边界的封装点
        /// </summary>
        public LocationDistance GetNodeBoundaryNavigationVertex(long pathElementID, List<System.Windows.Point> points, bool useUpstreamBoundary = true)
        {
            // For a connector, the candidates are its crossing vertices in ConflictsByNodeId, and
            // null is returned when there are none. The upstream case targets the smallest point
            // distance along the connector, the downstream case the largest alternate distance.
            // The vertex whose distance differs least from that target is returned.
            if (IsConnector(pathElementID))
            {
                var distanceCalculator = new ConnectorDistanceCalculator();
                distanceCalculator.Connector = Connectors[pathElementID];
                if (!ConflictsByNodeId.TryGetValue(pathElementID, out var boundaryVertices) || boundaryVertices.Count == 0)
                    return null;

                distanceCalculator.targetDistance = useUpstreamBoundary
                    ? points.Select(distanceCalculator.GetPointDistance).Min()
                    : points.Select(distanceCalculator.GetPointDistanceAlt).Max();
                return boundaryVertices.OrderBy(distanceCalculator.GetDistanceDifference).First().GetLinkNode();
            }
            else if (IsLink(pathElementID))
            {
                // For a link, the same min/max rule picks a distance, and the link's section
                // lookup resolves it to a vertex, with the boundary flag passed on.
                var distanceFilter = new DistanceFilter();
                distanceFilter.Estimator = Links[pathElementID];
                double targetDistance = 0;
                if (useUpstreamBoundary)
                {
                    targetDistance = points.Select(distanceFilter.DistanceToPoint).Min();
                }
                else
                {
                    targetDistance = points.Select(distanceFilter.DistanceToPointB).Max();
                }
                return distanceFilter.Estimator.GetSectionAt(targetDistance, useUpstreamBoundary);
            }
            // IDs that are neither connectors nor links give null.
            return null;
        }

        internal IEnumerable<TaggedEdge<LocationDistance, LinkSegment>> GetNavigationEdges()
        {
            // Building first means callers always receive edges for the current setting.
            EnsureNavigationGraphBuilt();
            return navigationGraph.Edges;
        }

        public void EnsureNavigationGraphBuilt()
        {
            // IsGraphDirty stores the internal-connector setting the cached graph was built with.
            // The graph is rebuilt when none exists or when the setting differs; for example,
            // switching it from false to true forces one rebuild, and later calls reuse that
            // graph.
            bool useInternalConnectorsNow = VHelper.Properties.Settings.Default.BuildPathAllowInternalConnectors;
            if (navigationGraph is not null && IsGraphDirty == useInternalConnectorsNow)
                return;

            // Dropping the reverse view here makes EnsureReverseNavigationGraphBuilt wrap the new
            // forward graph on its next use.
            navigationGraph = null;
            SetReverseNavigationGraph(null);
            IsGraphDirty = useInternalConnectorsNow;
            EnsureNavigationVertices();
            // The constructor argument allows parallel edges, so two edges between the same pair
            // of vertices are both kept.
            navigationGraph = new AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(true);
            // 先根据当前集合建立导航节点
            foreach (var link in Links)
            {
                var indexNew = 0;
                foreach (var navVertex in link.Value.GetSections())
                {
                    navigationGraph.AddVertex(navVertex.Value);
                    // Consecutive sections of a link are joined in order, and weight and length
                    // both equal the distance gap. For example, sections at 0, 40 and 100 give
                    // edges 0→40 and 40→100 with lengths 40 and 60, each tagged with its start and
                    // end distances.
                    if (indexNew > 0)
                    {
                        navigationGraph.AddEdge(new TaggedEdge<LocationDistance, LinkSegment>(link.Value.GetSections().Values[indexNew-1], 
                            navVertex.Value, new LinkSegment(link.Value, navVertex.Value.Distance - link.Value.GetSections().Values[indexNew-1].Distance, navVertex.Value.Distance - link.Value.GetSections().Values[indexNew-1].Distance, link.Value.GetSections().Values[indexNew-1].Distance, navVertex.Value.Distance)));
                    }
                    indexNew++;
                }
            }

            foreach (var connector in Connectors)
            {
                // A connector needs at least two crossing vertices to contribute anything; with
                // fewer it adds neither vertices nor edges.
                if (!ConflictsByNodeId.TryGetValue(connector.Key, out var innerVertices) || innerVertices.Count < 2)
                    continue;

                foreach (var inner in innerVertices)
                    navigationGraph.AddVertex(inner.GetLinkNode());

                for (var ci = 1; ci < innerVertices.Count; ci++)
                {
                    var prev = innerVertices[ci - 1];
                    var cur = innerVertices[ci];

                    // The length is clamped at zero when distances are out of order, and the
                    // weight comes from ComputeConnectorCost instead of the raw length.
                    double edgeLen = Math.Max(0, cur.Distance - prev.Distance);
                    double weight = ComputeConnectorCost(connector.Value, edgeLen);
                    navigationGraph.AddEdge(new TaggedEdge<LocationDistance, LinkSegment>(
                        prev.GetLinkNode(),
                        cur.GetLinkNode(),
                        new LinkSegment(connector.Value, weight, edgeLen, prev.Distance, cur.Distance)));
                }
            }
        }

        private void EnsureReverseNavigationGraphBuilt()
        {
            EnsureNavigationGraphBuilt();
            if (GetReverseNavigationGraph() is not null)
                return;
            // The adapter supplies InEdges over the forward graph, which BuildReachableSegments
            // uses to step upstream.
            SetReverseNavigationGraph(new BidirectionAdapterGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(navigationGraph));
        }

        /// <summary>
        /// 从要素（链路／连接器）上的指定位置沿导航图向上游收集给定长度内的路段片段
        /// </summary>
        internal PathPlan BuildReachableSegments(RoadElement startRoadObj, double startDistance, double laneChangeLength, bool isUpstream)
        {
            // Each branch that stops adds one PathStep whose kind records why it stopped: the
            // length was covered, no in-edge remained, an edge repeated, or a search limit was
            // hit.
            var edgeTagFilter = new EdgeTagFilter();
            edgeTagFilter.IncludeAll = isUpstream;
            edgeTagFilter.Network = this;
            var finalRes = new PathPlan();

            if (null == startRoadObj)
            {
                return finalRes;
            }

            if (laneChangeLength <= 1E-06)
            {
                return finalRes;
            }
            EnsureReverseNavigationGraphBuilt();
            // The start distance is clamped into the element's length; for example, -5 becomes 0.
            startDistance = Math.Max(0, Math.Min(startDistance, startRoadObj.Length));
            // Without a boundary vertex to start from, the plan stays empty.
            if (false == TryFindNearestBoundaryVertex(startRoadObj, startDistance, out var vertex, out var startRoadEndDistance))
            {
                return finalRes;
            }
            List<Segment> vec = new();
            // The stretch between that vertex and the start is covered first. With the start at
            // 120 and the vertex at 100, up to 20 is taken, giving a segment from 100 to 120 with
            // clip range 0 to 20, measured from the start.
            var distInCurrentRoad = Math.Max(0, startDistance - startRoadEndDistance);
            var distToAdd = Math.Min(laneChangeLength, distInCurrentRoad);
            if (distToAdd > 1E-06)
            {
                // 第一个局部需要先处理接入的这一节
                var firstSegment = new Segment();
                firstSegment.SetItem(startRoadObj);
                firstSegment.SetStart(startDistance - distToAdd);
                firstSegment.SetEnd(startDistance);
                firstSegment.SetClipStart(0);
                firstSegment.SetClipEnd(distToAdd);
                vec.Add(firstSegment);
            }
            // When the current element alone covers the length, the plan is a single Complete
            // step.
            if (laneChangeLength <= distInCurrentRoad + 1E-06)
            {
                // 不需要向上游扩展，此路段就满足要求了
                var onlyStep = new PathStep();
                onlyStep.SetItems(vec);
                onlyStep.SetMode(PathStepKind.Complete);
                finalRes.GetEntries().Add(onlyStep);
                return finalRes;
            }

            // Each state carries the vertex reached, its own segment list and the set of edge keys
            // used so far. Cost2 is the length still to cover, Heuristic2 the length already
            // covered, and Rank2 the number of edges taken. Continuing the example with a length
            // of 50, the start state needs 30 more from an offset of 20.
            Queue<RouteState> queue = new();
            var start = new RouteState();
            start.Node2 = vertex;
            start.Cost2 = laneChangeLength - distInCurrentRoad;
            start.Heuristic2 = distInCurrentRoad;
            start.Rank2 = 0;
            start.Segments2 = vec;
            start.Tags2 = new HashSet<string>();
            queue.Enqueue(start);
            
            int countDetail = 0;
            while (queue.Count > 0)
            {
                var element = queue.Dequeue();
                // 每次都更新计数器
                ++countDetail;
                // At most 4096 states are dequeued, and no branch goes 256 edges deep; a state
                // beyond either limit is recorded as LimitReached instead of being expanded.
                if (countDetail > 4096 || element.Rank2 >= 256)
                {
                    AddPathStep(finalRes, element.Segments2, PathStepKind.LimitReached);
                    continue;
                }

                // Sorting by link ID and then start distance keeps the order of the resulting
                // steps the same from run to run.
                var inEdges = GetReverseNavigationGraph().InEdges(element.Node2)
                    .Where(edgeTagFilter.IsRoutable)
                    .OrderBy(e => e.Tag.GetLink().ID)
                    .ThenBy(e => e.Tag.StartDistance)
                    .ToList();
                if (inEdges.Count == 0)
                {
                    AddPathStep(finalRes, element.Segments2, PathStepKind.DeadEnd);
                    continue;
                }
                
                // More than one routable in-edge means the upstream stretch branches, and this is
                // marked on the plan.
                if (inEdges.Count > 1)
                {
                    // 含一出多，需要断开
                    finalRes.SetChangeFlag(true);
                }
                // 每一条输入边都要经过详细处理
                foreach (var edge in inEdges)
                {
                    // A key already in this branch's set means the walk has returned to an edge it
                    // used, so the branch ends as a Cycle step. The check is per branch, so other
                    // branches may still use that edge.
                    var hashStr = DescribeNavigationEdge(edge.Tag);
                    if (element.Tags2.Contains(hashStr))
                    {
                        // 这个情况认为是图中存在一个环路，引发了这种情况
                        // 大概是 A -> B -> C -> A 这样的循环，需要跳过链接。
                        AddPathStep(finalRes, element.Segments2, PathStepKind.Cycle);
                        continue;
                    }
                    // The list and the set are copied so that sibling branches expanded from the
                    // same state never share them.
                    var path = new List<Segment>(element.Segments2);
                    var newHashSet = new HashSet<string>(element.Tags2);
                    newHashSet.Add(hashStr);
                    double nextRoadDelt = Math.Max(0, edge.Tag.GetLength());
                    // Only the length still needed is taken, from the downstream end of the edge.
                    // In the example, an edge of 60 with 30 left gives a segment from end−30 to
                    // end with clip range 20 to 50.
                    double nextRoadSE = Math.Min(element.Cost2, nextRoadDelt);
                    if (nextRoadSE > 1E-06)
                    {
                        var segment = new Segment();
                        segment.SetItem(edge.Tag.GetLink());
                        segment.SetStart(edge.Tag.GetEndDistance() - nextRoadSE);
                        segment.SetEnd(edge.Tag.GetEndDistance());
                        segment.SetClipStart(element.Heuristic2);
                        segment.SetClipEnd(element.Heuristic2 + nextRoadSE);
                        path.Add(segment);
                    }
                    // If the edge covers what was left, the branch is Complete. Otherwise the next
                    // state starts at the edge's source, with the edge length subtracted from what
                    // is left and added to what is covered.
                    if (element.Cost2 <= nextRoadDelt + 1E-06)
                    {
                        // 这样说明从这个图就搜索完了，没必要再往前拓展了
                        AddPathStep(finalRes, path, PathStepKind.Complete);
                        continue;
                    }
                    var nestedEle = new RouteState();
                    nestedEle.Node2 = edge.Source;
                    nestedEle.Cost2 = element.Cost2 - nextRoadDelt;
                    nestedEle.Heuristic2 = element.Heuristic2 + nextRoadDelt;
                    nestedEle.Rank2 = element.Rank2 + 1;
                    nestedEle.Segments2 = path;
                    nestedEle.Tags2 = newHashSet;
                    queue.Enqueue(nestedEle);
                }
            }
            // Every branch that stopped has added one step, so a plan can hold several steps of
            // mixed kinds.
            return finalRes;
        }

        private bool TryFindNearestBoundaryVertex(RoadElement road, double distance, out LocationDistance vertex, out double vertexDistance)
        {
            // For a link, the candidates are the section entries accepted by the threshold filter,
            // and the entry with the greatest distance key wins. When none passes, the default
            // entry has a null vertex and false is returned.
            var thresholdFilter = new DistanceThresholdFilter();
            thresholdFilter.threshold = distance;
            vertex = null;
            vertexDistance = 0;

            if (road is LinkGeometry link)
            {
                var nearest = link.GetSections()
                    .Where(thresholdFilter.IsWithinThresholdEntry)
                    .OrderByDescending(entry => entry.Key)
                    .FirstOrDefault();
                vertex = nearest.Value;
                vertexDistance = nearest.Key;
                return vertex != null;
            }

            // Any other element must be a connector with crossing vertices in ConflictsByNodeId;
            // of the crossings accepted by the filter, the one with the greatest distance is
            // chosen.
            var connector = road as SegmentProfile;
            if (connector == null || !ConflictsByNodeId.TryGetValue(connector.ID, out var crossings))
                return false;

            var nearestCrossing = crossings
                .Where(thresholdFilter.IsWithinThreshold)
                .OrderByDescending(crossing => crossing.Distance)
                .FirstOrDefault();
            if (nearestCrossing == null)
                return false;

            vertex = nearestCrossing.GetLinkNode();
            vertexDistance = nearestCrossing.Distance;
            return true;
        }

        private static void AddPathStep(PathPlan finalRes, IEnumerable<Segment> path, PathStepKind type)
        {
            var newItem = new PathStep();
            // The segment list is copied, so the stored step does not change with the list the
            // caller keeps using.
            newItem.SetItems(new List<Segment>(path));
            newItem.SetMode(type);
            finalRes.GetEntries().Add(newItem);
        }

        private static string DescribeNavigationEdge(LinkSegment edgeTag)
        {
            // The key is formatted with the invariant culture, so equal edges give equal strings
            // whatever the current locale. It combines link ID, start distance and end distance,
            // so edges that differ in any of these are told apart.
            return string.Format(CultureInfo.InvariantCulture, ResourceStrings.Lookup(1924151832), edgeTag.GetLink().ID, edgeTag.StartDistance, edgeTag.GetEndDistance());
        }

        /// <summary>
        /// 检查两个要素是否存在，以及其中的连接器所连接的路段是否存在
        /// </summary>
        private RouteResult ValidateLinkConnectorPair(long aID, long bID)
        {
            // Returns null when both IDs are known and every connector among them has both its
            // start and end link present. Otherwise the first failure found is returned as an
            // invalid route with a formatted message.
            if (false == LinkConnectorsDict.ContainsKey(aID))
            {
                return RouteResult.CreateInvalidRoute(string.Format(ResourceStrings.Lookup(1924161882), aID));
            }
            if (false == LinkConnectorsDict.ContainsKey(bID))
            {
                return RouteResult.CreateInvalidRoute(string.Format(ResourceStrings.Lookup(1924162218), bID));
            }

            foreach (long id in new long[] { aID, bID })
            {
                if (!Connectors.TryGetValue(id, out SegmentProfile parentConnector))
                    continue;

                // The start link is checked before the end link, and 0 stands for both being
                // present.
                long missingLinkID = !Links.ContainsKey(parentConnector.StartTick()) ? parentConnector.StartTick()
                                   : !Links.ContainsKey(parentConnector.EndTick()) ? parentConnector.EndTick()
                                   : 0;
                if (missingLinkID != 0)
                {
                    return RouteResult.CreateInvalidRoute(string.Format(ResourceStrings.Lookup(1924162273), id, missingLinkID));
                }
            }
            return null;
        }

        private TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>> CreateShortestPathFinder(LocationDistance start, PathCostMode costMode)
        {
            var edgeFilter = new EdgeFilter();
            edgeFilter.Network = this;
            edgeFilter.Mode = costMode;
            // A null start gives no finder rather than an exception.
            if (start == null)
            {
                return null;
            }
            EnsureNavigationGraphBuilt();

            // 建立只含可通行边的临时图
            var routeAllowedGraph = new FilteredVertexAndEdgeListGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>, AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>>(navigationGraph,
                vertex => true, edgeFilter.IsEdgeAllowed);
            // The filtered view keeps every vertex but only the edges IsEdgeAllowed accepts for
            // the given mode, and Dijkstra runs once from start. The returned function yields the
            // edge path to any target and reports false when the target cannot be reached.
            return routeAllowedGraph.ShortestPathsDijkstra(CreateEdgeCostFunction(edgeFilter.Mode), start);
        }

        private Func<TaggedEdge<LocationDistance, LinkSegment>, double> CreateEdgeCostFunction(PathCostMode costMode)
        {
            // Edge costs come from EdgeCostCalculator bound to this network and the given mode, so
            // the same mode drives both edge filtering and weighting.
            var costCalculator = new EdgeCostCalculator();
            costCalculator.Network = this;
            costCalculator.vehicleClassInfo = costMode;
            return costCalculator.GetEdgeCost;
        }
    }
}
