using System;
using System.Collections.Generic;
using VHelper;
using Xunit;

namespace VHelper.Tests;

public class CountDatesAndCriteriaTests
{
    private static CountStation Station(long linkId, params string[] dates)
    {
        var station = new CountStation { Name = "S" + linkId, LinkId = linkId };
        foreach (string date in dates)
        {
            station.Days.Add(new CountStationDay { Date = date, IntervalMinutes = 15, Values = "1" });
        }

        return station;
    }

    // VHelperFile's base loads WPF types, so this runs on Windows only.
    [WindowsFact]
    public void CountStationDatesAreListedOnceAndCountedOncePerPlacedStation()
    {
        var file = new VHelperFile();
        file.CountStations.Add(Station(5, "2024-05-08", "2024-05-07", "2024-05-07"));
        file.CountStations.Add(Station(6, "2024-05-07", "not a date"));
        file.CountStations.Add(Station(7));

        Assert.Equal(new[] { new DateTime(2024, 5, 7), new DateTime(2024, 5, 8) }, CountStationDates.GetDistinctDates(file));
        Dictionary<DateTime, int> counts = CountStationDates.CountDaysPerDate(file);
        Assert.Equal(2, counts[new DateTime(2024, 5, 7)]);
        Assert.Equal(1, counts[new DateTime(2024, 5, 8)]);
        Assert.Empty(CountStationDates.GetDistinctDates(null));
    }

    [Fact]
    public void CalibrationCriteriaAreFoundByTheNameTheReportWindowPasses()
    {
        Assert.Equal("TxDOT", CriteriaCatalog.FindCriteria("TxDOT").Name);
        Assert.Equal(0.85, CriteriaCatalog.FindCriteria("TxDOT").VolumeShare);
        Assert.Null(CriteriaCatalog.FindCriteria("txdot"));
        Assert.Null(CriteriaCatalog.FindCriteria("No such criteria"));
    }

    // The report builder clones the criteria it is given and then counts their bands, so a set
    // without a band list must clone to an empty one, as a set without rules already does.
    [Fact]
    public void CriteriaWithoutBandListsCloneToEmptyBandAndRuleLists()
    {
        var criteria = VHelper.Calibration.CalibrationCriteria.Vdot();
        criteria.VolumeBands = null;
        criteria.LocationRules = null;

        var clone = criteria.Clone();

        Assert.Empty(clone.VolumeBands);
        Assert.Empty(clone.LocationRules);
    }
}
