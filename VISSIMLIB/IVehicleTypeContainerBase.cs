namespace VISSIMLIB;

/// <summary>Base of IVehicleTypeContainer.</summary>
public interface IVehicleTypeContainerBase
{
}
