// Global alias (helper t2), in a file of its own until its target type is in the build.
// The network CountDataParser.2 walks (Connectors, TryGetRoad): VHelper.VISSIMNetwork holds both.
global using RoadNetwork = VHelper.VISSIMNetwork;
