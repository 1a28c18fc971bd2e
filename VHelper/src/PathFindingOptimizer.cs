/*
 * Builds a directed QuickGraph route graph from a VISSIM network, and defines two small data
 * holders. In BuildGraph, links and connectors are gathered from a corridor definition's paths,
 * path connections, connectors joining gathered links, and segment ramps, each tagged with the
 * path types that brought it in. Link shape edges, connector edges and corridor endpoint vertices
 * are then added, and the result goes to a RouteFinder. BuildFromSegments works instead on every
 * network link, or a given subset, that the given elements do not tie down. Both call
 * EnsureNavigationVertices first, because every vertex is looked up in a link's sections by
 * distance. PathSummary.Create turns a distribution's entries into PathItems.
 */
using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using VHelper;
using VHelper.Properties;

public sealed partial class CorridorGraphBuilder
{
    /// <summary>
    /// Source of every link and connector lookup; set once, never null after construction.
    /// </summary>
    private readonly VISSIMNetwork _network;

    public CorridorGraphBuilder(VISSIMNetwork network)
    {
        _network = network ?? throw new ArgumentNullException(nameof(network));
    }

    /// <summary>
    /// Collects corridor components into id sets and per-id path type maps, builds the graph from
    /// them, and returns a RouteFinder with the express-lane and CD subsets split out.
    /// </summary>
    public RouteFinder BuildGraph(CorridorPathSet definition)
    {
        if (definition == null) throw new ArgumentNullException(nameof(definition));

        // Runs before any lookup, since link shape edges, connector edges and endpoints all
        // resolve vertices through each link's GetSections().
        _network.EnsureNavigationVertices();

        var includedLinkIds = new HashSet<long>();
        var includedConnectorIds = new HashSet<long>();
        // Per link or connector id, every FreewayPathType that included it; one id can carry
        // several types.
        var linkPathTypes = new Dictionary<long, HashSet<FreewayPathType>>();
        var connectorPathTypes = new Dictionary<long, HashSet<FreewayPathType>>();

        // Paths and path connections run before the connector passes, because
        // AddConnectorsBetweenIncludedLinks only sees links already in includedLinkIds and copies
        // their types from linkPathTypes.
        AddPathComponents(definition, includedLinkIds, includedConnectorIds, linkPathTypes, connectorPathTypes);
        AddPathConnectionComponents(definition, includedLinkIds, includedConnectorIds, linkPathTypes, connectorPathTypes);

        AddConnectorsBetweenIncludedLinks(includedLinkIds, includedConnectorIds, linkPathTypes, connectorPathTypes);
        // Ramp connectors are added whether or not their links were included, and take the type of
        // the path whose segment lists them.
        AddConnectorsForIncludedLinks(definition, includedConnectorIds, connectorPathTypes);

        // The true argument lets the graph hold parallel edges between the same two vertices.
        var graph = new AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>>(true);
        foreach (var linkId in includedLinkIds)
            AddLinkShapeGraph(graph, linkId);
        foreach (var connectorId in includedConnectorIds)
            AddConnectorEdgeGraph(graph, connectorId);

        // Endpoint vertices are added to the graph here, so they exist even when no link or
        // connector edge touches them.
        var endpoints = BuildCorridorEndpointCoordinates(graph, definition.GetSegments());
        // A link tagged with both ExpressLanes and CD appears in both subsets; untagged ids are in
        // the included sets only.
        return new RouteFinder(
            graph,
            endpoints,
            includedLinkIds,
            includedConnectorIds,
            UsedLinks(linkPathTypes, FreewayPathType.ExpressLanes),
            UsedLinks(connectorPathTypes, FreewayPathType.ExpressLanes),
            UsedLinks(linkPathTypes, FreewayPathType.CD),
            UsedLinks(connectorPathTypes, FreewayPathType.CD));
    }

