/*
 * Stands in for a vehicle composition of the simulator's network: its attributes and its relative
 * flows.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInVehicleComposition : StandInObject, IVehicleComposition
    {
        public IVehicleCompositionRelativeFlowContainer VehCompRelFlows { get; } = new StandInContainer();
    }
}
