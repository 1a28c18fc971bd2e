// An alias in its own file, so it builds once its target does.
global using LayerInfo = ImportRequest; // RouteEditorControl walks LayerCatalog.Layers (IReadOnlyList<ImportRequest>) as LayerInfo and reads Origin/Destination/Target/Profile/IsReady
