namespace VISSIMLIB;

/// <summary>Base of ITimeDistribution.</summary>
public interface ITimeDistributionBase
{
}
