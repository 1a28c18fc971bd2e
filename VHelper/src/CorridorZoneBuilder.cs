/*
 * Builds the origin and destination zone candidates for one corridor and reconciles them with
 * stored zone assignments. BuildCorridorConnectors walks each path's link and connector sequence.
 * The partial-class helpers add candidates into one dictionary keyed by zone id and share one
 * counter for generated ids. Express-lane connections and split transfer connectors are handled
 * after all paths, because they remove or rewrite candidates that the path steps made.
 * ResolveZoneAssignments then renames each candidate, replaces its builder zone id with the stored
 * assignment's id and re-points each paired candidate at its partner's new id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;
using VHelper;
using Views;

/// <summary>
/// Builds StreetLight-style zone access candidates from the shared freeway corridor model.
/// </summary>
internal static partial class CorridorZoneBuilder
{
    internal static List<NetworkElement> BuildCorridorConnectors(VISSIMNetwork network, CorridorPathSet path, VHelperFile vHelperFile)
    {
        var candidates = new Dictionary<int, NetworkElement>();
        var linkSet = CorridorLinkSet.Build(network, path);
        var streetLightZoneIdsByLinkId = BuildStreetLightZoneIdLookup(vHelperFile);

        // Generated zone ids start at int.MinValue and count upward. GetNextZoneId skips any id
        // already taken, including ids parsed from survey text.
        int nextZoneId = int.MinValue;
        var pathConnectorSets = path.Paths;
        foreach (var generatedPath in pathConnectorSets ?? Enumerable.Empty<FreewayPathRecord>())
        {
            if (generatedPath == null || generatedPath.GetEntryPath() == null || string.IsNullOrWhiteSpace(generatedPath.GetEntryPath().LinkConnectorSequence))
            {
                continue;
            }

            // A sequence that fails to parse or yields no ids is skipped, so the helpers below can
            // take First and Last without checking for an empty list.
            if (!IdParser.TryParseIdList(generatedPath.GetEntryPath().LinkConnectorSequence, out var ids) || ids.Count == 0)
            {
                continue;
            }

            AddConnectorContinuationCandidates(network, generatedPath, ids, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
            AddLinkCandidates(network, generatedPath, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
            AddPathLinkCandidates(network, generatedPath, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
        }

        // These run only after every path is processed. CopyConnectors removes candidates already
        // placed on express-lane connection links, and AddInternalTransferCandidates splits
        // candidates found in the finished dictionary.
        CopyConnectors(network, path, linkSet, streetLightZoneIdsByLinkId, candidates, ref nextZoneId);
        AddInternalTransferCandidates(network, path, linkSet, candidates, ref nextZoneId);

        var candidateZones = candidates.Values.ToList();
        ResolveZoneAssignments(vHelperFile, path.Corridor, candidateZones);

        // ResolveZoneAssignments has already replaced ZoneId, so the final order follows the
        // stored ids, not the builder ones.
        return candidateZones.OrderBy(x => x.ZoneId).ToList();
    }

    internal static void AssignGeneratedZones(VHelperFile vHelperFile, FreewayCorridorDefinition corridor, IList<NetworkElement> candidates)
    {
        if (vHelperFile == null)
        {
            return;
        }

        // Resolves against the object returned by CopyOfGeneratedZoneAssignments rather than
        // against vHelperFile itself; a null file leaves every candidate untouched.
        ResolveZoneAssignments(vHelperFile.CopyOfGeneratedZoneAssignments(), corridor, candidates);
    }

    internal static void ResolveZoneAssignments(VHelperFile vHelperFile, FreewayCorridorDefinition corridor, IList<NetworkElement> candidates)
    {
        if (vHelperFile == null || corridor == null || candidates == null)
        {
            return;
        }

        vHelperFile.MarkGeneratedZoneAssignmentsInactive(corridor.Id);
        // Keyed by the builder zone ids before the loop below replaces them, because the pairing
        // ids held in GetLanes are builder ids; when ids repeat, the first candidate wins.
        var candidatesByZoneId = candidates
            .GroupBy(x => x.ZoneId)
            .ToDictionary(x => x.Key, x => x.First());

        // Ordinal ordering by description makes the sequence of assignment lookups independent of
        // dictionary order.
        foreach (var candidate in candidates.OrderBy(x => GetCandidateSortDescription(x), StringComparer.Ordinal))
        {
            // The name combines the corridor id, in invariant culture, with the sort description.
            // It is the key for both the inclusion check and the assignment lookup, so changing
            // any field that feeds GetCandidateSortDescription changes which stored assignment a
            // candidate matches.
            candidate.SetName(RuntimeGuard.Lookup(1924475591) + corridor.Id.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924541734) + GetCandidateSortDescription(candidate));
            candidate.IsEnabled = corridor.IsZoneIncludedInODME(candidate.GetName());
            // Kept before the assignment overwrites it, so a survey id that the stored assignment
            // replaced can be noted below. A blank original id never gets a comment, and neither
            // does a difference in case only.
            var streetLightZoneId = candidate.StreetLightZoneId;
            var assignment = vHelperFile.ResolveGeneratedZoneAssignment(candidate.GetName(), candidate.StreetLightZoneId, candidate.Description);
            candidate.ZoneId = assignment.ZoneId;
            candidate.StreetLightZoneId = assignment.StreetLightZoneId;
            if (!string.IsNullOrWhiteSpace(streetLightZoneId) && !string.Equals(streetLightZoneId, assignment.StreetLightZoneId, StringComparison.OrdinalIgnoreCase))
            {
                candidate.SetComment(RuntimeGuard.Lookup(1924475447) + assignment.StreetLightZoneId + RuntimeGuard.Lookup(1924475421) + streetLightZoneId + RuntimeGuard.Lookup(1924475514));
            }
        }

        // Second pass: a paired candidate holds its partner's builder zone id in GetLanes. It is
        // re-pointed at the partner's resolved ZoneId and name; when no candidate had that builder
        // id, both the pairing and the tag are cleared.
        foreach (var candidate in candidates)
        {
            if (!candidate.GetLanes().HasValue)
            {
                continue;
            }

            if (!candidatesByZoneId.TryGetValue(candidate.GetLanes().Value, out var pairedCandidate))
            {
                candidate.SetLanes(null);
                candidate.SetTag(null);
                continue;
            }

            candidate.SetLanes(pairedCandidate.ZoneId);
            candidate.SetTag(pairedCandidate.GetName());
        }
    }

    private static string GetCandidateSortDescription(NetworkElement candidate)
    {
        var typeText = candidate.Type == ConnectionEnd.Origin ? RuntimeGuard.Lookup(1924475825) : candidate.Type == ConnectionEnd.Destination ? RuntimeGuard.Lookup(1924475463) : RuntimeGuard.Lookup(1924475474);
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924475812), candidate.Kind == TransferScope.InternalTransfer ? RuntimeGuard.Lookup(1924475887) : RuntimeGuard.Lookup(1924475902), typeText, candidate.LinkId, candidate.GetLinkNumber(), candidate.GetEndpoint());
    }

    /// <summary>
    /// Keeps only ids the network reports as connectors and, when more than one remains, just the
    /// first and last. Example: with connectors 21, 33 and 47 among [10, 21, 33, 47], the result is
    /// [21, 47]; one connector gives a one-item list, and none or null input gives an empty list.
    /// </summary>
    internal static List<long> FilterConnectorLinks(VISSIMNetwork network, IList<long> pathConnectorIds)
    {
        var connectors = new List<long>();
        if (network == null || pathConnectorIds == null || pathConnectorIds.Count == 0)
        {
            return connectors;
        }

        foreach (var pathConnectorId in pathConnectorIds)
        {
            if (network.IsConnector(pathConnectorId))
            {
                connectors.Add(pathConnectorId);
            }
        }

        if (connectors.Count <= 1)
        {
            return connectors;
        }

        return new List<long>
        {
            connectors.First(),
            connectors.Last()
        };
    }

    internal static bool IsExpressLaneConnection(FreewayCorridorDefinition corridor, FreewayPathConnectionDefinition pathConnection)
    {
        if (corridor == null || pathConnection == null)
        {
            return false;
        }

        var fromPath = corridor.GetPathById(pathConnection.FromPathId);
        var toPath = corridor.GetPathById(pathConnection.ToPathId);
        // An id with no matching path gives null, which counts as not express lanes for that side.
        return fromPath?.PathType == FreewayPathType.ExpressLanes || toPath?.PathType == FreewayPathType.ExpressLanes;
    }

    /// <summary>
    /// Maps link id to survey zone id text across all entries of the OD data. The first non-blank
    /// name for a link wins, later ones are ignored, and values are trimmed. A missing file or
    /// missing data gives an empty map, so every candidate then gets a generated id.
    /// </summary>
    private static Dictionary<long, string> BuildStreetLightZoneIdLookup(VHelperFile vHelperFile)
    {
        var result = new Dictionary<long, string>();
        var snapshot = vHelperFile != null ? vHelperFile.StreetLightODData : null;
        if (snapshot == null)
        {
            return result;
        }

        foreach (var source in snapshot.GetEntries())
        {
            if (source?.GetNameLookup() == null)
            {
                continue;
            }

            foreach (var pair in source.GetNameLookup())
            {
                if (string.IsNullOrWhiteSpace(pair.Value) || result.ContainsKey(pair.Key))
                {
                    continue;
                }

                result[pair.Key] = pair.Value.Trim();
            }
        }

        return result;
    }
}
