// An alias in its own file, so it builds once its target does.
global using PresetItem = VHelper.TravelTimeMeasurement; // NetworkMapView reads it from VISSIMNetwork.TravelTimeMeasurements (Dictionary<long, TravelTimeMeasurement>)
