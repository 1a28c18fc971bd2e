/*
 * Builds origin–destination zones for the selected freeway corridor and fills in their demand
 * values for the grid. ComputeCorridorOdZones parses each selected path into link-connector ids
 * and builds candidate zones from them. It then classifies the connectors of every included
 * corridor as entering or leaving to produce span records, and feeds zones and spans through a
 * route graph to resolve link demands. RefreshZoneDemands and RefreshApproachDemands each set a
 * zone's Cost from network flows or node turn counts, its Weight from observed or ramp data, and
 * its Speed as Cost minus Weight. All of them read flows keyed by
 * VHelperFile.WorkingPeriodStartTime and replace the window's shared result collections on each
 * run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the resolved zone list and, as side effects, replaces observedRows,
        /// connectionRecords, excludedLinks, corridorConnectorIds, connectedLinkIds and
        /// corridorFilter, so callers read those only after this returns. A path that is null or
        /// whose connector sequence fails to parse aborts the whole computation with
        /// InvalidOperationException.
        /// </summary>
        private List<RouteNode> ComputeCorridorOdZones()
        {
            List<long> linkIds;
            // The context object carries the network and connector set that the zone predicates
            // used later (IsCandidateZone, IsLinkedZone) read.
            ComputeContext context = new ComputeContext();
            context.owner = this;
            // The result collections are recreated before any work, so a throw midway leaves them
            // partly filled rather than holding the previous run.
            observedRows = new List<ObservedRow>();
            connectionRecords = new List<ConnectionRecord>();
            excludedLinks = new List<ExcludedLink>();
            corridorConnectorIds = new HashSet<long>();
            // Null-conditional access means the network is null when no host or provider is set;
            // later calls use it without a check.
            context.network = networkHost?.networkProvider?.CurrentNetwork();
            List<IList<long>> pathLinkIds = new List<IList<long>>();

            for (int index = 0; index < SelectedCorridor.Paths.Count; index++)
            {
                FreewayPathDefinition path = SelectedCorridor.Paths[index];
                if (path == null || !TryParseLinkIds(path.LinkConnectorSequence, out linkIds))
                {
                    throw new InvalidOperationException("");
                }
                pathLinkIds.Add(linkIds);
                // Each row records the path's position, id, name, link count, first and last link
                // id, and the ordered node ids along the path; ZoneIds is filled after zones are
                // generated.
                observedRows.Add(new ObservedRow()
                {
                    Index = index,
                    Kind = path.Id,
                    Origin2 = path.Name,
                    Link2 = linkIds.Count,
                    Flow2 = linkIds.First(),
                    Volume = linkIds.Last(),
                    LinkIds = context.network.GetOrderedNodeIDsAlongPath((IEnumerable<long>)linkIds).ToList()
                });
            }

            // The corridor link-connector set is the reference for the entering/leaving test
            // below: a connector counts as inside when its id is in this set.
            context.linkConnectorIds = CollectLinkConnectorIds();
            corridorConnectorIds = FreewayCorridorHelper.GetCorridorNodeSet(context.network, SelectedCorridor);
            string pathMessage;
            // Connector paths are built from all parsed paths at once; pathMessage is kept and
            // appended to the summary text at the end.
            List<RouteNode> zones = ConnectorPathBuilder.BuildConnectorPaths(context.network, (IEnumerable<IList<long>>)pathLinkIds, (ISet<long>)context.linkConnectorIds, (ISet<long>)corridorConnectorIds, out pathMessage);
            zones = zones.Where(new Func<RouteNode, bool>(context.IsCandidateZone)).ToList();
            AssignGeneratedZones(VHelperFile, SelectedCorridor, (IList<RouteNode>)zones);

            foreach (ObservedRow row in observedRows)
            {
                PathOrderContext order = new PathOrderContext();
                order.row = row;
                // A row's ZoneIds holds the integer keys of the zones that ContainsZone accepts
                // for that row, sorted ascending; the key and identity delegates are created once
                // and reused from DelegateCache.
                order.row.ZoneIds = zones
                    .Where(new Func<RouteNode, bool>(order.ContainsZone))
                    .Select(DelegateCache.zoneKeySelector ?? (DelegateCache.zoneKeySelector = new Func<RouteNode, int>(DelegateCache.DelegateFactory.GetKey)))
                    .OrderBy(DelegateCache.identitySelector ?? (DelegateCache.identitySelector = new Func<int, int>(DelegateCache.DelegateFactory.GetKey)))
                    .ToList();
            }

            List<SpanRecord> spans = new List<SpanRecord>();
            // Only corridors accepted by IsIncluded take part in span and connection
            // classification, not just the selected one.
            IEnumerable<FreewayCorridorDefinition> corridors = ((IEnumerable<FreewayCorridorDefinition>)Corridors)
                .Where(DelegateCache.corridorSelector ?? (DelegateCache.corridorSelector = new Func<FreewayCorridorDefinition, bool>(DelegateCache.DelegateFactory.IsIncluded)));
            foreach (FreewayCorridorDefinition corridor in corridors)
            {
                CorridorPathContext pathContext = new CorridorPathContext();
                pathContext.computeContext = context;
                pathContext.corridor = corridor;
                // Zones for each included corridor are rebuilt from a fresh CorridorPathBuilder
                // over the same network.
                List<RouteNode> corridorZones = BuildCorridorZones(pathContext.computeContext.network, new CorridorPathBuilder(pathContext.computeContext.network).BuildCorridor(pathContext.corridor), VHelperFile);

                foreach (RouteNode zone in corridorZones)
                {
                    // Every corridor zone gets a ConnectionRecord, even one whose connector is
                    // missing, so connectionRecords lists all zones with a status.
                    ConnectionRecord record = new ConnectionRecord()
                    {
                        CorridorId = pathContext.corridor.Id,
                        CorridorName = pathContext.corridor.Name,
                        ZoneId = zone.ZoneId,
                        ZoneType = zone.Type,
                        ConnectorId = zone.Span()
                    };
                    connectionRecords.Add(record);

                    RoadSegment connector;
                    // Internal-transfer zones and zones whose Span id has no entry in
                    // network.Connectors get a status but no link or source data, and never
                    // produce a span.
                    if (zone.IsInternalTransfer())
                    {
                        record.Status = "";
                    }
                    else if (!pathContext.computeContext.network.Connectors.TryGetValue(zone.Span(), out connector))
                    {
                        record.Status = "";
                    }
                    else
                    {
                        record.LinkConnectorId = connector.ID;
                        record.LinkId = connector.GetLinkId();
                        record.SourceId = connector.GetSourceId();
                        record.LinkInCorridor = pathContext.computeContext.linkConnectorIds.Contains(connector.GetLinkId());
                        record.SourceInCorridor = pathContext.computeContext.linkConnectorIds.Contains(connector.GetSourceId());
                        // Leaving means the connector's link is in the corridor set and its source
                        // is not; entering is the reverse. Example: link 50 in the set and source
                        // 70 not gives leaving true and entering false.
                        bool leaving = record.LinkInCorridor.Value && !record.SourceInCorridor.Value;
                        bool entering = !record.LinkInCorridor.Value && record.SourceInCorridor.Value;

                        // A connector is a boundary only when its direction agrees with the zone
                        // role: leaving for a destination, entering for an origin. Such a span
                        // ends at the outside end, which is the source for a leaving connector and
                        // the link for an entering one. Active marks outbound spans.
                        if (leaving && zone.IsDestination() || entering && zone.IsOrigin())
                        {
                            record.IsBoundary = true;
                            record.IsOutbound = leaving;
                            record.Status = leaving ? "" : "";
                            spans.Add(new SpanRecord()
                            {
                                Index = pathContext.corridor.Id,
                                Count = zone.ZoneId,
                                Label = zone.Label(),
                                Start = connector.ID,
                                End = leaving ? connector.GetSourceId() : connector.GetLinkId(),
                                Active = leaving
                            });
                        }
                        else if (!leaving && !entering)
                        {
                            record.Status = "";
                        }
                        else
                        {
                            // Direction disagrees with the zone role, such as a leaving connector
                            // on an origin zone; the record keeps the direction but no span is
                            // added.
                            record.IsOutbound = leaving;
                            record.Status = leaving ? "" : "";
                        }
                    }
                }

                // The zoneFilter delegate is cached on the shared compute context, so one
                // IsLinkedZone delegate serves every corridor in this run.
                IEnumerable<RouteNode> linkedZones = corridorZones
                    .Where(pathContext.computeContext.zoneFilter ?? (pathContext.computeContext.zoneFilter = new Func<RouteNode, bool>(pathContext.computeContext.IsLinkedZone)));
                foreach (RouteNode zone in linkedZones)
                {
                    ApproachContext3 zoneContext = new ApproachContext3();
                    zoneContext.pathContext = pathContext;
                    zoneContext.zone = zone;

                    // All network connectors are scanned for each linked zone, and
                    // MatchesConnector picks the ones tied to it.
                    IEnumerable<RoadSegment> candidates = zoneContext.pathContext.computeContext.network.Connectors.Values
                        .Where(zoneContext.connectorFilter ?? (zoneContext.connectorFilter = new Func<RoadSegment, bool>(zoneContext.MatchesConnector)));
                    foreach (RoadSegment candidate in candidates)
                    {
                        ConnectorMatch match = new ConnectorMatch();
                        match.zoneContext = zoneContext;
                        match.connector = candidate;

                        // An existing span matched by this connector is reused; otherwise an
                        // inactive span starting at the connector is added. Either way its zone,
                        // label and end (the connector's source id) are overwritten, so the last
                        // matching zone wins.
                        SpanRecord span = spans.FirstOrDefault(new Func<SpanRecord, bool>(match.Matches));
                        if (span == null)
                        {
                            span = new SpanRecord() { Index = match.zoneContext.pathContext.corridor.Id, Start = match.connector.ID, Active = false };
                            spans.Add(span);
                        }
                        span.Count = match.zoneContext.zone.ZoneId;
                        span.Label = match.zoneContext.zone.Label();
                        span.End = match.connector.GetSourceId();

                        // Only the first matching connection record is updated, taking this linked
                        // zone's id.
                        ConnectionRecord existing = connectionRecords.FirstOrDefault(new Func<ConnectionRecord, bool>(match.Matches));
                        if (existing != null)
                        {
                            existing.ZoneId = match.zoneContext.zone.ZoneId;
                        }
                    }
                }
            }

            // The key set of all spans, boundary and linked alike, is given to the graph builder
            // as the connected links.
            connectedLinkIds = new HashSet<long>(spans.Select(DelegateCache.spanKeySelector ?? (DelegateCache.spanKeySelector = new Func<SpanRecord, long>(DelegateCache.DelegateFactory.GetKey))));

            // The graph is built from the generated zones, not the per-corridor ones, and is then
            // used to resolve link demands. excludedLinks receives the links the resolver leaves
            // out.
            RouteFinder finder = new CorridorGraphBuilder(context.network).BuildFromSegments((IEnumerable<RouteNode>)zones, (ISet<long>)context.linkConnectorIds, (ISet<long>)connectedLinkIds);
            zones = LinkDemandResolver.ResolveLinkDemands((IList<RouteNode>)zones, (IEnumerable<SpanRecord>)spans, finder, out excludedLinks);
            // The summary holds the counts of the two zone kinds and the corridor connector count.
            // It adds a suffix whenever the count is not exactly one and appends pathMessage only
            // when it is non-empty.
            corridorFilter = string.Format("",
                    zones.Count(DelegateCache.firstKindCounter ?? (DelegateCache.firstKindCounter = new Func<RouteNode, bool>(DelegateCache.DelegateFactory.IsFirstKind))),
                    zones.Count(DelegateCache.secondKindCounter ?? (DelegateCache.secondKindCounter = new Func<RouteNode, bool>(DelegateCache.DelegateFactory.IsSecondKind))))
                + string.Format("", corridorConnectorIds.Count)
                + (corridorConnectorIds.Count == 1 ? string.Empty : "\u8def\u5fb6")
                + "\u3002"
                + (string.IsNullOrEmpty(pathMessage) ? string.Empty : "\u3002 " + pathMessage);

            return zones;
        }

        /// <summary>
        /// Runs in two passes over CorridorODZones. The first clears each zone and sets Cost from
        /// network flows. The second adds ramp-count data and notes, and it must follow the first
        /// because Speed is derived from Cost.
        /// </summary>
        private void RefreshZoneDemands()
        {
            VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            var notes = new Dictionary<RouteNode, string>();

            // 计算OD流量
            foreach (var zone in CorridorODZones)
            {
                zone.SetDemandValue((double?)null);
                // All derived values are reset so a zone whose lookup fails shows empty values
                // instead of those from an earlier refresh.
                zone.Cost = zone.Weight = zone.Speed = null;
                string reason;
                // The return value is ignored; a zone that fails keeps a null Cost and only its
                // reason note is kept.
                this.TryResolveZoneDemand(network, zone, out reason);
                notes[zone] = reason;
                zone.Address = null;
            }

            // 获取匝道计数
            Dictionary<int, double> rampCounts = null;
            string rampError = null;
            // pathTypeLabels is replaced before ramp demands are computed, so labels read in the
            // second pass cannot come from an earlier refresh.
            pathTypeLabels = new Dictionary<int, string>();

            if (CanUseHotDemand())
            {
                try
                {
                    // Only InvalidOperationException is caught here; its message is appended to
                    // affected zones' notes, and rampCounts stays null so no zone gets ramp data.
                    rampCounts = ComputeCorridorDemands();
                }
                catch (InvalidOperationException exception)
                {
                    rampError = exception.Message;
                }
            }

            foreach (var zone in CorridorODZones)
            {
                string note = notes.ContainsKey(zone) ? notes[zone] : "未知";

                if (rampCounts != null && rampCounts.TryGetValue(zone.ZoneId, out double rampCount))
                {
                    // With ramp data, Weight is the ramp count and Speed is what is left of Cost.
                    // Example: Cost 1200 and ramp count 300 give Speed 900, and Speed stays null
                    // when Cost is null.
                    zone.Weight = rampCount;

                    if (zone.Cost != null)
                    {
                        zone.Speed = zone.Cost - rampCount;
                    }

                    note += "；已成功获取匝道计数数据。";
                }
                else if (!CanUseHotDemand())
                {
                    // Without usable hot demand, Speed simply mirrors Cost and Weight stays null.
                    zone.Speed = zone.Cost;
                }
                else
                {
                    // The extra notes below are added only when Stamp has a value. They are
                    // checked in order: a path-type label for the zone, then the ramp error, then
                    // a generic not-obtained text.
                    var zoneId = zone.Stamp();
                    var ramps = zoneId.HasValue && pathTypeLabels.ContainsKey(zone.ZoneId);

                    if (ramps)
                    {
                        note += "；" + pathTypeLabels[zone.ZoneId];
                    }
                    else
                    {
                        zoneId = zone.Stamp();
                        var canInfo = zoneId.HasValue && !string.IsNullOrWhiteSpace(rampError);

                        if (canInfo)
                        {
                            note += "；" + rampError;
                        }
                        else
                        {
                            zoneId = zone.Stamp();
                            var do_data = zoneId.HasValue;
                            if (do_data)
                            {
                                note += "；未获取匝道数据";
                            }
                        }
                    }
                }

                // The note gains a closing terminator and is stored on the zone through Direction.
                zone.Direction(note + "。");
            }

            // Connector notes are applied after all zones are updated, using the same
            // working-period key as the flow lookups.
            LinkDemandResolver.ApplyConnectorNotes(CorridorODZones, network, VHelperFile.WorkingPeriodStartTime);
            IntersectionDataGrid?.Items.Refresh();
            UpdateZoneMappingStatus();
            RefreshSummary();
        }

        /// <summary>
        /// Tries two sources in order and stops at the first success. The first is the flow of the
        /// zone's own link connector, whose id is Duration or, when that is null, Span. The second
        /// is a scan along the zone's path. On failure the path scan's note replaces the default
        /// unless it is blank.
        /// </summary>
        private bool TryResolveZoneDemand(VISSIMNetwork network, RouteNode zone, out string note)
        {
            note = "未知";

            if (network == null || zone == null)
            {
                return false;
            }

            if (this.TryGetLinkConnectorDemand(network, zone.Duration() ?? zone.Span(), out double demand))
            {
                zone.Cost = demand;
                note = "";
                return true;
            }

            if (this.TryResolvePathDemand(network, zone, out double pathDemand, out string pathNote))
            {
                zone.Cost = pathDemand;
                note = pathNote;
                return true;
            }

            if (!string.IsNullOrWhiteSpace(pathNote))
            {
                note = pathNote;
            }

            return false;
        }

        /// <summary>
        /// Priority serves as the index of the zone's path in SelectedCorridor.Paths and must lie
        /// in 0..Count-1. Example: with 3 paths, Priority 2 is used and 3 is rejected. Only origin
        /// or destination zones qualify.
        /// </summary>
        private bool TryResolvePathDemand(VISSIMNetwork network, RouteNode zone, out double demand, out string note)
        {
            List<long> linkIds = null;
            demand = 0d;
            note = string.Empty;

            bool unusable = network == null
                || zone == null
                || !(zone.IsOrigin() || zone.IsDestination())
                || !zone.Priority().HasValue
                || SelectedCorridor?.Paths == null
                || zone.Priority().Value < 0
                || zone.Priority().Value >= SelectedCorridor.Paths.Count;
            if (unusable)
            {
                return false;
            }

            FreewayPathDefinition path = SelectedCorridor.Paths[zone.Priority().Value];
            if (path == null || !TryParseLinkIds(path.LinkConnectorSequence, out linkIds) || linkIds.Count == 0)
            {
                return false;
            }

            // Origins scan their path from the first link and destinations from the last, so each
            // takes the flow nearest its own end. Example: for links 10, 11, 12 a destination
            // tries 12, then 11, then 10.
            IEnumerable<long> sequence = zone.IsOrigin() ? (IEnumerable<long>)linkIds : linkIds.AsEnumerable().Reverse();
            foreach (long linkId in sequence)
            {
                double volume;
                if (!this.TryGetLinkConnectorDemand(network, linkId, out volume))
                {
                    continue;
                }

                NodeTurnData node;
                // A link counts only if it has a flow and TryFindEndNode finds a node for it. The
                // first link passing both tests supplies the demand, and its node and link ids go
                // into the note.
                if (!TryFindEndNode(network, linkId, zone.IsOrigin(), out node))
                {
                    continue;
                }

                demand = volume;
                note = string.Format(CultureInfo.CurrentCulture, "", zone.IsOrigin() ? "" : "", node.NodeId, linkId);
                return true;
            }

            note = zone.IsOrigin() ? "" : "";
            return false;
        }

        /// <summary>
        /// Looks up the connector in LinkConnectorsDict and its flow for the working period. A null
        /// or negative volume fails, zero counts as valid demand, and demand is 0 on any failure.
        /// </summary>
        private bool TryGetLinkConnectorDemand(VISSIMNetwork network, long linkConnectorId, out double demand)
        {
            demand = 0d;
            LinkConnector connector;
            ConnectorFlow flow;

            if (network == null
                || !network.LinkConnectorsDict.TryGetValue(linkConnectorId, out connector)
                || connector == null
                || !connector.GetFlowsByPeriod().TryGetValue(VHelperFile.WorkingPeriodStartTime, out flow))
            {
                return false;
            }

            int? volume = flow.GetVolume();
            if (!volume.HasValue || volume.Value < 0)
            {
                return false;
            }

            demand = volume.Value;
            return true;
        }

        /// <summary>
        /// Sums the node's turn counts that MatchesTurn accepts for this approach and direction. It
        /// throws InvalidOperationException, naming the node id, when the node has no timing for
        /// the working period or that timing's end differs from GetAnalysisEndTime.
        /// </summary>
        private double GetApproachVolume(ArterialApproachDefinition approach, bool isOrigin)
        {
            ApproachContext2 context = new ApproachContext2();
            context.isOrigin = isOrigin;
            context.approach = approach;

            NodeTiming timing;
            // Unlike the other lookups, this chain uses no null-conditional access on networkHost
            // or its provider.
            bool missing = !networkHost.networkProvider.CurrentNetwork().Nodes[context.approach.NodeId].GetNodesById().TryGetValue(VHelperFile.WorkingPeriodStartTime, out timing)
                || !(timing.EndTime == GetAnalysisEndTime());
            if (missing)
            {
                throw new InvalidOperationException("" + context.approach.NodeId.ToString() + "。");
            }

            return ((IEnumerable<KeyValuePair<string, int>>)timing.GetTurnCounts())
                .Where(new Func<KeyValuePair<string, int>, bool>(context.MatchesTurn))
                .Sum(DelegateCache.turnCountSelector ?? (DelegateCache.turnCountSelector = new Func<KeyValuePair<string, int>, double>(DelegateCache.DelegateFactory.GetKey)));
        }

        /// <summary>
        /// Sets each zone's Cost from arterial approach turn counts, Weight from the observed-flow
        /// snapshot, and Speed from them, then picks which one becomes the zone's demand value.
        /// </summary>
        private void RefreshApproachDemands()
        {
            // A valid snapshot is cleared when no ODME run is active and the stored HOT matrix
            // result is no longer current, so stale observed flows are not used as Weight.
            if (!IsODMERunning && IsObservedFlowSnapshotValid() && !IsStoredResultCurrent(FindStoredMatrixResult(CorridorDemandClass.HOT), true))
            {
                ClearObservedFlowSnapshot();
            }

            foreach (RouteNode zone in CorridorODZones)
            {
                ApproachFilter filter = new ApproachFilter();
                filter.approach = zone;
                // Take(2) is enough to tell no match, exactly one and several apart; only exactly
                // one approach is used, and the message chosen distinguishes zero from more than
                // one.
                List<ArterialApproachDefinition> approaches = ((IEnumerable<ArterialApproachDefinition>)GetArterialApproaches())
                    .Where(new Func<ArterialApproachDefinition, bool>(filter.Matches))
                    .Take(2)
                    .ToList();

                if (approaches.Count != 1)
                {
                    filter.approach.SetDemandValue((double?)null);
                    filter.approach.Speed = null;
                    filter.approach.Weight = null;
                    filter.approach.Cost = null;
                    filter.approach.Direction(approaches.Count == 0 ? "" : "");
                    continue;
                }

                ArterialApproachDefinition approach = approaches[0];
                try
                {
                    // Origins and destinations sum different turns of the same approach. A timing
                    // failure clears the zone and shows the exception message instead.
                    filter.approach.Cost = GetApproachVolume(approach, filter.approach.IsOrigin());
                }
                catch (InvalidOperationException exception)
                {
                    filter.approach.SetDemandValue((double?)null);
                    filter.approach.Speed = null;
                    filter.approach.Weight = null;
                    filter.approach.Cost = null;
                    filter.approach.Direction(exception.Message);
                    continue;
                }

                double observed;
                // Weight comes from demandByZone only while the snapshot is valid; otherwise it is
                // cleared.
                if (!IsObservedFlowSnapshotValid() || !demandByZone.TryGetValue(ZoneKeyOf(filter.approach), out observed))
                {
                    filter.approach.Weight = null;
                }
                else
                {
                    filter.approach.Weight = observed;
                }

                if (CanUseHotDemand())
                {
                    // With hot demand available, Speed is Cost minus observed Weight, or null
                    // without an observation. Example: Cost 800 and Weight 150 give Speed 650.
                    filter.approach.Speed = filter.approach.Weight.HasValue ? filter.approach.Cost - filter.approach.Weight : null;
                }
                else
                {
                    filter.approach.Speed = filter.approach.Cost;
                }

                // The HOT class takes the observed Weight as demand, and other classes take Speed.
                // In the example above that is 150 for HOT and 650 otherwise.
                filter.approach.SetDemandValue(SelectedCorridorDemandClass == CorridorDemandClass.HOT ? filter.approach.Weight : filter.approach.Speed);
                filter.approach.Direction(filter.approach.Elevation().HasValue ? "" : "");
            }

            // The grid is refreshed once after all zones are updated so it shows the new values.
            IntersectionDataGrid?.Items.Refresh();
        }
    }
}
