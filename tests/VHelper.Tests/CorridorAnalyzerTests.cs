using VHelper;
using Xunit;

namespace VHelper.Tests;

public class CorridorAnalyzerTests
{
    private static SearchState Route(double seed, int origin, int destination, bool mainLeg)
    {
        SearchState route = new SearchState { Seed = seed };
        if (mainLeg)
        {
            route.SetMinIndex(origin);
            route.SetMaxIndex(destination);
        }
        else
        {
            route.SetStartIndex(origin);
            route.SetEndIndex(destination);
        }
        return route;
    }

    [Fact]
    public void TheEstimationFitsRoutesToTheirCountsAndSumsTheirLegsIntoTheZoneMatrix()
    {
        ScenarioData scenario = new ScenarioData(new[] { "1", "2", "3" });
        scenario.GetRoutes().Add(Route(1, 0, 1, false));
        scenario.GetRoutes().Add(Route(1, 1, 0, true));
        scenario.GetRoutes().Add(Route(1, 2, 0, true));
        LinkInfo first = new LinkInfo("count A", ConstraintKind.ApproachAllocation, 100);
        first.GetConnectorIds().Add(0);
        LinkInfo second = new LinkInfo("count B", ConstraintKind.ApproachAllocation, 50);
        second.GetConnectorIds().Add(1);
        LinkInfo hidden = new LinkInfo("left out", ConstraintKind.ApproachAllocation, 1000);
        hidden.GetConnectorIds().Add(1);
        hidden.SetHidden(true);
        scenario.GetRows().Add(first);
        scenario.GetRows().Add(second);
        scenario.GetRows().Add(hidden);

        AnalysisResult result = CorridorAnalyzer.Run(scenario, true);

        Assert.True(result.IsValid);
        Assert.True(result.GetHasErrors());
        Assert.True(result.GetIsComplete());
        Assert.InRange(result.Values[0, 1], 99.9, 100.1);
        Assert.InRange(result.Values[1, 0], 49.9, 50.1);
        Assert.True(result.GetValidMask()[2, 0]);
        Assert.False(result.GetValidMask()[0, 2]);
        Assert.InRange(result.GetWeights()[0], 99.9, 100.1);
        Assert.InRange(result.GetOffsets()[1], 99.9, 100.1);
        Assert.InRange(result.GetMinimum(), 0, 0.01);

        AnalysisResult empty = CorridorAnalyzer.Run(new ScenarioData(new[] { "1" }), true);
        Assert.False(empty.IsValid);
        Assert.Null(empty.Values);
    }
}
