/*
 * The network definition signature the corridor analysis window stores with each estimation run
 * and compares before it reuses one (BuildCorridorKey): the corridors' definitions (id and type;
 * each path's id, type and link/connector sequence; each path connection's sequence), in id order,
 * followed by the network's own ODME signature at the working-period start
 * (NetworkODMESession.VissimSignature), hashed with SHA-256 into Base64. Any change to a corridor
 * or to the network it runs on gives a different key, so a stored run no longer matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

internal sealed partial class CorridorAnalyzer
{
    /// <summary>
    /// Empty when there is no network. The vehicle class part of the network signature is the
    /// ODME session's default, every class.
    /// </summary>
    internal static string BuildNetworkSignature(VHelper.VISSIMNetwork network, IEnumerable<VHelper.FreewayCorridorDefinition> corridors, VHelper.VHelperFile file)
    {
        if (network == null)
        {
            return string.Empty;
        }
        StringBuilder builder = new StringBuilder();
        foreach (VHelper.FreewayCorridorDefinition corridor in (corridors ?? Enumerable.Empty<VHelper.FreewayCorridorDefinition>()).Where(corridor => corridor != null).OrderBy(corridor => corridor.Id))
        {
            builder.Append(corridor.Id.ToString(CultureInfo.InvariantCulture)).Append(':').Append(corridor.CorridorType).Append('|');
            foreach (VHelper.FreewayPathDefinition path in corridor.Paths ?? Enumerable.Empty<VHelper.FreewayPathDefinition>())
            {
                builder.Append(path.Id.ToString(CultureInfo.InvariantCulture)).Append(':').Append(path.PathType).Append(':').Append(path.LinkConnectorSequence).Append('|');
            }
            foreach (VHelper.FreewayPathConnectionDefinition connection in corridor.PathConnections ?? Enumerable.Empty<VHelper.FreewayPathConnectionDefinition>())
            {
                builder.Append(connection.LinkConnectorSequence).Append('|');
            }
        }
        builder.Append(VHelper.NetworkODMESession.VissimSignature(network, file?.WorkingPeriodStartTime ?? 0, "*"));
        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
        }
    }
}
