// An alias in a file of its own until its target type is in the build.
// The corridor editor's map (MainWindow2.networkProvider) is the map view: MainWindow2 loads it with
// LoadNetwork(network, DiagramType, file, bool, bool), hands it its OSM download polygons (SetDownloadPolygons),
// moves its Map (TargetCenter, TargetZoomLevel), zooms it to a BoundingBox (ZoomToBox), reads the selected
// visuals of its overlay layer, and passes it as the import window's IImportContext (network, polygon editor).
global using NetworkCanvas = Views.NetworkMapView;
