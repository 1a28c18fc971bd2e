/*
 * Builds one freeway corridor's connection plan into an ImportBuffer. BuildCorridorPlan parses
 * each path's link sequence, gathers the links of the outer corridors, builds routes and keeps the
 * corridor's connectors, then resolves their zones. It then records, per outer corridor, the
 * connectors that join or leave the mainline, and resolves the final connections against a
 * subgraph. FilterCorridorConnections merges connections fed by one shared upstream link, and
 * CollectOuterConnectors fills the connector records that the buffer shares with later steps. The
 * steps depend on their order because each reads what the previous ones stored in the buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CorridorBuilder2
{
    internal static List<NetworkElement> LoadCorridorLinks(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, VHelper.FreewayCorridorDefinition freewayCorridor)
    {
        var corridorPaths = new CorridorPathBuilder(network).BuildCorridor(freewayCorridor);
        return CorridorZoneBuilder.BuildCorridorConnectors(network, corridorPaths, file);
    }

    internal static HashSet<long> CollectArterialLinkIds(IEnumerable<VHelper.FreewayCorridorDefinition> allPeerFreewayCorridors, VHelper.FreewayCorridorDefinition targetFreewayCorridor)
    {
        var output = new HashSet<long>();
        // A peer is excluded when it is the target object or has the same Id, so a distinct copy
        // of the target is also excluded.
        foreach (var corr in (allPeerFreewayCorridors ?? Enumerable.Empty<VHelper.FreewayCorridorDefinition>()).Where(a => a != null && a.CorridorType == VHelper.CorridorType.Arterial && a != targetFreewayCorridor && (targetFreewayCorridor == null || a.Id != targetFreewayCorridor.Id)))
        {
            foreach (var path in corr.Paths)
            {
                if (IdParser.TryParseIdList(path?.LinkConnectorSequence, out List<long> ids))
                { output.UnionWith(ids); }
            }
        }
        return output;
    }

    internal static HashSet<long> CollectCorridorLinkIds(IEnumerable<VHelper.FreewayCorridorDefinition> allPeerFreewayCorridors)
    {
        var output = new HashSet<long>();
        // Express corridors count here as well as arterial ones, and path-connection sequences are
        // added as well as path sequences; unparsable sequences are skipped silently.
        foreach (var corr in (allPeerFreewayCorridors ?? Enumerable.Empty<VHelper.FreewayCorridorDefinition>()).Where(a => a.CorridorType == VHelper.CorridorType.Arterial || a.CorridorType == VHelper.CorridorType.Express))
        {
            foreach (var path in corr.Paths)
            {
                if (IdParser.TryParseIdList(path?.LinkConnectorSequence, out List<long> ids))
                { output.UnionWith(ids); }
            }

            foreach (var pathCnn in corr.PathConnections)
            {
                if (IdParser.TryParseIdList(pathCnn?.LinkConnectorSequence, out List<long> ids))
                { output.UnionWith(ids); }
            }
        }
        return output;
    }
}
