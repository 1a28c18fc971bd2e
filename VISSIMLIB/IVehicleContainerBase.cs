namespace VISSIMLIB;

/// <summary>Base of IVehicleContainer.</summary>
public interface IVehicleContainerBase
{
}
