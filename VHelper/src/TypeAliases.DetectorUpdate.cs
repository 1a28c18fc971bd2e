// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's Func<DetectorUpdate, DesiredSpeedDecision (= LaneSpeedRecord), …> is RouteEditorControl's Func<NetworkEditor.ConnectorData, LaneSpeedRecord, …>.
global using DetectorUpdate = NetworkEditor.ConnectorData;
