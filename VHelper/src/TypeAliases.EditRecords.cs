// Global alias, in a file of its own until its target type is in the build.
// The map view's edit records: NetworkMapView.cs lists its record factories in the same order as RouteEditorControl.cs lists NetworkEditor's
// (pavement ↔ connectorMapper SignalHeadData/LaneInfo, bus stop ↔ queueCounterMapper LinkData/LaneRecord, obstacle ↔ nodeBuilder SignalData/ElevatedObstacle,
// route ↔ timeCombiner TravelTimeData/TravelTimeMeasurement); t1 joins EditedItemsProvider and SimulationService to NetworkEditor.
global using PavementRecord = NetworkEditor.SignalHeadData;
global using BusStopRecord = NetworkEditor.LinkData;
global using ConflictRule = NetworkEditor.SignalData;
global using RouteModel = NetworkEditor.TravelTimeData;
