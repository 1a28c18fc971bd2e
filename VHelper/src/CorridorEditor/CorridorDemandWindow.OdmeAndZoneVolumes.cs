#pragma warning disable CS0067, CS0414, CS0169, CS0108
namespace CorridorEditor
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using ClosedXML.Excel;
    using VHelper;
    public sealed partial class CorridorDemandWindow : Window, INotifyPropertyChanged
    {
        private void ReloadCorridors()
        {
            bool corridorsChanged = false;
            if (VHelperFile.FreewayCorridors == null)
            {
                VHelperFile.FreewayCorridors = new List<FreewayCorridorDefinition>();
            }
            corridorsChanged = false;
            isCalculating = true;
            try
            {
                UnsubscribeAllCorridors();
                Corridors.Clear();
                foreach (FreewayCorridorDefinition corridor in VHelperFile.FreewayCorridors)
                {
                    if (corridor == null)
                    {
                        continue;
                    }
                    if (NormalizeCorridor(corridor))
                    {
                        corridorsChanged = true;
                    }
                    if (PathSynchronizer.Synchronize(corridor))
                    {
                        corridorsChanged = true;
                    }
                    Corridors.Add(corridor);
                    SubscribeCorridorEvents(corridor);
                }
                SelectedCorridor = Corridors.FirstOrDefault(candidate => candidate.Id == VHelperFile.SelectedFreewayCorridorId) ?? Corridors.FirstOrDefault();
            }
            finally
            {
                isCalculating = false;
            }
            if (corridorsChanged)
            {
                VHelperFile.FreewayCorridors = Corridors.ToList();
            }
            if (SelectedCorridor != null && VHelperFile.SelectedFreewayCorridorId != SelectedCorridor.Id)
            {
                VHelperFile.SelectedFreewayCorridorId = SelectedCorridor.Id;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler current = propertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(previous, value);
                    current = Interlocked.CompareExchange(ref propertyChangedHandler, combined, previous);
                }
                while ((object)current != (object)previous);
            }
            remove
            {
                PropertyChangedEventHandler current = propertyChangedHandler;
                PropertyChangedEventHandler previous;
                do
                {
                    previous = current;
                    PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)Delegate.Remove(previous, value);
                    current = Interlocked.CompareExchange(ref propertyChangedHandler, reduced, previous);
                }
                while ((object)current != (object)previous);
            }
        }
        public void SetDemandStatus(int current, int total) { DemandStatus = string.Format(StringTable.Lookup(114339315), current, total); WindowStatus = DemandStatus; }
        public void SetCongestionStatus(int count) { CongestionStatus = string.Format(StringTable.Lookup(114339104), count); WindowStatus = CongestionStatus; }

        public void SetOdmeProgress(int progress, string status) { IsODMERunning = true; ODMEProgress = progress; ODMEStatus = status ?? StringTable.Lookup(114339179); }

        private void ReportOdmeProgress(int iteration, int iterationCount, int iterationPercent, string message)
        {
            int totalSteps = Math.Max(1, iterationCount);
            int step = Math.Min(totalSteps, Math.Max(1, iteration));
            const int fullPercent = 100;
            int stepPercent = Math.Min(100, Math.Max(0, iterationPercent));
            double basePercent = (step - 1) * (double)100 / totalSteps;
            double stepShare = (double)100 / totalSteps;
            int overallPercent = (int)Math.Round(basePercent + stepShare * stepPercent / (double)100);
            if (step < totalSteps || stepPercent < fullPercent)
            {
                overallPercent = Math.Min(fullPercent - 1, overallPercent);
            }

            this.SetOdmeProgress(overallPercent, string.Format(StringTable.Lookup(114339146), step, totalSteps, message ?? StringTable.Lookup(114339179)));
        }
        public void OnOdmeCompleted(string message) { ODMEProgress = 100; IsODMERunning = false; ODMEStatus = message ?? StringTable.Lookup(114339503); if (meResultMatrixData == null) { ODMEResultMatrixStatus = StringTable.Lookup(114339513); } WindowStatus = ODMEStatus; UpdateGenerateButton(); }
        public void OnOdmeFailed(string message)
        {
            IsODMERunning = false;
            ODMEStatus = message ?? StringTable.Lookup(114339569);
            ODMEResultMatrixStatus = ODMEStatus;
            WindowStatus = ODMEStatus;
            UpdateGenerateButton();
            this.DisplayReport(ODMEStatus, true);
        }

        public void ApplyOdmeAssignment(IList<string> labels, double[,] values, bool[,] mask, double?[] rowTotals, double?[] columnTotals, bool isFinal)
        {
            isLoadingNetwork = true;
            try
            {
                demandData = new LabeledMatrix(labels, values, mask, rowTotals, columnTotals, isFinal);
                BuildDemandGrid();
                RefreshDemandTotals();
                RefreshPairDetails();
            }
            finally
            {
                isLoadingNetwork = false;
            }
        }

        public void ApplyOdmeResultMatrix(IList<string> labels, double[,] values, double[] rowTotals, double[] columnTotals)
        {
            meResultMatrixData = new LabeledMatrix(labels, values, null, ToNullableArray(rowTotals), ToNullableArray(columnTotals), true);
            BuildOdmeResultGrid();
        }

        private void SetZoneMatrix(IList<string> labels, double[,] values)
        {
            if (labels == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114339534));
            }

            if (values == null)
            {
                throw new ArgumentNullException(StringTable.Lookup(114339539));
            }

            int size = labels.Count;
            if (values.GetLength(0) != size || values.GetLength(1) != size)
            {
                throw new ArgumentException(StringTable.Lookup(114339544), StringTable.Lookup(114339429));
            }

            zoneNames = labels.ToList();
            demandMatrix = (double[,])values.Clone();
            BuildFeasibilityGrid();
        }

        private void RebuildFeasibilityMatrix()
        {
            RefreshCorridorZones(true);
            List<RouteNode> zones = GetZonesForSelectedClass(ShowEligibleFeasibilityZonesOnly);
            if (zones.Count == 0)
            {
                ResetFlowState();
                FeasibilityMatrixStatus = StringTable.Lookup(114339434);
                return;
            }

            if (routeFinder == null)
            {
                ResetFlowState();
                FeasibilityMatrixStatus = StringTable.Lookup(114339411);
                return;
            }

            List<string> labels = zones.Select(zone => zone.GetDisplayName()).ToList();
            double[,] feasibility = new double[zones.Count, zones.Count];
            for (int row = 0; row < zones.Count; row++)
            {
                RouteNode origin = zones[row];
                if (!origin.IsOrigin())
                {
                    continue;
                }

                for (int column = 0; column < zones.Count; column++)
                {
                    RouteNode destination = zones[column];
                    if (!destination.IsDestination() || origin.ZoneId == destination.ZoneId)
                    {
                        continue;
                    }

                    bool excluded = this.FindRule(origin, destination, SelectedCorridorDemandClass)?.Mode == CorridorODPairRuleMode.Excluded;
                    feasibility[row, column] = excluded || !this.IsPairReachable(origin, destination) ? 0 : 1;
                }
            }

            this.SetZoneMatrix(labels, feasibility);
            RefreshPairList();
            if (mainTabs != null)
            {
                mainTabs.SelectedItem = FeasibilityTab;
            }

            FeasibilityMatrixStatus = string.Format(
                StringTable.Lookup(114339727),
                zones.Count,
                SelectedVehicleClass?.Name ?? StringTable.Lookup(114339699),
                SelectedCorridorDemandClass,
                ShowEligibleFeasibilityZonesOnly ? StringTable.Lookup(114339679) : StringTable.Lookup(114339663));
        }

        private void ResetCorridorState()
        {
            CorridorODZones.Clear();
            routeFinder = null;
            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            ClearObservedFlowSnapshot();
            UpdateZoneMappingStatus();
            UpdateGenerateButton();
        }

        private void UpdateZoneMappingStatus()
        {
            if (this.IsArterialCorridorSelected() && CorridorODZones.Count > 0)
            {
                CorridorODZoneMappingStatus = corridorFilter ?? StringTable.Lookup(114335833);
                return;
            }

            if (CorridorODZones.Count == 0)
            {
                CorridorODZoneMappingStatus = StringTable.Lookup(114336239);
                return;
            }

            int unassignedCount = CorridorODZones.Count(zone => !zone.IsOrigin() && !zone.IsDestination());
            int bidirectionalCount = CorridorODZones.Count(zone => zone.IsOrigin() && zone.IsDestination());
            List<RouteNode> eligibleZones = GetSortedEligibleZones();
            string targetSummary = DescribeTargetCounts();
            if (unassignedCount == 0)
            {
                CorridorODZoneMappingStatus = string.Format(StringTable.Lookup(114336219), bidirectionalCount, targetSummary);
                return;
            }

            if (eligibleZones.Count == 0)
            {
                CorridorODZoneMappingStatus = string.Format(StringTable.Lookup(114336064), unassignedCount, bidirectionalCount, targetSummary);
                return;
            }

            CorridorODZoneMappingStatus = string.Format(
                StringTable.Lookup(114336450),
                eligibleZones.Count,
                unassignedCount,
                bidirectionalCount,
                targetSummary);
        }

        private List<RouteNode> GetSortedEligibleZones()
        {
            return CorridorODZones
                .Where(zone => zone != null && zone.IsOrigin() && zone.IsDestination())
                .OrderBy(zone => zone.Milepost)
                .ToList();
        }

        private string DescribeTargetCounts()
        {
            List<RouteNode> zones = GetZonesForSelectedClass(true);
            if (zones.Count == 0)
            {
                return StringTable.Lookup(114336707);
            }

            int matchedCount = zones.Count(zone => zone.IsOrigin() && zone.IsDestination());
            int remainingCount = zones.Count - matchedCount;
            return string.Format(StringTable.Lookup(114336729), DescribeCountTarget(SelectedCountTargetType), matchedCount, remainingCount);
        }

        private void ApplyCorridorAssignments()
        {
            if (this.IsArterialCorridorSelected())
            {
                RefreshZoneDemands();
                return;
            }

            OdmeResultStore = null;
            FeasibilityMatrixStore = null;
            VHelper.VISSIMNetwork network = networkHost?.networkProvider?.CurrentNetwork();
            VehicleClass targetType = SelectedCountTargetType;
            HashSet<long> expressLinkIds = GetExcludedLinkIds();
            bool includesExpressLanes = VehicleClassRules2.IncludesExpressLanes(SelectedCorridorDemandClass);
            int startTime = VHelperFile != null ? VHelperFile.WorkingPeriodStartTime : 0;

            foreach (RouteNode zone in CorridorODZones)
            {
                this.AssignZoneVolumes(network, zone, startTime, expressLinkIds);
                if (!includesExpressLanes && zone != null && (zone.IsInternalTransfer() || zone.PathType == FreewayPathType.ExpressLanes))
                {
                    zone.SetTargetVolume(null);
                    zone.Direction(StringTable.Lookup(114336517));
                    continue;
                }

                SetZoneVolume(network, zone, startTime, targetType, expressLinkIds);
            }

            AdjustCorridorDemand();
            if (targetType == VehicleClass.Express && includesExpressLanes)
            {
                ApplyExpressVolumes();
            }
            else if (targetType == VehicleClass.GeneralPurpose)
            {
                ApplyGeneralPurposeVolumes();
            }

            if (IntersectionDataGrid != null)
            {
                IntersectionDataGrid.Items.Refresh();
            }

            RefreshSummary();
        }

        private void ApplyExpressVolumes()
        {
            foreach (RouteNode zone in CorridorODZones)
            {
                if (zone == null || (!zone.IsOrigin() && !zone.IsDestination()))
                {
                    continue;
                }

                if (zone.Weight.HasValue)
                {
                    zone.SetTargetVolume(zone.Weight);
                    zone.Direction(StringTable.Lookup(114336619));
                }
                else
                {
                    zone.SetTargetVolume(null);
                    zone.Direction(!zone.IsInternalTransfer() && zone.PathType != VHelper.FreewayPathType.ExpressLanes
                        ? StringTable.Lookup(114336930)
                        : StringTable.Lookup(114336581));
                }
            }
        }

        private void ApplyGeneralPurposeVolumes()
        {
            foreach (RouteNode zone in CorridorODZones)
            {
                if (zone == null || (!zone.IsOrigin() && !zone.IsDestination()) || zone.IsInternalTransfer() || zone.PathType == FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                if (zone.Speed.HasValue)
                {
                    zone.SetTargetVolume(zone.Speed.Value);
                    zone.Direction(StringTable.Lookup(114336910));
                }
                else
                {
                    zone.SetTargetVolume(null);
                    zone.Direction(StringTable.Lookup(114336921));
                }
            }
        }

        private void AssignZoneVolumes(VHelper.VISSIMNetwork network, RouteNode zone, int startTime, HashSet<long> expressLinkIds)
        {
            if (zone == null)
            {
                return;
            }

            zone.Cost = null;
            zone.Speed = null;
            zone.Weight = null;
            if (TryFindZoneLinkVolume(network, zone, startTime, VehicleClass.Total, expressLinkIds, out int volume))
            {
                zone.Cost = volume;
            }

            if (TryFindZoneLinkVolume(network, zone, startTime, VehicleClass.GeneralPurpose, expressLinkIds, out volume))
            {
                zone.Speed = volume;
            }

            bool expressFound = false;
            if (zone.IsInternalTransfer() && network?.Connectors != null &&
                network.Connectors.TryGetValue(GetZoneLinkId(zone), out RoadSegment connector) && connector != null)
            {
                bool linkIsExpress = ContainsLinkId(connector.GetLinkId(), expressLinkIds);
                bool sourceIsExpress = ContainsLinkId(connector.GetSourceId(), expressLinkIds);
                bool entersExpress = !linkIsExpress && sourceIsExpress;
                bool leavesExpress = linkIsExpress && !sourceIsExpress;
                if (entersExpress || leavesExpress)
                {
                    expressFound = TryFindRoute(network, zone, connector, startTime,
                        VehicleClass.Express, expressLinkIds, entersExpress, out volume);
                }
            }

            if (!expressFound)
            {
                expressFound = TryFindZoneLinkVolume(network, zone, startTime,
                    VehicleClass.Express, expressLinkIds, out volume);
            }

            if (expressFound)
            {
                zone.Weight = volume;
            }

            RefreshZoneOutput(zone);
        }

        private static void SetZoneVolume(VISSIMNetwork network, RouteNode zone, int startTime, VehicleClass targetType, HashSet<long> expressLinkIds)
        {
            if (zone == null)
            {
                return;
            }

            zone.SetTargetVolume(null);
            if (!zone.IsOrigin() && !zone.IsDestination())
            {
                zone.Direction(StringTable.Lookup(114337009));
                return;
            }

            double? volume = targetType switch
            {
                VehicleClass.GeneralPurpose => zone.Speed,
                VehicleClass.Express => zone.Weight,
                _ => zone.Cost
            };
            if (volume.HasValue)
            {
                zone.SetTargetVolume(volume.Value);
                zone.Direction(StringTable.Lookup(114336962) + DescribeCountTarget(targetType) + StringTable.Lookup(114318631));
                return;
            }

            string message = StringTable.Lookup(114303260) + DescribeCountTarget(targetType);
            zone.Direction(message);
        }

        private static string DescribeCountTarget(VehicleClass targetType)
        {
            return targetType switch
            {
                VehicleClass.Truck => StringTable.Lookup(114336983),
                VehicleClass.GeneralPurpose => StringTable.Lookup(114336804),
                VehicleClass.Express => StringTable.Lookup(114336820),
                _ => StringTable.Lookup(114336771)
            };
        }

        private static bool TryFindZoneLinkVolume(VHelper.VISSIMNetwork network, RouteNode zone, int startTime, VehicleClass targetType, HashSet<long> expressLinkIds, out int volume)
        {
            volume = 0;
            if (network == null || zone == null)
            {
                return false;
            }

            long zoneLinkId = GetZoneLinkId(zone);
            bool isExpress = IsExpressLaneLink(zone, zoneLinkId, expressLinkIds);
            if (zone.IsInternalTransfer() && network.Connectors != null &&
                network.Connectors.TryGetValue(zoneLinkId, out RoadSegment connector) && connector != null)
            {
                long rampLinkId = 0;
                if (zone.IsDestination() && !zone.IsOrigin())
                {
                    rampLinkId = connector.GetSourceId();
                }
                else if (zone.IsOrigin() && !zone.IsDestination())
                {
                    rampLinkId = connector.GetLinkId();
                }

                if (rampLinkId > 0)
                {
                    volume = GetVolumeForPeriod(network.Links, rampLinkId, startTime, targetType,
                        isExpress || IsExpressLaneLink(zone, rampLinkId, expressLinkIds), out bool found);
                    if (found)
                    {
                        return true;
                    }
                }
            }

            if (TryFindLinkVolume(network, zoneLinkId, startTime, targetType, isExpress, out volume))
            {
                return true;
            }

            return zone.LinkId > 0 && zone.LinkId != zoneLinkId &&
                TryFindLinkVolume(network, zone.LinkId, startTime, targetType, isExpress || IsExpressLaneLink(zone, zone.LinkId, expressLinkIds), out volume);
        }

        private static bool TryFindLinkVolume(VHelper.VISSIMNetwork network, long linkId, int startTime, VehicleClass targetType, bool isExpress, out int volume)
        {
            volume = 0;
            if (network == null || linkId <= 0)
            {
                return false;
            }

            volume = GetVolumeForPeriod(network.Links, linkId, startTime, targetType, isExpress, out bool found);
            if (found)
            {
                return true;
            }

            volume = GetVolumeForPeriod(network.Connectors, linkId, startTime, targetType, isExpress, out found);
            return found;
        }

        private HashSet<long> GetExcludedLinkIds()
        {
            HashSet<long> linkIds = GetExpressLaneLinkIds();
            if (SelectedCorridor == null)
            {
                return linkIds;
            }

            if (SelectedCorridor.PathConnections != null)
            {
                foreach (FreewayPathConnectionDefinition connection in SelectedCorridor.PathConnections)
                {
                    if (!IsExpressLaneConnection(SelectedCorridor, connection))
                    {
                        continue;
                    }

                    AddLinkSequence(linkIds, connection.LinkConnectorSequence);
                }
            }

            return linkIds;
        }

        private HashSet<long> GetExpressLaneLinkIds()
        {
            HashSet<long> linkIds = new HashSet<long>();
            if (SelectedCorridor?.Paths == null)
            {
                return linkIds;
            }

            foreach (FreewayPathDefinition path in SelectedCorridor.Paths)
            {
                if (path == null || path.PathType != FreewayPathType.ExpressLanes)
                {
                    continue;
                }

                AddLinkSequence(linkIds, path.LinkConnectorSequence);
            }

            return linkIds;
        }

        private static void AddLinkSequence(HashSet<long> linkIds, string sequence)
        {
            if (linkIds == null)
            {
                return;
            }

            if (!TryParseLinkIds(sequence, out List<long> parsedIds))
            {
                return;
            }

            foreach (long linkId in parsedIds)
            {
                linkIds.Add(linkId);
            }
        }

        private static bool IsExpressLaneLink(RouteNode zone, long linkId, HashSet<long> expressLinkIds)
        {
            return zone?.PathType == FreewayPathType.ExpressLanes ||
                (expressLinkIds != null && expressLinkIds.Contains(linkId));
        }

        private List<RouteNode> GetZonesForSelectedClass(bool eligibleOnly)
        {
            return this.GetZonesForDemandClass(SelectedCorridorDemandClass, eligibleOnly);
        }

        private List<RouteNode> GetZonesForDemandClass(CorridorDemandClass demandClass, bool eligibleOnly)
        {
            bool includesExpressLanes = VehicleClassRules2.IncludesExpressLanes(demandClass);
            return CorridorODZones
                .Where(zone =>
                    zone != null &&
                    (!eligibleOnly || zone.NetworkEligible) &&
                    (includesExpressLanes || (!zone.IsInternalTransfer() && zone.PathType != FreewayPathType.ExpressLanes)))
                .OrderBy(zone => zone.Milepost)
                .ToList();
        }

        private static string DescribeZones(IList<RouteNode> zones, int limit)
        {
            if (zones == null || zones.Count == 0)
            {
                return string.Empty;
            }

            IEnumerable<string> names = zones.Take(limit).Select(zone => zone.GetDisplayName());
            string description = string.Join(StringTable.Lookup(114315561), names);
            if (zones.Count > limit)
            {
                description += StringTable.Lookup(114336784);
            }

            return description;
        }

        internal static List<RouteNode> BuildCorridorZones(VHelper.VISSIMNetwork network, CorridorPathSet pathSet, VHelper.VHelperFile vHelperFile)
        {
            Dictionary<int, RouteNode> zoneMap = new Dictionary<int, RouteNode>();
            LinkSetGroup linkSets = new LinkSetGroup(
                CollectLinkIds(network, pathSet, null),
                CollectLinkIds(network, pathSet, FreewayPathType.ExpressLanes),
                CollectConnectorLinkIds(network, pathSet, false),
                CollectConnectionLinkIds(network, pathSet, false),
                CollectConnectorLinkIds(network, pathSet, true),
                CollectConnectionLinkIds(network, pathSet, true));
            Dictionary<long, string> streetLightNames = BuildStreetLightNames(vHelperFile);
            int nextZoneId = int.MinValue;
            foreach (CorridorPath path in pathSet.Paths ?? Enumerable.Empty<CorridorPath>())
            {
                if (path == null || path.GetPathDefinition() == null || string.IsNullOrWhiteSpace(path.GetPathDefinition().LinkConnectorSequence))
                {
                    continue;
                }

                if (!TryParseLinkIds(path.GetPathDefinition().LinkConnectorSequence, out List<long> linkIds) || linkIds.Count == 0)
                {
                    continue;
                }

                AddLinkEndpointZones(network, path, linkIds, linkSets, streetLightNames,
                    zoneMap, ref nextZoneId);
                AddRampZones(network, path, linkSets,
                    streetLightNames, zoneMap, ref nextZoneId);
                AddEndpointZones(network, path, linkSets,
                    streetLightNames, zoneMap, ref nextZoneId);
            }

            AddPathConnectionZones(network, pathSet, linkSets, streetLightNames,
                zoneMap, ref nextZoneId);
            SplitExpressLaneZones(network, pathSet, linkSets, zoneMap, ref nextZoneId);

            var zones = zoneMap.Values.ToList();
            AssignGeneratedZones(vHelperFile, pathSet.GetDefinition(), zones);
            return zones.OrderBy(zone => zone.Milepost).ToList();
        }

        internal static void AssignGeneratedZones(VHelper.VHelperFile vHelperFile, FreewayCorridorDefinition corridor, IList<RouteNode> zones)
        {
            if (vHelperFile == null || corridor == null || zones == null)
            {
                return;
            }

            vHelperFile.MarkGeneratedZoneAssignmentsInactive(corridor.Id);
            Dictionary<int, RouteNode> zonesByMilepost = zones.GroupBy(zone => zone.Milepost).ToDictionary(group => group.Key, group => group.First());
            foreach (RouteNode zone in zones.OrderBy(BuildZoneLabel, StringComparer.Ordinal))
            {
                zone.Label(StringTable.Lookup(114336868) + corridor.Id.ToString(CultureInfo.InvariantCulture) + StringTable.Lookup(114325337) + BuildZoneLabel(zone));
                zone.IsEnabled = corridor.IsZoneKeyIncluded(zone.Label());
                string previousStreetLightZoneId = zone.StreetLightZoneId;
                GeneratedZoneAssignment assignment = vHelperFile.ResolveGeneratedZoneAssignment(
                    zone.Label(),
                    zone.StreetLightZoneId,
                    zone.Description);
                zone.ZoneId = assignment.ZoneId;
                zone.StreetLightZoneId = assignment.StreetLightZoneId;
                if (!string.IsNullOrWhiteSpace(previousStreetLightZoneId) &&
                    !string.Equals(previousStreetLightZoneId, assignment.StreetLightZoneId, StringComparison.OrdinalIgnoreCase))
                {
                    zone.Direction(StringTable.Lookup(114336884) + assignment.StreetLightZoneId + StringTable.Lookup(114336862) + previousStreetLightZoneId + StringTable.Lookup(114337159));
                }
            }

            foreach (RouteNode zone in zones)
            {
                int? pairedMilepost = zone.Grade();
                if (!pairedMilepost.HasValue)
                {
                    continue;
                }

                if (!zonesByMilepost.TryGetValue(pairedMilepost.Value, out RouteNode pairedZone))
                {
                    zone.SetPairedZoneId(null);
                    zone.Note(null);
                    continue;
                }

                zone.SetPairedZoneId(pairedZone.ZoneId);
                zone.Note(pairedZone.Label());
            }
        }

        private static string BuildZoneLabel(RouteNode zone)
        {
            string role = zone.Type == EndpointRole.Origin ? StringTable.Lookup(114337266) :
                zone.Type == EndpointRole.Destination ? StringTable.Lookup(114337252) :
                StringTable.Lookup(114337183);
            return string.Format(
                CultureInfo.InvariantCulture,
                StringTable.Lookup(114337221),
                zone.Kind == ConnectionScope.InternalTransfer ? StringTable.Lookup(114337036) : StringTable.Lookup(114337083),
                role,
                zone.LinkId,
                zone.Span(),
                zone.Group());
        }

        private static HashSet<long> CollectLinkIds(VHelper.VISSIMNetwork network, CorridorPathSet pathSet, FreewayPathType? pathType)
        {
            HashSet<long> linkIds = new HashSet<long>();
            foreach (CorridorPath path in pathSet.Paths ?? Enumerable.Empty<CorridorPath>())
            {
                if (pathType.HasValue && path?.GetPathDefinition()?.PathType != pathType.Value)
                {
                    continue;
                }

                if (path?.GetPathDefinition() != null)
                {
                    foreach (long linkId in ParseExistingLinkIds(network, path.GetPathDefinition().LinkConnectorSequence))
                    {
                        linkIds.Add(linkId);
                    }
                }

                if (path?.GetSegments() == null)
                {
                    continue;
                }

                foreach (VHelper.FreewaySegment segment in path.GetSegments())
                {
                    if (segment != null && segment.LinkID > 0)
                    {
                        linkIds.Add(segment.LinkID);
                    }
                }
            }

            return linkIds;
        }

    }
}
#pragma warning restore CS0067, CS0414, CS0169, CS0108
