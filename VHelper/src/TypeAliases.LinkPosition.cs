// An alias in its own file, so it builds once its target does.
global using LinkPosition = PolylinePosition; // RouteEditorControl builds it as new LinkPosition(road, distance, 0d) and calls GetPolyline()/PointAtDistance, as PolylinePosition has them
