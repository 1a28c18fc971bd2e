namespace VISSIMLIB;

/// <summary>The desired speed distributions.</summary>
public interface IDesSpeedDistributionContainer
{
    /// <summary>Adds a distribution from data points: speed, share, speed, share …</summary>
    void AddDesSpeedDistribution(object Key, object DataPoints);
}
