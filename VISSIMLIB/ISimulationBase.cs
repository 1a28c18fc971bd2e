namespace VISSIMLIB;

/// <summary>Base of ISimulation.</summary>
public interface ISimulationBase
{
}
