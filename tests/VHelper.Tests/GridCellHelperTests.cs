using System;
using Xunit;

namespace VHelper.Tests;

/// <summary>
/// The crossing-cell fetch of the main window (GridCellHelper): the cell query it sends. (Saving
/// the answer names its temporary file with a hidden format string, so it runs only with the
/// real string table.)
/// </summary>
public class GridCellHelperTests
{
    [Fact]
    public void CellQueryCarriesEachCellOnceWithItsWidenedBounds()
    {
        string query = GridCellHelper.BuildCellGeometry(new[] { "10504,2680", "10504,2680", "-1,-1" });

        // Cell 10504,2680 runs from 52.52 N, 13.4 E over 0.005 degrees, widened by 0.001 on each
        // side: south, west, north, east.
        Assert.Contains("52.519000,13.399000,52.526000,13.406000", query);
        Assert.Equal(query.IndexOf("52.519000", StringComparison.Ordinal), query.LastIndexOf("52.519000", StringComparison.Ordinal));
        // Floor rounds down, so cell -1,-1 lies just south-west of 0, 0.
        Assert.Contains("-0.006000,-0.006000,0.001000,0.001000", query);
    }
}
