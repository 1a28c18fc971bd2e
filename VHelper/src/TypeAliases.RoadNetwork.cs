// Global alias, in a file of its own until its target type is in the build.
// The network: CountDataParser.ConnectorRoads walks RoadNetwork's Connectors and TryGetRoad, which VHelper.VISSIMNetwork holds; LinkPathCollector reads its paths and link connectors as VISSIMNetworkData.
global using RoadNetwork = VHelper.VISSIMNetwork;
global using VISSIMNetworkData = VHelper.VISSIMNetwork;
