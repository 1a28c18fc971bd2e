// The view-side enums (ZoneType, VehicleClass, TurnDirection …) stand in namespace Views; callers
// name them RoutingEnums.X.
global using RoutingEnums = Views;
