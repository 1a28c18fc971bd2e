/*
 * Builds sets of freeway link IDs, starting from express-lane paths and optionally extended with
 * enumerated connections. Every sequence goes through one shared helper that parses it and skips
 * it if parsing fails. ApplyPathConnectionLinks writes into the model's own selected-ID set and
 * falls back to the model identifier when nothing was added.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static class CorridorLinkCollector
{
    internal static HashSet<long> CollectExpressLaneLinks(FreewayCorridorDefinition corridor)
    {
        // The result is an empty set, never null, when the corridor or its paths are missing.
        var result = new HashSet<long>();
        if (corridor?.Paths == null)
        {
            return result;
        }

        foreach (var path in corridor.Paths)
        {
            // Null entries and non-express paths are skipped rather than treated as errors.
            if (path == null || path.PathType != FreewayPathType.ExpressLanes)
            {
                continue;
            }

            CorridorLinkCollector.AddLinksFromSequence(result, path.LinkConnectorSequence);
        }

        return result;
    }

    internal static HashSet<long> CollectAllLinks(FreewayCorridorDefinition corridor)
    {
        // The express-lane set is extended in place, so the returned set holds both kinds of IDs,
        // and the set collapses duplicates.
        var expressLaneIds = CorridorLinkCollector.CollectExpressLaneLinks(corridor);
        foreach (var connection in CorridorLinkSet.GetConnections(corridor, true))
        {
            CorridorLinkCollector.AddLinksFromSequence(expressLaneIds, connection.LinkConnectorSequence);
        }

        return expressLaneIds;
    }

    internal static void AddLinksFromSequence(HashSet<long> target, string sequence)
    {
        if (target == null)
        {
            return;
        }

        // A sequence that fails to parse adds nothing, and IDs already in the target are kept.
        if (!IdParser.TryParseIdList(sequence, out var linkIds))
        {
            return;
        }

        foreach (var linkId in linkIds)
        {
            target.Add(linkId);
        }
    }

    internal static void ApplyPathConnectionLinks(FreewayCorridorDefinition corridor, SelectionCriteria model, NetworkElement startContext)
    {
        if (model == null || startContext == null)
        {
            return;
        }

        // The connection lookup runs only when the start context has a direction, and only the
        // first matching connection contributes links.
        if (startContext.GetDirection().HasValue)
        {
            var inboundConnection = corridor?.PathConnections?
                .FirstOrDefault(connection => connection != null && connection.Id == startContext.GetDirection().Value);
            if (inboundConnection != null)
            {
                CorridorLinkCollector.AddLinksFromSequence(model.GetSelectedIds(), inboundConnection.LinkConnectorSequence);
            }
        }

        // If the selection is empty and the identifier is 42, the selection becomes {42}; an
        // identifier of zero or below leaves the selection empty.
        if (model.GetSelectedIds().Count == 0 && model.GetIdentifier() > 0L)
        {
            model.GetSelectedIds().Add(model.GetIdentifier());
        }
    }
}
