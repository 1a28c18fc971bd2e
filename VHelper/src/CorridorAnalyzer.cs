/*
 * Produces an arterial corridor's turn-movement export lines in four parts. First comes a header
 * chosen by FitsTurningCounts, then one line per explicit path ordered by Id. Next come movement
 * counts for each expanded path node list, and last the non-deleted turn-movement codes. Nothing
 * is yielded for a missing network or corridor, for a non-arterial corridor, or when expansion
 * gives no lists.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

internal sealed partial class CorridorAnalyzer
{
    internal IEnumerable<string> GetTurnMovementLines()
    {
        bool areAvailable = Network != null && Corridor != null && Corridor.CorridorType == VHelper.CorridorType.Arterial;

        if (!areAvailable)
            yield break;

        var pathNodeLists = ExpandPathNodes(Corridor.Paths.Where(a => a.PathType == VHelper.AssociatedPathType.ExplicitPath)
                                                          .Select(a => a.NodeReferences.ToList())
                                                          .ToList());

        // Checked before the header, so an empty expansion exports no lines at all rather than a
        // lone header.
        if (pathNodeLists.Count == 0)
            yield break;

        var areReduced = Corridor.FitsTurningCounts
            ? RuntimeGuard.Lookup(1924536410)
            : RuntimeGuard.Lookup(1924536419);

        yield return areReduced;
        foreach (var path in Corridor.Paths.Where(a => a.PathType == VHelper.AssociatedPathType.ExplicitPath).OrderBy(a => a.Id))
            yield return RuntimeGuard.Lookup(1924536754) + path.Id + RuntimeGuard.Lookup(1924536748) + path.DisplayOrientation;

        foreach (var pathList in pathNodeLists)
        {
            var movesPerPath = CountPathMovements(pathList);
            // Ordinal sorting keeps the movement-key order the same whatever the current culture.
            foreach (var pair in movesPerPath.OrderBy(a => a.Key, StringComparer.Ordinal))
            {
                yield return RuntimeGuard.Lookup(1924536724) + pathList
                             + RuntimeGuard.Lookup(1924536365) + pair.Key + RuntimeGuard.Lookup(1924536748) + pair.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        // A null code list counts as empty; ordering by node, then from-element, then to-element
        // gives a fixed output order.
        foreach (var turnCode in (Corridor.TurnMovementCodes ?? new List<VHelper.ArterialTurnMovementCode>()).Where(a => !a.Deleted).OrderBy(a => a.NodeId)
                                                                                    .ThenBy(a => a.FromElementId)
                                                                                    .ThenBy(a => a.ToElementId))
        {
            yield return RuntimeGuard.Lookup(1924536710) + turnCode.NodeId + RuntimeGuard.Lookup(1924536365) + turnCode.FromElementId + RuntimeGuard.Lookup(1924536365) + turnCode.ToElementId
                         + RuntimeGuard.Lookup(1924536748) + turnCode.Code;
        }
    }
}
