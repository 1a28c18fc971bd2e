using System;
using Xunit;

namespace VHelper.Tests;

public class MapAreaExportTests
{
    [Fact]
    public void MapAreaBoxIsWrittenInvariantAndRejectsBadBoxes()
    {
        Assert.Equal("48.100000,11.500000,48.200000,11.600000", NetworkGeoService.FormatBoundingBox(48.1, 11.5, 48.2, 11.6));
        Assert.Equal("MULTILINESTRING((1.000000,2.000000,3.000000,4.000000),(1.000000,2.000000,3.000000,4.000000))", NetworkGeoService.BuildBoxQuery(1, 2, 3, 4));
        // An empty or inverted box and a latitude past the pole are refused.
        Assert.Throws<ArgumentException>(() => NetworkGeoService.FormatBoundingBox(48.2, 11.5, 48.1, 11.6));
        Assert.Throws<ArgumentException>(() => NetworkGeoService.FormatBoundingBox(48.1, 11.5, 48.1, 11.6));
        Assert.Throws<ArgumentException>(() => NetworkGeoService.FormatBoundingBox(-91, 11.5, 48.1, 11.6));
    }
}
