namespace VISSIMLIB;

/// <summary>The desired speed distributions, as later versions name them.</summary>
public interface ISpeedDistributionContainer
{
    /// <summary>Adds a distribution from data points: speed, share, speed, share …</summary>
    void AddSpeedDistribution(object Key, object DataPoints);
}
