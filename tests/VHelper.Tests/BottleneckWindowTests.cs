using System.Collections.Generic;
using System.Globalization;
using Xunit;

namespace VHelper.Tests;

public class BottleneckWindowTests
{
    // The bottleneck editor joins an INRIX route link to the path segment holding its start, and
    // names that segment in its rows and messages.
    [Fact]
    public void RouteLinkJoinsTheSegmentHoldingItsStart()
    {
        var segments = new List<FreewaySegment>
        {
            new FreewaySegment { LinkID = 11, NumLanes = 3, StartPosition = 0, EndPosition = 1000 },
            new FreewaySegment { LinkID = 12, NumLanes = 2, StartPosition = 1000, EndPosition = 2500 }
        };
        var link = new RouteLink();

        link.StartPosition(1000);
        Assert.Equal(1, FreewayAnalysis.FindSegmentIndex(segments, link));
        link.StartPosition(999.5);
        Assert.Equal(0, FreewayAnalysis.FindSegmentIndex(segments, link));
        link.StartPosition(2500);
        Assert.Equal(-1, FreewayAnalysis.FindSegmentIndex(segments, link));

        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal("Link 12, MP 0.62", FreewayAnalysis.DescribeSegment(segments[1]));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }
}
