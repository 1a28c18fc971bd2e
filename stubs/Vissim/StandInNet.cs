/*
 * Stands in for the simulator's network (Vissim.Net): one container per kind of object that the
 * wrappers reach.
 */
namespace VISSIMLIB.StandIn
{
    public class StandInNet : INet
    {
        public ISimulationRunContainer SimulationRuns { get; } = new StandInContainer();
        public ILinkContainer Links { get; } = new StandInContainer();
        public ILinkBehaviorTypeContainer LinkBehaviorTypes { get; } = new StandInContainer();
        public IDrivingBehaviorContainer DrivingBehaviors { get; } = new StandInContainer();
        public ITimeDistributionContainer TimeDistributions { get; } = new StandInContainer();
        public IDesSpeedDistributionContainer DesSpeedDistributions { get; } = new StandInContainer();
        public ISpeedDistributionContainer SpeedDistributions => (ISpeedDistributionContainer)DesSpeedDistributions;
        public IDataCollectionMeasurementContainer DataCollectionMeasurements { get; } = new StandInContainer();
        public IVehicleCompositionContainer VehicleCompositions { get; } = new StandInContainer();
        public IVehicleInputContainer VehicleInputs { get; } = new StandInContainer();
        public IVehicleRoutingDecisionStaticContainer VehicleRoutingDecisionsStatic { get; } = new StandInContainer();
    }
}
