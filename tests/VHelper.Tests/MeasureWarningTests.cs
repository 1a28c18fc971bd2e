using Xunit;

namespace VHelper.Tests;

public class MeasureWarningTests
{
    // The link colour and label menus grey out a measure whose data no loaded network holds: the
    // link evaluation measures need link evaluation results, the demand measures need demand
    // volumes, the count measure needs imported counts. With no network loaded nothing is greyed.
    [WindowsFact]
    public void AMeasureIsGreyedUntilTheNetworkHoldsTheDataItReads()
    {
        string linkVolume = RuntimeGuard.Lookup(1924535779);
        string demandPerLane = RuntimeGuard.Lookup(1924535388);
        string counts = RuntimeGuard.Lookup(1924535807);
        var network = new VISSIMNetwork();

        Assert.Null(UiHelpers.GetNetworkWarning(linkVolume, new VISSIMNetwork[] { null }));
        Assert.Equal(RuntimeGuard.Lookup(1924481993), UiHelpers.GetNetworkWarning(linkVolume, new[] { network }));
        Assert.Equal(RuntimeGuard.Lookup(1924400429), UiHelpers.GetNetworkWarning(demandPerLane, new[] { network }));
        Assert.Equal(RuntimeGuard.Lookup(1924481870), UiHelpers.GetNetworkWarning(counts, new[] { network }));

        network.LinkEvalResultsList.Add(new LaneSampleRecord { SimRun = "1", LinkID = 1, LaneID = 1, StartTime = 0, EndTime = 900 });

        Assert.Null(UiHelpers.GetNetworkWarning(linkVolume, new[] { network }));
    }
}
