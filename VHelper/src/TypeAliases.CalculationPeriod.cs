// An alias in its own file, so it builds once its target does.
global using CalculationPeriod = TimePeriod; // VISSIMLinkConnector hands it to Network.GetVehicleInputs(this, period), whose VISSIMNetwork.RouteLookups overload takes a TimePeriod
