// Global alias (its target is not in the build yet; this file builds once it is).
// OSM road graph cached on the network (VISSIMNetwork.ConnectorGraph): RoadNetworkBuilder stores itself there (network.ConnectorGraph = res).
global using ConnectorGraph2 = RoadNetworkBuilder;
