/*
 * Shortest routes through a corridor graph that CorridorGraphBuilder builds: vertices are points on
 * links, each edge a link piece or a connector tagged with its SpanSection (cost = GetPosition()).
 * Zones start and end at the vertices their SegmentEntry gives. General-purpose traffic may not use
 * express-lane links or connectors; the other demand classes may. A route is the list of link and
 * connector IDs it passes, in order, with its total cost; an empty list means no route.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;
using QuickGraph.Algorithms;
using QuickGraph.Predicates;
using VHelper;

public sealed class RouteFinder
{
    private readonly AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>> graph;
    private readonly List<SegmentEntry> endpoints;
    private readonly HashSet<long> linkIds;
    private readonly HashSet<long> connectorIds;
    private readonly HashSet<long> expressIds;
    private readonly HashSet<long> cdIds;

    internal RouteFinder(
        AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>> graph,
        IEnumerable<SegmentEntry> endpoints,
        IEnumerable<long> linkIds,
        IEnumerable<long> connectorIds,
        IEnumerable<long> expressLinkIds,
        IEnumerable<long> expressConnectorIds,
        IEnumerable<long> cdLinkIds,
        IEnumerable<long> cdConnectorIds)
    {
        this.graph = graph ?? throw new ArgumentNullException(nameof(graph));
        this.endpoints = (endpoints ?? Enumerable.Empty<SegmentEntry>()).Where(entry => entry != null).ToList();
        this.linkIds = new HashSet<long>(linkIds ?? Enumerable.Empty<long>());
        this.connectorIds = new HashSet<long>(connectorIds ?? Enumerable.Empty<long>());
        expressIds = new HashSet<long>((expressLinkIds ?? Enumerable.Empty<long>()).Concat(expressConnectorIds ?? Enumerable.Empty<long>()));
        cdIds = new HashSet<long>((cdLinkIds ?? Enumerable.Empty<long>()).Concat(cdConnectorIds ?? Enumerable.Empty<long>()));
    }

    public bool ContainsLink(long linkId)
    {
        return linkIds.Contains(linkId);
    }

    /// <summary>
    /// The link and connector IDs general-purpose traffic may not use: those of the express lanes.
    /// A new set, so callers may add to it.
    /// </summary>
    public HashSet<long> GetBlockedLinkIds()
    {
        return new HashSet<long>(expressIds);
    }

    /// <summary>
    /// The link and connector IDs general-purpose traffic may use (all but the express lanes); a new
    /// set that callers widen before routing with FindRouteWithin.
    /// </summary>
    public HashSet<long> GetGeneralPurposeIds()
    {
        HashSet<long> allowed = new HashSet<long>(linkIds);
        allowed.UnionWith(connectorIds);
        allowed.ExceptWith(expressIds);
        return allowed;
    }

    /// <summary>
    /// Route between two links: from the start of the first to the end of the second.
    /// </summary>
    public Tuple<List<long>, double> FindRoute(long fromLinkId, long toLinkId, CorridorDemandClass demandClass)
    {
        LocationDistance source = graph.Edges.Where(edge => edge.Tag?.GetRoad()?.ID == fromLinkId && !graph.Edges.Any(other => other.Target == edge.Source && other.Tag?.GetRoad()?.ID == fromLinkId)).Select(edge => edge.Source).FirstOrDefault();
        LocationDistance target = graph.Edges.Where(edge => edge.Tag?.GetRoad()?.ID == toLinkId && !graph.Edges.Any(other => other.Source == edge.Target && other.Tag?.GetRoad()?.ID == toLinkId)).Select(edge => edge.Target).FirstOrDefault();
        return Route(source, target, ClassFilter(demandClass));
    }

    public Tuple<List<long>, double> FindRoute(NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return Route(OriginOf(origin), DestinationOf(destination), ClassFilter(demandClass));
    }

    /// <summary>
    /// Route between two zones that uses none of the given link and connector IDs.
    /// </summary>
    public Tuple<List<long>, double> FindRoute(NetworkElement origin, NetworkElement destination, HashSet<long> blockedIds)
    {
        return Route(OriginOf(origin), DestinationOf(destination), id => blockedIds == null || !blockedIds.Contains(id));
    }

    public Tuple<List<long>, double> FindPath(NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return FindRoute(origin, destination, demandClass);
    }

    public Tuple<List<long>, double> GetOriginDestinationShortestPath(NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return FindRoute(origin, destination, demandClass);
    }

    /// <summary>
    /// Route between two zones that uses only the given link and connector IDs.
    /// </summary>
    public Tuple<List<long>, double> FindRouteWithin(NetworkElement origin, NetworkElement destination, ISet<long> allowedIds)
    {
        return Route(OriginOf(origin), DestinationOf(destination), id => allowedIds != null && allowedIds.Contains(id));
    }

    public bool CanConnect(NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return FindRoute(origin, destination, demandClass).Item1.Count > 0;
    }

    private Func<long, bool> ClassFilter(CorridorDemandClass demandClass)
    {
        if (demandClass == CorridorDemandClass.GeneralPurpose)
        {
            return id => !expressIds.Contains(id);
        }
        return id => true;
    }

    private LocationDistance OriginOf(NetworkElement node)
    {
        return node == null ? null : endpoints.FirstOrDefault(entry => entry.GetOrigin() != null && Equals(entry.GetNode(), node))?.GetOrigin();
    }

    private LocationDistance DestinationOf(NetworkElement node)
    {
        return node == null ? null : endpoints.FirstOrDefault(entry => entry.GetDestination() != null && Equals(entry.GetNode(), node))?.GetDestination();
    }

    private Tuple<List<long>, double> Route(LocationDistance source, LocationDistance target, Func<long, bool> usable)
    {
        List<long> ids = new List<long>();
        if (source == null || target == null || !graph.ContainsVertex(source) || !graph.ContainsVertex(target))
        {
            return Tuple.Create(ids, double.PositiveInfinity);
        }
        if (source == target)
        {
            return Tuple.Create(ids, 0d);
        }
        var usableGraph = new FilteredVertexAndEdgeListGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>, AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>>>(
            graph,
            vertex => true,
            edge => edge.Tag?.GetRoad() != null && usable(edge.Tag.GetRoad().ID));
        TryFunc<LocationDistance, IEnumerable<TaggedEdge<LocationDistance, SpanSection>>> paths = usableGraph.ShortestPathsDijkstra(edge => edge.Tag.GetPosition(), source);
        if (!paths(target, out IEnumerable<TaggedEdge<LocationDistance, SpanSection>> path) || path == null)
        {
            return Tuple.Create(ids, double.PositiveInfinity);
        }
        double cost = 0d;
        foreach (TaggedEdge<LocationDistance, SpanSection> edge in path)
        {
            cost += edge.Tag.GetPosition();
            long id = edge.Tag.GetRoad().ID;
            // A link is split into several pieces; it is listed once per pass.
            if (ids.Count == 0 || ids[ids.Count - 1] != id)
            {
                ids.Add(id);
            }
        }
        return Tuple.Create(ids, cost);
    }
}
