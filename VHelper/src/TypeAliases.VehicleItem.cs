// Global alias, in a file of its own until its target type is in the build.
// A travel-time measurement: NetworkMapView.TravelTimeAndBusRoutes looks the route resolver's second argument up in VISSIMNetwork.TravelTimeMeasurements (TravelTimeMeasurement in VISSIMNetwork.Import); NetworkMapView.ParkingAndCounterLoaders passes it as VehicleItem.
global using VehicleItem = VHelper.TravelTimeMeasurement;
