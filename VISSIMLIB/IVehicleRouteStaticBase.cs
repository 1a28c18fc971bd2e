namespace VISSIMLIB;

/// <summary>Base of IVehicleRouteStatic.</summary>
public interface IVehicleRouteStaticBase
{
}
