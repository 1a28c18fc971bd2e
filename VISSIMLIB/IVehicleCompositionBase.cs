namespace VISSIMLIB;

/// <summary>Base of IVehicleComposition.</summary>
public interface IVehicleCompositionBase
{
}
