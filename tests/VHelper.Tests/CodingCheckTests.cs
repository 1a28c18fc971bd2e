using Xunit;

namespace VHelper.Tests;

// Check Network's rules (job check-coding), on the network model (Windows only: it holds WPF points).
public class CodingCheckTests
{
    [WindowsFact]
    public void StopSignsAreMatchedWithTheControllersOfTheirNearbyHeads()
    {
        VISSIMNetwork network = NetworkEditorEditingTests.Load();
        var group = new VISSIMSignalGroup { ID = 2 };
        group.SignalHeads.Add(new VISSIMSignalHead { ID = 7, LinkConnectorID = 1, LaneID = 1, Distance = 50, SignalGroup = "4 2" });
        network.SignalControllers[4] = new VISSIMSignalController { ID = 4, SignalGroups = { [2] = group } };
        network.SignalControllers[5] = new VISSIMSignalController { ID = 5, SignalGroups = { [1] = new VISSIMSignalGroup { ID = 1 } } };
        network.StopSigns[1] = new VISSIMStopSign { ID = 1, LinkID = 1, Distance = 45, SignalControllerID = 4, SignalGroupID = 2 };
        network.StopSigns[2] = new VISSIMStopSign { ID = 2, LinkID = 1, Distance = 45, SignalControllerID = 5, SignalGroupID = 1 };

        var issues = new VISSIMDiagnosticIssues();
        network.CheckCoding_StopSigns(issues);

        // Head 7 belongs to controller 4: only the stop sign of controller 5 is reported.
        Assert.Contains("Signal Controller=5", Assert.Single(issues).Description);
    }

    [WindowsFact]
    public void ARoutingDecisionReportsThePeriodsNoRouteCarries()
    {
        var decision = new VehicleInput2();
        decision.Routes.Add(1, new RouteChoice { ID = 1, Fractions = { [0] = 0.4, [900] = 0 } });
        decision.Routes.Add(2, new RouteChoice { ID = 2, Fractions = { [0] = 0.6, [900] = 0, [1800] = 1 } });

        Assert.Equal(new[] { 900 }, decision.GetZeroFlowLinkIds());
    }
}
