// Global alias (its target is not in the build yet; this file builds once it is).
// NetworkMapView's parking lot factory Func<ParkingLotRecord, VISSIMParkingLot, …> is RouteEditorControl's Func<NetworkEditor.ParkingLotData, VISSIMParkingLot, …>.
global using ParkingLotRecord = NetworkEditor.ParkingLotData;
