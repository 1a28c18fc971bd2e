using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class SignalTableTests
{
    [Fact]
    public void SlotLookupsAreOneBasedAndSkipEmptySlots()
    {
        var table = new SlotTable();
        table.GetIds()[3] = 42;
        table.GetCounts()[5] = 7;
        Assert.Equal(4, table.FindIdIndex(42));
        Assert.Equal(-1, table.FindIdIndex(0));
        Assert.Equal(6, table.FindCountIndex(7));
        Assert.Equal(1, table.CountPositiveIds());
    }

    [Fact]
    public void ASelectedIndexWrapsOverTheSixteenSlotsUpTo32()
    {
        var table = new SlotTable();
        table.GetIds()[0] = 11;
        Assert.Equal(11, table.GetIdAt(1));
        Assert.Equal(11, table.GetIdAt(17));
        Assert.Equal(0, table.GetIdAt(0));
        Assert.Equal(0, table.GetIdAt(33));
    }

    [Fact]
    public void TheFlagRowsStartAsSixteenRowsAndResetRemovesThem()
    {
        var table = new SlotTable();
        Assert.Equal(16, table.GetFlagRows().Count);
        table.RaiseHighest(5);
        table.RaiseHighest(3);
        Assert.Equal(5, table.GetHighest());
        table.Reset();
        Assert.Empty(table.GetFlagRows());
    }

    [Fact]
    public void ShiftedOffsetsTakeEachPlaysYellowEndFromItsLastPhase()
    {
        // One ring, phase 2 then phase 4; a play's yellow end is Closes + Volumes of its last phase.
        var timing = new PriceSeries();
        timing.Closes()[1] = 20; timing.Volumes()[1] = 4;
        timing.Closes()[3] = 30; timing.Volumes()[3] = 5;
        var calculator = new SignalTimingCalculator();
        calculator.Pattern.cyLen = 100;
        calculator.Pattern.ExplicitForceOffs = ForceOffKind.Shifted;
        calculator.ForceOffFlags[0] = true;
        calculator.StopLineDistances[1] = 10;
        calculator.StopLineDistances[3] = 60;
        calculator.ComputeDelays(new List<List<List<int>>>
        {
            new() { new() { 2 }, new() { 4 } }
        }, timing);
        Assert.Equal(39, calculator.ArrivalTimes[1]);
        Assert.Equal(61, calculator.ArrivalTimes[3]);
    }
}
