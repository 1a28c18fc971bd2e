namespace VISSIMLIB;

/// <summary>The network: the containers of its objects.</summary>
public interface INet : IObjectBase
{
    ISimulationRunContainer SimulationRuns { get; }

    ILinkContainer Links { get; }

    ILinkBehaviorTypeContainer LinkBehaviorTypes { get; }

    IDrivingBehaviorContainer DrivingBehaviors { get; }

    ITimeDistributionContainer TimeDistributions { get; }

    IDesSpeedDistributionContainer DesSpeedDistributions { get; }

    /// <summary>The desired speed distributions under the name later versions give them.</summary>
    ISpeedDistributionContainer SpeedDistributions { get; }

    IDataCollectionMeasurementContainer DataCollectionMeasurements { get; }

    IVehicleCompositionContainer VehicleCompositions { get; }

    IVehicleInputContainer VehicleInputs { get; }

    IVehicleRoutingDecisionStaticContainer VehicleRoutingDecisionsStatic { get; }
}
