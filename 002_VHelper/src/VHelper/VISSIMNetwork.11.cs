using System.Collections.Generic;
using QuickGraph;
using RBush;
using Point = System.Windows.Point;

namespace VHelper
{
    public partial class VISSIMNetwork
    {
        private static readonly double CoordinateScale = 40030173.60414157;
        public VHelperFile ProjectSettings { get; private set; } = new();
        public int? DemandVolumeStartTime { get; private set; }
        public int? DemandVolumeEndTime { get; private set; }
        public bool DemandVolumeCalculatedBySegment { get; private set; }
        public bool DemandVolumeIncludesParking { get; private set; }
        public string? DemandVolumeWarning { get; private set; }
        public IReadOnlyCollection<long> DemandVolumeUnderstatedLinkIDs { get; private set; } = new long[0];
        public CountDataSet? ParkingDemand { get; internal set; }
        public bool HasValidDemandVolume => DemandVolumeStartTime.HasValue && DemandVolumeEndTime.HasValue;

        private void SetProjectSettings(VHelperFile value)
        {
            ProjectSettings = value;
        }

        private void SetDemandVolumeStartTime(int? value)
        {
            DemandVolumeStartTime = value;
        }

        private void SetDemandVolumeEndTime(int? value)
        {
            DemandVolumeEndTime = value;
        }

        private void SetDemandVolumeCalculatedBySegment(bool value)
        {
            DemandVolumeCalculatedBySegment = value;
        }

        private void SetDemandVolumeIncludesParking(bool value)
        {
            DemandVolumeIncludesParking = value;
        }

        private void SetDemandVolumeWarning(string? value)
        {
            DemandVolumeWarning = value;
        }

        private void SetDemandVolumeUnderstatedLinkIds(IReadOnlyCollection<long> value)
        {
            DemandVolumeUnderstatedLinkIDs = value;
        }

        internal void SetParkingDemand(CountDataSet? value)
        {
            ParkingDemand = value;
        }

        public bool LinksChanged { get; set; } = false;
        public bool RoutingsChanged { get; set; } = false;
        public bool InputsChanged { get; set; } = false;
        public bool CompositionsChanged { get; set; } = false;
        public bool DataCollectionsChanged { get; set; } = false;
        public bool DetectorsChanged { get; set; } = false;
        public bool TravelTimesChanged { get; set; } = false;
        public bool RefPointsChanged { get; set; } = false;
        public bool NodesChanged { get; set; } = false;
        public bool SectionsChanged { get; set; } = false;
        public bool ObstaclesChanged { get; set; } = false; 
        public double CopiedAlongLinkPositionScale { get; set; } = 1;
        public Dictionary<long, double> CopiedAlongLinkSourceLengths { get; set; }
        public bool RBCChanged { get; set; } = false;
        public VISSIMEval VISSIMEval { get; set; } = new VISSIMEval();
        public VISSIMSimulationSetting VISSIMSimuSetting { get; set; } = new VISSIMSimulationSetting();
        public Dictionary<int, BackgroundImage> BackgroundImages { get; set; } = new Dictionary<int, BackgroundImage>();
        public Dictionary<int, LinkBehaviorType> LinkBehaviorTypes { get; set; } = new Dictionary<int, LinkBehaviorType>();
        public Dictionary<int, VISSIMDrivingBehavior> DrivingBehaviorTypes { get; set; } = new Dictionary<int, VISSIMDrivingBehavior>();
        public Dictionary<long, VISSIMLink> Links { get; set; } = new Dictionary<long, VISSIMLink>();
        public Dictionary<long, VISSIMNode> Nodes { get; set; } = new Dictionary<long, VISSIMNode>();
        public Dictionary<long, NetworkShape> Sections { get; set; } = new Dictionary<long, NetworkShape>();
        public Dictionary<long, VISSIMConnector> Connectors { get; set; } = new Dictionary<long, VISSIMConnector>();
        public List<PathDCM> DCMsAlongPath { get; set; } = new List<PathDCM>();
        public Dictionary<long, VISSIMDataCollectionMeasurement> DCMsDictionary { get; set; } = new Dictionary<long, VISSIMDataCollectionMeasurement>();

