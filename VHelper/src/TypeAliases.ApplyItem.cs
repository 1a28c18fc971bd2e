// Global alias, in a file of its own until its target type is in the build.
// A bus line: NetworkMapView's bus-route resolver takes ApplyItem where RouteEditorControl's busLineResolver takes VehicleRoute.
global using ApplyItem = VehicleRoute;
