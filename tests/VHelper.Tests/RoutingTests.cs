using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class RoutingTests
{
    [Fact]
    public void ARouteTakesItsFractionAtTheStartOfItsRoutingKind()
    {
        var period = new TimePeriod();
        period.SetRoutingStart(0);
        period.SetPartialRoutingStart(3700);
        period.SetParkingRoutingStart(7200);
        var route = new RouteSegment { Fractions = new SortedDictionary<int, double> { [0] = 0.2, [3600] = 0.5, [7200] = 0.9 } };

        Assert.Equal(0.2, route.GetFractionFor(period));
        route.RoutingType = CorridorEditor.ParkingKind.Partial;
        Assert.Equal(0.5, route.GetFractionFor(period));
        route.RoutingType = CorridorEditor.ParkingKind.Parking;
        Assert.Equal(0.9, route.GetFractionFor(period));
        Assert.Equal(1.0, new RouteSegment().GetFractionFor(period));
    }

    [Fact]
    public void SavedReplacementRulesAreAllReadBack()
    {
        string path = System.IO.Path.GetTempFileName();
        try
        {
            CsvRouteReader.WriteRecords(path, new[] { new ReplacementRule("1", "2", "Car", "a"), new ReplacementRule("3", "4", "Bus", "b"), new ReplacementRule("5", "6", "HGV", "c") });
            Assert.Equal(new[] { "1", "3", "5" }, System.Linq.Enumerable.Select(CsvRouteReader.ReadRecords(path), rule => rule.Find));
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }

    [Fact]
    public void ASavedReplacementRuleKeepsTheCommasInItsText()
    {
        string path = System.IO.Path.GetTempFileName();
        try
        {
            CsvRouteReader.WriteRecords(path, new[] { new ReplacementRule("1,2", "3", "Car", "a, b") });
            var rule = Assert.Single(CsvRouteReader.ReadRecords(path));
            Assert.Equal(new[] { "1,2", "3", "Car", "a, b" }, new[] { rule.Find, rule.ReplaceWith, rule.VehicleClass, rule.Comments });
        }
        finally
        {
            System.IO.File.Delete(path);
        }
    }

    [WindowsFact]
    public void AViaFindingPointsAtItsLinkNotItsRouteNumber()
    {
        var network = new VISSIMNetwork();
        network.LinkConnectorsDict.AddEntry(new LinkModel { ID = 5 });
        network.LinkConnectorsDict.AddEntry(new LinkModel { ID = 12 });

        Assert.Equal(12L, new ReviewIssue { Item = "Via of route 5 on link 12" }.FindLinkConnector(network).Item1);
    }
}
