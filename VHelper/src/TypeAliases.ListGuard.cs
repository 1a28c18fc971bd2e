// Global alias, in a file of its own until its target type is in the build.
// The OSM download polygon editor of the map view: NetworkMapView loads its polygons and cancels drawing, NetworkMapView.PolygonsAndRouteDecisions.cs validates rings (ListGuard.Validate = PolygonDrawer.ValidateRing; gio = LoadPolygons, gip = CancelDrawing, gin = AddChangedHandler).
global using ListGuard = PolygonDrawer;
