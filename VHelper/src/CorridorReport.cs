/*
 * Turns connector records, corridor path connections, route calculation states and several setup
 * tables into plain-text reports for checking demand setup. BuildReport and BuildCorridorReport
 * both go through AppendConnectorSummary, which sums zone connector flows with SumWhere and flags
 * speed gaps on each connector. The corridor report then adds path connection rows and
 * merge/diverge blocks, whose pair flows come from SumPairFlows. BuildFullReport routes every
 * origin zone to every destination zone, counts the routes per zone, and appends the table
 * sections before a listing of every element. All output goes through the Format overloads, which
 * use the invariant culture, print indexes one-based and flatten text to a single line.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using VHelper;

internal static partial class CorridorReport {
    /// <summary>
    /// Starts with the CountFitBridge report for the scenario and result, then two line breaks,
    /// then the connector summary of the given connector list.
    /// </summary>
    internal static string BuildReport(ScenarioData scenario, AnalysisResult result, IList<NetworkElement> connectors) {
        StringBuilder sb = new StringBuilder();
        sb.Append(CountFitBridge.BuildReport(scenario, result));
        sb.AppendLine();
        sb.AppendLine();
        AppendConnectorSummary(sb, connectors);
        return sb.ToString();
    }

    /// <summary>
    /// Writes a header, the connector summary, the corridor path connection table, and then the
    /// extracted and the executed merge/diverge lists. AppendMergeLine renders both lists with the
    /// same connectors, extraction and link index map, so their rows line up for comparison.
    /// </summary>
    internal static string BuildCorridorReport(
        FreewayCorridorDefinition corridor,
        SignalSettings executedArtery,
        CorridorDemandClass mode,
        int demandVph,
        CalibrationResult extraction,
        IList<NetworkElement> connectors,
        VISSIMNetwork network,
        int?[] executedGpLinkIndexByLinkIndex,
        IList<RouteCalculationState> extractedMerges,
        IList<RouteCalculationState> executedMerges) {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Corridor export diagnostics");
        sb.AppendLine("Corridor: " + (corridor != null ? corridor.Name : string.Empty));
        sb.AppendLine("Arterial: " + (executedArtery != null && !string.IsNullOrWhiteSpace(executedArtery.Name) ? executedArtery.Name : string.Empty));
        sb.AppendLine("Mode: " + mode.ToString());
        sb.AppendLine("Demand VPH: " + demandVph.ToString(CultureInfo.InvariantCulture));
        // Without an extraction result the boundary value prints as n/a. Otherwise the number is
        // followed by the suffix text from RuntimeGuard.Lookup.
        sb.AppendLine("Spawn outside OD boundary (m): " + (extraction != null ? extraction.GetSpawnOutsideBoundaryM().ToString(CultureInfo.InvariantCulture) + RuntimeGuard.Lookup(1924654780) : "n/a"));
        sb.AppendLine();

        AppendConnectorSummary(sb, connectors);
        sb.AppendLine();
        AppendCorridorSummary(sb, corridor, connectors, network);
        sb.AppendLine();
        // The count is written before the rows, so an empty list still shows 0.
        sb.AppendLine("Extracted merge/diverge points: " + extractedMerges.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var movement in extractedMerges) {
            AppendMergeLine(sb, movement, connectors, extraction, executedGpLinkIndexByLinkIndex);
        }
        sb.AppendLine();
        sb.AppendLine("Executed merge/diverge points: " + executedMerges.Count.ToString(CultureInfo.InvariantCulture));
        foreach (var movement in executedMerges) {
            AppendMergeLine(sb, movement, connectors, extraction, executedGpLinkIndexByLinkIndex);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Only records passing EnabledRecordFilter are considered, and zone connectors are a subset of
    /// those. Each of the three flow pairs is summed with its own filter and selector. A null
    /// builder writes nothing, and a null list gives a summary whose sums are all zero.
    /// </summary>
    private static void AppendConnectorSummary(StringBuilder sb, IList<NetworkElement> connectors) {
        if (sb == null)
            return;
        List<NetworkElement> safeConnectors = connectors != null ? connectors.Where(EnabledRecordFilter).ToList() : new List<NetworkElement>();
        List<NetworkElement> zoneConnectors = safeConnectors.Where(ZoneRecordFilter).ToList();
        double primaryIn = SumWhere(zoneConnectors, PrimaryFlowFilter, PrimaryFlowValue);
        double primaryOut = SumWhere(zoneConnectors, SecondaryFlowFilter, SecondaryFlowValue);
        double secondaryIn = SumWhere(zoneConnectors, TertiaryFlowFilter, TertiaryFlowValue);
        double secondaryOut = SumWhere(zoneConnectors, QuaternaryFlowFilter, QuaternaryFlowValue);
        double tertiaryIn = SumWhere(zoneConnectors, QuinaryFlowFilter, QuinaryFlowValue);
        double tertiaryOut = SumWhere(zoneConnectors, SenaryFlowFilter, SenaryFlowValue);
        // Each net is inflow minus outflow, and netDifference compares the first two nets. For
        // example, primary 100 in and 40 out gives 60, and secondary 30 in and 10 out gives 20, so
        // netDifference is 40. With tertiary 50 in and 10 out, the residual printed below is 40 −
        // 40 = 0.
        double primaryNet = primaryIn - primaryOut;
        double secondaryNet = secondaryIn - secondaryOut;
        double netDifference = primaryNet - secondaryNet;
        double tertiaryNet = tertiaryIn - tertiaryOut;
        List<NetworkElement> forwardConnectors = zoneConnectors.Where(ForwardLinkFilter).ToList();
        List<NetworkElement> reverseConnectors = zoneConnectors.Where(ReverseLinkFilter).ToList();
        List<NetworkElement> expressConnectors = zoneConnectors.Where(ExpressLaneFilter).ToList();
        sb.AppendLine("Connector summary");
        sb.AppendLine(RuntimeGuard.Lookup(1924654797));
        sb.AppendLine(RuntimeGuard.Lookup(1924654687));
        sb.AppendLine(RuntimeGuard.Lookup(1924654996) + Format(primaryIn) + RuntimeGuard.Lookup(1924639647) + Format(primaryOut) + RuntimeGuard.Lookup(1924639647) + Format(primaryNet));
        sb.AppendLine(RuntimeGuard.Lookup(1924654981) + Format(secondaryIn) + RuntimeGuard.Lookup(1924639647) + Format(secondaryOut) + RuntimeGuard.Lookup(1924639647) + Format(secondaryNet));
        sb.AppendLine(RuntimeGuard.Lookup(1924654984) + Format(tertiaryIn) + RuntimeGuard.Lookup(1924639647) + Format(tertiaryOut) + RuntimeGuard.Lookup(1924639647) + Format(tertiaryNet));
        sb.AppendLine(RuntimeGuard.Lookup(1924655100) + Format(netDifference));
        // The residual is the third net minus netDifference, so it is zero when the third pair
        // exactly covers the gap between the first two.
        sb.AppendLine(RuntimeGuard.Lookup(1924654907) + Format(tertiaryNet - netDifference));
        // The balance verdict tests the residual, against zero with a tolerance of 1e-06, so
        // rounding noise such as 3e-07 still counts as balanced.
        sb.AppendLine(RuntimeGuard.Lookup(1924654972) + (FloatingPointExtensions.IsNear(tertiaryNet - netDifference, 0d, 1e-06) ? RuntimeGuard.Lookup(1924654912) : RuntimeGuard.Lookup(1924654935)));
        sb.AppendLine(
            RuntimeGuard.Lookup(1924655281) + forwardConnectors.Count.ToString(CultureInfo.InvariantCulture) +
            RuntimeGuard.Lookup(1924655262) + reverseConnectors.Count.ToString(CultureInfo.InvariantCulture) +
            RuntimeGuard.Lookup(1924655357) + expressConnectors.Count.ToString(CultureInfo.InvariantCulture));
        // The first group balance covers zone connectors only. The inbound and outbound groups are
        // drawn from all enabled connectors.
        AppendGroupBalance(sb, RuntimeGuard.Lookup(1924655312), zoneConnectors);
        AppendGroupBalance(sb, RuntimeGuard.Lookup(1924655311), safeConnectors.Where(InboundRecordFilter));
        AppendGroupBalance(sb, RuntimeGuard.Lookup(1924655140), safeConnectors.Where(OutboundRecordFilter));
        sb.AppendLine();
        sb.AppendLine(RuntimeGuard.Lookup(1924655132));
        sb.AppendLine(RuntimeGuard.Lookup(1924655193));
        // A missing speed is always flagged. A MaxSpeed above the speed is flagged only when it
        // exceeds it by more than 1e-06, so speed 50 with max 50.0000005 passes. A max speed
        // without a speed adds a second issue next to the missing-speed one. A missing MinSpeed is
        // flagged on its own.
        foreach (NetworkElement connector in zoneConnectors) {
            List<string> issues = new List<string>();
            if (!connector.GetSpeed().HasValue)
                issues.Add(RuntimeGuard.Lookup(1924655530));
            if (connector.GetSpeed().HasValue && connector.MaxSpeed.HasValue && connector.MaxSpeed.Value > connector.GetSpeed().Value + 1e-06)
                issues.Add(RuntimeGuard.Lookup(1924655494));
            if (!connector.GetSpeed().HasValue && connector.MaxSpeed.HasValue)
                issues.Add(RuntimeGuard.Lookup(1924655596));
            if (!connector.MinSpeed.HasValue)
                issues.Add(RuntimeGuard.Lookup(1924655565));
            // The index is the position in the enabled list, not in the caller's connectors list.
            // Format prints it one-based, so the first enabled connector shows as 1.
            int index = safeConnectors.IndexOf(connector);
            sb.AppendLine(
                RuntimeGuard.Lookup(1924552451) + Format(index) +
                RuntimeGuard.Lookup(1924639647) + connector.ZoneId.ToString(CultureInfo.InvariantCulture) +
                RuntimeGuard.Lookup(1924639647) + connector.Type.ToString() +
                RuntimeGuard.Lookup(1924639647) + connector.PathType.ToString() +
                RuntimeGuard.Lookup(1924639647) + Format(connector.GetSpeed()) +
                RuntimeGuard.Lookup(1924639647) + Format(connector.MaxSpeed) +
                RuntimeGuard.Lookup(1924639647) + Format(connector.MinSpeed) +
                RuntimeGuard.Lookup(1924639647) + (issues.Count > 0 ? string.Join(RuntimeGuard.Lookup(1924560001), issues) : string.Empty));
        }
    }

    /// <summary>
    /// Returns zero when the sequence or either delegate is null. It also returns zero when nothing
    /// passes the filter, because Sum of an empty sequence is zero. The delegates are stored on a
    /// FilteredSumState instance, whose Matches and ValueOf methods are handed to Where and Sum.
    /// </summary>
    internal static double SumWhere(IEnumerable<NetworkElement> connectors, Func<NetworkElement, bool> includeFilter, Func<NetworkElement, double?> valueSelector) {
        FilteredSumState state = new FilteredSumState();
        state.Predicate = includeFilter;
        state.ValueSelector = valueSelector;
        if (connectors == null || state.Predicate == null || state.ValueSelector == null)
            return 0d;
        return connectors.Where(state.Matches).Sum(new Func<NetworkElement, double>(state.ValueOf));
    }

    /// <summary>
    /// Keeps only records passing GroupRecordFilter, sums the two group values, and prints both
    /// with their difference. For example, sums of 80 and 65 show a difference of 15. Null input
    /// prints zeros.
    /// </summary>
    private static void AppendGroupBalance(StringBuilder sb, string label, IEnumerable<NetworkElement> connectors) {
        List<NetworkElement> records = connectors != null ? connectors.Where(GroupRecordFilter).ToList() : new List<NetworkElement>();
        double primary = SumWhere(records, GroupPrimaryFilter, GroupPrimaryValue);
        double secondary = SumWhere(records, GroupSecondaryFilter, GroupSecondaryValue);
        sb.AppendLine(RuntimeGuard.Lookup(1924655420) + label + RuntimeGuard.Lookup(1924655400) + Format(primary) + RuntimeGuard.Lookup(1924655387) + Format(secondary) + RuntimeGuard.Lookup(1924655473) + Format(primary - secondary));
    }

    /// <summary>
    /// Lists the corridor's path connections accepted by CorridorState.IncludesConnection, ordered
    /// by PathConnectionOrderKey. A null corridor or null connection list gives a count of zero and
    /// no rows.
    /// </summary>
    private static void AppendCorridorSummary(
        StringBuilder sb,
        FreewayCorridorDefinition corridor,
        IList<NetworkElement> connectors,
        VISSIMNetwork network) {
        CorridorState state = new CorridorState();
        state.Corridor = corridor;
        List<FreewayPathConnectionDefinition> connections = state.Corridor?.PathConnections?.Where(state.IncludesConnection).ToList() ?? new List<FreewayPathConnectionDefinition>();
        sb.AppendLine(RuntimeGuard.Lookup(1924655469) + connections.Count.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine(RuntimeGuard.Lookup(1924655805));
        foreach (FreewayPathConnectionDefinition connection in connections.OrderBy(PathConnectionOrderKey)) {
            FreewayPathDefinition fromPath = state.Corridor.GetPathById(connection.FromPathId);
            FreewayPathDefinition toPath = state.Corridor.GetPathById(connection.ToPathId);
            // The kind depends only on whether each end path is express lanes, as mapped by
            // DemandFlowHelper.ToFlowDirection. If either path id has no path, the kind is None
            // and the third label is used.
            ConnectionKind kind = fromPath != null && toPath != null
                ? DemandFlowHelper.ToFlowDirection(fromPath.PathType == FreewayPathType.ExpressLanes, toPath.PathType == FreewayPathType.ExpressLanes)
                : ConnectionKind.None;
            bool isEntry = kind == ConnectionKind.Entry;
            bool isExit = kind == ConnectionKind.Exit;
            string kindText = isEntry ? RuntimeGuard.Lookup(1924655662) : isExit ? RuntimeGuard.Lookup(1924655678) : RuntimeGuard.Lookup(1924655809);
            List<long> parsedIds;
            // Link ids are parsed from the connector sequence text and filtered against the
            // network. Text that fails to parse yields no ids, which leaves linkId at 0 and prints
            // the fallback label.
            List<long> linkIds = IdParser.TryParseIdList(connection.LinkConnectorSequence, out parsedIds) ? CorridorZoneBuilder.FilterConnectorLinks(network, parsedIds) : new List<long>();
            long linkId = 0L;
            // An exit reports the first link of the sequence and every other kind reports the
            // last. For ids 11, 12, 13, an exit shows 11 and an entry shows 13.
            if (linkIds.Count > 0)
                linkId = isExit ? linkIds.First() : linkIds.Last();
            int destinationIndex = -1;
            int originIndex = -1;
            // Scans the caller's full connector list for internal transfers whose direction equals
            // this connection id. When several match, the last index wins, and one connector can
            // fill both the destination and the origin slot. An unfilled slot stays -1 and prints
            // the fallback label.
            for (int index = 0; index < connectors.Count; index++) {
                NetworkElement connector = connectors[index];
                if (connector == null || !connector.IsInternalTransfer() || connector.GetDirection() != connection.Id)
                    continue;
                if (connector.AcceptsDestination())
                    destinationIndex = index;
                if (connector.AcceptsOrigin())
                    originIndex = index;
            }
            // An unnamed or blank-named connection is shown as a label followed by its id.
            string name = string.IsNullOrWhiteSpace(connection.Name)
                ? RuntimeGuard.Lookup(1924655646) + connection.Id.ToString(CultureInfo.InvariantCulture)
                : connection.Name;
            sb.AppendLine(
                RuntimeGuard.Lookup(1924552451) + name +
                RuntimeGuard.Lookup(1924639647) + kindText +
                RuntimeGuard.Lookup(1924639647) + (fromPath != null ? fromPath.Name : string.Empty) +
                RuntimeGuard.Lookup(1924639647) + (toPath != null ? toPath.Name : string.Empty) +
                RuntimeGuard.Lookup(1924639647) + (linkId > 0L ? linkId.ToString(CultureInfo.InvariantCulture) : RuntimeGuard.Lookup(1924655624)) +
                RuntimeGuard.Lookup(1924639647) + (destinationIndex >= 0 ? Format(destinationIndex) : RuntimeGuard.Lookup(1924655717)) +
                RuntimeGuard.Lookup(1924639647) + (originIndex >= 0 ? Format(originIndex) : RuntimeGuard.Lookup(1924655717)) +
                RuntimeGuard.Lookup(1924639647) + (connection.LinkConnectorSequence ?? string.Empty).Replace('\t', ' '));
        }
    }

    /// <summary>
    /// Writes one block for a merge/diverge state. The block holds a header chosen by the primary
    /// flag, index and zone, connector type and kind, control ticks and timestamp, target and path
    /// count, node count, profile and speed, and then one row per node index. A state with no
    /// source, or a source with no connector, is skipped silently.
    /// </summary>
    private static void AppendMergeLine(StringBuilder sb, RouteCalculationState merge, IList<NetworkElement> connectors, CalibrationResult extraction, int?[] executedGpLinkIndexByLinkIndex) {
        MovementCandidate source = merge?.GetSource();
        if (sb == null || source == null || source.GetConnector() == null)
            return;
        bool isPrimary = merge.IsPrimary();
        int index = merge.GetIndex();
        SegmentProfile control = merge.GetControl();
        long timeStamp = merge.GetTimeStamp();
        List<int> nodeIds = merge.GetNodeIds();
        Dictionary<int, double> altCosts = merge.GetAltCosts();
        // Primary and Secondary each map to their own label, and every other DataSeries value maps
        // to a shared third label.
        string profileText = merge.GetProfile() == DataSeries.Primary
            ? RuntimeGuard.Lookup(1924656062)
            : merge.GetProfile() == DataSeries.Secondary ? RuntimeGuard.Lookup(1924655687) : RuntimeGuard.Lookup(1924655701);
        double speed = merge.GetSpeed();
        sb.AppendLine();
        sb.AppendLine(isPrimary ? RuntimeGuard.Lookup(1924656114) : RuntimeGuard.Lookup(1924656024));
        sb.AppendLine(RuntimeGuard.Lookup(1924656087) + Format(index) + RuntimeGuard.Lookup(1924656079) + source.GetConnector().ZoneId.ToString(CultureInfo.InvariantCulture));
        sb.AppendLine(RuntimeGuard.Lookup(1924655929) + source.GetConnector().Type.ToString() + RuntimeGuard.Lookup(1924655888) + source.GetConnector().Kind.ToString());
        // Without a control segment the id prints the fallback label and both ticks print blank. A
        // timestamp of zero or less also prints blank.
        sb.AppendLine(
            RuntimeGuard.Lookup(1924655873) + (control == null ? RuntimeGuard.Lookup(1924655717) : control.ID.ToString(CultureInfo.InvariantCulture)) +
            RuntimeGuard.Lookup(1924655998) + (control == null ? string.Empty : control.StartTick().ToString(CultureInfo.InvariantCulture)) +
            RuntimeGuard.Lookup(1924655978) + (control == null ? string.Empty : control.EndTick().ToString(CultureInfo.InvariantCulture)) +
            RuntimeGuard.Lookup(1924655940) + (timeStamp > 0L ? timeStamp.ToString(CultureInfo.InvariantCulture) : string.Empty));
        // A target of zero or less prints the fallback label instead of a number.
        sb.AppendLine(
            RuntimeGuard.Lookup(1924656304) + (source.Target > 0d ? Format(source.Target) : RuntimeGuard.Lookup(1924656277)) +
            RuntimeGuard.Lookup(1924656259) + source.GetPathCount().ToString(CultureInfo.InvariantCulture));
        sb.AppendLine(
            RuntimeGuard.Lookup(1924656378) + nodeIds.Count.ToString(CultureInfo.InvariantCulture) +
            RuntimeGuard.Lookup(1924656348) + profileText +
            RuntimeGuard.Lookup(1924656182) + Format(speed));
        sb.AppendLine(RuntimeGuard.Lookup(1924656172));
        // Each node index serves both as a position in the connectors list and as the key for
        // costs, alternative costs and delays. A missing alternative cost or delay leaves the out
        // value at 0, so it prints as a formatted zero, not blank.
        foreach (int nodeIndex in nodeIds) {
            NetworkElement connector = connectors[nodeIndex];
            double cost = merge.GetCosts()[nodeIndex];
            // The primary flag chooses the direction of the pair flow sum: outgoing from this
            // node's link when true, incoming otherwise.
            double pairFlow = SumPairFlows(extraction, executedGpLinkIndexByLinkIndex, nodeIndex, isPrimary);
            double altCost;
            altCosts.TryGetValue(nodeIndex, out altCost);
            double delay;
            merge.GetDelays().TryGetValue(nodeIndex, out delay);
            sb.AppendLine(
                RuntimeGuard.Lookup(1924552451) + Format(nodeIndex) +
                RuntimeGuard.Lookup(1924639647) + connector.ZoneId.ToString(CultureInfo.InvariantCulture) +
                RuntimeGuard.Lookup(1924639647) + CorridorZoneBuilder.GetConnectorLinkId(connector).ToString(CultureInfo.InvariantCulture) +
                RuntimeGuard.Lookup(1924639647) + Format(connector.GetSpeed()) +
                RuntimeGuard.Lookup(1924639647) + Format(cost) +
                RuntimeGuard.Lookup(1924639647) + Format(pairFlow) +
                RuntimeGuard.Lookup(1924639647) + Format(altCost) +
                RuntimeGuard.Lookup(1924639647) + Format(delay) +
                RuntimeGuard.Lookup(1924639647) + Format(connector.MaxSpeed));
        }
    }

    /// <summary>
    /// Maps the connector index to its link index. It then sums pair flows from that link to every
    /// mapped link when outbound, or from every mapped link to it otherwise. With map [2, null, 5],
    /// index 0 and outbound, the sum is GetPairFlow(2,2) + GetPairFlow(2,5), and the unmapped slot
    /// is skipped. A missing calibration or map, an out-of-range index, or an unmapped index gives
    /// 0.
    /// </summary>
    private static double SumPairFlows(CalibrationResult calibration, int?[] gpLinkIndexes, int index, bool outbound) {
        if (calibration == null || gpLinkIndexes == null || index < 0 || index >= gpLinkIndexes.Length || !gpLinkIndexes[index].HasValue)
            return 0d;
        int fromIndex = gpLinkIndexes[index].Value;
        double sum = 0d;
        for (int i = 0; i < gpLinkIndexes.Length; i++) {
            if (!gpLinkIndexes[i].HasValue)
                continue;
            int otherIndex = gpLinkIndexes[i].Value;
            sum += outbound ? calibration.GetPairFlow(fromIndex, otherIndex) : calibration.GetPairFlow(otherIndex, fromIndex);
        }
        return sum;
    }

    /// <summary>
    /// Counts routes, writes a headline block and the six table sections, then writes one row per
    /// element ordered by ZoneOrderKey. The result is trimmed at the end, so the last row has no
    /// trailing line break.
    /// </summary>
    internal static string BuildFullReport(
        List<NetworkElement> elements,
        CorridorRouter router,
        Func<bool> requireMaxSpeed,
        Dictionary<int, string> zoneNotes,
        HashSet<long> nodeIds,
        VISSIMNetwork network,
        IEnumerable<FreewayCorridorDefinition> corridors,
        List<ExportEntry> entries,
        List<SearchCriteria> criteria,
        List<ResultBuffer> buffers,
        IEnumerable<ArterialObservedFlowDefinition> observedFlows,
        IEnumerable<ArterialTurnMovementRow> turnMovements) {
        StringBuilder sb = new StringBuilder();
        // Origins are the elements passing CorridorConnectionFilter and destinations those passing
        // DestinationRecordFilter. Both come from the same element list, so one element can be in
        // both.
        List<NetworkElement> origins = elements.Where(CorridorConnectionFilter).ToList();
        List<NetworkElement> destinations = elements.Where(DestinationRecordFilter).ToList();
        // The per-zone route tallies are built with ToDictionary, which throws if two records give
        // the same key.
        Dictionary<int, int> originRoutes = origins.ToDictionary(ZoneKeyOfRecord, ZoneValueOfRecord);
        Dictionary<int, int> destinationRoutes = destinations.ToDictionary(ZoneKeyOfTarget, ZoneValueOfTarget);
        int routedPairs = 0;
        int failures = 0;
        // Every origin is routed to every destination for the general purpose class, and a result
        // whose first item is empty counts as no route. Without a router no routing happens, and
        // no route issues are raised later.
        if (router != null) {
            foreach (NetworkElement origin in origins) {
                foreach (NetworkElement destination in destinations) {
                    try {
                        if (router.RouteBetweenZones(origin, destination, CorridorDemandClass.GeneralPurpose).Item1.Count == 0)
                            continue;
                        routedPairs++;
                        originRoutes[origin.ZoneId]++;
                        destinationRoutes[destination.ZoneId]++;
                    } catch (Exception ex) {
                        failures++;
                        if (failures == 1)
                            AppUtilities.Log.Warn(ex, RuntimeGuard.Lookup(1924656569));
                    }
                }
            }
        }
        sb.AppendLine(RuntimeGuard.Lookup(1924656520));
        sb.AppendLine(RuntimeGuard.Lookup(1924656610) + elements.Count.ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656592) + origins.Count.ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656576) + destinations.Count.ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656447) + (router == null ? RuntimeGuard.Lookup(1924656390) : RuntimeGuard.Lookup(1924656406)));
        sb.AppendLine(RuntimeGuard.Lookup(1924656496) + routedPairs.ToString());
        // The failure count line appears only when at least one pair failed.
        if (failures > 0)
            sb.AppendLine(RuntimeGuard.Lookup(1924656453) + failures.ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656830) + elements.Count(CountOfFilterA).ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656795) + elements.Count(CountOfFilterB).ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924656890) + nodeIds.Count.ToString());
        sb.AppendLine();
        AppendExportEntries(sb, entries);
        AppendNodes(sb, nodeIds, network);
        AppendCorridorCriteria(sb, corridors, criteria);
        AppendResultBuffers(sb, buffers);
        AppendObservedFlows(sb, observedFlows);
        AppendTurnMovements(sb, turnMovements);
        sb.AppendLine(RuntimeGuard.Lookup(1924656834));
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924656703));
        foreach (NetworkElement element in elements.OrderBy(ZoneOrderKey)) {
            List<string> issues = new List<string>();
            int routeCount = 0;
            if (!element.GetSpeed().HasValue)
                issues.Add(RuntimeGuard.Lookup(1924657151));
            // An element accepting origins takes its count from the origin tally, and this is
            // checked before the destination tally. An element accepting both therefore reports
            // only its origin routes. An element accepting neither keeps a count of 0 and gets no
            // route issue.
            if (element.AcceptsOrigin()) {
                originRoutes.TryGetValue(element.ZoneId, out routeCount);
                if (router != null && routeCount == 0)
                    issues.Add(RuntimeGuard.Lookup(1924657104));
            } else if (element.AcceptsDestination()) {
                destinationRoutes.TryGetValue(element.ZoneId, out routeCount);
                if (router != null && routeCount == 0)
                    issues.Add(RuntimeGuard.Lookup(1924656945));
            }
            // Elements with a start node need both a lane count and a start index. The max speed
            // check runs only when requireMaxSpeed returns true, and that delegate is called once
            // for each element with a start node.
            if (element.GetStartNodeId().HasValue && (!element.GetLaneCount().HasValue || !element.GetStartIndex().HasValue))
                issues.Add(RuntimeGuard.Lookup(1924656939));
            if (element.GetStartNodeId().HasValue && requireMaxSpeed() && !element.MaxSpeed.HasValue)
                issues.Add(RuntimeGuard.Lookup(1924657014));
            string note;
            // A non-blank note for the element's zone is added to the issues after a prefix.
            if (zoneNotes != null && zoneNotes.TryGetValue(element.ZoneId, out note) && !string.IsNullOrWhiteSpace(note))
                issues.Add(RuntimeGuard.Lookup(1924656990) + note);
            sb.Append(element.ZoneId).Append('\t')
                .Append(element.Type).Append('\t')
                .Append(element.NodeId).Append('\t')
                .Append(element.LinkId).Append('\t')
                .Append(element.GetLinkNumber()).Append('\t')
                .Append(Format(element.GetSpeed())).Append('\t')
                .Append(Format(element.MaxSpeed)).Append('\t')
                .Append(Format(element.MinSpeed)).Append('\t')
                .Append(Format(element.GetVolume())).Append('\t')
                .Append(element.GetLaneCount()).Append('\t')
                .Append(element.GetStartIndex()).Append('\t')
                .Append(element.GetStartNodeId()).Append('\t')
                .Append(routeCount).Append('\t')
                .Append(Format(element.Description)).Append('\t')
                .Append(string.Join(RuntimeGuard.Lookup(1924560001), issues)).Append('\t')
                .Append(Format(element.GetComment())).Append('\t')
                .Append(Format(element.GetZoneName())).Append('\t')
                .AppendLine(Format(element.Alias));
        }
        // TrimEnd drops the trailing blank line and line breaks left by the last row or section.
        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Prints a header, then one row per entry with its sequence shown one-based. Link ids and lane
    /// indices are each joined with a separator from RuntimeGuard.Lookup. An empty list gets a
    /// placeholder line under the header.
    /// </summary>
    private static void AppendExportEntries(StringBuilder sb, List<ExportEntry> entries) {
        sb.AppendLine(RuntimeGuard.Lookup(1924656971));
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924657323));
        if (entries.Count == 0)
            sb.AppendLine(RuntimeGuard.Lookup(1924657357));
        foreach (ExportEntry entry in entries) {
            sb.Append(entry.sequence + 1).Append('\t')
                .Append(entry.rank).Append('\t')
                .Append(Format(entry.label)).Append('\t')
                .Append(entry.priority).Append('\t')
                .Append(entry.startTime).Append('\t')
                .Append(entry.endTime).Append('\t')
                .Append(string.Join<long>(RuntimeGuard.Lookup(1924542309), entry.linkIds)).Append('\t')
                .AppendLine(string.Join<int>(RuntimeGuard.Lookup(1924542309), entry.laneIndices));
        }
        sb.AppendLine();
    }

    /// <summary>
    /// A null sequence is treated as empty. Only flows passing ObservedEnabledFilter are listed,
    /// ordered by ObservedOrderKey, and an empty result gets a placeholder line.
    /// </summary>
    private static void AppendObservedFlows(StringBuilder sb, IEnumerable<ArterialObservedFlowDefinition> observedFlows) {
        sb.AppendLine(RuntimeGuard.Lookup(1924657157));
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924657275));
        List<ArterialObservedFlowDefinition> flows = (observedFlows ?? new ObservableCollection<ArterialObservedFlowDefinition>())
            .Where(ObservedEnabledFilter)
            .OrderBy(ObservedOrderKey)
            .ToList();
        if (flows.Count == 0) {
            sb.AppendLine(RuntimeGuard.Lookup(1924657593));
        } else {
            foreach (ArterialObservedFlowDefinition flow in flows) {
                // When TargetSource equals the looked-up value, a marker is appended directly
                // after the target, inside the same column.
                sb.Append(flow.IsEnabled).Append('\t')
                    .Append(Format(ArterialObservedFlowDefinition.GetDisplayName(flow))).Append('\t')
                    .Append(flow.ElementType).Append('\t')
                    .Append(flow.ElementId).Append('\t')
                    .Append(Format(flow.CollectedTarget))
                    .Append(flow.TargetSource == RuntimeGuard.Lookup(1924555982) ? RuntimeGuard.Lookup(1924657654) : string.Empty).Append('\t')
                    .Append(Format(flow.MatchedODPairs)).Append('\t')
                    .AppendLine(Format(flow.Status));
            }
        }
        sb.AppendLine();
    }

    /// <summary>
    /// A null sequence is treated as empty. Rows keep the caller's order, and an empty list gets a
    /// placeholder line.
    /// </summary>
    private static void AppendTurnMovements(StringBuilder sb, IEnumerable<ArterialTurnMovementRow> turnMovements) {
        sb.AppendLine(RuntimeGuard.Lookup(1924641803));
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924657639));
        List<ArterialTurnMovementRow> rows = (turnMovements ?? Enumerable.Empty<ArterialTurnMovementRow>()).ToList();
        if (rows.Count == 0)
            sb.AppendLine(RuntimeGuard.Lookup(1924657447));
        foreach (ArterialTurnMovementRow row in rows) {
            sb.Append(row.NodeId).Append('\t')
                .Append(row.Code).Append('\t')
                .Append(row.FoundCode).Append('\t')
                .Append(row.Count).Append('\t')
                .Append(row.FromRoad).Append('\t')
                .Append(row.Through).Append('\t')
                .Append(row.ToRoad).Append('\t')
                .Append(row.Pairs).Append('\t')
                .AppendLine(Format(row.Status));
        }
        sb.AppendLine();
    }

    /// <summary>
    /// Node ids are ordered by NodeIdOrderKey. The name comes from the network's node table and is
    /// blank when there is no network or the id is not in the table.
    /// </summary>
    private static void AppendNodes(StringBuilder sb, HashSet<long> nodeIds, VISSIMNetwork network) {
        sb.AppendLine(RuntimeGuard.Lookup(1924657477));
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924657826));
        if (nodeIds.Count == 0) {
            sb.AppendLine(RuntimeGuard.Lookup(1924657795));
        } else {
            foreach (long nodeId in nodeIds.OrderBy(NodeIdOrderKey)) {
                Intersection node;
                string name = network != null && network.Nodes.TryGetValue(nodeId, out node) ? node.Name : null;
                sb.Append(nodeId).Append('\t').Append(Format(name)).Append('\t').AppendLine(RuntimeGuard.Lookup(1924657883));
            }
        }
        sb.AppendLine();
    }

    /// <summary>
    /// Writes totals for the corridors passing EnabledCorridorFilter and for all criteria, then one
    /// summary line per corridor with its matched criteria counts. Last comes every criterion,
    /// ordered by two keys.
    /// </summary>
    private static void AppendCorridorCriteria(StringBuilder sb, IEnumerable<FreewayCorridorDefinition> corridors, List<SearchCriteria> criteria) {
        sb.AppendLine(RuntimeGuard.Lookup(1924657790));
        List<FreewayCorridorDefinition> orderedCorridors = corridors.Where(EnabledCorridorFilter).OrderBy(CorridorOrderKey).ToList();
        sb.AppendLine(RuntimeGuard.Lookup(1924657752) + orderedCorridors.Count.ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924658087) + criteria.Count.ToString());
        sb.AppendLine(
            RuntimeGuard.Lookup(1924658055) + criteria.Count(CorridorCountFilterA).ToString() +
            RuntimeGuard.Lookup(1924658175) + criteria.Count(CorridorCountFilterB).ToString() +
            RuntimeGuard.Lookup(1924658153) + criteria.Count(CorridorCountFilterC).ToString() +
            RuntimeGuard.Lookup(1924536465));
        foreach (FreewayCorridorDefinition corridor in orderedCorridors) {
            // A fresh CorridorFilterState is created for each corridor, so each Matches predicate
            // filters against that corridor alone.
            CorridorFilterState state = new CorridorFilterState();
            state.Corridor = corridor;
            List<SearchCriteria> corridorCriteria = criteria.Where(state.Matches).ToList();
            sb.Append(RuntimeGuard.Lookup(1924554371)).Append(state.Corridor.Id)
                .Append(RuntimeGuard.Lookup(1924536494)).Append(Format(state.Corridor.Name))
                .Append(RuntimeGuard.Lookup(1924658136)).Append(corridorCriteria.Count)
                .Append(RuntimeGuard.Lookup(1924657972)).Append(corridorCriteria.Count(CorridorCountFilterD))
                .Append(RuntimeGuard.Lookup(1924657952)).Append(corridorCriteria.Count(CorridorCountFilterE))
                .Append(RuntimeGuard.Lookup(1924657938))
                .AppendLine(corridorCriteria.Count(CorridorCountFilterF).ToString(CultureInfo.InvariantCulture));
        }
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924657933));
        if (criteria.Count == 0)
            sb.AppendLine(RuntimeGuard.Lookup(1924658312));
        foreach (SearchCriteria item in criteria.OrderBy(CorridorPrimaryOrderKey).ThenBy(CorridorSecondaryOrderKey)) {
            sb.Append(item.Limit).Append('\t')
                .Append(Format(item.Keyword)).Append('\t')
                .Append(item.Offset).Append('\t')
                .Append(item.Mode).Append('\t')
                .Append(item.MinSize).Append('\t')
                .Append(Format(item.MaxSize)).Append('\t')
                .Append(Format(item.MinDate)).Append('\t')
                .Append(Format(item.MaxDate)).Append('\t')
                .Append(Format(item.IsArchived)).Append('\t')
                .Append(Format(item.IsStarred)).Append('\t')
                .AppendLine(Format(item.Owner));
        }
        sb.AppendLine();
    }

    /// <summary>
    /// Prints two buffer counts, then each buffer ordered by two keys. Each buffer's time series by
    /// link is ordered by PhaseOrderKey and rendered through PhaseTextSelector. An empty list gets
    /// a placeholder line.
    /// </summary>
    private static void AppendResultBuffers(StringBuilder sb, List<ResultBuffer> buffers) {
        sb.AppendLine(RuntimeGuard.Lookup(1924658381));
        sb.AppendLine(RuntimeGuard.Lookup(1924658219) + buffers.Count(SignalFilterA).ToString());
        sb.AppendLine(RuntimeGuard.Lookup(1924658278) + buffers.Count(SignalFilterB).ToString());
        sb.AppendLine(new string('-', 160));
        sb.AppendLine(RuntimeGuard.Lookup(1924658245));
        if (buffers.Count == 0)
            sb.AppendLine(RuntimeGuard.Lookup(1924658624));
        foreach (ResultBuffer buffer in buffers.OrderBy(SignalPrimaryOrderKey).ThenBy(SignalSecondaryOrderKey)) {
            sb.Append(buffer.Index).Append('\t')
                .Append(buffer.Count).Append('\t')
                .Append(buffer.Ticks).Append('\t')
                .Append(buffer.IsValid ? RuntimeGuard.Lookup(1924634318) : RuntimeGuard.Lookup(1924634175)).Append('\t')
                .Append(string.Join<int>(RuntimeGuard.Lookup(1924542309), buffer.LinkIds)).Append('\t')
                .Append(string.Join<int>(RuntimeGuard.Lookup(1924542309), buffer.LaneIds)).Append('\t')
                .Append(string.Join(RuntimeGuard.Lookup(1924635478), buffer.TimeSeriesByLink.OrderBy(PhaseOrderKey).Select(PhaseTextSelector))).Append('\t')
                .Append(string.Join<int>(RuntimeGuard.Lookup(1924542309), buffer.SignalIds)).Append('\t')
                .AppendLine(Format(buffer.Label));
        }
        sb.AppendLine();
    }

    /// <summary>
    /// Prints an index one-based and a negative index as blank, so 0 gives "1" and -1 gives an
    /// empty cell.
    /// </summary>
    private static string Format(int index) {
        return index < 0 ? string.Empty : (index + 1).ToString(CultureInfo.InvariantCulture);
    }

    private static string Format(double? value) {
        return value.HasValue ? Format(value.Value) : string.Empty;
    }

    /// <summary>
    /// Uses the format string from RuntimeGuard.Lookup with the invariant culture, so the decimal
    /// separator does not follow the machine locale.
    /// </summary>
    private static string Format(double value) {
        return value.ToString(RuntimeGuard.Lookup(1924557093), CultureInfo.InvariantCulture);
    }

    private static string Format(long? value) {
        return value.HasValue ? value.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
    }

    /// <summary>
    /// A value prints as True or False, as bool.ToString gives, and null prints blank.
    /// </summary>
    private static string Format(bool? value) {
        return value.HasValue ? value.Value.ToString() : string.Empty;
    }

    /// <summary>
    /// Blank or whitespace-only text becomes empty. Otherwise tabs, carriage returns and line feeds
    /// become spaces and the ends are trimmed, so " a\tb\n" becomes "a b" and cannot split a
    /// tab-separated row.
    /// </summary>
    private static string Format(string value) {
        return string.IsNullOrWhiteSpace(value) ? string.Empty : value.Replace('\t', ' ').Replace('\r', ' ').Replace('\n', ' ').Trim();
    }

    private sealed partial class FilteredSumState {
        /// <summary>
        /// Filter and selector used by SumWhere. Both are set before the instance's methods are
        /// passed to LINQ, and a null in either makes the sum zero.
        /// </summary>
        public Func<NetworkElement, bool> Predicate;
        public Func<NetworkElement, double?> ValueSelector;
    }

    private sealed partial class CorridorState {
        /// <summary>
        /// Corridor whose path connections IncludesConnection checks. It is set before the filter
        /// runs.
        /// </summary>
        public FreewayCorridorDefinition Corridor;
    }

    private sealed partial class CorridorFilterState {
        /// <summary>
        /// Corridor that the Matches predicate compares criteria against, with one instance per
        /// corridor.
        /// </summary>
        public FreewayCorridorDefinition Corridor;
    }
}
