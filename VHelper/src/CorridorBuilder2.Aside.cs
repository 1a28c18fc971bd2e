/*
 * Moved aside unchanged from CorridorBuilder2.cs: the corridor connection plan (BuildCorridorPlan),
 * the merging of connections fed by one upstream link (FilterCorridorConnections) and the outer
 * corridors' connector records (CollectOuterConnectors). They read an ImportBuffer with node,
 * warning and inner-connector members, a five-set RouteBuilder2.BuildRoutes, ArterialRules and a
 * StatusRecord.zoneId that stand nowhere in the project under a certain name. Out of the build;
 * CorridorBuilder2.StandIns.cs holds the stand-in for BuildCorridorPlan.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CorridorBuilder2
{
    internal static ImportBuffer BuildCorridorPlan(VHelper.VISSIMNetwork network, VHelper.VHelperFile file, VHelper.FreewayCorridorDefinition freewayCorridor, IEnumerable<VHelper.FreewayCorridorDefinition> outerFreewayCorridors, Func<VHelper.FreewayCorridorDefinition, List<NetworkElement>> innerFreewayConnectorGenerator)
    {
        if (network == null) { throw new ArgumentNullException(nameof(network)); }
        if (freewayCorridor == null) { throw new ArgumentNullException(nameof(freewayCorridor)); }
        // A null peer list becomes empty, and only candidates that pass IsOuterCorridorCandidate
        // are kept for link collection and connector lookup.
        var outerFreewayCorridorDefinitions = (outerFreewayCorridors ?? Enumerable.Empty<VHelper.FreewayCorridorDefinition>()).Where(a => IsOuterCorridorCandidate(a)).ToList();
        var result = new ImportBuffer();

        var pathSequences = new List<IList<long>>();
        for (int i = 0; i < freewayCorridor.Paths.Count; i++)
        {
            var path = freewayCorridor.Paths[i];
            // The message counts paths from one, so a failure on the first path reports
            // "definition 1"; a null path is reported the same way as an unparsable one.
            if (path == null || !IdParser.TryParseIdList(path.LinkConnectorSequence, out var linkIds)) { throw new System.InvalidOperationException($"Failed to parse path definition {i + 1}."); }
            pathSequences.Add(linkIds);
            // The entry stores the first and last parsed ids as startTime and endTime and the
            // count as priority; an empty parsed list would make First throw here.
            result.GetPathEntries().Add(new ExportEntry { sequence = i, rank = path.Id, label = path.Name, priority = linkIds.Count, startTime = linkIds.First(), endTime = linkIds.Last(), linkIds = network.GetOrderedNodeIDsAlongPath(linkIds).ToList() });
        }

        var outerLinkIds = CollectCorridorLinkIds(outerFreewayCorridorDefinitions);
        result.AddLinks(outerLinkIds);
        result.SetNodes(CorridorPathResolver.GetDistinctNodes(network, freewayCorridor));

        // The unfiltered peer list is passed to CollectArterialLinkIds, so arterial corridors that
        // fail IsOuterCorridorCandidate still contribute links.
        var connectors = RouteBuilder2.BuildRoutes(network, pathSequences, outerLinkIds, result.GetNodes(), CollectArterialLinkIds(outerFreewayCorridors, freewayCorridor), out var warning);
        result.AddWarning(warning);

        connectors = connectors.Where(a => IsCorridorConnector(network, freewayCorridor, a)).ToList();

        // Zone assignment runs only on the connectors that survived the corridor filter above.
        CorridorZoneBuilder.ResolveZoneAssignments(file, freewayCorridor, connectors);

        foreach (var path in result.GetPathEntries())
        {
            // Each path gets the sorted positions of the connectors lying on it, so this must run
            // after the connector list is final.
            path.laneIndices = connectors.Where(a => IsOnPath(path, a)).Select(a => GetPathPosition(a)).OrderBy(a => a).ToList();
        }

        // Without a supplied generator, each outer corridor's connectors are built from scratch
        // through LoadCorridorLinks; the connector records in the buffer are filled as a side
        // effect.
        var innerCorridorConnectorDefinitions = CollectOuterConnectors(network, outerFreewayCorridorDefinitions, innerFreewayConnectorGenerator ?? (a => LoadCorridorLinks(network, file, a)), outerLinkIds, result.GetConnectorRecords());
        // These ids must be stored before the subgraph is built, because BuildSubgraph reads them
        // back from the buffer.
        result.SetInnerConnectorIds(new HashSet<long>(innerCorridorConnectorDefinitions.Select(a => a.startTicks)));
        var router = new NetworkGraphBuilder(network).BuildSubgraph(connectors, outerLinkIds, result.GetInnerConnectorIds(), null);
        result.SetConnectors(FilterCorridorConnections(network, ArterialRules.ResolveConnections(connectors, innerCorridorConnectorDefinitions, router, out var outerCorridorPathListInfos, network)));

        #region Final Post-Processing
        // The last argument is every link id used by any mainline path, with duplicates collapsed.
        LinkConnectionResolver.ApplyLinkConnections(network, result.GetConnectors(), outerLinkIds, new HashSet<long>(pathSequences.SelectMany(a => a)));

        result.AddResults(outerCorridorPathListInfos);
        #endregion

        return result;
    }

    /// <summary>
    /// Groups connections by the upstream link of their single incoming connector and keeps one
    /// connection per group. For example, if c1 sits on link 20 and c2 on link 21, and each is fed
    /// only from link 10, then when every connector leaving link 10 passes IsGroupConnector for
    /// {20, 21}, the lower-ordered c1 is moved onto link 10 with its distance cleared and c2 is
    /// dropped.
    /// </summary>
    internal static List<NetworkElement> FilterCorridorConnections(VHelper.VISSIMNetwork network, List<NetworkElement> connections)
    {
        // A null network or list is returned unchanged, which skips merging.
        if (network == null || connections == null) { return connections; }
        var groups = new Dictionary<long, List<NetworkElement>>();
        foreach (var c in connections.Where(a => IsGroupCandidate(network, a)))
        {
            var incoming = GetIncomingConnectors(network, c.GetLinkNumber());
            // Connections with zero or several incoming connectors, or whose feeder does not start
            // on a known link, stay ungrouped.
            if (incoming.Count != 1 || !network.Links.ContainsKey(incoming[0].StartTick())) { continue; }
            if (!groups.TryGetValue(incoming[0].StartTick(), out var group))
            {
                groups[incoming[0].StartTick()] = group = new List<NetworkElement>();
            }
            group.Add(c);
        }

        var merged = new HashSet<NetworkElement>();
        foreach (var pair in groups.Where(a => IsLinkGroup(a)))
        {
            var linkIds = new HashSet<long>(pair.Value.Select(a => GetLinkId(a)));
            // A group is skipped if the upstream link also feeds some connector outside it.
            if (!GetOutgoingConnectors(network, pair.Key).All(a => IsGroupConnector(linkIds, a))) { continue; }
            var ordered = pair.Value.OrderBy(a => GetLinkOrder(a)).ToList();
            // The kept connection is changed in place, so callers holding this object see its new
            // link.
            var first = ordered[0];
            first.LinkId = pair.Key;
            first.SetLinkNumber(pair.Key);
            first.SetDistance(null);
            merged.UnionWith(ordered.Skip(1));
        }

        // When nothing merged, the original list instance is returned rather than a copy.
        return merged.Count == 0 ? connections : connections.Where(a => !merged.Contains(a)).ToList();
    }

    /// <summary>
    /// Runs three passes per outer corridor. It appends one search record per generated connector
    /// to the shared list, and returns status records for connectors that cross the mainline
    /// boundary. isClosed marks outbound records.
    /// </summary>
    private static List<StatusRecord> CollectOuterConnectors(VHelper.VISSIMNetwork network, IEnumerable<VHelper.FreewayCorridorDefinition> outerCorridors, Func<VHelper.FreewayCorridorDefinition, List<NetworkElement>> innerCorridorConnectorGenerator, ISet<long> mainlineFreewayLinks, List<SearchCriteria> innerCorridorConnectorInfos)
    {
        var output = new List<StatusRecord>();
        foreach (var outerCorridor in outerCorridors)
        {
            var innerCorridorConnectors = innerCorridorConnectorGenerator(outerCorridor) ?? new List<NetworkElement>();
            foreach (var innerConnector in innerCorridorConnectors)
            {
                var item = new SearchCriteria { Limit = outerCorridor.Id, Keyword = outerCorridor.Name, Offset = innerConnector.ZoneId, Mode = innerConnector.Type, MinSize = innerConnector.GetLinkNumber() };
                innerCorridorConnectorInfos.Add(item);

                // Internal transfers and connectors missing from the network are recorded with
                // owner "No" and are not considered further.
                if (innerConnector.IsInternalTransfer()) { item.Owner = "No"; continue; }
                if (!network.Connectors.TryGetValue(innerConnector.GetLinkNumber(), out var conn)) { item.Owner = "No"; continue; }

                item.MaxSize = conn.ID;
                item.MinDate = conn.StartTick();
                item.MaxDate = conn.EndTick();
                // Whether the connector starts or ends on a mainline link decides the flow
                // direction.
                item.IsArchived = mainlineFreewayLinks.Contains(conn.StartTick());
                item.IsStarred = mainlineFreewayLinks.Contains(conn.EndTick());
                var direction = DemandFlowHelper.ToFlowDirection(item.IsArchived.Value, item.IsStarred.Value);
                var isOutbound = direction == ConnectionKind.Outbound;
                var isInbound = direction == ConnectionKind.Inbound;

                // A direction that matches what the connector accepts produces a status record;
                // its endTicks is the connector's end link, as in the later passes.
                if ((isOutbound && innerConnector.AcceptsDestination()) ||
                    (isInbound && innerConnector.AcceptsOrigin()))
                {
                    item.IncludeHidden = true;
                    item.IsPublic = isOutbound;
                    item.Owner = isOutbound ? "RefRdOut" : "RefRdInn";
                    output.Add(new StatusRecord { index = outerCorridor.Id, zoneId = innerConnector.ZoneId, key = innerConnector.GetName(), startTicks = conn.ID, endTicks = conn.EndTick(), isClosed = isOutbound });
                    continue;
                }
                else if (!isOutbound && !isInbound)
                {
                    item.Owner = "NotFwdBwd";
                }
                else
                {
                    // A direction the connector does not accept keeps the reversed owner label and
                    // produces no status record.
                    item.IsPublic = isOutbound;
                    item.Owner = isOutbound ? "RefRdInn" : "RefRdOut";
                }
            }

            // Second pass: for origin-accepting connectors, network connectors that run from off
            // the mainline into their link. That link must itself be a mainline link, or no
            // connector matches.
            foreach (var inboundLink in innerCorridorConnectors.Where(a => !a.IsInternalTransfer() && a.AcceptsOrigin() && network.Links.ContainsKey(a.LinkId)))
            {
                foreach (var connector in network.Connectors.Values.Where(a => a != null && a.EndTick() == inboundLink.LinkId && !mainlineFreewayLinks.Contains(a.StartTick()) && mainlineFreewayLinks.Contains(a.EndTick())))
                {
                    // Deduplicates by corridor and connector id against records from all earlier
                    // passes.
                    if (output.Any(a => a.index == outerCorridor.Id && a.startTicks == connector.ID)) { continue; }
                    var record = new StatusRecord { index = outerCorridor.Id, startTicks = connector.ID, isClosed = false };
                    output.Add(record);
                    record.zoneId = inboundLink.ZoneId;
                    record.key = inboundLink.GetName();
                    record.endTicks = connector.EndTick();
                    var existing = innerCorridorConnectorInfos.FirstOrDefault(a => a.Limit == outerCorridor.Id && a.MaxSize == connector.ID);
                    if (existing != null)
                    {
                        existing.Offset = inboundLink.ZoneId;
                    }
                }
            }

            // Third pass: network connectors leaving a mainline link toward a non-mainline link.
            foreach (var outboundLink in innerCorridorConnectors.Where(a => !a.IsInternalTransfer() && a.AcceptsDestination() && network.Links.ContainsKey(a.LinkId)))
            {
                foreach (var connector in network.Connectors.Values.Where(a => a != null && a.StartTick() == outboundLink.LinkId && mainlineFreewayLinks.Contains(a.StartTick()) && !mainlineFreewayLinks.Contains(a.EndTick())))
                {
                    if (output.Any(a => a.index == outerCorridor.Id && a.startTicks == connector.ID)) { continue; }
                    output.Add(new StatusRecord { index = outerCorridor.Id, zoneId = outboundLink.ZoneId, key = outboundLink.GetName(), startTicks = connector.ID, endTicks = connector.EndTick(), isClosed = true });
                    // The first record for this corridor and zone not yet marked is filled in as
                    // outbound.
                    var existing = innerCorridorConnectorInfos.FirstOrDefault(a => a.Limit == outerCorridor.Id && a.Offset == outboundLink.ZoneId && !a.IncludeHidden);
                    if (existing != null)
                    {
                        existing.IncludeHidden = true;
                        existing.IsPublic = true;
                        existing.MaxSize = connector.ID;
                        existing.MinDate = connector.StartTick();
                        existing.MaxDate = connector.EndTick();
                        existing.IsArchived = true;
                        existing.IsStarred = false;
                        existing.Owner = RuntimeGuard.Lookup(1924536190);
                    }
                }
            }
        }
        return output;
    }
}