        private Dictionary<long, VISSIMDataCollectionPoint> dcmSetTable = new Dictionary<long, VISSIMDataCollectionPoint>();
        private Dictionary<long, VISSIMDesiredSpeedDecision> dcmPathTable = new Dictionary<long, VISSIMDesiredSpeedDecision>();
        private Dictionary<long, VISSIMReducedSpeedArea> dcmLaneTable = new Dictionary<long, VISSIMReducedSpeedArea>();
        private Dictionary<int, DisplayStyle> detectorTable = new Dictionary<int, DisplayStyle>();
        private VISSIMDiagnosticIssues diagnosticIssueLog = new VISSIMDiagnosticIssues();
        private VISSIMRunErrorMessages runErrorLog = new VISSIMRunErrorMessages();
        private List<FreewaySegment> freewaySegmentList = new List<FreewaySegment>();
        private Dictionary<long, VISSIMTravelTimeMeasurement> sectionLengthTable = new Dictionary<long, VISSIMTravelTimeMeasurement>();

        private AdjacencyGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> navigationGraph;
        private bool graphDirty;
        private Dictionary<long, List<LinkPosition>> connectorEntries = new Dictionary<long, List<LinkPosition>>();
        private bool boundaryPointsBuilt;
        private bool pathElementIndexBuilt;
        private Dictionary<long, List<long>> linkSuccessorIds = new Dictionary<long, List<long>>();
        private IBidirectionalIncidenceGraph<LocatedDistance, TaggedEdge<LocatedDistance, SpanSection>> bidirectionalGraph;

        private Dictionary<int, VehicleClass> parkingLotTable = new Dictionary<int, VehicleClass>();
        private Dictionary<int, VISSIMVehicleComposition> signalTable = new Dictionary<int, VISSIMVehicleComposition>();
        private Dictionary<string, VISSIMVehicleInput> odMatrixTable = new Dictionary<string, VISSIMVehicleInput>();
        private List<int> simulationIdList = new List<int>();
        private List<VISSIMVehicleType> vehicleTypeList = new List<VISSIMVehicleType>();
        private List<string> highlightRouteIdList = new List<string>();
        private List<long> highlightDtaPathIdList = new List<long>();
        private List<long> highlightBusLineIdList = new List<long>();
        private List<string> highlightTravelTimePathIdList = new List<string>();
        private Dictionary<long, VISSIMParkingLot> parkingLotList = new Dictionary<long, VISSIMParkingLot>();
        private List<VISSIMZone> zoneList = new List<VISSIMZone>();
        private Dictionary<long, Detector> detectorLookup = new Dictionary<long, Detector>();
        private List<VISSIMMatrix> matrixList = new List<VISSIMMatrix>();
        private Dictionary<long, BusStop> busStopLookup = new Dictionary<long, BusStop>();
        private Dictionary<long, BusLine> busLineLookup = new Dictionary<long, BusLine>();
        private Dictionary<string, Level> levelLookup = new Dictionary<string, Level>();

