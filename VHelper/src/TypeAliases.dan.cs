// An alias in its own file, so it builds once its target does.
global using dan = LinkGeometry; // SignalPhaseExporter walks network.Links.Values (MutableEntityMap<LinkGeometry> in VISSIMNetwork.RoadTopology) as dan and calls GetStartConnectorIds/GetPolyline/GetPointAtDistance, which LinkGeometry (a LinkModel) has
