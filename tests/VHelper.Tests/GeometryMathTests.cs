using Xunit;

namespace VHelper.Tests;

public class GeometryMathTests
{
    [Fact]
    public void SegmentBeforeTheBoundaryEndsShortOfTheExtent()
    {
        var s = GeometryMath.ComputeSegment(5, 4, 10, 8, fineStep: false);
        Assert.False(s.IsClipped);
        Assert.Equal(5, s.Start, 6);
        Assert.Equal(2.999, s.Length, 6);
    }

    [Fact]
    public void SegmentPastTheBoundaryIsShiftedBackAndClipped()
    {
        var s = GeometryMath.ComputeSegment(12, 2, 10, 100, fineStep: false);
        Assert.True(s.IsClipped);
        Assert.Equal(1.5, s.Start, 6);
        Assert.Equal(2, s.Length, 6);
    }
}
