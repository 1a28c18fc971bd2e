/*
 * Builds the plain-text report that the window shows in its notes box. DisplayReport calls
 * BuildReport(message), which writes a header for the selected corridor, period, demand class,
 * vehicle class and status. It then appends either the arterial body or the body from
 * BuildVehicleReport. BuildVehicleReport returns a short message when it cannot proceed, the
 * solver report when demand is ready, and otherwise a full listing of statistics, connections and
 * inbound and outbound candidate records. AppendStatistics and AppendConnections write shared
 * sections, and both take zone positions as indices into the zone list they are given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns one string from one of three paths. It returns early with a message when there
        /// is no network or CanUseHotDemand is false. It returns the solver report when
        /// IsDemandReady is true. Otherwise it builds the detailed candidate listing.
        /// </summary>
        private string BuildVehicleReport()
        {
            StringBuilder report;
            // The null-conditional chain gives null when networkHost or its provider is missing,
            // so both cases lead to the first early message.
            VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            if (network == null)
            {
                return StringTable.Lookup(114353844);
            }

            if (!CanUseHotDemand())
            {
                return StringTable.Lookup(114329451);
            }

            if (IsDemandReady())
            {
                // The stored result is used when present. The feasibility matrix always comes from
                // its store, even when a result is freshly built below, and
                // CountFitSolver.BuildReport receives it as it is.
                CorridorNetwork odmeResult = OdmeResultStore;
                ConnectionCache feasibility = FeasibilityMatrixStore;
                List<RouteNode> odmeZones = null;
                if (odmeResult == null)
                {
                    // If building fails but still yields a partial result, the error is followed
                    // by a blank line and the solver report built without a feasibility matrix.
                    // With no result, only the error text is returned.
                    if (!TryBuildOdPairs(out odmeResult, out odmeZones, out string error))
                    {
                        return odmeResult != null
                            ? error + Environment.NewLine + Environment.NewLine + CountFitSolver.BuildReport(odmeResult, null)
                            : error;
                    }
                }

                // When the stored result was used, TryBuildOdPairs never ran, so odmeZones is
                // still null and the zones are fetched for the selected class instead.
                if (odmeZones == null)
                {
                    odmeZones = GetZonesForSelectedClass(false);
                }

                StringBuilder odmeReport = new StringBuilder();
                odmeReport.Append(CountFitSolver.BuildReport(odmeResult, feasibility));
                odmeReport.AppendLine();
                odmeReport.AppendLine();
                AppendStatistics(odmeReport, odmeZones);
                return odmeReport.ToString();
            }

            // Corridor assignments are applied before the zone list is read. An empty zone list
            // ends the report with a single message.
            ApplyCorridorAssignments();
            List<RouteNode> zones = GetZonesForSelectedClass(false);
            if (zones.Count == 0)
            {
                return StringTable.Lookup(114329213);
            }

            HashSet<long> expressLaneLinkIds = GetExpressLaneLinkIds();
            Dictionary<long, int> pathIndexMap = BuildPathIndexMap();
            // The start time falls back to 0 without a VHelperFile. The same value feeds candidate
            // collection, the header line and every per-record report.
            int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
            // Relates each zone to a position in demandData. The int? element type means an entry
            // can be null, and the result is passed unchanged to every AppendCorridorReport call.
            int?[] zoneIndices = MapZoneIndices(zones, demandData);
            // The two calls differ only in the boolean after pathIndexMap: true collects inbound
            // candidates and false collects outbound ones, both for the Express class.
            List<ConnectorRecord> inbound = CollectCandidates(zones, network, startTime, pathIndexMap, true, VehicleClass.Express, true);
            List<ConnectorRecord> outbound = CollectCandidates(zones, network, startTime, pathIndexMap, false, VehicleClass.Express, true);
            report = new StringBuilder(StringTable.Lookup(114391201));
            report.AppendLine();
            report.AppendLine(StringTable.Lookup(114332099) + (SelectedCorridor != null ? SelectedCorridor.Name : string.Empty));
            report.AppendLine(StringTable.Lookup(114391183) + (SelectedVehicleClass != null && !string.IsNullOrWhiteSpace(SelectedVehicleClass.Name) ? SelectedVehicleClass.Name : string.Empty));
            report.AppendLine(StringTable.Lookup(114391264) + SelectedCorridorDemandClass.ToString());
            report.AppendLine(StringTable.Lookup(114391234) + startTime.ToString(CultureInfo.InvariantCulture));
            // Shows the demand name count followed by a suffix text, or a fallback text when
            // demandData is null.
            report.AppendLine(StringTable.Lookup(114391079) + (demandData != null ? demandData.NameCount().ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114391048) : StringTable.Lookup(114391097)));
            report.AppendLine();
            AppendStatistics(report, zones);
            report.AppendLine();
            AppendConnections(report, zones, network);
            report.AppendLine();
            report.AppendLine(StringTable.Lookup(114391067) + inbound.Count.ToString(CultureInfo.InvariantCulture));
            // Each direction gets its own set, which is passed to every AppendCorridorReport call
            // for that direction. Whatever is recorded while listing inbound records therefore
            // cannot affect the outbound listing.
            HashSet<int> inboundSeen = new HashSet<int>();
            // Inbound records are listed by ascending FromIndex. Outbound records below are listed
            // by descending ToIndex, and OrderBy keeps the original order for equal keys.
            foreach (ConnectorRecord record in inbound.OrderBy(item => item.FromIndex))
            {
                AppendCorridorReport(report, record, zones, network, demandData, zoneIndices, startTime, expressLaneLinkIds, pathIndexMap, inboundSeen, true);
            }

            report.AppendLine();
            report.AppendLine(StringTable.Lookup(114391163) + outbound.Count.ToString(CultureInfo.InvariantCulture));
            HashSet<int> outboundSeen = new HashSet<int>();
            foreach (ConnectorRecord record in outbound.OrderByDescending(item => item.ToIndex))
            {
                AppendCorridorReport(report, record, zones, network, demandData, zoneIndices, startTime, expressLaneLinkIds, pathIndexMap, outboundSeen, false);
            }

            return report.ToString();
        }

        /// <summary>
        /// Writes the header lines, then the body, and trims trailing whitespace from the whole
        /// text so the report does not end in blank lines.
        /// </summary>
        private string BuildReport(string message)
        {
            StringBuilder builder = new StringBuilder(StringTable.Lookup(114391132));
            builder.AppendLine();
            // The timestamp format string comes from the string table and is applied with the
            // current culture, unlike the invariant numbers elsewhere.
            builder.AppendLine(StringTable.Lookup(114391477) + DateTime.Now.ToString(StringTable.Lookup(114391427), CultureInfo.CurrentCulture));
            builder.AppendLine(StringTable.Lookup(114391435) + (SelectedCorridor != null
                ? SelectedCorridor.Name + StringTable.Lookup(114315431) + SelectedCorridor.CorridorType.ToString() + StringTable.Lookup(114318631)
                : StringTable.Lookup(114339699)));
            // Shows the working period start and GetAnalysisEndTime joined by a separator, or a
            // fallback text when no VHelperFile is loaded.
            builder.AppendLine(StringTable.Lookup(114391450) + (VHelperFile != null ? VHelperFile.WorkingPeriodStartTime + StringTable.Lookup(114327293) + GetAnalysisEndTime().ToString() : StringTable.Lookup(114344809)));
            builder.AppendLine(StringTable.Lookup(114391538) + SelectedCorridorDemandClass.ToString());
            builder.AppendLine(StringTable.Lookup(114391502) + (SelectedVehicleClass != null ? SelectedVehicleClass.Name + StringTable.Lookup(114391512) + SelectedVehicleClass.ID.ToString() + StringTable.Lookup(114318631) : StringTable.Lookup(114339699)));
            builder.AppendLine(StringTable.Lookup(114391340) + (string.IsNullOrWhiteSpace(ODMEStatus) ? StringTable.Lookup(114391357) : ODMEStatus));
            // The caller's message line appears only when it is not blank.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.AppendLine(StringTable.Lookup(114391322) + message);
            }

            builder.AppendLine();
            // Arterial corridors use the parameterless BuildReport overload. All other corridors
            // use the vehicle report.
            string body = IsArterialCorridorSelected() ? BuildReport() : BuildVehicleReport();
            builder.Append(body);
            return builder.ToString().TrimEnd();
        }

        /// <summary>
        /// Does nothing when NotesTextBox is null. Any exception from building the report is
        /// caught, and its message is shown with the title and the caller's message, so the box is
        /// always filled.
        /// </summary>
        private void DisplayReport(string message, bool selectTab)
        {
            if (NotesTextBox == null)
            {
                return;
            }

            try
            {
                NotesTextBox.Text = BuildReport(message);
            }
            catch (Exception ex)
            {
                NotesTextBox.Text = StringTable.Lookup(114391132) + Environment.NewLine + StringTable.Lookup(114391402) + ex.Message +
                           Environment.NewLine + Environment.NewLine + (message ?? string.Empty);
            }

            // Switches to the log tab only when asked and when both the tab control and the tab
            // exist.
            if (selectTab && mainTabs != null && LogTab != null)
            {
                mainTabs.SelectedItem = LogTab;
            }
        }

        /// <summary>
        /// Does nothing for a null builder and treats null zones as an empty list. Totals cover
        /// only endpoint zones (origin or destination), and a missing Cost, Weight or Speed counts
        /// as 0 through SumWhere.
        /// </summary>
        private void AppendStatistics(StringBuilder builder, IList<RouteNode> zones)
        {
            if (builder == null)
            {
                return;
            }

            List<RouteNode> allZones = zones != null ? zones.Where(zone => zone != null).ToList() : new List<RouteNode>();
            List<RouteNode> endpointZones = allZones.Where(zone => zone.IsOrigin() || zone.IsDestination()).ToList();
            double originCost = SumWhere(endpointZones, zone => zone.IsOrigin(), zone => zone.Cost);
            double destinationCost = SumWhere(endpointZones, zone => zone.IsDestination(), zone => zone.Cost);
            double originWeight = SumWhere(endpointZones, zone => zone.IsOrigin(), zone => zone.Weight);
            double destinationWeight = SumWhere(endpointZones, zone => zone.IsDestination(), zone => zone.Weight);
            double originSpeed = SumWhere(endpointZones, zone => zone.IsOrigin(), zone => zone.Speed);
            double destinationSpeed = SumWhere(endpointZones, zone => zone.IsDestination(), zone => zone.Speed);
            // Example: origin costs 10 and 5 against a destination cost of 12 give a cost
            // difference of 3. A weight difference of 2 then gives a gap of 1, and a speed
            // difference of 4 makes the line at 176 show 4 - 1 = 3.
            double costDifference = originCost - destinationCost;
            double weightDifference = originWeight - destinationWeight;
            double differenceGap = costDifference - weightDifference;
            double speedDifference = originSpeed - destinationSpeed;
            List<RouteNode> origins = endpointZones.Where(zone => zone.IsOrigin()).ToList();
            List<RouteNode> destinations = endpointZones.Where(zone => zone.IsDestination()).ToList();
            // Transfers are counted from the endpoint list, so a transfer zone that is neither an
            // origin nor a destination is not counted here.
            List<RouteNode> transfers = endpointZones.Where(zone => zone.IsInternalTransfer()).ToList();
            builder.AppendLine(StringTable.Lookup(114391717));
            builder.AppendLine(StringTable.Lookup(114391682));
            builder.AppendLine(StringTable.Lookup(114391600));
            builder.AppendLine(StringTable.Lookup(114391657) + FormatDouble(originCost) + StringTable.Lookup(114325387) + FormatDouble(destinationCost) + StringTable.Lookup(114325387) + FormatDouble(costDifference));
            builder.AppendLine(StringTable.Lookup(114391674) + FormatDouble(originWeight) + StringTable.Lookup(114325387) + FormatDouble(destinationWeight) + StringTable.Lookup(114325387) + FormatDouble(weightDifference));
            builder.AppendLine(StringTable.Lookup(114391629) + FormatDouble(originSpeed) + StringTable.Lookup(114325387) + FormatDouble(destinationSpeed) + StringTable.Lookup(114325387) + FormatDouble(speedDifference));
            builder.AppendLine(StringTable.Lookup(114391633) + FormatDouble(differenceGap));
            builder.AppendLine(StringTable.Lookup(114391964) + FormatDouble(speedDifference - differenceGap));
            // The speed difference is passed to NumericExtensions.IsWithin with 0.0 and 0.000001
            // to choose between two status texts.
            builder.AppendLine(StringTable.Lookup(114392017) + (NumericExtensions.IsWithin(speedDifference, 0.0, 0.000001) ? StringTable.Lookup(114391813) : StringTable.Lookup(114391848)));
            builder.AppendLine(StringTable.Lookup(114391830) + origins.Count.ToString(CultureInfo.InvariantCulture)
                          + StringTable.Lookup(114391935) + destinations.Count.ToString(CultureInfo.InvariantCulture)
                          + StringTable.Lookup(114391890) + transfers.Count.ToString(CultureInfo.InvariantCulture));
            // Three cost breakdowns follow: endpoint zones, all non-transfer zones and all
            // transfer zones, each drawn from the null-filtered list.
            AppendLaneGroupStats(builder, StringTable.Lookup(114392245), endpointZones);
            AppendLaneGroupStats(builder, StringTable.Lookup(114392192), allZones.Where(zone => !zone.IsInternalTransfer()));
            AppendLaneGroupStats(builder, StringTable.Lookup(114392217), allZones.Where(zone => zone.IsInternalTransfer()));
            builder.AppendLine();
            builder.AppendLine(StringTable.Lookup(114392305));
            builder.AppendLine(StringTable.Lookup(114392126));
            // Each endpoint zone can collect several findings. A zone with weight but no cost gets
            // both the missing-cost and the weight-without-cost message. Weight exceeds cost only
            // beyond 0.000001, so cost 5 with weight 5.0000005 is not flagged, but weight 5.01 is.
            foreach (RouteNode zone in endpointZones)
            {
                List<string> messages = new List<string>();
                if (!zone.Cost.HasValue)
                {
                    messages.Add(StringTable.Lookup(114392171));
                }

                if (zone.Cost.HasValue && zone.Weight.HasValue &&
                    zone.Weight.Value > zone.Cost.Value + 0.000001)
                {
                    messages.Add(StringTable.Lookup(114392135));
                }

                if (!zone.Cost.HasValue && zone.Weight.HasValue)
                {
                    messages.Add(StringTable.Lookup(114392481));
                }

                if (!zone.Speed.HasValue)
                {
                    messages.Add(StringTable.Lookup(114392450));
                }

                // The label index is the zone's position in the null-filtered list, and IndexOf
                // returns the first equal entry.
                int zoneIndex = allZones.IndexOf(zone);
                builder.AppendLine(StringTable.Lookup(114392465) + FormatZoneLabel(zoneIndex)
                               + StringTable.Lookup(114325387) + zone.ZoneId.ToString(CultureInfo.InvariantCulture)
                               + StringTable.Lookup(114325387) + zone.Type.ToString()
                               + StringTable.Lookup(114325387) + zone.PathType.ToString()
                               + StringTable.Lookup(114325387) + FormatNullableBool(zone.Cost)
                               + StringTable.Lookup(114325387) + FormatNullableBool(zone.Weight)
                               + StringTable.Lookup(114325387) + FormatNullableBool(zone.Speed)
                               + StringTable.Lookup(114325387) + (messages.Count > 0 ? string.Join(StringTable.Lookup(114322132), messages) : string.Empty));
            }
        }

        /// <summary>
        /// Returns 0 when any argument is null. It skips null zones and adds 0 for a null selected
        /// value, so costs 4, null and 6 sum to 10.
        /// </summary>
        private static double SumWhere(IEnumerable<RouteNode> zones, Func<RouteNode, bool> predicate, Func<RouteNode, double?> selector)
        {
            if (zones == null || predicate == null || selector == null)
            {
                return 0.0;
            }

            return zones.Where(zone => zone != null && predicate(zone)).Sum(zone => selector(zone) ?? 0.0);
        }

        /// <summary>
        /// Writes one line with origin cost total, destination cost total and their difference for
        /// a group. A zone that is both origin and destination counts on both sides. Example:
        /// origins 8 and destinations 3 give 5.
        /// </summary>
        private static void AppendLaneGroupStats(StringBuilder builder, string label, IEnumerable<RouteNode> zones)
        {
            List<RouteNode> groupZones = zones != null ? zones.Where(zone => zone != null).ToList() : new List<RouteNode>();

            double originTotal = SumWhere(groupZones, zone => zone.IsOrigin(), zone => zone.Cost);
            double destinationTotal = SumWhere(groupZones, zone => zone.IsDestination(), zone => zone.Cost);

            builder.AppendLine(StringTable.Lookup(114392472) + label + StringTable.Lookup(114392564) + FormatDouble(originTotal) + StringTable.Lookup(114392515) +
                                FormatDouble(destinationTotal) + StringTable.Lookup(114392541) + FormatDouble(originTotal - destinationTotal));
        }

        private void AppendConnections(StringBuilder builder, IList<RouteNode> zones, VISSIMNetwork network)
        {
            // With no selected corridor or no PathConnections the list is empty and only the count
            // line and the header line are written.
            List<FreewayPathConnectionDefinition> connections = SelectedCorridor?.PathConnections
                                                             ?.Where(IsConnectionValid)
                                                             .ToList() ?? new List<FreewayPathConnectionDefinition>();

            builder.AppendLine(StringTable.Lookup(114392361) + connections.Count.ToString(CultureInfo.InvariantCulture));
            builder.AppendLine(StringTable.Lookup(114392345));
            foreach (FreewayPathConnectionDefinition connection in connections.OrderBy(item => item.Id))
            {
                FreewayPathDefinition fromPath = SelectedCorridor.GetPathById(connection.FromPathId);
                FreewayPathDefinition toPath = SelectedCorridor.GetPathById(connection.ToPathId);
                // A connection is an entry when it goes from a non-express path to an express-lane
                // path, and an exit for the reverse. Any other pairing, including a missing path,
                // takes the third kind.
                bool isEntry = fromPath != null && toPath != null && fromPath.PathType != FreewayPathType.ExpressLanes &&
                           toPath.PathType == FreewayPathType.ExpressLanes;
                bool isExit = fromPath != null && toPath != null && fromPath.PathType == FreewayPathType.ExpressLanes &&
                           toPath.PathType != FreewayPathType.ExpressLanes;
                string kind = isEntry ? StringTable.Lookup(114392822) : isExit ? StringTable.Lookup(114392806) : StringTable.Lookup(114392717);
                // Link ids come from parsing LinkConnectorSequence and filtering against the
                // network. A failed parse yields an empty list.
                List<long> linkIds = TryParseLinkIds(connection.LinkConnectorSequence, out List<long> parsedIds)
                    ? FilterConnectorEndpoints(network, parsedIds)
                    : new List<long>();
                long linkId = 0;
                if (linkIds.Count > 0)
                {
                    // Exits report the first link and all other kinds the last. With no links the
                    // id stays 0, and only a positive id is printed instead of the placeholder
                    // text.
                    linkId = isExit ? linkIds.First() : linkIds.Last();
                }

                int destinationIndex = -1;
                int originIndex = -1;
                // Finds internal-transfer zones whose Ordinal equals the connection Id. A later
                // match overwrites an earlier one, and a zone that is both destination and origin
                // sets both indices. An index left at -1 prints a placeholder.
                for (int index = 0; index < zones.Count; index++)
                {
                    RouteNode zone = zones[index];
                    if (zone == null || !zone.IsInternalTransfer() || zone.Ordinal() != connection.Id)
                    {
                        continue;
                    }

                    if (zone.IsDestination())
                    {
                        destinationIndex = index;
                    }

                    if (zone.IsOrigin())
                    {
                        originIndex = index;
                    }
                }

                // An unnamed connection is labelled with a fixed prefix followed by its Id.
                string name = string.IsNullOrWhiteSpace(connection.Name) ? StringTable.Lookup(114335709) + connection.Id.ToString(CultureInfo.InvariantCulture) : connection.Name;
                // Tab characters in the raw connector sequence are replaced with spaces before it
                // ends the row.
                builder.AppendLine(StringTable.Lookup(114392465) + name + StringTable.Lookup(114325387) + kind + StringTable.Lookup(114325387) +
                                    (fromPath != null ? fromPath.Name : string.Empty) + StringTable.Lookup(114325387) +
                                    (toPath != null ? toPath.Name : string.Empty) + StringTable.Lookup(114325387) +
                                    (linkId > 0 ? linkId.ToString(CultureInfo.InvariantCulture) : StringTable.Lookup(114392774)) +
                                    StringTable.Lookup(114325387) + (destinationIndex >= 0 ? FormatZoneLabel(destinationIndex) : StringTable.Lookup(114392787)) + StringTable.Lookup(114325387) +
                                    (originIndex >= 0 ? FormatZoneLabel(originIndex) : StringTable.Lookup(114392787)) + StringTable.Lookup(114325387) +
                                    (connection.LinkConnectorSequence ?? string.Empty).Replace('\t', ' '));
            }
        }
    }
}
