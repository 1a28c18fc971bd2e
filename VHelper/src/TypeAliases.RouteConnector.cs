// Global alias (its target is not in the build yet; this file builds once it is).
// Via point (link ID, distance): RouteEditorControl.routeCache holds List<SegmentPoint>, same ctor/GetSegmentId/Distance.
global using RouteConnector = SegmentPoint;
