// Global alias (helper t2), in a file of its own until its target type is in the build.
// Edit records of the map view: NetworkMapView.cs names them bare, NetworkMapView.3/4 as EditedItemsProvider.PavementRecord, .RouteModel and .BusStopRecord.
global using PavementRecord = EditedItemsProvider.PavementRecord;
global using RouteModel = EditedItemsProvider.RouteModel;
global using BusStopRecord = EditedItemsProvider.BusStopRecord;
