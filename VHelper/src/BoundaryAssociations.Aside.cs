/*
 * Moved aside unchanged from BoundaryAssociations.cs: BuildBoundaryAssociations. It filters the
 * Synchro links on SynchroLink.EMID and orders the endpoints by NetworkODMETarget.ZoneId, and
 * neither member stands anywhere in the project (the older copy, AssociationBuilder.BuildAssociations,
 * filters nothing and orders by NodeId). Out of the build; its only caller, OdMatrixWindow, is out too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VHelper;

internal static partial class BoundaryAssociations
{
    /// <summary>
    /// Builds one association per distinct link of each target endpoint and keeps the VissimLinkId
    /// that the caller already held for the same key, so rebuilding does not lose assignments.
    /// </summary>
    public static List<SynchroVissimBoundaryAssociation> BuildBoundaryAssociations(
        NetworkODMESession session,
        IEnumerable<SynchroVissimBoundaryAssociation> currentAssociations)
    {
        // A null session, a session with IsVissim set, or one with no original network yields an
        // empty list rather than an error.
        if (session == null || session.IsVissim || session.Original == null)
        {
            return new List<SynchroVissimBoundaryAssociation>();
        }

        // When several current entries share a key, only the first one's VissimLinkId is kept;
        // entries that are null or have a blank key are ignored.
        Dictionary<string, long?> currentByKey = (currentAssociations ?? Enumerable.Empty<SynchroVissimBoundaryAssociation>())
            .Where(item => item != null && !string.IsNullOrWhiteSpace(item.Key))
            .GroupBy(item => item.Key)
            .ToDictionary(group => group.Key, group => group.First().VissimLinkId);

        // Links with an EMID of zero or less are left out, so endpoint link keys that point to
        // them are skipped below.
        Dictionary<string, SynchroLink> linkByKey = session.Original.Links.Values
            .Where(item => item != null && item.EMID > 0)
            .ToDictionary(item => NetworkODMESession.LinkKey(item));

        List<SynchroVissimBoundaryAssociation> merged = new List<SynchroVissimBoundaryAssociation>();
        // Only endpoints with a positive NodeId are used; ZoneId is set from NodeId, not from the
        // endpoint's ZoneId.
        foreach (NetworkODMETarget endpoint in session.Targets.Where(item => item != null && item.NodeId > 0).OrderBy(item => item.ZoneId).ThenBy(item => item.Kind.ToString()))
        {
            // Distinct stops one endpoint that lists the same link twice from adding two identical
            // associations.
            foreach (string linkKey in endpoint.LinkKeys.Distinct())
            {
                if (!linkByKey.TryGetValue(linkKey, out SynchroLink link))
                {
                    continue;
                }

                SynchroVissimBoundaryAssociation association = new SynchroVissimBoundaryAssociation
                {
                    Role = endpoint.Kind.ToString(),
                    ZoneId = endpoint.NodeId,
                    FromNodeId = link.SourceNodeID,
                    ToNodeId = link.TargetNodeID
                };

                // This lookup is how an earlier assignment survives: a key that matches keeps its
                // old link id, and any other key starts with no id.
                if (currentByKey.TryGetValue(association.Key, out long? vissimLinkId))
                {
                    association.VissimLinkId = vissimLinkId;
                }

                merged.Add(association);
            }
        }

        // The final sort on role, zone, from node and to node gives the same order on every run,
        // whatever order the targets were in.
        return merged
            .OrderBy(item => item.Role)
            .ThenBy(item => item.ZoneId)
            .ThenBy(item => item.FromNodeId)
            .ThenBy(item => item.ToNodeId)
            .ToList();
    }
}
