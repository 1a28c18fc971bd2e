// Global aliases: a type callers name, joined to the type that holds it under another name.
// Edit results: callers test success, read the message and switch on the payload (object ID), as RouteEditorControl.LinkDragging does on ValidationResult.
global using ActionResult = ValidationResult;
global using RoutePlanResult = ValidationResult;
global using LayerData = ValidationResult;
// Same constructor (labels, values, locks, row/column targets, read-only), same accessors under obfuscated names (kpz/kqa/aqjr..aqjv).
global using CalibrationResult = LabeledMatrix;
// One time window: StartTime/EndTime, volume (SetSlot = SetVolume, GetSlot = GetTotalVolume), ramp volumes by link (GetLinkVolumes = GetRampVolumes), as FreewayVolumeCalculator fills it.
global using LaneItem = TimeWindowSettings;
// Volume per vehicle type: indexer by type ID, TotalVolume, VolumebyVehicleType (gmv = ResetToVehicleTypes).
global using PassByComboVolume = VehicleVolumes;
// The 4x16 slot matrix owned by a SlotTable; InternalSolverOptions, SaveDataReader and PatternLayout read its Slots and Owner.
global using SlotGrid = VHelper.SlotGrid;
// The diagram kind the map builds: NetworkMapView.LayoutAndLayers and NetworkView pass it straight to VISSIMVisualBuilder.CreateMainVisual's DiagramType parameter.
global using ViewOptions = DiagramType;
// The 8-entry occupancy/reservation/limit table: SaveDataReader.ReadRelayRecords fills its Occupancy and Reservations lists, as VHelper.SignalGrid holds them.
global using SignalGrid = VHelper.SignalGrid;
// The routing-decision type (Static, Partial, Parking): VISSIMNetwork_Related_Objects compares RoutingType with it, which NetworkReport compares with CorridorEditor.ParkingKind.
global using IssueCategory = CorridorEditor.ParkingKind;
// One link-evaluation row (SimRun, LinkID, LaneID, SegStartDistance, SegLength, StartTime, Density, Volume, Speed?): the same fields LaneSampleRecord holds.
global using LinkEvalResult = LaneSampleRecord;
// A badge tone (Neutral, Good, Warning, Problem, Muted): BadgeColumn.RegexTones's ToneOf returns the members of Views.StatusLevel.
global using StatusTone = Views.StatusLevel;
// The eight block-52 channel records (times, durations, masks, IDs): BinaryTableReader.ReadAbnTable fills SignalPlanData from the same offsets SaveDataReader.ReadChannelSets reads into SignalTimingBuffers.
global using SignalPlanData = SignalTimingBuffers;
// The diagram kind VISSIMVisualBuilder.cs switches on: the same ten members as DiagramType.
global using DiagramKind = DiagramType;
// A route search outcome: VISSIMNetwork.Navigation returns RouteResult.CreateInvalidRoute(message), which RoutePlan provides.
global using RouteResult = RoutePlan;
// A found route with its cost and validity: RouteEditorControl compares candidates by GetIsValid/GetCost, as RoutePlan holds them.
global using PathSearchResult = RoutePlan;
// A data collection point row: DataBrowserControl lists DcpRecord items for NetworkObjectKind.DataCollectionPoints, whose values VISSIMNetwork.GraphAndLaneChange keeps as VISSIMDataCollectionPoint.
global using DcpRecord = VHelper.VISSIMDataCollectionPoint;
