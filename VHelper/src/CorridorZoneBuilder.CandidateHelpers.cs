/*
 * Holds the tests that classify a connector against the corridor link sets, and the add-or-merge
 * routine that every candidate goes through. IsConnectorPathLink separates corridor connectors
 * from zone edges, and IsConnectorConnectorPathLink narrows them to transfers.
 * AddCandidateFromLinkId chooses a zone id from survey text or the shared counter and merges
 * repeats. The rest are small formatting and lookup helpers.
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
    /// True when the connector is a listed corridor connector, joins two path links, or joins a
    /// path link to a corridor link in either direction. A connector with one end on the path and
    /// the other off the corridor is false, and so becomes an external zone edge.
    /// </summary>
    private static bool IsConnectorPathLink(SegmentProfile link, CorridorLinkSet linkSet)
    {
        if (link == null || linkSet == null)
        {
            return false;
        }

        if (linkSet.GetCorridorConnectorLinks().Contains(link.ID))
        {
            return true;
        }

        var fromOnPath = linkSet.GetPathLinks().Contains(link.StartTick());
        var toOnPath = linkSet.GetPathLinks().Contains(link.EndTick());
        if (fromOnPath && toOnPath)
        {
            return true;
        }

        var fromOnCorridor = linkSet.GetCorridorLinks().Contains(link.StartTick());
        var toOnCorridor = linkSet.GetCorridorLinks().Contains(link.EndTick());
        return fromOnPath && toOnCorridor || fromOnCorridor && toOnPath;
    }

    /// <summary>
    /// A corridor connector counts as a transfer when it is a listed edge connector or when either
    /// end lies on an express-lane path link or a corridor edge link.
    /// </summary>
    private static bool IsConnectorConnectorPathLink(SegmentProfile link, CorridorLinkSet linkSet)
    {
        if (!IsConnectorPathLink(link, linkSet))
        {
            return false;
        }

        if (linkSet.GetCorridorConnectorEdgeLinks().Contains(link.ID))
        {
            return true;
        }

        if (linkSet.GetExpressLanePathLinks().Contains(link.StartTick()) || linkSet.GetExpressLanePathLinks().Contains(link.EndTick()))
        {
            return true;
        }

        return linkSet.GetCorridorEdgeLinks().Contains(link.StartTick()) || linkSet.GetCorridorEdgeLinks().Contains(link.EndTick());
    }

    private static bool HasConnectedCorridorSegment(VISSIMNetwork network, long linkId, bool fromEnd, HashSet<long> corridorLinkIds)
    {
        if (network == null || network.Connectors == null || !corridorLinkIds.Contains(linkId))
        {
            return false;
        }

        // A link with no road record is given length 0 for ShouldLinksConnect.
        var length = network.TryGetRoad(linkId, out var road) && road != null ? road.Length : 0d;
        return network.Connectors.Values.Any(other => other != null && corridorLinkIds.Contains(other.ID) && ShouldLinksConnect(linkId, length, fromEnd, other));
    }

    /// <summary>
    /// True when the connector joins the link at the given end: at its start it ends on the link
    /// in the first half, at its end it starts on the link in the second half.
    /// </summary>
    private static bool ShouldLinksConnect(long linkId, double length, bool fromEnd, SegmentProfile other)
    {
        return fromEnd
            ? other.EndTick() == linkId && other.EndDistance() <= length / 2d
            : other.StartTick() == linkId && other.StartDistance() >= length / 2d;
    }

    /// <summary>
    /// A candidate on the same link with the same kind whose end type is the same or both.
    /// </summary>
    private static bool IsMatchingCandidate(NetworkElement candidate, long linkId, long fromLinkId, ConnectionEnd type, TransferScope kind, CorridorODZoneConnectorEndpoint endpoint)
    {
        return candidate.LinkId == linkId && candidate.Kind == kind && (candidate.Type == type || candidate.Type == ConnectionEnd.Both);
    }

    /// <summary>
    /// Returns the candidate that now represents this link, or null when linkId is not positive. An
    /// existing match absorbs the new end type and kind, records fromLinkId as an extra member, and
    /// takes the new endpoint and, when given, the path connection id.
    /// </summary>
    private static NetworkElement AddCandidateFromLinkId(VISSIMNetwork network, FreewayPathRecord generatedPath, long linkId, long fromLinkId, ConnectionEnd type, string sourceText, TransferScope kind, Dictionary<long, string> streetLightZoneIdsByLinkId, Dictionary<int, NetworkElement> candidates, ref int nextZoneId, int? pathConnectionId, CorridorODZoneConnectorEndpoint endpoint)
    {
        if (linkId <= 0)
        {
            return null;
        }

        var match = candidates.Values.FirstOrDefault(x => IsMatchingCandidate(x, linkId, fromLinkId, type, kind, endpoint));
        if (match != null)
        {
            match.Type = MergeType(match.Type, type);
            match.Kind = kind;
            if (fromLinkId > 0 && fromLinkId != match.GetLinkNumber() && !match.GetMembers().Contains(fromLinkId))
            {
                match.GetMembers().Add(fromLinkId);
            }

            if (pathConnectionId.HasValue)
            {
                match.SetDirection(pathConnectionId);
            }

            match.SetEndpoint(endpoint);
            return match;
        }

        string streetLightZoneId = null;
        // Only external candidates look up survey text, first by fromLinkId and then by linkId;
        // internal transfers always get generated ids.
        if (kind == TransferScope.External && !streetLightZoneIdsByLinkId.TryGetValue(fromLinkId, out streetLightZoneId))
        {
            streetLightZoneIdsByLinkId.TryGetValue(linkId, out streetLightZoneId);
        }

        int zoneId;
        // Example: survey text 1204 gives zone 1204, while blank text, or text such as A12 that
        // does not parse as int, gets the next generated id.
        if (string.IsNullOrWhiteSpace(streetLightZoneId) || !int.TryParse(streetLightZoneId, out zoneId))
        {
            zoneId = GetNextZoneId(candidates, ref nextZoneId);
        }

        var pathDefinition = generatedPath != null ? generatedPath.GetEntryPath() : null;
        NetworkElement existing;
        // Example: zone 1204 is already held by an external origin on link 12. An external
        // destination on link 12 gets a generated id instead, while a candidate on link 30 asking
        // for 1204 throws, naming both.
        if (!string.IsNullOrWhiteSpace(streetLightZoneId) && candidates.TryGetValue(zoneId, out existing) && existing.LinkId == linkId && existing.Kind == kind && existing.Type != type)
        {
            zoneId = GetNextZoneId(candidates, ref nextZoneId);
        }
        else if (!string.IsNullOrWhiteSpace(streetLightZoneId) && candidates.TryGetValue(zoneId, out existing))
        {
            var existingName = string.IsNullOrWhiteSpace(existing.Description) ? RuntimeGuard.Lookup(1924558442) + existing.LinkId.ToString() : existing.Description;
            var description = BuildDescription(network, sourceText, pathDefinition, linkId, kind);
            throw new SimulationStateException(string.Format(RuntimeGuard.Lookup(1924475691), streetLightZoneId, Environment.NewLine, existingName, existing.LinkId, description, linkId));
        }

        if (candidates.TryGetValue(zoneId, out existing))
        {
            existing.Type = MergeType(existing.Type, type);
            existing.Kind = existing.IsInternalTransfer() || kind == TransferScope.InternalTransfer ? TransferScope.InternalTransfer : TransferScope.External;
            if ((existing.Description ?? string.Empty).IndexOf(sourceText, StringComparison.OrdinalIgnoreCase) < 0)
            {
                existing.Description = existing.Description + RuntimeGuard.Lookup(1924560001) + BuildDescription(network, sourceText, pathDefinition, linkId, kind);
            }

            return existing;
        }

        var candidate = new NetworkElement
        {
            ZoneId = zoneId,
            Description = BuildDescription(network, sourceText, pathDefinition, linkId, kind),
            Type = type,
            Kind = kind,
            LinkId = linkId
        };
        candidate.SetLinkNumber(fromLinkId);
        candidate.SetDirection(pathConnectionId);
        candidate.SetEndpoint(endpoint);
        candidate.PathType = pathDefinition != null ? pathDefinition.PathType : default(FreewayPathType);
        candidate.StreetLightZoneId = streetLightZoneId;
        candidates[zoneId] = candidate;
        return candidate;
    }

    /// <summary>
    /// Skips keys already taken, returns the first free value and leaves the counter one past it.
    /// Example: with int.MinValue and int.MinValue+1 taken, it returns int.MinValue+2 and the
    /// counter becomes int.MinValue+3.
    /// </summary>
    private static int GetNextZoneId(IDictionary<int, NetworkElement> candidates, ref int nextZoneId)
    {
        while (candidates != null && candidates.ContainsKey(nextZoneId))
        {
            nextZoneId++;
        }

        return nextZoneId++;
    }

    private static ConnectionEnd MergeType(ConnectionEnd current, ConnectionEnd added)
    {
        // Origin with Origin stays Origin; Origin with Destination, or anything with Both, gives
        // Both.
        return current == added ? current : ConnectionEnd.Both;
    }

    private static string BuildDescription(VISSIMNetwork network, string sourceText, FreewayPathDefinition pathDefinition, long linkId, TransferScope kind)
    {
        // A path without a definition or a name gets a looked-up placeholder.
        var pathName = pathDefinition != null && !string.IsNullOrWhiteSpace(pathDefinition.Name) ? pathDefinition.Name : RuntimeGuard.Lookup(1924607262);
        string description;
        if (kind == TransferScope.InternalTransfer)
        {
            description = string.Format(RuntimeGuard.Lookup(1924475942), pathName, sourceText, linkId);
        }
        else
        {
            var linkName = network?.Links != null && network.Links.TryGetValue(linkId, out var link) && link != null ? link.Name?.Trim() : null;
            // External descriptions use a different format when the link has a non-blank trimmed
            // name.
            description = string.Format(string.IsNullOrWhiteSpace(linkName) ? RuntimeGuard.Lookup(1924476005) : RuntimeGuard.Lookup(1924475908), pathName, sourceText, linkId, linkName);
        }

        return description;
    }

    internal static string JoinConnectorNames(IList<NetworkElement> candidates, int maxCount)
    {
        if (candidates == null || candidates.Count == 0)
        {
            return string.Empty;
        }

        // At most maxCount names are joined, and a looked-up suffix is added when some were left
        // out; maxCount 0 with a non-empty list gives only the suffix.
        var text = string.Join(RuntimeGuard.Lookup(1924542309), candidates.Take(maxCount).Select(x => GetConnectorName(x)));
        if (candidates.Count > maxCount)
        {
            text += RuntimeGuard.Lookup(1924475996);
        }

        return text;
    }

    private static string GetConnectorName(NetworkElement candidate)
    {
        return string.IsNullOrWhiteSpace(candidate.Description) ? RuntimeGuard.Lookup(1924558442) + candidate.LinkId.ToString() : candidate.Description;
    }

    internal static long GetConnectorLinkId(NetworkElement candidate)
    {
        if (candidate == null)
        {
            return 0L;
        }

        // Prefers the link number, which holds the connector id for candidates placed on a
        // neighbouring link; null gives 0.
        return candidate.GetLinkNumber() > 0L ? candidate.GetLinkNumber() : candidate.LinkId;
    }
}
