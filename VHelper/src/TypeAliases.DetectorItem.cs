// Global alias, in a file of its own until its target type is in the build.
// The values of VISSIMNetwork.Detectors (Dictionary<long, Detector>), which NetworkMapView.ParkingAndCounterLoaders reads as DetectorItem.
global using DetectorItem = Detector;
