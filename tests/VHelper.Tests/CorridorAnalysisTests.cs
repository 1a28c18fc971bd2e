using System.Linq;
using Xunit;

namespace VHelper.Tests;

public class CorridorAnalysisTests
{
    private static TrackEntry Ramp(long id, double position, Views.TurnDirection type) =>
        new TrackEntry { ID = id, Position = position, Type = type };

    [Fact]
    public void ADivergeSegmentIsCutOnlyAtOffRampsWellBeforeItsEnd()
    {
        var segment = new FreewaySegment { StartPosition = 0, EndPosition = 1000, SegmentType = FreewaySegmentType.Diverge };
        segment.Ramps.Add(Ramp(1, 400, Views.TurnDirection.Right_Off));
        segment.Ramps.Add(Ramp(2, 400, Views.TurnDirection.Right_On));
        segment.Ramps.Add(Ramp(3, 1000, Views.TurnDirection.Right_Off));
        segment.Ramps.Add(Ramp(4, 980, Views.TurnDirection.Left_Off));

        var cases = FreewayAnalyzer.BuildCases(new[] { new SegmentLaneSet(segment) });

        Assert.Equal(2, cases.Count);
        Assert.Equal((0d, 400d), (cases[0].GetStartDistance(), cases[0].GetEndDistance()));
        Assert.Equal(new long[] { 1 }, cases[0].GetEndTicks());
        Assert.Empty(cases[0].GetStartTicks());
        Assert.Equal((400d, 1000d), (cases[1].GetStartDistance(), cases[1].GetEndDistance()));
        Assert.Equal(new long[] { 2 }, cases[1].GetStartTicks());
        Assert.Equal(new long[] { 3, 4 }, cases[1].GetEndTicks().OrderBy(id => id));
        Assert.True(cases[0].GetIsPrimary() && !cases[0].GetIsActive());
        Assert.True(cases[1].GetIsActive() && cases[1].GetLaneNumber() == 1);
    }

    [Fact]
    public void ABasicSegmentStaysOneCase()
    {
        var segment = new FreewaySegment { StartPosition = 0, EndPosition = 1000, SegmentType = FreewaySegmentType.Basic };
        segment.Ramps.Add(Ramp(1, 400, Views.TurnDirection.Right_Off));

        var cases = FreewayAnalyzer.BuildCases(new[] { new SegmentLaneSet(segment) });

        Assert.Single(cases);
        Assert.Equal(new long[] { 1 }, cases[0].GetEndTicks());
    }

    [Fact]
    public void APairRuleMatchesItsClassAndBothZoneKeys()
    {
        var corridor = new FreewayCorridorDefinition();
        var general = new CorridorODPairRule { DemandClass = CorridorDemandClass.GeneralPurpose, OriginZoneKey = "A", DestinationZoneKey = "B" };
        var hov = new CorridorODPairRule { DemandClass = CorridorDemandClass.HOV, OriginZoneKey = "A", DestinationZoneKey = "B" };
        corridor.ODPairRules.Add(new CorridorODPairRule { DemandClass = CorridorDemandClass.GeneralPurpose, OriginZoneKey = "B", DestinationZoneKey = "A" });
        corridor.ODPairRules.Add(hov);
        corridor.ODPairRules.Add(general);

        Assert.Same(general, CorridorRuleLookup.FindPairRuleByKeys(corridor, "A", "B", CorridorDemandClass.GeneralPurpose));
        Assert.Same(hov, CorridorRuleLookup.FindPairRuleByKeys(corridor, "A", "B", CorridorDemandClass.HOV));
        Assert.Null(CorridorRuleLookup.FindPairRuleByKeys(corridor, "A", "C", CorridorDemandClass.GeneralPurpose));
    }
}
