namespace VISSIMLIB;

/// <summary>Base of IVehicleInput.</summary>
public interface IVehicleInputBase
{
}
