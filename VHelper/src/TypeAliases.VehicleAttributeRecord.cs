// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's Func<VehicleAttributeRecord, VISSIMVehicleAttributeDecision, …> is RouteEditorControl's Func<NetworkEditor.VehicleAttributeData, VISSIMVehicleAttributeDecision, …>.
global using VehicleAttributeRecord = NetworkEditor.VehicleAttributeData;
