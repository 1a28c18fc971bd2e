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
}
