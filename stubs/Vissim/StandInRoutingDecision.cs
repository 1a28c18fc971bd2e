/*
 * Stands in for a static vehicle routing decision of the simulator's network: its attributes and
 * its routes.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInRoutingDecision : StandInObject, IVehicleRoutingDecisionStatic
    {
        public IVehicleRouteStaticContainer VehRoutSta { get; } = new StandInContainer();
    }
}
