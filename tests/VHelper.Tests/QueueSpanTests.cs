using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

public class QueueSpanTests
{
    private static List<FreewaySegment> Segments(params (double start, double end)[] bounds)
    {
        return bounds.Select(b => new FreewaySegment { StartPosition = b.start, EndPosition = b.end, NumLanes = 3 }).ToList();
    }

    [Fact]
    public void SlowSegmentsJoinAcrossAShortGapAndASpanEndingBeforeTheLastSegmentIsFlagged()
    {
        // 1 and 3 are slow; the 100 m at 2 is too short to end the span, the 1000 m at 4 ends it.
        var segs = Segments((0, 1000), (1000, 2000), (2000, 2100), (2100, 3100), (3100, 4100));
        List<QueueAnalyzer.QueueSpan> spans = QueueAnalyzer.SplitIntoSpans(segs, new double?[] { 60, 20, 60, 25, 60 }, 45);
        QueueAnalyzer.QueueSpan span = Assert.Single(spans);
        Assert.Equal(1, span.GetStartIndex());
        Assert.Equal(3, span.GetEndIndex());
        Assert.Equal(1000, span.GetStartPosition());
        Assert.Equal(3100, span.GetEndPosition());
        Assert.True(span.GetIsFlagged());

        // A span that runs to the last segment is not flagged; a missing speed and a speed equal to
        // the threshold are not slow.
        span = Assert.Single(QueueAnalyzer.SplitIntoSpans(segs, new double?[] { null, 45, 30, 30, 30 }, 45));
        Assert.Equal(2, span.GetStartIndex());
        Assert.Equal(4, span.GetEndIndex());
        Assert.False(span.GetIsFlagged());
    }

    [Fact]
    public void TheChosenSpanEndsNearestTheBottleneckWithinHalfAMile()
    {
        var segs = Segments((4000, 5000), (5000, 6000));
        var near = new QueueAnalyzer.QueueSpan();
        near.SetEndPosition(4900);
        var far = new QueueAnalyzer.QueueSpan();
        far.SetEndPosition(3000);
        var closer = new QueueAnalyzer.QueueSpan();
        closer.SetEndPosition(5050);
        Assert.Same(closer, QueueAnalyzer.FindNearestSpan(segs, new[] { far, near, closer }, 1, 5000, null, null));
        // A span that lies nearer another link's start than to the bottleneck is dropped.
        Assert.Same(near, QueueAnalyzer.FindNearestSpan(segs, new[] { near, closer }, 1, 5000, new[] { 5080d }, null));
        Assert.Null(QueueAnalyzer.FindNearestSpan(segs, new[] { far }, 1, 5000, null, null));
    }

    [Fact]
    public void EachTimeLastsUntilTheNextAndStoredVehiclesWeighTheSlowOverlapByLanes()
    {
        Dictionary<int, int> intervals = QueueAnalyzer.ComputeIntervals(new List<int> { 0, 300, 900 });
        Assert.Equal(300, intervals[0]);
        Assert.Equal(600, intervals[300]);
        Assert.Equal(600, intervals[900]);
        Assert.Equal(900, QueueAnalyzer.ComputeIntervals(new List<int> { 600 })[600]);

        QueueModel model = QueueModel.Default;
        var segs = Segments((1000, 2609.344), (2609.344, 4000));
        double slow = model.SlowSpeedMph() / 2;
        // Only the first segment is slow; it overlaps 1500..5000 by 1109.344 m.
        double stored = QueueAnalyzer.SumWeightedLength(segs, new double?[] { slow, model.SlowSpeedMph() }, 1500, 5000, model);
        Assert.Equal(1109.344 / 1609.344 * 3 * model.ExcessPace(slow), stored, 9);
        Assert.Equal(0, QueueAnalyzer.SumWeightedLength(segs, null, 1500, 5000, model));
    }

    [Fact]
    public void AProfileFromDictionariesJudgesSlowLengthBySpeedNotDensity()
    {
        // Density 60 and speed 20 on one mile of three lanes: only the speed is below the threshold.
        var profile = SpeedProfile2.FromDictionaries(Segments((0, 1609.344)),
            new Dictionary<int, double?[]> { [0] = new double?[] { 60 } },
            new Dictionary<int, double?[]> { [0] = new double?[] { 20 } });
        Assert.Equal(3 * QueueModel.Default.ExcessPace(20), profile.ComputeWeightedLength(0, QueueModel.Default).Value, 3);
    }

    [Fact]
    public void TheWeightedLengthReadsTheIntervalAtTheTimeNotTheHourAfter()
    {
        // Speed 20 (slow) at 0 and 60 at 3600: the hour starting at 0 reads the slow interval.
        var profile = SpeedProfile2.FromDictionaries(Segments((0, 1609.344)),
            new Dictionary<int, double?[]> { [0] = new double?[] { 60 }, [3600] = new double?[] { 10 } },
            new Dictionary<int, double?[]> { [0] = new double?[] { 20 }, [3600] = new double?[] { 60 } });
        Assert.Equal(3 * QueueModel.Default.ExcessPace(20), profile.ComputeWeightedLength(0, QueueModel.Default).Value, 3);
    }

    [Fact]
    public void MergedSpeedsAndWeightedLengthTakeShortOrMissingArraysAsNoValue()
    {
        // Two segments, arrays for one; the interval at 3600 has speeds but no densities.
        var profile = SpeedProfile2.FromDictionaries(Segments((0, 1609.344), (1609.344, 3218.688)),
            new Dictionary<int, double?[]> { [0] = new double?[] { 60 } },
            new Dictionary<int, double?[]> { [0] = new double?[] { 20 }, [3600] = new double?[] { 20 } });
        Assert.Equal(new double?[] { 60, null }, profile.GetMergedSpeeds(0));
        Assert.Null(profile.GetMergedSpeeds(3600));
        Assert.Equal(3 * QueueModel.Default.ExcessPace(20), profile.ComputeWeightedLength(0, QueueModel.Default).Value, 3);
    }
}
