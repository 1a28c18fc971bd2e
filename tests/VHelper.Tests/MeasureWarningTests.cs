using Xunit;

namespace VHelper.Tests;

public class MeasureWarningTests
{
    // The link colour and label menus grey out a measure whose data no loaded network holds (see
    // VISSIMNetwork.LoadFlags.cs): a labelled measure waits for link evaluation results, the demand
    // per lane for demand volumes, the alternate measure for imported counts. With no network
    // loaded nothing is greyed.
    [WindowsFact]
    public void AMeasureIsGreyedUntilTheNetworkHoldsTheDataItReads()
    {
        string labelMeasure = RuntimeGuard.Lookup(1924535779);
        string demandPerLane = RuntimeGuard.Lookup(1924535388);
        string alternateMeasure = RuntimeGuard.Lookup(1924535807);
        var network = new VISSIMNetwork();

        Assert.Null(UiHelpers.GetNetworkWarning(labelMeasure, new VISSIMNetwork[] { null }));
        Assert.Equal(RuntimeGuard.Lookup(1924481993), UiHelpers.GetNetworkWarning(labelMeasure, new[] { network }));
        Assert.Equal(RuntimeGuard.Lookup(1924400429), UiHelpers.GetNetworkWarning(demandPerLane, new[] { network }));
        Assert.Equal(RuntimeGuard.Lookup(1924481870), UiHelpers.GetNetworkWarning(alternateMeasure, new[] { network }));

        network.LinkEvalResultsList.Add(new LaneSampleRecord { SimRun = "1", LinkID = 1, LaneID = 1, StartTime = 0, EndTime = 900 });

        Assert.Null(UiHelpers.GetNetworkWarning(labelMeasure, new[] { network }));
    }
}
