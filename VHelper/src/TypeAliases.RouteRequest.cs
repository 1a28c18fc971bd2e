// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's route solver Func<RouteRequest, Action<IList<float>>, …> is the link builder Func<NetworkEditor.RoadSegmentData, Action<IList<float>>, …>.
global using RouteRequest = NetworkEditor.RoadSegmentData;
