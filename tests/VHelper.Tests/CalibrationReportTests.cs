using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

public class CalibrationReportTests
{
    private static LaneSampleRecord Sample(int start, int length, int lane, double volume) =>
        new LaneSampleRecord { SimRun = "1", LinkID = 5, LaneID = lane, StartTime = start, EndTime = start + length, Volume = volume };

    // GroupReports holds the network (WPF types), so this runs on Windows only.
    [WindowsFact]
    public void LinkSamplesGiveTheHourlyLinkVolumeOnlyForHoursTheyTile()
    {
        // Four quarter hours of two lanes (400 + 200 veh/h) make a complete first hour; the second
        // hour has three quarters only.
        var samples = new List<LaneSampleRecord>();
        foreach (int start in new[] { 0, 900, 1800, 2700, 3600, 4500, 5400 })
        {
            samples.Add(Sample(start, 900, 1, 400));
            samples.Add(Sample(start, 900, 2, 200));
        }
        var groups = new CalibrationReportBuilder.GroupReports(null, samples);

        Assert.Equal(600, groups.LinkHourValue("1", 5, 0).Value, 6);
        Assert.Null(groups.LinkHourValue("1", 5, 3600));
        Assert.Single(groups.MissingHourWarnings(new[] { 0, 3600 }));
    }

    [Fact]
    public void TravelTimesOfOneRunAreWeightedByVehicles()
    {
        var records = new List<SimulationRecord>
        {
            new SimulationRecord { SimRun = "1", ID = 7, StartTime = 0, EndTime = 1800, Vehicles = 10, TravelTime = 90 },
            new SimulationRecord { SimRun = "1", ID = 7, StartTime = 1800, EndTime = 3600, Vehicles = 20, TravelTime = 120 },
            new SimulationRecord { SimRun = "2", ID = 7, StartTime = 0, EndTime = 3600, Vehicles = 50, TravelTime = 500 }
        };
        var index = new CalibrationReportBuilder.ObservedTravelTimeIndex(records, "1");

        Assert.Equal(110, index.ObservedTime(7, 0).Value, 6);
        Assert.True(index.HasObservedTravelTime(7));
        Assert.False(index.HasObservedTravelTime(8));
    }
}
