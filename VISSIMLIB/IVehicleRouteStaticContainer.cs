namespace VISSIMLIB;

/// <summary>The static routes of a routing decision.</summary>
public interface IVehicleRouteStaticContainer
{
    IVehicleRouteStatic AddVehicleRouteStatic(object Key, ILink DestLink, double DestPos);
}
