// An alias in its own file, so it builds once its target does.
global using CalculationPeriod = TimePeriod; // VISSIMLinkConnector hands it to Network.GetVehicleInputs(this, period), whose VISSIMNetwork.6.2 overload takes a TimePeriod
