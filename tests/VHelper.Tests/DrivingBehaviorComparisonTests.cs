using System.Linq;
using Xunit;

namespace VHelper.Tests;

// Behaviours fall in one comparison group when their car-following model (ignoring case) and
// cycle-track kind agree; the legend presets pair each of their four levels with each of their
// three rings, numbered priority, level, ring.
public class DrivingBehaviorComparisonTests
{
    [Fact]
    public void BehavioursOfOneModelAndTrackKindAreEquivalent()
    {
        var a = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann99" };
        var b = new VISSIMDrivingBehavior { carFollowModType = "WIEDEMANN99" };
        var cycle = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann99", IsCycleTrackKind = true };
        var other = new VISSIMDrivingBehavior { carFollowModType = "Wiedemann74" };

        Assert.True(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, b));
        Assert.False(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, cycle));
        Assert.False(DrivingBehaviorHelper.AreBehaviorsEquivalent(a, other));
        Assert.True(DrivingBehaviorHelper.AreBehaviorsEquivalent(
            new VISSIMDrivingBehavior { carFollowModType = null }, new VISSIMDrivingBehavior { carFollowModType = null }));
    }

    // The presets hold WPF colours, whose runtime exists on Windows only.
    [WindowsFact]
    public void LegendItemsPairEveryLevelWithEveryRingUnderItsLegend()
    {
        var items = LegendPresets.FlattenLegendItems().ToList();

        Assert.Equal(24, items.Count);
        Assert.Equal(new[] { 111, 112, 113, 121 }, items.Take(4).Select(item => item.Number));
        Assert.Equal(243, items.Last().Number);
        Assert.Same(LegendPresets.SecondaryLegend, items[12].GetParentGroup());
        // The third level of each preset carries a behaviour's stored defaults.
        var defaults = new VISSIMDrivingBehavior();
        Assert.Equal(defaults.w99cc0_Default, LegendPresets.PrimaryLegend.Capacity[2].GetStandstillDistance());
        Assert.Equal(defaults.w99cc2_Default, LegendPresets.PrimaryLegend.Capacity[2].GetFollowingVariation());
        Assert.Equal(defaults.w74ax_Default, LegendPresets.SecondaryLegend.Capacity[2].GetAverageStandstillDistance());
        Assert.Equal(defaults.w74bxAdd_Default, LegendPresets.SecondaryLegend.Capacity[2].GetAdditiveFactor());
        Assert.Equal(defaults.w74bxMult_Default, LegendPresets.SecondaryLegend.Capacity[2].GetMultiplicativeFactor());
    }
}
