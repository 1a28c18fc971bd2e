// Types that stand under a second name from another version of the network model: each old name
// points at the class that holds the type now (the evidence is the backing field each property of
// the two versions shares, and what the callers read from it).
global using VISSIMLink = global::LinkGeometry;
global using Link3 = global::LinkGeometry;
global using VISSIMConnector = global::SegmentProfile;
global using RoadSegment = global::SegmentProfile;
global using VISSIMLinkConnector = global::LinkModel;
global using RoadElement = global::LinkModel;
global using RoutingDecision = global::VehicleInput2;
global using VISSIMRoutingDecision = global::VehicleInput2;
global using SpeedDecisionData = global::LaneSpeedRecord;
global using ReducedSpeedArea = global::VHelper.LaneSegment;
global using ConflictArea = global::LinkSettings;
global using DemandData = global::VehicleInputData;
global using PassByVolume = global::VehicleVolumes;
global using ReferenceFrame = global::MercatorViewport;
global using BoundingBox2 = global::FitMetrics;
global using ImportOptions = global::CheckSettingsSnapshot;
global using NetworkLoadResult = global::AnalysisState;
global using BusLine = global::VehicleRoute;
global using VehicleComposition = global::ItemInfo;
global using DisplayType = global::DisplayStyle;
global using IdNamePair = global::NamedOption;
global using LaneMarkingRecord = global::DetectorRecord;
global using RunErrorList = global::VHelper.VISSIMRunErrorMessages;
global using LaneChangeDecision = global::DataCollectionMeasurement;
global using VISSIMDataCollectionMeasurement = global::DataCollectionMeasurement;
global using DcmEntry = global::DataCollectionMeasurement;
global using DecisionPoint = global::VHelper.VISSIMDataCollectionPoint;
global using GeometryHelper = global::RoadGeometry; // the geometry helpers' older name: GetMidpoint, OffsetPointByMode … stand in RoadGeometry
