// An alias in its own file, so it builds once its target does.
global using StopSignRecord = NetworkEditor.TimeIntervalData; // NetworkMapView's stop-sign factory Func<StopSignRecord, VISSIMStopSign, …> is RouteEditorControl's Func<NetworkEditor.TimeIntervalData, VISSIMStopSign, …>