    /// <summary>
    /// Builds a graph from the links that none of the given elements refer to, bridging into it
    /// with the connectors that cross its edge. The express-lane and CD sets are left empty. The
    /// connectors sequence itself must not be null, since LINQ's Where throws on a null source.
    /// </summary>
    public RouteFinder BuildFromSegments(IEnumerable<NetworkElement> connectors, ISet<long> includedLinkIds, ISet<long> includedConnectorIds)
    {
        _network.EnsureNavigationVertices();

        var connectorList = connectors.Where(c => c != null).ToList();
        // Links excluded from the optional graph: each element's LinkId, the GetLinkNumber of
        // elements with an endpoint, and the ids in includedConnectorIds.
        var requiredEndpointLinkIds = new HashSet<long>(connectorList.Select(c => c.LinkId));
        foreach (var spanId in connectorList.Where(c => c.GetEndpoint() != CorridorODZoneConnectorEndpoint.None).Select(c => c.GetLinkNumber()))
            requiredEndpointLinkIds.Add(spanId);

        if (includedConnectorIds != null)
            requiredEndpointLinkIds.UnionWith(includedConnectorIds);

        // A null includedLinkIds means every network link is a candidate.
        var optionalLinkIds = new HashSet<long>(_network.Links.Keys.Where(linkId =>
            (includedLinkIds == null || includedLinkIds.Contains(linkId)) && !requiredEndpointLinkIds.Contains(linkId)));
        // A connector qualifies if either its GetLinkId or its GetSourceId side is an optional
        // link.
        var optionalConnectorIds = new HashSet<long>(_network.Connectors.Values
            .Where(c => c != null && (optionalLinkIds.Contains(c.GetLinkId()) || optionalLinkIds.Contains(c.GetSourceId())))
            .Select(c => c.ID));

        var graph = new AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>>(true);
        foreach (var linkId in optionalLinkIds)
            AddLinkShapeGraph(graph, linkId);

        var connectorEdges = new List<SegmentEntry>();
        var usedOptionalConnectorIds = new HashSet<long>();
        foreach (var connectorId in optionalConnectorIds)
        {
            var connector = _network.Connectors[connectorId];

            // fromOutside means the connector's GetLinkId side is not an optional link; toOutside
            // is the same test for its GetSourceId side.
            bool fromOutside = !optionalLinkIds.Contains(connector.GetLinkId());
            bool toOutside = !optionalLinkIds.Contains(connector.GetSourceId());
            // Connectors with both sides inside become ordinary connector edges and need no
            // endpoint entries.
            if (!fromOutside && !toOutside)
            {
                AddConnectorEdgeGraph(graph, connectorId);
                continue;
            }

            if (fromOutside && toOutside)
                continue;

            // Connectors whose end sections cannot be resolved are dropped and not marked used, so
            // their elements fall through to the generic endpoint resolution below.
            if (!TryResolveConnectorEndpoint(connector, out var fromCoordinate, out var toCoordinate))
                continue;

            if (fromOutside)
                fromCoordinate = new LocationDistance(fromCoordinate.Distance, fromCoordinate.Location);
            if (toOutside)
                toCoordinate = new LocationDistance(toCoordinate.Distance, toCoordinate.Location);

            graph.AddVertex(fromCoordinate);
            graph.AddVertex(toCoordinate);
            graph.AddEdge(new TaggedEdge<LocationDistance, SpanSection>(
                fromCoordinate,
                toCoordinate,
                new SpanSection(connector, BuildPathCost(connector), null, 0d, null)));

            // Marked so that elements naming this connector are not resolved a second time in the
            // AddRange call below.
            usedOptionalConnectorIds.Add(connectorId);

            // Each element naming this connector gets an entry whose origin is set only on the
            // outside from-side and whose destination is set only on the outside to-side. Each is
            // also set only when the element accepts that role.
            foreach (var node in connectorList.Where(c => c.GetLinkNumber() == connectorId))
            {
                connectorEdges.Add(new SegmentEntry(
                    node,
                    fromOutside && node.AcceptsOrigin() ? fromCoordinate : null,
                    toOutside && node.AcceptsDestination() ? toCoordinate : null));
            }
        }

        // Elements whose connector was not bridged above are resolved through
        // ResolveOriginCoordinate and ResolveDestinationCoordinate instead.
        connectorEdges.AddRange(BuildCorridorEndpointCoordinates(
            graph,
            connectorList.Where(c => !usedOptionalConnectorIds.Contains(c.GetLinkNumber()))));

        return new RouteFinder(
            graph,
            connectorEdges,
            optionalLinkIds,
            optionalConnectorIds,
            new long[0],
            new long[0],
            new long[0],
            new long[0]);
    }

