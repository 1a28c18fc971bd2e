namespace VISSIMLIB;

/// <summary>Base of IVehicleTravelTimeMeasurementContainer.</summary>
public interface IVehicleTravelTimeMeasurementContainerBase
{
}
