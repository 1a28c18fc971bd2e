/*
 * Turns the selected corridor's stored ODME demand into route sections, demand comparison records
 * and per-zone totals. TryBuildOdmeResult first calls TryLoadOdmeData, which checks editor state,
 * picks the vehicle type, expands the stored values into a zone-by-zone matrix and lists the
 * RouteNode zones in result.ZoneIds order. It then calls TryBuildRoutes, which reads
 * demand[fromIndex, toIndex] against odZones by that same index, finds and adjusts a connector
 * path for each positive cell, and fixes start and end offsets. Each Try method stops at its first
 * failure, setting errMsg and returning false.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow
    {
        /// <summary>
        /// Only as many segments are walked as both the plan's segment list and the checks list
        /// have; with 5 segments and 3 checks, only the first 3 are used. Each segment with lanes
        /// gives one record for its own link and one per ramp, but only where TryFindLinkVolume
        /// finds a volume.
        /// </summary>
        private List<ElementDifference> BuildDemandRecords(VISSIMNetwork network, IList<OdmeRampInput> corridorPathResults, int segmentLimit)
        {
            var data = new List<ElementDifference>();
            // conn gathers express-lane link ids, adding the sequences of express-lane path
            // connections. Below, it decides whether a ramp on a general-purpose path is looked up
            // as express-lane.
            var conn = GetExpressLaneLinkIds();

            foreach (var pathCon in SelectedCorridor.PathConnections ?? Enumerable.Empty<FreewayPathConnectionDefinition>())
                if (pathCon != null && IsExpressLaneConnection(SelectedCorridor, pathCon)) AddLinkSequence(conn, pathCon.LinkConnectorSequence);

            foreach (var pathResult in corridorPathResults ?? Enumerable.Empty<OdmeRampInput>())
            {
                var pathOutput = pathResult.GetPlan();
                // GetSegments() and GetChecks() are indexed in step, so segment i is paired with
                // check i.
                var segmentCount = Math.Min(pathOutput.GetSegments().Count, pathResult.GetChecks().Count);

                for (var i = 0; i < segmentCount; i++)
                {
                    var segment = pathOutput.GetSegments()[i];
                    var segmentBeh = pathResult.GetChecks()[i];

                    // A segment with a null or empty lane list gives no records at all, ramp
                    // records included, and only its first lane entry is read.
                    if (segmentBeh?.GetLanes() == null || segmentBeh.GetLanes().Count == 0) continue;

                    var pair = segmentBeh.GetLanes()[0];
                    var isXLPath = pathOutput.GetEntryPath().PathType == FreewayPathType.ExpressLanes;
                    if (TryFindLinkVolume(network, segment.LinkID, segmentLimit, isXLPath ? VehicleClass.ExpressLane : VehicleClass.All, isXLPath, out var limit))
                        data.Add(new ElementDifference(pathOutput.GetEntryPath().Name, segment.LinkID, StringTable.Lookup(114387907), limit, pair.geu()));

                    for (var j = 0; j < segment.RampIDs.Count; j++)
                    {
                        var rampId = segment.RampIDs[j];
                        // A ramp missing from the umd() map is still compared, with a rate of 0.
                        if (!pair.umd().TryGetValue(rampId, out var rate)) rate = 0;

                        var isCon = TryGetRampId(network, segment, j, out var opp);
                        // A ramp counts as express-lane if the whole path is express-lane, or if
                        // either the ramp id or its paired id from TryGetRampId is in conn.
                        var addXL = isXLPath || conn.Contains(rampId) || (isCon && conn.Contains(opp));
                        var addLimit = addXL ? VehicleClass.ExpressLane : VehicleClass.All;

                        // The paired id is tried first, then the ramp's own id. When TryGetRampId
                        // succeeded, the record is keyed by the paired id even if the volume came
                        // from the fallback lookup.
                        var found = isCon && TryFindLinkVolume(network, opp, segmentLimit, addLimit, addXL, out limit);
                        if (!found)
                            found = TryFindLinkVolume(network, rampId, segmentLimit, addLimit, addXL, out limit);
                        if (found)
                            data.Add(new ElementDifference(pathOutput.GetEntryPath().Name, isCon ? opp : rampId, StringTable.Lookup(114387924), limit, rate));
                    }
                }
            }

            return data;
        }

        /// <summary>
        /// resultRecords stays null whenever loading or route building fails. network is still set,
        /// because TryLoadOdmeData assigns it before any check.
        /// </summary>
        private bool TryBuildOdmeResult(CorridorDemandClass demandClass, out VISSIMNetwork network, out OdmeResult resultRecords, out string errMsg)
        {
            resultRecords = null;
            // Loading must come first, because TryBuildRoutes needs the matrix and ordered zones
            // that it produces.
            if ( !TryLoadOdmeData(demandClass, out network, out var result, out var odZones, out var demand, out var vehicleClass, out errMsg) ) return false;
            if ( !TryBuildRoutes(network, result, odZones, demand, out var valueSections, out errMsg) ) return false;
            var r = new OdmeResult();
            r.nar(result);
            r.VehicleClass = vehicleClass;
            r.nar(valueSections);
            resultRecords = r;

            return true;
        }

        /// <summary>
        /// Every out value gets a default before the checks run. The checks go in a fixed order
        /// (running state, selection, network, class mapping, stored result, validation, currency,
        /// matrix, zones), and the first failing one decides the message.
        /// </summary>
        private bool TryLoadOdmeData(CorridorDemandClass demandClass, out VISSIMNetwork network, out CorridorODMEResultRecord result, out List<RouteNode> odZones, out double[,] demand, out VehicleType vehicleClass, out string errMsg)
        {
            network = networkHost?.networkProvider?.CurrentNetwork();
            result = null;
            odZones = new List<RouteNode>();
            demand = null;
            vehicleClass = null;
            errMsg = string.Empty;

            if (IsODMERunning) { errMsg = StringTable.Lookup(114387929); return false; }
            if (SelectedCorridor == null || VHelperFile == null) { errMsg = StringTable.Lookup(114387722); return false; }
            if (network == null) { errMsg = StringTable.Lookup(114353684); return false; }
            if (!TryMapDemandClasses(out var generalPurposeDemand, out var hotDemand, out errMsg)) return false;

            // Only CorridorDemandClass.HOT picks the HOT type; any other class picks the
            // general-purpose type.
            vehicleClass = demandClass == CorridorDemandClass.HOT ? hotDemand : generalPurposeDemand;
            if (vehicleClass == null) { errMsg = demandClass == CorridorDemandClass.HOT ? StringTable.Lookup(114388156) : StringTable.Lookup(114387819); return false; }

            result = FindStoredMatrixResult(demandClass);
            if (result == null) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388167), DemandClassLabel(demandClass), VHelperFile.WorkingPeriodStartTime, GetAnalysisEndTime()); return false; }
            if (!vld(false) || routeFinder == null) { errMsg = StringTable.Lookup(114328409); return false; }
            if (!IsStoredResultCurrent(result, true)) { errMsg = StringTable.Lookup(114388020); return false; }
            if (!TryExpandValuesToMatrix(result, out demand, out errMsg)) return false;

            // Zone ids are matched ignoring case, and when two zones share an id the first one is
            // kept.
            var odZonesDict = GetZonesForDemandClass(demandClass, true).GroupBy(z => z.ZoneId, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var zoneID in result.ZoneIds)
            {
                // A zone id with no match empties odZones before failing, so a caller never gets a
                // partial list.
                if (!odZonesDict.TryGetValue(zoneID, out var zone)) { errMsg = StringTable.Lookup(114388045) + zoneID + StringTable.Lookup(114315568); odZones.Clear(); return false; }
                odZones.Add(zone);
            }

            return true;
        }

        /// <summary>
        /// Every ordered pair is visited, including from == to. A cell below -0.000001, NaN or
        /// infinite fails the build, and values up to 0.000001 are skipped. So -0.0000005 counts as
        /// zero, while -0.00001 is an error.
        /// </summary>
        private bool TryBuildRoutes(VISSIMNetwork network, CorridorODMEResultRecord result, IList<RouteNode> odZones, double[,] demand, out List<CorridorSegment> valueSections, out string errMsg)
        {
            valueSections = new List<CorridorSegment>();
            errMsg = string.Empty;

            for (int fromIndex = 0; fromIndex < odZones.Count; fromIndex++)
            {
                for (int toIndex = 0; toIndex < odZones.Count; toIndex++)
                {
                    double flow = demand[fromIndex, toIndex];
                    if (double.IsNaN(flow) || double.IsInfinity(flow) || flow < -0.000001) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388371), odZones[fromIndex].ZoneId, odZones[toIndex].ZoneId, flow); return false; }
                    if (flow <= 0.000001) continue;

                    RouteNode fromZone = odZones[fromIndex];
                    RouteNode toZone = odZones[toIndex];
                    // Each positive cell needs an origin-capable from zone and a
                    // destination-capable to zone; otherwise the whole build fails.
                    if (!fromZone.IsOrigin() || !toZone.IsDestination()) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388435), flow, fromZone.ZoneId, toZone.ZoneId); return false; }

                    var path = BuildRouteSequence(fromZone, toZone, result.DemandClass);
                    if (path?.Item1 == null || path.Item1.Count == 0) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388251), DemandClassLabel(result.DemandClass), fromZone.ZoneId, toZone.ZoneId); return false; }
                    if (flow > float.MaxValue) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388313), fromZone.ZoneId, toZone.ZoneId); return false; }

                    List<long> connectorSequence = path.Item1.ToList();

                    // When the origin carries a positive Stamp, the path is cut to start there:
                    // [10,20,30] with 20 becomes [20,30]. If the id is missing (index -1) or
                    // already first, the path is unchanged.
                    if (TryGetLinkId(fromZone, out long startMergeID))
                    {
                        var mergeIndex = connectorSequence.IndexOf(startMergeID);
                        if (mergeIndex > 0) connectorSequence.RemoveRange(0, mergeIndex);
                    }

                    // A destination with a positive Stamp must name a connector in the network
                    // that ConnectorFinder.jlo accepts for this path and the zone's LinkId.
                    if (TryGetLinkId(toZone, out long endDivergeID) && (!network.Connectors.TryGetValue(endDivergeID, out RoadSegment endDiverge) || !ConnectorFinder.jlo(endDiverge, toZone.LinkId, connectorSequence))) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388725), toZone.ZoneId, endDivergeID); return false; }

                    // Internal-transfer origins get a prefix merged in by TryExpandPathSequence.
                    // Other origins get ResolveUpstreamLink's id prepended, but only when it
                    // differs from the current first id.
                    if (fromZone.IsInternalTransfer()) { if (!TryExpandPathSequence(network, fromZone, odZones, connectorSequence, out errMsg)) return false; }
                    else { var firstConID = ResolveUpstreamLink(network, fromZone, connectorSequence[0]); if (connectorSequence[0] != firstConID) connectorSequence.Insert(0, firstConID); }

                    // For an internal-transfer destination with a positive Span, Span is appended
                    // unless it is already last.
                    if (toZone.IsInternalTransfer() && toZone.Span() > 0 && connectorSequence[connectorSequence.Count - 1] != toZone.Span()) connectorSequence.Add(toZone.Span());

                    var firstID = connectorSequence[0]; var lastID = ResolveDownstreamLink(network, toZone, connectorSequence[connectorSequence.Count - 1]);
                    if (connectorSequence[connectorSequence.Count - 1] != lastID) connectorSequence.Add(lastID);
                    // Both ends must be in LinkConnectorsDict. ComputeEndOffset indexes that
                    // dictionary directly with lastID, so it relies on this check.
                    if (!network.LinkConnectorsDict.ContainsKey(firstID) || !network.LinkConnectorsDict.ContainsKey(lastID)) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388607), fromZone.ZoneId, toZone.ZoneId); return false; }

                    double startDistance = ComputeStartOffset(network, fromZone, firstID);
                    // Only the interior ids go into pathConIDs: [1,2,3,4] gives [2,3]. A sequence
                    // of one or two ids gives an empty list, because Math.Max keeps the Take count
                    // from going negative.
                    var pathConIDs = connectorSequence.Skip(1).Take(Math.Max(0, connectorSequence.Count - 2)).ToList();
                    double endDistance = ComputeEndOffset(network, toZone, lastID);
                    // Any single pair whose static route end distance can't be computed fails the
                    // whole build, not just that section.
                    if (!network.TryGetStaticRouteEndDistance(firstID, startDistance, pathConIDs, lastID, endDistance, out double routeEndDistance)) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388886), fromZone.ZoneId, toZone.ZoneId); return false; }

                    // mxa and mxb are called with zones, ids, a distance and an id list. The
                    // argument type picks which overload sets each value.
                    var section = new CorridorSegment();
                    section.mxa(fromZone);
                    section.mxb(toZone);
                    section.mxa(firstID);
                    section.StartDistance = startDistance;
                    section.mxb(lastID);
                    section.mxa(routeEndDistance);
                    section.Flow = flow;
                    section.mxa(pathConIDs);
                    valueSections.Add(section);
                }
            }

            return true;
        }

        /// <summary>
        /// Order of preference: a positive Stamp on the zone, then the given start id for null or
        /// internal-transfer zones. After that comes the id from ConnectorPathLookup.jnu, used when
        /// the start connector is that id or its GetLinkId() equals it. Otherwise the given start
        /// id is returned.
        /// </summary>
        private static long ResolveUpstreamLink(VISSIMNetwork network, RouteNode zone, long startConnectorID)
        {
            if (TryGetLinkId(zone, out var sink)) return sink;
            if (zone == null || zone.IsInternalTransfer()) return startConnectorID;
            if (!ConnectorPathLookup.jnu(network, zone, out long positiveDiverge)) return startConnectorID;
            if (startConnectorID == positiveDiverge) return positiveDiverge;
            return network != null && network.Connectors.TryGetValue(startConnectorID, out var startConnector) && startConnector != null && startConnector.GetLinkId() == positiveDiverge ? positiveDiverge : startConnectorID;
        }

        /// <summary>
        /// The result is replaced only when the zone's ramp type passes RampClassifier.hyr and
        /// ConnectorFinder.jlo returns a routing id; otherwise endConnectorID is returned
        /// unchanged.
        /// </summary>
        private static long ResolveDownstreamLink(VISSIMNetwork network, RouteNode zone, long endConnectorID)
        {
            if (TryGetRampConnector(network, zone, new Func<RampType, bool>(RampClassifier.hyr), out var laneEndArc) && ConnectorFinder.jlo(network, laneEndArc, out long routingConnectorID, out double _)) return routingConnectorID;
            return endConnectorID;
        }

        /// <summary>
        /// Returns true only for a Stamp value above zero. A zero or negative Stamp returns false,
        /// but that value is still left in the out parameter.
        /// </summary>
        private static bool TryGetLinkId(RouteNode zone, out long sinkConnectorID)
        {
            sinkConnectorID = 0;
            if (zone == null || !zone.Stamp().HasValue) return false;

            sinkConnectorID = zone.Stamp().Value;
            return sinkConnectorID > 0;
        }

        private static bool IsLinkId(RouteNode path, long connectorID)
        {
            return TryGetLinkId(path, out var sink) && sink == connectorID;
        }

        /// <summary>
        /// Builds a prefix for an internal-transfer origin and merges it into pathConIDs in place.
        /// The prefix starts at the Span of the first zone that info.mun accepts. That Span must be
        /// a positive id that exists as a connector.
        /// </summary>
        private bool TryExpandPathSequence(VISSIMNetwork network, RouteNode zone, IList<RouteNode> zonesInOrder, List<long> pathConIDs, out string errMsg)
        {
            List<long> conIDs = null;
            var info = new RampMatchFilter { mul = zone, mum = network };
            errMsg = string.Empty;

            var nextZone = zonesInOrder.FirstOrDefault(info.mun);
            if (nextZone == null || nextZone.Span() <= 0 || !info.mum.Connectors.ContainsKey(nextZone.Span())) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388780), info.mul.ZoneId); return false; }

            var firstConnectorID = nextZone.Span();
            var closestPathConIDs = new List<long> { firstConnectorID };

            // When the zone has an Ordinal, the prefix becomes a slice of the matching path
            // connection's parsed ids. The slice runs from the first occurrence of the start Span
            // to the last occurrence of this zone's Span, inclusive.
            if (info.mul.Ordinal().HasValue)
            {
                var pc = SelectedCorridor?.PathConnections?.FirstOrDefault(info.mun);

                if (pc == null || !TryParseLinkIds(pc.LinkConnectorSequence, out conIDs)) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114388800), info.mul.ZoneId); return false; }

                var firstIndex = conIDs.IndexOf(firstConnectorID);
                var lastIndex = conIDs.LastIndexOf(info.mul.Span());
                if (firstIndex < 0 || lastIndex < firstIndex) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114385041), info.mul.ZoneId); return false; }

                // With conIDs [3,4,5,6,7], start 4 (index 1) and end 6 (last index 3), three ids
                // are taken: [4,5,6].
                closestPathConIDs = conIDs.Skip(firstIndex).Take(lastIndex - firstIndex + 1).ToList();
            }

            // The build fails if any prefix id is itself accepted by info.mun.
            if (closestPathConIDs.Any(info.mun)) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114384924), info.mul.ZoneId); return false; }

            // The longest overlap is found, meaning the largest k where the prefix's last k ids
            // equal the path's first k ids. Prefix [5,6,7] with path [6,7,8] gives k = 2 and
            // [5,6,7,8]. With no overlap, the two are simply joined.
            var maxShift = Math.Min(closestPathConIDs.Count, pathConIDs.Count);
            while (maxShift > 0 && !closestPathConIDs.Skip(closestPathConIDs.Count - maxShift).SequenceEqual(pathConIDs.Take(maxShift))) maxShift--;

            var mergedConIDs = closestPathConIDs.Concat(pathConIDs.Skip(maxShift)).ToList();
            pathConIDs.Clear(); pathConIDs.AddRange(mergedConIDs);

            return true;
        }

        /// <summary>
        /// Only HOT demand between two ExpressLanes zones searches a restricted connector set.
        /// Every other case, HOT included, uses the general-purpose FindRoute.
        /// </summary>
        private Tuple<List<long>, double> BuildRouteSequence(RouteNode fromZone, RouteNode toZone, CorridorDemandClass demandClass)
        {
            if (demandClass != CorridorDemandClass.HOT || fromZone.PathType != FreewayPathType.ExpressLanes || toZone.PathType != FreewayPathType.ExpressLanes) return routeFinder.FindRoute(fromZone, toZone, CorridorDemandClass.GeneralPurpose);

            // The allowed set combines the general-purpose ids, the express-lane ids and each end
            // zone's own link connector ids, so the route can reach both zones.
            var compoundAllowedConnectorIDs = routeFinder.GetGeneralPurposeIds();
            compoundAllowedConnectorIDs.UnionWith(GetExpressLaneLinkIds());
            AddLinkConnectorIds(compoundAllowedConnectorIDs, fromZone);
            AddLinkConnectorIds(compoundAllowedConnectorIDs, toZone);
            return routeFinder.FindRouteWithin(fromZone, toZone, compoundAllowedConnectorIDs);
        }

        /// <summary>
        /// A null set or zone adds nothing. Otherwise the builder starts from the zone's link id,
        /// is extended by LinkPathConnection, and its tzd() ids are added.
        /// </summary>
        private void AddLinkConnectorIds(ISet<long> connectorIDs, RouteNode zone)
        {
            if (connectorIDs == null || zone == null) return;
            var gpPath = new RoutePathBuilder();
            gpPath.dgn(GetZoneLinkId(zone));
            var gpPathData = gpPath;
            LinkPathConnection(gpPathData, zone);
            foreach (var connectorID in gpPathData.tzd()) connectorIDs.Add(connectorID);
        }

        /// <summary>
        /// Checks are tried in order, and the first match wins. A hyq ramp whose jlp lane end is
        /// this connector returns that distance unclamped. Next, an arterial approach or Stamp link
        /// returns 75% of its length, so 200 gives 150. Then a matching connector endpoint, and
        /// finally RoutingStartDistance (default 5.0), clamped.
        /// </summary>
        private double ComputeStartOffset(VISSIMNetwork network, RouteNode zone, long startConnectorID)
        {
            if (TryGetRampConnector(network, zone, new Func<RampType, bool>(RampClassifier.hyq), out RoadSegment arcEnd) && ConnectorFinder.jlp(network, arcEnd, out long laneEndConnectorID, out double laneEndDistance) && laneEndConnectorID == startConnectorID) return laneEndDistance;
            if ((HasArterialApproachOnLink(startConnectorID) || IsLinkId(zone, startConnectorID)) && network.Connectors.ContainsKey(startConnectorID)) return ClampOffset(network, startConnectorID, network.Connectors[startConnectorID].Length * 0.75);
            if (TryGetConnectorEndpoint(network, zone, out long endConnectorID, out double endDivergeDistance) && endConnectorID == startConnectorID) return ClampOffset(network, startConnectorID, endDivergeDistance);

            var distance = VHelperFile?.RoutingStartDistance ?? 5.0;
            distance = ClampOffset(network, startConnectorID, distance);
            // For internal-transfer zones, ClampOffset with negative infinity returns the lower
            // bound tol. The start is therefore pushed to at least tol + 0.1 and clamped again.
            if (zone != null && zone.IsInternalTransfer()) { var positiveDistance = ClampOffset(network, startConnectorID, double.NegativeInfinity); distance = ClampOffset(network, startConnectorID, Math.Max(distance, positiveDistance + 0.1)); }
            return distance;
        }

        /// <summary>
        /// Checks are tried in order: the destination's Stamp merge lane end, an hyr ramp entry,
        /// and 25% of an arterial or Stamp link's length (200 gives 50). Then the lower clamp bound
        /// for internal-transfer destinations, then a matching connector endpoint, and lastly
        /// RoutingEndDistance.
        /// </summary>
        private double ComputeEndOffset(VISSIMNetwork network, RouteNode zone, long endConnectorID)
        {
            if (zone?.IsDestination() == true && TryGetLinkId(zone, out long endMergeID) && network.Connectors.TryGetValue(endMergeID, out RoadSegment endMerge) && ConnectorFinder.jlo(network, endMerge, zone.LinkId, out long laneEndConnectorID, out double positiveLaneEndDistance) && laneEndConnectorID == endConnectorID) return positiveLaneEndDistance;
            if (TryGetRampConnector(network, zone, new Func<RampType, bool>(RampClassifier.hyr), out RoadSegment arcEnd) && ConnectorFinder.jlo(network, arcEnd, out long entryConnectorID, out double entryDistance) && entryConnectorID == endConnectorID) return entryDistance;
            if ((HasArterialApproachOnLink(endConnectorID) || IsLinkId(zone, endConnectorID)) && network.Connectors.ContainsKey(endConnectorID)) return ClampOffset(network, endConnectorID, network.Connectors[endConnectorID].Length * 0.25);
            if (zone != null && zone.IsInternalTransfer() && zone.IsDestination() && network.Connectors.ContainsKey(endConnectorID)) return ClampOffset(network, endConnectorID, double.NegativeInfinity);
            if (TryGetConnectorEndpoint(network, zone, out long exitConnectorID, out double exitDistance) && exitConnectorID == endConnectorID) return ClampOffset(network, endConnectorID, exitDistance);

            var distance = VHelperFile?.RoutingEndDistance ?? -1;
            var endConLength = network.LinkConnectorsDict[endConnectorID].Length;
            // A non-negative RoutingEndDistance is measured from the start of the connector, and a
            // negative one counts back from its end. The default -1 on a 120-long connector gives
            // 119.
            var routeEndDistance = distance >= 0 ? distance : endConLength + distance;
            return ClampOffset(network, endConnectorID, routeEndDistance);
        }

        /// <summary>
        /// Null network or connectors, a null zone, or an internal-transfer zone returns false. A
        /// match needs a ramp type that passes the predicate and a Span that names a non-null
        /// connector.
        /// </summary>
        private static bool TryGetRampConnector(VISSIMNetwork network, RouteNode zone, Func<RampType, bool> rampTypePredicate, out RoadSegment connector)
        {
            connector = null;
            if ( network?.Connectors == null || zone == null || zone.IsInternalTransfer() ) return false;
            if ( zone.Ramp().HasValue && rampTypePredicate != null && rampTypePredicate(zone.Ramp().Value) && network.Connectors.TryGetValue(zone.Span(), out connector) && connector != null ) return true;
            return false;
        }

        /// <summary>
        /// Group None returns false. FromLink takes the connector's GetLinkId and GetPosition, and
        /// any other group takes GetSourceId and GetSpeed.
        /// </summary>
        private static bool TryGetConnectorEndpoint(VISSIMNetwork network, RouteNode zone, out long connectorID, out double distance)
        {
            connectorID = 0; distance = 0;
            if ( network == null || zone == null || zone.Group() == LinkDirection.None ) return false;
            if ( !network.Connectors.TryGetValue(zone.Span(), out RoadSegment conn) || conn == null ) return false;
            bool isLinkDiv = zone.Group() == LinkDirection.FromLink;
            connectorID = isLinkDiv ? conn.GetLinkId() : conn.GetSourceId();
            distance = isLinkDiv ? conn.GetPosition() : conn.GetSpeed();
            return true;
        }

        /// <summary>
        /// Clamps to [tol, len - tol] with tol = min(0.1, len / 2). A 50-long connector allows 0.1
        /// to 49.9, so 60 becomes 49.9, and both negative infinity and NaN become 0.1. An unknown
        /// connector only floors at 0, and an invalid length returns 0.
        /// </summary>
        private static double ClampOffset(VISSIMNetwork network, long connectorID, double distance)
        {
            if ( network == null || !network.LinkConnectorsDict.TryGetValue(connectorID, out LinkModel connector) || connector == null ) return Math.Max(0, distance);
            var len = connector.Length;
            if ( double.IsNaN(len) || double.IsInfinity(len) || len <= 0 ) return 0;

            var tol = Math.Min(0.1, len / 2.0);
            // Math.Max keeps the bounds from crossing on short connectors. With len 0.1, tol is
            // 0.05 and both bounds are 0.05.
            var upperBound = Math.Max(tol, len - tol);
            return double.IsNaN(distance) ? tol : Math.Max(tol, Math.Min(upperBound, distance));
        }

        /// <summary>
        /// Adds each value only if it is absent, then sorts ascending, so equal arguments add one
        /// entry.
        /// </summary>
        private static void AddSortedPair(RoutingDecision decision, int first, int second)
        {
            if ( !decision.tsu().Contains(first) ) decision.tsu().Add(first);
            if ( !decision.tsu().Contains(second) ) decision.tsu().Add(second);
            decision.tsu().Sort();
        }

        /// <summary>
        /// Markers with the same decision and route id are removed from every LinkConnectorsDict
        /// entry before the new end marker is added. An end id that is neither a link nor a
        /// connector gets no marker.
        /// </summary>
        private static void ApplyRouteDecision(VISSIMNetwork network, RouteSegment routeInfo)
        {
            foreach ( LinkConnector connector in network.LinkConnectorsDict.Values ) connector.upl().RemoveAll(arc => arc != null && arc.RouteDecisionID == routeInfo.RouteDecisionID && arc.RouteID == routeInfo.ID);
            RouteEndMarker endArc = new RouteEndMarker() { RouteDecisionID = routeInfo.RouteDecisionID, RouteID = routeInfo.ID, LinkID = routeInfo.EndLinkID, Distance = routeInfo.EndDistance };
            if ( network.IsLink(endArc.LinkID) ) network.Links[endArc.LinkID].upl().Add(endArc);
            else if ( network.IsConnector(endArc.LinkID) ) network.Connectors[endArc.LinkID].upl().Add(endArc);
        }

        /// <summary>
        /// Runs the same running, selection and network checks as TryLoadOdmeData. A
        /// general-purpose result is required, while HOT is optional and leaves empty totals when
        /// absent. Stored results are checked for currency only for arterial corridors.
        /// </summary>
        private bool TryPrepareOdmeRun(ISet<int> corridorIDs, ISet<string> sourceIDs, out VISSIMNetwork network, out CorridorODMEResultRecord generalPurposeResult, out List<CorridorInputLink> pairs, out string errMsg)
        {
            network = networkHost?.networkProvider?.CurrentNetwork();
            generalPurposeResult = null; pairs = new List<CorridorInputLink>(); errMsg = string.Empty;
            if (IsODMERunning) { errMsg = StringTable.Lookup(114387929); return false; }
            if (SelectedCorridor == null || VHelperFile == null) { errMsg = StringTable.Lookup(114387722); return false; }
            if (network == null) { errMsg = StringTable.Lookup(114353684); return false; }

            generalPurposeResult = FindStoredMatrixResult(CorridorDemandClass.GeneralPurpose);
            if (generalPurposeResult == null) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114385284), VHelperFile.WorkingPeriodStartTime, GetAnalysisEndTime()); return false; }
            var hotResult = FindStoredMatrixResult(CorridorDemandClass.HOT);
            if (!vld(false)) { errMsg = StringTable.Lookup(114385394); return false; }

            var selectedZoneIDs = new HashSet<string>(CorridorODZones.Select(z => z.ZoneId), StringComparer.OrdinalIgnoreCase);
            if (IsArterialCorridorSelected() && (!IsStoredResultCurrent(generalPurposeResult, true) || (hotResult != null && !IsStoredResultCurrent(hotResult, true)))) { errMsg = StringTable.Lookup(114385186); return false; }

            if (!TryGetZoneDemandTotals(generalPurposeResult, selectedZoneIDs, out var generalPurpose, out errMsg)) return false;
            var hot = new Dictionary<int, double>();
            if (hotResult != null && !TryGetZoneDemandTotals(hotResult, selectedZoneIDs, out hot, out errMsg)) return false;
            // A null corridorIDs targets just the selected corridor. Whether the caller gave ids
            // is passed on to ConnectorPathLookup.jnu as a flag.
            var targetCorridorIDs = corridorIDs ?? new HashSet<int> { SelectedCorridor.Id };
            return ConnectorPathLookup.jnu(network, SelectedCorridor, CorridorODZones, generalPurpose, hot, targetCorridorIDs, sourceIDs, corridorIDs != null, 0.000001, out pairs, out errMsg);
        }

        /// <summary>
        /// Each zone's row total counts only positive cells, so a row [2.5, -0.0000005, 4] gives
        /// 6.5. Every zone id must parse as an integer and be in the allowed set.
        /// </summary>
        private static bool TryGetZoneDemandTotals(CorridorODMEResultRecord result, ISet<string> allowedZoneIDs, out Dictionary<int, double> amounts, out string errMsg)
        {
            amounts = new Dictionary<int, double>();
            if (!TryExpandValuesToMatrix(result, out double[,] demand, out errMsg)) return false;
            for (int i = 0; i < result.ZoneIds.Count; i++)
            {
                string zoneID = result.ZoneIds[i]; if (!int.TryParse(zoneID, NumberStyles.Integer, CultureInfo.InvariantCulture, out int rawZoneID) || allowedZoneIDs == null || !allowedZoneIDs.Contains(zoneID)) { errMsg = StringTable.Lookup(114388020); return false; }
                double sum = 0;
                for (int j = 0; j < result.ZoneIds.Count; j++) { double value = demand[i, j]; if (double.IsNaN(value) || double.IsInfinity(value) || value < -0.000001) { errMsg = string.Format(CultureInfo.InvariantCulture, StringTable.Lookup(114385216), zoneID); return false; } if (value > 0) sum += value; }
                // Ids are keyed by their parsed value, so "07" and "7" both map to 7 and fail as
                // duplicates.
                if (amounts.ContainsKey(rawZoneID)) { errMsg = StringTable.Lookup(114385536); return false; }
                amounts.Add(rawZoneID, sum);
            }
            return true;
        }
    }
}
