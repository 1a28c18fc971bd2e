using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

// The batch-run file list edits RunSettings rows in a grid: a cancelled row edit must bring back
// what the row held when the edit began, and only real changes reach the bound views.
public class RunListTests
{
    [Fact]
    public void CancelledEditRestoresTheRowAsItWasWhenTheFirstEditBegan()
    {
        var row = new RunSettings("a.inpx", "a.layx", true);
        row.BeginEdit();
        row.VISSIMFile = "b.inpx";
        row.BeginEdit();
        row.RemoveRunResults = false;
        row.CancelEdit();
        Assert.Equal("a.inpx", row.VISSIMFile);
        Assert.Equal("a.layx", row.LayoutFile);
        Assert.True(row.RemoveRunResults);

        row.VISSIMFile = "c.inpx";
        row.CancelEdit();
        Assert.Equal("c.inpx", row.VISSIMFile);
    }

    [Fact]
    public void OnlyARealChangeRaisesPropertyChanged()
    {
        var row = new RunSettings("a.inpx", "a.layx", true);
        var raised = new List<string>();
        row.PropertyChanged += (_, e) => raised.Add(e.PropertyName);
        row.VISSIMFile = "a.inpx";
        row.RemoveRunResults = true;
        Assert.Empty(raised);
        row.LayoutFile = "b.layx";
        Assert.Single(raised);
    }
}
