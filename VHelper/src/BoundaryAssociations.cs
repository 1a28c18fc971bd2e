/*
 * Links boundary zones of a session's original network to target link ids and checks those links.
 * BuildBoundaryAssociations derives the expected origin and destination associations from the
 * session's targets and keeps any link ids already assigned. ParseBoundaryAssociations reads a CSV
 * and accepts only rows whose keys are among those expected associations. DescribeLinkStatus
 * explains why an assigned link id did not take effect, and ComputeFlowByLink sums fitted path
 * flows under the same association keys. ComputeNetworkHash reduces a target network's geometry to
 * a SHA-256 fingerprint.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using Newtonsoft.Json;
using OsmSharp.Streams;
using VHelper;

internal static partial class BoundaryAssociations
{
    /// <summary>
    /// Rejects the whole file with a FormatException on the first bad line, so a partial result is
    /// never returned. Required keys that are absent from the file are allowed; only unknown or
    /// repeated keys fail.
    /// </summary>
    public static List<SynchroVissimBoundaryAssociation> ParseBoundaryAssociations(
        string csvText,
        IEnumerable<SynchroVissimBoundaryAssociation> requiredAssociations)
    {
        if (csvText == null)
        {
            throw new ArgumentNullException(nameof(csvText));
        }

        var required = new HashSet<string>(requiredAssociations.Select(item => item.Key));

        // Splitting on both characters leaves an empty entry between each CR LF pair; the
        // blank-line check in the loop skips those.
        string[] lines = csvText.Split(new char[] { '\r', '\n' }, StringSplitOptions.None);
        int headerIndex = Array.FindIndex(lines, line => !string.IsNullOrWhiteSpace(line));
        if (headerIndex < 0)
        {
            throw new FormatException(VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData"));
        }

        // A leading byte-order mark is trimmed so that the first header name still matches.
        string[] header = ParseSimpleCsvLine(lines[headerIndex].TrimStart('\uFEFF'));
        string[] expected = { "role", "ZONEID", "FROM_NODE_ID", "TO_NODE_ID", "VISSIM_LINK_ID" };
        // The header must have exactly these five names in this order, with case ignored.
        if (header.Length != expected.Length || !header.SequenceEqual(expected, StringComparer.OrdinalIgnoreCase))
        {
            throw new FormatException(VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData"));
        }

        List<SynchroVissimBoundaryAssociation> parsed = new List<SynchroVissimBoundaryAssociation>();
        HashSet<string> seen = new HashSet<string>();
        for (int index = headerIndex + 1; index < lines.Length; index++)
        {
            if (string.IsNullOrWhiteSpace(lines[index]))
            {
                continue;
            }

            string[] values = ParseSimpleCsvLine(lines[index]);
            // Each row needs five fields and four invariant-culture integers, and the link id must
            // be positive. For example "Origin,12,3,4,0" fails on its zero link id.
            if (values.Length != 5 || !long.TryParse(values[1], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long zoneId) || !long.TryParse(values[2], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long fromNodeId) || !long.TryParse(values[3], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long toNodeId) || !long.TryParse(values[4], System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out long vissimLinkId) || vissimLinkId <= 0)
            {
                throw new FormatException($"{VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData")} Line {index + 1}.");
            }

            // The role is matched without regard to case and then replaced by the canonical
            // constant, so that the key built below matches the required keys.
            string role = string.Equals(values[0], SynchroVissimBoundaryAssociation.RoleOrigin, StringComparison.OrdinalIgnoreCase)
                ? SynchroVissimBoundaryAssociation.RoleOrigin
                : string.Equals(values[0], SynchroVissimBoundaryAssociation.RoleDestination, StringComparison.OrdinalIgnoreCase)
                    ? SynchroVissimBoundaryAssociation.RoleDestination
                    : values[0];
            if (role != SynchroVissimBoundaryAssociation.RoleOrigin && role != SynchroVissimBoundaryAssociation.RoleDestination)
            {
                throw new FormatException($"{VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData")} Line {index + 1}.");
            }

            SynchroVissimBoundaryAssociation association = new SynchroVissimBoundaryAssociation
            {
                Role = role,
                ZoneId = zoneId,
                FromNodeId = fromNodeId,
                ToNodeId = toNodeId,
                VissimLinkId = vissimLinkId
            };

            // A row is accepted only if its key is one of the expected associations passed in by
            // the caller.
            if (!required.Contains(association.Key))
            {
                throw new FormatException($"{VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData")} Line {index + 1} association {association.Key}.");
            }

            // HashSet.Add returns false for a key already read, which rejects a second row for the
            // same association.
            if (!seen.Add(association.Key))
            {
                throw new FormatException($"{VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData")} Line {index + 1} duplicate association {association.Key}.");
            }

            parsed.Add(association);
        }

        // A file that holds only a header, or only blank lines after it, is rejected.
        if (parsed.Count == 0)
        {
            throw new FormatException(VHelper.Language.Get("Common.MsgBoxCaption.AddLinks.BadData"));
        }

        return parsed;
    }

    /// <summary>
    /// Splits on every comma and trims each field; quoting is not recognised. For example " Origin
    /// , 12,3,4,99" gives "Origin", "12", "3", "4", "99".
    /// </summary>
    private static string[] ParseSimpleCsvLine(string line)
    {
        return line.Split(',').Select(item => item.Trim()).ToArray();
    }

    /// <summary>
    /// The checks run in a fixed order and the first one that matches gives the message; the empty
    /// string means that no reason was found.
    /// </summary>
    public static string DescribeLinkStatus(
        SynchroVissimBoundaryAssociation association,
        VISSIMNetwork targetNetwork,
        bool exportVissimDirectly,
        IEnumerable<SynchroVissimBoundaryAssociation> allAssociations)
    {
        if (!association.VissimLinkId.HasValue)
        {
            return VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkMissing");
        }

        if (targetNetwork == null)
        {
            return VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkRequiresVissimNetwork");
        }

        if (exportVissimDirectly)
        {
            return VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkDirectExportNotApplied");
        }

        // When the id is not a link, it is reported as a connector if the network has a connector
        // with that id, and otherwise as missing.
        if (!targetNetwork.Links.ContainsKey(association.VissimLinkId.Value))
        {
            return targetNetwork.Connectors.ContainsKey(association.VissimLinkId.Value)
                ? VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkConnectorNotApplied")
                : VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkBoundaryMissingNotApplied");
        }

        // The count includes this association itself, so a link id used by two associations, such
        // as an origin and a destination, gives a count of 2 and is reported.
        bool duplicate = allAssociations.Count(item => item.VissimLinkId == association.VissimLinkId) > 1;
        if (duplicate)
        {
            return $"{VHelper.Language.Get("NetworkODME.Results.Completion.MissingVissimLinkDuplicatePrefix")} {association.Role.ToLowerInvariant()}.";
        }

        return string.Empty;
    }

    /// <summary>
    /// Returns total positive fitted flow keyed by association key, crediting each path's first
    /// edge to its origin zone and its last edge to its destination zone.
    /// </summary>
    public static Dictionary<string, double> ComputeFlowByLink(
        NetworkODMESession session,
        NetworkODMEResult result)
    {
        Dictionary<string, double> flowByKey = new Dictionary<string, double>();
        // Returns an empty dictionary when the session is missing or has IsVissim set, or when the
        // result has no paths or fit values.
        if ((session?.IsVissim ?? true) || session.Original == null || result?.Problem?.Paths == null || result.Fit?.Values == null)
        {
            return flowByKey;
        }

        Dictionary<string, SynchroLink> linkByKey = session.Original.Links.Values
            .ToDictionary(item => NetworkODMESession.LinkKey(item));

        // Paths and fitted values are paired by index, and only up to the shorter of the two
        // lengths.
        for (int pathIndex = 0; pathIndex < result.Problem.Paths.Count && pathIndex < result.Fit.Values.Length; pathIndex++)
        {
            double flow = result.Fit.Values[pathIndex];
            // Zero and negative flows add nothing and are skipped.
            if (flow <= 0d)
            {
                continue;
            }

            NetworkODMEPath path = result.Problem.Paths[pathIndex];
            List<NetworkODMEEdge> edges = path.Edges.Where(edge => edge != null).ToList();
            if (edges.Count == 0)
            {
                continue;
            }

            // A path with a single edge credits that link under both roles. Path origins and
            // destinations are mapped to zone ids through session.Zones.
            RoleEdgeZone<string, NetworkODMEEdge, long>[] ends =
            {
                new RoleEdgeZone<string, NetworkODMEEdge, long>(SynchroVissimBoundaryAssociation.RoleOrigin, edges[0], session.Zones[path.Origin]),
                new RoleEdgeZone<string, NetworkODMEEdge, long>(SynchroVissimBoundaryAssociation.RoleDestination, edges[edges.Count - 1], session.Zones[path.Destination])
            };

            foreach (RoleEdgeZone<string, NetworkODMEEdge, long> end in ends)
            {
                if (!linkByKey.TryGetValue(end.Edge.OriginalLinkKey, out SynchroLink link))
                {
                    continue;
                }

                string key = SynchroVissimBoundaryAssociation.MakeKey(end.Role, end.Zone, link.SourceNodeID, link.TargetNodeID);
                // Flows from several paths add up. For example, two paths of 30 and 20 that leave
                // zone 5 on the same link give 50 under that origin key.
                flowByKey[key] = (flowByKey.TryGetValue(key, out double existing) ? existing : 0d) + flow;
            }
        }

        return flowByKey;
    }

    /// <summary>
    /// Returns null for a null network. Otherwise it builds a text of every link and connector,
    /// sorted by ID, and hashes its UTF-8 bytes, so the same geometry always gives the same string.
    /// </summary>
    public static string ComputeNetworkHash(VISSIMNetwork network)
    {
        if (network == null)
        {
            return null;
        }

        StringBuilder builder = new StringBuilder();
        foreach (LinkModel link in network.LinkConnectorsDict.Values.OrderBy(item => item.ID))
        {
            // The "R" format with invariant culture writes doubles in a form that can be parsed
            // back to the same value, so culture settings and rounding cannot change the hash.
            builder.Append('|').Append(link.ID).Append(':')
                .Append(link.Length.ToString("R", CultureInfo.InvariantCulture));

            foreach (System.Windows.Point point in link.GetPolyline())
            {
                builder.Append(':').Append(point.ToString(CultureInfo.InvariantCulture));
            }

            // Tick and distance bounds are added only for items that are also SegmentProfile
            // instances.
            SegmentProfile segment = (object)link as SegmentProfile;
            if (segment != null)
            {
                builder.Append(':').Append(segment.StartTick())
                    .Append(':').Append(segment.EndTick())
                    .Append(':').Append(segment.StartDistance().ToString("R", CultureInfo.InvariantCulture))
                    .Append(':').Append(segment.EndDistance().ToString("R", CultureInfo.InvariantCulture));
            }
        }

        using (SHA256 sha = SHA256.Create())
        {
            return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(builder.ToString())));
        }
    }
}
