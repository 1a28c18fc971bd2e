namespace VISSIMLIB;

/// <summary>Base of IVehicle.</summary>
public interface IVehicleBase
{
}
