namespace VISSIMLIB;

/// <summary>Base of IVehicleRoutingDecisionStatic.</summary>
public interface IVehicleRoutingDecisionStaticBase
{
}
