namespace VISSIMLIB;

/// <summary>A vehicle type.</summary>
public interface IVehicleType
{
}
