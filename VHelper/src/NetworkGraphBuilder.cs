/*
 * Turns the network's links and connectors into a QuickGraph directed graph wrapped in a
 * CorridorRouter, built either from one corridor's freeway paths or from an explicit set of links.
 * BuildGraph first fills shared ID sets and path-type dictionaries through four collection passes.
 * It then adds one edge per link polyline segment and one edge per connector, and finally attaches
 * origin and destination vertices for zone connectors. Connector and OD vertices are looked up in
 * the same per-link section collections that the link edges use, which is how connector edges join
 * the link polylines. Both build methods call EnsureNavigationVertices before reading any
 * sections.
 */
using QuickGraph;
using System.Collections.Generic;
using System.Linq;
using VHelper;

/// <summary>
/// Builds a directed link/connector graph for VISSIM network build-path generation.
/// </summary>
public sealed class NetworkGraphBuilder
{
    private readonly VISSIMNetwork Network;   // build-path data source for links, connectors, and lengths

    /// <summary>
    /// Creates a new build-path graph builder for a VISSIM network.
    /// </summary>
    /// <param name="network">The VISSIM network whose links and connectors will be converted into the build-path directed graph.</param>
    public NetworkGraphBuilder(VISSIMNetwork network)
    {
        Network = network ?? throw new System.ArgumentNullException(nameof(network));   // reject missing network data
    }

    /// <summary>
    /// Builds the freeway build-path graph using the freeway paths of one corridor.
    /// </summary>
    /// <param name="corridorDefinition">The corridor path set whose referenced paths and lane-specific path types should be graphed.</param>
    /// <returns>A router containing referenced links, referenced connectors, zone connector endpoints, and the express-lane and CD elements.</returns>
    public CorridorRouter BuildGraph(CorridorPathSet corridorDefinition)
    {
        if (corridorDefinition == null)
        {
            throw new System.ArgumentNullException(nameof(corridorDefinition));
        }

        // Called before any link sections are read, because every vertex below comes from those
        // sections.
        Network.EnsureNavigationVertices();

        // The four collections are filled in place by the passes below and then read to build the
        // graph and the express-lane and CD sets. One element can carry several path types.
        var referencedLinkIDs = new HashSet<long>();
        var referencedConnectorIDs = new HashSet<long>();
        var linkPathTypes = new Dictionary<long, HashSet<FreewayPathType>>();
        var connectorPathTypes = new Dictionary<long, HashSet<FreewayPathType>>();

        // Order matters: the connector pass two lines down only picks up connectors whose end
        // links are both already referenced, so both collection passes must run before it.
        CollectCorridorPathIdentifiers(corridorDefinition, referencedLinkIDs, referencedConnectorIDs, linkPathTypes, connectorPathTypes);
        CollectCorridorPathConnectionIdentifiers(corridorDefinition, referencedLinkIDs, referencedConnectorIDs, linkPathTypes, connectorPathTypes);
        // For example, if links 10 and 20 are referenced and connector 30 runs from 10 to 20,
        // connector 30 is added with the union of the two links' path types.
        AddConnectorsAndLengthEdgesBetweenReferencedLinks(referencedLinkIDs, referencedConnectorIDs, linkPathTypes, connectorPathTypes);
        AddReferencedConnectorsConnectedToReferencedLinks(corridorDefinition, referencedConnectorIDs, connectorPathTypes);

        // Passing true lets the graph hold parallel edges between the same two vertices.
        var graph = new AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(true);

        // Links are added before connectors. IDs whose link or sections are missing add nothing.
        foreach (var linkID in referencedLinkIDs)
        {
            AddLinkGeometryEdges(graph, linkID);
        }

        foreach (var connectorID in referencedConnectorIDs)
        {
            AddConnectorTrajectoryEdges(graph, connectorID);
        }

        // OD vertices are attached last. Most of them are taken from the same link sections, so
        // they usually land on vertices already in the graph.
        var odConnectorInfos = CreateOdZoneConnectorInfos(graph, corridorDefinition.GetSegments());

        // The express-lane and CD sets are built separately for links and for connectors, and any
        // of them may be empty.
        return new CorridorRouter(
            graph,
            odConnectorInfos,
            referencedLinkIDs,
            referencedConnectorIDs,
            GetLinkAndConnectorIdentifiersForPathType(linkPathTypes, FreewayPathType.ExpressLanes),
            GetLinkAndConnectorIdentifiersForPathType(connectorPathTypes, FreewayPathType.ExpressLanes),
            GetLinkAndConnectorIdentifiersForPathType(linkPathTypes, FreewayPathType.CD),
            GetLinkAndConnectorIdentifiersForPathType(connectorPathTypes, FreewayPathType.CD));
    }

