// Global alias, in a file of its own until its target type is in the build.
// A corridor OD zone: CorridorDemandWindow.DemandClassMapping reads CorridorODZones (ObservableCollection<RouteNode>) into CorridorZone dictionaries (ZoneId, Description).
global using CorridorZone = RouteNode;
