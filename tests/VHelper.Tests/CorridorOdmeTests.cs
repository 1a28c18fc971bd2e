using System.Linq;
using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class CorridorOdmeTests
{
    private static CorridorODMEResultRecord Record(int start, int end) =>
        new CorridorODMEResultRecord { CorridorId = 1, DemandClass = CorridorDemandClass.GeneralPurpose, StartTime = start, EndTime = end };

    [Fact]
    public void AResultKeepsOnlyOutsideStartTimesItIsNearestTo()
    {
        var a = Record(0, 900);
        var b = Record(1800, 2700);

        var kept = CorridorOdmeApplier.FilterStartTimes(new[] { 300, 1200, 1500, 3600 }, a, new[] { a, b });

        Assert.Equal(new List<int> { 1200 }, kept);
        Assert.Equal(new List<int> { 1500, 3600 }, CorridorOdmeApplier.FilterStartTimes(new[] { 1200, 1500, 3600 }, b, new[] { a, b }));
    }

    [Fact]
    public void AResultsDemandMatrixIsReadRowMajorAndOnlyWhenItsSizesAgree()
    {
        var record = Record(0, 900);
        record.ZoneIds.AddRange(new[] { "1", "2" });
        record.Values.AddRange(new[] { 0d, 5d, 7d, 0d });
        record.RowTargets.AddRange(new[] { 5d, 7d });
        record.ColumnTargets.AddRange(new[] { 7d, 5d });

        Assert.True(CorridorOdmeApplier.TryReadDemandMatrix(record, out var matrix, out _));
        Assert.Equal(5d, matrix[0, 1]);
        Assert.Equal(7d, matrix[1, 0]);

        record.Values.RemoveAt(3);
        Assert.False(CorridorOdmeApplier.TryReadDemandMatrix(record, out matrix, out _));
        Assert.Null(matrix);
    }

    [Fact]
    public void CorridorLinkIdsComeFromArterialPathsAndPathConnections()
    {
        var freeway = new FreewayCorridorDefinition { Id = 1, CorridorType = CorridorType.Freeway };
        freeway.Paths.Add(new FreewayPathDefinition { Id = 1, LinkConnectorSequence = "1 2 3" });
        var arterial = new FreewayCorridorDefinition { Id = 2, CorridorType = CorridorType.Arterial };
        arterial.Paths.Add(new FreewayPathDefinition { Id = 1, LinkConnectorSequence = "10 11" });
        arterial.PathConnections.Add(new FreewayPathConnectionDefinition { Id = 1, LinkConnectorSequence = "12" });

        var ids = CorridorBuilder2.CollectCorridorLinkIds(new[] { freeway, arterial });

        Assert.Equal(new long[] { 10, 11, 12 }, ids.OrderBy(id => id));
        Assert.Empty(CorridorBuilder2.CollectArterialLinkIds(new[] { arterial }, arterial));
    }
}
