/*
 * Turns a corridor's estimated origin-destination matrix into edits on the shared simulation
 * network, in three passes that all go through the held network, file settings and change
 * callback. TryBuildRoutingRecord walks every zone pair with positive flow, routes it through the
 * corridor, trims and extends the path to the zones' connectors, and packages the start link,
 * intermediate links, end link and distances. ApplyRoutingRecords then groups those paths by start
 * link into static routing decisions whose routes carry summed flows for each affected start time.
 * Separately, TryBuildCorridorPaths yields per-link volumes, ApplyLinkCompositions writes a named
 * composition per link with car, truck and HOT weights and matched speed distributions, and
 * ApplyVehicleInputs writes one-hour vehicle inputs that find those compositions by name.
 * ApplyLinkCompositions must therefore run before ApplyVehicleInputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using VHelper;
using Views;

/// <summary>
/// Instance methods share the network, corridor, file and callbacks given at construction. The
/// static helpers take the network as a parameter, so other callers can use them without an
/// instance.
/// </summary>
internal sealed class CorridorOdmeApplier
{
    /// <summary>
    /// The only constructor argument that is checked; every apply path writes into this network.
    /// </summary>
    private readonly VISSIMNetwork network;
    /// <summary>
    /// Read for path-connection sequences, express-lane links and the corridor id; the code reaches
    /// it with ?. in some places and directly in others.
    /// </summary>
    private readonly FreewayCorridorDefinition corridor;
    /// <summary>
    /// Supplies the working period start, the routing start and end distances, the stored ODME
    /// results and the corridor list. Some readers fall back to defaults when it is null (start
    /// distance 5, end distance -1); ApplyRoutingRecords and ApplyVehicleInputs read it directly.
    /// </summary>
    private readonly VHelperFile file;
    /// <summary>
    /// A null argument is replaced by an empty holder, so NotifyChanged only has to handle a
    /// missing handler, never a missing holder.
    /// </summary>
    private readonly CallbackHolder callbacks;

    internal CorridorOdmeApplier(VISSIMNetwork network, FreewayCorridorDefinition corridor, VHelperFile file, CallbackHolder callbacks = null)
    {
        this.network = network ?? throw new ArgumentNullException(RuntimeGuard.Lookup(1924658872));
        this.corridor = corridor;
        this.file = file;
        this.callbacks = callbacks ?? new CallbackHolder();
    }

    /// <summary>
    /// Called once after each successful apply, before the matching feature is marked changed; a
    /// holder with no handler makes this a no-op.
    /// </summary>
    private void NotifyChanged()
    {
        callbacks.GetHandler()?.Invoke();
    }

    /// <summary>
    /// Wraps TryBuildRoutes. When any zone pair fails, holder stays null and error carries the
    /// message for that first pair. On success the holder carries the corridor result and vehicle
    /// class, which ApplyRecordToNetwork later uses for the time window and the decision class key.
    /// </summary>
    internal bool TryBuildRoutingRecord(CorridorOdmeData data, out OdmeResultHolder holder, out string error)
    {
        holder = null;
        List<LinkSegment2> routes;
        if (!TryBuildRoutes(data, out routes, out error))
        {
            return false;
        }

        var result = new OdmeResultHolder();
        result.SetOdmeResult(data.GetCorridorResult());
        result.VehicleClass = data.VehicleClass;
        result.SetVehicles(routes);
        holder = result;
        return true;
    }

    /// <summary>
    /// Applies every record in turn, and the decision, route-created and route-updated counters add
    /// up across records through the ref parameters. When no record carries any vehicle, it returns
    /// an active, visible status with a detail text and leaves the network untouched. An exception
    /// returns a failed status, but changes made by earlier records stay in the network.
    /// </summary>
    internal ImportStatus ApplyRoutingRecords(IList<OdmeResultHolder> records)
    {
        // Only this first record's time window appears in the summary, even when several records
        // are applied.
        OdmeResultHolder first = records[0];
        // Sums the vehicle counts over all records, so the network is still edited when only some
        // records are empty.
        if (records.Sum(r => r.GetVehicles().Count) == 0)
        {
            var empty = new ImportStatus();
            empty.SetActive(true);
            empty.SetVisible(true);
            empty.SetDetail(RuntimeGuard.Lookup(1924658861));
            return empty;
        }

        try
        {
            // Registers the working period start before any record adds its own start time, so
            // that time always exists when FilterStartTimes and the fraction fill loop run.
            network.AddStaticRoutingStartTime(file.WorkingPeriodStartTime);
            int decisionsCreated = 0;
            int routesCreated = 0;
            int routesUpdated = 0;
            // Stored results let FilterStartTimes decide which start times outside a record's
            // window take that record's fractions; an empty list makes every such time eligible.
            IEnumerable<CorridorODMEResultRecord> results = (IEnumerable<CorridorODMEResultRecord>)file?.CorridorODMEResults ?? new List<CorridorODMEResultRecord>();
            foreach (OdmeResultHolder record in records)
            {
                ApplyRecordToNetwork(network, record, ref decisionsCreated, ref routesCreated, ref routesUpdated, results);
            }

            // The notification, change mark and demand reset run only once every record has been
            // applied without an exception.
            NotifyChanged();
            network.GetEditTracker().AddItem(NetworkFeature.StaticRouting);
            network.ResetDemand();

            var status = new ImportStatus();
            status.SetActive(true);
            status.SetOrder(decisionsCreated);
            status.SetLevel(routesCreated);
            status.SetRank(routesUpdated);
            // The third format argument is a non-empty text only when more than one record was
            // applied.
            status.Status = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924658916),
                routesCreated, routesUpdated, records.Count > 1 ? RuntimeGuard.Lookup(1924658721) : string.Empty,
                first.GetOdmeResult().StartTime, first.GetOdmeResult().EndTime);
            status.SetDetail(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924658710),
                decisionsCreated, routesCreated, routesUpdated,
                string.Join(RuntimeGuard.Lookup(1924559995), records.Select(r => r.VehicleClass.Name))));
            return status;
        }
        catch (Exception ex)
        {
            return ImportStatus.Create(FormatRoutingError(ex), false);
        }
    }

    /// <summary>
    /// Puts a fixed heading above the exception message; the error paths of this class all build
    /// their text this way.
    /// </summary>
    internal static string FormatRoutingError(Exception ex)
    {
        return RuntimeGuard.Lookup(1924658764) + Environment.NewLine + ex.Message;
    }

    /// <summary>
    /// Visits every ordered zone pair, diagonal included, in row-major order. Rows are origins and
    /// columns are destinations. The first invalid pair stops the whole build with an error, and
    /// routes built before it are discarded by the caller. Steps for each pair run in this order:
    /// validate the flow, check zone roles, find a path, trim the start, trim the end, prepend
    /// entry links, append exit links, check the end links, then ask the network for the route end
    /// distance. Later steps rely on the list shape that earlier steps produce.
    /// </summary>
    private bool TryBuildRoutes(CorridorOdmeData data, out List<LinkSegment2> routes, out string error)
    {
        VISSIMNetwork net = network;
        CorridorODMEResultRecord result = data.GetCorridorResult();
        IList<NetworkElement> zones = data.GetRecords();
        double[,] values = data.Values;
        routes = new List<LinkSegment2>();
        error = string.Empty;

        for (int row = 0; row < zones.Count; row++)
        {
            for (int column = 0; column < zones.Count; column++)
            {
                double flow = values[row, column];
                // Rejects NaN, infinity and anything below -1e-6. A value such as -5e-7 passes
                // this check and is then skipped as zero by the next test.
                if (double.IsNaN(flow) || double.IsInfinity(flow) || flow < -1e-06)
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659089), zones[row].ZoneId, zones[column].ZoneId, flow);
                    return false;
                }

                if (flow <= 1e-06)
                {
                    continue;
                }

                NetworkElement origin = zones[row];
                NetworkElement destination = zones[column];
                // A pair with flow needs an origin that accepts origins and a destination that
                // accepts destinations. A zero-flow pair is never checked, so mismatched roles
                // only matter where demand exists.
                if (!origin.AcceptsOrigin() || !destination.AcceptsDestination())
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659153), flow, origin.ZoneId, destination.ZoneId);
                    return false;
                }

                // Only the link list of the returned tuple is used here; a null or empty path
                // fails the pair with the demand class label in the message.
                Tuple<List<long>, double> path = FindCorridorPath(data.GetSettings(), origin, destination, result.DemandClass);
                if (path == null || path.Item1 == null || path.Item1.Count == 0)
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924658969), GetDemandClassLabel(result.DemandClass), origin.ZoneId, destination.ZoneId);
                    return false;
                }

                // Flows are later summed and stored with Convert.ToSingle, so values beyond float
                // range are rejected here.
                if (flow > float.MaxValue)
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659035), origin.ZoneId, destination.ZoneId);
                    return false;
                }

                // Copies the path so the trimming below does not change the list the router
                // returned.
                List<long> links = path.Item1.ToList();
                long originStartNode;
                // Start trimming for zones with a start node, in three steps. For example, take
                // path [7,12,20,31] with start node 12 and connector end link 20. Dropping
                // everything before 12 gives [12,20,31]. Because the connector is followed
                // directly by its end link, the connector itself is dropped, giving [20,31].
                // Finally, if the zone's link position lies further along the path, the route
                // starts there instead.
                if (TryGetStartNode(origin, out originStartNode))
                {
                    int startIndex = links.IndexOf(originStartNode);
                    if (startIndex > 0)
                    {
                        links.RemoveRange(0, startIndex);
                    }

                    long connectorEndLink;
                    double connectorEndDistance;
                    if (TryGetOriginConnectorEnd(net, origin, out connectorEndLink, out connectorEndDistance) && links.Count > 1 && links[0] == originStartNode && links[1] == connectorEndLink)
                    {
                        links.RemoveAt(0);
                    }

                    long positionLink;
                    double positionDistance;
                    int positionIndex = LinkConnectionResolver.TryGetLinkPosition(net, origin, out positionLink, out positionDistance) ? links.IndexOf(positionLink) : -1;
                    if (positionIndex > 0)
                    {
                        links.RemoveRange(0, positionIndex);
                    }
                }

                long destinationStartNode;
                // A destination with a start node must have that connector in the network, and
                // TrimRouteAfterLink must succeed in cutting the list after the zone's link;
                // otherwise the pair fails.
                if (TryGetStartNode(destination, out destinationStartNode))
                {
                    SegmentProfile destinationConnector;
                    if (!net.Connectors.TryGetValue(destinationStartNode, out destinationConnector) || !RouteLinkLocator.TrimRouteAfterLink(destinationConnector, destination.LinkId, links))
                    {
                        error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659447), destination.ZoneId, destinationStartNode);
                        return false;
                    }
                }

                // Internal-transfer origins get the partner zone's connector chain prepended.
                // Other origins get at most one entry link inserted in front, and only when
                // ResolveEntryConnector returns something other than the current first link.
                if (origin.IsInternalTransfer())
                {
                    if (!TryPrependTransferLinks(net, origin, zones, links, out error))
                    {
                        return false;
                    }
                }
                else
                {
                    long entryLink = ResolveEntryConnector(net, origin, links[0]);
                    if (links[0] != entryLink)
                    {
                        links.Insert(0, entryLink);
                    }
                }

                // An internal-transfer destination with a positive link number ends on that link,
                // unless the path already ends there.
                if (destination.IsInternalTransfer() && destination.GetLinkNumber() > 0 && links[links.Count - 1] != destination.GetLinkNumber())
                {
                    links.Add(destination.GetLinkNumber());
                }

                long startLink = links[0];
                // The exit link can be the link at a path connector's midpoint, so it may differ
                // from the last path link and is then appended.
                long endLink = ResolveExitLink(net, destination, links[links.Count - 1]);
                if (links[links.Count - 1] != endLink)
                {
                    links.Add(endLink);
                }

                // Both route ends must be known links or connectors, because the network computes
                // distances along them.
                if (!net.LinkConnectorsDict.ContainsKey(startLink) || !net.LinkConnectorsDict.ContainsKey(endLink))
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659325), origin.ZoneId, destination.ZoneId);
                    return false;
                }

                double startDistance = GetRouteStartDistance(net, origin, startLink);
                // Intermediate links are everything between the two ends. For example, [20,31,44]
                // gives [31]. The Math.Max(0, ...) keeps Take non-negative for a one-element list,
                // where start and end are the same link.
                List<long> intermediateLinks = links.Skip(1).Take(Math.Max(0, links.Count - 2)).ToList();
                double endDistance = GetRouteEndDistance(net, destination, endLink);
                double routeEndDistance;
                // The network checks that the start, intermediate links and end form a route and
                // returns the end distance it will use; failure rejects the pair.
                if (!net.TryGetStaticRouteEndDistance(startLink, startDistance, intermediateLinks, endLink, endDistance, out routeEndDistance))
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659604), origin.ZoneId, destination.ZoneId);
                    return false;
                }

                // Field meanings as ApplyRecordToNetwork reads them: LinkId is the start link,
                // DetectorId the end link, Speed the route end distance, SensorIds the
                // intermediate links, and Flow the matrix value.
                var segment = new LinkSegment2();
                segment.StartNode(origin);
                segment.EndNode(destination);
                segment.LinkId(startLink);
                segment.StartDistance = startDistance;
                segment.DetectorId(endLink);
                segment.Speed(routeEndDistance);
                segment.Flow = flow;
                segment.SensorIds(intermediateLinks);
                routes.Add(segment);
            }
        }

        return true;
    }

    /// <summary>
    /// Picks the link a route should begin on for an origin. Zones with a start node keep the first
    /// link when it is their link position; otherwise they use the end link of their origin
    /// connector, or the start node itself. Zones without a start node that are null or internal
    /// transfers keep the first link. Other zones use their zone link when the path already starts
    /// there, or when the first link is a connector that begins on it. In that second case the
    /// caller inserts the zone link ahead of the connector.
    /// </summary>
    internal static long ResolveEntryConnector(VISSIMNetwork network, NetworkElement zone, long firstLink)
    {
        long startNode;
        if (TryGetStartNode(zone, out startNode))
        {
            long positionLink;
            double positionDistance;
            if (LinkConnectionResolver.TryGetLinkPosition(network, zone, out positionLink, out positionDistance) && firstLink == positionLink)
            {
                return positionLink;
            }

            long endLink;
            double endDistance;
            return TryGetOriginConnectorEnd(network, zone, out endLink, out endDistance) ? endLink : startNode;
        }

        if (zone == null || zone.IsInternalTransfer())
        {
            return firstLink;
        }

        long zoneLink;
        if (!CorridorLinkResolver.TryGetZoneLinkId(network, zone, out zoneLink))
        {
            return firstLink;
        }

        if (firstLink == zoneLink)
        {
            return zoneLink;
        }

        SegmentProfile connector;
        return network != null && network.Connectors.TryGetValue(firstLink, out connector) && connector != null && connector.StartTick() == zoneLink ? zoneLink : firstLink;
    }

    /// <summary>
    /// Only zones whose path mode passes SignalStateChecks.IsOff and whose connector midpoint can
    /// be located change the exit link; every other zone keeps the fallback.
    /// </summary>
    private static long ResolveExitLink(VISSIMNetwork network, NetworkElement zone, long fallbackLink)
    {
        SegmentProfile connector;
        long linkId = 0;
        double distance;
        if (TryGetPathConnector(network, zone, SignalStateChecks.IsOff, out connector) && RouteLinkLocator.TryLocateMidpoint(network, connector, out linkId, out distance))
        {
            return linkId;
        }

        return fallbackLink;
    }

    /// <summary>
    /// A zone has a start node only when its id is present and positive, so zero and negative ids
    /// behave like none.
    /// </summary>
    private static bool TryGetStartNode(NetworkElement zone, out long startNode)
    {
        startNode = 0L;
        if (zone == null || !zone.GetStartNodeId().HasValue)
        {
            return false;
        }

        startNode = zone.GetStartNodeId().Value;
        return startNode > 0L;
    }

    /// <summary>
    /// Only origin-accepting zones that are not internal transfers, and whose start node is a
    /// connector in the network, have a connector end. The link and distance come from
    /// RouteLinkLocator.TryLocateLinkEnd.
    /// </summary>
    private static bool TryGetOriginConnectorEnd(VISSIMNetwork network, NetworkElement zone, out long linkId, out double distance)
    {
        linkId = 0L;
        distance = 0d;
        long connectorId;
        SegmentProfile connector;
        if (zone != null && zone.AcceptsOrigin() && !zone.IsInternalTransfer() && TryGetStartNode(zone, out connectorId)
            && network?.Connectors != null && network.Connectors.TryGetValue(connectorId, out connector))
        {
            return RouteLinkLocator.TryLocateLinkEnd(network, connector, out linkId, out distance);
        }

        return false;
    }

    /// <summary>
    /// True when the link is exactly the zone's positive start node.
    /// </summary>
    private static bool IsStartNode(NetworkElement zone, long linkId)
    {
        long startNode;
        return TryGetStartNode(zone, out startNode) && startNode == linkId;
    }

    /// <summary>
    /// Rebuilds an internal-transfer route so that it begins at the partner zone's connector. The
    /// partner shares the ZoneId, is a different object and is not an internal transfer. Without a
    /// direction, the prefix is just that connector. With a direction, the prefix is the slice of
    /// the matching path connection's sequence from the first occurrence of the partner connector
    /// to the last occurrence of this zone's link. Every prefix id must be a known link or
    /// connector. The prefix then replaces the start of links in place, since the caller keeps
    /// using the same list.
    /// </summary>
    private bool TryPrependTransferLinks(VISSIMNetwork net, NetworkElement zone, IList<NetworkElement> zones, List<long> links, out string error)
    {
        error = string.Empty;
        NetworkElement partner = zones.FirstOrDefault(z => z != null && !ReferenceEquals(z, zone) && z.ZoneId == zone.ZoneId && !z.IsInternalTransfer());
        if (partner == null || partner.GetLinkNumber() <= 0L || !net.Connectors.ContainsKey(partner.GetLinkNumber()))
        {
            error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659662), zone.ZoneId);
            return false;
        }

        long connectorId = partner.GetLinkNumber();
        List<long> prefix = new List<long> { connectorId };
        if (zone.GetDirection().HasValue)
        {
            FreewayPathConnectionDefinition connection = corridor?.PathConnections?.FirstOrDefault(p => p != null && p.Id == zone.GetDirection().Value);
            List<long> sequence;
            if (connection == null || !IdParser.TryParseIdList(connection.LinkConnectorSequence, out sequence))
            {
                error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659554), zone.ZoneId);
                return false;
            }

            int firstIndex = sequence.IndexOf(connectorId);
            int lastIndex = sequence.LastIndexOf(zone.GetLinkNumber());
            // The zone's link must appear at or after the partner connector in the sequence. A
            // sequence such as [8,5,3] with connector 5 and zone link 8 fails.
            if (firstIndex < 0 || lastIndex < firstIndex)
            {
                error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659859), zone.ZoneId);
                return false;
            }

            prefix = sequence.Skip(firstIndex).Take(lastIndex - firstIndex + 1).ToList();
        }

        if (prefix.Any(id => !net.LinkConnectorsDict.ContainsKey(id)))
        {
            error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924659742), zone.ZoneId);
            return false;
        }

        // Finds the longest tail of the prefix that equals the head of the route, so shared links
        // are not repeated. For example, with prefix [5,9,14] and links [9,14,30], an overlap of 3
        // fails, an overlap of 2 matches [9,14], and the merged list is [5,9,14,30]. With no
        // overlap the two lists are simply joined.
        int overlap = Math.Min(prefix.Count, links.Count);
        while (overlap > 0 && !prefix.Skip(prefix.Count - overlap).SequenceEqual(links.Take(overlap)))
        {
            overlap--;
        }

        List<long> merged = prefix.Concat(links.Skip(overlap)).ToList();
        links.Clear();
        links.AddRange(merged);
        return true;
    }

    private Tuple<List<long>, double> FindCorridorPath(CorridorRouter router, NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        return BuildCorridorPath(router, corridor, origin, destination, demandClass);
    }

    /// <summary>
    /// Only HOT demand between two express-lane zones takes the special branch. Every other
    /// combination, including HOT demand with any other zone, is routed as general purpose. The
    /// special branch passes RouteAvoiding a set built from the router's blocked ids, the
    /// corridor's express-lane links, and the path-connection links of both zones.
    /// </summary>
    internal static Tuple<List<long>, double> BuildCorridorPath(CorridorRouter router, FreewayCorridorDefinition corridor, NetworkElement origin, NetworkElement destination, CorridorDemandClass demandClass)
    {
        if (demandClass != CorridorDemandClass.HOT || origin.PathType != FreewayPathType.ExpressLanes || destination.PathType != FreewayPathType.ExpressLanes)
        {
            return router.RouteBetweenZones(origin, destination, CorridorDemandClass.GeneralPurpose);
        }

        HashSet<long> avoidedLinks = router.GetBlockedIds();
        avoidedLinks.UnionWith(CorridorLinkCollector.CollectExpressLaneLinks(corridor));
        AddPathConnectionLinks(corridor, avoidedLinks, origin);
        AddPathConnectionLinks(corridor, avoidedLinks, destination);
        return router.RouteAvoiding(origin, destination, avoidedLinks);
    }

    /// <summary>
    /// Seeds the selection with the zone's connector link id, lets CorridorLinkCollector fill it
    /// from the corridor's path connections, then adds every selected id to the set. A null set or
    /// zone does nothing.
    /// </summary>
    private static void AddPathConnectionLinks(FreewayCorridorDefinition corridor, ISet<long> linkIds, NetworkElement zone)
    {
        if (linkIds == null || zone == null)
        {
            return;
        }

        var criteria = new SelectionCriteria();
        criteria.SetIdentifier(CorridorZoneBuilder.GetConnectorLinkId(zone));
        CorridorLinkCollector.ApplyPathConnectionLinks(corridor, criteria, zone);
        foreach (long linkId in criteria.GetSelectedIds())
        {
            linkIds.Add(linkId);
        }
    }

    /// <summary>
    /// Tries candidate positions in fixed order, and each one counts only when its link is the
    /// route's start link. The order is: the zone's link position; the connector point for zones
    /// whose path mode passes IsOn; the origin connector end; three quarters along the zone's own
    /// start-node connector; the zone's endpoint; and finally the configured start distance. All
    /// but the first three are clamped to the link.
    /// </summary>
    private double GetRouteStartDistance(VISSIMNetwork net, NetworkElement zone, long linkId)
    {
        long positionLink;
        double positionDistance;
        if (LinkConnectionResolver.TryGetLinkPosition(net, zone, out positionLink, out positionDistance) && positionLink == linkId)
        {
            return positionDistance;
        }

        SegmentProfile connector;
        long connectorLink;
        double connectorDistance = 0d;
        if (TryGetPathConnector(net, zone, SignalStateChecks.IsOn, out connector) && RouteLinkLocator.TryLocateConnectorPoint(net, connector, out connectorLink, out connectorDistance) && connectorLink == linkId)
        {
            return connectorDistance;
        }

        long endLink;
        double endDistance;
        if (TryGetOriginConnectorEnd(net, zone, out endLink, out endDistance) && endLink == linkId)
        {
            return endDistance;
        }

        if (IsStartNode(zone, linkId) && net.Connectors.ContainsKey(linkId))
        {
            // For example, a 40-unit start connector gives 30, which is then clamped into the
            // link's margins.
            return ClampToLink(net, linkId, net.Connectors[linkId].Length * 0.75);
        }

        long endpointLink;
        double endpointDistance;
        if (TryGetEndpointPosition(net, zone, out endpointLink, out endpointDistance) && endpointLink == linkId)
        {
            return ClampToLink(net, linkId, endpointDistance);
        }

        double configuredDistance = file?.RoutingStartDistance ?? 5;
        double distance = ClampToLink(net, linkId, configuredDistance);
        // An internal transfer starts at least 0.1 beyond the lowest allowed position. On a
        // 50-unit link the minimum is 0.1, so the start becomes at least 0.2.
        if (zone != null && zone.IsInternalTransfer())
        {
            double minimum = ClampToLink(net, linkId, double.NegativeInfinity);
            distance = ClampToLink(net, linkId, Math.Max(distance, minimum + 0.1));
        }

        return distance;
    }

    /// <summary>
    /// Applies the same configured default as the last fallback of GetRouteStartDistance, without
    /// any zone-specific cases.
    /// </summary>
    internal double GetStartDistance(long linkId)
    {
        return ClampToLink(network, linkId, file?.RoutingStartDistance ?? 5);
    }

    /// <summary>
    /// The end-side counterpart of GetRouteStartDistance, with the same rule that a candidate
    /// counts only on the route's end link. The order is: a lane-matched point on the destination's
    /// start connector; the midpoint of a path connector passing IsOff; one quarter along the
    /// zone's own start-node connector; the very start of a connector for internal-transfer
    /// destinations; the zone's endpoint; and finally the configured end distance.
    /// </summary>
    private double GetRouteEndDistance(VISSIMNetwork net, NetworkElement zone, long linkId)
    {
        SegmentProfile connector;
        long foundLink;
        double foundDistance = 0d;
        long startNode;
        if (zone?.AcceptsDestination() == true && TryGetStartNode(zone, out startNode) && net.Connectors.TryGetValue(startNode, out connector)
            && RouteLinkLocator.TryLocateWithLaneMatch(net, connector, zone.LinkId, out foundLink, out foundDistance) && foundLink == linkId)
        {
            return foundDistance;
        }

        if (TryGetPathConnector(net, zone, SignalStateChecks.IsOff, out connector) && RouteLinkLocator.TryLocateMidpoint(net, connector, out foundLink, out foundDistance) && foundLink == linkId)
        {
            return foundDistance;
        }

        if (IsStartNode(zone, linkId) && net.Connectors.ContainsKey(linkId))
        {
            return ClampToLink(net, linkId, net.Connectors[linkId].Length * 0.25);
        }

        if (zone != null && zone.IsInternalTransfer() && zone.AcceptsDestination() && net.Connectors.ContainsKey(linkId))
        {
            // Clamping negative infinity yields the lower margin, so the route ends right at the
            // connector's beginning.
            return ClampToLink(net, linkId, double.NegativeInfinity);
        }

        long endpointLink;
        double endpointDistance;
        if (TryGetEndpointPosition(net, zone, out endpointLink, out endpointDistance) && endpointLink == linkId)
        {
            return ClampToLink(net, linkId, endpointDistance);
        }

        // A non-negative setting is measured from the link start, and a negative one from the link
        // end. The default -1 on a 120-unit link gives 119. GetRoad is reached only for links that
        // TryBuildRoutes has already checked to exist.
        double configuredDistance = file?.RoutingEndDistance ?? -1;
        double length = net.GetRoad(linkId).Length;
        double distance = configuredDistance >= 0d ? configuredDistance : length + configuredDistance;
        return ClampToLink(net, linkId, distance);
    }

    /// <summary>
    /// Only non-internal-transfer zones with a path mode accepted by the filter qualify, and the
    /// connector is looked up by the zone's link number, not its start node.
    /// </summary>
    private static bool TryGetPathConnector(VISSIMNetwork network, NetworkElement zone, Func<TurnDirection, bool> modeFilter, out SegmentProfile connector)
    {
        connector = null;
        if (network?.Connectors != null && zone != null && !zone.IsInternalTransfer() && zone.GetPathMode().HasValue && modeFilter != null
            && modeFilter(zone.GetPathMode().Value) && network.Connectors.TryGetValue(zone.GetLinkNumber(), out connector))
        {
            return connector != null;
        }

        return false;
    }

    /// <summary>
    /// A zone whose endpoint is None has no position. FromLink takes the connector's start link and
    /// distance; any other endpoint value takes the end link and distance.
    /// </summary>
    private static bool TryGetEndpointPosition(VISSIMNetwork network, NetworkElement zone, out long linkId, out double distance)
    {
        linkId = 0L;
        distance = 0d;
        if (network == null || zone == null || zone.GetEndpoint() == CorridorODZoneConnectorEndpoint.None)
        {
            return false;
        }

        SegmentProfile connector;
        if (!network.Connectors.TryGetValue(zone.GetLinkNumber(), out connector) || connector == null)
        {
            return false;
        }

        bool fromLink = zone.GetEndpoint() == CorridorODZoneConnectorEndpoint.FromLink;
        linkId = fromLink ? connector.StartTick() : connector.EndTick();
        distance = fromLink ? connector.StartDistance() : connector.EndDistance();
        return true;
    }

    /// <summary>
    /// Keeps a distance strictly inside the link. The margin is the smaller of 0.1 and half the
    /// length, and the result lies between margin and length minus margin. For example, a 50-unit
    /// link maps 60 to 49.9 and negative infinity to 0.1. A 0.15-unit link maps every input to
    /// 0.075, and NaN becomes the margin. An unknown link only floors the value at 0, and a
    /// non-finite or non-positive length returns 0.
    /// </summary>
    private static double ClampToLink(VISSIMNetwork network, long linkId, double distance)
    {
        LinkModel link = null;
        if (network == null || !network.TryGetRoad(linkId, out link) || link == null)
        {
            return Math.Max(0d, distance);
        }

        double length = link.Length;
        if (double.IsNaN(length) || double.IsInfinity(length) || length <= 0d)
        {
            return 0d;
        }

        double margin = Math.Min(0.1, length / 2d);
        double upper = Math.Max(margin, length - margin);
        if (double.IsNaN(distance))
        {
            return margin;
        }

        return Math.Max(margin, Math.Min(upper, distance));
    }

    /// <summary>
    /// Adds the window's start and end times to the decision's GetRouteIds list without duplicates
    /// and keeps it ascending.
    /// </summary>
    private static void AddRouteIntervals(VehicleInput2 decision, int startTime, int endTime)
    {
        if (!decision.GetRouteIds().Contains(startTime))
        {
            decision.GetRouteIds().Add(startTime);
        }

        if (!decision.GetRouteIds().Contains(endTime))
        {
            decision.GetRouteIds().Add(endTime);
        }

        decision.GetRouteIds().Sort();
    }

    /// <summary>
    /// Removes this route's old end marker from every link first, so an end link that moved does
    /// not keep a stale marker. The new marker is added only when the end link exists.
    /// </summary>
    private static void ReplaceRouteEndMarker(VISSIMNetwork network, RouteChoice route)
    {
        foreach (LinkModel link in network.LinkConnectorsDict.Values)
        {
            link.GetRouteEndMarkers().RemoveAll(m => m.RouteDecisionID == route.RouteDecisionID && m.RouteID == route.ID);
        }

        var marker = new VISSIMRouteEndMarker
        {
            RouteDecisionID = route.RouteDecisionID,
            RouteID = route.ID,
            LinkID = route.EndLinkID,
            Distance = route.EndDistance,
            RoutingType = ZoneType.Static
        };
        network.GetRoad(marker.LinkID)?.GetRouteEndMarkers().Add(marker);
    }

    /// <summary>
    /// Writes one record's routes into the static routing decisions. Vehicles are grouped by start
    /// link, one decision per group. An existing decision on that link that IsOwnedDecision accepts
    /// is reused, renamed, moved and reset to this record's vehicle class; otherwise a new fixed
    /// decision is created. Each distinct path becomes a route whose fraction at every start time
    /// in the window is the summed flow. Existing routes missing from the record are left at zero
    /// in that window. Other start times are filled afterwards as described in the loop below.
    /// </summary>
    internal static void ApplyRecordToNetwork(VISSIMNetwork network, OdmeResultHolder holder, ref int decisionsCreated, ref int routesCreated, ref int routesUpdated, IEnumerable<CorridorODMEResultRecord> results)
    {
        CorridorODMEResultRecord record = holder.GetOdmeResult();
        string demandClassLabel = GetDemandClassLabel(record.DemandClass);
        string vehicleClassKey = holder.VehicleClass.ID.ToString(CultureInfo.InvariantCulture);
        network.AddStaticRoutingStartTime(record.StartTime);

        // Start times inside [StartTime, EndTime) plus the record start. For example, registered
        // times [0,900,1800,3600] and a record spanning 900 to 2700 give [900,1800].
        List<int> startTimes = network.StaticRoutingStartTimes
            .Where(t => t >= record.StartTime && t < record.EndTime)
            .Concat(new[] { record.StartTime })
            .Distinct()
            .OrderBy(t => t)
            .ToList();
        // Outside start times where this record is the nearest of its corridor and demand class;
        // their fractions are overwritten with the record's start-time value below.
        var copiedStartTimes = new HashSet<int>(results != null
            ? FilterStartTimes(network.StaticRoutingStartTimes, record, results)
            : Enumerable.Empty<int>());

        foreach (IGrouping<long, LinkSegment2> linkGroup in holder.GetVehicles().GroupBy(v => v.LinkId()))
        {
            LinkSegment2 firstRecord = linkGroup.First();
            string decisionName = GetDecisionName(network, demandClassLabel, firstRecord.LinkId());
            // Any decision on the same start link that IsOwnedDecision accepts is reused, whatever
            // demand class label its prefixed name carries.
            VehicleInput2 decision = network.StaticRoutingDecisions.Values.FirstOrDefault(d =>
                d != null && d.StartLinkID == firstRecord.LinkId() && IsOwnedDecision(d, network, demandClassLabel, firstRecord.LinkId()));
            bool isNewDecision = decision == null;
            if (isNewDecision)
            {
                decision = new VehicleInput2
                {
                    ID = network.GetNextDecisionID(),
                    Name = decisionName,
                    StartLinkID = firstRecord.LinkId(),
                    StartDistance = firstRecord.StartDistance
                };
                decision.SetIsFixed(true);
                decision.VehicleClass.Add(vehicleClassKey);
                network.StaticRoutingDecisions.Add(decision.ID, decision);
                decisionsCreated = decisionsCreated + 1;
            }
            else
            {
                decision.Name = decisionName;
                decision.StartLinkID = firstRecord.LinkId();
                decision.StartDistance = firstRecord.StartDistance;
                // The decision keeps only this record's vehicle class key; any earlier class is
                // dropped.
                decision.VehicleClass.Clear();
                decision.VehicleClass.Add(vehicleClassKey);
            }

            AddRouteIntervals(decision, record.StartTime, record.EndTime);

            // Snapshot taken before new routes are added. Zeroing these routes first means any
            // route the record no longer uses ends with zero share inside the window.
            List<RouteChoice> existingRoutes = decision.Routes.Values.Where(r => r != null).ToList();
            foreach (RouteChoice route in existingRoutes)
            {
                foreach (int time in startTimes)
                {
                    route.Fractions[time] = 0d;
                }
            }

            var touchedRoutes = new HashSet<RouteChoice>();
            var createdRoutes = new HashSet<RouteChoice>();
            // Paths are keyed by end link plus the ordered intermediate links, for example
            // "31:20,25". Zone pairs sharing the same physical path therefore share one route.
            foreach (IGrouping<string, LinkSegment2> routeGroup in linkGroup.GroupBy(v => v.DetectorId().ToString(CultureInfo.InvariantCulture) + ":" + string.Join(",", v.SensorIds())))
            {
                LinkSegment2 routeRecord = routeGroup.First();
                // Flows are added, not normalized. Pairs of 120 and 80 on one path give a fraction
                // of 200, and the network compares fractions relative to each other.
                float fraction = Convert.ToSingle(routeGroup.Sum(v => v.Flow));
                string routeName = GetRouteName(network, demandClassLabel, routeRecord.LinkId(), routeRecord.DetectorId());
                // Reuses an untouched route with the same end link, preferring one whose
                // intermediate links match exactly. Excluding touched routes stops two paths with
                // the same end link from landing on one route.
                RouteChoice route = decision.Routes.Values
                    .Where(r => r != null && r.EndLinkID == routeRecord.DetectorId() && !touchedRoutes.Contains(r))
                    .OrderBy(r => r.ComponentLinkConnector != null && r.ComponentLinkConnector.SequenceEqual(routeRecord.SensorIds()) ? 0 : 1)
                    .FirstOrDefault();
                if (route == null)
                {
                    route = new RouteChoice
                    {
                        ID = decision.GetNextFreeId(),
                        Name = routeName,
                        RouteDecisionID = decision.ID,
                        StartLinkID = decision.StartLinkID,
                        StartDistance = decision.StartDistance,
                        EndLinkID = routeRecord.DetectorId(),
                        EndDistance = routeRecord.Speed(),
                        VehicleClass = decision.VehicleClassString,
                        ComponentLinkConnector = routeRecord.SensorIds().ToList()
                    };
                    decision.Routes.Add(route.ID, route);
                    createdRoutes.Add(route);
                    routesCreated = routesCreated + 1;
                }
                else
                {
                    route.Name = routeName;
                    route.RouteDecisionID = decision.ID;
                    route.StartLinkID = decision.StartLinkID;
                    route.StartDistance = decision.StartDistance;
                    route.EndLinkID = routeRecord.DetectorId();
                    route.EndDistance = routeRecord.Speed();
                    route.VehicleClass = decision.VehicleClassString;
                    route.ComponentLinkConnector = routeRecord.SensorIds().ToList();
                    routesUpdated = routesUpdated + 1;
                }

                foreach (int time in startTimes)
                {
                    route.Fractions[time] = fraction;
                }

                touchedRoutes.Add(route);
                ReplaceRouteEndMarker(network, route);
            }

            // Fills the remaining registered start times for every route. Copied times take the
            // value at the record's start time. Times with no entry get that same value on a new
            // decision; on an existing decision they get 0 for routes created now and 1 for older
            // routes. Every route has an entry at the record start by this point, because it was
            // either zeroed or set above.
            foreach (RouteChoice route in existingRoutes.Concat(createdRoutes))
            {
                foreach (int time in network.StaticRoutingStartTimes)
                {
                    if (copiedStartTimes.Contains(time))
                    {
                        route.Fractions[time] = route.Fractions[record.StartTime];
                    }
                    else if (!route.Fractions.ContainsKey(time))
                    {
                        route.Fractions[time] = isNewDecision ? route.Fractions[record.StartTime] : createdRoutes.Contains(route) ? 0 : 1;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps start times outside the record's window for which this record is strictly closer than
    /// every other record with the same corridor and demand class; on equal distance the
    /// earlier-starting record wins. For example, take record A spanning 0 to 900 and B spanning
    /// 1800 to 2700. Time 1200 is 301 from A and 600 from B, so A keeps it. Time 1500 is 601 from A
    /// and 300 from B, so A does not. With no other records, every outside time is kept.
    /// </summary>
    internal static List<int> FilterStartTimes(IEnumerable<int> startTimes, CorridorODMEResultRecord record, IEnumerable<CorridorODMEResultRecord> results)
    {
        List<CorridorODMEResultRecord> otherResults = (results ?? Enumerable.Empty<CorridorODMEResultRecord>())
            .Where(r => r != null && !ReferenceEquals(r, record) && r.CorridorId == record.CorridorId && r.DemandClass == record.DemandClass)
            .ToList();
        var filtered = new List<int>();
        foreach (int time in startTimes)
        {
            long deviation = GetTimeDeviation(time, record);
            if (deviation == 0L)
            {
                continue;
            }

            if (otherResults.All(other =>
            {
                long otherDeviation = GetTimeDeviation(time, other);
                return otherDeviation > deviation || otherDeviation == deviation && record.StartTime < other.StartTime;
            }))
            {
                filtered.Add(time);
            }
        }

        return filtered;
    }

    /// <summary>
    /// Sums origin rows of the primary result and, when given, the secondary result, then hands
    /// both to CorridorLinkResolver with a 1e-6 threshold. A null corridor set means this corridor
    /// alone, with no other-corridor links passed. A supplied set turns on the resolver's flag and
    /// passes the links of the other selected corridors.
    /// </summary>
    internal bool TryBuildCorridorPaths(CorridorODMEResultRecord primary, CorridorODMEResultRecord secondary, IEnumerable<NetworkElement> zones, ISet<int> corridorIds, ISet<string> excludedKeys, out List<LinkRecord3> linkVolumes, out string error)
    {
        linkVolumes = new List<LinkRecord3>();
        List<NetworkElement> zoneList = (zones ?? Enumerable.Empty<NetworkElement>()).Where(z => z != null).ToList();
        Dictionary<int, double> primaryTotals;
        if (!TryBuildRowTotals(primary, zoneList, out primaryTotals, out error, false))
        {
            return false;
        }

        var secondaryTotals = new Dictionary<int, double>();
        // A missing secondary result leaves an empty totals dictionary rather than failing.
        if (secondary != null && !TryBuildRowTotals(secondary, zoneList, out secondaryTotals, out error, false))
        {
            return false;
        }

        ISet<int> selectedCorridorIds = corridorIds;
        if (corridorIds == null)
        {
            selectedCorridorIds = new HashSet<int> { corridor.Id };
        }

        return CorridorLinkResolver.TryBuildLinkVolumesCore(network, corridor, zoneList, primaryTotals, secondaryTotals, selectedCorridorIds, excludedKeys,
            corridorIds != null, 1e-06, out linkVolumes, out error, corridorIds == null ? null : CollectOtherCorridorLinks(corridorIds));
    }

    /// <summary>
    /// Collects the arterial links of the other selected corridors. A link shared with this
    /// corridor is included only when the other corridor's id is lower. For example, where
    /// corridors 2 and 5 share link 40, the set built for corridor 5 contains 40 and the set built
    /// for corridor 2 does not.
    /// </summary>
    private HashSet<long> CollectOtherCorridorLinks(ISet<int> corridorIds)
    {
        HashSet<long> ownLinks = CorridorBuilder2.CollectArterialLinkIds(new[] { corridor }, null);
        var linkIds = new HashSet<long>();
        IEnumerable<FreewayCorridorDefinition> corridors = file?.FreewayCorridors;
        foreach (FreewayCorridorDefinition other in (corridors ?? Enumerable.Empty<FreewayCorridorDefinition>())
            .Where(c => c != null && !ReferenceEquals(c, corridor) && c.Id != corridor.Id && corridorIds.Contains(c.Id)))
        {
            linkIds.UnionWith(CorridorBuilder2.CollectArterialLinkIds(new[] { other }, null)
                .Where(id => !ownLinks.Contains(id) || other.Id < corridor.Id));
        }

        return linkIds;
    }

    /// <summary>
    /// The calibration export: the window's run context exports its record's link compositions.
    /// </summary>
    internal ImportStatus Export(CorridorODMEResultRecord record, IList<LinkRecord3> links) => ApplyLinkCompositions(record, links);

    /// <summary>
    /// Works in two passes so that nothing is written while any link lacks a speed distribution.
    /// The first pass resolves the vehicle types, finds the existing composition by name and builds
    /// each link's type-to-distribution map. Any needed type left unmapped is listed, logged as one
    /// issue record and returned as a status with the flag set to true, and no composition is
    /// changed. The second pass creates or rewrites a composition per link. Car and truck types are
    /// needed when any link has forward volume, and the HOT type when any has backward volume.
    /// </summary>
    internal ImportStatus ApplyLinkCompositions(CorridorODMEResultRecord record, IList<LinkRecord3> links)
    {
        VISSIMNetwork net = network;
        VISSIMVehicleType carType;
        VISSIMVehicleType truckType;
        VISSIMVehicleType hotType;
        string error;
        if (!TryResolveVehicleTypes(net, links.Any(l => l.GetForwardVolume() > 1e-06), links.Any(l => l.GetBackwardVolume() > 1e-06), out carType, out truckType, out hotType, out error))
        {
            return ImportStatus.Create(error, false);
        }

        var compositions = new Dictionary<long, ItemInfo>();
        var classMaps = new Dictionary<long, Dictionary<int, int>>();
        var missingClasses = new List<string>();
        foreach (LinkRecord3 link in links)
        {
            // The name is built from the corridor id, the record start time and the link id.
            // ApplyVehicleInputs finds the composition again by this same name.
            string compositionName = GetCompositionName(record.CorridorId, record.StartTime, link.LinkId);
            ItemInfo composition = FindComposition(net, compositionName);
            // Types for directions without volume are passed as null, and BuildVehicleClassMap
            // drops them, so no distribution is searched for unused types.
            Dictionary<int, int> classMap = BuildVehicleClassMap(net, link.LinkId, new VISSIMVehicleType[]
            {
                link.GetForwardVolume() > 1e-06 ? carType : null,
                link.GetForwardVolume() > 1e-06 ? truckType : null,
                link.GetBackwardVolume() > 1e-06 ? hotType : null
            });
            compositions[link.LinkId] = composition;
            classMaps[link.LinkId] = classMap;

            var unmappedTypes = new List<string>();
            if (link.GetForwardVolume() > 1e-06)
            {
                // carType and truckType are non-null here, because forward volume on this link
                // made TryResolveVehicleTypes require them.
                if (!classMap.ContainsKey(carType.ID))
                {
                    unmappedTypes.Add(carType.Name);
                }

                if (!classMap.ContainsKey(truckType.ID))
                {
                    unmappedTypes.Add(truckType.Name);
                }
            }

            if (hotType != null && link.GetBackwardVolume() > 1e-06 && !classMap.ContainsKey(hotType.ID))
            {
                unmappedTypes.Add(hotType.Name);
            }

            if (unmappedTypes.Count > 0)
            {
                missingClasses.Add(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660134), link.LinkId, string.Join(RuntimeGuard.Lookup(1924542309), unmappedTypes)));
            }
        }

        if (missingClasses.Count > 0)
        {
            string details = string.Join(Environment.NewLine, missingClasses);
            AppUtilities.AddIssueRecord(net, RuntimeGuard.Lookup(1924660114), RuntimeGuard.Lookup(1924660220) + Environment.NewLine + details, RuntimeGuard.Lookup(1924660017),
                default(Point), default(ZoneType?), default(long?), default(long?), default(long?), null, false, null, default(IssueSeverity), null);
            return ImportStatus.Create(FormatMissingClasses(missingClasses), true);
        }

        try
        {
            // Computed once; each new composition takes the next number, so several new links in
            // one call get consecutive ids.
            int nextCompositionId = NextCompositionId(net);
            int created = 0;
            int updated = 0;
            foreach (LinkRecord3 link in links)
            {
                string compositionName = GetCompositionName(record.CorridorId, record.StartTime, link.LinkId);
                ItemInfo composition = compositions[link.LinkId];
                bool isNew = composition == null;
                if (isNew)
                {
                    composition = new ItemInfo { ID = nextCompositionId++, Name = compositionName };
                }

                Dictionary<int, int> classMap = classMaps[link.LinkId];
                composition.Name = compositionName;
                // Weights and counts are cleared before refilling, so a type whose share has
                // fallen to zero since the last run disappears from the composition.
                composition.GetWeights().Clear();
                composition.GetCounts().Clear();
                // Forward volume is split by the link's truck share. For example, 1000 with the
                // default share of 0.05 gives a car weight of 950 and a truck weight of 50.
                double truckShare = GetVehicleClassShare(net, link.LinkId, record.StartTime);
                SetCompositionShare(composition, carType, link.GetForwardVolume() * (1d - truckShare), classMap);
                SetCompositionShare(composition, truckType, link.GetForwardVolume() * truckShare, classMap);
                // Backward volume becomes the HOT weight; a null hotType or a near-zero volume
                // writes nothing.
                SetCompositionShare(composition, hotType, link.GetBackwardVolume(), classMap);
                if (isNew)
                {
                    net.VehicleCompositions.Add(composition.ID, composition);
                    created++;
                }
                else
                {
                    updated++;
                }
            }

            NotifyChanged();
            net.GetEditTracker().AddItem(NetworkFeature.VehicleCompositions);

            var status = new ImportStatus();
            status.SetActive(true);
            status.SetLevel(created);
            status.SetRank(updated);
            status.Status = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660077), created, updated, record.StartTime, record.EndTime);
            status.SetDetail(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660372), created, updated));
            return status;
        }
        catch (Exception ex)
        {
            return ImportStatus.Create(FormatCompositionError(ex), false);
        }
    }

    internal static string FormatCompositionError(Exception ex)
    {
        return RuntimeGuard.Lookup(1924660454) + Environment.NewLine + ex.Message;
    }

    /// <summary>
    /// Writes vehicle inputs for the hour starting at the working period start. Slice boundaries
    /// come from existing interval times in the window, the window start, and the time-profile keys
    /// of the affected links. Each link's volume is scaled per slice by its profile, with one input
    /// number per link and one entry per slice. Every composition must already exist, or the method
    /// fails before changing anything. Inputs of this corridor inside the window are zeroed first,
    /// so links no longer listed end with no volume.
    /// </summary>
    internal ImportStatus ApplyVehicleInputs(CorridorODMEResultRecord record, IList<LinkRecord3> links)
    {
        VISSIMNetwork net = network;
        int startTime = file.WorkingPeriodStartTime;
        // For example, a working start of 25200 gives a window ending at 28800.
        long endTime = startTime + 3600L;

        List<int> profileTimes = links
            .SelectMany(l => GetLinkTimeProfile(net, l.LinkId).Keys)
            .Where(t => t >= startTime && t < endTime)
            .Distinct()
            .ToList();
        // The end boundary is added only when some link has a profile time in the window, and only
        // when the end fits in an int for the casts below.
        bool closesAtEnd = profileTimes.Count > 0 && endTime <= int.MaxValue;
        bool endIntervalMissing = closesAtEnd && !net.VehicleInputTimeIntervals.Contains((int)endTime);
        List<int> intervals = net.VehicleInputTimeIntervals
            .Where(t => t >= startTime && t < endTime)
            .Append(startTime)
            .Concat(profileTimes)
            .Distinct()
            .OrderBy(t => t)
            .ToList();
        List<int> allIntervals = net.VehicleInputTimeIntervals
            .Concat(intervals)
            .Concat(closesAtEnd ? new[] { (int)endTime } : new int[0])
            .Distinct()
            .OrderBy(t => t)
            .ToList();
        // An input slice starting exactly at the window end is written only when that interval is
        // new to the network or a corridor input already starts there.
        bool includeEndInterval = closesAtEnd && (endIntervalMissing || net.VehicleInputs.Values.Any(v =>
            v != null && v.StartTime == endTime && IsCorridorInput(net, v, record.CorridorId)));
        List<int> inputTimes = includeEndInterval ? intervals.Append((int)endTime).ToList() : intervals;

        var compositions = new Dictionary<long, ItemInfo>();
        foreach (LinkRecord3 link in links)
        {
            string compositionName = GetCompositionName(record.CorridorId, record.StartTime, link.LinkId);
            ItemInfo composition = FindComposition(net, compositionName);
            if (composition == null)
            {
                return ImportStatus.Create(RuntimeGuard.Lookup(1924660273) + link.LinkId.ToString() + RuntimeGuard.Lookup(1924545334), false);
            }

            compositions[link.LinkId] = composition;
        }

        try
        {
            // Registering each boundary splits existing inputs of every number at it, so no
            // existing input spans a new slice edge.
            foreach (int interval in allIntervals)
            {
                EnsureVehicleInputInterval(net, interval);
            }

            net.VehicleInputTimeIntervals.Sort();

            // Zeroes every corridor input in the window, plus the end slice when that slice is
            // written, before the new volumes go in.
            foreach (VehicleInput input in net.VehicleInputs.Values.Where(v =>
                v != null && v.StartTime >= startTime && (v.StartTime < endTime || includeEndInterval && v.StartTime == endTime) && IsCorridorInput(net, v, record.CorridorId)))
            {
                input.Volume = 0f;
            }

            long nextInputNumber = 1L;
            int created = 0;
            int updated = 0;
            foreach (LinkRecord3 link in links)
            {
                string inputName = GetInputName(net, link.LinkId);
                int compositionId = compositions[link.LinkId].ID;
                // Reuses the number of any existing input of any corridor on this link whose key
                // has a start, so all slices for the link share one number.
                VehicleInput existing = net.VehicleInputs.Values.FirstOrDefault(v =>
                    v != null && v.LinkID == link.LinkId && IsCorridorInput(net, v, null) && v.Key.Start.HasValue);
                long inputNumber;
                if (existing != null)
                {
                    inputNumber = existing.Key.Number;
                }
                else
                {
                    // The search starts after the last number assigned in this call, so several
                    // new links do not each rescan from 1.
                    inputNumber = RoutingIdHelper.FindNextId(n => HasInputNumber(net, n), null, nextInputNumber, null);
                    nextInputNumber = inputNumber + 1L;
                }

                Dictionary<int, double> profile = GetLinkTimeProfile(net, link.LinkId);
                foreach (int time in inputTimes)
                {
                    // Inputs are keyed by number and start time; an existing slice is updated in
                    // place, otherwise a new disabled entry is made.
                    var key = new Position2(inputNumber, time);
                    VehicleInput input;
                    bool isNew = !net.VehicleInputs.TryGetValue(key, out input);
                    if (isNew)
                    {
                        input = new VehicleInput { Key = key };
                        input.SetEnabled(false);
                        input.Cont = false;
                        input.VolType = RuntimeGuard.Lookup(1924660309);
                    }

                    input.Name = inputName;
                    input.LinkID = link.LinkId;
                    input.StartTime = time;
                    // Each slice ends at the next boundary across all intervals; the last one gets
                    // int.MaxValue.
                    input.EndTime = GetNextInterval(allIntervals, time);
                    // Scales the link volume by the profile's average level in this slice relative
                    // to its average over the hour.
                    double factor = ComputeOverlapFraction(profile, startTime, endTime, time, input.EndTime);
                    input.Volume = Convert.ToSingle(link.Volume * factor);
                    input.Composition = compositionId;
                    if (isNew)
                    {
                        net.VehicleInputs.Add(input.Key, input);
                        created++;
                    }
                    else
                    {
                        updated++;
                    }
                }
            }

            NotifyChanged();
            net.GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
            net.ResetDemand();

            var status = new ImportStatus();
            status.SetActive(true);
            status.SetLevel(created);
            status.SetRank(updated);
            status.Status = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660313), created, updated, startTime, endTime, intervals.Count);
            status.SetDetail(string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660714), created, updated, intervals.Count));
            return status;
        }
        catch (Exception ex)
        {
            return ImportStatus.Create(FormatInputError(ex), false);
        }
    }

    internal static string FormatInputError(Exception ex)
    {
        return RuntimeGuard.Lookup(1924660951) + Environment.NewLine + ex.Message;
    }

    /// <summary>
    /// Unpacks the row-major value list into a square matrix. It needs non-empty zone ids, exactly
    /// size squared values, and size row and column targets; the targets are only counted here. For
    /// example, with 3 zones Values[5] becomes row 1, column 2.
    /// </summary>
    internal static bool TryReadDemandMatrix(CorridorODMEResultRecord record, out double[,] matrix, out string error)
    {
        matrix = null;
        error = string.Empty;
        int size = record?.ZoneIds != null ? record.ZoneIds.Count : 0;
        if (size == 0 || record.Values == null || record.Values.Count != size * size
            || record.RowTargets == null || record.RowTargets.Count != size
            || record.ColumnTargets == null || record.ColumnTargets.Count != size)
        {
            error = RuntimeGuard.Lookup(1924660792);
            return false;
        }

        matrix = new double[size, size];
        for (int row = 0; row < size; row++)
        {
            for (int column = 0; column < size; column++)
            {
                matrix[row, column] = record.Values[row * size + column];
            }
        }

        return true;
    }

    /// <summary>
    /// Sums each zone's row, or its column when byColumn is set, keyed by the resolved zone id.
    /// Positive values are added, values between -1e-6 and 0 are ignored, and lower or non-finite
    /// values fail. Two rows resolving to the same zone id fail rather than merge. Resolved zones
    /// are read by index, so they must line up with ZoneIds.
    /// </summary>
    internal static bool TryBuildRowTotals(CorridorODMEResultRecord record, IEnumerable<NetworkElement> zones, out Dictionary<int, double> totals, out string error, bool byColumn)
    {
        totals = new Dictionary<int, double>();
        double[,] matrix;
        if (!TryReadDemandMatrix(record, out matrix, out error))
        {
            return false;
        }

        List<NetworkElement> resolvedZones;
        if (!CorridorZoneUtils.TryResolveZones(record, zones, out resolvedZones, out error))
        {
            return false;
        }

        for (int row = 0; row < record.ZoneIds.Count; row++)
        {
            string zoneKey = record.ZoneIds[row];
            int zoneId = resolvedZones[row].ZoneId;
            double total = 0d;
            for (int column = 0; column < record.ZoneIds.Count; column++)
            {
                double value = byColumn ? matrix[column, row] : matrix[row, column];
                if (double.IsNaN(value) || double.IsInfinity(value) || value < -1e-06)
                {
                    error = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660843), zoneKey);
                    return false;
                }

                if (value > 0d)
                {
                    total += value;
                }
            }

            if (totals.ContainsKey(zoneId))
            {
                error = RuntimeGuard.Lookup(1924661163);
                return false;
            }

            totals.Add(zoneId, total);
        }

        return true;
    }

    internal static string GetDemandClassLabel(CorridorDemandClass demandClass)
    {
        return demandClass == CorridorDemandClass.HOT ? RuntimeGuard.Lookup(1924554388) : RuntimeGuard.Lookup(1924554413);
    }

    /// <summary>
    /// Keeps only letters and digits, lowercased invariantly. For example, "HOT-2 Lane" becomes
    /// "hot2lane"; null gives an empty string.
    /// </summary>
    internal static string NormalizeKey(string value)
    {
        return new string((value ?? string.Empty).Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
    }

    /// <summary>
    /// Takes types of the given category, with the category trimmed and compared
    /// case-insensitively, excluding names with a known suffix. It prefers a normalized name equal
    /// to shortName and breaks ties by lowest id.
    /// </summary>
    private static VISSIMVehicleType FindVehicleType(VISSIMNetwork network, string category, string shortName)
    {
        return network.VehicleTypes
            .Where(t => t != null && string.Equals(t.Category?.Trim(), category, StringComparison.OrdinalIgnoreCase) && !NameSplitter.HasKnownSuffix(t.Name))
            .OrderBy(t => NormalizeKey(t.Name) == shortName ? 0 : 1)
            .ThenBy(t => t.ID)
            .FirstOrDefault();
    }

    /// <summary>
    /// Resolves car and truck types by category, first through FindVehicleType and then allowing
    /// suffixed names but ranking them last. The HOT type is any type whose normalized name
    /// contains the normalized HOT label, with an exact match first and the lowest id breaking
    /// ties. Only the types the caller says it needs produce errors, so unneeded outputs may stay
    /// null. A network without a type list fails at once.
    /// </summary>
    internal static bool TryResolveVehicleTypes(VISSIMNetwork network, bool needGeneralPurpose, bool needHot, out VISSIMVehicleType carType, out VISSIMVehicleType truckType, out VISSIMVehicleType hotType, out string error)
    {
        carType = null;
        truckType = null;
        hotType = null;
        error = string.Empty;
        if (network?.VehicleTypes == null)
        {
            error = RuntimeGuard.Lookup(1924661218);
            return false;
        }

        string carCategory = RuntimeGuard.Lookup(1924639896);
        VISSIMVehicleType car = FindVehicleType(network, carCategory, RuntimeGuard.Lookup(1924658546));
        if (car == null)
        {
            car = network.VehicleTypes
                .Where(t => t != null && string.Equals(t.Category?.Trim(), carCategory, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => NameSplitter.HasKnownSuffix(t.Name) ? 1 : 0)
                .ThenBy(t => t.ID)
                .FirstOrDefault();
        }

        carType = car;

        string truckCategory = RuntimeGuard.Lookup(1924639874);
        VISSIMVehicleType truck = FindVehicleType(network, truckCategory, RuntimeGuard.Lookup(1924658532));
        if (truck == null)
        {
            truck = network.VehicleTypes
                .Where(t => t != null && string.Equals(t.Category?.Trim(), truckCategory, StringComparison.OrdinalIgnoreCase))
                .OrderBy(t => NameSplitter.HasKnownSuffix(t.Name) ? 1 : 0)
                .ThenBy(t => t.ID)
                .FirstOrDefault();
        }

        truckType = truck;

        string hotKey = NormalizeKey(RuntimeGuard.Lookup(1924554388));
        hotType = network.VehicleTypes
            .Where(t => t != null && NormalizeKey(t.Name).Contains(hotKey))
            .OrderBy(t => NormalizeKey(t.Name) == hotKey ? 0 : 1)
            .ThenBy(t => t.ID)
            .FirstOrDefault();

        var missing = new List<string>();
        if (needGeneralPurpose && carType == null)
        {
            missing.Add(RuntimeGuard.Lookup(1924661041));
        }

        if (needGeneralPurpose && truckType == null)
        {
            missing.Add(RuntimeGuard.Lookup(1924639874));
        }

        if (needHot && hotType == null)
        {
            missing.Add(RuntimeGuard.Lookup(1924554388));
        }

        if (missing.Count > 0)
        {
            error = RuntimeGuard.Lookup(1924661051) + string.Join(RuntimeGuard.Lookup(1924542309), missing) + RuntimeGuard.Lookup(1924545334);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps vehicle type id to speed distribution id for one link, deduplicating types by id. Three
    /// sources run in priority order: the link's own desired-speed decisions, speed areas on the
    /// link, and decisions reachable downstream. Each later source skips types already mapped, so
    /// the earlier source wins.
    /// </summary>
    internal static Dictionary<int, int> BuildVehicleClassMap(VISSIMNetwork network, long linkId, VISSIMVehicleType[] vehicleTypes)
    {
        var classMap = new Dictionary<int, int>();
        List<VISSIMVehicleType> types = (vehicleTypes ?? new VISSIMVehicleType[0])
            .Where(t => t != null)
            .GroupBy(t => t.ID)
            .Select(g => g.First())
            .ToList();
        MapFromLinkDecisions(network, linkId, types, classMap);
        MapFromSpeedAreas(network, linkId, types, classMap);
        MapFromReachableDecisions(network, linkId, types, classMap);
        return classMap;
    }

    /// <summary>
    /// Searches downstream for desired-speed decisions when types remain unmapped. Each reached
    /// link records the travelled distance and the offset at which it was entered. Only decisions
    /// at or past that offset become candidates, at the travelled distance plus their offset minus
    /// the entry offset. For example, entering at offset 50 after 400 units, a decision at 300 sits
    /// at 650. The start link's own decisions are skipped because MapFromLinkDecisions already used
    /// them. Candidates are tried nearest first, and each one that maps a type is logged.
    /// </summary>
    private static void MapFromReachableDecisions(VISSIMNetwork network, long linkId, IList<VISSIMVehicleType> types, IDictionary<int, int> classMap)
    {
        LinkModel startLink;
        if (network?.DesiredSpeedDecisions == null || types == null || classMap == null
            || types.All(t => t == null || classMap.ContainsKey(t.ID))
            || !network.TryGetRoad(linkId, out startLink) || startLink == null)
        {
            return;
        }

        var linkDistances = new Dictionary<long, Tuple<double, double>> { [linkId] = Tuple.Create(0d, 0d) };
        var pending = new List<long> { linkId };
        var candidates = new List<Tuple<double, LaneSpeedRecord>>();
        while (pending.Count > 0)
        {
            // Always expands the pending link with the smallest travelled distance, which yields
            // shortest distances as in Dijkstra's method, using a linear scan.
            long current = pending.OrderBy(id => linkDistances[id].Item1).First();
            pending.Remove(current);
            double baseDistance = linkDistances[current].Item1;
            double minDistance = linkDistances[current].Item2;
            if (current != linkId)
            {
                candidates.AddRange(network.DesiredSpeedDecisions.Values
                    .Where(d => d != null && d.LinkID == current && d.Distance >= minDistance)
                    .Select(d => Tuple.Create(baseDistance + d.Distance - minDistance, d)));
            }

            SegmentProfile connector;
            IEnumerable<Tuple<long, double, double>> nextLinks;
            // From a link, the next steps are connectors that leave it at or past the entry
            // offset. From a connector, the next step is its end link, entered at the connector's
            // end distance; its length counts only when its polyline has at least two points.
            if (!network.Connectors.TryGetValue(current, out connector))
            {
                nextLinks = network.Connectors.Values
                    .Where(c => c != null && c.StartTick() == current && c.StartDistance() >= minDistance)
                    .Select(c => Tuple.Create(c.ID, baseDistance + c.StartDistance() - minDistance, 0d));
            }
            else
            {
                nextLinks = new[]
                {
                    Tuple.Create(connector.EndTick(), baseDistance + (connector.GetPolyline() != null && connector.GetPolyline().Count >= 2 ? connector.Length : 0d), connector.EndDistance())
                };
            }

            foreach (Tuple<long, double, double> next in nextLinks)
            {
                LinkModel nextLink;
                Tuple<double, double> known;
                // Stops beyond 2000 units, ignores ids that are not known links or connectors, and
                // skips links already reached by an equal or shorter distance.
                if (next.Item2 > 2000d || !network.TryGetRoad(next.Item1, out nextLink)
                    || linkDistances.TryGetValue(next.Item1, out known) && known.Item1 <= next.Item2)
                {
                    continue;
                }

                linkDistances[next.Item1] = Tuple.Create(next.Item2, next.Item3);
                if (!pending.Contains(next.Item1))
                {
                    pending.Add(next.Item1);
                }
            }
        }

        foreach (Tuple<double, LaneSpeedRecord> candidate in candidates.Where(c => c.Item2 != null).OrderBy(c => c.Item1).ThenBy(c => c.Item2.ID))
        {
            List<VISSIMVehicleType> unmapped = types.Where(t => t != null && !classMap.ContainsKey(t.ID)).ToList();
            if (unmapped.Count == 0)
            {
                break;
            }

            MapFromDecision(network, candidate.Item2, unmapped, classMap);
            List<VISSIMVehicleType> mapped = unmapped.Where(t => classMap.ContainsKey(t.ID)).ToList();
            if (mapped.Count == 0)
            {
                continue;
            }

            string title = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924660992), linkId);
            string message = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924661105),
                string.Join(RuntimeGuard.Lookup(1924542309), mapped.Select(t => t.Name)),
                candidate.Item2.ID,
                candidate.Item2.LinkID,
                candidate.Item1,
                string.Join(RuntimeGuard.Lookup(1924542309), mapped.Select(t => t.Name + RuntimeGuard.Lookup(1924658509) + classMap[t.ID].ToString())));
            AppUtilities.AddIssueRecord(network, title, message, RuntimeGuard.Lookup(1924645099),
                default(Point), default(ZoneType?), default(long?), default(long?), default(long?), null, false, null, default(IssueSeverity), null);
        }
    }

    /// <summary>
    /// Lists at most 20 lines under the heading, then a remaining count with a singular or plural
    /// word. For example, 23 lines show 20 and report 3 more; a null list gives only the heading
    /// and trailing text.
    /// </summary>
    internal static string FormatMissingClasses(IList<string> lines)
    {
        int count = lines == null ? 0 : lines.Count;
        var builder = new StringBuilder(RuntimeGuard.Lookup(1924660220));
        foreach (string line in (lines ?? new string[0]).Take(20))
        {
            builder.AppendLine();
            builder.Append(line);
        }

        int remaining = count - 20;
        if (remaining > 0)
        {
            builder.AppendLine();
            builder.AppendFormat(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924644866), remaining, remaining == 1 ? RuntimeGuard.Lookup(1924545839) : RuntimeGuard.Lookup(1924532520));
        }

        builder.AppendLine();
        builder.AppendLine();
        builder.Append(RuntimeGuard.Lookup(1924644936));
        return builder.ToString();
    }

    /// <summary>
    /// Every decision on the link is tried in id order, so a type mapped by a lower-id decision is
    /// not changed by a later one.
    /// </summary>
    private static void MapFromLinkDecisions(VISSIMNetwork network, long linkId, IList<VISSIMVehicleType> types, IDictionary<int, int> classMap)
    {
        if (network == null || linkId <= 0L || types == null || types.Count == 0 || classMap == null)
        {
            return;
        }

        foreach (LaneSpeedRecord decision in GetLinkDecisions(network, linkId))
        {
            MapFromDecision(network, decision, types, classMap);
        }
    }

    /// <summary>
    /// Speed areas on the link are tried by distance along it, then by id. Only entries whose
    /// distribution exists are used, and every match is logged. Unlike MapFromDecision, there is no
    /// fallback when exactly one distribution is present.
    /// </summary>
    private static void MapFromSpeedAreas(VISSIMNetwork network, long linkId, IList<VISSIMVehicleType> types, IDictionary<int, int> classMap)
    {
        if (network == null || network.RSAs == null || linkId <= 0L || types == null || types.Count == 0 || classMap == null)
        {
            return;
        }

        foreach (LaneSegment area in network.RSAs.Values
            .Where(a => a != null && a.LinkID == linkId && a.GetVehicleClassCounts() != null && a.GetVehicleClassCounts().Count > 0)
            .OrderBy(a => a.Position)
            .ThenBy(a => a.ID))
        {
            List<KeyValuePair<int?, int>> entries = area.GetVehicleClassCounts()
                .Select(p => new KeyValuePair<int?, int>(p.Key, p.Value))
                .Where(p => network.SpeedDistributions.ContainsKey(p.Value))
                .ToList();
            if (entries.Count == 0)
            {
                continue;
            }

            foreach (VISSIMVehicleType type in types)
            {
                if (type == null || classMap.ContainsKey(type.ID))
                {
                    continue;
                }

                int distribution;
                if (TryMatchDistribution(network, RuntimeGuard.Lookup(1924645316), area.ID, area.LinkID, entries, type, out distribution))
                {
                    classMap[type.ID] = distribution;
                    ReportSpeedAreaMatch(network, area, type, distribution);
                }
            }
        }
    }

    /// <summary>
    /// Returns distinct decision ids for the link in ascending order, keeping the first of any
    /// duplicates.
    /// </summary>
    private static IEnumerable<LaneSpeedRecord> GetLinkDecisions(VISSIMNetwork network, long linkId)
    {
        if (network == null || network.DesiredSpeedDecisions == null)
        {
            return Enumerable.Empty<LaneSpeedRecord>();
        }

        return network.DesiredSpeedDecisions.Values
            .Where(d => d != null && d.LinkID == linkId)
            .GroupBy(d => d.ID)
            .Select(g => g.First())
            .OrderBy(d => d.ID)
            .ToList();
    }

    /// <summary>
    /// Matches each still-unmapped type against the decision's existing distributions. When no
    /// class matches but every entry uses the same distribution, that distribution is taken anyway.
    /// </summary>
    private static void MapFromDecision(VISSIMNetwork network, LaneSpeedRecord decision, IEnumerable<VISSIMVehicleType> types, IDictionary<int, int> classMap)
    {
        if (network == null || decision == null || types == null || classMap == null)
        {
            return;
        }

        List<KeyValuePair<int?, int>> entries = GetSpeedDistributionEntries(decision)
            .Where(p => network.SpeedDistributions.ContainsKey(p.Value))
            .ToList();
        if (entries.Count == 0)
        {
            return;
        }

        foreach (VISSIMVehicleType type in types)
        {
            if (type == null || classMap.ContainsKey(type.ID))
            {
                continue;
            }

            int distribution;
            if (TryMatchDistribution(network, RuntimeGuard.Lookup(1924645326), decision.ID, decision.LinkID, entries, type, out distribution))
            {
                classMap[type.ID] = distribution;
            }
            else
            {
                List<int> distinctDistributions = entries.Select(p => p.Value).Distinct().ToList();
                if (distinctDistributions.Count == 1)
                {
                    classMap[type.ID] = distinctDistributions[0];
                }
            }
        }
    }

    /// <summary>
    /// An entry whose class key equals the type id wins outright, and any class entries are logged
    /// as alternatives. Otherwise, among classes that contain the type, the one with the fewest
    /// allowed types wins, with entry order breaking ties. For example, with type 100 in class 10
    /// holding 3 types and class 20 holding 12, class 10 is chosen and class 20 is logged. Entries
    /// with a null key never match.
    /// </summary>
    private static bool TryMatchDistribution(VISSIMNetwork network, string source, long sourceId, long linkId, IList<KeyValuePair<int?, int>> entries, VISSIMVehicleType type, out int distribution)
    {
        distribution = 0;
        if (type == null)
        {
            return false;
        }

        KeyValuePair<int?, int>? exact = entries
            .Where(p => p.Key.HasValue && p.Key.Value == type.ID)
            .Select(p => new KeyValuePair<int?, int>?(p))
            .FirstOrDefault();
        List<IndexedDistribution> classEntries = entries
            .Select((entry, index) =>
            {
                var indexed = new IndexedDistribution();
                indexed.SetClassShare(entry);
                indexed.Index = index;
                indexed.SetRatio(GetClassSize(network, entry.Key, type.ID));
                return indexed;
            })
            .Where(e => e.GetRatio().HasValue)
            .OrderBy(e => e.GetRatio().Value)
            .ThenBy(e => e.Index)
            .ToList();

        if (exact.HasValue)
        {
            if (classEntries.Count > 0)
            {
                ReportAmbiguousDistribution(network, source, sourceId, linkId, type, exact.Value, classEntries.Select(e => e.GetClassShare()).ToList());
            }

            distribution = exact.Value.Value;
            return true;
        }

        if (classEntries.Count > 0)
        {
            KeyValuePair<int?, int> best = classEntries[0].GetClassShare();
            if (classEntries.Count > 1)
            {
                ReportAmbiguousDistribution(network, source, sourceId, linkId, type, best, classEntries.Skip(1).Select(e => e.GetClassShare()).ToList());
            }

            distribution = best.Value;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Logs one issue naming the type, the chosen entry and the alternatives; nothing is logged
    /// when there are no alternatives.
    /// </summary>
    private static void ReportAmbiguousDistribution(VISSIMNetwork network, string source, long sourceId, long linkId, VISSIMVehicleType type, KeyValuePair<int?, int> chosen, IList<KeyValuePair<int?, int>> alternatives)
    {
        if (network == null || alternatives == null || alternatives.Count == 0)
        {
            return;
        }

        string title = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645168), string.IsNullOrWhiteSpace(source) ? RuntimeGuard.Lookup(1924645162) : source, sourceId, linkId);
        string typeLabel = type == null
            ? RuntimeGuard.Lookup(1924645239)
            : string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645127), type.Name, type.ID);
        string message = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645223), typeLabel, FormatDistributionEntry(network, chosen),
            string.Join(RuntimeGuard.Lookup(1924542309), alternatives.Select(p => FormatDistributionEntry(network, p)).ToArray()));
        AppUtilities.AddIssueRecord(network, title, message, RuntimeGuard.Lookup(1924645534),
            default(Point), default(ZoneType?), default(long?), default(long?), default(long?), null, false, null, default(IssueSeverity), null);
    }

    private static void ReportSpeedAreaMatch(VISSIMNetwork network, LaneSegment area, VISSIMVehicleType type, int distribution)
    {
        if (network == null || area == null || type == null)
        {
            return;
        }

        AppUtilities.AddIssueRecord(network,
            string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645592), area.ID, area.LinkID),
            string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645426), type.Name, type.ID, distribution),
            RuntimeGuard.Lookup(1924645099),
            default(Point), default(ZoneType?), default(long?), default(long?), default(long?), null, false, null, default(IssueSeverity), null);
    }

    /// <summary>
    /// Labels an entry by its class id and name, by class id alone when the class is unknown, or by
    /// a fixed label when there is no key.
    /// </summary>
    private static string FormatDistributionEntry(VISSIMNetwork network, KeyValuePair<int?, int> entry)
    {
        string classLabel = RuntimeGuard.Lookup(1924645791);
        if (entry.Key.HasValue)
        {
            SignalSettings vehicleClass = null;
            if (network != null && network.VehicleClasses != null && network.VehicleClasses.TryGetValue(entry.Key.Value, out vehicleClass) && vehicleClass != null)
            {
                classLabel = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645773), entry.Key.Value, vehicleClass.Name);
            }
            else
            {
                classLabel = string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645883), entry.Key.Value);
            }
        }

        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645867), classLabel, entry.Value);
    }

    /// <summary>
    /// Returns the class's allowed-type count only when the class exists and contains the type, so
    /// null drops the entry from matching.
    /// </summary>
    private static int? GetClassSize(VISSIMNetwork network, int? classKey, int vehicleTypeId)
    {
        if (!classKey.HasValue)
        {
            return null;
        }

        SignalSettings vehicleClass;
        if (network.VehicleClasses != null && network.VehicleClasses.TryGetValue(classKey.Value, out vehicleClass) && vehicleClass != null
            && vehicleClass.AllowedIds != null && vehicleClass.AllowedIds.Contains(vehicleTypeId))
        {
            return vehicleClass.AllowedIds.Count;
        }

        return null;
    }

    private static IEnumerable<KeyValuePair<int?, int>> GetSpeedDistributionEntries(LaneSpeedRecord decision)
    {
        if (decision == null || decision.SpeedDistributionDict == null)
        {
            return Enumerable.Empty<KeyValuePair<int?, int>>();
        }

        return decision.SpeedDistributionDict.Select(p => new KeyValuePair<int?, int>(p.Key, p.Value)).ToList();
    }

    /// <summary>
    /// Shares of 1e-6 or less are not written, so a zero truck share leaves no truck entry. The
    /// distribution is written only for types found in the class map.
    /// </summary>
    internal static void SetCompositionShare(ItemInfo composition, VISSIMVehicleType type, double share, IDictionary<int, int> classMap)
    {
        if (composition == null || type == null || share <= 1e-06)
        {
            return;
        }

        composition.GetWeights()[type.ID] = Convert.ToSingle(share);
        int distribution;
        if (classMap != null && classMap.TryGetValue(type.ID, out distribution))
        {
            composition.GetCounts()[type.ID] = distribution;
        }
    }

    /// <summary>
    /// Takes the truck capacity divided by the default capacity from the link's entry for the start
    /// time, clamped to [0,1]. For example, 150 over 1500 gives 0.1. A missing link, entry or
    /// capacity, or a default capacity of 0 or less, gives 0.05.
    /// </summary>
    internal static double GetVehicleClassShare(VISSIMNetwork network, long linkId, int startTime)
    {
        CapacityByVehicleType capacity = null;
        LinkModel link;
        bool useDefault = true;
        if (network?.LinkConnectorsDict != null && network.TryGetRoad(linkId, out link)
            && link?.GetMapItems() != null && link.GetMapItems().TryGetValue(startTime, out capacity)
            && capacity != null && capacity.GetTruckCapacity().HasValue && capacity.GetDefaultCapacity().HasValue)
        {
            useDefault = capacity.GetDefaultCapacity().Value <= 0;
        }

        if (useDefault)
        {
            return 0.05;
        }

        double share = capacity.GetTruckCapacity().Value / (double)capacity.GetDefaultCapacity().Value;
        return Math.Max(0d, Math.Min(1d, share));
    }

    private static int NextCompositionId(VISSIMNetwork network)
    {
        return (int)RoutingIdHelper.NextIdAfterMax(network.VehicleCompositions.Keys.Select(k => (long)k), null);
    }

    /// <summary>
    /// Name match is case-insensitive and returns the first hit, so two compositions differing only
    /// in case resolve to one.
    /// </summary>
    private static ItemInfo FindComposition(VISSIMNetwork network, string name)
    {
        return network.VehicleCompositions.Values.FirstOrDefault(c => c != null && string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static string GetCompositionName(int corridorId, int startTime, long linkId)
    {
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645833), corridorId, startTime, linkId);
    }

    private static string GetInputName(VISSIMNetwork network, long linkId)
    {
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645673), GetLinkName(network, linkId), linkId);
    }

    private static string GetDecisionName(VISSIMNetwork network, string demandClassLabel, long linkId)
    {
        return RuntimeGuard.Lookup(1924645636) + GetDecisionBaseName(network, demandClassLabel, linkId);
    }

    private static string GetDecisionBaseName(VISSIMNetwork network, string demandClassLabel, long linkId)
    {
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645640), demandClassLabel, GetLinkName(network, linkId), linkId);
    }

    /// <summary>
    /// A decision counts as owned when its name starts with the decision prefix, compared
    /// case-insensitively, or when it equals the unprefixed base name for this link exactly. A
    /// base-name match is adopted and then renamed with the prefix.
    /// </summary>
    private static bool IsOwnedDecision(VehicleInput2 decision, VISSIMNetwork network, string demandClassLabel, long linkId)
    {
        string name = decision.Name ?? string.Empty;
        return name.StartsWith(RuntimeGuard.Lookup(1924645636), StringComparison.OrdinalIgnoreCase)
            || string.Equals(name, GetDecisionBaseName(network, demandClassLabel, linkId), StringComparison.Ordinal);
    }

    private static string GetRouteName(VISSIMNetwork network, string demandClassLabel, long startLinkId, long endLinkId)
    {
        return string.Format(CultureInfo.InvariantCulture, RuntimeGuard.Lookup(1924645741),
            demandClassLabel, GetLinkName(network, startLinkId), startLinkId, GetLinkName(network, endLinkId), endLinkId);
    }

    private static string GetLinkName(VISSIMNetwork network, long linkId)
    {
        LinkModel link = null;
        if (network?.LinkConnectorsDict != null && network.TryGetRoad(linkId, out link) && link != null && !string.IsNullOrWhiteSpace(link.Name))
        {
            return link.Name.Trim();
        }

        return RuntimeGuard.Lookup(1924645710);
    }

    /// <summary>
    /// Requires the input's composition to exist with a name that starts with the corridor prefix
    /// and contains a fixed marker text. Given a corridor id, the prefix includes that id and a
    /// separator; a null id matches any corridor.
    /// </summary>
    private static bool IsCorridorInput(VISSIMNetwork network, VehicleInput input, int? corridorId)
    {
        if (input == null)
        {
            return false;
        }

        ItemInfo composition = null;
        if (network == null || network.VehicleCompositions == null || !network.VehicleCompositions.TryGetValue(input.Composition, out composition)
            || composition == null || string.IsNullOrWhiteSpace(composition.Name))
        {
            return false;
        }

        string prefix = corridorId.HasValue
            ? RuntimeGuard.Lookup(1924646078) + corridorId.Value.ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924540373)
            : RuntimeGuard.Lookup(1924646078);
        return composition.Name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
            && composition.Name.IndexOf(RuntimeGuard.Lookup(1924646061), StringComparison.OrdinalIgnoreCase) >= 0;
    }

    private static bool HasInputNumber(VISSIMNetwork network, long inputNumber)
    {
        return network.VehicleInputs.Keys.Any(k => k.Number == inputNumber);
    }

    /// <summary>
    /// Returns the link's time profile, or an empty one when the link is unknown, which makes
    /// ComputeOverlapFraction return 1.
    /// </summary>
    private static Dictionary<int, double> GetLinkTimeProfile(VISSIMNetwork network, long linkId)
    {
        LinkModel link;
        return network.TryGetRoad(linkId, out link) && link != null ? link.GetValuesByKey() : new Dictionary<int, double>();
    }

    /// <summary>
    /// Treats the profile as steps, where each value holds from its key to the next key and the
    /// level is 1 before the first key. Returns the average over the slice, clipped to the window,
    /// divided by the window average. For example, with window 0 to 3600 and steps {0:1, 1800:3},
    /// the window average is 2, so slice 1800 to 2700 gives 1.5 and slice 0 to 900 gives 0.5. A
    /// null profile, an empty clipped slice, no steps in the window, or a non-positive average all
    /// return 1.
    /// </summary>
    internal static double ComputeOverlapFraction(IDictionary<int, double> profile, long lowerBound, long upperBound, double from, double to)
    {
        double start = Math.Max(from, lowerBound);
        double end = Math.Min(to, upperBound);
        if (profile == null || end <= start)
        {
            return 1d;
        }

        List<KeyValuePair<int, double>> steps = profile
            .Where(p => p.Key >= lowerBound && p.Key < upperBound)
            .OrderBy(p => p.Key)
            .ToList();
        if (steps.Count == 0)
        {
            return 1d;
        }

        double average = IntegrateProfile(steps, lowerBound, upperBound, lowerBound, upperBound) / (upperBound - lowerBound);
        if (average <= 0d)
        {
            return 1d;
        }

        return IntegrateProfile(steps, lowerBound, upperBound, start, end) / (end - start) / average;
    }

    /// <summary>
    /// Index -1 stands for the stretch from lowerBound to the first step, weighted 1. The last step
    /// runs to upperBound, and each stretch adds its overlap with [from,to] times its level.
    /// </summary>
    private static double IntegrateProfile(List<KeyValuePair<int, double>> steps, long lowerBound, long upperBound, double from, double to)
    {
        double total = 0d;
        for (int index = -1; index < steps.Count; index++)
        {
            double segmentStart = index >= 0 ? steps[index].Key : lowerBound;
            double segmentEnd = index + 1 >= steps.Count ? upperBound : steps[index + 1].Key;
            double overlap = Math.Min(to, segmentEnd) - Math.Max(from, segmentStart);
            if (overlap > 0d)
            {
                total += overlap * (index >= 0 ? steps[index].Value : 1d);
            }
        }

        return total;
    }

    /// <summary>
    /// When an interval time is new, every input number without an entry at that time has its
    /// highest-volume entry spanning the time split in two. The clone takes the new key and starts
    /// at the interval, and the original now ends there. The time is then registered and the list
    /// sorted. An interval already in the list splits nothing, even if inputs span it.
    /// </summary>
    internal static void EnsureVehicleInputInterval(VISSIMNetwork network, int interval)
    {
        if (network.VehicleInputTimeIntervals.Contains(interval))
        {
            return;
        }

        foreach (IGrouping<long, VehicleInput> group in network.VehicleInputs.Values
            .Where(v => v != null)
            .GroupBy(v => v.Key.Number)
            .Where(g => g.Any())
            .ToList())
        {
            if (group.Any(v => v.StartTime == interval))
            {
                continue;
            }

            VehicleInput spanning = group
                .Where(v => v.StartTime < interval && v.EndTime > interval)
                .OrderByDescending(v => v.Volume)
                .FirstOrDefault();
            var key = new Position2(group.Key, interval);
            if (spanning == null || network.VehicleInputs.ContainsKey(key))
            {
                continue;
            }

            VehicleInput split = spanning.CloneInput();
            split.Key = key;
            split.StartTime = interval;
            spanning.EndTime = interval;
            network.VehicleInputs.Add(split.Key, split);
        }

        network.VehicleInputTimeIntervals.Add(interval);
        network.VehicleInputTimeIntervals.Sort();
    }

    /// <summary>
    /// Returns the first value greater than time in enumeration order, so the list must be
    /// ascending; int.MaxValue means no later boundary.
    /// </summary>
    private static int GetNextInterval(IEnumerable<int> intervals, int time)
    {
        foreach (int interval in intervals)
        {
            if (interval > time)
            {
                return interval;
            }
        }

        return int.MaxValue;
    }

    /// <summary>
    /// Distance of a time from the record's [StartTime, EndTime) window: 0 inside, StartTime minus
    /// time before it, and time minus EndTime plus 1 at or after the end. For example, for 900 to
    /// 1800, time 600 gives 300, 1800 gives 1 and 2000 gives 201.
    /// </summary>
    internal static long GetTimeDeviation(int time, CorridorODMEResultRecord record)
    {
        if (time < record.StartTime)
        {
            return (long)record.StartTime - time;
        }

        return time >= record.EndTime ? (long)time - record.EndTime + 1L : 0L;
    }

    /// <summary>
    /// Pairs a speed-distribution entry with its original position and class size, so
    /// TryMatchDistribution can sort by size and then position.
    /// </summary>
    private sealed class IndexedDistribution
    {
        private KeyValuePair<int?, int> classShare;
        private int? ratio;

        public KeyValuePair<int?, int> GetClassShare()
        {
            return classShare;
        }

        public void SetClassShare(KeyValuePair<int?, int> value)
        {
            classShare = value;
        }

        public int Index { get; set; }

        public int? GetRatio()
        {
            return ratio;
        }

        public void SetRatio(int? value)
        {
            ratio = value;
        }
    }
}
