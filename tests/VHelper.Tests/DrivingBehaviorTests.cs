using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

// The central value of a time distribution is what a driving behaviour's w99cc1 shows.
public class DrivingBehaviorTests
{
    [Fact]
    public void DefaultTypeGivesTheStoredMean()
    {
        var d = new DistributionStatistics { Mean = 0.9 };
        d.SetValues(new Dictionary<double, double> { [10] = 2, [30] = 5 });
        Assert.Equal(0.9, d.GetCentralValue());
    }

    [Fact]
    public void EmpiricalTypeWeightsEachRiseOfTheCumulativeTableAndSkipsDips()
    {
        var d = new DistributionStatistics { Type = "empirical", Mean = 0.9 };
        d.SetValues(new Dictionary<double, double> { [30] = 5, [10] = 2, [25] = 4, [20] = 5 });
        Assert.Equal(13, d.GetCentralValue(), 9);
    }

    [Fact]
    public void EmpiricalTableWithoutAPositiveLastAmountGivesTheMidpointOfItsKeys()
    {
        var d = new DistributionStatistics { Type = "empirical" };
        d.SetValues(new Dictionary<double, double> { [10] = 2, [40] = 0 });
        Assert.Equal(25, d.GetCentralValue());
    }
}
