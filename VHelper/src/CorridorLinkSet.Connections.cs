/*
 * Yields a corridor's path connections that have a non-blank link-connector sequence, optionally
 * keeping only those CorridorZoneBuilder accepts as express-lane connections; a null corridor or
 * connection list yields nothing.
 */
using System.Collections.Generic;

internal sealed partial class CorridorLinkSet
{
    internal static IEnumerable<VHelper.FreewayPathConnectionDefinition> GetConnections(VHelper.FreewayCorridorDefinition corridor, bool expressLanesOnly)
    {
        if (corridor?.PathConnections == null)
            yield break;

        foreach (var connection in corridor.PathConnections)
        {
            if (connection == null || string.IsNullOrWhiteSpace(connection.LinkConnectorSequence))
                continue;

            if (expressLanesOnly && !CorridorZoneBuilder.IsExpressLaneConnection(corridor, connection))
                continue;

            yield return connection;
        }
    }
}
