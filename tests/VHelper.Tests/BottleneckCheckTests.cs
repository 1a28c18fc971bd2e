using System.Collections.Generic;
using System.Threading;
using VHelper.Api;
using Xunit;

namespace VHelper.Tests;

public class BottleneckCheckTests
{
    private static LaneSampleRecord Row(long link, int lane, int start, double speed, double volume)
    {
        return new LaneSampleRecord { SimRun = "AVG", LinkID = link, LaneID = lane, SegStartDistance = 0, SegLength = 2640, StartTime = start, EndTime = start + 900, Speed = speed, Volume = volume, Density = 0 };
    }

    [WindowsFact]
    public void ARunThatQueuesBehindTheBottleneckButDischargesTooLittleFailsTheDischargeAndMatchesTheTiming()
    {
        var corridor = new FreewayCorridorDefinition { Id = 4, Name = "Northbound" };
        corridor.Paths.Add(new FreewayPathDefinition { Id = 1, PathType = FreewayPathType.GeneralPurpose, LinkConnectorSequence = "1 2 3" });
        corridor.Bottleneck.AnalysisStartTimes.AddRange(new[] { 0, 900 });
        corridor.Bottleneck.Bottlenecks.Add(new CorridorBottleneck
        {
            Name = "Lane drop",
            PathId = 1,
            LinkId = 3,
            DischargeRatePerLane = 1800,
            DischargeSource = BottleneckDischargeSource.Entered,
            ActiveStartTimes = { 900 },
            InrixReach = { new CorridorBottleneckReach { StartTime = 900, Miles = 0.5 } }
        });
        var file = new VHelperFile();
        file.FreewayCorridors.Add(corridor);
        var rows = new List<LaneSampleRecord>();
        foreach (int lane in new[] { 1, 2 })
        {
            // 0-900 s flows everywhere; 900-1800 s queues on link 2 behind the bottleneck on link 3,
            // which lets 1500 veh/h a lane through against the field's 1800.
            rows.Add(Row(1, lane, 0, 60, 1400));
            rows.Add(Row(2, lane, 0, 60, 1400));
            rows.Add(Row(3, lane, 0, 60, 1400));
            rows.Add(Row(1, lane, 900, 55, 1500));
            rows.Add(Row(2, lane, 900, 20, 1500));
            rows.Add(Row(3, lane, 900, 50, 1500));
        }

        var data = BottleneckCheckMapper.Analyze(file, 420, rows, 1d / 5280d, 1d, null, CancellationToken.None);
        // Link 3 drives by behavior 2 (CC1 1.1 s) through its link behavior type 1.
        var network = new VISSIMNetwork();
        var behaviorType = new VehicleTypeMix { ID = 1 };
        behaviorType.SetPosition(2);
        network.LinkBehaviorTypes = new Dictionary<int, VehicleTypeMix> { [1] = behaviorType };
        network.DrivingBehaviorTypes[2] = new VISSIMDrivingBehavior { ID = 2, Name = "Freeway", w99cc1 = 1.1 };
        network.LinkConnectorsDict.AddEntry(new LinkModel { ID = 3, LinkBehaviorTypeID = 1 });
        BottleneckCheckMapper.SetBehaviors(network, data);
        var result = new BottleneckCheckResult();
        BottleneckCheckMapper.FillResult(data, result);

        var corridorResult = Assert.Single(result.Corridors);
        Assert.Equal(4, corridorResult.Id);
        Assert.Equal(3, corridorResult.SegmentsWithResults);
        var bottleneck = Assert.Single(corridorResult.Bottlenecks);
        Assert.Equal(3, bottleneck.Link);
        Assert.Equal(2, bottleneck.Lanes);
        Assert.Equal(1800d, bottleneck.FieldRatePerLane);
        Assert.Equal(1500d, bottleneck.SimulatedRatePerLane);
        Assert.Equal(2, bottleneck.Intervals.Count);
        Assert.False(bottleneck.Intervals[0].SimulatedQueued);
        Assert.True(bottleneck.Intervals[1].SimulatedQueued);
        Assert.True(bottleneck.Intervals[1].FieldQueued);
        Assert.Equal(0.5, bottleneck.Intervals[1].SimulatedReachMiles);
        Assert.Equal(3000d, bottleneck.Intervals[1].SimulatedFlow);
        Assert.Equal(DrivingBehaviorHelper.DescribeBehavior(network.DrivingBehaviorTypes[2]), bottleneck.Behavior);
        Assert.Equal(1.1, bottleneck.Cc1Seconds);
        // 1500 veh/h a lane against the field's 1800: each headway must shrink from 2.4 s to 2 s.
        Assert.Equal(0.7, bottleneck.ProposedCc1Seconds);
        Assert.Equal(5, bottleneck.Criteria.Count);
        string pass = BottleneckCheckMapper.DescribeMode(PassFailState.Pass);
        string fail = BottleneckCheckMapper.DescribeMode(PassFailState.Fail);
        Assert.Equal(fail, bottleneck.Criteria[0].Status);
        Assert.Equal(pass, bottleneck.Criteria[2].Status);
        Assert.Equal(pass, bottleneck.Criteria[3].Status);
        Assert.Equal(pass, bottleneck.Criteria[4].Status);
        Assert.Empty(corridorResult.ExtraQueues);
    }
}
