// An alias in its own file, so it builds once its target does.
global using LinkLocation = PolylinePosition; // same struct: (link, distance, lateral offset) with default = empty; NetworkMapView uses it as RouteEditorControl uses PolylinePosition
