/*
 * Computes per-flow status text for the selected corridor's arterial observed flows, builds
 * demand-calibration rows from stored ODME matrix results, and assembles a tab-separated
 * diagnostics report. UpdateArterialStatuses resets every flow, marks duplicates and volume
 * failures, then matches the remaining flows against general-purpose O-D paths; AppendCounts then
 * refreshes the summary texts from the flow state it left. AppendCalibration and HasValidResults
 * run the same checks on stored results for each demand class (converged, current, expandable to a
 * matrix), and both skip HOT when CanUseHotDemand is false. BuildReport counts connected zone
 * pairs through routeFinder and calls the section writers in a fixed order; AppendArterialFlows
 * recomputes statuses before printing them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;

using VHelper;

namespace CorridorEditor
{
    public partial class CorridorDemandWindow : Window
    {
        /// <summary>
        /// Recomputes Status, CollectedTarget and MatchedODPairs on each arterial observed flow of
        /// the selected corridor. Every exit path ends in AppendCounts, so the count texts always
        /// reflect the state just written.
        /// </summary>
        void UpdateArterialStatuses()
        {
            var arterialObservedFlows = SelectedCorridor?.ArterialObservedFlows;
            if (arterialObservedFlows == null)
            {
                AppendCounts();
                return;
            }

            // The reset pass runs for every corridor type, so targets and matches left by a
            // previous run are cleared before the arterial-only checks. Null entries are skipped.
            foreach (var flow in arterialObservedFlows)
            {
                if (flow == null)
                {
                    continue;
                }

                flow.CollectedTarget = null;
                flow.MatchedODPairs = string.Empty;
                flow.Status = flow.IsEnabled ? "OK" : "Disabled";
            }

            // Non-arterial corridors keep only the reset state: enabled flows read "OK" and
            // disabled ones read "Disabled".
            if (SelectedCorridor?.CorridorType != CorridorType.Arterial)
            {
                AppendCounts();
                return;
            }

            var enabledFlows = arterialObservedFlows
                .Where(flow => flow?.IsEnabled == true)
                .ToList();

            // All flows that share the same DescribeFlow text (ordinal comparison) are marked
            // "Duplicate", not only the later ones. For example, three flows describing the same
            // link all become Duplicate.
            foreach (var duplicatedLinkGroup in enabledFlows.GroupBy(flow => DescribeFlow(flow), StringComparer.Ordinal))
            {
                if (duplicatedLinkGroup.Count() <= 1)
                {
                    continue;
                }

                foreach (var duplicatedFlow in duplicatedLinkGroup)
                {
                    duplicatedFlow.Status = "Duplicate";
                }
            }

            // Duplicate flows still receive a CollectedTarget here when the volume lookup
            // succeeds. When the lookup fails, the fallback status overwrites "Duplicate".
            foreach (var flow in enabledFlows)
            {
                // On success the target is stored and the status set above is kept. On failure the
                // status returned by TryGetFlowVolume is written instead.
                if (TryGetFlowVolume(flow, out var collectedTarget, out var fallbackStatus))
                {
                    flow.CollectedTarget = collectedTarget;
                    continue;
                }

                flow.Status = fallbackStatus;
            }

            // Without a route finder or any O-D zones, flows keep their OK, Duplicate or volume
            // statuses and no O-D matching is attempted.
            if (routeFinder == null || CorridorODZones == null || CorridorODZones.Count == 0)
            {
                AppendCounts();
                return;
            }

            try
            {
                // zoneKeys and odPairPaths are built once from the general-purpose zones and
                // reused for every flow in the loop below.
                var zoneDemands = GetZonesForDemandClass(CorridorDemandClass.GeneralPurpose, true);
                var zoneKeys = new CorridorNetwork(zoneDemands.Select(zoneDemand => ZoneKeyOf(zoneDemand)).ToList());
                var odPairPaths = new List<List<long>>();
                CollectPaths(zoneDemands, false, null, zoneKeys, odPairPaths);

                foreach (var flow in enabledFlows)
                {
                    // Only flows that have a collected target and are not Duplicate are matched;
                    // all others keep their earlier status.
                    if (flow.CollectedTarget == null
                        || string.Equals(flow.Status, "Duplicate", StringComparison.Ordinal))
                    {
                        continue;
                    }

                    var odCandidate = new OdPair
                    {
                        LinkPath = DescribeFlow(flow),
                        ElementId = flow.ElementId,
                        TargetVolume = flow.CollectedTarget.Value,
                        SourceFlow = flow
                    };

                    // MarkPathUsage takes a collection, so the candidate is wrapped on its own.
                    // Its MatchedPairs is then read to build the count shown in the status.
                    MarkPathUsage(new[] { odCandidate }, odPairPaths);
                    flow.MatchedODPairs = DescribePairPaths(odCandidate, zoneKeys, zoneDemands);
                    // The status becomes "No O-D zone" when no pair matched. Otherwise it is "OK
                    // (" followed by the count and a looked-up suffix, chosen by whether the count
                    // is exactly one.
                    flow.Status = odCandidate.MatchedPairs.Count == 0
                        ? "No O-D zone"
                        : "OK (" + odCandidate.MatchedPairs.Count.ToString()
                            + (odCandidate.MatchedPairs.Count == 1 ? StringTable.Lookup(114344263) : StringTable.Lookup(114344209));
                }
            }
            catch (Exception ex)
            {
                // Any exception during matching overwrites the status of every flow with a
                // collected target. This includes flows already processed and Duplicate flows.
                foreach (var flow in enabledFlows.Where(flow => flow.CollectedTarget != null))
                {
                    flow.Status = "OD error: " + ex.Message;
                }
            }

            AppendCounts();
        }

        /// <summary>
        /// Writes summary counts into IntersectionCountText and IntersectionHeaderText, skipping
        /// whichever is null. It only reads flow state and never recomputes it.
        /// </summary>
        void AppendCounts()
        {
            if (IntersectionCountText == null && IntersectionHeaderText == null)
            {
                return;
            }

            var enabledFlows = (SelectedCorridor?.ArterialObservedFlows ?? new ObservableCollection<ArterialObservedFlowDefinition>())
                .Where(flow => flow?.IsEnabled == true)
                .ToList();
            var collectedCount = enabledFlows.Count(flow => flow.CollectedTarget != null);
            // A flow counts as unmatched when it has a collected target and MatchedODPairs is
            // exactly the empty string written by the reset in UpdateArterialStatuses.
            var unmatchedCount = enabledFlows.Count(flow => flow.CollectedTarget != null && flow.MatchedODPairs == string.Empty);

            if (IntersectionCountText != null)
            {
                // Example: 5 enabled flows, 2 with targets and 1 of them unmatched produce "5",
                // lookup, "1", lookup, "2", lookup, concatenated in that order.
                IntersectionCountText.Text = enabledFlows.Count.ToString()
                    + StringTable.Lookup(114344699) + unmatchedCount.ToString()
                    + StringTable.Lookup(114344663) + collectedCount.ToString()
                    + StringTable.Lookup(114344668);
            }

            if (IntersectionHeaderText != null)
            {
                IntersectionHeaderText.Text = enabledFlows.Count.ToString() + " flows";
            }
        }

        /// <summary>
        /// Builds flowRows for the count review from converged ODME matrices. For each demand class
        /// it routes every positive O-D cell along its shortest path. It then adds that cell's
        /// demand to each corridor O-D pair whose link sequence matches the path.
        /// </summary>
        void AppendCalibration()
        {
            try
            {
                if (!HasOdmeResults(false))
                {
                    throw new InvalidOperationException("Run ODME first.");
                }

                var corridorOdPairs = BuildArterialPairs();
                var flowsByClass = new Dictionary<CorridorDemandClass, double[]>();

                // General purpose is processed before HOT. When HOT demand cannot be used, its
                // contributions are an all-zero array of the same length, so ElementDifference can
                // index both classes by row.
                foreach (var demandClass in new[] { CorridorDemandClass.GeneralPurpose, CorridorDemandClass.HOT })
                {
                    if (demandClass == CorridorDemandClass.HOT && !CanUseHotDemand())
                    {
                        flowsByClass[demandClass] = new double[corridorOdPairs.Count];
                        continue;
                    }

                    var solved = FindStoredMatrixResult(demandClass);
                    double[,] matrix = null;
                    // The short-circuit order keeps IsStoredResultCurrent and
                    // TryExpandValuesToMatrix from running on a null or unconverged result. matrix
                    // is assigned only when the last check runs.
                    var convergedSuccessfully = solved != null
                        && solved.Converged
                        && IsStoredResultCurrent(solved, true)
                        && TryExpandValuesToMatrix(solved, out matrix, out _);

                    if (!convergedSuccessfully)
                    {
                        throw new InvalidOperationException("ODME has not converged for this corridor.");
                    }

                    // The zone list follows the order of the solved record's zones, so index i
                    // lines up with row and column i of the matrix.
                    var zoneDemands = GetZonesForRecord(solved);
                    var contributions = new double[corridorOdPairs.Count];

                    for (var originIndex = 0; originIndex < zoneDemands.Count; originIndex++)
                    {
                        for (var destinationIndex = 0; destinationIndex < zoneDemands.Count; destinationIndex++)
                        {
                            // Zero or negative cells are skipped before routing, so no
                            // shortest-path call is made for pairs that carry no demand.
                            if (matrix[originIndex, destinationIndex] <= 0)
                            {
                                continue;
                            }

                            var actualPathLinks = routeFinder.GetOriginDestinationShortestPath(zoneDemands[originIndex], zoneDemands[destinationIndex], demandClass).Item1;
                            if (actualPathLinks.Count == 0)
                            {
                                throw new InvalidOperationException("Execute Demand Calibration failed: No valid shortest path found for O-D zone pair.");
                            }

                            // The origin's and destination's Span values are added at the ends
                            // when the route leaves them out, so MatchesLinkSequence compares full
                            // zone-to-zone sequences. For example, path [12, 13] with origin span
                            // 11 and destination span 14 becomes [11, 12, 13, 14].
                            if (actualPathLinks[0] != zoneDemands[originIndex].Span())
                                actualPathLinks.Insert(0, zoneDemands[originIndex].Span());
                            if (actualPathLinks.Last() != zoneDemands[destinationIndex].Span())
                                actualPathLinks.Add(zoneDemands[destinationIndex].Span());

                            // One O-D cell adds to every corridor pair that matches the same path,
                            // so its demand can be counted in several rows.
                            for (var corridorODIndex = 0; corridorODIndex < corridorOdPairs.Count; corridorODIndex++)
                            {
                                if (corridorOdPairs[corridorODIndex].MatchesLinkSequence(actualPathLinks))
                                {
                                    contributions[corridorODIndex] += matrix[originIndex, destinationIndex];
                                }
                            }
                        }
                    }

                    flowsByClass[demandClass] = contributions;
                }

                // rowIndex lets each ElementDifference read its own entry from every class's
                // contribution array.
                flowRows = corridorOdPairs
                    .Select((odPair, rowIndex) => new ElementDifference(odPair, flowsByClass, rowIndex))
                    .ToList();
                OpenCountReviewDialog(true);
                RefreshCountDisplay();
            }
            catch (Exception ex)
            {
                // Any failure, including the "Run ODME first." and convergence checks, is shown in
                // a message box and leaves flowRows as it was.
                MessageBox.Show(this, ex.Message, StringTable.Lookup(114344863));
            }
        }

        /// <summary>
        /// Repeats the checks of AppendCalibration without building anything. It returns true only
        /// when an arterial corridor is selected, ODME is not running, and each usable demand class
        /// has a converged, current result that expands into a matrix.
        /// </summary>
        bool HasValidResults()
        {
            if (!IsArterialCorridorSelected() || IsODMERunning || SelectedCorridor == null || VHelperFile == null)
            {
                return false;
            }

            try
            {
                foreach (var demandClass in new[] { CorridorDemandClass.GeneralPurpose, CorridorDemandClass.HOT })
                {
                    var isHotClass = demandClass == CorridorDemandClass.HOT;
                    if (isHotClass && !CanUseHotDemand())
                    {
                        continue;
                    }

                    var solved = FindStoredMatrixResult(demandClass);
                    if (solved == null
                        || !solved.Converged
                        || !IsStoredResultCurrent(solved, true)
                        || !TryExpandValuesToMatrix(solved, out _, out _))
                    {
                        return false;
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // An InvalidOperationException from the lookups counts as invalid results; other
                // exception types propagate to the caller.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the zones in the order stored on the solved record. Zones are matched by zone
        /// key when the record holds one key per zone id, otherwise by zone id formatted in
        /// invariant culture. Lookups ignore case.
        /// </summary>
        List<RouteNode> GetZonesForRecord(CorridorODMEResultRecord solved)
        {
            var zoneDemands = GetZonesForDemandClass(solved.DemandClass, true);
            var hasZoneKeys = solved.ZoneKeys != null && solved.ZoneKeys.Count == solved.ZoneIds.Count;
            var zoneByKey = zoneDemands.ToDictionary(
                zoneDemand => hasZoneKeys ? ZoneKeyOf(zoneDemand) : zoneDemand.ZoneId.ToString(CultureInfo.InvariantCulture),
                StringComparer.OrdinalIgnoreCase);
            var keys = hasZoneKeys ? solved.ZoneKeys : solved.ZoneIds;
            // A stored key missing from the current zones makes the dictionary indexer throw.
            // Duplicate keys among the current zones make ToDictionary throw.
            return keys.Select(key => zoneByKey[key]).ToList();
        }

        /// <summary>
        /// Builds the diagnostics text. It counts connected origin-destination zone pairs through
        /// shortest paths, writes summary lines, appends the section writers, then writes one
        /// tab-separated row per zone ordered by ZoneId.
        /// </summary>
        string BuildReport()
        {
            var sb = new StringBuilder();
            var zoneDemands = GetZonesForSelectedClass(false);
            var originZones = zoneDemands.Where(zoneDemand => zoneDemand.IsOrigin()).ToList();
            var destinationZones = zoneDemands.Where(zoneDemand => zoneDemand.IsDestination()).ToList();
            var originPathCounts = originZones.ToDictionary(zoneDemand => zoneDemand.ZoneId, zoneDemand => 0);
            var destinationPathCounts = destinationZones.ToDictionary(zoneDemand => zoneDemand.ZoneId, zoneDemand => 0);
            var connectedPairCount = 0;
            var failedPairCount = 0;
            // Every origin is tried against every destination. An empty path counts as neither
            // connected nor failed, and an exception counts as failed.
            if (routeFinder != null)
            {
                foreach (var origin in originZones)
                {
                    foreach (var destination in destinationZones)
                    {
                        try
                        {
                            if (routeFinder.GetOriginDestinationShortestPath(origin, destination, CorridorDemandClass.GeneralPurpose).Item1.Count == 0)
                            {
                                continue;
                            }

                            connectedPairCount++;
                            // The per-zone counters record how many connected pairs each origin
                            // and destination belongs to. The zone rows below use them for the
                            // fallback warnings.
                            originPathCounts[origin.ZoneId] = originPathCounts[origin.ZoneId] + 1;
                            destinationPathCounts[destination.ZoneId] = destinationPathCounts[destination.ZoneId] + 1;
                        }
                        catch
                        {
                            failedPairCount++;
                        }
                    }
                }
            }

            sb.AppendLine("ODME export diagnostics");
            sb.AppendLine("Zones: " + zoneDemands.Count.ToString());
            sb.AppendLine("Enabled arterial flows: " + originZones.Count.ToString());
            sb.AppendLine("Disabled arterial flows: " + destinationZones.Count.ToString());
            sb.AppendLine("Runtime classes: " + (routeFinder == null ? "not available" : "available"));
            sb.AppendLine("Connected OD pairs: " + connectedPairCount.ToString());
            if (failedPairCount > 0)
            {
                sb.AppendLine(StringTable.Lookup(114345132) + failedPairCount.ToString());
            }
            sb.AppendLine("Zones with at least one remaining connected O/D: " + zoneDemands.Count(zoneDemand => zoneDemand.Cost > 0).ToString());
            sb.AppendLine("Zones with at least one remaining connected D/O: " + zoneDemands.Count(zoneDemand => zoneDemand.Weight > 0).ToString());
            sb.AppendLine("Corridor capacity gap warnings: " + corridorConnectorIds.Count.ToString());
            sb.AppendLine();
            // The report sections appear in the order of these calls. AppendArterialFlows
            // recomputes arterial statuses, so building a report also refreshes the window's count
            // texts.
            AppendObservedRows(sb);
            AppendSelectedLinks(sb);
            BuildDemandReport(sb);
            BuildSegmentReport(sb);
            AppendArterialFlows(sb);

            sb.AppendLine("Processed arterial flows");
            sb.AppendLine(new string('-', 160));
            sb.AppendLine("Output type\tOrigin\tDestination\tLink\tLane\tTarget vehicles\tMatched O-D zones\tO-D pairs");
            foreach (var zoneDemand in zoneDemands.OrderBy(zoneDemand => zoneDemand.ZoneId))
            {
                var warnings = new List<string>();

                // This stays zero for zones that are neither origin nor destination, and for
                // origins or destinations with no connected pair.
                var zoneDemandByType = 0;
                if (!zoneDemand.Cost.HasValue)
                {
                    warnings.Add(StringTable.Lookup(114345410));
                }

                if (zoneDemand.IsOrigin())
                {
                    originPathCounts.TryGetValue(zoneDemand.ZoneId, out zoneDemandByType);
                    // The fallback warning is added only when a route finder exists, so
                    // unavailable routing does not flag every zone.
                    if (routeFinder != null && zoneDemandByType == 0)
                    {
                        warnings.Add("fallback no remaining connected O/D match");
                    }
                }
                else if (zoneDemand.IsDestination())
                {
                    destinationPathCounts.TryGetValue(zoneDemand.ZoneId, out zoneDemandByType);
                    if (routeFinder != null && zoneDemandByType == 0)
                    {
                        warnings.Add("fallback no remaining connected D/O match");
                    }
                }

                // Warns when Stamp has a value but Phase or Lanes does not.
                if (zoneDemand.Stamp().HasValue
                    && (!zoneDemand.Phase().HasValue || !zoneDemand.Lanes().HasValue))
                {
                    warnings.Add("bidirectional Exit/Entry link type");
                }

                if (zoneDemand.Stamp().HasValue && CanUseHotDemand() && !zoneDemand.Weight.HasValue)
                {
                    warnings.Add(StringTable.Lookup(114345337));
                }

                string zoneName;
                if (pathTypeLabels != null && pathTypeLabels.TryGetValue(zoneDemand.ZoneId, out zoneName) && !string.IsNullOrWhiteSpace(zoneName))
                {
                    warnings.Add("named OD " + zoneName);
                }

                // The columns are written in this order for each zone row, and the collected
                // warnings are joined with a looked-up separator.
                sb.Append(zoneDemand.ZoneId).Append('\t')
                  .Append(zoneDemand.Type).Append('\t')
                  .Append(zoneDemand.NodeId).Append('\t')
                  .Append(zoneDemand.LinkId).Append('\t')
                  .Append(zoneDemand.Span()).Append('\t')
                  .Append(FormatNullableBool(zoneDemand.Cost)).Append('\t')
                  .Append(FormatNullableBool(zoneDemand.Weight)).Append('\t')
                  .Append(FormatNullableBool(zoneDemand.Speed)).Append('\t')
                  .Append(FormatNullableBool(zoneDemand.Elevation())).Append('\t')
                  .Append(zoneDemand.Phase()).Append('\t')
                  .Append(zoneDemand.Lanes()).Append('\t')
                  .Append(zoneDemand.Stamp()).Append('\t')
                  .Append(zoneDemandByType).Append('\t')
                  .Append(SanitizeField(zoneDemand.Description)).Append('\t')
                  .Append(string.Join(StringTable.Lookup(114322132), warnings)).Append('\t')
                  .Append(SanitizeField(zoneDemand.Direction())).Append('\t')
                  .Append(SanitizeField(zoneDemand.Name)).Append('\t')
                  .AppendLine(SanitizeField(zoneDemand.Address));
            }

            // TrimEnd removes the trailing line break left by the last row.
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Lists observedRows with a one-based index (Index + 1). An empty list produces a single
        /// "No warnings." line.
        /// </summary>
        void AppendObservedRows(StringBuilder sb)
        {
            sb.AppendLine("Link-type warnings");
            sb.AppendLine(new string('-', 160));
            sb.AppendLine("Link\tZone\tReason");

            if (observedRows.Count == 0)
            {
                sb.AppendLine("No warnings.");
            }
            else
            {
                foreach (var warning in observedRows)
                {
                    sb.Append(warning.Index + 1).Append('\t')
                        .Append(warning.Kind).Append('\t')
                        .Append(SanitizeField(warning.Origin2)).Append('\t')
                        .Append(warning.Link2).Append('\t')
                        .Append(warning.Flow2).Append('\t')
                        .Append(warning.Volume).Append('\t')
                        .Append(string.Join(StringTable.Lookup(114315561), warning.LinkIds)).Append('\t')
                        .AppendLine(string.Join(StringTable.Lookup(114315561), warning.ZoneIds));
                }
            }

            sb.AppendLine();
        }

        /// <summary>
        /// Calls UpdateArterialStatuses first so the printed targets, matches and statuses are
        /// current. Only enabled flows are printed, ordered by Rank.
        /// </summary>
        void AppendArterialFlows(StringBuilder sb)
        {
            UpdateArterialStatuses();
            sb.AppendLine("Arterial observed flows");
            sb.AppendLine(new string('-', 160));
            sb.AppendLine("Enabled\tLink/Connector\tType\tID\tTarget\tMatched O-D\tStatus");

            var flows = (SelectedCorridor?.ArterialObservedFlows ?? new ObservableCollection<ArterialObservedFlowDefinition>())
                .Where(flow => flow?.IsEnabled == true)
                .OrderBy(flow => flow.Rank)
                .ToList();
            if (flows.Count == 0)
            {
                sb.AppendLine("No arterial observed flows.");
            }
            else
            {
                foreach (var flow in flows)
                {
                    sb.Append(flow.IsEnabled).Append('\t')
                      .Append(SanitizeField(DescribeFlow(flow))).Append('\t')
                      .Append(flow.ElementType).Append('\t')
                      .Append(flow.ElementId).Append('\t')
                      .Append(FormatNullableBool(flow.CollectedTarget)).Append('\t')
                      .Append(SanitizeField(flow.MatchedODPairs)).Append('\t')
                      .AppendLine(SanitizeField(flow.Status));
                }
            }

            sb.AppendLine();
        }

        /// <summary>
        /// Lists corridorConnectorIds in ascending order, with names taken from the current network
        /// when one is available. A missing network or node leaves the name null before it is
        /// passed to SanitizeField.
        /// </summary>
        void AppendSelectedLinks(StringBuilder sb)
        {
            sb.AppendLine("Nearby disabled nodes");
            sb.AppendLine(new string('-', 160));
            sb.AppendLine("Node\tName\tStatus");

            if (corridorConnectorIds.Count == 0)
            {
                sb.AppendLine("No nearby disabled nodes.");
            }
            else
            {
                var network = networkHost?.networkProvider?.CurrentNetwork();
                foreach (var nodeNumber in corridorConnectorIds.OrderBy(nodeNumber => nodeNumber))
                {
                    NetworkNode disabledNode;
                    var name = network != null && network.Nodes.TryGetValue(nodeNumber, out disabledNode) ? disabledNode.Name : null;
                    sb.Append(nodeNumber).Append('\t')
                      .Append(SanitizeField(name)).Append('\t')
                      .AppendLine("Disabled");
                }
            }

            sb.AppendLine();
        }
    }
}
