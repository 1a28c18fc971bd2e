/*
 * Finds routes over the network's navigation graph in two ways. BuildLinkRoute starts from a point
 * on a link or connector and walks upstream, breadth-first, over the in-edges of a bidirectional
 * wrapper around navigationGraph. It cuts each branch into road segments until a length budget is
 * spent or a dead end, a repeated edge or a search limit stops it. The path functions run
 * QuickGraph's Dijkstra on a filtered view of navigationGraph, with edge costs scaled by preferred
 * and discouraged type IDs and with edges dropped by closure and lane rules. FindPathBetweenLinks
 * chains two such searches through a via element and merges their element ID lists and totals.
 */
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Predicates;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        #region ----------------------------------   Network Routing functions
        #region Routing

        /// <summary>
        /// Builds the graph returned by GetNetworkGraph only once; later calls return at once. The
        /// wrapper is needed because BuildLinkRoute asks for InEdges, and it is built over
        /// navigationGraph, so EnsureNavigationGraphBuilt must run first.
        /// </summary>
        private void EnsureBidirectionalGraph()
        {
            if (GetNetworkGraph() != null)
                return;

            EnsureNavigationGraphBuilt();
            SetNetworkGraph(new BidirectionAdapterGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>>(navigationGraph));
        }

        /// <summary>
        /// Collects the road stretches that lie upstream of startPosition on startElement, up to
        /// maxLengthMeters along each branch. Each finished branch becomes one QueueItem, whose
        /// segments are ordered from the start point outward and whose RouteEndReason says why the
        /// branch stopped. A null element, a budget of about zero or no vertex at or before the
        /// start gives an empty result.
        /// </summary>
        internal QueueSearchResult BuildLinkRoute(LinkConnector startElement, double startPosition, double maxLengthMeters, bool skipDisabled)
        {
            SearchContext searchContext = new SearchContext { SkipDisabled = skipDisabled };
            QueueSearchResult result = new QueueSearchResult();

            if (startElement == null || maxLengthMeters <= 0.000001)
                return result;

            EnsureBidirectionalGraph();
            // The start position is clamped into [0, element length], so a position past the end
            // counts as the end.
            startPosition = Math.Max(0, Math.Min(startPosition, startElement.Length));

            if (!TryFindVertexAtDistance(startElement, startPosition, out LocatedDistance startVertex, out double startVertexDistance))
                return result;

            List<QueueVehicle> initialSegments = new List<QueueVehicle>();
            // The stretch between the nearest vertex at or before the start and the start itself
            // is covered first. Example: start 30, vertex at 20, budget 50 gives
            // remainingInitialDistance 10 and a first segment from 20 to 30 with queue range 0 to
            // 10.
            double remainingInitialDistance = Math.Max(0, startPosition - startVertexDistance);
            double startGain = Math.Min(maxLengthMeters, remainingInitialDistance);
            if (startGain > 0.000001)
            {
                QueueVehicle initialSegment = new QueueVehicle();
                initialSegment.SetRoad(startElement);
                initialSegment.SetStart(startPosition - startGain);
                initialSegment.SetEnd(startPosition);
                initialSegment.SetQueueStart(0);
                initialSegment.SetQueueEnd(startGain);
                initialSegments.Add(initialSegment);
            }

            // If the budget ends inside that first stretch, no graph walk is needed. Otherwise
            // startGain equals remainingInitialDistance, so the state below starts with the budget
            // left over and with the distance already covered.
            if (maxLengthMeters <= remainingInitialDistance + 0.000001)
            {
                QueueItem completedItem = new QueueItem();
                completedItem.SetVehicles(initialSegments);
                completedItem.SetReason(RouteEndReason.LengthReached);
                result.GetItems().Add(completedItem);
                return result;
            }

            // Each state keeps its own segment list and set of edge labels, so sibling branches
            // never share or change each other's history. The length value is the budget left and
            // the width value is the distance covered so far.
            Queue<RouteState> pendingStates = new Queue<RouteState>();
            RouteState initialState = new RouteState();
            initialState.SetOrigin(startVertex);
            initialState.SetLength(maxLengthMeters - remainingInitialDistance);
            initialState.SetWidth(remainingInitialDistance);
            initialState.SetCount(0);
            initialState.SetSegments(initialSegments);
            initialState.SetLabels(new HashSet<string>());
            pendingStates.Enqueue(initialState);

            int iterations = 0;
            while (pendingStates.Count > 0)
            {
                RouteState state = pendingStates.Dequeue();
                iterations++;

                // A state that is dequeued after 4096 iterations, or that is 256 edges deep, is
                // closed as SearchLimit without being expanded. Once the iteration cap is passed,
                // the queue drains this way.
                if (iterations > 4096 || state.GetCount() >= 256)
                {
                    AddQueueItem(result, state.GetSegments(), RouteEndReason.SearchLimit);
                    continue;
                }

                // Upstream edges are the in-edges that the search context allows, ordered by road
                // ID and then by length, so that the order of the result items is stable from run
                // to run.
                List<TaggedEdge<LocatedDistance, SpanSection>> upstreamEdges = GetNetworkGraph().InEdges(state.GetOrigin())
                    .Where(searchContext.IsAvailableEdge)
                    .OrderBy(edge => edge.Tag.GetRoad().ID)
                    .ThenBy(edge => edge.Tag.GetLength())
                    .ToList();

                if (upstreamEdges.Count == 0)
                {
                    AddQueueItem(result, state.GetSegments(), RouteEndReason.DeadEnd);
                    continue;
                }

                // The result is marked as branched as soon as any state has more than one usable
                // upstream edge.
                if (upstreamEdges.Count > 1)
                    result.SetBranched(true);

                foreach (TaggedEdge<LocatedDistance, SpanSection> edge in upstreamEdges)
                {
                    // An edge that already lies on this branch closes the branch as a Cycle. Each
                    // such edge adds its own item, so one state can give several Cycle items as
                    // well as items for its other edges.
                    string edgeLabel = GetEdgeLabel(edge.Tag);
                    if (state.GetLabels().Contains(edgeLabel))
                    {
                        AddQueueItem(result, state.GetSegments(), RouteEndReason.Cycle);
                        continue;
                    }

                    List<QueueVehicle> segments = new List<QueueVehicle>(state.GetSegments());
                    HashSet<string> labels = new HashSet<string>(state.GetLabels()) { edgeLabel };
                    // Only the last usedLength metres before the edge's end distance are taken.
                    // Continuing the example: budget 40, width 10 and an edge 25 long ending at E
                    // give a segment from E-25 to E with queue range 10 to 35. An edge of zero
                    // length adds no segment but is still passed through.
                    double edgeLength = Math.Max(0, edge.Tag.GetLength());
                    double usedLength = Math.Min(state.GetLength(), edgeLength);
                    if (usedLength > 0.000001)
                    {
                        QueueVehicle segment = new QueueVehicle();
                        segment.SetRoad(edge.Tag.GetRoad());
                        segment.SetStart(edge.Tag.GetEndDistance() - usedLength);
                        segment.SetEnd(edge.Tag.GetEndDistance());
                        segment.SetQueueStart(state.GetWidth());
                        segment.SetQueueEnd(state.GetWidth() + usedLength);
                        segments.Add(segment);
                    }

                    // When the budget fits inside this edge, the branch ends here. Otherwise the
                    // walk goes on from the edge's source vertex: in the example, budget 15, width
                    // 35, depth 1. A later edge 60 long then adds queue range 35 to 50 and reaches
                    // the length.
                    if (state.GetLength() <= edgeLength + 0.000001)
                    {
                        AddQueueItem(result, segments, RouteEndReason.LengthReached);
                        continue;
                    }

                    RouteState nextState = new RouteState();
                    nextState.SetOrigin(edge.Source);
                    nextState.SetLength(state.GetLength() - edgeLength);
                    nextState.SetWidth(state.GetWidth() + edgeLength);
                    nextState.SetCount(state.GetCount() + 1);
                    nextState.SetSegments(segments);
                    nextState.SetLabels(labels);
                    pendingStates.Enqueue(nextState);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the vertex that lies closest at or before distance. For a Link3 it reads the
        /// link's vertex map: with vertices at 0, 12.5 and 40 and distance 30, it picks 12.5. If no
        /// key is small enough, FirstOrDefault gives a default pair whose value is null, so the
        /// method fails. A RoadSegment is looked up by its ID in connectorEntries, and a connector
        /// missing from there fails.
        /// </summary>
        private bool TryFindVertexAtDistance(LinkConnector element, double distance, out LocatedDistance vertex, out double vertexDistance)
        {
            vertex = null;
            vertexDistance = 0;

            if (element is Link3 link)
            {
                KeyValuePair<double, LocatedDistance> vertexEntry = link.GetVertices()
                    .Where(entry => entry.Key <= distance)
                    .OrderByDescending(entry => entry.Key)
                    .FirstOrDefault();
                vertex = vertexEntry.Value;
                vertexDistance = vertexEntry.Key;
                return vertex != null;
            }

            if (!(element is RoadSegment connector) || !connectorEntries.TryGetValue(connector.ID, out List<LinkPosition> candidates))
                return false;

            LinkPosition candidate = candidates
                .Where(position => position.Distance <= distance)
                .OrderByDescending(position => position.Distance)
                .FirstOrDefault();
            if (candidate == null)
                return false;

            vertex = candidate.GetNode();
            vertexDistance = candidate.Distance;
            return true;
        }

        /// <summary>
        /// Stores a copy of the segment list, so the item does not share a list with any route
        /// state.
        /// </summary>
        private static void AddQueueItem(QueueSearchResult result, IEnumerable<QueueVehicle> segments, RouteEndReason reason)
        {
            QueueItem item = new QueueItem();
            item.SetVehicles(new List<QueueVehicle>(segments));
            item.SetReason(reason);
            result.GetItems().Add(item);
        }

        /// <summary>
        /// Builds the label from the road ID and the section's start and end distances, formatted
        /// with the invariant culture so that the number text does not depend on the machine's
        /// locale. Two sections match only when all three values match.
        /// </summary>
        private static string GetEdgeLabel(SpanSection section)
        {
            return string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114460686), section.GetRoad().ID, section.StartDistance, section.GetEndDistance());
        }

        /// <summary>
        /// Sets the Dijkstra origin from an element ID. A link starts at its vertex at distance 0.
        /// A connector starts either on the GetLinkId link at GetPosition or on the GetSourceId
        /// link at GetSpeed, chosen by useUpstreamBoundary. The method returns null for unknown
        /// IDs.
        /// </summary>
        private TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> GetShortestPathsFromElement(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, bool useUpstreamBoundary, string vehicleClass, long? closureExceptionElementID, ISet<long> additionalClosedElementIds)
        {
            if (!LinkConnectorsDict.ContainsKey(originElementID))
                return null;

            EnsureNavigationGraphBuilt();
            LocatedDistance origin = null;
            if (IsLink(originElementID))
            {
                origin = this.Links[originElementID].GetVertices()[0d];
            }
            else
            {
                RoadSegment conn = this.Connectors[originElementID];
                if (useUpstreamBoundary)
                {
                    Link3 from = this.Links[conn.GetLinkId()];
                    origin = from.GetVertices()[conn.GetPosition()];
                }
                else
                {
                    Link3 to = this.Links[conn.GetSourceId()];
                    origin = to.GetVertices()[conn.GetSpeed()];
                }
            }

            return GetShortestPathsFromVertex(originElementID, origin, preferredTypeIDs, discouragedTypeIDs, vehicleClass, closureExceptionElementID, additionalClosedElementIds);
        }

        /// <summary>
        /// Returns QuickGraph's path lookup from originVertex to any reachable vertex. A null
        /// closureExceptionElementID falls back to the origin element, and that ID is what
        /// IsEdgeTraversable receives as its origin.
        /// </summary>
        private TryFunc<LocatedDistance, IEnumerable<TaggedEdge<LocatedDistance, SpanSection>>> GetShortestPathsFromVertex(long originElementID, LocatedDistance originVertex, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, string vehicleClass, long? closureExceptionElementID, ISet<long> additionalClosedElementIds)
        {
            if (!LinkConnectorsDict.ContainsKey(originElementID) || originVertex == null)
                return null;

            EnsureNavigationGraphBuilt();
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeWeightFunc = CreateEdgeCostFunction(preferredTypeIDs, discouragedTypeIDs);

            // All vertices are kept. Edges are removed only by IsEdgeTraversable, so closures
            // shape the search without changing navigationGraph.
            var filteredNavigationGraph = new FilteredVertexAndEdgeListGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>, AdjacencyGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>>>(
                navigationGraph,
                vertex => true,
                edge => IsEdgeTraversable(edge, closureExceptionElementID ?? originElementID, vehicleClass, additionalClosedElementIds));

            return filteredNavigationGraph.ShortestPathsDijkstra(edgeWeightFunc, originVertex);
        }

        private Func<TaggedEdge<LocatedDistance, SpanSection>, double> CreateEdgeCostFunction(List<int> preferredTypeIDs, List<int> discouragedTypeIDs)
        {
            // Each edge is weighted by its section's GetPosition value, after
            // ApplyPathBuildAdjustment scales it.
            return delegate (TaggedEdge<LocatedDistance, SpanSection> edge)
            {
                return ApplyPathBuildAdjustment(edge.Tag.GetRoad(), edge.Tag.GetPosition(), preferredTypeIDs, discouragedTypeIDs);
            };
        }

        /// <summary>
        /// Scales a length by the element's type. The type is the behavior type ID unless the
        /// project's favor-link-type setting equals a certain lookup string, in which case the
        /// display type is used. Preferred types are checked first, so a type in both lists gets
        /// the preferred discount.
        /// </summary>
        private double ApplyPathBuildAdjustment(LinkConnector element, double length, List<int> preferredTypeIDs, List<int> discouragedTypeIDs)
        {
            int typeId = element.LinkBehaviorTypeID;
            if ((ProjectSettings?.LoadFavorLinkType ?? StringTable.Lookup(114421566)) == StringTable.Lookup(114421519))
            {
                typeId = element.DisplayTypeID;
            }

            // The first preferred type uses PathBuild1 (70 percent by default) and the others use
            // PathBuild2 (85 percent). Example: a length of 200 costs 140 for the first preferred
            // type and 170 for any other.
            if (preferredTypeIDs != null && preferredTypeIDs.Contains(typeId))
            {
                int percentageDecrease = (preferredTypeIDs.Count > 0 && preferredTypeIDs[0] == typeId)
                    ? (ProjectSettings?.PathBuild1 ?? 70)
                    : (ProjectSettings?.PathBuild2 ?? 85);
                return Math.Max(0, length * percentageDecrease / 100.0);
            }

            // The first discouraged type uses PathBuildIncrease1 (300 percent by default) and the
            // others use PathBuildIncrease2 (310 percent). Example: 200 becomes 600 or 620.
            if (discouragedTypeIDs != null && discouragedTypeIDs.Contains(typeId))
            {
                int percentageIncrease = (discouragedTypeIDs.Count > 0 && discouragedTypeIDs[0] == typeId)
                    ? (ProjectSettings?.PathBuildIncrease1 ?? 300)
                    : (ProjectSettings?.PathBuildIncrease2 ?? 310);
                return Math.Max(0, length * percentageIncrease / 100.0);
            }

            // Costs are clamped at zero, because Dijkstra needs weights that are not negative.
            return Math.Max(0, length);
        }

        private bool IsEdgeTraversable(TaggedEdge<LocatedDistance, SpanSection> edge, long originElementID, string vehicleClass, ISet<long> additionalClosedElementIds)
        {
            if (edge == null || edge.Tag == null || edge.Tag.GetRoad() == null)
                return false;

            // Edges whose section position is 1000000000 or more are never traversed.
            if (edge.Tag.GetPosition() >= 1000000000)
                return false;

            return IsElementTraversable(edge.Tag.GetRoad(), originElementID, vehicleClass, additionalClosedElementIds);
        }

        /// <summary>
        /// An element is blocked by the extra closed ID set, by a closure in the routing settings
        /// for this origin, or by a lane closure for the vehicle class. Missing settings block
        /// nothing, because a null compared with true is false. Lane closures apply only when
        /// ConsiderLaneClosures is on and a class is given.
        /// </summary>
        private bool IsElementTraversable(LinkConnector element, long originElementID, string vehicleClass, ISet<long> additionalClosedElementIds)
        {
            if (element == null)
                return false;

            long elementID = element.ID;
            if (additionalClosedElementIds != null && additionalClosedElementIds.Contains(elementID))
                return false;

            if (ProjectSettings?.RoutingGenerationSettings?.IsLinkClosed(originElementID, elementID) == true)
                return false;

            return !Properties.Settings.Default.ConsiderLaneClosures || string.IsNullOrEmpty(vehicleClass) || !element.IsLaneClosedForClass(vehicleClass);
        }

        /// <summary>
        /// Sets the destination vertex and then searches from the origin element. A link ends at
        /// its vertex at its full length. For a connector, the choice of link and distance is the
        /// mirror of the origin choice in GetShortestPathsFromElement under the same
        /// useUpstreamBoundary flag.
        /// </summary>
        private LanePath FindPathBetweenElements(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, bool useUpstreamBoundary, string vehicleClass, long closureExceptionElementID, ISet<long> additionalClosedElementIds)
        {
            EnsureNavigationGraphBuilt();
            if (!LinkConnectorsDict.ContainsKey(originElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520617), originElementID));

            if (!LinkConnectorsDict.ContainsKey(destinationElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520601), destinationElementID));

            LocatedDistance destination = null;
            if (IsLink(destinationElementID))
            {
                destination = this.Links[destinationElementID].GetVertices()[this.Links[destinationElementID].Length];
            }
            else
            {
                RoadSegment conn = this.Connectors[destinationElementID];
                if (useUpstreamBoundary)
                {
                    Link3 to = this.Links[conn.GetSourceId()];
                    destination = to.GetVertices()[conn.GetSpeed()];
                }
                else
                {
                    Link3 from = this.Links[conn.GetLinkId()];
                    destination = from.GetVertices()[conn.GetPosition()];
                }
            }

            return FindPathToVertexFromElement(originElementID, preferredTypeIDs, discouragedTypeIDs, destinationElementID, destination, useUpstreamBoundary, vehicleClass, closureExceptionElementID, additionalClosedElementIds);
        }

        /// <summary>
        /// Public entry point that treats the origin element itself as the closure exception.
        /// </summary>
        public LanePath GetShortestPathToVertex(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, LocatedDistance destinationVertex, bool useUpstreamBoundary = true, string vehicleClass = "", ISet<long> additionalClosedElementIds = null)
        {
            return FindPathToVertexFromElement(originElementID, preferredTypeIDs, discouragedTypeIDs, destinationElementID, destinationVertex, useUpstreamBoundary, vehicleClass, originElementID, additionalClosedElementIds);
        }

        /// <summary>
        /// Checks both IDs and the destination vertex, each failure giving a labeled LanePath. It
        /// then runs Dijkstra from the origin element and passes the lookup, the destination, the
        /// same cost function and a formatted label to BuildPathResultFromEdges.
        /// </summary>
        private LanePath FindPathToVertexFromElement(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, LocatedDistance destinationVertex, bool useUpstreamBoundary, string vehicleClass, long closureExceptionElementID, ISet<long> additionalClosedElementIds)
        {
            if (!LinkConnectorsDict.ContainsKey(originElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520617), originElementID));

            if (!LinkConnectorsDict.ContainsKey(destinationElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520601), destinationElementID));

            if (destinationVertex == null)
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520660), destinationElementID));

            var shortestPaths = GetShortestPathsFromElement(originElementID, preferredTypeIDs, discouragedTypeIDs, useUpstreamBoundary, vehicleClass, closureExceptionElementID, additionalClosedElementIds);
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeWeightFunc = CreateEdgeCostFunction(preferredTypeIDs, discouragedTypeIDs);
            return BuildPathResultFromEdges(shortestPaths, destinationVertex, edgeWeightFunc, string.Format(StringTable.Lookup(114520981), originElementID, destinationElementID));
        }

        /// <summary>
        /// Public entry point for a search between two given vertices, with the origin element as
        /// the closure exception.
        /// </summary>
        public LanePath GetShortestPathBetweenVertices(long originElementID, LocatedDistance originVertex, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, LocatedDistance destinationVertex, string vehicleClass = "", ISet<long> additionalClosedElementIds = null)
        {
            return FindPathBetweenVertices(originElementID, originVertex, preferredTypeIDs, discouragedTypeIDs, destinationElementID, destinationVertex, vehicleClass, originElementID, additionalClosedElementIds);
        }

        /// <summary>
        /// Works like FindPathToVertexFromElement, but starts Dijkstra at originVertex rather than
        /// at a vertex taken from the origin element, so it also rejects a null origin vertex.
        /// </summary>
        private LanePath FindPathBetweenVertices(long originElementID, LocatedDistance originVertex, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, LocatedDistance destinationVertex, string vehicleClass, long closureExceptionElementID, ISet<long> additionalClosedElementIds)
        {
            if (!LinkConnectorsDict.ContainsKey(originElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520617), originElementID));

            if (!LinkConnectorsDict.ContainsKey(destinationElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520601), destinationElementID));

            if (originVertex == null)
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114521031), originElementID));

            if (destinationVertex == null)
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520660), destinationElementID));

            var shortestPaths = GetShortestPathsFromVertex(originElementID, originVertex, preferredTypeIDs, discouragedTypeIDs, vehicleClass, closureExceptionElementID, additionalClosedElementIds);
            Func<TaggedEdge<LocatedDistance, SpanSection>, double> edgeWeightFunc = CreateEdgeCostFunction(preferredTypeIDs, discouragedTypeIDs);
            return BuildPathResultFromEdges(shortestPaths, destinationVertex, edgeWeightFunc, string.Format(StringTable.Lookup(114520981), originElementID, destinationElementID));
        }

        /// <summary>
        /// Finds a route from the origin to the destination that passes through the via element. If
        /// the via element is the origin or the destination, a direct search is done. A via element
        /// closed for this origin or class is refused before any search runs.
        /// </summary>
        private LanePath FindPathBetweenLinks(long originElementID, List<int> preferredTypeIDs, List<int> discouragedTypeIDs, long destinationElementID, long viaElementID, string vehicleClass)
        {
            if (!LinkConnectorsDict.ContainsKey(viaElementID))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520893), viaElementID));

            if (viaElementID == originElementID || viaElementID == destinationElementID)
            {
                LanePath directPath = FindPathBetweenElements(originElementID, preferredTypeIDs, discouragedTypeIDs, destinationElementID, true, vehicleClass, originElementID, null);
                RemoveEndpointsFromPath(directPath, originElementID, destinationElementID);
                return directPath;
            }

            LinkConnector viaElement = LinkConnectorsDict[viaElementID];
            if (!IsElementTraversable(viaElement, originElementID, vehicleClass, null))
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520939), viaElementID));

            LocatedDistance destinationVertex = GetElementVertex(destinationElementID);
            if (destinationVertex == null)
                return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114520660), destinationElementID));

            LanePath pathToVia;
            LanePath pathFromVia;
            double viaDistanceAdjustment;
            double viaCostAdjustment;
            // A path to a via link ends at the link's end vertex, and a path from it begins at its
            // vertex at distance 0. Both legs therefore count the link, so its length and adjusted
            // cost are subtracted once.
            if (viaElement is Link3 viaLink)
            {
                pathToVia = FindPathBetweenElements(originElementID, preferredTypeIDs, discouragedTypeIDs, viaElementID, true, vehicleClass, originElementID, null);
                pathFromVia = FindPathBetweenElements(viaElementID, preferredTypeIDs, discouragedTypeIDs, destinationElementID, true, vehicleClass, originElementID, null);
                viaDistanceAdjustment = -viaLink.Length;
                viaCostAdjustment = -ApplyPathBuildAdjustment(viaLink, viaLink.Length, preferredTypeIDs, discouragedTypeIDs);
            }
            else
            {
                // A via connector is reached at its start vertex and left from its end vertex, so
                // neither leg crosses it. Its length and adjusted cost are added instead.
                if (!TryGetEndpoints(viaElementID, out LocatedDistance viaStart, out LocatedDistance viaEnd, out double viaLength, out double viaCost))
                    return LanePath.CreateLabeled(string.Format(StringTable.Lookup(114521263), viaElementID));

                pathToVia = FindPathToVertexFromElement(originElementID, preferredTypeIDs, discouragedTypeIDs, viaElementID, viaStart, true, vehicleClass, originElementID, null);
                pathFromVia = FindPathBetweenVertices(viaElementID, viaEnd, preferredTypeIDs, discouragedTypeIDs, destinationElementID, destinationVertex, vehicleClass, originElementID, null);
                viaDistanceAdjustment = viaLength;
                viaCostAdjustment = ApplyPathBuildAdjustment(viaElement, viaCost, preferredTypeIDs, discouragedTypeIDs);
            }

            // The first incomplete leg is returned unchanged, so a failure on the way to the via
            // element is reported before any failure after it.
            if (!pathToVia.IsComplete())
                return pathToVia;

            if (!pathFromVia.IsComplete())
                return pathFromVia;

            // The legs may or may not already hold their endpoints, so origin, via and destination
            // are each added only when missing. The second leg is appended without repeating the
            // element that ends the list so far.
            List<long> workingPath = new List<long>(pathToVia.Path);
            if (workingPath.Count == 0 || workingPath[0] != originElementID)
                workingPath.Insert(0, originElementID);
            if (workingPath[workingPath.Count - 1] != viaElementID)
                workingPath.Add(viaElementID);

            foreach (long elementID in pathFromVia.Path)
            {
                if (workingPath.Count == 0 || workingPath[workingPath.Count - 1] != elementID)
                    workingPath.Add(elementID);
            }

            if (workingPath[workingPath.Count - 1] != destinationElementID)
                workingPath.Add(destinationElementID);

            // The first total adds the GetStartCost values and the distance adjustment, and the
            // second adds the GetEndCost values and the cost adjustment. Both are clamped at zero,
            // because the via adjustments can be negative.
            LanePath combinedPath = LanePath.Create(
                workingPath,
                Math.Max(0, pathToVia.GetStartCost() + viaDistanceAdjustment + pathFromVia.GetStartCost()),
                Math.Max(0, pathToVia.GetEndCost() + viaCostAdjustment + pathFromVia.GetEndCost()));
            RemoveEndpointsFromPath(combinedPath, originElementID, destinationElementID);
            return combinedPath;
        }

        /// <summary>
        /// Returns the vertex where an element is entered and the vertex where it is left, with its
        /// length and cost. A link spans its vertices at 0 and at its length, and its cost equals
        /// its length. A connector runs from the GetLinkId link at GetPosition to the GetSourceId
        /// link at GetSpeed, and it fails when GetConnectorCost is 1000000000 or more.
        /// </summary>
        private bool TryGetEndpoints(long elementID, out LocatedDistance start, out LocatedDistance end, out double length, out double cost)
        {
            start = null;
            end = null;
            length = 0;
            cost = 0;
            EnsureNavigationGraphBuilt();

            if (Links.TryGetValue(elementID, out Link3 link))
            {
                if (!link.GetVertices().TryGetValue(0d, out start) || !link.GetVertices().TryGetValue(link.Length, out end))
                    return false;

                length = link.Length;
                cost = link.Length;
                return true;
            }

            if (!Connectors.TryGetValue(elementID, out RoadSegment connector))
                return false;

            if (!Links.TryGetValue(connector.GetLinkId(), out Link3 fromLink) ||
                !Links.TryGetValue(connector.GetSourceId(), out Link3 toLink) ||
                !fromLink.GetVertices().TryGetValue(connector.GetPosition(), out start) ||
                !toLink.GetVertices().TryGetValue(connector.GetSpeed(), out end))
                return false;

            cost = GetConnectorCost(connector);
            if (cost >= 1000000000)
                return false;

            length = connector.Length;
            return true;
        }

        /// <summary>
        /// Uses the same destination vertex as FindPathBetweenElements with useUpstreamBoundary
        /// true: the end of a link, or the GetSourceId link at GetSpeed for a connector. Unknown
        /// IDs give null.
        /// </summary>
        private LocatedDistance GetElementVertex(long elementID)
        {
            if (Links.TryGetValue(elementID, out Link3 link))
                return link.GetVertices()[link.Length];

            if (Connectors.TryGetValue(elementID, out RoadSegment connector) && Links.TryGetValue(connector.GetSourceId(), out Link3 toLink))
                return toLink.GetVertices()[connector.GetSpeed()];

            return null;
        }

        /// <summary>
        /// Changes the path in place and only when it is complete. The trailing destination is
        /// removed before the leading origin, so a single-entry path whose ID is both loses only
        /// one entry.
        /// </summary>
        private void RemoveEndpointsFromPath(LanePath path, long originElementID, long destinationElementID)
        {
            if (!path.IsComplete())
                return;

            if (path.Path.Count > 0 && path.Path[path.Path.Count - 1] == destinationElementID)
                path.Path.RemoveAt(path.Path.Count - 1);

            if (path.Path.Count > 0 && path.Path[0] == originElementID)
                path.Path.RemoveAt(0);
        }

        #endregion
        #endregion
    }
}
