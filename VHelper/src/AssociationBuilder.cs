/*
 * Relates the Synchro links of a network scenario to Vissim link ids for Boundary O/D movements,
 * using one association key per role, zone and endpoint-node pair. BuildAssociations creates these
 * association rows from the scenario's targets and reuses Vissim ids from cached rows with the
 * same key. ParseAssociations checks each row of a Vissim CSV export against a supplied set of
 * target keys before accepting it. DescribeLinkStatus reports whether a mapped id resolves to a
 * Vissim link. ComputeFlows totals fitted ODME path volumes under the same keys, so flows and
 * associations can be matched by key.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using VHelper;

/// <summary>
/// Helpers that relate the Synchro links of a network scenario to the Vissim links and connectors
/// used by the Boundary O/D movements.
/// </summary>
internal static partial class AssociationBuilder
{
    /// <summary>
    /// Builds the boundary associations for the editor: for every target, the <see cref="SynchroLink"/>s
    /// named by its link keys, plus the Vissim link id of a cached association with the same key
    /// (otherwise <c>null</c>). Deterministic order.
    /// </summary>
    public static List<SynchroVissimBoundaryAssociation> BuildAssociations(NetworkScenario source, IEnumerable<SynchroVissimBoundaryAssociation> cachedAssociations)
    {
        List<SynchroVissimBoundaryAssociation> result;
        // Vissim scenarios and scenarios without an original Synchro network yield an empty list
        // instead of throwing.
        if (source == null || source.IsVissim || source.Original == null)
        {
            result = new List<SynchroVissimBoundaryAssociation>();
        }
        else
        {
            // Only cached rows that carry an id are kept. When several rows share a key, the first
            // one in input order supplies the id, because GroupBy keeps the source order within
            // each group.
            Dictionary<string, long?> cachedIds = (cachedAssociations ?? Enumerable.Empty<SynchroVissimBoundaryAssociation>())
                .Where(a => a != null && a.VissimLinkId.HasValue)
                .GroupBy(a => a.Key)
                .ToDictionary(g => g.Key, g => g.Select(a => a.VissimLinkId).First());
            // Null links are dropped first; two links that produce the same LinkKey would make
            // ToDictionary throw.
            Dictionary<string, SynchroLink> linksByKey = source.Original.Links.Values
                .Where(l => l != null)
                .ToDictionary(l => NetworkScenario.LinkKey(l), l => l);
            List<SynchroVissimBoundaryAssociation> associations = new List<SynchroVissimBoundaryAssociation>();
            foreach (NetworkODMETarget target in source.Targets
                .Where(x => x != null)
                .OrderBy(x => x.NodeId)
                .ThenBy(x => x.Kind))
            {
                // Distinct stops a target that lists the same link key twice from producing two
                // identical associations. Keys with no matching Synchro link are skipped silently.
                foreach (string key in target.LinkKeys.Distinct())
                {
                    SynchroLink link;
                    if (!linksByKey.TryGetValue(key, out link))
                    {
                        continue;
                    }

                    SynchroVissimBoundaryAssociation association = new SynchroVissimBoundaryAssociation
                    {
                        Role = target.Kind.ToString(),
                        ZoneId = target.NodeId,
                        FromNodeId = link.SourceNodeID,
                        ToNodeId = link.TargetNodeID,
                    };
                    // The cached id is copied only on an exact Key match, read after all
                    // identifying fields are set; otherwise the association keeps its constructed
                    // VissimLinkId.
                    long? id;
                    if (cachedIds.TryGetValue(association.Key, out id))
                    {
                        association.VissimLinkId = id;
                    }
                    associations.Add(association);
                }
            }

            // The final sort by role, zone, from-node and to-node makes the output independent of
            // dictionary and target enumeration order.
            result = associations.OrderBy(a => a.Role).ThenBy(a => a.ZoneId).ThenBy(a => a.FromNodeId)
                .ThenBy(a => a.ToNodeId).ToList();
        }

        return result;
    }

    /// <summary>
    /// Reads Vissim's Export OD-related Link Attributes CSV into boundary associations. Each data row
    /// must contain an O or D role, a zone ID, both endpoint node IDs and a positive link ID, and must
    /// match exactly one of the target keys.
    /// </summary>
    public static List<SynchroVissimBoundaryAssociation> ParseAssociations(string csvText, IEnumerable<SynchroVissimBoundaryAssociation> targetKeys)
    {
        if (csvText == null)
        {
            throw new ArgumentNullException("csvText");
        }

        HashSet<string> expectedKeys = new HashSet<string>(targetKeys.Select(x => x.Key));
        // Accepts both CRLF and LF endings, and ignores any lines before the header.
        string[] lines = csvText.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
        // The header is the first line starting with '$'. A leading byte-order-mark character is
        // trimmed first so that it cannot hide the '$'.
        int headerIndex = Array.FindIndex(lines, x => x != null && x.TrimStart('\uFEFF').StartsWith("$", StringComparison.Ordinal));
        if (headerIndex < 0)
        {
            throw new FormatException("The CSV does not contain a Vissim header row starting with '$'.");
        }

        string[] header = SplitCsvLine(lines[headerIndex].TrimStart('\uFEFF'));
        string[] expectedHeader = new[] { "$ODATTRIBUTES:ODZONENUMBER", "$LINK:NO", "$LINK:FROMNODENO", "$LINK:TONODENO", "$LINK:VOLUME" };
        // Column names are compared case-insensitively but must appear in exactly this order, with
        // no extra or missing columns.
        if (header.Length != expectedHeader.Length || !header.SequenceEqual(expectedHeader, StringComparer.OrdinalIgnoreCase))
        {
            throw new FormatException("Expected columns $ODATTRIBUTES:ODZONENUMBER, $LINK:NO, $LINK:FROMNODENO, $LINK:TONODENO, $LINK:VOLUME.");
        }

        List<SynchroVissimBoundaryAssociation> associations = new List<SynchroVissimBoundaryAssociation>();
        HashSet<string> seenKeys = new HashSet<string>();
        for (int i = headerIndex + 1; i < lines.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(lines[i]))
            {
                continue;
            }

            string[] cells = SplitCsvLine(lines[i]);
            long zoneId, fromNodeId, toNodeId, linkId;
            // Cells are read by position: cell 0 is the role, and cells 1 to 4 are the zone,
            // from-node, to-node and link id. For example, "o, 12, 100, 101, 5" gives zone 12,
            // nodes 100 to 101 and link 5. A link of 0 or "-3" parses but fails the positive
            // check. The reported row number is i + 1, the 1-based line in the whole text,
            // including lines before the header.
            if (cells.Length != 5 ||
                !long.TryParse(cells[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out zoneId) ||
                !long.TryParse(cells[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out fromNodeId) ||
                !long.TryParse(cells[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out toNodeId) ||
                !long.TryParse(cells[4], NumberStyles.Integer, CultureInfo.InvariantCulture, out linkId) ||
                linkId <= 0)
            {
                throw new FormatException("Row " + (i + 1).ToString() + " does not contain valid zone, from-node, to-node, and positive link numbers.");
            }

            // Normalises "o" and "d" to upper case; any other value passes through unchanged so
            // that the next check can reject it.
            string role = string.Equals(cells[0], "O", StringComparison.OrdinalIgnoreCase) ? "O" :
                string.Equals(cells[0], "D", StringComparison.OrdinalIgnoreCase) ? "D" : cells[0];
            if (role != "O" && role != "D")
            {
                throw new FormatException("Row " + (i + 1).ToString() + " is not an O or D row. Only O and D rows can update Boundary O/D movements.");
            }

            SynchroVissimBoundaryAssociation association = new SynchroVissimBoundaryAssociation
            {
                Role = role,
                ZoneId = zoneId,
                FromNodeId = fromNodeId,
                ToNodeId = toNodeId,
                VissimLinkId = linkId,
            };
            // Any unexpected or repeated key aborts the whole parse, so either every row is valid
            // or no list is returned.
            if (!expectedKeys.Contains(association.Key))
            {
                throw new FormatException("Row " + (i + 1).ToString() + " does not correspond to a Boundary OD exchange (" + association.Key + ").");
            }

            if (!seenKeys.Add(association.Key))
            {
                throw new FormatException("Row " + (i + 1).ToString() + " has a duplicate O/D, zone, and SYNCHRO link association (" + association.Key + ").");
            }

            associations.Add(association);
        }

        // A header followed only by blank lines is also rejected.
        if (associations.Count == 0)
        {
            throw new FormatException("The CSV did not contain any Boundary O/D validation/update rows.");
        }

        return associations;
    }

    private static string[] SplitCsvLine(string line)
    {
        // Splits on every comma and trims each cell; quote characters are not interpreted.
        return line.Split(',').Select(value => value.Trim()).ToArray();
    }

    /// <summary>
    /// Describes the state of the Vissim link or connector mapped to a boundary association.
    /// </summary>
    public static string DescribeLinkStatus(
        SynchroVissimBoundaryAssociation association,
        VISSIMNetwork conversion,
        bool hasUnknownOriginal,
        IEnumerable<SynchroVissimBoundaryAssociation> allAssociations)
    {
        // Conditions are tested in order and the first match wins. An id that refers to a
        // connector therefore reports the connector even if other associations share it, because
        // the duplicate check runs only for ids found in Links.
        string status;
        long? linkId = association.VissimLinkId;
        if (!linkId.HasValue)
        {
            status = "Vissim network IDs are not mapped; validation/export is unavailable";
        }
        else if (conversion == null)
        {
            status = "Vissim link or connector is missing";
        }
        else if (hasUnknownOriginal)
        {
            status = "Synchro ownership is unknown; validation/export is blocked";
        }
        else if (!conversion.Links.ContainsKey(association.VissimLinkId.Value))
        {
            status = conversion.Connectors.ContainsKey(association.VissimLinkId.Value) ?
                "Vissim connector is present" :
                "Vissim network object is missing";
        }
        else if (allAssociations.Count(x => x != null && x.VissimLinkId == association.VissimLinkId) > 1)
        {
            status = "Vissim network objects are duplicated for the " + association.Role.ToLowerInvariant() + " association; validation/export is blocked";
        }
        else
        {
            status = "Vissim link is present";
        }

        return status;
    }

    /// <summary>
    /// Sums the fitted ODME path volumes per boundary association key: the first edge of each path is
    /// credited to its origin zone ("O") and the last edge to its destination zone ("D"). Paths
    /// without a positive volume or without edges are skipped.
    /// </summary>
    public static Dictionary<string, double> ComputeFlows(NetworkScenario source, NetworkODMEResult result)
    {
        Dictionary<string, double> flows;
        // Any missing piece of scenario or ODME result yields an empty map.
        if (source == null || source.IsVissim || source.Original == null || result == null ||
            result.Problem == null || result.Problem.Paths == null || result.Fit == null || result.Fit.Values == null)
        {
            flows = new Dictionary<string, double>();
        }
        else
        {
            Dictionary<string, SynchroLink> linksByKey = source.Original.Links.Values
                .ToDictionary(l => NetworkScenario.LinkKey(l));
            Dictionary<string, double> totals = new Dictionary<string, double>();
            // Fit.Values[i] is the volume of Paths[i]; iterating to the shorter length keeps both
            // indexes in range.
            for (int i = 0, length = Math.Min(result.Problem.Paths.Count, result.Fit.Values.Length); i < length; i++)
            {
                double volume = result.Fit.Values[i];
                if (volume <= 0)
                {
                    continue;
                }

                NetworkODMEPath path = result.Problem.Paths[i];
                // Null edges are removed before picking the first and last edge. A single-edge
                // path therefore credits that one edge to both its O and its D key.
                List<NetworkODMEEdge> edges = path.Edges.Where(x => x != null).ToList();
                if (edges.Count == 0)
                {
                    continue;
                }

                // path.Origin and path.Destination are looked up in source.Zones to get the zone
                // ids used in the keys.
                foreach (RoleEdgeZone<string, NetworkODMEEdge, long> end in new[]
                {
                    new RoleEdgeZone<string, NetworkODMEEdge, long>("O", edges[0], source.Zones[path.Origin]),
                    new RoleEdgeZone<string, NetworkODMEEdge, long>("D", edges[edges.Count - 1], source.Zones[path.Destination])
                })
                {
                    SynchroLink link;
                    // Edges whose OriginalLinkKey has no Synchro link add nothing to the totals.
                    if (!linksByKey.TryGetValue(end.Edge.OriginalLinkKey, out link))
                    {
                        continue;
                    }

                    string key = SynchroVissimBoundaryAssociation.MakeKey(end.Role, end.Zone, link.SourceNodeID, link.TargetNodeID);
                    double existing;
                    // Volumes accumulate per key. For example, two paths from zone 5 with volumes
                    // 30 and 20 whose first edges map to the same link produce an O total of 50.
                    totals[key] = (totals.TryGetValue(key, out existing) ? existing : 0) + volume;
                }
            }

            flows = totals;
        }

        return flows;
    }

}
