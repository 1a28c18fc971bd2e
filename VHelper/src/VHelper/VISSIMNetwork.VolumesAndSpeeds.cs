/*
 * Exposes the network's distribution tables, routing lists and result rows as pass-through
 * properties over fields of this class, so callers read and replace the same shared objects.
 * PopulateAvailableTimePeriods turns each evaluation's start, end and interval into a deduplicated
 * list of period start times on a project settings object, and snaps each stored selection onto a
 * listed time. Geometry setup first invalidates routing and spatial caches, then rebuilds every
 * link's and connector's polyline, lane geometry, distance maps and bounding box; the R-tree is
 * built lazily afterwards from LinkConnectorsDict. Volume calculation resets demand and the
 * speed-display cache, clears errors, checks routings and hands off to AssignmentRunner. Speed
 * display is recomputed only when the time window or vehicle-type setting changes, unless forced.
 */
using RBush;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace VHelper {
    public partial class VISSIMNetwork {
        /// <summary>
        /// Returns and replaces the ConnectorSignalsById dictionary itself, so a change made
        /// through either name is seen through the other.
        /// </summary>
        public Dictionary<long, VehicleInput2> ParkingRoutingDecisions {
            get => ConnectorSignalsById;
            set => ConnectorSignalsById = value;
        }
        /// <summary>
        /// Widest lane count over all freeway segments. The empty check returns 0 because Max on an
        /// empty sequence would throw.
        /// </summary>
        public int SegmentMaxNumLanes {
            get {
                if (FreewaySegments.Count == 0)
                    return 0;
                return FreewaySegments.Max(segment => segment.NumLanes);
            }
        }
        /// <summary>
        /// This property and the two below only read and write the fields shown; setting one sets
        /// its backing field directly.
        /// </summary>
        public int ShortDistanceUnit {
            get => ZoneCount;
            set => ZoneCount = value;
        }
        public int SpeedUnit {
            get => LinkCount;
            set => LinkCount = value;
        }
        public int LongDistanceUnit {
            get => ConnectorCount;
            set => ConnectorCount = value;
        }

        /// <summary>
        /// The dictionaries and lists from here down are returned as live objects. Assigning a
        /// property replaces the field, so a reference a caller took earlier keeps pointing at the
        /// old object.
        /// </summary>
        public Dictionary<long, VISSIMSignalController> SignalControllers {
            get => SignalControllersById;
            set => SignalControllersById = value;
        }
        public Dictionary<int, SpeedProfile> SpeedDistributions {
            get => ScenarioTimesById;
            set => ScenarioTimesById = value;
        }
        private Dictionary<int, DistributionStatistics> timeDistributionMap = new Dictionary<int, DistributionStatistics>();
        public Dictionary<int, DistributionStatistics> TimeDistributions {
            get => timeDistributionMap;
            set => timeDistributionMap = value;
        }
        public Dictionary<int, NamedItemGroup> ColorDistributions {
            get => LaneGroupsById;
            set => LaneGroupsById = value;
        }
        public Dictionary<int, IdNamePair> OccupancyDistributions {
            get => PlatoonsById;
            set => PlatoonsById = value;
        }
        public Dictionary<int, RouteGroup> Model2D3DDistributions {
            get => ParkingSpacesById;
            set => ParkingSpacesById = value;
        }
        public Dictionary<int, DetectorGroup> Models2D3D {
            get => BusRoutesById;
            set => BusRoutesById = value;
        }
        public Dictionary<int, TimingProfile> DistanceDistributions {
            get => SurveyPointsById;
            set => SurveyPointsById = value;
        }

        /// <summary>
        /// PopulateAvailableTimePeriods copies these three start-time lists, without duplicates,
        /// into the project settings. MovePartialRoutings_InpFormat appends to the partial list.
        /// </summary>
        public List<int> StaticRoutingStartTimes {
            get => RemovedLinkIds;
            set => RemovedLinkIds = value;
        }
        public List<int> PartialRoutingStartTimes {
            get => RemovedNodeIds;
            set => RemovedNodeIds = value;
        }
        public List<int> ParkingRoutingStartTimes {
            get => RemovedZoneIds;
            set => RemovedZoneIds = value;
        }
        /// <summary>
        /// The order of this list sets the order of the values returned by GetTravelTimesAlongPath.
        /// </summary>
        public List<TravelTimeMeasurement> Sorted_TTM_alongPath {
            get => TravelTimeBuffer;
            set => TravelTimeBuffer = value;
        }
        public InrixSpeedHeatmapData InrixSpeedHeatmap {
            get => SpeedHeatmap;
            set => SpeedHeatmap = value;
        }
        private Dictionary<long, Route> dtaPathMap = new Dictionary<long, Route>();
        public Dictionary<long, Route> DTAPathDict {
            get => dtaPathMap;
            set => dtaPathMap = value;
        }

        /// <summary>
        /// Collects the lane-change distance distribution ids that apply to the segment: its own
        /// LaneChangeDistanceDistributionID and every positive value from Counts(). It then gathers
        /// candidate lengths: the fixed LaneChangeDistance when the segment has no own
        /// distribution, plus the smallest and largest key of each known, non-empty distribution.
        /// The result stores the smallest length through Sum, the largest through SumSquares and
        /// the sorted ids through Buckets. Example: fixed distance 200 and one distribution keyed
        /// 150 to 400 give 150 and 400.
        /// </summary>
        internal DelayAccumulator ComputeLaneChangeDistanceRange(SegmentProfile demandNetwork) {
            List<double> searchLengths = new List<double>();
            // A set, so an id that appears both on the segment and in Counts() is looked up only
            // once.
            HashSet<int> ffssDistributionIDs = new HashSet<int>();

            if (demandNetwork.LaneChangeDistanceDistributionID > 0) {
                ffssDistributionIDs.Add(demandNetwork.LaneChangeDistanceDistributionID);
            }

            foreach (int potentialFFSSDistributionID in demandNetwork.Counts().Values) {
                if (potentialFFSSDistributionID > 0) {
                    ffssDistributionIDs.Add(potentialFFSSDistributionID);
                }
            }

            // The fixed distance counts only when the segment has no distribution of its own. Ids
            // found through Counts() do not suppress it.
            if (demandNetwork.LaneChangeDistanceDistributionID <= 0) {
                searchLengths.Add(demandNetwork.LaneChangeDistance);
            }

            foreach (int ffssDistributionID in ffssDistributionIDs) {
                // An id that is missing from DistanceDistributions, or that has no values, adds no
                // lengths. Its id still goes into the bucket list below.
                if (DistanceDistributions.TryGetValue(ffssDistributionID, out TimingProfile freewayFSSDistribution) &&
                    freewayFSSDistribution.GetValues().Count > 0) {
                    searchLengths.Add(freewayFSSDistribution.GetMinKey());
                    searchLengths.Add(freewayFSSDistribution.GetMaxKey());
                }
            }

            // Fallback for a segment whose own id matched no distribution with values. It keeps
            // Min and Max below from running on an empty list, which would throw.
            if (searchLengths.Count == 0) {
                searchLengths.Add(demandNetwork.LaneChangeDistance);
            }

            DelayAccumulator range = new DelayAccumulator();
            range.Sum = searchLengths.Min();
            range.SumSquares = searchLengths.Max();
            // Ids are sorted ascending so the bucket list does not depend on HashSet enumeration
            // order.
            range.Buckets = ffssDistributionIDs.OrderBy(distributionID => distributionID).ToList();
            return range;
        }

        /// <summary>
        /// Each list property below returns the Rows of one section of Results as the live list,
        /// not a copy.
        /// </summary>
        public NetworkData Results {
            get => NetworkBuilderInstance;
        }
        public List<DetectorSummary> DCMResultsList {
            get => (List<DetectorSummary>)Results.GetZones().GetRows();
        }
        public List<LaneSampleRecord> LinkEvalResultsList {
            get => (List<LaneSampleRecord>)Results.Links.GetRows();
        }
        public List<QueueCounterRecord> NodeResultsList {
            get => (List<QueueCounterRecord>)Results.GetNodes().GetRows();
        }
        public List<RunSummary> QueueCounterResultsList {
            get => (List<RunSummary>)Results.GetConnectors().GetRows();
        }
        public List<SimulationRecord> TravelTimeResultsList {
            get => (List<SimulationRecord>)Results.GetRunRows().GetRows();
        }
        public List<SimulationSummary> VehicleNetPerformanceResultsList {
            get => (List<SimulationSummary>)Results.GetResultRows().GetRows();
        }
        public List<FileHeader> SimulationEvalResultsList {
            get => (List<FileHeader>)Results.GetDataRows().GetRows();
        }

        public SimulationRecord GetAverageTravelTimeResult(long id, int startTime) {
            return Results.FindRun(id, startTime);
        }

        /// <summary>
        /// Returns one entry per measurement, in Sorted_TTM_alongPath order. An entry is null when
        /// no run record exists for that id at startTime, so positions stay aligned with the
        /// measurements. The list is empty when no measurements are set.
        /// </summary>
        public List<double?> GetTravelTimesAlongPath(int startTime) {
            List<double?> travelTimes = new List<double?>();
            if (Sorted_TTM_alongPath == null)
                return travelTimes;

            foreach (TravelTimeMeasurement measurement in Sorted_TTM_alongPath) {
                travelTimes.Add(GetAverageTravelTimeResult(measurement.ID, startTime)?.TravelTime);
            }
            return travelTimes;
        }

        /// <summary>
        /// All path data lives in Results.GetSettings(). Each setter calls the SetFlagTable (path 1) or
        /// SetAltFlagTable (path 2) overload that matches the value's type.
        /// </summary>
        public double VehicleRecordPath1Distance {
            get => Results.GetSettings().GetBaseValue();
            set => Results.GetSettings().SetBaseValue(value);
        }
        public double VehicleRecordPath2Distance {
            get => Results.GetSettings().GetScaleValue();
            set => Results.GetSettings().SetScaleValue(value);
        }
        public Dictionary<long, Dictionary<float, double>> VehicleRecordsPath1 {
            get => Results.GetSettings().GetValueTable();
            set => Results.GetSettings().SetFlagTable(value);
        }
        public Dictionary<long, Dictionary<float, double>> VehicleRecordsPath2 {
            get => Results.GetSettings().GetAltValueTable();
            set => Results.GetSettings().SetAltFlagTable(value);
        }
        public Dictionary<long, bool> VehiclRecordIsStart_to_EndPath1 {
            get => Results.GetSettings().GetFlagTable();
            set => Results.GetSettings().SetFlagTable(value);
        }
        public Dictionary<long, bool> VehicleRecordIsStart_to_EndPath2 {
            get => Results.GetSettings().GetAltFlagTable();
            set => Results.GetSettings().SetAltFlagTable(value);
        }
        public Dictionary<string, double> SignalGroupsLocationPath1 {
            get => Results.GetSettings().GetWeights();
            set => Results.GetSettings().SetFlagTable(value);
        }
        public Dictionary<string, double> SignalGroupsLocationPath2 {
            get => Results.GetSettings().GetAltWeights();
            set => Results.GetSettings().SetAltFlagTable(value);
        }
        public Dictionary<string, SortedList<float, string>> SignalGroupsRecordPath1 {
            get => Results.GetSettings().GetLabels();
            set => Results.GetSettings().SetFlagTable(value);
        }
        public Dictionary<string, SortedList<float, string>> SignalGroupsRecordPath2 {
            get => Results.GetSettings().GetAltLabels();
            set => Results.GetSettings().SetAltFlagTable(value);
        }

        /// <summary>
        /// Keeps only records whose StartTime equals startTime, from nodes whose id is in nodeIds.
        /// Output order follows the Nodes enumeration, then each node's record order. List.Contains
        /// is linear, so the cost grows with node count times id count.
        /// </summary>
        private List<QueueCounterRecord> GetNodeResultsAtTime(List<long> nodeIds, int startTime) {
            List<QueueCounterRecord> nodeResults = new List<QueueCounterRecord>();
            foreach (Intersection node in Nodes.Values) {
                if (nodeIds.Contains(node.ID)) {
                    foreach (QueueCounterRecord result in Results.GetNodes().GetTurnsForNode(node.ID).Values) {
                        if (result.StartTime == startTime) {
                            nodeResults.Add(result);
                        }
                    }
                }
            }
            return nodeResults;
        }

        /// <summary>
        /// Appends each 2D point as a Coordinate with z 0 after the link's existing 3D points
        /// without clearing them, then sets this network on the link.
        /// </summary>
        public void InsertLinkConnectorCoordinates(LinkModel link, List<System.Windows.Point> pts) {
            foreach (var pt in pts) {
                Coordinate new_pt = new Coordinate(pt.X, pt.Y, 0);

                link.GetPoints3D().Add(new_pt);
            }

            link.SetNetwork(this);
        }

        /// <summary>
        /// This function calculates the available time periods in the vhelper file, generating the dropdown list for users to choose
        /// </summary>
        /// <exception cref="ArgumentNullException"></exception>
        public void PopulateAvailableTimePeriods(VHelperFile projectSettings) {
            // The check runs before any list is cleared, so a null argument leaves nothing
            // half-reset.
            if (projectSettings == null)
                throw new ArgumentNullException(nameof(projectSettings));

            // All eight lists are cleared first, so repeated calls rebuild them instead of
            // appending to the previous results.
            projectSettings.RoutingStartTimes.Clear();
            projectSettings.PartialRoutingStartTimes.Clear();
            projectSettings.ParkingRoutingStartTimes.Clear();
            projectSettings.QueueCounterStartTimes.Clear();
            projectSettings.DataCollectionStartTimes.Clear();
            projectSettings.LinkEvalStartTimes.Clear();
            projectSettings.NodeEvalStartTimes.Clear();
            projectSettings.TravelTimeStartTimes.Clear();

            // The routing start-time lists are copied in first-seen order, with duplicates
            // dropped.
            foreach (int time in this.StaticRoutingStartTimes) {
                if (!projectSettings.RoutingStartTimes.Contains(time)) {
                    projectSettings.RoutingStartTimes.Add(time);
                }
            }
            foreach (int time in this.PartialRoutingStartTimes) {
                if (!projectSettings.PartialRoutingStartTimes.Contains(time)) {
                    projectSettings.PartialRoutingStartTimes.Add(time);
                }
            }
            foreach (int time in this.ParkingRoutingStartTimes) {
                if (!projectSettings.ParkingRoutingStartTimes.Contains(time)) {
                    projectSettings.ParkingRoutingStartTimes.Add(time);
                }
            }

            // A non-positive interval would keep the loop below from ever reaching endTime. The
            // 3600 default is written back into VISSIMEval, so it persists after this call.
            if (this.VISSIMEval.DataCollectionInterval <= 0)
                this.VISSIMEval.DataCollectionInterval = 3600;

            // Periods run from the start time up to, but not including, the smaller of the end
            // time and SimPeriod. Example: start 0, end 7200, SimPeriod 5400, interval 1800 give
            // 0, 1800 and 3600. A start at or past endTime leaves the list empty.
            int endTime = Math.Min(this.VISSIMEval.DataCollectionEndTime, VISSIMSimuSetting.SimPeriod);
            for (int time = this.VISSIMEval.DataCollectionStartTime; time < endTime; time += this.VISSIMEval.DataCollectionInterval) {
                if (!projectSettings.DataCollectionStartTimes.Contains(time))
                    projectSettings.DataCollectionStartTimes.Add(time);
            }
            // A stored selection that is not one of the generated periods is moved to the first
            // period. When no periods exist, the selection is left unchanged.
            if (projectSettings.DataCollectionStartTimes.Count > 0 && !projectSettings.DataCollectionStartTimes.Contains(projectSettings.DataCollectionStartTime))
                projectSettings.DataCollectionStartTime = projectSettings.DataCollectionStartTimes[0];


            // Queue counters use the same interval default, clamping and selection snapping.
            if (this.VISSIMEval.QueueInterval <= 0)
                this.VISSIMEval.QueueInterval = 3600;

            endTime = Math.Min(this.VISSIMEval.QueueEndTime, VISSIMSimuSetting.SimPeriod);
            for (int time = this.VISSIMEval.QueueStartTime; time < endTime; time += this.VISSIMEval.QueueInterval) {
                if (!projectSettings.QueueCounterStartTimes.Contains(time))
                    projectSettings.QueueCounterStartTimes.Add(time);
            }
            if (projectSettings.QueueCounterStartTimes.Count > 0 && !projectSettings.QueueCounterStartTimes.Contains(projectSettings.QueueCounterEvalStartTime))
                projectSettings.QueueCounterEvalStartTime = projectSettings.QueueCounterStartTimes[0];

            // Link evaluation uses the same pattern.
            if (this.VISSIMEval.LinkEvalInterval <= 0)
                this.VISSIMEval.LinkEvalInterval = 3600;

            endTime = Math.Min(this.VISSIMEval.LinkEvalEndTime, VISSIMSimuSetting.SimPeriod);
            for (int time = this.VISSIMEval.LinkEvalStartTime; time < endTime; time += this.VISSIMEval.LinkEvalInterval) {
                if (!projectSettings.LinkEvalStartTimes.Contains(time))
                    projectSettings.LinkEvalStartTimes.Add(time);
            }

            if (projectSettings.LinkEvalStartTimes.Count > 0 && !projectSettings.LinkEvalStartTimes.Contains(projectSettings.LinkEvalStartTime))
                projectSettings.LinkEvalStartTime = projectSettings.LinkEvalStartTimes[0];


            // Node evaluation uses the same pattern.
            if (this.VISSIMEval.NodeEvalInterval <= 0)
                this.VISSIMEval.NodeEvalInterval = 3600;

            endTime = Math.Min(this.VISSIMEval.NodeEvalEndTime, VISSIMSimuSetting.SimPeriod);
            for (int time = this.VISSIMEval.NodeEvalStartTime; time < endTime; time += this.VISSIMEval.NodeEvalInterval) {
                if (!projectSettings.NodeEvalStartTimes.Contains(time))
                    projectSettings.NodeEvalStartTimes.Add(time);
            }
            if (projectSettings.NodeEvalStartTimes.Count > 0 && !projectSettings.NodeEvalStartTimes.Contains(projectSettings.NodeEvalStartTime))
                projectSettings.NodeEvalStartTime = projectSettings.NodeEvalStartTimes[0];


            // Travel time uses the same pattern. Its selection is stored in TTStartTime.
            if (this.VISSIMEval.TravelTimeInterval <= 0)
                this.VISSIMEval.TravelTimeInterval = 3600;

            endTime = Math.Min(this.VISSIMEval.TravelTimeEndTime, VISSIMSimuSetting.SimPeriod);
            for (int time = this.VISSIMEval.TravelTimeStartTime; time < endTime; time += this.VISSIMEval.TravelTimeInterval) {
                if (!projectSettings.TravelTimeStartTimes.Contains(time))
                    projectSettings.TravelTimeStartTimes.Add(time);
            }

            if (projectSettings.TravelTimeStartTimes.Count > 0 && !projectSettings.TravelTimeStartTimes.Contains(projectSettings.TTStartTime))
                projectSettings.TTStartTime = projectSettings.TravelTimeStartTimes[0];

        }

        /// <summary>
        /// Applies the file as project settings, or a fresh default VHelperFile when it is null. It
        /// then copies each behavior's capacity from BehaviorCap, skipping behaviors whose
        /// carFollowModType is EXTERNAL in any letter case. Behaviors with no BehaviorCap entry
        /// keep their current capacity.
        /// </summary>
        public void ReadFromVHelperFile(VHelperFile vHelperFile) {
            this.SetProjectSettings(vHelperFile ?? new VHelperFile());
            foreach (var behavior in this.DrivingBehaviorTypes) {
                if (!string.Equals(behavior.Value.carFollowModType, "EXTERNAL", StringComparison.CurrentCultureIgnoreCase)) {
                    if (vHelperFile != null && vHelperFile.BehaviorCap.ContainsKey(behavior.Key)) {
                        behavior.Value.Capacity = vHelperFile.BehaviorCap[behavior.Key];
                    }
                }
            }
        }

        /// <summary>
        /// Clear the volume on links and connectors. Useful to clear imported volume (2020 and 2021).
        /// </summary>
        public void ClearVolumeByVehicleType() {
            // Resets the per-vehicle-type maps on every link and connector from the current
            // VehicleTypes list.
            foreach (LinkGeometry link in Links.Values) {
                link.ResetOwnVolumeVehicleTypes(VehicleTypes);
            }

            foreach (SegmentProfile conn in Connectors.Values) {
                conn.ResetOwnVolumeVehicleTypes(VehicleTypes);
            }
        }

        /// <summary>
        /// Links are rebuilt before connectors. Each step invalidates the routing and spatial
        /// caches itself.
        /// </summary>
        public void SetupCenterLinePoints() {
            SetupLinksCenterLinePoints();
            SetupConnectorsCenterLinePoints();
        }

        public void SetupLinksCenterLinePoints() {
            // Caches built from the old geometry are dropped before any link changes.
            InvalidateRoutingAndSpatialCaches();

            foreach (LinkGeometry link in Links.Values) {

                // The steps follow a fixed order. The polyline is filled from the 3D points, then
                // lane geometries, distance maps and lane distance maps are built in turn. Each
                // build follows a reset of its container (SetPolyline, SetLaneShapes, SetDistancePoints,
                // SetLaneDistanceMaps). The bounding box is
                // updated last.
                link.SetPolyline(new List<System.Windows.Point>());
                foreach (Coordinate pt in link.GetPoints3D()) {
                    link.GetPolyline().Add(pt.ToPoint());

                }

                link.SetLaneShapes(new List<List<System.Windows.Point>>());
                // Links always build lane geometries with both flags false.
                link.BuildLaneGeometries(false, false);
                link.SetDistancePoints(new SortedList<double, System.Windows.Point>());
                link.BuildDistanceMaps();
                link.SetLaneDistanceMaps(new List<SortedList<double, System.Windows.Point>>());
                link.BuildLaneDistanceMaps();
                link.UpdateBoundingBox();
            }

        }

        public void SetupConnectorsCenterLinePoints() {
            InvalidateRoutingAndSpatialCaches();

            foreach (SegmentProfile conn in Connectors.Values) {
                conn.SetPolyline(new List<System.Windows.Point>());
                foreach (Coordinate pt in conn.GetPoints3D()) {
                    conn.GetPolyline().Add(pt.ToPoint());
                }

                conn.SetLaneShapes(new List<List<System.Windows.Point>>());

                // Connectors differ from links only here. The first flag is true when the file is
                // not in the new XML format, and the second is always true.
                conn.BuildLaneGeometries(!IsNewXMLFormat, true);

                conn.SetDistancePoints(new SortedList<double, System.Windows.Point>());
                conn.BuildDistanceMaps();
                conn.SetLaneDistanceMaps(new List<SortedList<double, System.Windows.Point>>());
                conn.BuildLaneDistanceMaps();
                conn.UpdateBoundingBox();
            }
        }

        /// <summary>
        /// Does nothing while RTree is non-null. The index therefore holds the links and connectors
        /// that were in LinkConnectorsDict when it was bulk-loaded.
        /// </summary>
        public void EnsureSpatialIndexBuilt() {
            if (RTree == null) {
                RTree = new RBush<LinkModel>();
                RTree.BulkLoad(LinkConnectorsDict.Values);
            }
        }

        /// <summary>
        /// Recomputes the midpoint of every link and connector from its current geometry.
        /// </summary>
        public void SetLinkConnectors_Label_Point_Vector() {
            foreach (LinkModel conn in LinkConnectorsDict.Values) {
                conn.ComputeMidpoint();
            }
        }

        /// <summary>
        /// There are 2 ways to specify partial link choice decisions: link+link, or link+destination name. This function will move partial routing decisions from <see cref="StaticRoutingDecisions"/> to <see cref="PartialRoutingDecisions"/>.
        /// </summary>
        public void MovePartialRoutings_InpFormat() {
            // For each Partial-type static decision not yet in PartialRoutingDecisions, every id
            // from GetRouteIds is merged, without duplicates, into the decision's own GetTurnIds
            // and into PartialRoutingStartTimes. The loop variable is named time.
            foreach (KeyValuePair<long, VehicleInput2> rd in StaticRoutingDecisions) {
                if (rd.Value.RoutingType == RoutingEnums.ZoneType.Partial) {
                    if (!PartialRoutingDecisions.ContainsKey(rd.Key)) {
                        var ptrd = rd.Value;
                        foreach (int time in ptrd.GetRouteIds()) {
                            if (!ptrd.GetTurnIds().Contains(time))
                                ptrd.GetTurnIds().Add(time);
                            if (!PartialRoutingStartTimes.Contains(time))
                                PartialRoutingStartTimes.Add(time);
                        }

                        // The same decision object is added, not a copy, so the turn-id changes
                        // above are seen under both dictionaries.
                        PartialRoutingDecisions.Add(rd.Key, rd.Value);
                    }
                }
            }

            // Removal runs as a second pass because removing from StaticRoutingDecisions while the
            // first loop enumerates it would throw. A Partial static decision whose key already
            // existed in PartialRoutingDecisions is also removed here, without being merged.
            foreach (KeyValuePair<long, VehicleInput2> rd in PartialRoutingDecisions) {
                if (StaticRoutingDecisions.ContainsKey(rd.Key) && StaticRoutingDecisions[rd.Key].RoutingType == RoutingEnums.ZoneType.Partial) {
                    StaticRoutingDecisions.Remove(rd.Key);
                }
            }
        }

        /// <summary>
        /// Public entry point that runs the calculation with no related periods and no HOV cache.
        /// </summary>
        public void CalculateVolume(SignalTimings period, IProgress<int> progress, System.Threading.CancellationToken cancellationToken) {
            RunVolumeCalculation(period, null, progress, cancellationToken, null);
        }

        /// <summary>
        /// Runs the steps in order: demand reset, one cancellation check, log entry, progress at 2,
        /// error cleanup and routing check. The assignment core then runs with its segment flag set
        /// to false.
        /// </summary>
        internal void RunVolumeCalculation(SignalTimings period, IReadOnlyList<SignalTimings> relatedPeriods, IProgress<int> progress, CancellationToken cancellationToken, FileOptions2 hovCache) {
            ResetDemand();

            // Cancellation is checked after the reset, so a cancelled call still leaves Demand
            // null and the speed cache cleared.
            cancellationToken.ThrowIfCancellationRequested();

            DiagnosticLog.Info($"Calculating Volume from {period.GetMinGreen()} with duration {period.GetMaxGreen()}");
            progress?.Report(2);

            RemoveErrorMessagesLocked();
            this.CheckCoding_Routings(null, IssueSeverity.Spatial_Routing);
            AssignmentRunner.RunAssignmentCore(this, period, relatedPeriods, false, progress, cancellationToken, hovCache);
        }

        public void CalculateVolumeEachSegment(SignalTimings period, IProgress<int> progress, System.Threading.CancellationToken cancellationToken) {
            RunSegmentVolumeCalculation(period, null, progress, cancellationToken, null);
        }

        /// <summary>
        /// Same sequence as RunVolumeCalculation, except that it builds the navigation graph first
        /// and passes true to the assignment core.
        /// </summary>
        internal void RunSegmentVolumeCalculation(SignalTimings period, IReadOnlyList<SignalTimings> relatedPeriods, IProgress<int> progress, CancellationToken cancellationToken, FileOptions2 hovCache) {
            ResetDemand();

            cancellationToken.ThrowIfCancellationRequested();

            DiagnosticLog.Info($"Calculating Volume each segment from {period.GetMinGreen()} with duration {period.GetMaxGreen()}");
            progress?.Report(2);

            RemoveErrorMessagesLocked();
            this.CheckCoding_Routings(null, IssueSeverity.Spatial_Routing);
            this.EnsureNavigationGraphBuilt();
            AssignmentRunner.RunAssignmentCore(this, period, relatedPeriods, true, progress, cancellationToken, hovCache);
        }

        /// <summary>
        /// Clearing the speed cache makes the next UpdateSpeedDisplay recompute even for the same
        /// window.
        /// </summary>
        internal void ResetDemand() {
            Demand = null;
            ClearSpeedDisplayCache();
        }

        /// <summary>
        /// Empties each link's and connector's demand entries. It points route end markers, vehicle
        /// inputs, parking lots and static routing decisions back at this network, and stores
        /// demand only after all of that is done.
        /// </summary>
        internal void ApplyDemand(VehicleInputData demand) {
            if (demand == null) {
                throw new ArgumentNullException(nameof(demand));
            }

            foreach (LinkModel LC in LinkConnectorsDict.Values) {
                LC.GetDemandEntries().Clear();
                foreach (VISSIMRouteEndMarker Re in LC.GetRouteEndMarkers()) {
                    Re.DemandNetwork = this;
                }
            }

            foreach (VehicleInput RI in VehicleInputs.Values) {
                RI.SetNetwork(this);
            }

            foreach (VISSIMParkingLot PL in ParkingLots.Values) {
                PL.DemandNetwork = this;
            }

            foreach (VehicleInput2 RD in StaticRoutingDecisions.Values) {
                RD.SetNetwork(this);
            }

            Demand = demand;
        }

        /// <summary>
        /// True when the two decisions have at least one vehicle type id in common. A class of
        /// "All" on either side expands to every vehicle type.
        /// </summary>
        private bool ShareVehicleType(VehicleInput2 rd, VehicleInput2 rd_ct) {
            List<int> base_vehicles = GetVehicleTypeIds(rd);
            List<int> vehicles = GetVehicleTypeIds(rd_ct);

            var intersection = base_vehicles.Intersect(vehicles);
            if (intersection.Any()) {
                return true;
            }

            return false;

        }

        /// <summary>
        /// An "All" entry anywhere means every id in VehicleTypes. Otherwise each entry is
        /// converted to a class number and the vehicles of the known classes are united. Example:
        /// classes 10 with {1,2} and 20 with {2,3} give {1,2,3}.
        /// </summary>
        private List<int> GetVehicleTypeIds(VehicleInput2 rd) {
            List<int> vehicles = new List<int>();
            if (rd.VehicleClass.Contains("All")) {
                foreach (VISSIMVehicleType veh in VehicleTypes) {
                    vehicles.Add(veh.ID);
                }
            } else {
                foreach (var item in rd.VehicleClass) {
                    // Convert.ToInt32 throws on an entry that is not numeric, which ends the whole
                    // lookup.
                    int class_number = Convert.ToInt32(item);


                    if (VehicleClasses.ContainsKey(class_number)) {
                        List<int> veh = VehicleClasses[class_number].AllowedIds;

                        vehicles = vehicles.Union(veh).Distinct().ToList();
                    } else {
                        // An unknown class number is recorded as an issue and skipped, so the
                        // remaining classes still count.
                        AppUtilities.AddIssueRecord(this, $"Undefined vehicle class number {class_number} in file: Routing Decision {rd.ID}", "not recoginized vehicle class ", string.Empty, default(System.Windows.Point), null, null, null, null, null, false, null, default(IssueSeverity), null);
                    }
                }
            }

            return vehicles;

        }

        /// <summary>
        /// Returns the largest total vehicle-type volume over all links. The result is 0 when there
        /// are no links or no positive volumes, because the running value starts at 0.
        /// </summary>
        public double GetMaxDemandVolume() {
            double maxAbsDifference = 0;
            foreach (KeyValuePair<long, LinkGeometry> Item in Links) {
                double currentLinkVolume = Item.Value.GetTotalVolumeOfVehicleTypes();
                if (maxAbsDifference < currentLinkVolume) {
                    maxAbsDifference = currentLinkVolume;
                }
            }

            return maxAbsDifference;
        }

        /// <summary>
        /// Returns the largest absolute gap between a link's vehicle-type total and its own total
        /// volume. Example: 1200 against 1000 gives 200.
        /// </summary>
        public double GetMaxAbsDifference_Demand_UserDefined() {
            double maxAbsDifference = 0;
            foreach (KeyValuePair<long, LinkGeometry> Item in Links) {
                double currentLinkVolume = Item.Value.GetTotalVolumeOfVehicleTypes();
                double currentLinkPeakAverageVolume = Item.Value.GetOwnTotalVolume();
                double volumeDifference = Math.Abs(currentLinkVolume - currentLinkPeakAverageVolume);
                if (maxAbsDifference < volumeDifference) {
                    maxAbsDifference = volumeDifference;
                }
            }

            return maxAbsDifference;
        }


        /// <summary>
        /// Same scan as GetMaxDemandVolume, but it uses each link's GetMaxVolume.
        /// </summary>
        public double GetMaxDemandVolume_Segment() {
            double maxAbsDifference = 0;
            foreach (var Item in this.Links.Values) {
                double currentLinkVolume = Item.GetMaxVolume();
                if (maxAbsDifference < currentLinkVolume) {
                    maxAbsDifference = currentLinkVolume;
                }
            }

            return maxAbsDifference;
        }

        /// <summary>
        /// With the start time null, the equality test in UpdateSpeedDisplay fails, so the next
        /// call recomputes.
        /// </summary>
        internal void ClearSpeedDisplayCache() {
            SpeedDisplayStartTime = null;
        }

        /// <summary>
        /// Skips recomputation when the window and the VolumeVehicleTypes setting both match the
        /// last run, unless force is set. The cache keys are updated only after the calculation
        /// returns.
        /// </summary>
        public void UpdateSpeedDisplay(int displayStartTime, int displayEndTime, bool force = false) {
            string volumeVehicleTypes = ProjectSettings.VolumeVehicleTypes;
            if (!force &&
                SpeedDisplayStartTime == displayStartTime &&
                SpeedDisplayEndTime == displayEndTime &&
                SpeedDisplayVehicleTypes == volumeVehicleTypes) {
                return;
            }

            // The analyzer is created with no settings snapshot here.
            new LaneChangeAnalyzer(this, null).RunLaneSpeedAnalysis(displayStartTime, displayEndTime);
            SpeedDisplayStartTime = displayStartTime;
            SpeedDisplayEndTime = displayEndTime;
            SpeedDisplayVehicleTypes = volumeVehicleTypes;
        }

        /// <summary>
        /// Forces the speed recomputation, then builds diagnostics from the current project
        /// settings and swaps them in for the previous speed-related issues.
        /// </summary>
        public void CalculateSpeed(int displayStartTime, int displayEndTime) {
            UpdateSpeedDisplay(displayStartTime, displayEndTime, true);
            VISSIMDiagnosticIssues diagnostics = ComputeSpeedIssues(
                displayStartTime,
                displayEndTime,
                null
            );
            ReplaceErrorMessages(diagnostics);
        }

        internal VISSIMDiagnosticIssues ComputeSpeedIssues(
            int displayStartTime,
            int displayEndTime,
            CheckSettingsSnapshot projectSettings
        ) {
            // Uses the snapshot the caller passes in, or builds one from ProjectSettings. The
            // sharp-curve check then appends its issues to the same collection.
            CheckSettingsSnapshot effectiveProjectSettings =
                projectSettings ?? CheckSettingsSnapshot.FromHelperFile(ProjectSettings);
            VISSIMDiagnosticIssues diagnostics =
                new LaneChangeAnalyzer(this, effectiveProjectSettings)
                    .BuildIssues(
                        displayStartTime,
                        displayEndTime
                    );
            CheckSharpCurves(diagnostics, effectiveProjectSettings);
            return diagnostics;
        }

        /// <summary>
        /// Marks the issues that a speed check replaces: those in the Speed category, or those
        /// whose Item is one of the three labels.
        /// </summary>
        private static bool IsIgnorableIssue(
            ReviewIssue issue
        ) {
            return issue.GetCategory() == IssueSeverity.Speed ||
                issue.Item == "Inrix" ||
                issue.Item == "Effective Speed" ||
                issue.Item == "Average Extend";
        }

        /// <summary>
        /// Removes earlier speed-related issues and keeps all other issues. The new diagnostics are
        /// then appended without being filtered.
        /// </summary>
        internal void ReplaceErrorMessages(VISSIMDiagnosticIssues diagnostics) {
            ErrorMessages.RemoveAll(IsIgnorableIssue);
            foreach (ReviewIssue issue in diagnostics) {
                ErrorMessages.Add(issue);
            }
        }

        /// <summary>
        /// Replaces the decisions dictionary with an empty one and removes route end markers from
        /// every link and connector. The static routing start times are left unchanged.
        /// </summary>
        public void DeleteAllStaticRoutings() {
            this.StaticRoutingDecisions = new Dictionary<long, VehicleInput2>();

            foreach (KeyValuePair<long, LinkModel> LC in this.LinkConnectorsDict) {
                LC.Value.GetRouteEndMarkers().RemoveAll(item => item is VISSIMRouteEndMarker);
            }
        }
    }
}
