using System.Collections.Generic;
using Xunit;

namespace VHelper.Tests;

public class FreewayFlowTests
{
    private static SegmentLaneSet Segment(FreewaySegmentType type, int slot, params (long id, RampType type, double position, int volume)[] ramps)
    {
        var segment = new FreewaySegment { LinkID = 1, NumLanes = 3, StartPosition = 0, EndPosition = 1000, SegmentType = type };
        var window = new TimeWindowSettings { StartTime = 0, EndTime = 3600 };
        window.SetSlot(slot);
        foreach (var ramp in ramps)
        {
            segment.RampIDs.Add(ramp.id);
            segment.RampTypes.Add(ramp.type);
            segment.RampPositions.Add(ramp.position);
            segment.RampNumLanes.Add(1);
            window.GetOffsets()[ramp.id] = ramp.volume;
        }
        var set = new SegmentLaneSet(segment);
        set.GetLanes().Add(window);
        return set;
    }

    [Fact]
    public void DivergeSplitsAtItsOffRampAndCarriesTheMainlineThroughBothPieces()
    {
        var allocations = new List<SegmentLaneSet> { Segment(FreewaySegmentType.Diverge, 2000, (7, RampType.Right_Off, 400, 300)) };
        var pieces = FreewayFlowModel.CreateSegmentData(allocations);
        Assert.Equal(2, pieces.Count);
        Assert.Equal(new long[] { 7 }, pieces[0].GetOffRampIds());
        Assert.Empty(pieces[1].GetOffRampIds());
        Assert.Equal(UnitConverter.MetersToFeet(400), pieces[0].GetLength(), 6);

        var flows = new FreewayFlowModel().BuildSegmentFlows(allocations, pieces, 0, 3600);
        Assert.Equal(2000, flows[0].GetFirstRate());
        Assert.Equal(300, flows[0].GetThirdRate());
        Assert.Equal(1700, flows[0].GetFifthRate());
        Assert.Equal(1700, flows[1].GetFourthRate());
        Assert.Equal(1700, flows[1].GetFifthRate());
    }

    [Fact]
    public void MergeStaysWholeAndTakesItsOnRampOutOfTheMeasuredVolume()
    {
        var allocations = new List<SegmentLaneSet> { Segment(FreewaySegmentType.Merge, 2500, (8, RampType.Left_On, 300, 500)) };
        var pieces = FreewayFlowModel.CreateSegmentData(allocations);
        Assert.Single(pieces);

        var flows = new FreewayFlowModel().BuildSegmentFlows(allocations, pieces, 0, 3600);
        Assert.Equal(2000, flows[0].GetFourthRate());
        Assert.Equal(500, flows[0].GetSecondRate());
        Assert.Equal(2500, flows[0].GetFifthRate());
        Assert.Equal(500, flows[0].GetTimeSeriesA()[8]);
    }

    [Fact]
    public void LinkExportGivesEveryColumnAHeading()
    {
        string file = System.IO.Path.GetTempFileName();
        CsvExporter.ExportLinks(file, new List<FreewaySegment2> { new FreewaySegment2 { LinkID = 5 } });
        string[] lines = System.IO.File.ReadAllLines(file);
        System.IO.File.Delete(file);
        Assert.Equal(lines[0].Split('\t').Length, lines[1].Split('\t').Length);
    }
}
