// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's bus route resolver Func<ApplyRequest, ApplyItem, …> is RouteEditorControl's bus line resolver Func<NetworkEditor.TravelRouteData, VehicleRoute, …>.
global using ApplyRequest = NetworkEditor.TravelRouteData;
