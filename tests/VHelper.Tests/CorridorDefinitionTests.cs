using VHelper;
using Xunit;

namespace VHelper.Tests;

public class CorridorDefinitionTests
{
    [Fact]
    public void EnteredTargetIsReplacedPerStartTimeAndRemovedByNull()
    {
        var flow = new ArterialObservedFlowDefinition();
        var raised = 0;
        flow.PropertyChanged += (s, e) => raised++;
        flow.SetEnteredTarget(25200, 900);
        flow.SetEnteredTarget(25200, 950);
        Assert.Single(flow.EnteredTargets);
        Assert.Equal(950, flow.EnteredTargetFor(25200));
        flow.SetEnteredTarget(25200, 950);
        Assert.Equal(2, raised);
        flow.SetEnteredTarget(25200, null);
        Assert.Empty(flow.EnteredTargets);
        Assert.Null(flow.EnteredTargetFor(25200));
    }
}
