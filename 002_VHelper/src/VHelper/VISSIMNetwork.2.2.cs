using QuickGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using Point = System.Windows.Point;


namespace VHelper
{
    public partial class VISSIMNetwork
    {
        /// <summary>
        /// DCP ID
        /// </summary>
        public Dictionary<long, VISSIMDataCollectionPoint> DCPsDictionary
        {
            get { return dcmSetTable; }
            set { dcmSetTable = value; }
        }
        /// <summary>
        /// Desired speed decision ID
        /// </summary>
        public Dictionary<long, VISSIMDesiredSpeedDecision> DesiredSpeedDecisions
        {
            get { return dcmPathTable; }
            set { dcmPathTable = value; }
        }
        /// <summary>
        /// Reduced speed area (RSAs) id
        /// </summary>
        public Dictionary<long, VISSIMReducedSpeedArea> RSAs
        {
            get { return dcmLaneTable; }
            set { dcmLaneTable = value; }
        }
        public Dictionary<int, DisplayStyle> DisplayTypes
        {
            get { return detectorTable; }
            set { detectorTable = value; }
        }
        public VISSIMDiagnosticIssues ErrorMessages
        {
            get { return diagnosticIssueLog; }
            set { diagnosticIssueLog = value; }
        }
        public VISSIMRunErrorMessages RunErrorMessages
        {
            get { return runErrorLog; }
            set { runErrorLog = value; }
        }
        public List<FreewaySegment> FreewaySegments
        {
            get { return freewaySegmentList; }
            set { freewaySegmentList = value; }
        }
        public Dictionary<long, VISSIMTravelTimeMeasurement> TravelTimeMeasurements
        {
            get { return sectionLengthTable; }
            set { sectionLengthTable = value; }
        }
        private IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> GetNetworkGraph()
        {
            return this.bidirectionalGraph;
        }
        private void SetNetworkGraph(IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> a)
        {
            this.bidirectionalGraph = a;
        }
        public Dictionary<int, VehicleClass> VehicleClasses
        {
            get { return parkingLotTable; }
            set { parkingLotTable = value; }
        }
        public Dictionary<int, VISSIMVehicleComposition> VehicleCompositions
        {
            get { return signalTable; }
            set { signalTable = value; }
        }
        public Dictionary<string, VISSIMVehicleInput> VehicleInputs
        {
            get { return odMatrixTable; }
            set { odMatrixTable = value; }
        }
        public List<int> VehicleInputTimeIntervals
        {
            get { return simulationIdList; }
            set { simulationIdList = value; }
        }
        /// <summary>
        /// Returns the number of vehicle inputs after excluding automatic split-overflow VISSIM inputs.
        /// </summary>
        /// <returns>Number of vehicle inputs.</returns>
        public int GetVehicleInputCount()
        {
            int b = GetVehicleInputCount(VehicleInputs?.Values);
            return b;
        }
        /// <summary>
        /// Returns the number of vehicle inputs after excluding automatic split-overflow VISSIM inputs.
        /// </summary>
        /// <param name="vehicleInputs">Vehicle input collection to count.</param>
        /// <returns>Number of vehicle inputs.</returns>
        public static int GetVehicleInputCount(IEnumerable<VISSIMVehicleInput> vehicleInputs)
        {
            int a;
            if (vehicleInputs == null)
            {
                a = 0;
            }
            else
            {
                a = vehicleInputs
                    .Where(v => !v.IsOverflow)
                    .Select(v => GetVehicleInputGroupId(v.ID))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Count();
            }
            return a;
        }
        /// <summary>
        /// Converts an internal vehicle input identifier back to the original VISSIM vehicle input identifier.
        /// </summary>
        /// <param name="internalId">Internal vehicle input identifier.</param>
        /// <returns>Original VISSIM vehicle input identifier.</returns>
        public static string GetVehicleInputGroupId(string internalId)
        {
            int a;
            string c;
            if (String.IsNullOrWhiteSpace(internalId))
            {
                c = "";
            }
            else
            {
                a = internalId.IndexOf('-');
                c = a > 0 ? internalId.Substring(0, a) : internalId;
            }
            return c;
        }
        public List<VISSIMVehicleType> VehicleTypes
        {
            get { return vehicleTypeList; }
            set { vehicleTypeList = value; }
        }
        /// <summary>
        /// the route IDs to be highlihgted
        /// </summary>
        public List<string> HighlightRouteIDs
        {
            get { return highlightRouteIdList; }
            set { highlightRouteIdList = value; }
        }
        /// <summary>
        /// the Dynamic time-dependent traffic assignment paths to be highlihgted
        /// </summary>
        public List<long> HighlightDTAPathIDs
        {
            get { return highlightDtaPathIdList; }
            set { highlightDtaPathIdList = value; }
        }
        /// <summary>
        /// the Bus line IDs to be highlihgted
        /// </summary>
        public List<long> HighlightBusLineIDs
        {
            get { return highlightBusLineIdList; }
            set { highlightBusLineIdList = value; }
        }
        /// <summary>
        /// the Travel time path IDs to be highlighted
        /// </summary>
        public List<string> HighlightTravelTimePathIDs
        {
            get { return highlightTravelTimePathIdList; }
            set { highlightTravelTimePathIdList = value; }
        }
        public Dictionary<long, VISSIMParkingLot> ParkingLots
        {
            get { return parkingLotList; }
            set { parkingLotList = value; }
        }
        public List<VISSIMZone> Zones
        {
            get { return zoneList; }
            set { zoneList = value; }
        }
        public Dictionary<long, Detector> Detectors
        {
            get { return detectorLookup; }
            set { detectorLookup = value; }
        }
        public List<VISSIMMatrix> Matrices
        {
            get { return matrixList; }
            set { matrixList = value; }
        }
        public Dictionary<long, BusStop> BusStopDictionary
        {
            get { return busStopLookup; }
            set { busStopLookup = value; }
        }
        public Dictionary<long, BusLine> BusLineDictionary
        {
            get { return busLineLookup; }
            set { busLineLookup = value; }
        }
        public Dictionary<string, Level> Levels
        {
            get { return tab; }
            set { tab = value; }
        }
        public RBush.RBush<VISSIMLinkConnector> RTree
        {
            get { return spatialIndex; }
            set { spatialIndex = value; }
        }
        public bool IsNewXMLFormat
        {
            get { return isLoaded; }
            set { isLoaded = value; }
        }
        public int NetworkVersion
        {
            get { return nextElementId; }
            set { nextElementId = value; }
        }
        public string VissimVersion
        {
            get { return projectName; }
            set { projectName = value; }
        }
        public Dictionary<string, Volume> PassByComboVolumeDict
        {
            get { return extractedOdTable; }
            set { extractedOdTable = value; }
        }
        public Dictionary<long, VISSIMQueueCounter> QueueCounters
        {
            get { return queueCounterLookup; }
            set { queueCounterLookup = value; }
        }
        public Dictionary<long, VISSIMRoutingDecision> StaticRoutingDecisions
        {
            get { return tan; }
            set { tan = value; }
        }
        public Dictionary<long, VISSIMRoutingDecision> PartialRoutingDecisions
        {
            get { return partialRoutingDecisionLookup; }
            set { partialRoutingDecisionLookup = value; }
        }
        public Dictionary<long, VISSIMRoutingDecision> ParkingRoutingDecisions
        {
            get { return parkingRoutingDecisionLookup; }
            set { parkingRoutingDecisionLookup = value; }
        }
        public int SegmentMaxNumLanes
        {
            get { return FreewaySegments.Count == 0 ? 0 : FreewaySegments.Max(a => a.LanesKM); }
        }
        public List<LaneSegment2> SegmentVolumeResults
        {
            get { return evaluationItemList; }
        }
        private void AllOnSameLink(List<LaneSegment2> a)
        {
            this.evaluationItemList = a;
        }
        public int ShortDistanceUnit
        {
            get { return minimumSimulationSecond; }
            set { minimumSimulationSecond = value; }
        }
        public int SpeedUnit
        {
            get { return maximumSimulationSecond; }
            set { maximumSimulationSecond = value; }
        }
        public int LongDistanceUnit
        {
            get { return longDistanceUnitCode; }
            set { longDistanceUnitCode = value; }
        }
        public Dictionary<long, VISSIMSignalController> SignalControllers
        {
            get { return signalControllerLookup; }
            set { signalControllerLookup = value; }
        }
        public Dictionary<int, SpeedProfile> SpeedDistributions
        {
            get { return reservedIntTable1; }
            set { reservedIntTable1 = value; }
        }
        public Dictionary<int, TimeDistribution> TimeDistributions
        {
            get { return reservedIntTable2; }
            set { reservedIntTable2 = value; }
        }
        public Dictionary<int, ColorDistribution> ColorDistributions
        {
            get { return colorDistributionLookup; }
            set { colorDistributionLookup = value; }
        }
        public Dictionary<int, NamedOption> OccupancyDistributions
        {
            get { return occupancyDistributionLookup; }
            set { occupancyDistributionLookup = value; }
        }
        public Dictionary<int, Model2D3DDistribution> Model2D3DDistributions
        {
            get { return model2D3DDistributionLookup; }
            set { model2D3DDistributionLookup = value; }
        }
        public Dictionary<int, NamedGroup> Models2D3D
        {
            get { return models2D3DLookup; }
            set { models2D3DLookup = value; }
        }
        public Dictionary<int, LookupTable> DistanceDistributions
        {
            get { return distanceDistributionLookup; }
            set { distanceDistributionLookup = value; }
        }
        /// <summary>
        /// A reference point (e.g., the map center in the Bing map coordinate system) to support the alignment of the VISSIM network and the GIS map backdrop(s). 
        /// The distances are in meters.
        /// </summary>
        public Point RefPointMap
        {
            get { return refPointMapValue; }
            set { refPointMapValue = value; }
        }
        public Point RefPointNet
        {
            get { return refPointNetValue; }
            set { refPointNetValue = value; }
        }
        /// <summary>
        /// Reference point of the network as loaded from VISSIM at the start of the session.
        /// </summary>
        public Point OriginalVISSIMRefPointNet
        {
            get { return originalRefPointNetValue; }
            set { originalRefPointNetValue = value; }
        }
        /// <summary>
        /// Calculate the local scaling factor
        /// </summary>
        /// <param name="refPointMap">RefPointMap</param>
        /// <returns>Local scaling factor: The greater, the more metric distance in a network coordinate which is equivalent to 1 m</returns>
        public static double GetLocalScaling(Point refPointMap)
        {
            double a = (2 * Math.Atan(Math.Exp(1.001120232
                    * refPointMap.Y / 6378137.0)) - 1.5707963267948966)
                    * 180 / Math.PI;
            double b = 1 / Math.Cos(a / 180 * Math.PI);
            return b;
        }
        public List<int> StaticRoutingStartTimes
        {
            get { return reservedIdList1; }
            set { reservedIdList1 = value; }
        }
        public List<int> PartialRoutingStartTimes
        {
            get { return partialRoutingStartTimeList; }
            set { partialRoutingStartTimeList = value; }
        }
        public List<int> ParkingRoutingStartTimes
        {
            get { return parkingRoutingStartTimeList; }
            set { parkingRoutingStartTimeList = value; }
        }
        public SortedDictionary<long, VISSIMLinkConnector> LinkConnectorsDict
        {
            get { return linkConnectorLookup; }
        }
        private void SetLinkConnectors(SortedDictionary<long, VISSIMLinkConnector> a)
        {
            linkConnectorLookup = a;
        }
        /// <summary>
        /// A sorted list of travel time measurement along a DTA path
        /// </summary>
        public SortedList<double, VISSIMTravelTimeMeasurement> Sorted_TTM_alongPath
        {
            get { return sectionSpeedProfiles; }
            set { sectionSpeedProfiles = value; }
        }
        /// <summary>
        /// the DTA paths stored as a dictionary
        /// </summary>
        public Dictionary<long, PathRecord> DTAPathDict
        {
            get { return aczTable; }
            set { aczTable = value; }
        }
        /// <summary>
        /// the DTA edges stored as a dictionary, its Key is translatedDTAEdgeID in the form as 1->2 independent of the path IDs, Value DTAEdgeID
        /// in which DTAEdgeID is a unique int ID independent of O-D, e.g.: 1, 2, 3,...
        /// </summary>
        public Dictionary<string, string> DTAEdgeDict
        {
            get { return customAttributeValues; }
            set { customAttributeValues = value; }
        }
        internal FlowSummary ComputeLaneChangeRange(VISSIMConnector a)
        {
            var list = new List<double>();

            // Collect distance distributions used by this connector.
            var ids = new HashSet<int>();
            if (a.LaneChangeDistanceDistributionID > 0)
            {
                ids.Add(a.LaneChangeDistanceDistributionID);
            }

            foreach (var id in a.GetLaneSpeeds().Values)
            {
                if (id > 0) ids.Add(id);
            }

            if (!(a.LaneChangeDistanceDistributionID > 0))
            {
                list.Add(a.LaneChangeDistance);
            }

            foreach (var id in ids)
            {
                if (DistanceDistributions.TryGetValue(id, out var dist) && dist.Volumes().Count > 0)
                {
                    list.Add(dist.MinPosition());
                    list.Add(dist.MaxPosition());
                }
            }

            if (list.Count == 0)
            {
                list.Add(a.LaneChangeDistance);
            }

            var range = new FlowSummary();
            range.SetFirstValue(list.Min());
            range.SetSecondValue(list.Max());
            range.SetIndexes(ids.OrderBy(x => x).ToList());
            return range;
        }
        /// <summary>
        /// DCM evaluation results
        /// </summary>
        public List<DCMEvalResult> DCMResultsList
        {
            get { return dcmEvalResults; }
            set { dcmEvalResults = value; }
        }
        /// <summary>
        /// Link evaluation results
        /// </summary>
        public List<LinkEvalResult> LinkEvalResultsList
        {
            get { return linkEvalResultList; }
            set { linkEvalResultList = value; }
        }
        /// <summary>
        /// Node evaluation results
        /// </summary>
        public List<NodeEvalResult> NodeResultsList
        {
            get { return nodeEvalResultList; }
            set { nodeEvalResultList = value; }
        }
        /// <summary>
        /// Queue counter evaluation results
        /// </summary>
        public List<QueueCounterEvalResult> QueueCounterResultsList
        {
            get { return queueCounterEvalResultList; }
            set { queueCounterEvalResultList = value; }
        }
        /// <summary>
        /// Travel time evaluation results
        /// </summary>
        public List<TravelTimeEvalResult> TravelTimeResultsList
        {
            get { return travelTimeEvalResultList; }
            set { travelTimeEvalResultList = value; }
        }
        /// <summary>
        /// Vehicle net performance (VNP) evaluation results
        /// </summary>
        public List<VehicleNetPerformanceEvalResult> VehicleNetPerformanceResultsList
        {
            get { return vehicleNetPerformanceEvalResultList; }
            set { vehicleNetPerformanceEvalResultList = value; }
        }
        /// <summary>
        /// Simulation evaluation results (including safety performance)
        /// </summary>
        public List<SimulationEvalResult> SimulationEvalResultsList
        {
            get { return simulationEvalResultList; }
            set { simulationEvalResultList = value; }
        }
        /// <summary>
        /// Key: Vehicle ID; Float key (or value) in Values represents a time in simulation second; Float value (or key) in Values represents a position in meter.
        /// </summary>
        public Dictionary<long, Dictionary<float, double>> VehicleRecordsPath1
        {
            get { return speedByTimeRecordPath1; }
            set { speedByTimeRecordPath1 = value; }
        }
        /// <summary>
        /// Key: Vehicle ID; Float key (or value) in Values represents a time in simulation second; Float value (or key) in Values represents a position in meter.
        /// </summary>
        public Dictionary<long, Dictionary<float, double>> VehicleRecordsPath2
        {
            get { return speedByTimeRecordPath2; }
            set { speedByTimeRecordPath2 = value; }
        }
        /// <summary>
        /// Key: Vehicle ID; Value: is dwell start or end? (has to be paired for each specific vehicle in the sequence)
        /// </summary>
        public Dictionary<long, bool> VehiclRecordIsStart_to_EndPath1
        {
            get { return boolTable1; }
            set { boolTable1 = value; }
        }
        /// <summary>
        /// Key: Vehicle ID; Value: is dwell start or end? (has to be paired for each specific vehicle in the sequence)
        /// </summary>
        public Dictionary<long, bool> VehicleRecordIsStart_to_EndPath2
        {
            get { return boolTable2; }
            set { boolTable2 = value; }
        }
        public void ModifyDrivingBehaviors()
        {
            ApplyDrivingBehaviorSettings();
            DrivingBehaviorPresets.ApplyToNetwork(this);
        }
    }
}
