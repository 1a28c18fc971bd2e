// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's Func<ReducedSpeedAreaRecord, ReducedSpeedArea2 (= LaneSegment), …> is RouteEditorControl's Func<NetworkEditor.TravelTimeSample, LaneSegment, …>.
global using ReducedSpeedAreaRecord = NetworkEditor.TravelTimeSample;
