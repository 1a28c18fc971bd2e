/*
 * Questions about a network's link connectors (the connector links that join the counted roads).
 */
using VHelper;

internal static partial class LinkConnectorQueries
{
    internal static bool HasLinkConnectors(VISSIMNetwork network)
    {
        return network.LinkConnectorsDict.Count > 0;
    }
}