    /// <summary>
    /// Reports whether a connector turns back on itself. It compares the from link's direction at
    /// GetPosition with the to link's direction at GetSpeed. Any missing link, a polyline shorter
    /// than two points or a null input gives false.
    /// </summary>
    internal static bool IsUturnConnector(VISSIMNetwork network, RoadSegment connector)
    {
        if (network == null || connector == null)
            return false;

        if (!network.Links.TryGetValue(connector.GetLinkId(), out var fromLink) ||
            !network.Links.TryGetValue(connector.GetSourceId(), out var toLink) ||
            fromLink.GetPolyline() == null ||
            toLink.GetPolyline() == null ||
            fromLink.GetPolyline().Count < 2 ||
            toLink.GetPolyline().Count < 2)
        {
            return false;
        }

        var fromDirection = fromLink.GetVectorAtDistance(connector.GetPosition());
        var toDirection = toLink.GetVectorAtDistance(connector.GetSpeed());
        // A zero-length direction vector has no angle, so it counts as not a U-turn.
        if (fromDirection.LengthSquared <= 1e-12 || toDirection.LengthSquared <= 1e-12)
            return false;

        // Vector.AngleBetween gives signed degrees in [-180, 180]; the absolute value makes left
        // and right turns alike. Example: (1,0) to (-1,0.1) gives about 174.3, which is at least
        // 160, so true.
        var angleChange = Math.Abs(Vector.AngleBetween(fromDirection, toDirection));
        return angleChange >= 160.0;
    }

    /// <summary>
    /// For each path, includes the ids in its link/connector sequence and the LinkID of each
    /// segment that is a network link. All of them are tagged with the path's entry-path type, or
    /// the enum default when it has no entry path.
    /// </summary>
    private void AddPathComponents(
        CorridorPathSet definition,
        HashSet<long> includedLinkIds,
        HashSet<long> includedConnectorIds,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        foreach (var path in definition.Paths ?? Enumerable.Empty<FreewayPathRecord>())
        {
            if (path == null)
                continue;

            var pathType = path.GetEntryPath() != null
                ? path.GetEntryPath().PathType
                : default(FreewayPathType);

            AddConnectorSequenceComponents(path.Path, new[] { pathType }, includedLinkIds, includedConnectorIds, linkPathTypes, connectorPathTypes);

            if (path.GetSegments() == null)
                continue;

            foreach (var segment in path.GetSegments())
            {
                if (segment != null && _network.IsLink(segment.LinkID))
                {
                    includedLinkIds.Add(segment.LinkID);
                    AddPathType(linkPathTypes, segment.LinkID, pathType);
                }
            }
        }
    }

