using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

// The count-station import reads one interval-count series per CSV file: its station tag and
// direction from the file name, its day columns from the row under the Date/Time header.
public class CountDataParserTests
{
    private static List<string> Lines(int hours)
    {
        var lines = new List<string> { "Name,Main Street", "Date/Time,Count starts", "x,2024-01-02" };
        for (int hour = 0; hour < hours; hour++)
            lines.Add(hour + ":00," + (hour == 1 ? "\"1,234\"" : (10 * hour).ToString()));
        return lines;
    }

    [Fact]
    public void CountFilesGiveTagDirectionStepAndDailySlotsAndDropHalfEmptyDays()
    {
        var series = CountDataParser.ParseCountFile("Station 0012345 NB.csv", Lines(13));
        Assert.NotNull(series);
        Assert.Equal(new[] { "12" }, series.GetTags());
        Assert.Equal("NB", series.GetLabel());
        Assert.Equal(60, series.GetStep());
        var day = Assert.Single(series.GetSamples());
        Assert.Equal(new DateTime(2024, 1, 2), day.Key);
        Assert.Equal(24, day.Value.Length);
        Assert.Equal(new double[] { 0, 1234, 20 }, day.Value.Take(3));
        Assert.True(double.IsNaN(day.Value[13]));

        // Eleven filled hours leave 13 of 24 slots empty, so the only day goes and no series is left.
        Assert.Null(CountDataParser.ParseCountFile("Station 0012345 NB.csv", Lines(11)));
    }

    // A placemark whose name shares the series' unit and direction words is the station of the
    // series with its identifier. The network model needs WPF, so this runs on Windows only.
    [WindowsFact]
    public void APlacemarkNamedWithTheSeriesWordsIsChosenAsItsStation()
    {
        var record = new LinkRecord2 { Name = "Main Street NB", Description = "12" };
        var series = CountDataParser.ParseCountFile("Station 0012345 NB.csv", Lines(13));
        var network = new VISSIMNetwork();
        network.SetReferenceFrame(MercatorViewport.CreateLazy(() => new FitMetrics()));
        var entry = Assert.Single(CountDataParser.MatchCountsToLinks(network, new[] { record }, new[] { series }, new RunOptions2()));
        Assert.Same(record, entry.GetRecord());
    }
}
