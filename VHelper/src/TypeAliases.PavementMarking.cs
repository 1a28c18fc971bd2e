// Global alias, in a file of its own until its target type is in the build.
// A pavement marking (a lane with its marking settings; NetworkMapView.ParkingAndCounterLoaders's pavement binder holds it as ControlItem): NetworkMapView's pavement factory takes it where RouteEditorControl's connectorMapper takes LaneInfo; VISSIMNetwork.cs keeps PavementMarkings as PavementMarkingRecord.
global using PavementMarking = LaneInfo;
global using PavementMarkingRecord = LaneInfo;
global using ControlItem = LaneInfo;