    /// <summary>
    /// Builds a graph restricted to a set of links and the connectors touching them.
    /// </summary>
    /// <param name="elements">The zone connector elements whose endpoints should be attached to the graph.</param>
    /// <param name="allowedIds">The links that may be included in the graph.</param>
    /// <param name="additionalIds">Further links that are always included.</param>
    /// <param name="excludedIds">The links and connectors that must not be included.</param>
    /// <returns>A router over the selected links and connectors.</returns>
    public CorridorRouter BuildSubgraph(IEnumerable<NetworkElement> elements, ISet<long> allowedIds, ISet<long> additionalIds, ISet<long> excludedIds)
    {
        Network.EnsureNavigationVertices();

        // Null elements are dropped once here, so every later query can dereference elements.
        var validElements = elements.Where(element => element != null).ToList();
        // Seed IDs are each element's link plus the connector number of each element that names an
        // endpoint; additionalIds joins them unconditionally. Only IDs that are keys of
        // Network.Links survive the filter below.
        var nodeIds = new HashSet<long>(validElements.Select(element => element.LinkId));

        foreach (var connectorNumber in validElements
            .Where(element => element.GetEndpoint() != CorridorODZoneConnectorEndpoint.None)
            .Select(element => element.GetLinkNumber()))
        {
            nodeIds.Add(connectorNumber);
        }

        if (additionalIds != null)
        {
            nodeIds.UnionWith(additionalIds);
        }

        // A link is kept when it is seeded or in allowedIds, and it is not in excludedIds.
        // Exclusion wins: link 5 in both additionalIds and excludedIds is left out. A null
        // allowedIds or excludedIds acts as an empty set.
        var linkIds = new HashSet<long>(Network.Links.Keys.Where(linkId =>
            (nodeIds.Contains(linkId) || allowedIds != null && allowedIds.Contains(linkId))
            && (excludedIds == null || !excludedIds.Contains(linkId))));

        // A connector qualifies when at least one of its end links is selected, it is not
        // excluded, and HasConnector reports false for it.
        var candidateConnectorIds = new HashSet<long>(Network.Connectors.Values
            .Where(connector => connector != null
                && !HasConnector(Network, connector)
                && (linkIds.Contains(connector.StartTick()) || linkIds.Contains(connector.EndTick()))
                && (excludedIds == null || !excludedIds.Contains(connector.ID)))
            .Select(connector => connector.ID));

        var graph = new AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>>(true);

        foreach (var linkId in linkIds)
        {
            AddLinkGeometryEdges(graph, linkId);
        }

        var endpointPairs = new List<EndpointPair>();
        var connectorIds = new HashSet<long>();

        foreach (var connectorId in candidateConnectorIds)
        {
            var connector = Network.Connectors[connectorId];
            bool startOutside = !linkIds.Contains(connector.StartTick());
            bool endOutside = !linkIds.Contains(connector.EndTick());

            // A connector with both ends selected gets the ordinary edge. One with a single end
            // outside gets an edge that stops at a terminal vertex.
            if (!startOutside && !endOutside)
            {
                AddConnectorTrajectoryEdges(graph, connectorId);
                continue;
            }

            if (startOutside && endOutside)
            {
                continue;
            }

            // If either end position is not a section of its link, the connector contributes
            // neither an edge nor an endpoint.
            if (!TryGetConnectorStartAndEndVertices(connector, out var startVertex, out var endVertex))
            {
                continue;
            }

            // a connector end outside the selected links gets its own vertex so it stays a terminal point
            if (startOutside)
            {
                // The copy is a new object, not the one held in the outside link's sections, so no
                // other edge shares it.
                startVertex = new LocationDistance(startVertex.Distance, startVertex.Location);
            }

            if (endOutside)
            {
                endVertex = new LocationDistance(endVertex.Distance, endVertex.Location);
            }

            graph.AddVertex(startVertex);
            graph.AddVertex(endVertex);
            graph.AddEdge(new TaggedEdge<LocationDistance, LinkSegment>(startVertex, endVertex, new LinkSegment(connector, GetPhysicalLength(connector), null, 0d, null)));
            // Records the connectors handled here, so their elements are not given OD vertices
            // again below.
            connectorIds.Add(connectorId);

            // Each element on this connector gets an origin only at an outside start and a
            // destination only at an outside end, and only if it accepts that role; otherwise that
            // side is null.
            foreach (var element in validElements.Where(element => element.GetLinkNumber() == connectorId))
            {
                endpointPairs.Add(new EndpointPair(
                    element,
                    startOutside && element.AcceptsOrigin() ? startVertex : null,
                    endOutside && element.AcceptsDestination() ? endVertex : null));
            }
        }

        // The remaining elements, including those whose connector lies wholly inside the
        // selection, get their vertices through the usual fallback lookups.
        endpointPairs.AddRange(CreateOdZoneConnectorInfos(graph, validElements.Where(element => !connectorIds.Contains(element.GetLinkNumber()))));

        // Subgraphs carry no express-lane or CD sets. The connector set is every candidate,
        // including candidates that produced no edge.
        return new CorridorRouter(graph, endpointPairs, linkIds, candidateConnectorIds, new long[0], new long[0], new long[0], new long[0]);
    }