    /// <summary>
    /// Includes the ids of each path connection's sequence, tagged with the types of both connected
    /// paths. If neither path id resolves, the ids are still included but get no type.
    /// </summary>
    private void AddPathConnectionComponents(
        CorridorPathSet definition,
        HashSet<long> includedLinkIds,
        HashSet<long> includedConnectorIds,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        var corridorDefinition = definition.Corridor;
        if (corridorDefinition?.PathConnections == null)
            return;

        foreach (var connection in corridorDefinition.PathConnections)
        {
            if (connection == null)
                continue;

            var connectionTypes = new List<FreewayPathType>();
            var fromPath = corridorDefinition.GetPathById(connection.FromPathId);
            var toPath = corridorDefinition.GetPathById(connection.ToPathId);
            if (fromPath != null)
                connectionTypes.Add(fromPath.PathType);
            // Avoids adding the same type twice when both paths share it; the HashSet in
            // AddPathType would absorb it anyway.
            if (toPath != null && !connectionTypes.Contains(toPath.PathType))
                connectionTypes.Add(toPath.PathType);

            AddConnectorSequenceComponents(
                connection.LinkConnectorSequence,
                connectionTypes,
                includedLinkIds,
                includedConnectorIds,
                linkPathTypes,
                connectorPathTypes);
        }
    }

    /// <summary>
    /// Sorts parsed ids into links or connectors; the link test runs first, and ids that are
    /// neither are ignored.
    /// </summary>
    private void AddConnectorSequenceComponents(
        string linkConnectorSequence,
        IEnumerable<FreewayPathType> pathTypes,
        HashSet<long> includedLinkIds,
        HashSet<long> includedConnectorIds,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        foreach (var id in ParseConnectorSequence(linkConnectorSequence))
        {
            if (_network.IsLink(id))
            {
                includedLinkIds.Add(id);
                AddPathTypes(linkPathTypes, id, pathTypes);
            }
            else if (_network.IsConnector(id))
            {
                includedConnectorIds.Add(id);
                AddPathTypes(connectorPathTypes, id, pathTypes);
            }
        }
    }

    /// <summary>
    /// The ids of a space-separated link and connector sequence; a sequence that does not parse
    /// gives none.
    /// </summary>
    private static List<long> ParseConnectorSequence(string linkConnectorSequence)
    {
        return IdParser.TryParseIdList(linkConnectorSequence, out List<long> ids) ? ids : new List<long>();
    }

    /// <summary>
    /// Scans every network connector and includes those whose two sides are both included links.
    /// Each one inherits the union of both links' types. Example: from link tagged ExpressLanes and
    /// to link tagged CD gives a connector tagged with both.
    /// </summary>
    private void AddConnectorsBetweenIncludedLinks(
        HashSet<long> includedLinkIds,
        HashSet<long> includedConnectorIds,
        Dictionary<long, HashSet<FreewayPathType>> linkPathTypes,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        foreach (var connector in _network.Connectors.Values)
        {
            if (connector == null)
                continue;

            bool hasFrom = includedLinkIds.Contains(connector.GetLinkId());
            bool hasTo = includedLinkIds.Contains(connector.GetSourceId());
            if (!hasFrom || !hasTo)
                continue;

            includedConnectorIds.Add(connector.ID);
            if (linkPathTypes.TryGetValue(connector.GetLinkId(), out var fromTypes))
                AddPathTypes(connectorPathTypes, connector.ID, fromTypes);
            if (linkPathTypes.TryGetValue(connector.GetSourceId(), out var toTypes))
                AddPathTypes(connectorPathTypes, connector.ID, toTypes);
        }
    }

