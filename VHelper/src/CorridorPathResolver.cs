/*
 * Gathers the node IDs met along a freeway corridor's paths and decides whether an intersection is
 * displayed for that corridor. CollectPathNodes parses each path's link and connector sequence and
 * asks the network for the ordered nodes along it. GetDistinctNodes then keeps only the nodes that
 * belong to the corridor. The display checks turn an intersection into a key and let the last
 * matching override decide.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class CorridorPathResolver
{
    internal static List<long> CollectPathNodes(VISSIMNetwork network, FreewayCorridorDefinition corridor)
    {
        var nodes = new List<long>();
        // Keeps each node once, at its first position. Paths yielding 1,2,3 and 3,4 give 1,2,3,4.
        var seen = new HashSet<long>();
        foreach (FreewayPathDefinition path in corridor.Paths)
        {
            List<long> linkIds;
            // Paths whose sequence cannot be parsed are skipped, so the other paths are still
            // collected.
            if (!IdParser.TryParseIdList(path?.LinkConnectorSequence, out linkIds))
            {
                continue;
            }

            foreach (long nodeId in network.GetOrderedNodeIDsAlongPath(linkIds))
            {
                if (seen.Add(nodeId))
                {
                    nodes.Add(nodeId);
                }
            }
        }

        return nodes;
    }

    public static bool HasDisplayOverrides(Intersection intersection)
    {
        // True only when the detector collection exists and at least one detector passes
        // IsActiveSegment.
        return intersection?.GetDetectors() != null && intersection.GetDetectors().Values.Any(IsActiveSegment);
    }

    public static bool IsDisplayedFor(FreewayCorridorDefinition corridor, Intersection intersection)
    {
        if (intersection == null)
        {
            return false;
        }

        // The key is a looked-up prefix followed by the ID. A null intersection is hidden, while a
        // blank key counts as displayed.
        return IsDisplayedFor(corridor, RuntimeGuard.Lookup(1924536543) + intersection.ID.ToString());
    }

    public static bool IsDisplayedFor(FreewayCorridorDefinition corridor, string key)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            return true;
        }

        // LastOrDefault lets later overrides win. With a null corridor or no matching override,
        // the item is displayed.
        ArterialIntersectionDisplayOverride displayOverride =
            corridor?.ArterialIntersectionDisplayOverrides?.LastOrDefault(item => MatchesOverrideKey(item, key));
        return displayOverride == null || displayOverride.IsDisplayed;
    }

    public static HashSet<long> GetDistinctNodes(VISSIMNetwork network, FreewayCorridorDefinition corridor)
    {
        // The set drops the order that CollectPathNodes produced.
        return new HashSet<long>(CollectPathNodes(network, corridor).Where(nodeId => IsNodeInCorridor(network, corridor, nodeId)));
    }

    /// <summary>
    /// A detector entry counts when it is present, as the other version's HasDisplayOverrides
    /// counts a node entry.
    /// </summary>
    private static bool IsActiveSegment(Segment2 segment)
    {
        return segment != null;
    }

    /// <summary>
    /// An override matches by its access-point key, ignoring case, as the other version's
    /// IsOverrideDisplayed compares its intersection key.
    /// </summary>
    private static bool MatchesOverrideKey(ArterialIntersectionDisplayOverride item, string key)
    {
        return string.Equals(item.AccessPointKey, key, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keeps a node only when the network's node table holds it, as the other version's
    /// GetCorridorNodeSet checks the network's node map.
    /// </summary>
    private static bool IsNodeInCorridor(VISSIMNetwork network, FreewayCorridorDefinition corridor, long nodeId)
    {
        return network.Nodes != null && network.Nodes.ContainsKey(nodeId);
    }
}
