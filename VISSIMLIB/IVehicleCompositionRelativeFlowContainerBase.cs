namespace VISSIMLIB;

/// <summary>Base of IVehicleCompositionRelativeFlowContainer.</summary>
public interface IVehicleCompositionRelativeFlowContainerBase
{
    /// <summary>Adds a vehicle type with its desired speed distribution to the composition.</summary>
    IVehicleCompositionRelativeFlow AddVehicleCompositionRelativeFlow(object VehType, object DesSpeedDistr);
}