    /// <summary>
    /// Returns false for a null network and otherwise defers to IsUTurnConnector. BuildSubgraph
    /// drops every connector for which this returns true.
    /// </summary>
    internal static bool HasConnector(VISSIMNetwork network, SegmentProfile connector)
    {
        return network != null && network.IsUTurnConnector(connector);
    }

    private void AddConnectorsAndLengthEdgesBetweenReferencedLinks(
        HashSet<long> referencedLinkIDs,
        HashSet<long> referencedConnectorIDs,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        foreach (var connector in Network.Connectors.Values)
        {
            if (connector == null)
            {
                continue;
            }

            // The connector directly connects two referenced links, so the build path clearly traverses it.
            if (!referencedLinkIDs.Contains(connector.StartTick()) || !referencedLinkIDs.Contains(connector.EndTick()))
            {
                continue;
            }

            // The connector is added even if no path text listed it.
            referencedConnectorIDs.Add(connector.ID);

            // If only one end link has path types, only that end's types are copied. If neither
            // does, the connector is referenced but untyped, so it falls into no express-lane or
            // CD set.
            if (linkPathTypes.TryGetValue(connector.StartTick(), out var fromPathTypes))
            {
                AddPathTypes(connectorPathTypes, connector.ID, fromPathTypes);
            }

            if (linkPathTypes.TryGetValue(connector.EndTick(), out var toPathTypes))
            {
                AddPathTypes(connectorPathTypes, connector.ID, toPathTypes);
            }
        }
    }

    private void CollectCorridorPathIdentifiers(
        CorridorPathSet corridorDefinition,
        HashSet<long> referencedLinkIDs,
        HashSet<long> referencedConnectorIDs,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        var paths = corridorDefinition.Paths ?? Enumerable.Empty<FreewayPathRecord>();

        foreach (var path in paths)
        {
            if (path == null)
            {
                continue;
            }

            // Each path has one type: its entry path's type, or the enum default when there is no
            // entry path. That same value tags both the parsed sequence and the segment links.
            var pathTypes = new[] { path.GetEntryPath() != null ? path.GetEntryPath().PathType : default(FreewayPathType) };
            CollectIdentifiersFromBuildPathSequence(path.Path, pathTypes, referencedLinkIDs, referencedConnectorIDs, linkPathTypes, connectorPathTypes);

            if (path.GetSegments() == null)
            {
                continue;
            }

            foreach (var segment in path.GetSegments())
            {
                if (segment == null)
                {
                    continue;
                }

                // Segment IDs that are not links are ignored, so connectors listed as segments are
                // not recorded here.
                if (Network.IsLink(segment.LinkID))
                {
                    referencedLinkIDs.Add(segment.LinkID);
                    AddPathType(linkPathTypes, segment.LinkID, pathTypes[0]);
                }
            }
        }
    }

