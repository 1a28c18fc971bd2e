// An alias in its own file, so it builds once its target does.
global using RoutingNodeEntry = VehicleInput; // NetworkBrowserControl filters network.VehicleInputs.Values (Dictionary<Position2, VehicleInput> in VISSIMNetwork.Import) as RoutingNodeEntry; RouteEditorControl reads its LinkID
