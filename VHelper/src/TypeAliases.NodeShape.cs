// An alias in its own file, so it builds once its target does.
global using NodeShape = NetworkEditor.RouteOptions; // NetworkMapView's node factory Func<NodeShape, NodeRecord, …> is RouteEditorControl's Func<NetworkEditor.RouteOptions, Intersection, …>
