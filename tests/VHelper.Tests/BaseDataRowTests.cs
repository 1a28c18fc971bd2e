using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace VHelper.Tests;

// The base-data grids (distance, speed and time distributions) and the ODME link-volume rows,
// built through the program's own row builders.
public class BaseDataRowTests
{
    [Fact]
    public void DistributionRowsSortTheirPointsAndTakeTheBoundsFromTheEnds()
    {
        var distance = new TimingProfile { ID = 4, Name = "gap" };
        distance.SetValues(new Dictionary<double, double> { [0] = 0, [5] = 1, [2] = 0.4 });
        var d = DistanceDistributionRow.FromDistribution(1, distance, 0);
        Assert.Equal(new double[] { 0, 2, 5 }, d.DataPoints.Select(p => p.X));
        Assert.Equal(new[] { 1, 2, 3 }, d.DataPoints.Select(p => p.Number));
        Assert.Equal((0d, 5d, 3, 4), (d.LowerBound.Value, d.UpperBound.Value, d.DataPointCount, d.ID));

        // Speed unit 1 shows the keys in miles per hour.
        var speed = new SpeedProfile { ID = 7 };
        speed.SetSamples(new Dictionary<double, double> { [80.4672] = 1, [48.28032] = 0 });
        var s = SpeedDistributionRow.FromDistribution(2, speed, 1);
        Assert.Equal(30, s.LowerBound.Value, 6);
        Assert.Equal(50, s.UpperBound.Value, 6);
        Assert.Equal(new double[] { 0, 1 }, s.DataPoints.Select(p => p.FX));

        var time = new DistributionStatistics { ID = 3, Mean = 1.2 };
        time.SetValues(new Dictionary<double, double> { [30] = 1, [10] = 0, [20] = 0.5 });
        var t = TimeDistributionRow.FromDistribution(3, time);
        Assert.Equal(new[] { (1, 10d, 0d), (2, 20d, 0.5), (3, 30d, 1d) }, t.DataPoints.Select(p => (p.Number, p.X, p.FX)));
        Assert.Equal((10d, 30d, 1.2), (t.LowerBound.Value, t.UpperBound.Value, t.Mean));
    }

    [Fact]
    public void OdmeLinkVolumeStatusPutsATargetMismatchBeforeACountMismatch()
    {
        var both = new NetworkODMELinkVolumes { UpstreamNode = 1, DownstreamNode = 2, UpstreamTarget = 100, DownstreamTarget = 100.005, UpstreamCount = 90, DownstreamCount = 90, Assigned = 110 };
        Assert.Equal(ODME.Assigned, both.Status);
        Assert.Equal(10, both.Difference.Value, 6);

        var counts = new NetworkODMELinkVolumes { UpstreamNode = 1, DownstreamNode = 2, UpstreamTarget = 100, DownstreamTarget = 100, UpstreamCount = 90, DownstreamCount = 80 };
        Assert.Equal(ODME.CountMismatchedTwoWayPair, counts.Status);
        counts.DownstreamTarget = 120;
        Assert.Equal(ODME.CountMismatchedSharedLink, counts.Status);
        Assert.Null(counts.Target);

        // One side node missing: the target that exists is used, but the pair is incomplete.
        var oneSide = new NetworkODMELinkVolumes { UpstreamNode = 1, UpstreamTarget = 100 };
        Assert.Equal(100, oneSide.Target);
        Assert.Equal(ODME.CompleteOneWayPairRequired, oneSide.Status);
        Assert.Equal(ODME.NoExactTargetMatch, new NetworkODMELinkVolumes { UpstreamNode = 1, DownstreamNode = 2, UpstreamTarget = 100 }.Status);
    }
}
