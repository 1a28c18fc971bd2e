// An alias in its own file, so it builds once its target does.
global using ConflictRecord = LinkModel; // VISSIMVisualBuilder.AllVehicleContainers yields both network.Links values (LinkGeometry) and network.Connectors values (SegmentProfile), whose common base is LinkModel