    private void CollectCorridorPathConnectionIdentifiers(
        CorridorPathSet corridorDefinition,
        HashSet<long> referencedLinkIDs,
        HashSet<long> referencedConnectorIDs,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        var corridor = corridorDefinition.Corridor;

        if (corridor?.PathConnections == null)
        {
            return;
        }

        foreach (var pathConnection in corridor.PathConnections)
        {
            if (pathConnection == null)
            {
                continue;
            }

            // Types come from both paths that the connection joins; an ExpressLanes path joined to
            // a CD path tags its sequence with both. An unknown path ID adds no type, and if both
            // IDs are unknown the elements are referenced with no type at all.
            var pathTypes = new List<FreewayPathType>();
            var fromPath = corridor.GetPathById(pathConnection.FromPathId);
            var toPath = corridor.GetPathById(pathConnection.ToPathId);

            if (fromPath != null)
            {
                pathTypes.Add(fromPath.PathType);
            }

            if (toPath != null && !pathTypes.Contains(toPath.PathType))
            {
                pathTypes.Add(toPath.PathType);
            }

            CollectIdentifiersFromBuildPathSequence(
                pathConnection.LinkConnectorSequence,
                pathTypes,
                referencedLinkIDs,
                referencedConnectorIDs,
                linkPathTypes,
                connectorPathTypes);
        }
    }

    private void CollectIdentifiersFromBuildPathSequence(
        string buildPathConnectorSequenceText,
        IEnumerable<FreewayPathType> pathTypes,
        HashSet<long> referencedLinkIDs,
        HashSet<long> referencedConnectorIDs,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        // IDs that are neither links nor connectors are dropped silently. A repeated ID only
        // re-adds the same types.
        foreach (var elementID in IdParser.ParseIdList(buildPathConnectorSequenceText))
        {
            // Decide whether the VISSIM identifier refers to a link or a connector.
            if (Network.IsLink(elementID))
            {
                referencedLinkIDs.Add(elementID);
                AddPathTypes(linkPathTypes, elementID, pathTypes);
            }
            else if (Network.IsConnector(elementID))
            {
                referencedConnectorIDs.Add(elementID);
                AddPathTypes(connectorPathTypes, elementID, pathTypes);
            }
        }
    }

    private void AddReferencedConnectorsConnectedToReferencedLinks(
        CorridorPathSet corridorDefinition,
        HashSet<long> referencedConnectorIDs,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        var pathIdentifiers = corridorDefinition.Paths ?? Enumerable.Empty<FreewayPathRecord>();

        foreach (var path in pathIdentifiers)
        {
            if (path?.GetSegments() == null)
            {
                continue;
            }

            var pathPathType = path.GetEntryPath() != null ? path.GetEntryPath().PathType : default(FreewayPathType);

            foreach (var segment in path.GetSegments())
            {
                if (segment == null)
                {
                    continue;
                }

                // Ramp numbers that are links are skipped. Connector ramps are added with the
                // path's entry type even when their end links are not referenced.
                foreach (var rampID in segment.Ramps.Select(ramp => ramp.ID))
                {
                    if (!Network.IsConnector(rampID))
                    {
                        continue;
                    }

                    referencedConnectorIDs.Add(rampID);
                    AddPathType(connectorPathTypes, rampID, pathPathType);
                }
            }
        }
    }

