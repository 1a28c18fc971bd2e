/*
 * The interval keys that the network's links and connectors hold capacity data for.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class LinkConnectorQueries
{
    /// <summary>
    /// Every key of every link's and connector's capacity map, once each and in ascending order.
    /// A network without links gives an empty list.
    /// </summary>
    internal static List<int> GetDistinctConnectorIds(VISSIMNetwork network)
    {
        if (network?.LinkConnectorsDict == null)
        {
            return new List<int>();
        }

        return network.LinkConnectorsDict.Values
            .Where(link => link?.GetMapItems() != null)
            .SelectMany(link => link.GetMapItems().Keys)
            .Distinct()
            .OrderBy(id => id)
            .ToList();
    }
}
