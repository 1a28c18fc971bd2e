/*
 * The interval keys that the network's links and connectors hold station counts for.
 */
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class LinkConnectorQueries
{
    /// <summary>
    /// Every key of every link's and connector's count map (where the count-station import writes
    /// its interval counts), once each and in ascending order. A network without links gives an
    /// empty list.
    /// </summary>
    internal static List<int> GetLinkConnectorIds(VISSIMNetwork network)
    {
        if (network?.LinkConnectorsDict == null)
        {
            return new List<int>();
        }

        return network.LinkConnectorsDict.Values
            .Where(link => link?.GetTypeIdsByKey() != null)
            .SelectMany(link => link.GetTypeIdsByKey().Keys)
            .Distinct()
            .OrderBy(id => id)
            .ToList();
    }
}