    /// <summary>
    /// The set is created the first time an ID is seen, so the dictionaries only ever hold IDs with
    /// at least one type.
    /// </summary>
    private static void AddPathType(Dictionary<long, HashSet<FreewayPathType>> pathTypesByID, long elementID, FreewayPathType pathType)
    {
        if (!pathTypesByID.TryGetValue(elementID, out var types))
        {
            types = new HashSet<FreewayPathType>();
            pathTypesByID[elementID] = types;
        }

        types.Add(pathType);
    }

    private static void AddPathTypes(Dictionary<long, HashSet<FreewayPathType>> pathTypesByID, long elementID, IEnumerable<FreewayPathType> pathTypes)
    {
        // A null type sequence adds nothing and creates no entry.
        foreach (var pathType in pathTypes ?? Enumerable.Empty<FreewayPathType>())
        {
            AddPathType(pathTypesByID, elementID, pathType);
        }
    }

    /// <summary>
    /// An ID tagged with both ExpressLanes and CD appears in both results.
    /// </summary>
    private static HashSet<long> GetLinkAndConnectorIdentifiersForPathType(Dictionary<long, HashSet<FreewayPathType>> pathTypesByID, FreewayPathType requestedPathType)
    {
        return new HashSet<long>(
            pathTypesByID
                .Where(pair => pair.Value.Contains(requestedPathType))    // scope guidance to one lane-specific path type
                .Select(pair => pair.Key));
    }

    private void AddLinkGeometryEdges(AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph, long linkID)
    {
        if (!Network.Links.TryGetValue(linkID, out var link) || link?.GetSections() == null)
        {
            return;
        }

        for (int polyPointIndex = 0; polyPointIndex < link.GetSections().Count; polyPointIndex++)
        {
            var vertex = link.GetSections().Values[polyPointIndex];        // keep the full visible link geometry, not only the chord between endpoints
            graph.AddVertex(vertex);

            if (polyPointIndex == 0)
            {
                continue;
            }

            var previousVertex = link.GetSections().Values[polyPointIndex - 1];        // create one edge per polyline segment
            // The edge weight is the distance difference between consecutive sections. Sections at
            // 0, 40 and 100, in that order, give two edges weighted 40 and 60. A link with a
            // single section adds a vertex but no edge.
            graph.AddEdge(new TaggedEdge<LocationDistance, LinkSegment>(previousVertex, vertex, new LinkSegment(link, vertex.Distance - previousVertex.Distance, null, 0d, null)));
        }
    }

    private void AddConnectorTrajectoryEdges(AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph, long connectorID)
    {
        if (!Network.Connectors.TryGetValue(connectorID, out var connector) || connector == null)
        {
            return;
        }

        if (!TryGetConnectorStartAndEndVertices(connector, out var startVertex, out var endVertex))       // use the connector's positions on its from and to links
        {
            return;
        }

        // The vertices are added before the edge. The start vertex is the from-link's own section
        // object, which ties this edge to that link's polyline.
        graph.AddVertex(startVertex);
        graph.AddVertex(endVertex);
        graph.AddEdge(new TaggedEdge<LocationDistance, LinkSegment>(startVertex, endVertex, new LinkSegment(connector, GetPhysicalLength(connector), null, 0d, null)));
    }

    private bool TryGetConnectorStartAndEndVertices(SegmentProfile connector, out LocationDistance startVertex, out LocationDistance endVertex)
    {
        startVertex = null;    // set output in all paths
        endVertex = null;      // set output in all paths

        if (!Network.Links.TryGetValue(connector.StartTick(), out var fromLink) || !Network.Links.TryGetValue(connector.EndTick(), out var toLink))
        {
            return false;
        }

        // Distances must match section keys exactly. If the start is found but the end is not,
        // startVertex stays set while the method returns false, so callers use the outputs only on
        // true.
        return fromLink.GetSections().TryGetValue(connector.StartDistance(), out startVertex)
            && toLink.GetSections().TryGetValue(connector.EndDistance(), out endVertex);
    }

    private double GetPhysicalLength(SegmentProfile connector)
    {
        // The connector edge weight is the connector's Length passed through ComputeEffectiveCost
        // together with the project's BuildPathAllowInternalConnectors setting.
        return VISSIMNetwork.ComputeEffectiveCost(connector, connector.Length, VHelper.Properties.Settings.Default.BuildPathAllowInternalConnectors);
    }

