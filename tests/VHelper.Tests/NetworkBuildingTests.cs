using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;

namespace VHelper.Tests;

/// <summary>Corridor demand fitting, segment grouping and parking detector input.</summary>
public class NetworkBuildingTests
{
    [Fact]
    public void CorridorCountFitMeetsTheCountOverItsPathsAndReportsThePathsZones()
    {
        var model = new CorridorNetwork(new List<string> { "Zone-A", "Zone-B" });
        var path = new TimingStats();
        path.SetFirstIndex(0);
        path.SetSecondIndex(1);
        path.SetThirdIndex(-1);
        path.SetFourthIndex(-1);
        path.SetFifthIndex(-1);
        path.SetSixthIndex(-1);
        path.SetIds(new List<long> { 5, 6 });
        path.SetAmount(10);
        model.GetLinks().Add(path);
        var count = new TargetDescriptor("count", TransferKind.EntryTransfer, 100);
        count.GetIndices().Add(0);
        model.GetTargets().Add(count);

        ConnectionCache result = CountFitSolver.SolveFit(model, null, CancellationToken.None, null);

        Assert.True(result.IsValid, string.Join("; ", result.GetValidationErrors()));
        Assert.Equal(100, path.Value, 0);
        Assert.Equal(100, result.GetControls().Single().GetAssignedVolume(), 0);
        string report = CountFitSolver.BuildReport(model, result);
        Assert.Contains("Zone-A", report);
        Assert.Contains("Zone-B", report);

        // A count over no path, or a model without counts, is refused before fitting.
        model.GetTargets().Add(new TargetDescriptor("orphan", TransferKind.EntryTransfer, 50));
        Assert.False(CountFitSolver.SolveFit(model, null, CancellationToken.None, null).IsValid);
    }

    [Fact]
    public void CorridorDemandScenarioIsValidOnlyWhenEachRowCoversExistingRoutes()
    {
        var data = new ScenarioData(new[] { "1", "2" });
        data.GetRoutes().Add(new SearchState { Seed = 1 });
        var row = new LinkInfo("DZ1-RW-DZ2", ConstraintKind.EntryTransfer, 10);
        row.GetConnectorIds().Add(0);
        data.GetRows().Add(row);

        Assert.True(CountFitBridge.ValidateInput(data, null).IsValid);

        var stray = new LinkInfo("DZ2-RW-DZ1", ConstraintKind.ExitTransfer, 10);
        stray.GetConnectorIds().Add(3);
        data.GetRows().Add(stray);
        AnalysisResult result = CountFitBridge.ValidateInput(data, null);
        Assert.False(result.IsValid);
        Assert.Contains(result.GetErrors(), error => error.Contains("DZ2-RW-DZ1"));
    }

    [Fact]
    public void SegmentsGroupWhileWeightAndOffsetStayCloseAndTakeThePathsLinksBetweenThem()
    {
        var record = new FreewayPathRecord();
        record.SetEntryPath(new FreewayPathDefinition { LinkConnectorSequence = "12 13 15 20" });
        record.SetSegments(new List<FreewaySegment>
        {
            new FreewaySegment { LinkID = 12, StartPosition = 0, EndPosition = 100 },
            new FreewaySegment { LinkID = 15, StartPosition = 0, EndPosition = 300 },
            new FreewaySegment { LinkID = 20, StartPosition = 0, EndPosition = 50 }
        });
        var context = new RoutingContext();
        context.SetSchedule(record);
        var parameters = new SignalParameters();
        parameters.SetWeights(new[] { 10d, 10.3, 11d });
        parameters.SetOffsets(new[] { 0d, 0d, 0d });
        parameters.SetUpperBounds(new double?[] { null, 5d, null });

        List<SeriesStatistics> groups = SegmentGroupBuilder.BuildSegments(context, parameters);

        Assert.Equal(2, groups.Count);
        Assert.Equal(15L, groups[0].GetSampleCount());
        Assert.Equal(new List<long> { 12, 13, 15 }, groups[0].GetSamples());
        Assert.Equal(5d, groups[0].GetLowerBound());
        Assert.Equal(new List<long> { 20 }, groups[1].GetSamples());
        Assert.Null(groups[1].GetLowerBound());
    }

    [Fact]
    public void ParkingDetectorInputSplitsIdsOnUnderscoresAndRefusesNonPositiveValues()
    {
        Assert.True(ParkingDetectorPlanner.ParseDetectorInput("12__7_", "", "3", "", out QueryOptions options, out string error));
        Assert.Null(error);
        Assert.Equal(new List<long> { 12, 7 }, options.Ids);
        Assert.Equal(1, options.Multiplier);
        Assert.Equal(3, options.Step);
        Assert.Null(options.Threshold);

        Assert.False(ParkingDetectorPlanner.ParseDetectorInput("4_0", "", "", "", out _, out error));
        Assert.Contains("'0'", error);
        Assert.False(ParkingDetectorPlanner.ParseDetectorInput("4", "", "0", "", out _, out error));
    }
}
