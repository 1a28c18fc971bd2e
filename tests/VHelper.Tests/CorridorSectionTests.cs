using Xunit;

namespace VHelper.Tests;

public class CorridorSectionTests
{
    [Theory]
    [InlineData(100d, 130d, 102d, "Recovered")]
    [InlineData(100d, 101d, 102d, "Unchanged")]
    [InlineData(100d, 130d, 150d, "Changed")]
    [InlineData(100d, 150d, 152d, "Persisting")]
    public void ALevelIsClassifiedByItsDistanceFromTheBaselineAndItsChange(double baseline, double previous, double current, string expected)
    {
        Assert.Equal(expected, CorridorSection.ClassifyLevel(baseline, previous, current).ToString());
    }

    [Fact]
    public void RoutedVolumesBecomeTheBaselinesOfTheLaneSetOnTheSameLink()
    {
        var routedLane = new TimeWindowSettings();
        routedLane.SetSlot(900);
        routedLane.GetOffsets()[5] = 120;
        var routed = new SegmentLaneSet(new FreewaySegment { LinkID = 10 });
        routed.GetLanes().Add(routedLane);
        var sameLink = new SegmentLaneSet(new FreewaySegment { LinkID = 10 });
        sameLink.GetLanes().Add(new TimeWindowSettings());
        var otherLink = new SegmentLaneSet(new FreewaySegment { LinkID = 11 });
        otherLink.GetLanes().Add(new TimeWindowSettings());

        FreewayRouting.ApplyLanes(new() { sameLink, otherLink }, new() { routed });

        Assert.Equal(900, sameLink.GetLanes()[0].GetOptionalMin());
        Assert.Equal(120, sameLink.GetLanes()[0].GetLinkVolumes()[5]);
        Assert.Null(otherLink.GetLanes()[0].GetOptionalMin());
        Assert.Empty(otherLink.GetLanes()[0].GetLinkVolumes());
    }
}