    /// <summary>
    /// Includes the ramp ids listed on each path segment that are network connectors, tagged with
    /// that path's entry-path type.
    /// </summary>
    private void AddConnectorsForIncludedLinks(
        CorridorPathSet definition,
        HashSet<long> includedConnectorIds,
        Dictionary<long, HashSet<FreewayPathType>> connectorPathTypes)
    {
        foreach (var path in definition.Paths ?? Enumerable.Empty<FreewayPathRecord>())
        {
            if (path?.GetSegments() == null)
                continue;

            var pathType = path.GetEntryPath() != null
                ? path.GetEntryPath().PathType
                : default(FreewayPathType);

            foreach (var segment in path.GetSegments())
            {
                if (segment?.Ramps == null)
                    continue;

                foreach (var rampId in segment.Ramps.Select(ramp => ramp.ID))
                {
                    if (_network.IsConnector(rampId))
                    {
                        includedConnectorIds.Add(rampId);
                        AddPathType(connectorPathTypes, rampId, pathType);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Creates the id's type set on first use; adding a type already present changes nothing.
    /// </summary>
    private static void AddPathType(Dictionary<long, HashSet<FreewayPathType>> pathTypes, long id, FreewayPathType pathType)
    {
        if (!pathTypes.TryGetValue(id, out var types))
        {
            types = new HashSet<FreewayPathType>();
            pathTypes[id] = types;
        }

        types.Add(pathType);
    }

    /// <summary>
    /// A null source adds nothing and creates no entry for the id.
    /// </summary>
    private static void AddPathTypes(Dictionary<long, HashSet<FreewayPathType>> pathTypes, long id, IEnumerable<FreewayPathType> sourceTypes)
    {
        foreach (var pathType in sourceTypes ?? Enumerable.Empty<FreewayPathType>())
            AddPathType(pathTypes, id, pathType);
    }

    /// <summary>
    /// Returns the ids whose type set contains the given type; it is used for connector maps too.
    /// </summary>
    private static HashSet<long> UsedLinks(Dictionary<long, HashSet<FreewayPathType>> pathTypes, FreewayPathType pathType)
    {
        return new HashSet<long>(pathTypes
            .Where(e => e.Value.Contains(pathType))
            .Select(e => e.Key));
    }

    /// <summary>
    /// Adds one vertex per section of the link, and an edge between each consecutive pair weighted
    /// by their distance gap. Example: sections at 0, 12.5 and 40 give edges of 12.5 and 27.5. An
    /// unknown link, or one with no sections, adds nothing.
    /// </summary>
    private void AddLinkShapeGraph(AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>> graph, long linkId)
    {
        if (!_network.Links.TryGetValue(linkId, out var link) || link?.GetSections() == null)
            return;

        for (int i = 0; i < link.GetSections().Count; i++)
        {
            var current = link.GetSections().Values[i];
            graph.AddVertex(current);

            if (i == 0)
                continue;

            var previous = link.GetSections().Values[i - 1];
            graph.AddEdge(new TaggedEdge<LocationDistance, SpanSection>(
                previous,
                current,
                new SpanSection(link, current.Distance - previous.Distance, null, 0d, null)));
        }
    }

    /// <summary>
    /// Adds one edge from the connector's from vertex to its to vertex, costed by BuildPathCost; it
    /// is skipped when either end cannot be resolved.
    /// </summary>
    private void AddConnectorEdgeGraph(AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>> graph, long connectorId)
    {
        if (!_network.Connectors.TryGetValue(connectorId, out var connector) || connector == null)
            return;

        if (!TryResolveConnectorEndpoint(connector, out var fromCoordinate, out var toCoordinate))
            return;

        graph.AddVertex(fromCoordinate);
        graph.AddVertex(toCoordinate);
        graph.AddEdge(new TaggedEdge<LocationDistance, SpanSection>(
            fromCoordinate,
            toCoordinate,
            new SpanSection(connector, BuildPathCost(connector), null, 0d, null)));
    }

    /// <summary>
    /// The from vertex is the from link's section keyed at GetPosition, and the to vertex is the to
    /// link's section keyed at GetSpeed. Both need an exact key match, and both outs are null on
    /// failure.
    /// </summary>
    private bool TryResolveConnectorEndpoint(RoadSegment connector, out LocationDistance from, out LocationDistance to)
    {
        from = null;
        to = null;

        if (!_network.Links.TryGetValue(connector.GetLinkId(), out var fromLink) ||
            !_network.Links.TryGetValue(connector.GetSourceId(), out var toLink))
            return false;

        return fromLink.GetSections().TryGetValue(connector.GetPosition(), out from) &&
               toLink.GetSections().TryGetValue(connector.GetSpeed(), out to);
    }

    /// <summary>
    /// Connectors between different links, or on one link with GetPosition greater than GetSpeed,
    /// cost their Length. Other same-link connectors are flagged internal and cost ten times Length
    /// when the setting allows them, else 1e9. Example: Length 20, positions 5 and 50 gives 200 or
    /// 1e9.
    /// </summary>
    private double BuildPathCost(RoadSegment connector)
    {
        if (connector.GetLinkId() != connector.GetSourceId())
            return connector.Length;

        if (connector.GetPosition() > connector.GetSpeed())
            return connector.Length;

        // This flag is a side effect on the shared network object and stays set after the graph is
        // built.
        connector.SetInternal(true);
        return Settings.Default.BuildPathAllowInternalConnectors ? 10d * connector.Length : 1e9;
    }

    /// <summary>
    /// Resolves origin and destination vertices for each element that accepts them, adds them to
    /// the graph, and keeps an entry only when at least one resolved.
    /// </summary>
    private List<SegmentEntry> BuildCorridorEndpointCoordinates(
        AdjacencyGraph<LocationDistance, TaggedEdge<LocationDistance, SpanSection>> graph,
        IEnumerable<NetworkElement> sequence)
    {
        var endpoints = new List<SegmentEntry>();

        foreach (var item in sequence ?? Enumerable.Empty<NetworkElement>())
        {
            if (item == null)
                continue;

            var origin = item.AcceptsOrigin() ? ResolveOriginCoordinate(item) : null;
            var destination = item.AcceptsDestination() ? ResolveDestinationCoordinate(item) : null;
            if (origin == null && destination == null)
                continue;

            if (origin != null)
                graph.AddVertex(origin);
            if (destination != null)
                graph.AddVertex(destination);

            endpoints.Add(new SegmentEntry(item, origin, destination));
        }

        return endpoints;
    }

    /// <summary>
    /// Tries the element's explicit connector endpoint first. Next it tries the from-side section
    /// of the connector named by GetLinkNumber. Last, it falls back to the section at distance 0 on
    /// the element's own LinkId; an unknown link gives null.
    /// </summary>
    private LocationDistance ResolveOriginCoordinate(NetworkElement node)
    {
        var direct = ResolveConnectorEndpointCoordinate(node);
        if (direct != null)
            return direct;

        if (_network.Connectors.TryGetValue(node.GetLinkNumber(), out var connector) && connector != null &&
            _network.Links.TryGetValue(connector.GetLinkId(), out var fromLink) &&
            fromLink.GetSections().TryGetValue(connector.GetPosition(), out var fromPoint))
        {
            return fromPoint;
        }

        return _network.Links.TryGetValue(node.LinkId, out var link)
            ? link.GetSections()[0d]
            : null;
    }

    /// <summary>
    /// Mirrors ResolveOriginCoordinate on the to side. The final fallback is the section keyed at
    /// the link's Length, which is its end.
    /// </summary>
    private LocationDistance ResolveDestinationCoordinate(NetworkElement node)
    {
        var direct = ResolveConnectorEndpointCoordinate(node);
        if (direct != null)
            return direct;

        if (_network.Connectors.TryGetValue(node.GetLinkNumber(), out var connector) && connector != null &&
            _network.Links.TryGetValue(connector.GetSourceId(), out var toLink) &&
            toLink.GetSections().TryGetValue(connector.GetSpeed(), out var toPoint))
        {
            return toPoint;
        }

        return _network.Links.TryGetValue(node.LinkId, out var link)
            ? link.GetSections()[link.Length]
            : null;
    }

    /// <summary>
    /// Returns the section at the connector end chosen by the element's endpoint. FromLink uses the
    /// from link at GetPosition; any other value besides None uses the to link at GetSpeed. Any
    /// failed lookup gives null.
    /// </summary>
    private LocationDistance ResolveConnectorEndpointCoordinate(NetworkElement node)
    {
        if (node == null || node.GetEndpoint() == CorridorODZoneConnectorEndpoint.None)
            return null;

        if (!_network.Connectors.TryGetValue(node.GetLinkNumber(), out var connector) || connector == null)
            return null;

        bool atFromLink = node.GetEndpoint() == CorridorODZoneConnectorEndpoint.FromLink;
        long refLinkId = atFromLink ? connector.GetLinkId() : connector.GetSourceId();
        double position = atFromLink ? connector.GetPosition() : connector.GetSpeed();

        if (!_network.Links.TryGetValue(refLinkId, out var refLink) || refLink?.GetSections() == null)
            return null;

        return refLink.GetSections().TryGetValue(position, out var vertex) ? vertex : null;
    }
}

/// <summary>
/// Holds a named target value for a network element. Only the locked flag can change after
/// construction.
/// </summary>
internal sealed class TargetDescriptor
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string _name;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private TransferKind _source;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private double _target;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long _elementId;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool _isActive;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private bool _isLocked;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<int> _indices;

    /// <summary>
    /// A null name is stored as empty; indices start as a new empty list.
    /// </summary>
    public TargetDescriptor(string name, TransferKind kind, double target, long elementId = 0, bool isActive = false)
    {
        Name = name ?? string.Empty;
        SetSource(kind);
        Target = target;
        ElementId = elementId;
        SetActive(isActive);
        SetIndices(new List<int>());
    }

    public string Name
    {
        get { return _name; }
        private set { _name = value; }
    }

    public TransferKind GetSource()
    {
        return _source;
    }

    private void SetSource(TransferKind value)
    {
        _source = value;
    }

    public double Target
    {
        get { return _target; }
        private set { _target = value; }
    }

    public long ElementId
    {
        get { return _elementId; }
        private set { _elementId = value; }
    }

    public bool IsActive()
    {
        return _isActive;
    }

    private void SetActive(bool value)
    {
        _isActive = value;
    }

    public bool IsLocked()
    {
        return _isLocked;
    }

    public void SetLocked(bool value)
    {
        _isLocked = value;
    }

    /// <summary>
    /// Returns the stored list itself, so callers add indices to it in place.
    /// </summary>
    public List<int> GetIndices()
    {
        return _indices;
    }

    private void SetIndices(List<int> value)
    {
        _indices = value;
    }
}

/// <summary>
/// Holds a numbered, named path with its items.
/// </summary>
public sealed class PathSummary
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int _index;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int _id;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private string _name;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.Collections.Generic.IReadOnlyList<PathItem> _items;

    public PathSummary()
    {
    }

    /// <summary>
    /// Number reads and writes the _index field.
    /// </summary>
    public int Number
    {
        get { return _index; }
        set { _index = value; }
    }
    public int ID
    {
        get { return _id; }
        set { _id = value; }
    }
    public string Name
    {
        get { return _name; }
        set { _name = value; }
    }

    public System.Collections.Generic.IReadOnlyList<PathItem> GetItems()
    {
        return _items;
    }

    public void SetItems(System.Collections.Generic.IReadOnlyList<PathItem> items)
    {
        _items = items;
    }

    /// <summary>
    /// Builds one PathItem per distribution entry, passing the entry's zero-based position and the
    /// shared groups dictionary. It then copies the index, ID and Name into a new summary.
    /// </summary>
    public static PathSummary Create(
        int index,
        Model2D3DDistribution path,
        System.Collections.Generic.IDictionary<int, NamedGroup> groups)
    {
        var items = System.Linq.Enumerable.ToList(
            System.Linq.Enumerable.Select(path.GetEntries(), (record, position) => new PathItem(record, position, groups)));

        var summary = new PathSummary
        {
            Number = index,
            ID = path.ID,
            Name = path.Name
        };
        summary.SetItems(items);
        return summary;
    }
}