        public Dictionary<long, ConflictArea> ConflictAreas = new Dictionary<long, ConflictArea>();
        internal readonly List<ConflictAreaSource> ConflictAreas2 = new List<ConflictAreaSource>();
        internal ConnectorGraph2 ConnectorGraph;
        internal ConnectorGraph2 endNodeLookup;
        internal List<CompressedPayload> sectionList = new List<CompressedPayload>();
        internal readonly Dictionary<long, List<Point>> AllVehiclesPositions = new Dictionary<long, List<Point>>();
        private RBush<VISSIMLinkConnector> spatialIndex;
        public List<SSAMConflict> SSAMConflicts = new List<SSAMConflict>();
        private bool isLoaded = true;
        private int nextElementId;
        private string projectName;
        private Dictionary<string, Volume> extractedOdTable = new Dictionary<string, Volume>();
        private Dictionary<long, VISSIMQueueCounter> queueCounterLookup = new Dictionary<long, VISSIMQueueCounter>();
        private Dictionary<long, VISSIMRoutingDecision> routingDecisionLookup = new Dictionary<long, VISSIMRoutingDecision>();
        private Dictionary<long, VISSIMRoutingDecision> partialRoutingDecisionLookup = new Dictionary<long, VISSIMRoutingDecision>();
        private Dictionary<long, VISSIMRoutingDecision> parkingRoutingDecisionLookup = new Dictionary<long, VISSIMRoutingDecision>();
        private List<LaneSegment2> evaluationItemList = new List<LaneSegment2>();
        private int minimumSimulationSecond;
        private int maximumSimulationSecond;
        private int longDistanceUnitCode;
        private Dictionary<long, VISSIMSignalController> signalControllerLookup = new Dictionary<long, VISSIMSignalController>();
        private Dictionary<int, SpeedProfile> reservedIntTable1 = new Dictionary<int, SpeedProfile>();
        private Dictionary<int, TimeDistribution> reservedIntTable2 = new Dictionary<int, TimeDistribution>();
        private Dictionary<int, ColorDistribution> colorDistributionLookup = new Dictionary<int, ColorDistribution>();
        private Dictionary<int, NamedOption> occupancyDistributionLookup = new Dictionary<int, NamedOption>();
        private Dictionary<int, Model2D3DDistribution> model2D3DDistributionLookup = new Dictionary<int, Model2D3DDistribution>();
        private Dictionary<int, NamedGroup> models2D3DLookup = new Dictionary<int, NamedGroup>();
        private Dictionary<int, LookupTable> distanceDistributionLookup = new Dictionary<int, LookupTable>();
        private Point refPointMapValue;
        private Point refPointNetValue;
        private Point originalRefPointNetValue;
        private List<int> reservedIdList1 = new List<int>();
        private List<int> partialRoutingStartTimeList = new List<int>();
        private List<int> parkingRoutingStartTimeList = new List<int>();
        private SortedDictionary<long, VISSIMLinkConnector> linkConnectorLookup = new SortedDictionary<long, VISSIMLinkConnector>();
        private SortedList<double, VISSIMTravelTimeMeasurement> sectionSpeedProfiles;
        private Dictionary<long, PathRecord> aczTable = new Dictionary<long, PathRecord>();
        private Dictionary<string, string> customAttributeValues;

        public List<VISSIMUserDefinedAttribute> UserDefinedAttributes = new List<VISSIMUserDefinedAttribute>();
        public Dictionary<long, Obstacle> Obstacles = new Dictionary<long, Obstacle>();
        public Dictionary<int, DetectorRecord> LaneMarkingTypes = new Dictionary<int, DetectorRecord>();
        public Dictionary<int, LaneSegment> PavementMarkings = new Dictionary<int, LaneSegment>();
        public Dictionary<string, Volume> ExtractedODMatrix = new Dictionary<string, Volume>();

        private List<DCMEvalResult> dcmEvalResults = new List<DCMEvalResult>();
        private List<LinkEvalResult> linkEvalResultList = new List<LinkEvalResult>();
        private List<NodeEvalResult> nodeEvalResultList = new List<NodeEvalResult>();
        private List<QueueCounterEvalResult> queueCounterEvalResultList = new List<QueueCounterEvalResult>();
        private List<TravelTimeEvalResult> travelTimeEvalResultList = new List<TravelTimeEvalResult>();
        private List<VehicleNetPerformanceEvalResult> vehicleNetPerformanceEvalResultList = new List<VehicleNetPerformanceEvalResult>();
        private List<SimulationEvalResult> simulationEvalResultList = new List<SimulationEvalResult>();

        public double VehicleRecordPath1Distance = 0;
        public double VehicleRecordPath2Distance = 0;
        private Dictionary<long, Dictionary<float, double>> speedByTimeRecordPath1 = new Dictionary<long, Dictionary<float, double>>();
        private Dictionary<long, Dictionary<float, double>> speedByTimeRecordPath2 = new Dictionary<long, Dictionary<float, double>>();
        private Dictionary<long, bool> boolTable1 = new Dictionary<long, bool>();
        private Dictionary<long, bool> boolTable2 = new Dictionary<long, bool>();
        public Dictionary<string, double> SignalGroupsLocationPath1 = new Dictionary<string, double>();
        public Dictionary<string, double> SignalGroupsLocationPath2 = new Dictionary<string, double>();
        public Dictionary<string, SortedList<float, string>> SignalGroupsRecordPath1 = new Dictionary<string, SortedList<float, string>>();
        public Dictionary<string, SortedList<float, string>> SignalGroupsRecordPath2 = new Dictionary<string, SortedList<float, string>>();
        private Bounds boundsCache = null;

        private int? demandVolumeCalculationStart;
        private int? demandVolumeCalculationEnd;
        private string lastVolumeVehicleTypes;

        public VISSIMNetwork()
        {
            
        }
    }
}
