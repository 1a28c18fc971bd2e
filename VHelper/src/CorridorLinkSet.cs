/*
 * Gathers the link IDs of a freeway corridor into several sets. Build fills the path sets from
 * each path's entry sequence and segments, and keeps express-lane paths in a set of their own.
 * When a network is present, Build also splits each corridor connection's parsed ID list into
 * connectors and links, and copies express-lane connections into the edge sets. GetLinksForPath
 * returns, and caches, a fuller set for one path that also includes the path's own link list.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal sealed partial class CorridorLinkSet
{
    private readonly VISSIMNetwork network;

    /// <summary>
    /// Filled on demand by GetLinksForPath; entries are never removed.
    /// </summary>
    private readonly Dictionary<FreewayPathRecord, HashSet<long>> linksByPath = new Dictionary<FreewayPathRecord, HashSet<long>>();

    private readonly HashSet<long> pathLinks = new HashSet<long>();

    private readonly HashSet<long> expressLanePathLinks = new HashSet<long>();

    private readonly HashSet<long> corridorConnectorLinks = new HashSet<long>();

    private readonly HashSet<long> corridorLinks = new HashSet<long>();

    private readonly HashSet<long> corridorConnectorEdgeLinks = new HashSet<long>();

    private readonly HashSet<long> corridorEdgeLinks = new HashSet<long>();

    /// <summary>
    /// Private, so instances come only from Build.
    /// </summary>
    private CorridorLinkSet(VISSIMNetwork network)
    {
        this.network = network;
    }

    /// <summary>
    /// The getters return the live sets, which Build fills through them.
    /// </summary>
    public HashSet<long> GetPathLinks()
    {
        return pathLinks;
    }

    public HashSet<long> GetExpressLanePathLinks()
    {
        return expressLanePathLinks;
    }

    public HashSet<long> GetCorridorConnectorLinks()
    {
        return corridorConnectorLinks;
    }

    public HashSet<long> GetCorridorLinks()
    {
        return corridorLinks;
    }

    public HashSet<long> GetCorridorConnectorEdgeLinks()
    {
        return corridorConnectorEdgeLinks;
    }

    public HashSet<long> GetCorridorEdgeLinks()
    {
        return corridorEdgeLinks;
    }

    internal static CorridorLinkSet Build(VISSIMNetwork network, CorridorPathSet pathSet)
    {
        CorridorLinkSet linkSet = new CorridorLinkSet(network);

        foreach (FreewayPathRecord path in pathSet.Paths ?? Enumerable.Empty<FreewayPathRecord>())
        {
            // Passing false leaves path.Path out, so only entry-path and segment links are
            // collected.
            AddPathLinks(linkSet.GetPathLinks(), network, path, false);

            if (path?.GetEntryPath()?.PathType == FreewayPathType.ExpressLanes)
            {
                AddPathLinks(linkSet.GetExpressLanePathLinks(), network, path, false);
            }
        }

        // Without a network only the path sets are filled, and the connection sets stay empty.
        if (network == null)
        {
            return linkSet;
        }

        FreewayCorridorDefinition corridor = pathSet.Corridor;

        foreach (FreewayPathConnectionDefinition connection in GetConnections(corridor, false))
        {
            // Connections whose sequence cannot be parsed are skipped without error.
            if (!IdParser.TryParseIdList(connection.LinkConnectorSequence, out List<long> linkIds))
            {
                continue;
            }

            bool isExpressLane = CorridorZoneBuilder.IsExpressLaneConnection(corridor, connection);

            // The same parsed list feeds both loops: connector IDs come from
            // CorridorZoneBuilder.FilterConnectorLinks, and the loop below keeps only IDs that
            // network.IsLink accepts.
            foreach (long connectorId in CorridorZoneBuilder.FilterConnectorLinks(network, linkIds))
            {
                linkSet.GetCorridorConnectorLinks().Add(connectorId);

                if (isExpressLane)
                {
                    linkSet.GetCorridorConnectorEdgeLinks().Add(connectorId);
                }
            }

            foreach (long linkId in linkIds)
            {
                if (!network.IsLink(linkId))
                {
                    continue;
                }

                linkSet.GetCorridorLinks().Add(linkId);

                if (isExpressLane)
                {
                    linkSet.GetCorridorEdgeLinks().Add(linkId);
                }
            }
        }

        return linkSet;
    }

    /// <summary>
    /// A null network or path gives a new empty set that is not cached. The first call for a path
    /// builds its set with includePathLinks set to true and stores it, and later calls return that
    /// same stored instance.
    /// </summary>
    internal HashSet<long> GetLinksForPath(FreewayPathRecord path)
    {
        if (network == null || path == null)
        {
            return new HashSet<long>();
        }

        if (!linksByPath.TryGetValue(path, out HashSet<long> links))
        {
            links = new HashSet<long>();
            AddPathLinks(links, network, path, true);
            linksByPath[path] = links;
        }

        return links;
    }

    /// <summary>
    /// Adds to target and never clears it, so callers can merge several paths into one set. Null
    /// segments and segments with LinkID zero or below are skipped.
    /// </summary>
    private static void AddPathLinks(HashSet<long> target, VISSIMNetwork network, FreewayPathRecord path, bool includePathLinks)
    {
        if (path == null)
        {
            return;
        }

        if (includePathLinks)
        {
            foreach (long linkId in IdParser.LinkIdsOnNetwork(network, path.Path))
            {
                target.Add(linkId);
            }
        }

        if (path.GetEntryPath() != null)
        {
            foreach (long linkId in IdParser.LinkIdsOnNetwork(network, path.GetEntryPath().LinkConnectorSequence))
            {
                target.Add(linkId);
            }
        }

        foreach (FreewaySegment segment in path.GetSegments() ?? Enumerable.Empty<FreewaySegment>())
        {
            if (segment != null && segment.LinkID > 0L)
            {
                target.Add(segment.LinkID);
            }
        }
    }
}
