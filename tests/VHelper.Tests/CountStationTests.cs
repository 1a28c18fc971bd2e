using System;
using VHelper;
using Xunit;

namespace VHelper.Tests;

public class CountStationTests
{
    [Fact]
    public void DayVolumesRoundTripThroughTheStoredText()
    {
        var day = CountStationDay.Of(new DateTime(2024, 5, 7), 15, new[] { 12.5, 0, 7 });
        Assert.Equal("2024-05-07", day.Date);
        Assert.Equal(new DateTime(2024, 5, 7), day.Day);
        double[] volumes = day.Volumes();
        Assert.Equal(96, volumes.Length);
        Assert.Equal(12.5, volumes[0]);
        Assert.Equal(7, volumes[2]);
        Assert.True(double.IsNaN(volumes[3]));
    }

    [Fact]
    public void UnreadableDatesAndIntervalsGiveNoDayAndNoSlots()
    {
        var day = new CountStationDay { Date = "07.05.2024", IntervalMinutes = 0, Values = "1,2" };
        Assert.Null(day.Day);
        Assert.Empty(day.Volumes());
    }

    [Fact]
    public void StationIsFoundOnlyOnItsOwnPlacedLink()
    {
        var placed = new CountStation { LinkId = 12 };
        Assert.True(CountStation.IsVisibleCountStation(placed));
        Assert.False(CountStation.IsVisibleCountStation(new CountStation()));
        Assert.Equal(0, placed.FindLinkIndex(12));
        Assert.Equal(-1, placed.FindLinkIndex(13));
        Assert.True(placed.ReverseLinkSequenceClosedUsingAdjacentLinks(new[] { 12, 20, 30 }, id => id == 30 ? 20 : id == 20 ? 12 : (int?)null));
        Assert.False(placed.ReverseLinkSequenceClosedUsingAdjacentLinks(new[] { 12, 20, 30 }, id => (int?)null));
    }
}
