/*
 * Produces the zone candidates themselves. Every route ends in AddCandidateFromLinkId, which
 * either merges into the shared dictionary keyed by zone id or adds to it, drawing new ids from
 * the shared nextZoneId counter. For each path, its first and last ids, its ramp connectors and
 * its min and max link ids yield origins or destinations. Across the corridor, express-lane path
 * connections replace any candidates on their links with a paired exit and entry, and connectors
 * that move traffic between corridor paths are split into a destination and a hidden origin. Pairs
 * are linked by storing each partner's zone id through SetLanes, which ResolveZoneAssignments
 * later remaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using VHelper;
using Views;

internal static partial class CorridorZoneBuilder
{
    /// <summary>
    /// When an end id is a link that no other path-link element joins at that end, as judged by
    /// ShouldLinksConnect, the link itself becomes the external origin or destination. Otherwise
    /// the id is handed to AddCandidateFromLinkEndpoint, which acts only if the id is a connector.
    /// </summary>
    private static void AddConnectorContinuationCandidates(VISSIMNetwork network, FreewayPathRecord generatedPath, IList<long> pathConnectorIds, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        var firstConnectorId = pathConnectorIds.First();
        var lastConnectorId = pathConnectorIds.Last();
        // HasConnectedCorridorSegment returns false for ids outside the path links, so such a link
        // always counts as an open end here.
        var startExternalRoadOk = network.IsLink(firstConnectorId) && !HasConnectedCorridorSegment(network, firstConnectorId, true, linkSet.GetPathLinks());
        if (startExternalRoadOk)
        {
            AddCandidateFromLinkId(network, generatedPath, firstConnectorId, firstConnectorId, ConnectionEnd.Origin, RuntimeGuard.Lookup(1924631802), TransferScope.External, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
        }
        else
        {
            AddCandidateFromLinkEndpoint(network, generatedPath, firstConnectorId, true, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, TransferScope.External);
        }

        var endExternalRoadOk = network.IsLink(lastConnectorId) && !HasConnectedCorridorSegment(network, lastConnectorId, false, linkSet.GetPathLinks());
        if (endExternalRoadOk)
        {
            AddCandidateFromLinkId(network, generatedPath, lastConnectorId, lastConnectorId, ConnectionEnd.Destination, RuntimeGuard.Lookup(1924631790), TransferScope.External, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
        }
        else
        {
            AddCandidateFromLinkEndpoint(network, generatedPath, lastConnectorId, false, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, TransferScope.External);
        }
    }

    /// <summary>
    /// Handles a connector at a path end. A connector that is a transfer becomes an internal
    /// transfer candidate on itself, whatever kind was passed in. A path connector that is not a
    /// transfer is skipped, because it is not a zone edge.
    /// </summary>
    private static void AddCandidateFromLinkEndpoint(VISSIMNetwork network, FreewayPathRecord generatedPath, long linkId, bool fromEnd, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId, TransferScope kind)
    {
        if (!network.Connectors.TryGetValue(linkId, out var source) || source == null)
        {
            return;
        }

        if (IsConnectorConnectorPathLink(source, linkSet))
        {
            kind = TransferScope.InternalTransfer;
        }
        else if (IsConnectorPathLink(source, linkSet))
        {
            return;
        }

        // External candidates sit on the link beyond the connector. Example: connector 500 with
        // StartTick 12 and EndTick 40 gives, at the path start, an origin on link 12 with link
        // number 500; as an internal transfer it stays on 500.
        var candidateLinkId = kind == TransferScope.InternalTransfer ? linkId : fromEnd ? source.StartTick() : source.EndTick();
        var sourceText = kind == TransferScope.InternalTransfer ? RuntimeGuard.Lookup(1924475868) : fromEnd ? RuntimeGuard.Lookup(1924631802) : RuntimeGuard.Lookup(1924631790);
        AddCandidateFromLinkId(network, generatedPath, candidateLinkId, linkId, fromEnd ? ConnectionEnd.Origin : ConnectionEnd.Destination, sourceText, kind, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
    }

    /// <summary>
    /// Turns each segment's ramp connectors into zones. On-ramps give origins at the link on the
    /// connector's start side, off-ramps give destinations at its end side, and a transfer
    /// connector stays on itself. Connector kinds that are neither on nor off add nothing.
    /// </summary>
    private static void AddLinkCandidates(VISSIMNetwork network, FreewayPathRecord generatedPath, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        if (generatedPath.GetSegments() == null)
        {
            return;
        }

        foreach (var segment in generatedPath.GetSegments())
        {
            if (segment == null)
            {
                continue;
            }

            foreach (var connector in segment.Ramps)
            {
                var linkId = connector.ID;
                if (!network.Connectors.TryGetValue(linkId, out var source) || source == null)
                {
                    continue;
                }

                var connectorKind = connector.Type;
                var internalTransfer = IsConnectorConnectorPathLink(source, linkSet);
                // A connector that joins corridor links but is not a transfer is ordinary freeway
                // geometry, not a ramp zone.
                if (!internalTransfer && IsConnectorPathLink(source, linkSet))
                {
                    continue;
                }

                var candidateKind = internalTransfer ? TransferScope.InternalTransfer : TransferScope.External;
                if (SignalStateChecks.IsOn(connectorKind))
                {
                    var origin = AddCandidateFromLinkId(network, generatedPath, internalTransfer ? linkId : source.StartTick(), linkId, ConnectionEnd.Origin, internalTransfer ? RuntimeGuard.Lookup(1924475868) : RuntimeGuard.Lookup(1924475700), candidateKind, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
                    // Only external ramp candidates get the connector kind as their order. A null
                    // result means the link id was not positive.
                    if (origin != null && !internalTransfer)
                    {
                        origin.SetOrder(connectorKind);
                    }
                }
                else if (SignalStateChecks.IsOff(connectorKind))
                {
                    var destination = AddCandidateFromLinkId(network, generatedPath, internalTransfer ? linkId : source.EndTick(), linkId, ConnectionEnd.Destination, internalTransfer ? RuntimeGuard.Lookup(1924475868) : RuntimeGuard.Lookup(1924475706), candidateKind, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
                    if (destination != null && !internalTransfer)
                    {
                        destination.SetOrder(connectorKind);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each connection that touches an express-lane path, picks an exit link and an entry link
    /// from the connection's sequence and drops candidates already on those links. It then adds a
    /// destination on the from path and an origin on the to path, paired with each other.
    /// </summary>
    private static void CopyConnectors(VISSIMNetwork network, CorridorPathSet path, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        if (network?.Connectors == null || path?.Corridor?.PathConnections == null)
        {
            return;
        }

        foreach (var pathConnection in path.Corridor.PathConnections)
        {
            if (pathConnection == null || string.IsNullOrWhiteSpace(pathConnection.LinkConnectorSequence))
            {
                continue;
            }

            if (!IsExpressLaneConnection(path.Corridor, pathConnection))
            {
                continue;
            }

            // Paths are found by the id of their entry path, which the connection's path ids name.
            // No match leaves null, which is passed on as the path.
            var fromPath = (path.Paths ?? Enumerable.Empty<FreewayPathRecord>()).FirstOrDefault(p => p?.GetEntryPath() != null && p.GetEntryPath().Id == pathConnection.FromPathId);
            var toPath = (path.Paths ?? Enumerable.Empty<FreewayPathRecord>()).FirstOrDefault(p => p?.GetEntryPath() != null && p.GetEntryPath().Id == pathConnection.ToPathId);
            if (!IdParser.TryParseIdList(pathConnection.LinkConnectorSequence, out var ids))
            {
                continue;
            }

            var connectionIds = ids.Where(id => IsCorridorConnectionLink(network, linkSet, id)).ToList();
            if (connectionIds.Count == 0)
            {
                continue;
            }

            // With one qualifying link, exit and entry are the same id, and only the FromLink and
            // ToLink endpoints tell the two candidates apart.
            var singleLink = connectionIds.Count == 1;
            var exitId = connectionIds.First();
            var entryId = connectionIds.Last();
            if (!singleLink)
            {
                var originLinks = linkSet.GetLinksForPath(fromPath);
                var destinationLinks = linkSet.GetLinksForPath(toPath);
                // FirstOrDefault yields 0 when nothing qualifies, and the positive checks below
                // then keep the default first or last id.
                var firstOnFromPath = connectionIds.FirstOrDefault(id => IsOriginConnectionLink(network, originLinks, id));
                var lastOnToPath = connectionIds.AsEnumerable().Reverse().FirstOrDefault(id => IsDestinationConnectionLink(network, destinationLinks, id));
                if (firstOnFromPath > 0)
                {
                    exitId = firstOnFromPath;
                }

                if (lastOnToPath > 0)
                {
                    entryId = lastOnToPath;
                }

                // Example: for ids [7, 8, 9], if 8 is both the first from-path link and the last
                // to-path link, exit and entry would both be 8, so the pair falls back to 7 and 9.
                if (exitId == entryId)
                {
                    exitId = connectionIds.First();
                    entryId = connectionIds.Last();
                }
            }

            var connectionLinkIds = new List<long>
            {
                exitId
            };
            if (entryId != exitId)
            {
                connectionLinkIds.Add(entryId);
            }

            // If any chosen link is already in use, the whole connection adds nothing and earlier
            // candidates stay.
            if (connectionLinkIds.Any(id => IsUsedConnectionLink(network, linkSet, id)))
            {
                continue;
            }

            // Removing first keeps the new transfer candidates from merging into ramp or end
            // candidates made earlier on the same links.
            RemoveCandidatesForLinks(candidates, connectionLinkIds);
            var exitCandidate = AddCandidateFromLinkId(network, fromPath, exitId, exitId, ConnectionEnd.Destination, RuntimeGuard.Lookup(1924475868), TransferScope.InternalTransfer, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, pathConnection.Id, singleLink ? CorridorODZoneConnectorEndpoint.FromLink : CorridorODZoneConnectorEndpoint.None);
            var entryCandidate = AddCandidateFromLinkId(network, toPath, entryId, entryId, ConnectionEnd.Origin, RuntimeGuard.Lookup(1924475868), TransferScope.InternalTransfer, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, pathConnection.Id, singleLink ? CorridorODZoneConnectorEndpoint.ToLink : CorridorODZoneConnectorEndpoint.None);
            // A null on either side leaves the other candidate unpaired.
            CopyInternalTransferOdme(exitCandidate, entryCandidate);
        }
    }

    /// <summary>
    /// Keys are collected into a list before removal, because removing from the dictionary while
    /// enumerating it would throw.
    /// </summary>
    private static void RemoveCandidatesForLinks(IDictionary<int, NetworkElement> candidates, IEnumerable<long> linkIds)
    {
        if (candidates == null || linkIds == null)
        {
            return;
        }

        var connectedIds = new HashSet<long>(linkIds);
        var zoneIds = candidates.Where(x => IsConnectedCandidate(x, connectedIds)).Select(x => x.Key).ToList();
        foreach (var zoneId in zoneIds)
        {
            candidates.Remove(zoneId);
        }
    }

    /// <summary>
    /// A link of the connection's sequence that the corridor link set holds.
    /// </summary>
    private static bool IsCorridorConnectionLink(VISSIMNetwork network, CorridorLinkSet linkSet, long id)
    {
        return network.IsLink(id) && linkSet.GetCorridorLinks().Contains(id);
    }

    private static bool IsOriginConnectionLink(VISSIMNetwork network, HashSet<long> originLinks, long id)
    {
        return network.IsLink(id) && originLinks.Contains(id);
    }

    private static bool IsDestinationConnectionLink(VISSIMNetwork network, HashSet<long> destinationLinks, long id)
    {
        return network.IsLink(id) && destinationLinks.Contains(id);
    }

    /// <summary>
    /// A corridor link already in use as a network entry: a vehicle input feeds it.
    /// </summary>
    private static bool IsUsedConnectionLink(VISSIMNetwork network, CorridorLinkSet linkSet, long id)
    {
        return linkSet.GetCorridorLinks().Contains(id) && network.VehicleInputs.Values.Any(input => input.LinkID == id);
    }

    private static bool IsConnectedCandidate(KeyValuePair<int, NetworkElement> candidate, HashSet<long> linkIds)
    {
        return candidate.Value != null && linkIds.Contains(candidate.Value.LinkId);
    }

    /// <summary>
    /// An internal transfer that is not yet split into its from and to ends.
    /// </summary>
    private static bool IsSplittableConnector(NetworkElement candidate)
    {
        return candidate != null && candidate.IsInternalTransfer() && candidate.GetEndpoint() == CorridorODZoneConnectorEndpoint.None;
    }

    private static void CopyInternalTransferOdme(NetworkElement a, NetworkElement b)
    {
        if (a == null || b == null)
        {
            return;
        }

        a.SetLanes(b.ZoneId);
        b.SetLanes(a.ZoneId);
    }

    /// <summary>
    /// Splits each splittable transfer candidate on a transfer connector into two. The existing
    /// candidate becomes the destination at the connector's from end, typed by the path at its
    /// StartTick link. A new origin at the to end is typed by the path at its EndTick link. The two
    /// hold each other's zone id through SetLanes.
    /// </summary>
    private static void AddInternalTransferCandidates(VISSIMNetwork network, CorridorPathSet path, CorridorLinkSet keepLookup, IDictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        if (network?.Connectors == null || keepLookup == null || candidates == null)
        {
            return;
        }

        var pathTypeByConnectorLinkId = BuildPathTypeByConnectorLinkId(network, path);
        // Snapshot with ToList, because the loop adds new candidates to the same dictionary.
        var internalCandidates = candidates.Values.Where(IsSplittableConnector).ToList();
        foreach (var internalCandidate in internalCandidates)
        {
            if (!network.Connectors.TryGetValue(internalCandidate.GetLinkNumber(), out var source) || source == null || !IsConnectorConnectorPathLink(source, keepLookup))
            {
                continue;
            }

            var hiddenZoneId = GetNextZoneId(candidates, ref nextZoneId);
            // When the connector's end link lies on no path, the candidate's own path type is
            // kept.
            var fromPathType = GetCandidatePathType(pathTypeByConnectorLinkId, source.StartTick(), internalCandidate.PathType);
            var toPathType = GetCandidatePathType(pathTypeByConnectorLinkId, source.EndTick(), internalCandidate.PathType);
            var hiddenCandidate = new NetworkElement
            {
                ZoneId = hiddenZoneId,
                Description = internalCandidate.Description,
                Type = ConnectionEnd.Origin,
                Kind = TransferScope.InternalTransfer,
                LinkId = internalCandidate.LinkId
            };
            hiddenCandidate.SetLinkNumber(internalCandidate.GetLinkNumber());
            hiddenCandidate.SetDirection(internalCandidate.GetDirection());
            hiddenCandidate.SetLanes(internalCandidate.ZoneId);
            hiddenCandidate.SetEndpoint(CorridorODZoneConnectorEndpoint.ToLink);
            hiddenCandidate.PathType = toPathType;
            hiddenCandidate.StreetLightZoneId = internalCandidate.StreetLightZoneId;
            // real and hiddenCandidate are the same object.
            var real = hiddenCandidate;

            internalCandidate.Type = ConnectionEnd.Destination;
            internalCandidate.SetEndpoint(CorridorODZoneConnectorEndpoint.FromLink);
            internalCandidate.PathType = fromPathType;
            internalCandidate.SetLanes(real.ZoneId);
            candidates[real.ZoneId] = real;
        }
    }

    /// <summary>
    /// Maps each link id on any path's sequence to that path's type. The first path to list an id
    /// sets it, but an express-lanes path overrides. Example: id 55 on a general path and then on
    /// an express path ends as ExpressLanes; in the opposite order it also stays ExpressLanes.
    /// </summary>
    private static Dictionary<long, FreewayPathType> BuildPathTypeByConnectorLinkId(VISSIMNetwork network, CorridorPathSet path)
    {
        var result = new Dictionary<long, FreewayPathType>();
        var pathConnectorSets = path?.Paths;
        foreach (var generatedPath in pathConnectorSets ?? Enumerable.Empty<FreewayPathRecord>())
        {
            var definition = generatedPath?.GetEntryPath();
            if (definition == null)
            {
                continue;
            }

            foreach (var connectorLinkId in IdParser.LinkIdsOnNetwork(network, definition.LinkConnectorSequence))
            {
                if (!result.TryGetValue(connectorLinkId, out _) || definition.PathType == FreewayPathType.ExpressLanes)
                {
                    result[connectorLinkId] = definition.PathType;
                }
            }
        }

        return result;
    }

    private static FreewayPathType GetCandidatePathType(IDictionary<long, FreewayPathType> pathTypeByConnectorLinkId, long connectorLinkId, FreewayPathType fallbackPathType)
    {
        return pathTypeByConnectorLinkId != null && pathTypeByConnectorLinkId.TryGetValue(connectorLinkId, out var pathType) ? pathType : fallbackPathType;
    }

    /// <summary>
    /// The values from GetMinLength and GetMaxLength are used as link ids. The first gives an
    /// origin and the second a destination, each only when that link is a transfer connector.
    /// </summary>
    private static void AddPathLinkCandidates(VISSIMNetwork network, FreewayPathRecord generatedPath, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        if (generatedPath == null)
        {
            return;
        }

        if (generatedPath.GetMinLength().HasValue)
        {
            AddInternalLinkCandidate(network, generatedPath, generatedPath.GetMinLength().Value, ConnectionEnd.Origin, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
        }

        if (generatedPath.GetMaxLength().HasValue)
        {
            AddInternalLinkCandidate(network, generatedPath, generatedPath.GetMaxLength().Value, ConnectionEnd.Destination, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
        }
    }

    private static void AddInternalLinkCandidate(VISSIMNetwork network, FreewayPathRecord generatedPath, long linkId, ConnectionEnd type, CorridorLinkSet linkSet, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        if (network?.Connectors == null || !network.Connectors.TryGetValue(linkId, out var source) || source == null || !IsConnectorConnectorPathLink(source, linkSet))
        {
            return;
        }

        AddCandidateFromLinkId(network, generatedPath, linkId, linkId, type, RuntimeGuard.Lookup(1924475868), TransferScope.InternalTransfer, streetLightZoneIdsByLinkId, candidates, ref nextZoneId, null, CorridorODZoneConnectorEndpoint.None);
    }
}