    private List<EndpointPair> CreateOdZoneConnectorInfos(AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, LinkSegment>> graph, IEnumerable<NetworkElement> odZoneConnectors)
    {
        var odConnectorInfos = new List<EndpointPair>();

        foreach (var connector in odZoneConnectors ?? Enumerable.Empty<NetworkElement>())
        {
            if (connector == null)
            {
                continue;
            }

            // The two roles are independent: an element accepting only origins gets a null end
            // vertex, and one accepting neither is skipped.
            var startVertex = connector.AcceptsOrigin() ? CreateOdStartVertex(connector) : null;
            var endVertex = connector.AcceptsDestination() ? CreateOdEndVertex(connector) : null;

            if (startVertex == null && endVertex == null)
            {
                continue;
            }

            // Adding the vertex here keeps it in the graph even when its link contributed no
            // edges.
            if (startVertex != null)
            {
                graph.AddVertex(startVertex);
            }

            if (endVertex != null)
            {
                graph.AddVertex(endVertex);
            }

            odConnectorInfos.Add(new EndpointPair(connector, startVertex, endVertex));
        }

        return odConnectorInfos;
    }

    private LocationDistance CreateOdStartVertex(NetworkElement connector)
    {
        // Fallback order: the element's explicit connector endpoint, then the zone connector's
        // start position on its from-link, then distance 0 on the element's own link. The result
        // is null if that link is unknown.
        var endpointVertex = GetConnectorEndpointVertex(connector);

        if (endpointVertex != null)
        {
            return endpointVertex;
        }

        if (Network.Connectors.TryGetValue(connector.GetLinkNumber(), out var zoneConnector) && zoneConnector != null
            && Network.Links.TryGetValue(zoneConnector.StartTick(), out var fromLink)
            && fromLink.GetSections().TryGetValue(zoneConnector.StartDistance(), out var vertex))
        {
            return vertex;
        }

        // without a connector position, start at the beginning of the element's link
        return Network.Links.TryGetValue(connector.LinkId, out var link) ? link.GetSections()[0d] : null;
    }

    private LocationDistance CreateOdEndVertex(NetworkElement connector)
    {
        // Mirrors the start lookup, using the connector's end position on its to-link and then the
        // section keyed by the element's link Length.
        var endpointVertex = GetConnectorEndpointVertex(connector);

        if (endpointVertex != null)
        {
            return endpointVertex;
        }

        if (Network.Connectors.TryGetValue(connector.GetLinkNumber(), out var zoneConnector) && zoneConnector != null
            && Network.Links.TryGetValue(zoneConnector.EndTick(), out var toLink)
            && toLink.GetSections().TryGetValue(zoneConnector.EndDistance(), out var vertex))
        {
            return vertex;
        }

        // without a connector position, end at the end of the element's link
        return Network.Links.TryGetValue(connector.LinkId, out var link) ? link.GetSections()[link.Length] : null;
    }

    private LocationDistance GetConnectorEndpointVertex(NetworkElement element)
    {
        if (element == null || element.GetEndpoint() == CorridorODZoneConnectorEndpoint.None)
        {
            return null;
        }

        if (!Network.Connectors.TryGetValue(element.GetLinkNumber(), out var connector) || connector == null)
        {
            return null;
        }

        // FromLink selects the connector's start link and start distance; any other non-None
        // endpoint selects its end link and end distance. For a connector from link 10 at 95 to
        // link 20 at 0, FromLink yields link 10's section at 95. Any missing piece returns null
        // rather than throwing.
        bool fromLink = element.GetEndpoint() == CorridorODZoneConnectorEndpoint.FromLink;
        long linkID = fromLink ? connector.StartTick() : connector.EndTick();
        double distance = fromLink ? connector.StartDistance() : connector.EndDistance();

        if (!Network.Links.TryGetValue(linkID, out var link) || link?.GetSections() == null)
        {
            return null;
        }

        return link.GetSections().TryGetValue(distance, out var vertex) ? vertex : null;
    }
}
