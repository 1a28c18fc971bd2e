using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class MainWindowProjectTests
{
    // After a network is loaded again, the main window flushes the session's corridor state: the
    // segments, the corridor and path ids of the old network are all gone.
    [Fact]
    public void TheFlushAfterAReloadDropsTheWholeCorridorState()
    {
        var state = new FilterState();
        state.SetItems(new List<SegmentLaneSet>());
        state.SetReadOnlyItems(new List<SegmentLaneSet>());
        state.SetPageIndex(3);
        state.SetPageSize(1);

        state.atpf();

        Assert.Null(state.GetItems());
        Assert.Null(state.GetReadOnlyItems());
        Assert.Null(state.GetPageIndex());
        Assert.Null(state.GetPageSize());
    }
}
