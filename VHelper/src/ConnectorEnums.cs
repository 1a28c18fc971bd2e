// The connector enums (ParkingKind, VehicleClass, EndpointRole …) stand in namespace CorridorEditor;
// callers name them ConnectorEnums.X.
global using ConnectorEnums = CorridorEditor;
