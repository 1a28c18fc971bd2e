namespace VISSIMLIB;

/// <summary>Base of IVehicleTravelTimeMeasurement.</summary>
public interface IVehicleTravelTimeMeasurementBase
{
}
