/*
 * Finds routes over a directed road graph whose edges carry LinkSegment tags. A route runs either
 * from one zone's connector to another zone's connector or between two link IDs, and comes back as
 * the distinct link IDs passed, in order, with the summed edge cost. Lookups built once in the
 * constructor turn zones and link IDs into graph vertices. FindShortestPath runs Dijkstra and
 * caches the result per source vertex and demand kind, while RouteAvoiding runs a fresh A* search;
 * both hand the result to BuildRoute. A failed lookup or an unreachable goal gives an empty list
 * with infinite cost.
 */
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Predicates;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class CorridorRouter
{
    private readonly AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph;
    private readonly List<EndpointPair> connectors;
    /// <summary>
    /// Maps each zone (the zone of the connector's origin element) to the first connector seen for it; later
    /// connectors with the same zone are ignored.
    /// </summary>
    private readonly Dictionary<int, EndpointPair> connectorsByZone;
    /// <summary>
    /// For each link whose tag is a SegmentProfile, holds the source and target vertices of the
    /// first edge found for that link; other links have no entry.
    /// </summary>
    private readonly Dictionary<long, Tuple<LocationDistance, LocationDistance>> endpointsByLinkId;
    private readonly HashSet<long> blockedLinkIds;
    private readonly HashSet<long> blockedProfileIds;
    private readonly HashSet<long> penalizedLinkIds;
    private readonly HashSet<long> penalizedProfileIds;
    private readonly HashSet<long> seedIds;
    private readonly HashSet<long> targetIds;
    /// <summary>
    /// Dijkstra results keyed by source vertex and by whether high-occupancy rules apply. Each
    /// entry answers path queries to any goal from that source, so routes from the same origin
    /// reuse one search. Entries are only ever added, and the blocked and penalized sets they
    /// depend on are filled only in the constructor.
    /// </summary>
    private readonly Dictionary<Tuple<LocationDistance, bool>, TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>>> pathCache = new Dictionary<Tuple<LocationDistance, bool>, TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>>>();

    internal CorridorRouter(
      AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph,
      IEnumerable<EndpointPair> connectors,
      IEnumerable<long> seedIds,
      IEnumerable<long> targetIds,
      IEnumerable<long> blockedLinkIds,
      IEnumerable<long> blockedProfileIds,
      IEnumerable<long> penalizedLinkIds,
      IEnumerable<long> penalizedProfileIds)
    {
        // A null graph throws; every other null argument is treated as an empty collection.
        this.graph = graph ?? throw new ArgumentNullException(nameof(graph));
        this.connectors = (connectors ?? Enumerable.Empty<EndpointPair>()).ToList<EndpointPair>();
        // Reads connectors through GetConnectors, so this must stay after the assignment above.
        // GroupBy keeps input order, so First picks the earliest connector for each zone. The
        // dictionary is built once, so later edits to the returned list do not reach it.
        this.connectorsByZone = this.GetConnectors().GroupBy<EndpointPair, int>(k => k.GetOrigin().ZoneId).ToDictionary<IGrouping<int, EndpointPair>, int, EndpointPair>(k => k.Key, k => k.First<EndpointPair>());
        // Skips edges with a null tag or a link that is not a SegmentProfile, so RouteBetweenIds
        // only resolves profile IDs.
        this.endpointsByLinkId = this.graph.Edges.Where<TaggedEdge<LocationDistance, LinkSegment>>(k => k.Tag?.GetLink() is SegmentProfile).GroupBy<TaggedEdge<LocationDistance, LinkSegment>, long>(k => k.Tag.GetLink().ID).ToDictionary<IGrouping<long, TaggedEdge<LocationDistance, LinkSegment>>, long, Tuple<LocationDistance, LocationDistance>>(k => k.Key, k => Tuple.Create<LocationDistance, LocationDistance>(k.First<TaggedEdge<LocationDistance, LinkSegment>>().Source, k.First<TaggedEdge<LocationDistance, LinkSegment>>().Target));
        this.seedIds = new HashSet<long>(seedIds ?? Enumerable.Empty<long>());
        this.targetIds = new HashSet<long>(targetIds ?? Enumerable.Empty<long>());
        this.blockedLinkIds = new HashSet<long>(blockedLinkIds ?? Enumerable.Empty<long>());
        this.blockedProfileIds = new HashSet<long>(blockedProfileIds ?? Enumerable.Empty<long>());
        this.penalizedLinkIds = new HashSet<long>(penalizedLinkIds ?? Enumerable.Empty<long>());
        this.penalizedProfileIds = new HashSet<long>(penalizedProfileIds ?? Enumerable.Empty<long>());
    }

    public List<EndpointPair> GetConnectors() => this.connectors;

    public HashSet<long> GetSeedIds() => this.seedIds;

    public HashSet<long> GetTargetIds() => this.targetIds;

    /// <summary>
    /// Checks the ID against both sets regardless of link type, so an ID in either set counts as
    /// blocked.
    /// </summary>
    public bool IsBlocked(long id) => this.blockedLinkIds.Contains(id) || this.blockedProfileIds.Contains(id);

    /// <summary>
    /// Returns a new set holding the union, so callers can change it without affecting routing.
    /// </summary>
    public HashSet<long> GetBlockedIds()
    {
        HashSet<long> hashSet = new HashSet<long>(this.blockedLinkIds);
        hashSet.UnionWith(this.blockedProfileIds);
        return hashSet;
    }

    /// <summary>
    /// True only when at least one link ID comes back. An unknown zone, the same zone at both ends
    /// or an unreachable goal all give false.
    /// </summary>
    public bool HasRoute(NetworkElement from, NetworkElement to, VHelper.CorridorDemandClass demandClass) => this.RouteBetweenZones(from, to, demandClass).Item1.Count > 0;

    public Tuple<List<long>, double> RouteBetweenIds(long fromId, long toId, VHelper.CorridorDemandClass demandClass)
    {
        Tuple<LocationDistance, LocationDistance> fromEndpoints;
        Tuple<LocationDistance, LocationDistance> toEndpoints;
        // Searches from the source vertex of the from link's first edge to the target vertex of
        // the to link's first edge. If either ID is missing from the profile lookup, it returns an
        // empty route with infinite cost.
        return !this.endpointsByLinkId.TryGetValue(fromId, out fromEndpoints) || !this.endpointsByLinkId.TryGetValue(toId, out toEndpoints) ? Tuple.Create<List<long>, double>(new List<long>(), double.PositiveInfinity) : this.FindShortestPath(fromEndpoints.Item1, toEndpoints.Item2, demandClass);
    }

    /// <summary>
    /// Uses general-purpose demand, so blocked edges are removed from the search.
    /// </summary>
    public Tuple<List<long>, double> RouteBetween(NetworkElement from, NetworkElement to) => this.RouteBetweenZones(from, to, VHelper.CorridorDemandClass.GeneralPurpose);

    public Tuple<List<long>, double> RouteBetweenZones(NetworkElement from, NetworkElement to, VHelper.CorridorDemandClass demandClass)
    {
        LocationDistance fromVertex;
        LocationDistance toVertex;
        // The origin is the upstream vertex of the from zone's connector, and the destination is
        // the downstream vertex of the to zone's connector.
        return !this.TryGetEndpoints(from, to, out fromVertex, out toVertex) ? EmptyRoute() : this.FindShortestPath(fromVertex, toVertex, demandClass);
    }

    public Tuple<List<long>, double> RouteAvoiding(NetworkElement from, NetworkElement to, IEnumerable<long> avoidIds)
    {
        HashSet<long> avoidedIds = null;
        Tuple<List<long>, double> tuple;
        LocationDistance fromVertex;
        LocationDistance toVertex;
        if (!this.TryGetEndpoints(from, to, out fromVertex, out toVertex))
        {
            tuple = EmptyRoute();
        }
        else
        {
            avoidedIds = new HashSet<long>(avoidIds ?? Enumerable.Empty<long>());
            // Always uses the high-occupancy cost rules and filters out only the avoided IDs, so
            // blocked edges stay usable at 0.7 of their cost. Avoided IDs match any link type by
            // ID alone.
            tuple = this.FindPathAStar(fromVertex, toVertex, true, k => !avoidedIds.Contains(k.Tag.GetLink().ID));
        }
        return tuple;
    }

    /// <summary>
    /// Fails when either element is null, both share a zone, a zone has no connector, the origin
    /// connector lacks an upstream vertex or the destination connector lacks a downstream one. Both
    /// out vertices are null whenever it returns false.
    /// </summary>
    private bool TryGetEndpoints(NetworkElement from, NetworkElement to, out LocationDistance fromVertex, out LocationDistance toVertex)
    {
        fromVertex = null;
        toVertex = null;
        EndpointPair fromConnector;
        EndpointPair toConnector;
        return from != null && to != null && from.ZoneId != to.ZoneId && this.connectorsByZone.TryGetValue(from.ZoneId, out fromConnector) && this.connectorsByZone.TryGetValue(to.ZoneId, out toConnector) && fromConnector.GetUpstream() != null && toConnector.GetDownstream() != null && (fromVertex = fromConnector.GetUpstream()) != null && (toVertex = toConnector.GetDownstream()) != null;
    }

    private static Tuple<List<long>, double> EmptyRoute() => Tuple.Create<List<long>, double>(new List<long>(), double.PositiveInfinity);

    private Tuple<List<long>, double> FindShortestPath(LocationDistance source, LocationDistance goal, VHelper.CorridorDemandClass demandClass)
    {
        if (source == null || goal == null)
            return EmptyRoute();
        // High-occupancy demand searches the whole graph and gets the blocked-edge discount; other
        // demand searches a view with blocked edges removed.
        bool useHighway = HighOccupancyClassifier.IsHighOccupancyClass(demandClass);
        Tuple<LocationDistance, bool> key = Tuple.Create<LocationDistance, bool>(source, useHighway);
        TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>> pathFunc;
        // The lock covers only lookup and creation, so a second thread with the same key waits and
        // then reuses the stored search. The path function is called after the lock is released.
        lock (this.pathCache)
        {
            if (!this.pathCache.TryGetValue(key, out pathFunc))
            {
                // With a null filter, GetFilteredGraph returns the graph itself, so on the
                // high-occupancy path none of its vertex or length predicates apply.
                pathFunc = this.GetFilteredGraph(useHighway ? null : new Func<TaggedEdge<LocationDistance, LinkSegment>, bool>(k => !this.IsBlockedEdge(k)))
                    .ShortestPathsDijkstra<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(k => this.GetEdgeCost(k, useHighway), source);
                this.pathCache.Add(key, pathFunc);
            }
        }
        return this.BuildRoute(pathFunc, goal, useHighway);
    }

    private Tuple<List<long>, double> FindPathAStar(
      LocationDistance source,
      LocationDistance goal,
      bool preferHighway,
      Func<TaggedEdge<LocationDistance, LinkSegment>, bool> edgeFilter)
    {
        if (source == null || goal == null)
            return EmptyRoute();
        // The heuristic is the straight-line distance to the goal, scaled by the same 0.7 factor the cost function gives
        // blocked edges when preferHighway is set.
        double weightScale = preferHighway ? 0.7 : 1.0;
        TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>> pathFunc = this.GetFilteredGraph(edgeFilter).ShortestPathsAStar<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(k => this.GetEdgeCost(k, preferHighway), k => (k.Location - goal.Location).Length * weightScale, source);
        return this.BuildRoute(pathFunc, goal, preferHighway);
    }

    private IVertexAndEdgeListGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> GetFilteredGraph(
      Func<TaggedEdge<LocationDistance, LinkSegment>, bool> edgeFilter)
    {
        // A null filter means no view at all. Otherwise the view keeps every vertex, and edges that
        // pass the filter and whose tag's link has a Length greater than zero.
        if (edgeFilter == null)
            return this.graph;
        return new FilteredVertexAndEdgeListGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>, AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>>(this.graph, k => k != null, k => edgeFilter(k) && k.Tag.GetLink().Length > 0.0);
    }

    private Tuple<List<long>, double> BuildRoute(
      TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, LinkSegment>>> pathFunc,
      LocationDistance goal,
      bool preferHighway)
    {
        IEnumerable<TaggedEdge<LocationDistance, LinkSegment>> taggedEdges;
        // The path function reports false when the goal was not reached from the search's source.
        if (!pathFunc(goal, out taggedEdges))
            return EmptyRoute();
        List<long> longList = new List<long>();
        double totalCost = 0.0;
        foreach (TaggedEdge<LocationDistance, LinkSegment> edge in taggedEdges)
        {
            long linkId = edge.Tag.GetLink().ID;
            // Only the last added ID is compared, so consecutive edges of one link collapse into a
            // single entry. For example, edge links 12, 12, 40, 12 yield [12, 40, 12].
            if (longList.Count == 0 || longList[longList.Count - 1] != linkId)
                longList.Add(linkId);
            // Recomputes each edge's cost with the same rules the search used, so the total
            // matches the path's weight.
            totalCost += this.GetEdgeCost(edge, preferHighway);
        }
        return Tuple.Create<List<long>, double>(longList, totalCost);
    }

    /// <summary>
    /// Starts from the tag's GetOffset. A penalized edge costs three times that, and a blocked edge
    /// under high-occupancy rules costs 0.7 times that. Both can apply: an offset of 100 becomes
    /// 300 and then 210.
    /// </summary>
    private double GetEdgeCost(TaggedEdge<LocationDistance, LinkSegment> edge, bool preferHighway)
    {
        double length = edge.Tag.GetOffset();
        if (this.IsPenalizedEdge(edge))
            length *= 3.0;
        if (preferHighway && this.IsBlockedEdge(edge))
            length *= 0.7;
        return length;
    }

    private bool IsBlockedEdge(TaggedEdge<LocationDistance, LinkSegment> edge) => ContainsLink(edge, this.blockedLinkIds, this.blockedProfileIds);

    private bool IsPenalizedEdge(TaggedEdge<LocationDistance, LinkSegment> edge) => ContainsLink(edge, this.penalizedLinkIds, this.penalizedProfileIds);

    private static bool ContainsLink(
      TaggedEdge<LocationDistance, LinkSegment> edge,
      HashSet<long> linkIds,
      HashSet<long> profileIds)
    {
        // A missing edge, tag or link never matches either set.
        if (edge?.Tag?.GetLink() == null)
            return false;
        long ID = edge.Tag.GetLink().ID;
        // SegmentProfile links are checked only against the profile set and all other links only
        // against the link set, so the same numeric ID is kept apart by link type.
        return edge.Tag.GetLink() is SegmentProfile ? profileIds.Contains(ID) : linkIds.Contains(ID);
    }
}
