namespace VISSIMLIB;

/// <summary>Base of ISimulationRunContainer.</summary>
public interface ISimulationRunContainerBase
{
}
