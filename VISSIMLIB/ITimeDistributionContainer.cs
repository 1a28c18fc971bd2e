using System.Runtime.CompilerServices;

namespace VISSIMLIB;

/// <summary>The time distributions.</summary>
public interface ITimeDistributionContainer
{
    [IndexerName("ItemByKey")]
    ITimeDistribution this[object Key] { get; }

    ITimeDistribution AddTimeDistributionNormal(object Key);
}
