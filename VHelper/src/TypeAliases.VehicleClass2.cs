// An alias in its own file, so it builds once its target does.
global using VehicleClass2 = SignalSettings; // the vehicle class: network.VehicleClasses values (Dictionary<int, SignalSettings> in VISSIMNetwork.Import; SignalSettings holds ID, Name, AllowedIds, UseVehicleTypeColor)
