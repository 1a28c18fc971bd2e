// Global alias (its target is not in the build yet; this file builds once it is).
// Route candidate found through via points: NetworkMapView.FindBestInsertion(decision, route, selection, via, out candidates, …) is RouteEditorControl.BuildRouteCandidate, which returns PathSearchResult (an alias of RoutePlan).
global using PathResult = RoutePlan;
