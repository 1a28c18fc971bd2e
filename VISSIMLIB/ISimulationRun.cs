namespace VISSIMLIB;

/// <summary>One simulation run of the network (its results).</summary>
public interface ISimulationRun
{
}
