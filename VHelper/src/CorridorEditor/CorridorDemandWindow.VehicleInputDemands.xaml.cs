/*
 * These handlers and helpers let the demand window clear network data and build the
 * origin–destination structure used for demand estimation. The two delete handlers confirm with
 * the user, remove all vehicle inputs or static routings from the current network, flag unsaved
 * changes and refresh the host. The ODME reset clears generated data and local caches, then
 * reloads inputs. TryBuildOdPairs creates connector inputs and express-lane inputs, turns them
 * into forward and backward demand records, and spreads each input's volume across its records by
 * weight. It then adds links, connectors and rules to the network and checks the result with a
 * zero-iteration solver pass.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using VHelper;

namespace CorridorEditor
{
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// A missing host, provider or network counts as zero inputs, so the handler only refreshes
        /// the summary and never reaches the delete call with a null network.
        /// </summary>
        private void OnDeleteVehicleInputsClick(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork vissim = this.networkHost?.networkProvider?.CurrentNetwork();
            var existingVehicleInputCount = vissim?.GetVehicleInputCount() ?? 0;
            if (existingVehicleInputCount == 0)
            {
                this.RefreshNetworkSummary();
                return;
            }

            // The prompt shows the count and picks the singular or plural wording from it; the
            // default button is No, so dismissing the box keeps the inputs.
            if (MessageBox.Show(this, StringTable.Lookup(114331217) + existingVehicleInputCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) + StringTable.Lookup(114331567) + (existingVehicleInputCount == 1 ? StringTable.Lookup(114331393) : StringTable.Lookup(114331454)) + StringTable.Lookup(114331583), StringTable.Lookup(114331413), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // After deletion the file is flagged dirty and the vehicle-input feature is recorded
            // in the edit tracker before the routing panel, error list and summary are refreshed
            // from the changed network.
            vissim.DeleteAllVehicleInputs();
            VHelperFile.HasUnsavedVISSIMChanges = true;
            vissim.GetEditTracker().AddItem(NetworkFeature.VehicleInputs);
            this.networkHost.ResetRoutingPanel();
            this.networkHost.RefreshErrorMessages();
            this.RefreshNetworkSummary();
            // The status uses the count captured before deletion, because the network now reports
            // zero inputs.
            this.WindowStatus = existingVehicleInputCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) + StringTable.Lookup(114331567) + (existingVehicleInputCount == 1 ? StringTable.Lookup(114331463) : StringTable.Lookup(114331497)) + StringTable.Lookup(114331438);
        }

        /// <summary>
        /// Follows the same confirm-delete-refresh order as the vehicle-input handler, but for
        /// static routing decisions.
        /// </summary>
        private void OnDeleteStaticRoutingsClick(object sender, RoutedEventArgs e)
        {
            VISSIMNetwork vissim = this.networkHost?.networkProvider?.CurrentNetwork();
            var existingStaticRoutingDecisionCount = vissim?.StaticRoutingDecisions.Count ?? 0;
            if (existingStaticRoutingDecisionCount == 0)
            {
                this.RefreshNetworkSummary();
                return;
            }

            // Routings are summed across all decisions only for the prompt; for example, two
            // decisions holding 3 and 4 routings give 7.
            var existingStaticRoutingCount = vissim.StaticRoutingDecisions.Values.Sum(v => v.Routings.Count);
            if (MessageBox.Show(this, StringTable.Lookup(114331217) + existingStaticRoutingDecisionCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) + StringTable.Lookup(114331479) + (existingStaticRoutingDecisionCount == 1 ? StringTable.Lookup(114327500) : StringTable.Lookup(114327548)) + StringTable.Lookup(114327712) + existingStaticRoutingCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) + StringTable.Lookup(114327192) + (existingStaticRoutingCount == 1 ? StringTable.Lookup(114327359) : StringTable.Lookup(114327340)) + StringTable.Lookup(114331583), StringTable.Lookup(114327732), MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            vissim.DeleteAllStaticRoutings();
            VHelperFile.HasUnsavedVISSIMChanges = true;
            vissim.GetEditTracker().AddItem(NetworkFeature.StaticRouting);
            this.networkHost.RefreshRoutingView();
            this.networkHost.RefreshErrorMessages();
            this.RefreshNetworkSummary();
            // Only the decision count appears in the status; the routing total is shown in the
            // prompt alone.
            this.WindowStatus = existingStaticRoutingDecisionCount.ToString(StringTable.Lookup(114314433), CultureInfo.CurrentCulture) + StringTable.Lookup(114331479) + (existingStaticRoutingDecisionCount == 1 ? StringTable.Lookup(114327778) : StringTable.Lookup(114327703)) + StringTable.Lookup(114331438);
        }

        /// <summary>
        /// Reset is refused while either ODM flag is set, so the running process never finds its
        /// state cleared underneath it.
        /// </summary>
        private void OnResetOdmeClick(object sender, RoutedEventArgs e)
        {
            if (this.isOdmRunning || this.IsODMERunning)
            {
                MessageBox.Show(this, StringTable.Lookup(114327807), StringTable.Lookup(114327579), MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (VHelperFile == null)
            {
                return;
            }

            string message = StringTable.Lookup(114327617) + Environment.NewLine + Environment.NewLine + StringTable.Lookup(114327939) + Environment.NewLine + Environment.NewLine + StringTable.Lookup(114327878);
            if (MessageBox.Show(this, message, StringTable.Lookup(114328259), MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
            {
                return;
            }

            // The corridor selection must be saved first; if that save fails, nothing is reset.
            if (!this.SaveSelectedCorridorId(null, StringTable.Lookup(114328259)))
            {
                return;
            }

            // File-level generated zones and ODME data are cleared first, then the window's own
            // state, so nothing cached locally still points at discarded data.
            VHelperFile.ResetAllGeneratedZonesAndODMEData();

            this.ClearCountLocations();
            this.ClearRouteVisuals();
            this.ResetMatrixState();
            this.ResetFlowState();
            this.ResetConnectionState();
            this.ResetCorridorState();

            // Dropping the builder, cache key, network and last run key forces the next use to
            // rebuild them instead of reusing stale results.
            this.feasibilityBuilder = null;
            this.matrixCacheKey = null;
            this.network = null;
            this.lastRunKey = null;
            this.FeasibilityMatrixStatus = StringTable.Lookup(114328117);
            this.ODMEResultMatrixStatus = StringTable.Lookup(114328182);
            this.ODMEStatus = StringTable.Lookup(114353080);
            this.ODMEProgress = 0;

            // Inputs are reloaded without the option passed as false elsewhere, and the result
            // only chooses which status suffix to show.
            bool odmeInputsReady = this.LoadODMEInputsForCurrentState(false);
            this.RebuildODMatrix();
            this.UpdateDemandMappingStatus();
            this.RefreshCorridorOverlay();
            this.WindowStatus = StringTable.Lookup(114328509) + (odmeInputsReady ? StringTable.Lookup(114328538) : StringTable.Lookup(114328558));
        }

        /// <summary>
        /// A named corridor returns its name with the same looked-up text on both sides; otherwise
        /// it returns a prefix plus the id, and a null corridor gives id 0.
        /// </summary>
        private static string FormatCorridorLabel(FreewayCorridorDefinition corridor)
        {
            if (!string.IsNullOrWhiteSpace(corridor?.Name))
            {
                return StringTable.Lookup(114327055) + corridor.Name + StringTable.Lookup(114327055);
            }

            int corridorId = corridor?.Id ?? 0;
            return StringTable.Lookup(114341992) + corridorId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The demand class is always assigned; the vehicle class is replaced only when a non-null
        /// class with a different ID is passed, so null leaves the current class as it is.
        /// </summary>
        private void SelectDemandAndClass(CorridorDemandClass demandClass, VehicleType vehicleClass)
        {
            this.SelectedCorridorDemandClass = demandClass;
            if (vehicleClass != null && (this.SelectedVehicleClass == null || this.SelectedVehicleClass.ID != vehicleClass.ID))
            {
                this.SelectedVehicleClass = vehicleClass;
            }
        }

        /// <summary>
        /// Ready means both the complete-class check on the selected demand class and the
        /// hot-demand check pass.
        /// </summary>
        private bool IsDemandReady()
        {
            return VehicleClassRules2.IsComplete(this.SelectedCorridorDemandClass) && this.CanUseHotDemand();
        }

        /// <summary>
        /// Returns false with a status message at the first failing stage. On success odNetwork
        /// holds the built network with every cell value set to zero. On any failure odNetwork is
        /// null, zones may be partly filled, and the message explains why.
        /// </summary>
        private bool TryBuildOdPairs(out CorridorNetwork odNetwork, out List<RouteNode> zones, out string statusMessage)
        {
            odNetwork = null;
            zones = new List<RouteNode>();
            statusMessage = string.Empty;

            // The OD matrix is rebuilt before inputs are loaded, so the load sees the current
            // matrix.
            this.RebuildODMatrix();

            if (!this.LoadODMEInputsForCurrentState(false))
            {
                statusMessage = StringTable.Lookup(114328351);
                return false;
            }

            // A zone list that is empty, a missing network or a missing route finder all stop the
            // build with the same message.
            zones = this.GetZonesForSelectedClass(true);
            VISSIMNetwork vissim = this.networkHost?.networkProvider?.CurrentNetwork();

            if (zones.Count == 0 || vissim == null || this.routeFinder == null)
            {
                statusMessage = StringTable.Lookup(114328409);
                return false;
            }

            // Zones without a usable key are listed, at most five of them, because the network is
            // keyed by these strings.
            List<RouteNode> invalidZones = zones.Where(zone => string.IsNullOrWhiteSpace(ZoneKeyOf(zone))).ToList();
            if (invalidZones.Count > 0)
            {
                statusMessage = StringTable.Lookup(114328729) + this.DescribeZones(invalidZones, 5) + StringTable.Lookup(114315568);
                return false;
            }

            List<string> zoneKeys = zones.Select(zone => ZoneKeyOf(zone)).ToList();
            odNetwork = new CorridorNetwork(zoneKeys);

            // Maps each ZoneId to its position in the zones list; duplicate ZoneIds make
            // ToDictionary throw ArgumentException.
            Dictionary<int, int> zoneIndexById = zones
                .Select((zone, index) => new { zone.ZoneId, Index = index })
                .ToDictionary(p => p.ZoneId, p => p.Index);

            // When no file is loaded, the start time falls back to 0.
            int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;
            int?[] zoneIndices = this.MapZoneIndices(zones, this.demandData);

            var originInputs = new List<RoutePathBuilder>();
            var destinationInputs = new List<RoutePathBuilder>();
            // Input ids are shared by origin, destination and express-lane inputs, so every input
            // in one build gets a distinct id, starting at 1.
            int nextInputId = 1;

            this.AddConnectorInputs(zones, zoneIndexById, vissim, startTime, true, ref nextInputId, originInputs);
            this.AddConnectorInputs(zones, zoneIndexById, vissim, startTime, false, ref nextInputId, destinationInputs);
            this.AddExpressLaneInputs(zones, vissim, startTime, ref nextInputId, originInputs, destinationInputs);

            // Demand needs at least one origin input and one destination input; otherwise no pair
            // can be formed.
            if (originInputs.Count == 0 || destinationInputs.Count == 0)
            {
                statusMessage = StringTable.Lookup(114328689);
                return false;
            }

            List<DemandRecord> forwardDemands = this.BuildForwardDemands(zones, originInputs, zoneIndices, odNetwork);
            List<DemandRecord> backwardDemands = this.BuildBackwardDemands(zones, destinationInputs, zoneIndices, odNetwork);

            // Volumes are spread only after both demand lists exist, because each input's volume
            // is split across the records that reference its id.
            MarkPathUsage(originInputs, forwardDemands);
            MarkPathUsage(destinationInputs, backwardDemands);

            // Links, connectors, allocation links and pair rules are added in this order after the
            // demand records are final.
            this.AddCorridorLinks(zones, originInputs, destinationInputs, forwardDemands, backwardDemands, zoneIndices, odNetwork);
            this.AddZoneConnectors(vissim, startTime, originInputs, destinationInputs, odNetwork);
            this.AddAllocationLinks(zones, originInputs, destinationInputs, forwardDemands, backwardDemands, odNetwork);
            this.AddODPairRules(odNetwork, zoneIndices);

            // With the iteration limit at zero the solver is used only for its validity result and
            // error list; its errors, joined by newlines, become the status.
            var settings = new SolverSettings2();
            settings.SetMaxIterations(0);
            ConnectionCache result = CountFitSolver.SolveFit(odNetwork, settings, CancellationToken.None, null);

            if (!result.IsValid)
            {
                statusMessage = string.Join(Environment.NewLine, result.GetErrors());
                return false;
            }

            // Every cell value is reset to zero so the returned network keeps no values from the
            // check pass.
            foreach (TimingStats cell in odNetwork.GetCells())
            {
                cell.Value = 0d;
            }

            return true;
        }

        /// <summary>
        /// Creates one input for each internal-transfer express-lane zone on the requested side
        /// that has a Grade value. Grade is read as the ZoneId of the linked zone, which must be
        /// present and must not be express lanes. The zone's link must exist among the network
        /// connectors.
        /// </summary>
        private void AddConnectorInputs(List<RouteNode> zones, Dictionary<int, int> zoneIndexById, VISSIMNetwork vissim, int startTime, bool isOrigin, ref int nextInputId, List<RoutePathBuilder> inputs)
        {
            foreach (RouteNode zone in zones)
            {
                if (zone == null
                    || !zone.IsInternalTransfer()
                    || !(isOrigin ? zone.IsOrigin() : zone.IsDestination())
                    || zone.PathType != FreewayPathType.ExpressLanes
                    || !zone.Grade().HasValue)
                {
                    continue;
                }

                // This indexer assumes every zone in the list is in the map; it throws
                // KeyNotFoundException otherwise.
                int zoneIndex = zoneIndexById[zone.ZoneId];

                if (!zoneIndexById.TryGetValue(zone.Grade().Value, out int targetIndex) || zones[targetIndex].PathType == FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                long linkId = this.GetZoneLinkId(zone);

                if (!vissim.Connectors.TryGetValue(linkId, out RoadSegment connector) || connector == null)
                {
                    continue;
                }

                // The volume comes first from the two zones' weight and cost values; only when
                // none qualify is a route search through express-lane links tried, with negative
                // route volumes clamped to 0.
                double? volume = GetMinimumOffset(zone, zones[targetIndex]);

                if (!volume.HasValue && this.TryFindRoute(vissim, zone, connector, startTime, VehicleClass.Express, this.GetExpressLaneLinkIds(), isOrigin, out int routeVolume))
                {
                    volume = Math.Max(0, routeVolume);
                }

                var input = new RoutePathBuilder
                {
                    Id = nextInputId++,
                    IsOrigin = isOrigin,
                    TargetIndex = targetIndex,
                    ZoneIndex = zoneIndex,
                    LinkId = linkId,
                    Volume = volume
                };

                // Origin names put the target zone id first and destination names put this zone
                // first, so both read in travel direction.
                input.Name = isOrigin
                    ? StringTable.Lookup(114329064) + zones[targetIndex].ZoneId.ToString() + StringTable.Lookup(114329056) + zone.ZoneId.ToString()
                    : StringTable.Lookup(114328982) + zone.ZoneId.ToString() + StringTable.Lookup(114329056) + zones[targetIndex].ZoneId.ToString();

                this.LinkPathConnection(input, zone);
                inputs.Add(input);
            }
        }

        /// <summary>
        /// Uses the corridor path connection whose Id equals the zone's Ordinal when its link text
        /// parses. If there is no match or parsing fails, it falls back to the single LinkId when
        /// that is positive, and the sequence may stay empty otherwise.
        /// </summary>
        private void LinkPathConnection(RoutePathBuilder input, RouteNode zone)
        {
            if (input == null || zone == null)
            {
                return;
            }

            if (zone.Ordinal().HasValue)
            {
                FreewayPathConnectionDefinition connection = this.SelectedCorridor?.PathConnections?.FirstOrDefault(p => p != null && p.Id == zone.Ordinal());

                if (connection != null && this.TryParseLinkIds(connection.LinkConnectorSequence, out List<long> linkIds))
                {
                    foreach (long linkId in linkIds)
                    {
                        input.LinkSequence.Add(linkId);
                    }
                }
            }

            if (input.LinkSequence.Count == 0 && input.LinkId > 0L)
            {
                input.LinkSequence.Add(input.LinkId);
            }
        }

        /// <summary>
        /// Gathers the Weight and Cost of both zones through AddNonNegativeValue and returns the
        /// smallest gathered value, or null when nothing was gathered.
        /// </summary>
        private static double? GetMinimumOffset(RouteNode first, RouteNode second)
        {
            var values = new List<double>();

            if (first != null)
            {
                AddNonNegativeValue(values, first.Weight);
                AddNonNegativeValue(values, first.Cost);
            }

            if (second != null)
            {
                AddNonNegativeValue(values, second.Weight);
                AddNonNegativeValue(values, second.Cost);
            }

            return values.Count > 0 ? values.Min() : (double?)null;
        }

        /// <summary>
        /// Non-transfer express-lane zones get inputs on the zone's Span link. A zone that is both
        /// origin and destination gets two inputs with consecutive ids, the same link and the same
        /// volume; volume is null when no link volume is found and otherwise clamped at 0.
        /// </summary>
        private void AddExpressLaneInputs(IList<RouteNode> zones, VISSIMNetwork vissim, int startTime, ref int nextInputId, ICollection<RoutePathBuilder> originInputs, ICollection<RoutePathBuilder> destinationInputs)
        {
            HashSet<long> expressLaneLinkIds = this.GetExpressLaneLinkIds();

            for (int index = 0; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];

                if (zone == null || zone.IsInternalTransfer() || zone.PathType != FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                bool volumeFound = this.TryFindZoneLinkVolume(vissim, zone, startTime, VehicleClass.Express, expressLaneLinkIds, out int linkVolume);

                if (zone.IsOrigin())
                {
                    originInputs.Add(new RoutePathBuilder
                    {
                        Id = nextInputId++,
                        IsOrigin = true,
                        ZoneIndex = index,
                        LinkId = zone.Span(),
                        Volume = volumeFound ? (double?)Math.Max(0, linkVolume) : null,
                        Name = StringTable.Lookup(114329025) + zone.ZoneId.ToString()
                    });
                }

                if (zone.IsDestination())
                {
                    destinationInputs.Add(new RoutePathBuilder
                    {
                        Id = nextInputId++,
                        IsOrigin = false,
                        ZoneIndex = index,
                        LinkId = zone.Span(),
                        Volume = volumeFound ? (double?)Math.Max(0, linkVolume) : null,
                        Name = StringTable.Lookup(114328875) + zone.ZoneId.ToString()
                    });
                }
            }
        }

        /// <summary>
        /// Inputs with a negative TargetIndex each get one unit-weight, zero-cost record with
        /// ZoneIndex -1. Each general-purpose origin zone then collects one candidate for every
        /// targeted input that has a route from the zone to the target and is not an excluded pair.
        /// </summary>
        private List<DemandRecord> BuildForwardDemands(IList<RouteNode> zones, IList<RoutePathBuilder> inputs, int?[] zoneIndices, CorridorNetwork odNetwork)
        {
            var demands = new List<DemandRecord>();

            foreach (RoutePathBuilder input in inputs.Where(p => p.TargetIndex < 0))
            {
                demands.Add(new DemandRecord { ZoneIndex = -1, InputId = input.Id, Weight = 1d, Cost = 0d });
            }

            for (int index = 0; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];

                if (zone == null || zone.IsInternalTransfer() || !zone.IsOrigin() || zone.PathType == FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                var candidates = new List<DemandRecord>();

                foreach (RoutePathBuilder input in inputs.Where(p => p.TargetIndex >= 0))
                {
                    // The path search uses the general-purpose class, while the exclusion and rule
                    // lookups below use HOT.
                    Tuple<List<long>, double> route = this.routeFinder.FindPath(zone, zones[input.TargetIndex], CorridorDemandClass.GeneralPurpose);

                    if (route.Item1.Count == 0)
                    {
                        continue;
                    }

                    if (this.IsPairExcluded(zones, index, input.TargetIndex, CorridorDemandClass.HOT))
                    {
                        continue;
                    }

                    double pairValue = this.GetPairValue(zones, index, input.TargetIndex, zoneIndices);
                    // A fixed-value rule marks the record locked and never observed. A positive
                    // pair value sets the weight and the observed label; otherwise the zone's
                    // segment weight and mode label are used.
                    bool isFixedValue = this.FindRule(zone, zones[input.TargetIndex], CorridorDemandClass.HOT)?.Mode == CorridorODPairRuleMode.FixedValue;

                    candidates.Add(new DemandRecord
                    {
                        ZoneIndex = index,
                        InputId = input.Id,
                        Cost = route.Item2,
                        IsObserved = pairValue > 0d && !isFixedValue,
                        IsLocked = isFixedValue || this.IsPairConnected(index, input.TargetIndex, zoneIndices),
                        Source = isFixedValue ? StringTable.Lookup(114328942) : pairValue > 0d ? StringTable.Lookup(114328851) : this.GetSegmentModeLabel(zone),
                        Weight = pairValue > 0d ? pairValue : this.GetSegmentWeight(zone)
                    });
                }

                // Candidates are filtered per zone, so a zone with no routable target adds
                // nothing.
                AddFlowsWithFallback(candidates, demands, odNetwork);
            }

            return demands;
        }

        /// <summary>
        /// Mirrors BuildForwardDemands for destination zones, with routes, exclusions, pair values
        /// and rules looked up from the input's target zone to this zone.
        /// </summary>
        private List<DemandRecord> BuildBackwardDemands(IList<RouteNode> zones, IList<RoutePathBuilder> inputs, int?[] zoneIndices, CorridorNetwork odNetwork)
        {
            var demands = new List<DemandRecord>();

            foreach (RoutePathBuilder input in inputs.Where(p => p.TargetIndex < 0))
            {
                demands.Add(new DemandRecord { ZoneIndex = -1, InputId = input.Id, Weight = 1d, Cost = 0d });
            }

            for (int index = 0; index < zones.Count; index++)
            {
                RouteNode zone = zones[index];

                if (zone == null || zone.IsInternalTransfer() || !zone.IsDestination() || zone.PathType == FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                var candidates = new List<DemandRecord>();

                foreach (RoutePathBuilder input in inputs.Where(p => p.TargetIndex >= 0))
                {
                    Tuple<List<long>, double> route = this.routeFinder.FindPath(zones[input.TargetIndex], zone, CorridorDemandClass.GeneralPurpose);

                    if (route.Item1.Count == 0)
                    {
                        continue;
                    }

                    if (this.IsPairExcluded(zones, input.TargetIndex, index, CorridorDemandClass.HOT))
                    {
                        continue;
                    }

                    double pairValue = this.GetPairValue(zones, input.TargetIndex, index, zoneIndices);
                    bool isFixedValue = this.FindRule(zones[input.TargetIndex], zone, CorridorDemandClass.HOT)?.Mode == CorridorODPairRuleMode.FixedValue;

                    candidates.Add(new DemandRecord
                    {
                        ZoneIndex = index,
                        InputId = input.Id,
                        Cost = route.Item2,
                        IsObserved = pairValue > 0d && !isFixedValue,
                        IsLocked = isFixedValue || this.IsPairConnected(input.TargetIndex, index, zoneIndices),
                        Source = isFixedValue ? StringTable.Lookup(114328942) : pairValue > 0d ? StringTable.Lookup(114328851) : this.GetSegmentModeLabel(zone),
                        Weight = pairValue > 0d ? pairValue : this.GetSegmentWeight(zone)
                    });
                }

                AddFlowsWithFallback(candidates, demands, odNetwork);
            }

            return demands;
        }

        /// <summary>
        /// Locked records are always kept. If any candidate is observed, all observed ones are kept
        /// too; otherwise only the lowest-cost candidate is added. Contains stops a record that is
        /// both locked and chosen from being added twice.
        /// </summary>
        private static void AddFlowsWithFallback(IList<DemandRecord> candidates, ICollection<DemandRecord> demands, CorridorNetwork odNetwork)
        {
            foreach (DemandRecord record in candidates.Where(r => r.IsLocked))
            {
                if (!demands.Contains(record))
                {
                    demands.Add(record);
                }
            }

            List<DemandRecord> observedRecords = candidates.Where(r => r.IsObserved).ToList();

            if (observedRecords.Count > 0)
            {
                foreach (DemandRecord record in observedRecords)
                {
                    if (!demands.Contains(record))
                    {
                        demands.Add(record);
                    }

                    // The count rises once for each observed record, even when that record was
                    // already added as locked.
                    odNetwork.ObservedPairCount++;
                }
            }
            else
            {
                // OrderBy is stable, so equal costs keep the earliest candidate; an empty
                // candidate list adds nothing.
                DemandRecord bestRecord = candidates.OrderBy(r => r.Cost).FirstOrDefault();

                if (bestRecord != null && !demands.Contains(bestRecord))
                {
                    demands.Add(bestRecord);
                }
            }
        }

        /// <summary>
        /// Splits each targeted input's volume across the demand records that use its id, in
        /// proportion to their weights, with negative weights treated as 0.
        /// </summary>
        private static void MarkPathUsage(IEnumerable<RoutePathBuilder> inputs, IList<DemandRecord> demands)
        {
            foreach (RoutePathBuilder input in inputs)
            {
                // Inputs without a volume and untargeted inputs keep their records' volumes as
                // they are.
                if (!input.Volume.HasValue || input.TargetIndex < 0)
                {
                    continue;
                }

                List<DemandRecord> matchingRecords = demands.Where(r => r.InputId == input.Id).ToList();

                if (matchingRecords.Count == 0)
                {
                    continue;
                }

                double totalWeight = matchingRecords.Sum(r => Math.Max(0d, r.Weight));

                foreach (DemandRecord record in matchingRecords)
                {
                    // Example: volume 300 with weights 2 and 1 gives 200 and 100; if all weights
                    // are 0 or less, two records get 150 each.
                    double share = totalWeight > 0d ? Math.Max(0d, record.Weight) / totalWeight : 1d / matchingRecords.Count;
                    record.Volume = input.Volume.Value * share;
                }
            }
        }
    }
}
